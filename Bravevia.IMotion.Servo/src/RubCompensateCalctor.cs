/*
 * Estimates a delay, friction, acceleration, inertia and torque figures for a servo axis from
 * sampled current and speed waveforms, and keeps a per-axis cache of alarm, warning, history and
 * mask codes. RubCompensateCalctor needs SetAxisPara and SetWaveData first, then Fric_SpdDlyCal,
 * then Fric_CofCal, and only after those Fric_InertiaRatioCal or Fric_TorqAddValCal, because each
 * step reads values that earlier steps left in the shared fric_stInfo. AlarmTarget's Read, Clear
 * and Write methods call the driver's communicator and, on success, pass results through the Init
 * methods, which store only changed arrays and raise the matching event. Export and Import move
 * the cached arrays to and from XML.
 */
namespace Bravevia.IMotion.Servo
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using Bravevia.IMotion.Data;
    using Bravevia.IMotion.Lib;

    /// <summary>
    /// Treats each waveform as 12 consecutive segments of AveDate samples. For a window index k
    /// from StratCal up to EndCal-1, each calculation combines twelve samples: position k in the
    /// even segments and the mirrored position AveDate-1-k in the odd ones, all shifted by SpdDly
    /// except in Fric_SpdDlyCal. The four methods differ only in the sign each segment gets.
    /// </summary>
    public class RubCompensateCalctor
    {
        /// <summary>
        /// Window sizes set by the constructor; MaxSamp is 12 times AveDate and SumCal equals
        /// EndCal minus StratCal, the number of loop passes each method makes.
        /// </summary>
        private Fric_stDataHandleNu fric_stDataHandleNu = new Fric_stDataHandleNu();

        /// <summary>
        /// Results shared between the steps: SpdDly, VisFricGain and AveAccFdb written by earlier
        /// methods are read by later ones.
        /// </summary>
        private Fric_stInfo fric_stInfo = new Fric_stInfo();

        /// <summary>
        /// The four axis constants are used only as scale factors; a zero resistance, ratedCurrent
        /// or inertia turns the double divisions into infinity or NaN rather than an exception.
        /// </summary>
        public short resistance;

        public short ratedCurrent;

        public short ratedTorque;

        public short inertia;

        /// <summary>
        /// Raw speed samples; 2400 matches MaxSamp for the 200-sample segments, while the
        /// 140-sample setting reads below index 1680 when SpdDly is 0.
        /// </summary>
        private int[] fric_swSpdFdbSamp = new int[2400];

        /// <summary>
        /// Per-window combinations indexed by the absolute window index k, so only entries StratCal
        /// to EndCal-1 (at most 180) are written, and each method overwrites them.
        /// </summary>
        private int[] fric_swSumSpdFdb = new int[200];

        /// <summary>
        /// Raw current samples, laid out the same way as the speed samples.
        /// </summary>
        private int[] fric_swIqFdbSamp = new int[2400];

        private int[] fric_slSumIqFdb = new int[200];

        /// <summary>
        /// Accuracy 0 selects 140-sample segments with window 43 to 126; any other value selects
        /// 200-sample segments with window 61 to 180.
        /// </summary>
        public RubCompensateCalctor(int accuracy)
        {
            if (accuracy == 0)
            {
                this.fric_stDataHandleNu.MaxStep = 11;
                this.fric_stDataHandleNu.MaxSamp = 1680;
                this.fric_stDataHandleNu.AveDate = 140;
                this.fric_stDataHandleNu.StratCal = 43;
                this.fric_stDataHandleNu.EndCal = 127;
                this.fric_stDataHandleNu.SumCal = 84;
                return;
            }
            this.fric_stDataHandleNu.MaxStep = 11;
            this.fric_stDataHandleNu.MaxSamp = 2400;
            this.fric_stDataHandleNu.AveDate = 200;
            this.fric_stDataHandleNu.StratCal = 61;
            this.fric_stDataHandleNu.EndCal = 181;
            this.fric_stDataHandleNu.SumCal = 120;
        }

        public void SetAxisPara(short resistance, short ratedCurrent, short ratedTorque, short inertia)
        {
            this.resistance = resistance;
            this.ratedCurrent = ratedCurrent;
            this.ratedTorque = ratedTorque;
            this.inertia = inertia;
        }

        /// <summary>
        /// Truncates each value toward zero into the sample arrays from index 0. Lists longer than
        /// 2400 throw IndexOutOfRangeException; shorter lists leave later entries holding zero or
        /// the previous call's data.
        /// </summary>
        public void SetWaveData(List<double> listCurrent, List<double> listSpeed)
        {
            for (int i = 0; i < listCurrent.Count; i++)
            {
                this.fric_swIqFdbSamp[i] = (int)listCurrent[i];
            }
            for (int j = 0; j < listSpeed.Count; j++)
            {
                this.fric_swSpdFdbSamp[j] = (int)listSpeed[j];
            }
        }

        /// <summary>
        /// Computes SpdDly, the sample shift the later steps add to every index. The segment signs
        /// run -,+,+,- three times, and no shift is applied here.
        /// </summary>
        public void Fric_SpdDlyCal()
        {
            int num = 0;
            int num2 = 0;
            num2 = this.fric_stDataHandleNu.StratCal;
            while (num2 < this.fric_stDataHandleNu.EndCal)
            {
                // With AveDate 200 and k 61 the twelve indices are 61, 338, 461, 738, 861, 1138,
                // 1261, 1538, 1661, 1938, 2061 and 2338.
                this.fric_swSumSpdFdb[num2] = -this.fric_swSpdFdbSamp[num2] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 2 - 1 - num2] + this.fric_swSpdFdbSamp[num2 + this.fric_stDataHandleNu.AveDate * 2] - this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 4 - 1 - num2] - this.fric_swSpdFdbSamp[num2 + this.fric_stDataHandleNu.AveDate * 4] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 6 - 1 - num2] + this.fric_swSpdFdbSamp[num2 + this.fric_stDataHandleNu.AveDate * 6] - this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 8 - 1 - num2] - this.fric_swSpdFdbSamp[num2 + this.fric_stDataHandleNu.AveDate * 8] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 10 - 1 - num2] + this.fric_swSpdFdbSamp[num2 + this.fric_stDataHandleNu.AveDate * 10] - this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 12 - 1 - num2];
                num += this.fric_swSumSpdFdb[num2];
                num2++;
            }
            // A negative total is clamped to a delay of 0.
            if (num < 0)
            {
                this.fric_stInfo.SpdDly = 0;
                return;
            }
            // Integer division truncates: with SumCal 120 the divisor is 7200, so a total of 36000
            // gives SpdDly 5 and a total of 7199 gives 0.
            this.fric_stInfo.SpdDly = num / (60 * this.fric_stDataHandleNu.SumCal);
        }

        /// <summary>
        /// Fits a straight line, by least squares over the window, of the current combination
        /// against the speed combination; the scaled slope becomes VisFricGain and the scaled
        /// intercept CoulFricPer. Segment signs run +,+,-,- three times, and SpdDly must already be
        /// set.
        /// </summary>
        public Fric_stInfo Fric_CofCal()
        {
            double val = 0.0;
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            int num4 = 0;
            num4 = this.fric_stDataHandleNu.StratCal;
            while (num4 < this.fric_stDataHandleNu.EndCal)
            {
                // With 200-sample segments the largest index read is 2338 plus SpdDly, so an
                // SpdDly above 61 runs past the 2400-entry array and throws.
                this.fric_swSumSpdFdb[num4] = this.fric_swSpdFdbSamp[num4 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 2 - 1 - num4 + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[num4 + this.fric_stDataHandleNu.AveDate * 2 + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 4 - 1 - num4 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[num4 + this.fric_stDataHandleNu.AveDate * 4 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 6 - 1 - num4 + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[num4 + this.fric_stDataHandleNu.AveDate * 6 + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 8 - 1 - num4 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[num4 + this.fric_stDataHandleNu.AveDate * 8 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 10 - 1 - num4 + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[num4 + this.fric_stDataHandleNu.AveDate * 10 + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 12 - 1 - num4 + this.fric_stInfo.SpdDly];
                this.fric_slSumIqFdb[num4] = this.fric_swIqFdbSamp[num4 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 2 - 1 - num4 + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[num4 + this.fric_stDataHandleNu.AveDate * 2 + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 4 - 1 - num4 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[num4 + this.fric_stDataHandleNu.AveDate * 4 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 6 - 1 - num4 + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[num4 + this.fric_stDataHandleNu.AveDate * 6 + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 8 - 1 - num4 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[num4 + this.fric_stDataHandleNu.AveDate * 8 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 10 - 1 - num4 + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[num4 + this.fric_stDataHandleNu.AveDate * 10 + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 12 - 1 - num4 + this.fric_stInfo.SpdDly];
                val += this.fric_swSumSpdFdb[num4];
                num += this.fric_slSumIqFdb[num4];
                // The products are taken in long so two large int combinations cannot overflow
                // before they reach the double accumulator.
                num2 += (long)this.fric_swSumSpdFdb[num4] * (long)this.fric_swSumSpdFdb[num4];
                num3 += (long)this.fric_swSumSpdFdb[num4] * (long)this.fric_slSumIqFdb[num4];
                num4++;
            }
            // Dividing the plain sums by 12 and the squared and cross sums by 144 turns each
            // combination into its per-segment average before the fit.
            val /= 12.0;
            num /= 12.0;
            num2 /= 144.0;
            num3 /= 144.0;
            // Change of the speed combination from the first to the last window index, divided by
            // the SumCal-1 steps between them and scaled; it reads fric_swSumSpdFdb before a later
            // method overwrites it.
            this.fric_stInfo.AveAccFdb = (double)(this.fric_swSumSpdFdb[this.fric_stDataHandleNu.EndCal - 1] - this.fric_swSumSpdFdb[this.fric_stDataHandleNu.StratCal]) * 8.726646 / (double)(this.fric_stDataHandleNu.SumCal - 1);
            // Least-squares slope with N = SumCal: (N·Σxy − Σx·Σy) / (N·Σx² − (Σx)²), scaled and
            // divided by resistance × ratedCurrent. If every speed combination is equal, the
            // divisor is zero and the result is infinity or NaN.
            this.fric_stInfo.VisFricGain = (num3 * (double)this.fric_stDataHandleNu.SumCal - val * num) * 690533966.0 / ((num2 * (double)this.fric_stDataHandleNu.SumCal - val * val) * (double)(this.resistance * this.ratedCurrent));
            // Least-squares intercept (Σx²·Σy − Σxy·Σx) over the same divisor; unlike the slope it
            // is not clamped.
            this.fric_stInfo.CoulFricPer = (num2 * num - num3 * val) * 6905.33966 / (((double)this.fric_stDataHandleNu.SumCal * num2 - val * val) * (double)this.resistance * (double)this.ratedCurrent);
            if (this.fric_stInfo.VisFricGain < 0.0)
            {
                this.fric_stInfo.VisFricGain = 0.0;
            }
            return this.fric_stInfo;
        }

        /// <summary>
        /// Removes from each current combination the viscous part that VisFricGain predicts from
        /// the speed combination, then divides the remainder by AveAccFdb, so Fric_CofCal must run
        /// first. Segment signs run +,-,-,+ three times.
        /// </summary>
        public double Fric_InertiaRatioCal()
        {
            int num = 0;
            double num2 = 0.0;
            num = this.fric_stDataHandleNu.StratCal;
            while (num < this.fric_stDataHandleNu.EndCal)
            {
                this.fric_swSumSpdFdb[num] = this.fric_swSpdFdbSamp[num + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 2 - 1 - num + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[num + this.fric_stDataHandleNu.AveDate * 2 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 4 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[num + this.fric_stDataHandleNu.AveDate * 4 + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 6 - 1 - num + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[num + this.fric_stDataHandleNu.AveDate * 6 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 8 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[num + this.fric_stDataHandleNu.AveDate * 8 + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 10 - 1 - num + this.fric_stInfo.SpdDly] - this.fric_swSpdFdbSamp[num + this.fric_stDataHandleNu.AveDate * 10 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 12 - 1 - num + this.fric_stInfo.SpdDly];
                this.fric_slSumIqFdb[num] = this.fric_swIqFdbSamp[num + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 2 - 1 - num + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[num + this.fric_stDataHandleNu.AveDate * 2 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 4 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[num + this.fric_stDataHandleNu.AveDate * 4 + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 6 - 1 - num + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[num + this.fric_stDataHandleNu.AveDate * 6 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 8 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[num + this.fric_stDataHandleNu.AveDate * 8 + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 10 - 1 - num + this.fric_stInfo.SpdDly] - this.fric_swIqFdbSamp[num + this.fric_stDataHandleNu.AveDate * 10 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 12 - 1 - num + this.fric_stInfo.SpdDly];
                // The viscous term inverts the scaling in Fric_CofCal: the slope in sample units
                // is VisFricGain × resistance × ratedCurrent / 690533966, times the speed
                // combination.
                num2 += (double)this.fric_slSumIqFdb[num] - (double)this.fric_swSumSpdFdb[num] * this.fric_stInfo.VisFricGain * (double)this.resistance * (double)this.ratedCurrent / 690533966.0;
                num++;
            }
            num2 /= 12.0;
            // The scaled ratio minus 100. An AveAccFdb of 0 makes this infinity or NaN, and NaN
            // passes the clamp below unchanged.
            this.fric_stInfo.InertiaRatio = num2 * (double)this.ratedTorque * 69053396.6 / (this.fric_stInfo.AveAccFdb * (double)this.resistance * (double)this.ratedCurrent * (double)this.inertia * (double)this.fric_stDataHandleNu.SumCal) - 100.0;
            if (this.fric_stInfo.InertiaRatio < 0.0)
            {
                this.fric_stInfo.InertiaRatio = 0.0;
            }
            return this.fric_stInfo.InertiaRatio;
        }

        /// <summary>
        /// Adds all twelve segments with the same sign and sums the current left after the viscous
        /// part, so it needs VisFricGain from Fric_CofCal. Unlike the other methods, the total is
        /// not divided by 12 before scaling.
        /// </summary>
        public double Fric_TorqAddValCal()
        {
            int num = 0;
            double num2 = 0.0;
            num = this.fric_stDataHandleNu.StratCal;
            while (num < this.fric_stDataHandleNu.EndCal)
            {
                this.fric_swSumSpdFdb[num] = this.fric_swSpdFdbSamp[num + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 2 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[num + this.fric_stDataHandleNu.AveDate * 2 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 4 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[num + this.fric_stDataHandleNu.AveDate * 4 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 6 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[num + this.fric_stDataHandleNu.AveDate * 6 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 8 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[num + this.fric_stDataHandleNu.AveDate * 8 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 10 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[num + this.fric_stDataHandleNu.AveDate * 10 + this.fric_stInfo.SpdDly] + this.fric_swSpdFdbSamp[this.fric_stDataHandleNu.AveDate * 12 - 1 - num + this.fric_stInfo.SpdDly];
                this.fric_slSumIqFdb[num] = this.fric_swIqFdbSamp[num + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 2 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[num + this.fric_stDataHandleNu.AveDate * 2 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 4 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[num + this.fric_stDataHandleNu.AveDate * 4 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 6 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[num + this.fric_stDataHandleNu.AveDate * 6 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 8 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[num + this.fric_stDataHandleNu.AveDate * 8 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 10 - 1 - num + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[num + this.fric_stDataHandleNu.AveDate * 10 + this.fric_stInfo.SpdDly] + this.fric_swIqFdbSamp[this.fric_stDataHandleNu.AveDate * 12 - 1 - num + this.fric_stInfo.SpdDly];
                num2 += (double)this.fric_slSumIqFdb[num] - (double)this.fric_swSumSpdFdb[num] * this.fric_stInfo.VisFricGain * (double)this.resistance * (double)this.ratedCurrent / 690533966.0;
                num++;
            }
            this.fric_stInfo.TorqAddPer = num2 * 575.444972 / (double)(this.ratedCurrent * this.fric_stDataHandleNu.SumCal * this.resistance);
            return this.fric_stInfo.TorqAddPer;
        }
    }

    /// <summary>
    /// Holds one cached int array per axis for alarms, warnings, history alarms and alarm masks,
    /// each indexed by axis number.
    /// </summary>
    [TargetDescription("Message", new string[] { "alarm" })]
    public class AlarmTarget : Target<AlarmConfig>, IProgram
    {
        // The four events are raised by the Init methods with the axis and the new array, only
        // when the array changed.
        public event Action<byte, int[]> AlarmChanged;

        public event Action<byte, int[]> WarningsChanged;

        public event Action<byte, int[]> HistoryAlarmsChanged;

        public event Action<byte, int[]> AlarmMasksChanged;

        public ObservableCollection<int[]> Alarms { get; } = new ObservableCollection<int[]>();

        public ObservableCollection<int[]> Warnings { get; } = new ObservableCollection<int[]>();

        public ObservableCollection<int[]> HistoryAlarms { get; } = new ObservableCollection<int[]>();

        public ObservableCollection<int[]> AlarmMasks { get; } = new ObservableCollection<int[]>();

        // Puts one empty array per axis into each collection so indexing works before any read; an
        // axis at or above AllAxisNum makes the indexers in Init, Export and Import throw.
        public AlarmTarget(Driver driver) : base(driver)
        {
            for (int i = 0; i < driver.AllAxisNum; i++)
            {
                this.Alarms.Add(new int[0]);
                this.Warnings.Add(new int[0]);
                this.HistoryAlarms.Add(new int[0]);
                this.AlarmMasks.Add(new int[0]);
            }
        }

        // For a non-DMC driver that is open and in Normal mode, issues alarm and warning reads in
        // Loop mode and mask and history reads in Low mode for every servo axis; in any other
        // state only alarm and warning reads are issued, with Revoke. The out values are discarded
        // here.
        public override void Refresh()
        {
            if (this.Driver.DeviceType != DeviceType.DMC && this.Driver.IsOpen && this.Driver.Mode == DriverMode.Normal)
            {
                foreach (byte item in this.Driver.ServoAxes)
                {
                    this.Driver.Communicator.ReadAlarms(item, ExecuteMode.Loop, out int[] _);
                    this.Driver.Communicator.ReadWarnings(item, ExecuteMode.Loop, out StatusInputOutput _);
                    this.Driver.Communicator.ReadAlarmMasks(item, ExecuteMode.Low, out int[] _);
                    this.Driver.Communicator.ReadHistoryAlarms(item, ExecuteMode.Low, out int[] _);
                }
                return;
            }
            foreach (byte item2 in this.Driver.ServoAxes)
            {
                this.Driver.Communicator.ReadAlarms(item2, ExecuteMode.Revoke, out int[] _);
                this.Driver.Communicator.ReadWarnings(item2, ExecuteMode.Revoke, out StatusInputOutput _);
            }
        }

        // False for an axis outside the cache; true only when some code is nonzero.
        public bool HasAlarm(byte axis)
        {
            int[] array = (this.Alarms.Count > axis) ? this.Alarms[axis] : null;
            return array != null && array.Length != 0 && array.Any((int p) => p != 0);
        }

        // Unlike HasAlarm, any entry counts, zero included.
        public bool HasWarning(byte axis)
        {
            int[] array = (this.Warnings.Count > axis) ? this.Warnings[axis] : null;
            return array != null && array.Length != 0 && array.Any();
        }

        // A successful read passes through InitAlarms, so AlarmChanged fires only if the codes
        // differ; the return value reports only whether the read succeeded.
        public bool ReadAlarms(byte axis, ExecuteMode mode = ExecuteMode.Sync)
        {
            if (this.Driver.Communicator.ReadAlarms(axis, mode, out int[] latest))
            {
                this.InitAlarms(axis, latest);
                return true;
            }
            return false;
        }

        public bool ReadWarnings(byte axis, ExecuteMode mode = ExecuteMode.Sync)
        {
            if (this.Driver.Communicator.ReadWarnings(axis, mode, out StatusInputOutput io))
            {
                // Warnings arrive as a StatusInputOutput and are pulled out with GetWarnings
                // before caching.
                this.InitWarnings(axis, io.GetWarnings());
                return true;
            }
            return false;
        }

        public bool ReadHistoryAlarms(byte axis, ExecuteMode mode = ExecuteMode.Sync)
        {
            if (this.Driver.Communicator.ReadHistoryAlarms(axis, mode, out int[] latest))
            {
                this.InitHistoryAlarms(axis, latest);
                return true;
            }
            return false;
        }

        // After a successful clear, reads the alarms again in Medium mode to refresh the cache;
        // the result of that read does not change the return value.
        public bool ClearAlarms(byte axis, ExecuteMode mode = ExecuteMode.Sync)
        {
            if (this.Driver.Communicator.ClearAlarms(axis, mode))
            {
                this.ReadAlarms(axis, ExecuteMode.Medium);
                return true;
            }
            return false;
        }

        public bool ClearHistoryAlarms(byte axis, ExecuteMode mode = ExecuteMode.Sync)
        {
            if (this.Driver.Communicator.ClearHistoryAlarms(axis, mode))
            {
                this.ReadHistoryAlarms(axis, ExecuteMode.Medium);
                return true;
            }
            return false;
        }

        public bool ReadAlarmMasks(byte axis, ExecuteMode mode = ExecuteMode.Sync)
        {
            if (this.Driver.Communicator.ReadAlarmMasks(axis, mode, out int[] masks))
            {
                this.InitAlarmMasks(axis, masks);
                return true;
            }
            return false;
        }

        // The cache is updated only from the read-back after the write, never from the masks
        // argument itself.
        public bool WriteAlarmMasks(byte axis, IEnumerable<int> masks, ExecuteMode mode = ExecuteMode.Sync)
        {
            if (this.Driver.Communicator.WriteAlarmMasks(axis, masks, mode))
            {
                this.ReadAlarmMasks(axis, ExecuteMode.Medium);
                return true;
            }
            return false;
        }

        // Returns the history parameters of one group: with SubIndex 1 and Capacity 4, index 2
        // selects PrSubIndex 9 to 12 at history.Index on that axis. Returns an empty list when
        // there is no ParameterTarget or history config, or when index is not below Group.
        public List<Parameter> GetAlarmParameters(byte axis, int index)
        {
            AlarmConfig.HistoryInfo history = this.Config.History;
            ParameterTarget parameterTarget = AppService.ParameterTarget;
            if (parameterTarget != null && history != null && history.Group > index)
            {
                return parameterTarget.EffectiveParameters.Where((Parameter p) => p.Axis == axis && p.PrIndex == history.Index && p.PrSubIndex >= history.SubIndex + index * history.Capacity && p.PrSubIndex < history.SubIndex + (index + 1) * history.Capacity).ToList();
            }
            return new List<Parameter>();
        }

        // Ignores null and arrays equal element by element to the cached one. On a change it
        // stores the array, which raises the collection's Replace notification, requests a
        // Medium-mode history read, then raises AlarmChanged.
        public void InitAlarms(byte axis, int[] latest)
        {
            if (latest != null && (this.Alarms[axis] == null || !latest.SequenceEqual(this.Alarms[axis])))
            {
                this.Alarms[axis] = latest;
                this.Driver.Communicator.ReadHistoryAlarms(axis, ExecuteMode.Medium, out int[] _);
                this.AlarmChanged?.Invoke(axis, latest);
            }
        }

        // Same change test as InitAlarms, without the history read.
        public void InitWarnings(byte axis, int[] latest)
        {
            if (latest != null && (this.Warnings[axis] == null || !latest.SequenceEqual(this.Warnings[axis])))
            {
                this.Warnings[axis] = latest;
                this.WarningsChanged?.Invoke(axis, latest);
            }
        }

        public void InitHistoryAlarms(byte axis, int[] latest)
        {
            if (latest != null && (this.HistoryAlarms[axis] == null || !latest.SequenceEqual(this.HistoryAlarms[axis])))
            {
                this.HistoryAlarms[axis] = latest;
                this.HistoryAlarmsChanged?.Invoke(axis, latest);
            }
        }

        public void InitAlarmMasks(byte axis, int[] latest)
        {
            if (latest != null && (this.AlarmMasks[axis] == null || !latest.SequenceEqual(this.AlarmMasks[axis])))
            {
                this.AlarmMasks[axis] = latest;
                this.AlarmMasksChanged?.Invoke(axis, latest);
            }
        }

        // Writes one element named after the runtime type, with an Axis child per axis; code
        // arrays become comma-separated text and masks become a hex bitmap.
        public bool Export(XmlNode program)
        {
            XmlDocument ownerDocument = program.OwnerDocument;
            XmlElement xmlElement = ownerDocument.CreateElement(base.GetType().Name);
            program.AppendChild(xmlElement);
            for (int i = 0; i < this.Driver.AllAxisNum; i++)
            {
                XmlElement xmlElement2 = ownerDocument.CreateElement("Axis");
                xmlElement2.SetAttribute("Index", i.ToString());
                xmlElement.AppendChild(xmlElement2);
                XmlElement xmlElement3 = ownerDocument.CreateElement("Alarms");
                xmlElement3.AppendChild(ownerDocument.CreateTextNode(string.Join(",", this.Alarms[i].Select((int v) => v.ToString()))));
                xmlElement2.AppendChild(xmlElement3);
                XmlElement xmlElement4 = ownerDocument.CreateElement("Warnings");
                xmlElement4.AppendChild(ownerDocument.CreateTextNode(string.Join(",", this.Warnings[i].Select((int v) => v.ToString()))));
                xmlElement2.AppendChild(xmlElement4);
                XmlElement xmlElement5 = ownerDocument.CreateElement("Historys");
                xmlElement5.AppendChild(ownerDocument.CreateTextNode(string.Join(",", this.HistoryAlarms[i].Select((int v) => v.ToString()))));
                xmlElement2.AppendChild(xmlElement5);
                XmlElement xmlElement6 = ownerDocument.CreateElement("Masks");
                // Each mask value v sets bit v % 8 of byte v / 8, so only values 0 to 255 fit in
                // the 32 bytes.
                byte[] array = new byte[32];
                for (int j = 0; this.AlarmMasks[i] != null && j < this.AlarmMasks[i].Length; j++)
                {
                    int num = this.AlarmMasks[i][j] / 8;
                    int num2 = this.AlarmMasks[i][j] % 8;
                    array[num] |= (byte)(1 << num2);
                }
                // Each byte is prepended, so the highest byte comes first; leading zeros are
                // trimmed and the text padded to two digits. Masks {0, 9} give bytes 01 and 02 and
                // the text 0x201; no masks give 0x00.
                xmlElement6.AppendChild(ownerDocument.CreateTextNode("0x" + array.Aggregate(string.Empty, (string accumulate, byte p) => p.ToString("X2") + accumulate).TrimStart('0').PadLeft(2, '0')));
                xmlElement2.AppendChild(xmlElement6);
            }
            return true;
        }

        // Takes the first element named after this type anywhere in the owner document, not just
        // under program, and writes the cached arrays directly, so the Changed events are not
        // raised.
        public bool Import(XmlNode program)
        {
            XmlNode xmlNode = program.OwnerDocument.GetElementsByTagName(base.GetType().Name)[0];
            foreach (XmlNode item in from p in xmlNode.ChildNodes.OfType<XmlNode>()
                                     where p.Name == "Axis"
                                     select p)
            {
                byte b = item.GetFieldsContent<byte>("Index");
                this.Alarms[b] = Array.ConvertAll(item.GetFieldsContent<string>("Alarms").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
                this.Warnings[b] = Array.ConvertAll(item.GetFieldsContent<string>("Warnings").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
                this.HistoryAlarms[b] = Array.ConvertAll(item.GetFieldsContent<string>("Historys").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
                // Stripping leading 0, x and X leaves only the significant hex digits; 0x00
                // becomes empty and yields no masks.
                char[] array = item.GetFieldsContent<string>("Masks").TrimStart('0', 'x', 'X').ToArray();
                List<int> list = new List<int>();
                // Walks the digits from the right: the digit p places from the right adds mask
                // p*4+i for each set bit i. For 201, digit 1 gives 0 and digit 2 gives 2*4+1 = 9,
                // matching Export.
                for (int num = array.Length - 1; num >= 0; num--)
                {
                    int num2 = int.Parse(array[num].ToString(), System.Globalization.NumberStyles.HexNumber);
                    for (int i = 0; i < 4; i++)
                    {
                        if ((num2 & (1 << i)) != 0)
                        {
                            list.Add((array.Length - 1 - num) * 4 + i);
                        }
                    }
                }
                this.AlarmMasks[b] = list.ToArray();
            }
            return true;
        }

        public void FinallyInit(XmlNode program)
        {
        }
    }
}
