/*
 * Checks the inverse kinematics solver and its coordinate mapping. It runs the program as a
 * separate process, verifies an Ikine result by feeding it back through Fkine, and checks how a
 * failed solve affects the next one. It also covers the error raised when the iteration limit runs
 * out, seeding from given start angles, and the Kinect-to-arm and Kinect-to-operator transforms.
 */
using System;
using System.Diagnostics;
using System.IO;
using InverseKinematics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Xunit;

namespace Tests
{
    public class InverseKinematicsTests
    {
        // Kinect position that Program.cs maps onto the arm's start point.
        const double X0 = 0.1903076, Y0 = 0.4941747, Z0 = 2.349021;

        [Fact]
        public void ProgramSolvesEveryRecordedLine()
        {
            // A fresh temporary directory becomes the program's working directory, so the file
            // written below is the one it finds there.
            string dir = Directory.CreateTempSubdirectory().FullName;
            // The first of the three recorded lines is the zero point itself.
            File.WriteAllText(Path.Combine(dir, "Z:\\_DP\\C#\\_kinectRawData.txt"),
                "0.1903076 0.4941747 2.349021\n0.25 0.45 2.3\n0.15 0.55 2.2\n");
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "InverseKinematics.dll"))
            {
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (Process program = Process.Start(info))
            {
                // Closing input means any read from the console ends at once instead of waiting.
                program.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // the child while the test waits for it.
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();

                Assert.Equal(0, program.ExitCode);
                Assert.Contains("line #1 180 90 135 225", output);
                Assert.Contains("line #3 ", output);
                Assert.Contains("There were 3 lines.", output);
            }
        }

        [Fact]
        public void IkineReachesTargetWithinTolerance()
        {
            var kik = new KatanaInversKinematics(X0, Y0, Z0);
            Matrix<double> q = kik.Ikine(0.3, 0.4, 2.2);

            // Takes row 3 and its first three columns from the forward result as the tip position,
            // then compares it with the target within an L2 distance of 0.2.
            Matrix<double> tip = kik.Fkine(q[0, 0], q[0, 1], q[0, 2], q[0, 3]).SubMatrix(3, 1, 0, 3);
            Matrix<double> target = CoordinateSystem.KinectToKatana(X0, Y0, Z0, 0.3, 0.4, 2.2);
            Assert.True((tip - target).L2Norm() <= 0.2);
        }

        [Fact]
        public void FailedSolveRollsSeedBackToPreviousSolution()
        {
            var kik = new KatanaInversKinematics(X0, Y0, Z0);
            kik.Ikine(0.3, 0.4, 2.2);
            // Two solves move the solver's seed twice before the failing call.
            kik.Ikine(0.1, 0.6, 2.1);
            // A point one unit below the zero point in y is expected to fail, with a message
            // containing that word.
            var e = Assert.Throws<Exception>(() => kik.Ikine(X0, Y0 - 1, Z0));
            Assert.Contains("výška", e.Message);

            // The assertion expects the next result to match a solver whose only prior solve was
            // (0.3, 0.4, 2.2), so the failed call must not leave its own state as the seed.
            var fresh = new KatanaInversKinematics(X0, Y0, Z0);
            fresh.Ikine(0.3, 0.4, 2.2);
            Assert.Equal(fresh.Ikine(0.25, 0.45, 2.3), kik.Ikine(0.25, 0.45, 2.3));
        }

        [Fact]
        public void UnreachablePointThrowsPastIterationLimit()
        {
            var kik = new KatanaInversKinematics(X0, Y0, Z0);
            // Three units beyond the zero point in x is expected to stay out of reach until 100
            // iterations run out.
            var e = Assert.Throws<Exception>(() => kik.Ikine(X0 + 3, Y0, Z0));
            Assert.Contains("Prekrocen pocet iteraci 100", e.Message);
        }

        [Fact]
        public void AnglesStartPositionSeedsTheNextSolve()
        {
            var kik = new KatanaInversKinematics(X0, Y0, Z0);
            kik.SetAnglesStartPosition(0.05, Math.PI / 2, -Math.PI / 4, -Math.PI / 4);
            // Solving for the zero point from these start angles should give a first angle within
            // 0.02 of the seeded 0.05.
            Assert.Equal(0.05, kik.Ikine(X0, Y0, Z0)[0, 0], 0.02);
        }

        [Fact]
        public void KinectZeroPointMapsOntoArmStartPoint()
        {
            Matrix<double> zero = DenseMatrix.OfArray(new double[,] { { X0, Y0, Z0 } });
            Matrix<double> start = CoordinateSystem.KinectToKatana(zero, zero);
            // The zero point maps onto (0.4132878, 0, 0.2882878), checked to 7 decimal places.
            Assert.Equal(0.4132878, start[0, 0], 7);
            Assert.Equal(0, start[0, 1], 7);
            Assert.Equal(0.2882878, start[0, 2], 7);

            Matrix<double> next = DenseMatrix.OfArray(new double[,] { { 0.3, 0.4, 2.2 } });
            // The matrix overload and the six-scalar overload must give the same point.
            Assert.Equal(CoordinateSystem.KinectToKatana(zero, next), CoordinateSystem.KinectToKatana(X0, Y0, Z0, 0.3, 0.4, 2.2));
        }

        [Fact]
        public void KinectToOperatorShiftsAndTurnsAboutY()
        {
            Matrix<double> zero = DenseMatrix.OfArray(new double[,] { { 1, 2, 3 } });
            Matrix<double> next = DenseMatrix.OfArray(new double[,] { { 1.5, 2.5, 2 } });
            Matrix<double> result = CoordinateSystem.KinectToOperator(zero, next);
            // The difference next minus zero is (0.5, 0.5, −1); the expected (−0.5, 0.5, 1)
            // negates x and z and keeps y, which is a half turn about Y.
            Assert.Equal(-0.5, result[0, 0], 9);
            Assert.Equal(0.5, result[0, 1], 9);
            Assert.Equal(1, result[0, 2], 9);
        }
    }
}
