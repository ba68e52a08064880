/*
 * Wraps a native robot-arm object held as a raw pointer and forwards gripper, single-motor and
 * Cartesian move requests, plus motor-count, encoder and pose queries, to NativeMethods. Every
 * call uses the same katanaObj pointer, cast to CKatana* or CikBase* as each native function
 * expects. Both constructors store the port and limit values first and call Init last.
 */
using System;

namespace control
{
    public partial class ControlClass
    {
        /// <summary>
        /// Shared by every method here and cast per call, so it must point at an object that the
        /// native side accepts as CLMBase, CKatana and CikBase alike.
        /// </summary>
        public unsafe CLMBase* katanaObj;
        private int m_portNumber;
        private Int16 m_robotVelocityLimit;
        private Int16 m_robotLinearVelocityLimit;
        private Int16 m_robotAccelerationLimit;
        private unsafe TKatGNL* m_tKatGnl;

        private unsafe void SetMaximumLinearVelocity(int newMaximum)
        {
            NativeMethods.CLMBase_SetMaximumLinearVelocity(katanaObj, newMaximum);
        }

        public ControlClass(int portNumber, Int16 robotVelocityLimit, Int16 robotLinearVelocityLimit, Int16 robotAccelerationLimit)
        {
            m_portNumber = portNumber;
            m_robotVelocityLimit = robotVelocityLimit;
            m_robotLinearVelocityLimit = robotLinearVelocityLimit;
            m_robotAccelerationLimit = robotAccelerationLimit;
            Init();
        }

        public ControlClass()
        {
            // Defaults when no arguments are given: port 5, both velocity limits 55, acceleration
            // limit 1.
            m_portNumber = 5;
            m_robotVelocityLimit = 55;
            m_robotLinearVelocityLimit = 55;
            m_robotAccelerationLimit = 1;
            Init();
        }

        public unsafe void OpenGripper(bool waitUntilReached, int waitTimeout)
        {
            NativeMethods.CKatana_OpenGripper((CKatana*)katanaObj, waitUntilReached, waitTimeout);
        }

        public unsafe void OpenGripper()
        {
            // Shorthand for OpenGripper(false, 100), so the caller does not wait for the gripper.
            NativeMethods.CKatana_OpenGripper((CKatana*)katanaObj, false, 100);
        }

        public unsafe void CloseGripper(bool waitUntilReached, int waitTimeout)
        {
            NativeMethods.CKatana_CloseGripper((CKatana*)katanaObj, waitUntilReached, waitTimeout);
        }

        public unsafe void MoveRobotTo(double x, double y, double z, double phi, double theta, double psi, bool waitUntilReached)
        {
            // The final native argument is fixed at -1 and is not exposed to callers.
            NativeMethods.CikBase_MoveRobotTo((CikBase*)katanaObj, x, y, z, phi, theta, psi, waitUntilReached, -1);
        }

        public unsafe void MoveMotorTo(Int16 motorNumber, double goalAngleRadian, bool waitUntilReached)
        {
            NativeMethods.CKatana_MoveMotorTo((CKatana*)katanaObj, motorNumber, goalAngleRadian, waitUntilReached, 0);
        }

        public unsafe void MoveMotorBy(Int16 motorNumber, double changeAngleRadian, bool waitUntilReached)
        {
            NativeMethods.CKatana_MoveMotorBy((CKatana*)katanaObj, motorNumber, changeAngleRadian, waitUntilReached, 0);
        }

        public unsafe void MoveMotorToEnc(Int16 motorNumber, int encoderValue, bool waitUntilReached)
        {
            // Besides the caller's values, 100 and 0 are always passed as the last two native
            // arguments.
            NativeMethods.CKatana_MoveMotorToEnc((CKatana*)katanaObj, motorNumber, encoderValue, waitUntilReached, 100, 0);
        }

        public unsafe void MoveMotorByEnc(Int16 motorNumber, int changeEncoderValue, bool waitUntilReached)
        {
            NativeMethods.CKatana_MoveMotorByEnc((CKatana*)katanaObj, motorNumber, changeEncoderValue, waitUntilReached, 0);
        }

        public unsafe void MovDegreese(int idx, double targetPositionDegrees, bool waitUntilReached)
        {
            // idx is an int here, while the other motor methods take an Int16 motor number.
            NativeMethods.CKatana_MoveMotorInDegrees((CKatana*)katanaObj, idx, targetPositionDegrees, waitUntilReached, 100, -1);
        }

        public unsafe Int16 GetNumberOfMotors()
        {
            return NativeMethods.CKatana_getNumberOfMotors((CKatana*)katanaObj);
        }

        public unsafe int getMotorEncoders(Int16 motorNumber)
        {
            // The third native argument is fixed at true for every encoder read.
            return NativeMethods.CKatana_getMotorEncoders((CKatana*)katanaObj, motorNumber, true);
        }

        /// <summary>
        /// Writes the pose through the six caller-supplied pointers, which must all be valid. Each
        /// is zeroed first, so any value the native call leaves untouched reads as 0.
        /// </summary>
        public unsafe void getCoordinates(double* x, double* y, double* z, double* phi, double* theta, double* psi)
        {
            *x = 0;
            *y = 0;
            *z = 0;
            *phi = 0;
            *theta = 0;
            *psi = 0;

            NativeMethods.CikBase_getPosition((CikBase*)katanaObj, x, y, z, phi, theta, psi, true);
        }
    }
}
