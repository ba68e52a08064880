/*
 * Converts 3D points between coordinate frames using 4x4 homogeneous matrices built by the
 * rotation and translation helpers. KinectToOperator and both KinectToKatana overloads follow the
 * same steps. They turn a 1x3 point into a row [x, y, z, 1], transpose it into a column,
 * left-multiply it by a composed transform, transpose it back and keep the first three columns.
 * The only shared state is the fixed katanaStartCoordinate offset, which KinectToKatana adds to
 * each translation.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;

namespace InverseKinematics
{
    public static class CoordinateSystem
    {
        /// <summary>
        /// Fixed 1x3 offset that is added in KinectToKatana. It must stay a 1x3 row because it is
        /// subtracted element-wise from the caller's zero point.
        /// </summary>
        private static Matrix<double> katanaStartCoordinate = DenseMatrix.OfArray(
        new double[,]
        {
            { 0,
              0.2882878,
              0.4132878 }
        });

        /// <summary>
        /// Returns the field's own matrix instance rather than a copy, so editing it in place
        /// changes every later KinectToKatana result.
        /// </summary>
        public static Matrix<double> KatanaStartPoint
        {
            get { return katanaStartCoordinate; }
        }


        /// <summary>
        /// Homogeneous rotation about X with positive angles counter-clockwise. The fourth row and
        /// column keep w = 1 so it can be chained with GetTransitionMat.
        /// </summary>
        public static Matrix<double> GetXRotMat(double degree)
        {
            // Degrees to radians: 90 gives π/2. cos(π/2) in doubles is about 6e-17, not 0, so
            // rotated results carry tiny residues.
            double rad = Math.PI / 180 * degree;
            Matrix<double> m = DenseMatrix.OfArray(new double[,] 
                {{1, 0, 0, 0},
	            {0, Math.Cos(rad), -Math.Sin(rad), 0},
	            {0, Math.Sin(rad),  Math.Cos(rad), 0},
	            {0,              0,              0, 1}});
            return m;
        }
        /// <summary>
        /// Homogeneous rotation about Y; note that the minus sign sits in the lower-left sine,
        /// unlike the X and Z versions.
        /// </summary>
        public static Matrix<double> GetYRotMat(double degree)
        {
            double rad = Math.PI / 180 * degree;
            Matrix<double> m = DenseMatrix.OfArray(new double[,] {
	            {Math.Cos(rad),    0,  Math.Sin(rad), 0},
	            {0,                1,  0, 			0},
	            {-Math.Sin(rad),  0,  Math.Cos(rad), 0},
	            {0,              0,  0,             1} });
        return m;
        }

        /// <summary>
        /// Homogeneous rotation about Z, mixing only x and y.
        /// </summary>
        public static Matrix<double> GetZRotMat(double degree)
        {
            double rad = Math.PI / 180 * degree;
            Matrix<double> m = DenseMatrix.OfArray(new double[,] {
	            {Math.Cos(rad), -Math.Sin(rad), 0, 0},
	            {Math.Sin(rad),  Math.Cos(rad), 0, 0},
	            {0,                0, 			1, 0},
	            {0,              0,             0, 1} });
        return m;
        }

        /// <summary>
        /// Homogeneous translation: multiplying it by a column [x, y, z, 1] gives [x+dx, y+dy,
        /// z+dz, 1].
        /// </summary>
        public static Matrix<double> GetTransitionMat(double dx, double dy, double dz)
        {
            Matrix<double> m;
            double[,] matrix = {{1, 0, 0, 0},
						        {0, 1, 0, 0},
    						    {0, 0, 1, 0}, 
	    					    {0, 0, 0, 1}};
            // The offsets go in the last column so they are scaled by w = 1 and added to the
            // point.
            matrix[0, 3] = dx;
            matrix[1, 3] = dy;
            matrix[2, 3] = dz;
            m = DenseMatrix.OfArray(matrix);
            return m;
        }


        /// <summary>
        /// Prevod souradniceho systemu kinectu do souradneho systemu operatora. Natoceni o 180 stupnu podle osy Y a posuv do souradneho systemu operatra
        /// </summary>
        /// <param name="zeroPoint">Nulovy bod kinectu</param>
        /// <param name="nextPoint">Vektor x, y, z</param>
        public static Matrix<double> KinectToOperator(Matrix<double> zeroPoint, Matrix<double> nextPoint)
        {
            // Only the first three columns of nextPoint are read. The appended 1 is the
            // homogeneous w that makes the translation take effect.
            Matrix<double> kinectMatrix = DenseMatrix.OfArray(new double[,]
                { { nextPoint[0, 0], nextPoint[0, 1], nextPoint[0, 2], 1} });
            // The rightmost factor acts first, so the point is shifted by -zeroPoint and then
            // rotated 180° about Y, giving (-(x-x0), y-y0, -(z-z0)).
            Matrix<double> trans = GetYRotMat(180) * GetTransitionMat(-zeroPoint[0, 0], -zeroPoint[0, 1], -zeroPoint[0, 2]);
            // The point is stored as a row, so it is transposed into a column for left
            // multiplication by the 4x4 transform.
            Matrix<double> result = trans * kinectMatrix.Transpose();
            // Back to a row, and SubMatrix(0,1,0,3) drops w, leaving a 1x3 result.
            result = result.Transpose().SubMatrix(0, 1, 0, 3);
            return result;
        }

        /// <summary>
        /// Prevod souradniceho systemu kinectu do souradneho systemu katany, predtim se nastavi aktualni pozice operatora a pote se
        /// vypocte vzdalenost mezi nulovym bodem katany a aktualni pozici kinectu.
        /// </summary>
        public static Matrix<double> KinectToKatana(Matrix<double> zeroPoint, Matrix<double> nextPoint)
        {
            // zeroPoint must be 1x3; MathNet throws when subtracting matrices of different sizes.
            Matrix<double> transVektor = katanaStartCoordinate - zeroPoint;

            Matrix<double> kinectMatrix = DenseMatrix.OfArray(new double[,]
                { { nextPoint[0, 0], nextPoint[0, 1], nextPoint[0, 2], 1} });

            // Applied right to left: translate by t = katanaStart - zeroPoint, rotate 90° about Y,
            // giving (z, y, -x), then 90° about X, giving the final (pz, px, py) with p = point +
            // t. Example: with zeroPoint = (0.1903076, 0.4941747, 2.349021) and nextPoint equal to
            // it, p = (0, 0.2882878, 0.4132878) and the result is about (0.4132878, 0, 0.2882878).
            Matrix<double> trans = GetXRotMat(90) * GetYRotMat(90) * GetTransitionMat(transVektor[0,0], transVektor[0, 1], transVektor[0, 2]);

            Matrix<double> result = trans * kinectMatrix.Transpose();
            result = result.Transpose().SubMatrix(0, 1, 0, 3);

            return result;
        }
        /// <summary>
        /// Scalar overload: it wraps the six values into 1x3 rows and then repeats the same
        /// transform as the matrix overload.
        /// </summary>
        public static Matrix<double> KinectToKatana(double startX, double startY, double startZ, double x, double y, double z)
        {
            Matrix<double> zeroPoint = DenseMatrix.OfArray(new double[,]
                { { startX, startY, startZ } });
            Matrix<double> nextPoint = DenseMatrix.OfArray(new double[,]
                { { x, y, z } });

            Matrix<double> transVektor = katanaStartCoordinate - zeroPoint;

            Matrix<double> kinectMatrix = DenseMatrix.OfArray(new double[,]
                { { nextPoint[0, 0], nextPoint[0, 1], nextPoint[0, 2], 1} });

            Matrix<double> trans = GetXRotMat(90) * GetYRotMat(90) * GetTransitionMat(transVektor[0, 0], transVektor[0, 1], transVektor[0, 2]);

            Matrix<double> result = trans * kinectMatrix.Transpose();
            result = result.Transpose().SubMatrix(0, 1, 0, 3);

            return result;
        }
    }
}
