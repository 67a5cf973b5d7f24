/*
 * Builds a speed and current record from known coulomb, viscous, inertia and offset terms, feeds
 * it to the friction calculator, and checks the fitted coefficients, the torque addition and the
 * inertia ratio against closed forms in those terms. The tests call SetAxisPara, SetWaveData and
 * Fric_SpdDlyCal, then Fric_CofCal, and only after that ask for the ratio or the torque addition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.Servo;
using Xunit;

namespace Bravevia.IMotion.Tests.Servo
{
    /// <summary>
    /// Friction and inertia identified from a recorded speed/current run of twelve half-periods.
    /// </summary>
    public class RubCompensateCalctorTests
    {
        private const int AveDate = 140; // accuracy 0

        /// <summary>
        /// Speed ramps up and down within each 2*AveDate block, blocks alternating in sign; current =
        /// coulomb*sign + viscous*speed + inertia*acceleration + offset.
        /// </summary>
        private static RubCompensateCalctor Recorded(int coulomb, int viscous, int inertia, int offset = 0)
        {
            List<double> speed = new List<double>(), current = new List<double>();
            // Twelve blocks of 2*AveDate samples make 3360 samples in all.
            for (var n = 0; n < 12 * AveDate; n++)
            {
                // The sign flips every 280 samples, and k runs from 0 to 279 within each block.
                int sign = n / (2 * AveDate) % 2 == 0 ? 1 : -1, k = n % (2 * AveDate);
                // Speed rises from 0 to 139 with acceleration +1, then falls from 139 to 0 with
                // -1; for example, k = 150 gives v = 129.
                int v = k < AveDate ? k : 2 * AveDate - 1 - k, a = k < AveDate ? 1 : -1;
                speed.Add(sign * v);
                current.Add(sign * (coulomb + viscous * v + inertia * a) + offset);
            }
            var calctor = new RubCompensateCalctor(0);
            calctor.SetAxisPara(2, 5, 3, 4);
            calctor.SetWaveData(current, speed);
            calctor.Fric_SpdDlyCal();
            return calctor;
        }

        [Fact]
        public void LinearFrictionLawIsRecovered()
        {
            var calctor = Recorded(100, 2, 7);

            var info = calctor.Fric_CofCal();

            // Current and speed are built from the same sample, so no speed delay is found.
            Assert.Equal(0, info.SpdDly);
            Assert.Equal(2 * 690533966.0 / 10, info.VisFricGain, 3);
            Assert.Equal(100 * 6905.33966 / 10, info.CoulFricPer, 6);
            Assert.Equal(12 * 8.726646, info.AveAccFdb, 6);
            Assert.Equal(7 * 3 * 69053396.6 / (12 * 8.726646 * 10 * 4) - 100, calctor.Fric_InertiaRatioCal(), 4);
        }

        [Fact]
        public void TorqueAdditionIsTheConstantOffsetLeftAfterViscousFriction()
        {
            var calctor = Recorded(100, 2, 7, 30);
            calctor.Fric_CofCal();

            Assert.Equal(12 * 30 * 575.444972 / 10, calctor.Fric_TorqAddValCal(), 6);
        }

        [Fact]
        public void NegativeGainAndInertiaAreClampedToZero()
        {
            // A negative viscous term and zero inertia push the raw fits below zero, and both
            // results are held at 0.
            var calctor = Recorded(100, -2, 0);

            Assert.Equal(0, calctor.Fric_CofCal().VisFricGain);
            Assert.Equal(0, calctor.Fric_InertiaRatioCal());
        }
    }
}
