/*
 * Runs the arm end to end through the library: it connects and waits for calibration to finish,
 * drives single motors by angle, encoder count and degrees, then moves in Cartesian space, works
 * the gripper, and finally hands solver angles to KatanaCalc. Each step waits for the move to end,
 * so the printed values reflect finished moves.
 */
using System;
using InverseKinematics;
using Katana;
using KatanaControl;
using MathNet.Numerics.LinearAlgebra;

namespace KatanaExample
{
    /// <summary>
    /// Drives the arm through the library as the kinectApp does: connect, calibrate, move, read back.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            KatanaControlNet kcn = new KatanaControlNet(2, 55, 55, 1);
            // Wait blocks Main until calibration ends, so no move starts on an uncalibrated arm.
            kcn.CalibrateAsync().Wait();
            Console.WriteLine("motors: " + kcn.GetNumberOfMotors());

            kcn.MoveMotorTo(0, 1.0, true);
            kcn.MoveMotorBy(0, 0.5, true);
            kcn.MoveMotorToEnc(1, 30000, true);
            kcn.MoveMotorByEnc(1, -500, true);
            kcn.MovDegreese(2, 90, true);
            // Reads back the three motors moved above, printing each count both raw and converted
            // to radians.
            for (short motor = 0; motor < 3; motor++)
            {
                int encoders = kcn.GetMotorEncoders(motor);
                Console.WriteLine("motor {0}: {1} encoders, {2} rad", motor, encoders, kcn.EnkoderToRad(motor, encoders));
            }

            kcn.MoveRobotTo(200, 0, 300, 0, 1.57, 0, true);
            kcn.MoveRobotLinearTo(250, 50, 280, 0, 1.57, 0, true);
            kcn.GetCoordinates(out double x, out double y, out double z, out double phi, out double theta, out double psi);
            Console.WriteLine("pose: {0} {1} {2} {3} {4} {5}", x, y, z, phi, theta, psi);

            kcn.OpenGripper();
            kcn.CloseGripper(true, 100);
            kcn.OpenGripper(true, 100);
            Console.WriteLine("gripper sensor 7: " + kcn.getGripperData(7));

            KatanaCalc katana = new KatanaCalc(kcn);
            katana.moveToDefPos();
            // These are the Kinect zero point that the tests use as X0, Y0 and Z0, which maps onto
            // the arm's start point.
            KatanaInversKinematics kik = new KatanaInversKinematics(0.1903076, 0.4941747, 2.349021);
            // Ikine returns one row of angles; its first four columns feed moveMotorsToPos below.
            Matrix<double> angles = kik.Ikine(0.25, 0.45, 2.3);
            katana.moveMotorsToPos(angles[0, 0], angles[0, 1], angles[0, 2], angles[0, 3], 2);
            for (short motor = 0; motor < 6; motor++)
            {
                Console.WriteLine("motor {0}: {1} encoders", motor, kcn.GetMotorEncoders(motor));
            }
        }
    }
}
