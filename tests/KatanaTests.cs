/*
 * Exercises the arm library through KatanaControlNet and KatanaCalc, each test with its own new
 * instance and so its own arm state. The tests cover connection and calibration, joint and
 * Cartesian moves, the gripper, and encoder–angle conversion with its motor-number ranges. One
 * test checks how KatanaCalc turns solver angles into motor positions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Katana;
using KatanaControl;
using Xunit;

namespace Tests
{
    // Runs on the KNI stand-in in stubs/KNI; each KatanaControlNet opens a new simulated arm.
    public class KatanaTests
    {
        [Fact]
        public async Task ConnectsWithLimitsAndCalibrates()
        {
            var kcn = new KatanaControlNet(3, 40, 30, 2);
            await kcn.CalibrateAsync();
            // After calibration, six motors are expected.
            Assert.Equal(6, kcn.GetNumberOfMotors());
        }

        [Fact]
        public void JointMovesSetTheEncoders()
        {
            var kcn = new KatanaControlNet(1, 55, 55, 1);
            // An absolute move to 1234 followed by a relative +100 must leave 1334, so relative
            // moves build on the current count.
            kcn.MoveMotorToEnc(2, 1234, false);
            Assert.Equal(1234, kcn.GetMotorEncoders(2));
            kcn.MoveMotorByEnc(2, 100, false);
            Assert.Equal(1334, kcn.GetMotorEncoders(2));
            kcn.MoveMotorTo(0, 1.0, true);
            // The motor is index 0 in MoveMotorTo but number 1 in RadToEnkoder, so the two calls
            // use differently based motor numbers.
            Assert.Equal(kcn.RadToEnkoder(1.0, 1), kcn.GetMotorEncoders(0));
        }

        [Fact]
        public void CartesianMovesSetThePose()
        {
            var kcn = new KatanaControlNet();
            kcn.MoveRobotTo(100, -50, 200, 0.1, 0.2, 0.3, true);
            kcn.GetCoordinates(out double x, out double y, out double z, out double phi, out double theta, out double psi);
            Assert.Equal(new[] { 100, -50, 200, 0.1, 0.2, 0.3 }, new[] { x, y, z, phi, theta, psi });

            kcn.MoveRobotLinearTo(120, 10, 180, 0.4, 0.5, 0.6, true);
            kcn.GetCoordinates(out x, out y, out z, out phi, out theta, out psi);
            Assert.Equal(new[] { 120, 10, 180, 0.4, 0.5, 0.6 }, new[] { x, y, z, phi, theta, psi });
        }

        [Fact]
        public void GripperCommandsAndSensorRead()
        {
            var kcn = new KatanaControlNet();
            kcn.OpenGripper();
            kcn.CloseGripper(true, 100);
            kcn.OpenGripper(true, 100);
            // Zero is expected from sensor 7 after the open, close and open sequence.
            Assert.Equal(0, kcn.getGripperData(7));
        }

        [Fact]
        public void EncoderAndAngleConversionsAgree()
        {
            var kcn = new KatanaControlNet();
            var calc = new KatanaCalc(kcn);
            for (int motor = 0; motor < 5; motor++)
            {
                // Each round trip must stay within one count of the start, allowing for rounding.
                // EnkoderToRad takes index motor, while RadToEnkoder takes motor + 1.
                Assert.InRange(calc.RadToEnkoder(calc.EnkoderToRad(motor, 5000), motor + 1), 4999, 5001);
                Assert.InRange(kcn.RadToEnkoder(kcn.EnkoderToRad(motor, -7000), motor + 1), -7001, -6999);
            }
            // Outside the valid ranges the conversions give fixed values: EnkoderToRad returns 0
            // for index 5 or −1, and RadToEnkoder returns int.MaxValue for number 0 or 6.
            Assert.Equal(0, calc.EnkoderToRad(5, 5000));
            Assert.Equal(int.MaxValue, calc.RadToEnkoder(1.0, 0));
            Assert.Equal(0, kcn.EnkoderToRad(-1, 5000));
            Assert.Equal(int.MaxValue, kcn.RadToEnkoder(1.0, 6));
        }

        [Fact]
        public void CalcDrivesMotorsFromSolverAngles()
        {
            var kcn = new KatanaControlNet();
            var calc = new KatanaCalc(kcn);
            calc.moveToDefPos();
            Assert.Equal(new[] { 6400, -21443, -11302, 7526, -6000, 20000 },
                new[] { 0, 1, 2, 3, 4, 5 }.Select(m => kcn.GetMotorEncoders((short)m)));

            calc.moveMotorsToPos(0.1234, 1.5, -0.7, -0.8, 2);
            // The expected angles equal the solver angles offset by π and kept to two decimals,
            // except the second: 3.1416 + 0.1234 ≈ 3.26, π − 0.7 ≈ 2.44, π + 0.8 ≈ 3.94, while 1.5
            // passes unchanged.
            Assert.Equal(kcn.RadToEnkoder(3.26, 1), kcn.GetMotorEncoders(0));
            Assert.Equal(kcn.RadToEnkoder(1.5, 2), kcn.GetMotorEncoders(1));
            Assert.Equal(kcn.RadToEnkoder(2.44, 3), kcn.GetMotorEncoders(2));
            Assert.Equal(kcn.RadToEnkoder(3.94, 4), kcn.GetMotorEncoders(3));
            // Motor 4 keeps the −6000 count set by moveToDefPos.
            Assert.Equal(-6000, kcn.GetMotorEncoders(4));
        }
    }
}
