/*
 * Solves position-only inverse kinematics for a four-joint arm by iterating a Jacobian-transpose
 * update. Public Ikine(x,y,z) maps a target given relative to kinectStartCoordinate into the arm
 * frame with CoordinateSystem.KinectToKatana and rejects it below minHeight. It then loops: Fkine
 * chains the per-joint matrices from getMatrixA, and jacob0 rotates jacobn into the base frame to
 * drive each step until the position error reaches tol. A successful solve becomes startPoint, so
 * the next call starts from the previous answer; a failure restores startPointSave and throws.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;

namespace InverseKinematics
{
    public class KatanaInversKinematics
    {
        /// <summary>
        /// Joint count: loop bounds and Jacobian widths use it, and armLength, armAngles and any
        /// joint row q must have this many columns.
        /// </summary>
        private byte dof = 4;
        public byte Dof{
            get { return dof; }
        }
        /// <summary>
        /// Static, so setting MinHeight changes the limit for every solver instance. It is compared
        /// with the z of the target after conversion to the arm frame.
        /// </summary>
        private static double minHeight = -0.240;
        public static double MinHeight
        {
            get { return minHeight; }
            set { minHeight = value; }
        }

        /// <summary>
        /// Static gripper limits shared by all instances.
        /// </summary>
        private static int minGripper = 8000;
        public static int MinGripper
        {
            get { return minGripper; }
            set { minGripper = value; }
        }

        private static int maxGripper = 25000;
        public static int MaxGripper
        {
            get { return maxGripper; }
            set { maxGripper = value; }
        }

        /// <summary>
        /// Set true at the start of each public Ikine call and false just before each of its
        /// throws.
        /// </summary>
        bool ikineCorrect;
        /// <summary>
        /// Iteration cap: a solve that has not converged within this many steps throws.
        /// </summary>
        private int ilimit = 100;
        /// <summary>
        /// Convergence threshold on the norm of the position error, in the same units as the
        /// coordinates.
        /// </summary>
        private double tol = 0.2;
        /// <summary>
        /// Step scale used only by the private Ikine overload.
        /// </summary>
        private int alpha = 1;

        /// <summary>
        /// Per-joint link lengths, passed to getMatrixA as a.
        /// </summary>
        Matrix<double> armLength;
        /// <summary>
        /// Per-joint link twists in radians, passed to getMatrixA as alpha; only the first joint is
        /// twisted (π/2).
        /// </summary>
        Matrix<double> armAngles;
        /// <summary>
        /// startPoint seeds the next solve and holds the last accepted solution; startPointSave
        /// holds the one before it, for rollback.
        /// </summary>
        Matrix<double> startPoint, startPointSave;

        //pozice kinectu [m]
        Matrix<double> kinectStartCoordinate;
        public Matrix<double> KinectStartCoordinate
        {
            get { return kinectStartCoordinate; }
            set { kinectStartCoordinate = value; }
        }

        public void SetKinectStartCoordinate(double startX, double startY, double startZ)
        {
            KinectStartCoordinate = DenseMatrix.OfArray(new double[,]
                {{ startX,
                   startY,
                   startZ }});
        }

        /// <summary>
        /// A 4x4 identity served as both Base and Tool, so neither adds an offset. Changing it
        /// alters Fkine and jacobn together.
        /// </summary>
        private Matrix<double> matrixDiagonal;

        private Matrix<double> Base
        {
            get { return matrixDiagonal; }
        }

        private Matrix<double> Tool
        {
            get { return matrixDiagonal; }
        }

        Matrix<double> anglesStartPosition;

        /// <summary>
        /// Nastavi natvrdo uvodni pozice kloubu pro vypocet inverzni kinematicke ulohy
        /// </summary>
        /// <param name="alfa">Alfa uhel kloubu v radianech</param>
        /// <param name="beta">Beta uhel kloubu v radianech</param>
        /// <param name="gama">Gama uhel kloubu v radianech</param>
        /// <param name="delta">Delta uhel kloubu v radianech</param>
        public void SetAnglesStartPosition(double alfa, double beta, double gama, double delta)
        {
            // Must be a 1x4 row, or Fkine's column check silently returns identity.
            anglesStartPosition = DenseMatrix.OfArray(new double[,]
            {{alfa, beta, gama, delta }});
            // All three fields refer to one matrix instance. The solver builds new matrices (q = q
            // + dq) rather than editing it. Calling this also discards the warm start, so the next
            // solve begins here.
            startPoint = anglesStartPosition;
            startPointSave = anglesStartPosition;
        }
        public Matrix<double> AnglesStartPosition
        {
            get { return anglesStartPosition; }
        }

        public KatanaInversKinematics(double startX, double startY, double startZ)
        {
            ikineCorrect = true;

            /// nastaveni uvodni pozice kloubu (v radianech) 
            /// Alfa uhel je mozne nastavit a=PI
            /// Default hodnoty PI/2, +-PI/4                     
            armLength = DenseMatrix.OfArray(new double[,] { { 0, 0.190, 0.139, 0.315 } });
            // Link twists: only joint 0 rotates its following axis by 90° about x.
            armAngles = DenseMatrix.OfArray(new double[,] { { Math.PI / 2, 0, 0, 0 } });

            //matice pro nasobeni diagonalami
            matrixDiagonal = DenseMatrix.CreateDiagonal(4, 4, 1);

            //uvodni pozice natvrdo
            anglesStartPosition = DenseMatrix.OfArray(new double[,] 
                {{ 0, Math.PI/2, -Math.PI/4, -Math.PI/4 }});
            // Default seed (0, π/2, -π/4, -π/4) radians, shared by startPoint and startPointSave
            // until the first successful solve.
            startPoint = anglesStartPosition;
            startPointSave = anglesStartPosition;

            // The sensor zero point, kept as a 1x3 row because KinectToKatana subtracts it from a
            // 1x3 offset.
            kinectStartCoordinate = DenseMatrix.OfArray(new double[,]
                {{ startX,
                   startY,
                   startZ }});
        }

        //krok 1
        Matrix<double> getMatrixA(double alpha, double a, double q)
        {
            // Denavit–Hartenberg link transform with zero offset d: rotate q about z, move a along
            // x, then twist alpha about x.
            double sinAlpha = Math.Sin(alpha), cosAlpha = Math.Cos(alpha),
                sinQ = Math.Sin(q), cosQ = Math.Cos(q);
            // The translation column is (a·cosQ, a·sinQ, 0); for example, q = 0 and a = 0.190 give
            // (0.190, 0, 0).
            Matrix<double> res = DenseMatrix.OfArray(
                new double[4, 4] 
                {{  cosQ, -sinQ*cosAlpha, sinQ*sinAlpha, a*cosQ},
                 {  sinQ, cosQ*cosAlpha, -cosQ*sinAlpha, a*sinQ},
                 {  0, sinAlpha, cosAlpha, 0},
                 {  0,  0,  0,  1} });
            return res;
        }

        //krok 2
        /// <summary>
        /// Vypocte matici N s pozici kloubu po dosazeni matice pocatecnich pozic kloubu
        /// </summary>
        /// <param name="q">Matice pocatecnich pozic kloubu v radianech 1x4</param>
        /// <returns>Matice N s pozici kloubu v radianech 4x4</returns>
        Matrix<double> Fkine(Matrix<double> q)
        {
            // If q does not have Dof columns, the identity is returned with no error.
            Matrix<double> T = DenseMatrix.CreateDiagonal(4, 4, 1);
            if (q.ColumnCount == Dof)
            {
                T = Base;
                for (int i = 0; i < Dof; i++)
                {
                    // Chained left to right from Base through joints 0..3, so the result maps the
                    // last link's frame into the base frame.
                    T = T.Multiply(getMatrixA(armAngles[0, i], armLength[0, i], q[0, i]));
                }
                T = T.Multiply(Tool);
            }
            return T;
        }

        public Matrix<double> Fkine(double angle1, double angle2, double angle3, double angle4)
        {
            // Unlike the private overload, this returns the positions of the intermediate joints
            // rather than the end pose.
            Matrix<double> q, T = DenseMatrix.CreateDiagonal(4, 4, 1), N = DenseMatrix.CreateDiagonal(4, 4, 1);
            q = DenseMatrix.OfArray(new double[,]
                { { angle1, angle2, angle3, angle4 } });
            if (q.ColumnCount == Dof)
            {
                T = Base;
                for (int i = 0; i < Dof; i++)
                {
                    T = T.Multiply(getMatrixA(armAngles[0, i], armLength[0, i], q[0, i]));
                    // Row i holds the translation column (x, y, z, 1) after joint i, rounded to 8
                    // decimals. With all angles 0 the rows are (0,0,0,1), (0.19,0,0,1),
                    // (0.329,0,0,1) and (0.644,0,0,1). Tool is not applied here.
                    N.SetRow(i, new double[4] { Math.Round(T[0, 3], 8), Math.Round(T[1, 3], 8), Math.Round(T[2, 3], 8), Math.Round(T[3, 3], 8) });
                }
            }
            return N;
        }

    
        //krok 3
        Matrix<double> jacob0(Matrix<double> q)
        {
            // Expresses the tool-frame Jacobian from jacobn in base-frame coordinates.
            Matrix<double> J, R, JR;
            J = jacobn(q);
            R = Fkine(q);
            // Upper-left 3x3 rotation of the end pose.
            R = R.SubMatrix(0, 3, 0, 3);
            JR = DenseMatrix.Create(6, 6, 0);
            JR.SetSubMatrix(0, 0, R);
            // Block-diagonal [R 0; 0 R], so both the linear rows and the angular rows of J are
            // rotated by the same R.
            JR.SetSubMatrix(3, 3, R);
            JR = JR.Multiply(J);
            return JR;
        }
 
        //krok 4
        Matrix<double> jacobn(Matrix<double> q)
        {
            Matrix<double> J, Tn, mat0, mat3;
            // Six rows (three linear, three angular) by one column per joint.
            J = DenseMatrix.Create(6, Dof, 0);
            Tn = Tool;
            // Walks from the last joint backward, so after each step Tn maps the frame at joint
            // i's axis to the tool.
            for (int i = Dof - 1; i >= 0; i--)
            {
                Tn = (getMatrixA(armAngles[0, i], armLength[0, i], q[0, i])).Multiply(Tn);
                // Linear column for a revolute joint: the cross product of the joint z axis with
                // the position, expressed in the tool frame. Every joint is treated as revolute.
                mat0 = DenseMatrix.OfArray(new Double[,]
                    { { -Tn[0, 0]*Tn[1,3]+Tn[1,0]*Tn[0,3] },
                      { -Tn[0, 1]*Tn[1,3]+Tn[1,1]*Tn[0,3] },
                      { -Tn[0, 2]*Tn[1,3]+Tn[1,2]*Tn[0,3] } });
                // The third row of Tn's rotation, transposed, is the joint axis seen from the tool
                // frame; it fills the angular rows.
                mat3 = Tn.SubMatrix(2, 1, 0, 3).Transpose();
                J.SetSubMatrix(0, i, mat0);
                J.SetSubMatrix(3, i, mat3);
            }
            return J;
        }


        //krok 6
        Matrix<double> Ikine(Matrix<double> T, Matrix<double> q)
        {
            Matrix<double> M = DenseMatrix.Create(6, 1, 1);
            M.SetSubMatrix(4, 0, DenseMatrix.Create(2, 1, 0));
            Matrix<double> E = DenseMatrix.Create(1, 4, 0);
            Matrix<double> J = jacob0(q);
            J = J.SubMatrix(0, 4, 0, 4);
            // This only warns; the solve still proceeds.
            if (J.ConditionNumber() > 100)
            {
                Console.WriteLine("Initial joint angles results in near-singular configuration, this may slow convergence");
            }
            double lastNe = double.PositiveInfinity;
            // Starts at infinity so the first divergence comparison can never warn.
            Matrix<double> lastp = DenseMatrix.Create(6, 1, double.PositiveInfinity);

            int iter = 0;
            do
            {
                iter++;
                if (iter > ilimit)
                {
                    Console.WriteLine("Prekrocen pocet iteraci {0} s konecnou chybou {1}", this.ilimit, lastNe);
                    DenseMatrix.Create(1, Dof, 0);
                    throw new Exception(String.Format("Prekrocen pocet iteraci {0} s konecnou chybou {1}", this.ilimit, lastNe));
                }
                Matrix<double> Ne = Fkine(q);
                // Only the position is compared; the orientation rows are zero, so orientation is
                // not solved.
                Matrix<double> diff = DenseMatrix.OfArray(new double[,] {
                { T[0, 3]-Ne[0, 3] },
                { T[1, 3] - Ne[1, 3] },
                { T[2, 3] - Ne[2, 3] },
                { 0 },
                { 0 },
                { 0 }
                });
                Matrix<double> Je = jacob0(q);
                // Jacobian-transpose step using the top-left 4x4. The fourth row meets a zero
                // error, so only the linear rows move q.
                Matrix<double> dq = (Je.SubMatrix(0, 4, 0, 4).Transpose()).Multiply(diff.SubMatrix(0, 4, 0, 1));
                dq = alpha * dq;
                q = q + dq.Transpose();
                // The error is measured before this update, so the returned q has had one more
                // step than the error that ended the loop.
                lastNe = diff.SubMatrix(0, 4, 0, 1).L2Norm();
                if (diff.L2Norm() > 1.5 * lastp.L2Norm())
                {
                    Console.WriteLine("Solution diverging, try reducing alpha");
                }
                lastp = diff;

            } while (!(lastNe <= tol));
            return q;
        }


        /// <summary>
        /// Metoda pro vypocet inverzni kinematicke ulohy pro robotickou ruku
        /// </summary>
        public Matrix<double> Ikine(double x, double y, double z)
        {
            Matrix<double> T;

            // Warm start from the previous successful solution.
            Matrix<double> q = startPoint;
            ikineCorrect = true;
            Matrix<double> kinectCoordinate = DenseMatrix.OfArray(
                new double[,]
                {
                    {x,
                     y,
                     z}
                });
            //prevod ze souradneho sytemu kinectu do katany, jde pouze o otocene osy kinectu
            // Input is in Kinect coordinates relative to kinectStartCoordinate; the height check
            // needs the result in arm coordinates.
            Matrix<double> katana = CoordinateSystem.KinectToKatana(this.kinectStartCoordinate, kinectCoordinate);
            //Kontrola minimalni velikosti ruky MIN=-0.24
            if (katana[0,2] < minHeight)
            {
                // Rollback to the previous seed before throwing, so the next call does not start
                // from the rejected state.
                startPoint = startPointSave;
                ikineCorrect = false;
                throw new Exception(String.Format("Prekrocena minimální povolená výška {0}", minHeight));
            }

            // Only the translation of T is used later; the rotation taken from the start pose does
            // not enter diff.
            T = Fkine(startPoint);

            // The target overwrites the translation, so diff becomes target minus the current end
            // position.
            T[0, 3] = katana[0, 0];
            T[1, 3] = katana[0, 1];
            T[2, 3] = katana[0, 2];

            double lastNe = double.PositiveInfinity;

            int iter = 0;
            do
            {
                iter++;
                if (iter > ilimit)
                {
                    // On hitting the iteration cap, the same rollback as for the height limit is
                    // applied before throwing.
                    startPoint = startPointSave;
                    ikineCorrect = false;
                    throw new Exception(String.Format("Prekrocen pocet iteraci {0} s konecnou chybou {1}", this.ilimit, lastNe));
                }
                Matrix<double> Ne = Fkine(q);

                Matrix<double> diff = DenseMatrix.OfArray(new double[,] 
                {
                        {( T[0, 3]-Ne[0, 3] ) },
                        {( T[1, 3] - Ne[1, 3] )},
                        {( T[2, 3] - Ne[2, 3] )},
                        { 0 },
                        { 0 },
                        { 0 }
                    });

                Matrix<double> Je = jacob0(q);
                // Full Jacobian-transpose step, with no alpha scaling and no divergence check.
                Matrix<double> dq = (Je.SubMatrix(0, 4, 0, 4).Transpose().Multiply(diff.SubMatrix(0, 4, 0, 1)));

                q = q + dq.Transpose();

                lastNe = diff.SubMatrix(0, 4, 0, 1).L2Norm();

            } while (!(lastNe <= tol));
            if (ikineCorrect)
            {
                // Order matters: the old seed is saved before startPoint is overwritten, so
                // startPointSave always holds the one preceding solution for rollback.
                startPointSave = startPoint;
                startPoint = q;
                return q;
            }
            else
                return startPoint;
        }
    }
}
