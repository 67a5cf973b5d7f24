/*
 * Checks the pass rules of DriveTestSpeedRunAnalysis and SpeedFluctuationRunAnalysis, the current
 * conversion and the record-file helpers on synthetic sample lists. Run builds a trapezoid speed
 * series that the speed-run and fluctuation facts feed in, negated for reverse runs. Analyze
 * narrows TryAnalyzeSpeedRun to the outputs the facts check. Each fact pushes one rule across its
 * pass and fail side, and the file-kind fact writes throwaway CSVs to a temporary folder that it
 * removes in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.CAN.BoardTest;
using Xunit;
using Reason = Bravevia.IMotion.CAN.BoardTest.DriveTestSpeedRunAnalysis.SpeedRunVerdictFailReason;

namespace Bravevia.IMotion.Tests.BoardTest
{
    /// <summary>
    /// The pass rules of the drive tests (plateau speed, torque, current, speed band) and of the speed-fluctuation
    /// test, each on its pass and fail side, on made-up sample series.
    /// </summary>
    public class AnalysisRuleTests
    {
        /// <summary>A run: ramp of <paramref name="rampSamples"/> up to the plateau value, plateau with +-ripple, ramp down.</summary>
        internal static List<short> Run(int plateau, int ripple, int rampSamples = 200, int plateauSamples = 1500)
        {
            // Produces rampSamples + plateauSamples + rampSamples + 1 values, so the defaults give
            // 200 + 1500 + 201 = 1901 samples, with the plateau at indices 200..1699.
            var s = new List<short>();
            // Stops one step short of the plateau, so no ramp sample reaches it: for 700 the last
            // is 700 * 199 / 200 = 696.
            for (int i = 0; i < rampSamples; i++) s.Add((short)(plateau * i / rampSamples));
            // Even indices get +ripple and odd ones -ripple, so over an even count the plateau
            // mean is exactly the plateau value, and index 200 (the first at or above it) is
            // plateau + ripple.
            for (int i = 0; i < plateauSamples; i++) s.Add((short)(plateau + (i % 2 == 0 ? ripple : -ripple)));
            // Starts at i = rampSamples, so index 1700 equals the plateau exactly and is the last
            // sample at or above it; the series ends at 0.
            for (int i = rampSamples; i >= 0; i--) s.Add((short)(plateau * i / rampSamples));
            return s;
        }

        /// <summary>
        /// Drops two outputs of TryAnalyzeSpeedRun that no fact checks; torque stays null unless a
        /// fact passes a series.
        /// </summary>
        static bool Analyze(List<short> speed, int target, out Reason reason, out int first, out int last, out double avg, List<short> torque = null) =>
            DriveTestSpeedRunAnalysis.TryAnalyzeSpeedRun(speed, target, out reason, out _, out _, out first, out last, out avg, torque);

        [Fact]
        public void SpeedPlateau_PassesNearTarget_SkipsTheFirst250SamplesAtTarget()
        {
            // The first sample at or above 700 is index 200 (720), so the window should start at
            // 450; the last is index 1700 (700), where the ramp down begins.
            var speed = Run(700, 20);
            Assert.True(Analyze(speed, 700, out var reason, out var first, out var last, out var avg));
            Assert.Equal(Reason.None, reason);
            int firstAtTarget = speed.FindIndex(v => v >= 700);
            Assert.Equal(firstAtTarget + 250, first);
            Assert.Equal(speed.FindLastIndex(v => v >= 700), last);
            Assert.InRange(avg, 690, 710);
        }

        [Fact]
        public void SpeedPlateau_FailsWithoutDataOrWhenTargetNeverReached()
        {
            // An empty series fails before any plateau search.
            Assert.False(Analyze(new List<short>(), 700, out var r0, out _, out _, out _));
            Assert.Equal(Reason.NoSpeedData, r0);
            // Run(9000, 10) peaks at 9010 and never reaches 10000, so no window is found: the
            // first index comes back as -1 and the mean as NaN.
            Assert.False(Analyze(Run(9000, 10), 10000, out var r1, out var f1, out _, out var a1));
            Assert.Equal(Reason.NoPlateau, r1);
            Assert.Equal(-1, f1);
            Assert.True(double.IsNaN(a1));
        }

        [Fact]
        public void SpeedPlateau_MeanMustBeWithin150Rpm()
        {
            // Touches 10000 on every other sample but averages 9700: more than 150 off.
            var speed = Run(9700, 300);
            // The mean is still reported on failure, so the caller can show how far off it was.
            Assert.False(Analyze(speed, 10000, out var reason, out _, out _, out var avg));
            Assert.Equal(Reason.SpeedMean, reason);
            Assert.InRange(avg, 9690, 9710);
            // 140 rpm high still passes (10140 +- 140 reaches 10000).
            Assert.True(Analyze(Run(10140, 140), 10000, out _, out _, out _, out _));
        }

        [Fact]
        public void TorquePlateau_MustStayBelow50PctBelow20000RpmAnd75PctFrom20000()
        {
            var speed = Run(700, 10);
            // A constant series as long as the speed series, so the torque mean over any window
            // equals v.
            List<short> Torque(short v) => Enumerable.Repeat(v, speed.Count).ToList();
            Assert.True(Analyze(speed, 700, out _, out _, out _, out _, Torque(49)));
            // 49 passes and 50 fails at a 700 rpm target, so the mean must stay strictly below the
            // percentage.
            Assert.False(Analyze(speed, 700, out var reason, out _, out _, out _, Torque(50)));
            Assert.Equal(Reason.TorqueMean, reason);
            // The limit depends on the target: 50 % at 10000 rpm and 75 % at 20000 rpm.
            Assert.Equal(50, DriveTestSpeedRunAnalysis.GetTorquePlateauMeanPassBelowPct(10000));
            Assert.Equal(75, DriveTestSpeedRunAnalysis.GetTorquePlateauMeanPassBelowPct(20000));
        }

        [Fact]
        public void CurrentPlateau_MaxAndMeanThresholds()
        {
            // Window 1..4 holds 1.0, -1.5, 1.2, 1.3; the 9.0 at both ends lies outside it and must
            // not count.
            var current = new List<double> { 9.0, 1.0, -1.5, 1.2, 1.3, 9.0 };
            // No threshold: not checked.
            Assert.True(DriveTestSpeedRunAnalysis.TryCheckCurrentInPlateau(current, 1, 4, 0, 0, out var r, out _, out _, out _));
            Assert.Equal(Reason.None, r);
            // Max is taken on magnitudes (1.5 from -1.5), and so is the mean, (1.0 + 1.5 + 1.2 +
            // 1.3) / 4 = 1.25, not the signed 0.5. Limits equal to these values pass, so both
            // limits are inclusive.
            Assert.True(DriveTestSpeedRunAnalysis.TryCheckCurrentInPlateau(current, 1, 4, 1.5, 1.25, out r, out _, out var max, out var mean));
            Assert.Equal(1.5, max);        // |current|
            Assert.Equal(1.25, mean);
            // A max limit of 1.49 sits just under 1.5 and fails, with a non-empty report line.
            Assert.False(DriveTestSpeedRunAnalysis.TryCheckCurrentInPlateau(current, 1, 4, 1.49, 0, out r, out var line, out _, out _));
            Assert.Equal(Reason.CurrentMax, r);
            Assert.False(string.IsNullOrEmpty(line));
            // A zero max limit skips that check, so only the mean limit of 1.24 fails here.
            Assert.False(DriveTestSpeedRunAnalysis.TryCheckCurrentInPlateau(current, 1, 4, 0, 1.24, out r, out _, out _, out _));
            Assert.Equal(Reason.CurrentMean, r);
            // A null series fails with its own reason once a limit is set.
            Assert.False(DriveTestSpeedRunAnalysis.TryCheckCurrentInPlateau(null, 1, 4, 2, 0, out r, out _, out _, out _));
            Assert.Equal(Reason.CurrentNoData, r);
        }

        [Fact]
        public void SpeedBand_EveryPlateauSampleInsideTheBand()
        {
            // Window 1..4 holds 690, 705, 712, 698; the zeros at both ends lie outside it.
            var speed = new List<short> { 0, 690, 705, 712, 698, 0 };
            Assert.True(DriveTestSpeedRunAnalysis.TryCheckSpeedBandInPlateau(speed, 1, 4, 680, 720, out var r, out _, out _, out _));
            Assert.Equal(Reason.None, r);
            // Bounds given the wrong way round are swapped.
            Assert.True(DriveTestSpeedRunAnalysis.TryCheckSpeedBandInPlateau(speed, 1, 4, 720, 680, out _, out _, out _, out _));
            // With the upper bound at 710, the first sample outside is 712 at index 3, and both
            // are reported.
            Assert.False(DriveTestSpeedRunAnalysis.TryCheckSpeedBandInPlateau(speed, 1, 4, 680, 710, out r, out var line, out var ix, out var rpm));
            Assert.Equal(Reason.SpeedBand, r);
            Assert.Equal(3, ix);
            Assert.Equal(712, rpm);
            Assert.Contains("712", line);
            // The target rpm for which the band check is meant.
            Assert.Equal(700, DriveTestSpeedRunAnalysis.SpeedBandCheckTarget);
        }

        [Fact]
        public void CurrentPresentation_RawOver32768IsAmps_FourDecimals()
        {
            // Raw samples are divided by 32768: 32768 gives 1.0 and -81920 gives -2.5.
            Assert.Equal(1.0, DriveTestWaveCurrentPresentation.RawSampleToCurrentA(32768));
            Assert.Equal(-2.5, DriveTestWaveCurrentPresentation.RawSampleToCurrentA(-81920));
            Assert.Equal(0.0001, DriveTestWaveCurrentPresentation.RawSampleToCurrentA(3));   // 0.00009155 -> 0.0001
            // Rounds to four decimals, so 1.23456 becomes 1.2346.
            Assert.Equal("1.2346", DriveTestWaveCurrentPresentation.FormatCurrentA(1.23456));
        }

        [Fact]
        public void RecordFileNames_TargetAndCsvKind()
        {
            // Reads the number between Target and rpm, also with a directory in front; a zero
            // target or a name without that token yields null.
            Assert.Equal(10000, DriveTestSpeedRunAnalysis.TryParseTargetRpmFromDriveTestFileName(@"x\Slot0_Target10000rpm_Waveform.csv"));
            Assert.Null(DriveTestSpeedRunAnalysis.TryParseTargetRpmFromDriveTestFileName("Slot0_Target0rpm.csv"));
            Assert.Null(DriveTestSpeedRunAnalysis.TryParseTargetRpmFromDriveTestFileName("speed.csv"));
            // A unique folder per run, so parallel or repeated runs do not share files.
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            try
            {
                string wave = System.IO.Path.Combine(dir, "w.csv"), spd = System.IO.Path.Combine(dir, "s.csv"), other = System.IO.Path.Combine(dir, "o.csv");
                // The header comes after a blank first line and must still be recognised; five
                // columns mark a wave-aligned file and three a speed-only one.
                System.IO.File.WriteAllText(wave, "\nIndex,ElapsedMs,SpeedFeedbackRpm,TorqueCommandPct,CurrentA\n0,0,0,0,0\n");
                System.IO.File.WriteAllText(spd, "Index,ElapsedMs,SpeedFeedbackRpm\n0,0,0\n");
                System.IO.File.WriteAllText(other, "a,b\n");
                Assert.True(DriveTestSpeedRunAnalysis.TryPeekDriveTestCsvKind(wave, out var k));
                Assert.Equal(DriveTestCsvKind.WaveAligned, k);
                Assert.True(DriveTestSpeedRunAnalysis.TryPeekDriveTestCsvKind(spd, out k));
                Assert.Equal(DriveTestCsvKind.SpeedFeedback, k);
                Assert.False(DriveTestSpeedRunAnalysis.TryPeekDriveTestCsvKind(other, out k));
                Assert.Equal(DriveTestCsvKind.Unknown, k);
            }
            finally { System.IO.Directory.Delete(dir, true); }
        }

        [Fact]
        public void Fluctuation_ForwardAndReverseWindows_AverageAndPercent()
        {
            // Ripple 10 around 1000 gives 1 % fluctuation forward; the reverse run with ripple 20
            // gives 2 %.
            var fwd = Run(1000, 10);
            // Negated for reverse; the analysis works on magnitudes, so averages come out
            // positive.
            var rev = Run(1000, 20).Select(v => (short)-v).ToList();
            var all = fwd.Concat(rev).ToList();
            // Forward uses indices 0..fwd.Count - 1 and reverse the rest; err is shown as the
            // failure message.
            Assert.True(SpeedFluctuationRunAnalysis.TryComputeBidirectional(all, 1000, 0, fwd.Count - 1, fwd.Count, all.Count - 1, out var res, out var err), err);
            // Forward: from 250 samples after the first one at 1000 to the last one at 1000 (990/1010 alternate in it).
            Assert.Equal(fwd.FindIndex(v => v >= 1000) + 250, res.Forward.WindowFirstIndex);
            Assert.Equal(fwd.FindLastIndex(v => v >= 1000), res.Forward.WindowLastIndex);
            Assert.InRange(res.Forward.AverageRpmMagnitude, 999.9, 1000.1);
            Assert.InRange(res.Forward.FluctuationPct, 0.99, 1.01);
            Assert.InRange(res.Reverse.FluctuationPct, 1.99, 2.01);
            Assert.True(res.Reverse.WindowFirstIndex >= fwd.Count);
            // Combined: both windows together, 980..1020 around 1000.
            Assert.InRange(res.CombinedAverageRpm, 999.9, 1000.1);
            // Together the windows span 980..1020, and 20 / 1000 gives 2 %.
            Assert.InRange(res.CombinedFluctuationPct, 1.99, 2.01);
            // Three decimals: 5 / 1015 * 100 = 0.49261 gives 0.493. FormatRpm keeps one decimal,
            // so 1014.96 gives 1015.0.
            Assert.Equal("0.493", SpeedFluctuationRunAnalysis.FormatFluctuationPct(5.0 / 1015 * 100));
            Assert.Equal("1015.0", SpeedFluctuationRunAnalysis.FormatRpm(1014.96));
            // A saturated reverse sample (-32768) inside the window counts as 32768.
            rev[950] = short.MinValue;
            // Index 950 lies inside the reverse window (450..1700), so the 32768 magnitude lifts
            // the average above 1000.
            Assert.True(SpeedFluctuationRunAnalysis.TryComputeDirection(rev, 1000, 0, rev.Count - 1, SpeedFluctuationRunDirection.Reverse, out var saturated, out err), err);
            Assert.True(saturated.AverageRpmMagnitude > 1000);
        }

        [Fact]
        public void Fluctuation_FailsWhenADirectionNeverReachesTargetOrTargetInvalid()
        {
            var fwd = Run(1000, 10);
            // The reverse run peaks at 810 in magnitude and never reaches 1000, so the
            // bidirectional computation fails with a message.
            var revSlow = Run(800, 10).Select(v => (short)-v).ToList();
            var all = fwd.Concat(revSlow).ToList();
            Assert.False(SpeedFluctuationRunAnalysis.TryComputeBidirectional(all, 1000, 0, fwd.Count - 1, fwd.Count, all.Count - 1, out _, out var err));
            Assert.False(string.IsNullOrEmpty(err));
            // A target of 0 is refused.
            Assert.False(SpeedFluctuationRunAnalysis.TryComputeBidirectional(all, 0, 0, 10, 11, 20, out _, out _));
            Assert.False(SpeedFluctuationRunAnalysis.TryComputeDirection(new List<short>(), 1000, 0, 10, SpeedFluctuationRunDirection.Forward, out _, out _));
            // A single direction on its own.
            Assert.True(SpeedFluctuationRunAnalysis.TryComputeDirection(all, 1000, 0, fwd.Count - 1, SpeedFluctuationRunDirection.Forward, out var f, out _));
            Assert.InRange(f.AverageRpmMagnitude, 999.9, 1000.1);
            // A default reverse result has no window, so the combined figures cannot be formed.
            Assert.False(SpeedFluctuationRunAnalysis.TryComputeCombined(all, f, new SpeedFluctuationDirectionResult(), out _, out _, out _));
        }
    }
}
