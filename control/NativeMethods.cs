/*
 * Declares the native entry points the control code calls, each named after the native class it
 * acts on and taking a pointer to that class as its first argument. The empty structs give each
 * pointer a distinct type, so the compiler accepts only a matching pointer. A caller must
 * therefore cast, as ControlClass does with CKatana*.
 */
using System;
using System.Runtime.InteropServices;

namespace control
{
    // Native KNI objects; the managed side only holds pointers to them.
    public struct CLMBase { }
    public struct CKatana { }
    public struct CikBase { }
    public struct TKatGNL { }

    /// <summary>
    /// Calls into the native KNI library (KNI.dll on Windows, libKNI.so on Linux). The native side
    /// takes bool as a one-byte C++ bool and short as a 16-bit integer.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        /// <summary>
        /// Given without an extension, so the runtime adds the platform's prefix and suffix when it
        /// loads the library.
        /// </summary>
        const string Kni = "KNI";

        [DllImport(Kni)]
        public static extern CLMBase* CLMBase_Create(int portNumber);

        [DllImport(Kni)]
        public static extern void CKatana_SetRobotVelocityLimit(CKatana* katana, Int16 velocity);

        [DllImport(Kni)]
        public static extern void CKatana_SetRobotAccelerationLimit(CKatana* katana, Int16 acceleration);

        [DllImport(Kni)]
        public static extern void CLMBase_SetMaximumLinearVelocity(CLMBase* katana, int maximum);

        [DllImport(Kni)]
        public static extern void CKatana_Calibrate(CKatana* katana);

        [DllImport(Kni)]
        public static extern void CKatana_OpenGripper(CKatana* katana, [MarshalAs(UnmanagedType.U1)] bool waitUntilReached, int waitTimeout);

        [DllImport(Kni)]
        public static extern void CKatana_CloseGripper(CKatana* katana, [MarshalAs(UnmanagedType.U1)] bool waitUntilReached, int waitTimeout);

        [DllImport(Kni)]
        public static extern void CikBase_MoveRobotTo(CikBase* katana, double x, double y, double z, double phi, double theta, double psi, [MarshalAs(UnmanagedType.U1)] bool waitUntilReached, int waitTimeout);

        [DllImport(Kni)]
        public static extern void CLMBase_MoveRobotLinearTo(CLMBase* katana, double x, double y, double z, double phi, double theta, double psi, [MarshalAs(UnmanagedType.U1)] bool waitUntilReached, int waitTimeout);

        [DllImport(Kni)]
        public static extern void CKatana_MoveMotorTo(CKatana* katana, Int16 motorNumber, double goalAngleRadian, [MarshalAs(UnmanagedType.U1)] bool waitUntilReached, int waitTimeout);

        [DllImport(Kni)]
        public static extern void CKatana_MoveMotorBy(CKatana* katana, Int16 motorNumber, double changeAngleRadian, [MarshalAs(UnmanagedType.U1)] bool waitUntilReached, int waitTimeout);

        /// <summary>
        /// Unlike MoveMotorByEnc, this takes an encoder tolerance before the timeout, so arguments
        /// must follow the exact native order or they land in the wrong parameter.
        /// </summary>
        [DllImport(Kni)]
        public static extern void CKatana_MoveMotorToEnc(CKatana* katana, Int16 motorNumber, int encoderValue, [MarshalAs(UnmanagedType.U1)] bool waitUntilReached, int encoderTolerance, int waitTimeout);

        [DllImport(Kni)]
        public static extern void CKatana_MoveMotorByEnc(CKatana* katana, Int16 motorNumber, int changeEncoderValue, [MarshalAs(UnmanagedType.U1)] bool waitUntilReached, int waitTimeout);

        /// <summary>
        /// The motor number is an int here, while the other per-motor calls take Int16.
        /// </summary>
        [DllImport(Kni)]
        public static extern void CKatana_MoveMotorInDegrees(CKatana* katana, int motorNumber, double targetPositionDegrees, [MarshalAs(UnmanagedType.U1)] bool waitUntilReached, int encoderTolerance, int waitTimeout);

        [DllImport(Kni)]
        public static extern Int16 CKatana_getNumberOfMotors(CKatana* katana);

        /// <summary>
        /// The refresh flag chooses whether the encoders are read anew or the last read value is
        /// returned.
        /// </summary>
        [DllImport(Kni)]
        public static extern int CKatana_getMotorEncoders(CKatana* katana, Int16 motorNumber, [MarshalAs(UnmanagedType.U1)] bool refreshEncoders);

        /// <summary>
        /// The six doubles are written through pointers, so the caller passes addresses of its own
        /// variables, fixed or on the stack, for the duration of the call.
        /// </summary>
        [DllImport(Kni)]
        public static extern void CikBase_getPosition(CikBase* katana, double* x, double* y, double* z, double* phi, double* theta, double* psi, [MarshalAs(UnmanagedType.U1)] bool refreshEncoders);

        [DllImport(Kni)]
        public static extern Int16 CKatana_getSensorData(CKatana* katana, int sensorNumber);
    }
}
