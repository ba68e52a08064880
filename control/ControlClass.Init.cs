/*
 * Opens the arm through the native library on m_portNumber, applies the velocity, acceleration and
 * linear velocity limits, and forwards calibration, linear moves and sensor reads to it. Every
 * method here passes the pointer that Init stores in katanaObj, so Init has to succeed before any
 * of them is called; CKatana_ functions get that same pointer cast to CKatana*.
 */
using System;

namespace control
{
    public partial class ControlClass
    {
        private unsafe void Init()
        {
            katanaObj = NativeMethods.CLMBase_Create(m_portNumber);
            // A null pointer means the port could not be opened; the exception carries the port
            // number, and no limit is set on that path.
            if (katanaObj == null)
            {
                throw new Exception(String.Format("Katanu na portu {0} nelze otevrit", m_portNumber));
            }
            NativeMethods.CKatana_SetRobotVelocityLimit((CKatana*)katanaObj, m_robotVelocityLimit);
            NativeMethods.CKatana_SetRobotAccelerationLimit((CKatana*)katanaObj, m_robotAccelerationLimit);
            SetMaximumLinearVelocity(m_robotLinearVelocityLimit);
        }

        public unsafe void Calibrate()
        {
            NativeMethods.CKatana_Calibrate((CKatana*)katanaObj);
        }

        public unsafe void MoveRobotLinearTo(double x, double y, double z, double phi, double theta, double psi, bool waitUntilReached)
        {
            NativeMethods.CLMBase_MoveRobotLinearTo(katanaObj, x, y, z, phi, theta, psi, waitUntilReached, -1);
        }

        public unsafe Int16 getSenzoryData(int sensorNumber)
        {
            return NativeMethods.CKatana_getSensorData((CKatana*)katanaObj, sensorNumber);
        }
    }
}
