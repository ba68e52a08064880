/*
 * Wraps a ControlClass instance cc and forwards motion, gripper, calibration and sensor calls to
 * it. Most methods pass their arguments unchanged. CalibrateAsync moves the call onto the thread
 * pool, and GetCoordinates bridges pointer outputs to out parameters. It also repeats the
 * encoder/radian conversions found in KatanaCalc.
 */
using System;
using System.Threading.Tasks;
using control;

namespace KatanaControl
{
    public class KatanaControlNet
    {
        /// <summary>
        /// Created in either constructor and exposed through CC, so callers can reach cc directly
        /// as well as through this wrapper.
        /// </summary>
        ControlClass cc;
        public ControlClass CC
        {
            get { return cc; }
        }

        public KatanaControlNet()
        {
            // Defaults matching the other constructor's order: port 2, velocity limit 55, linear
            // velocity limit 55, acceleration limit 1.
            cc = new ControlClass(2, 55, 55, 1);
        }
        public KatanaControlNet(int portNumber, short robotVelocityLimit, short robotLinearVelocityLimit, short robotAccelerationLimit)
        {
            cc = new ControlClass(portNumber, robotVelocityLimit, robotLinearVelocityLimit, robotAccelerationLimit);
        }

        public Task CalibrateAsync()
        {
            // Runs Calibrate on a thread-pool thread; an exception it throws surfaces when the
            // returned Task is awaited or waited on.
            return Task.Run(() => cc.Calibrate());
        }
        
        public void OpenGripper()
        {
            cc.OpenGripper();
        }

        /// <summary>
        /// waitUntilReached and waitTimeout are passed through unchanged.
        /// </summary>
        public void OpenGripper(bool waitUntilReached, int waitTimeout)
        {
            cc.OpenGripper(waitUntilReached, waitTimeout);
        }

        public void CloseGripper(bool waitUntilReached, int waitTimeout)
        {
            cc.CloseGripper(waitUntilReached, waitTimeout);
        }

        public void MoveRobotTo(double x, double y, double z, double phi, double theta, double psi, bool waitUntilReached)
        {
            cc.MoveRobotTo(x, y, z, phi, theta, psi, waitUntilReached);
        }

        public void MoveRobotLinearTo(double x, double y, double z, double phi, double theta, double psi, bool waitUntilReached)
        {
            cc.MoveRobotLinearTo(x, y, z, phi, theta, psi, waitUntilReached);
        }


        /// <summary>
        /// Motor numbers are short here, so int callers need a constant or a cast.
        /// </summary>
        public void MoveMotorTo(short motorNumber, double goalAngleRadian, bool waitUntilReached)
        {
            cc.MoveMotorTo(motorNumber, goalAngleRadian, waitUntilReached);
        }

        public void MoveMotorBy(short motorNumber, double changeAngleRadian, bool waitUntilReached)
        {
            cc.MoveMotorBy(motorNumber, changeAngleRadian, waitUntilReached);
        }

        /// <summary>
        /// Raw encoder target, bypassing the radian conversions below.
        /// </summary>
        public void MoveMotorToEnc(short motorNumber, int encoderValue, bool waitUntilReached)
        {
            cc.MoveMotorToEnc(motorNumber, encoderValue, waitUntilReached);
        }

        public void MoveMotorByEnc(short motorNumber, int changeEncoderValue, bool waitUntilReached)
        {
            cc.MoveMotorByEnc(motorNumber, changeEncoderValue, waitUntilReached);
        }

        public void MovDegreese(int idx, double targetPositionDegrees, bool waitUntilReached)
        {
            cc.MovDegreese(idx, targetPositionDegrees, waitUntilReached);
        }

        public short GetNumberOfMotors()
        {
            return cc.GetNumberOfMotors();
        }

        public int GetMotorEncoders(short motorNumber)
        {
            return cc.getMotorEncoders(motorNumber);
        }

        public void GetCoordinates(out double x, out double y, out double z, out double phi, out double theta, out double psi)
        {
            // Stack locals set to zero, so any value getCoordinates leaves unwritten is returned
            // as 0.0.
            double curX = 0.0;
            double curY = 0.0;
            double curZ = 0.0;
            double curPhi = 0.0;
            double curTheta = 0.0;
            double curPsi = 0.0;

            unsafe
            {
                // Needs the project built with unsafe code. The addresses point to stack locals,
                // which are not moved, so no fixed block is needed.
                cc.getCoordinates(&curX, &curY, &curZ, &curPhi, &curTheta, &curPsi);
            }
            x = curX;
            y = curY;
            z = curZ;
            phi = curPhi;
            theta = curTheta;
            psi = curPsi;
        }

        /// <summary>
        /// Same mappings as KatanaCalc.EnkoderToRad: motors 0–4, and 0 with a console message for
        /// any other number.
        /// </summary>
        public double EnkoderToRad(int numberOfMotor, int encoders)
        {
            switch (numberOfMotor)
            {
                case 0:
                    return (encoders + 20200) * 0.000115560546875;
                case 1:
                    return (63976 - encoders) * 0.000024256654312668462;
                case 2:
                    return (50408 - encoders) * 0.00005252677869496855;
                case 3:
                    return (encoders + 20200) * 0.000076357421875;
                case 4:
                    return (encoders + 20200) * 0.000114537109375;
                default:
                    Console.WriteLine("Neplatne cislo motoru");
                    return 0;
            }
        }
        /// <summary>
        /// Same mappings as KatanaCalc.RadToEnkoder: motors 1–5, with truncation toward zero, and
        /// int.MaxValue for any other number.
        /// </summary>
        public int RadToEnkoder(double rad, int numberOfMotor)
        {
            switch (numberOfMotor)
            {
                case 1:
                    return (int)(rad * 8653.472374803523 - 20200);
                case 2:
                    return (int)(-rad * 41225.8008507683 + 63976);
                case 3:
                    return (int)(-rad * 19037.90837445336 + 50408);
                case 4:
                    return (int)(rad * 13096.303875175854 - 20200);
                case 5:
                    return (int)(rad * 8730.794809269648 - 20200);
                default:
                    Console.WriteLine("Neplatne cislo motoru");
                    return int.MaxValue;
            }
        }

        public short getGripperData(int sensorNumber)
        {
            // Forwards sensorNumber to getSenzoryData and returns its short value unchanged.
            return cc.getSenzoryData(sensorNumber);
        }
    }
}
