/*
 * Maps solver joint angles onto motor commands of a KatanaControlNet instance passed to the
 * constructor. It also holds linear encoder-to-radian conversions that match the ones in
 * KatanaControlNet.
 */
using InverseKinematics;
using KatanaControl;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;

namespace Katana
{
    public class KatanaCalc
    {
        private KatanaControlNet kcn;

        public KatanaCalc(KatanaControlNet kcn)
        {
            this.kcn = kcn;
        }


        public void moveMotorsToPos(double alfa, double beta, double gama, double delta, double roundDigits)
        {
            // Motors 0–3 receive α+π, β, γ+π and π−δ, the same offsets Program uses for printing.
            // None of these calls waits for the motion to finish. roundDigits is cast to int, and
            // Math.Round throws outside 0–15.
            kcn.MoveMotorTo(0, Math.Round(alfa + Math.PI, (int)roundDigits), false);
            kcn.MoveMotorTo(1, Math.Round(beta, (int)roundDigits), false);
            kcn.MoveMotorTo(2, Math.Round(gama+ Math.PI, (int)roundDigits), false);
            kcn.MoveMotorTo(3, Math.Round(Math.PI-delta, (int)roundDigits), false);
        }
        
        public void moveToDefPos()
        {
            // Sets six motors by raw encoder counts in sequence without waiting, so the moves can
            // overlap.
            kcn.MoveMotorToEnc(0,  6400, false);
            kcn.MoveMotorToEnc(1, -21443, false);
            kcn.MoveMotorToEnc(2, -11302, false);
            kcn.MoveMotorToEnc(3,  7526, false);
            kcn.MoveMotorToEnc(4, -6000, false);
            kcn.MoveMotorToEnc(5, 20000, false);
        }

        public double EnkoderToRad(int numberOfMotor, int encoders)
        {
            switch (numberOfMotor)
            {
                case 0:
                    // Each case is linear, for example motor 0 with -20200 encoders gives 0 rad.
                    // Unknown motor numbers print a message and return 0.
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
        /// Numbers motors 1–5, while EnkoderToRad uses 0–4. The int cast truncates toward zero.
        /// Unknown numbers print a message and return int.MaxValue.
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
    }

}
