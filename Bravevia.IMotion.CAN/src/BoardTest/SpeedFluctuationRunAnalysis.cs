/*
 * Computes speed fluctuation for a motor run from signed rpm samples. For each direction,
 * TryComputeDirectionWindow scans a caller-given slice for samples at or beyond the target (at
 * least target forward, at most minus target reverse). It keeps the span from the first to the
 * last such sample, drops 250 ramp-up samples when the span is long enough, and reduces the
 * absolute values to an average and a percentage fluctuation. TryComputeBidirectional runs
 * forward, then reverse, then the combined statistic over both windows, and stops at the first
 * failure with a localized message. In the result objects, -1 indices and NaN values mean "not
 * computed"; the two Format methods render such values as empty text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>单向运行段波动统计结果（绝对值口径）。</summary>
    internal sealed class SpeedFluctuationDirectionResult
    {
        /// <summary>达标段首下标（0-based, 含）。</summary>
        public int WindowFirstIndex = -1;
        /// <summary>
        /// Inclusive last index of the window, or -1.
        /// </summary>
        public int WindowLastIndex = -1;
        /// <summary>达标段 |feedback| 的平均值。</summary>
        public double AverageRpmMagnitude = double.NaN;
        /// <summary>
        /// Largest upward or downward deviation of a sample magnitude from AverageRpmMagnitude, in
        /// percent of that average.
        /// </summary>
        public double FluctuationPct = double.NaN;
    }

    /// <summary>正反转双爬后的综合波动结果。</summary>
    internal sealed class SpeedFluctuationBidirectionalAnalysisResult
    {
        /// <summary>
        /// Created up front so TryComputeDirectionWindow can fill each direction in place.
        /// </summary>
        public SpeedFluctuationDirectionResult Forward = new();
        public SpeedFluctuationDirectionResult Reverse = new();
        /// <summary>
        /// Both combined values stay NaN if any step of TryComputeBidirectional fails.
        /// </summary>
        public double CombinedAverageRpm = double.NaN;
        public double CombinedFluctuationPct = double.NaN;
    }

    /// <summary>速度波动达标段识别与波动公式测试页的纯函数复用计算。</summary>
    internal static class SpeedFluctuationRunAnalysis
    {
        /// <summary>
        /// At DefaultSampleIntervalMs, the fixed 250-sample ramp skip in TryComputeDirectionWindow
        /// spans 500 ms, equal to this value.
        /// </summary>
        public const int DefaultAnalysisMarginMs = 500;
        public const double DefaultSampleIntervalMs = 2.0;

        /// <summary>
        /// 单向波动：在 sliceStart..sliceEnd 内识别达标段（正向 ≥target 或反向 ≤−target）后统计。
        /// </summary>
        public static bool TryComputeDirection(
            IReadOnlyList<short> speedSamples,
            int targetRpm,
            int sliceStart,
            int sliceEnd,
            SpeedFluctuationRunDirection direction,
            out SpeedFluctuationDirectionResult result,
            out string? errorMessage)
        {
            // A fresh result is returned even on failure, with -1 indices and NaN statistics.
            result = new SpeedFluctuationDirectionResult();
            // No target check here, unlike TryComputeBidirectional; a target of 0 or less is
            // raised to 1 inside the window search.
            return TryComputeDirectionWindow(
                speedSamples,
                sliceStart,
                sliceEnd,
                targetRpm,
                direction,
                result,
                out errorMessage);
        }

        /// <summary>
        /// 综合波动：合并两方向分析得到的窗口绝对值后统计。
        /// </summary>
        public static bool TryComputeCombined(
            IReadOnlyList<short> speedSamples,
            SpeedFluctuationDirectionResult forward,
            SpeedFluctuationDirectionResult reverse,
            out double combinedAverageRpm,
            out double combinedFluctuationPct,
            out string? errorMessage)
        {
            combinedAverageRpm = double.NaN;
            combinedFluctuationPct = double.NaN;
            errorMessage = null;

            // Both directions must already hold a window from an earlier successful direction
            // analysis.
            if (!HasValidAnalysisWindow(forward) || !HasValidAnalysisWindow(reverse))
            {
                errorMessage = Ican.T("ICAN.SpeedFluct.Err.CombinedRequiresBothDirections");
                return false;
            }

            // Statistics are recomputed from raw samples rather than averaging the two directions'
            // results, so each sample weighs equally. For example, 1000 forward and 500 reverse
            // samples weigh 2:1.
            var merged = new List<double>();
            AppendDirectionWindowMagnitudes(speedSamples, forward, merged);
            AppendDirectionWindowMagnitudes(speedSamples, reverse, merged);

            // Window indices beyond the end of speedSamples are clamped away, so the merged list
            // can still be empty.
            if (merged.Count == 0)
            {
                errorMessage = Ican.T("ICAN.SpeedFluct.Err.NoSpeedData");
                return false;
            }

            return TryComputeFluctuationFromMagnitudes(merged, out combinedAverageRpm, out combinedFluctuationPct, out errorMessage);
        }

        /// <summary>
        /// Same validity rule that AppendDirectionWindowMagnitudes applies before collecting.
        /// </summary>
        private static bool HasValidAnalysisWindow(SpeedFluctuationDirectionResult? directionResult) =>
            directionResult is not null &&
            directionResult.WindowFirstIndex >= 0 &&
            directionResult.WindowLastIndex >= directionResult.WindowFirstIndex;

        /// <summary>
        /// 综合波动推荐口径：分别对正转、反转两段执行段识别（各自裁掉“达到目标转速之前”的暂态），再在各达标段内合并后统计。
        /// </summary>
        public static bool TryComputeBidirectional(
            IReadOnlyList<short> speedSamples,
            int targetRpm,
            int forwardSliceStart,
            int forwardSliceEnd,
            int reverseSliceStart,
            int reverseSliceEnd,
            out SpeedFluctuationBidirectionalAnalysisResult result,
            out string? errorMessage)
        {
            result = new SpeedFluctuationBidirectionalAnalysisResult();
            errorMessage = null;

            if (speedSamples == null || speedSamples.Count == 0)
            {
                errorMessage = Ican.T("ICAN.SpeedFluct.Err.NoSpeedData");
                return false;
            }

            // A target of 0 or less would make any stopped sample count as reaching target, so it
            // is rejected up front.
            if (targetRpm <= 0)
            {
                errorMessage = Ican.T("ICAN.SpeedFluct.Err.InvalidTarget");
                return false;
            }

            // Forward is analysed first; if it fails, the method returns with that message and the
            // reverse and combined results keep their defaults.
            if (!TryComputeDirectionWindow(
                    speedSamples,
                    forwardSliceStart,
                    forwardSliceEnd,
                    targetRpm,
                    SpeedFluctuationRunDirection.Forward,
                    result.Forward,
                    out errorMessage))
            {
                return false;
            }

            if (!TryComputeDirectionWindow(
                    speedSamples,
                    reverseSliceStart,
                    reverseSliceEnd,
                    targetRpm,
                    SpeedFluctuationRunDirection.Reverse,
                    result.Reverse,
                    out errorMessage))
            {
                return false;
            }

            // Out arguments write straight into the result's fields.
            if (!TryComputeCombined(speedSamples, result.Forward, result.Reverse,
                    out result.CombinedAverageRpm, out result.CombinedFluctuationPct, out errorMessage))
            {
                return false;
            }

            return true;
        }

        private static void AppendDirectionWindowMagnitudes(
            IReadOnlyList<short> speedSamples,
            SpeedFluctuationDirectionResult directionResult,
            List<double> destination)
        {
            if (directionResult == null || destination == null)
            {
                return;
            }

            // An unset or reversed window contributes nothing.
            if (directionResult.WindowFirstIndex < 0 ||
                directionResult.WindowLastIndex < directionResult.WindowFirstIndex)
            {
                return;
            }

            CollectWindowMagnitudes(
                speedSamples,
                directionResult.WindowFirstIndex,
                directionResult.WindowLastIndex,
                destination);
        }

        /// <summary>
        /// 在切片内找出该方向达到目标转速的首个与末个样本；若两者之间足够长，
        /// 则首下标向后移 250 个样本以剔除从零加速到目标值过程中的暂态，再在该段内统计。
        /// </summary>
        private static bool TryComputeDirectionWindow(
            IReadOnlyList<short> speedSamples,
            int sliceStart,
            int sliceEnd,
            int targetRpm,
            SpeedFluctuationRunDirection direction,
            SpeedFluctuationDirectionResult output,
            out string? errorMessage)
        {
            // Resets the output first so a failed call leaves -1 and NaN, even when a result
            // object is reused.
            output.WindowFirstIndex = -1;
            output.WindowLastIndex = -1;
            output.AverageRpmMagnitude = double.NaN;
            output.FluctuationPct = double.NaN;
            errorMessage = null;

            // An out-of-range or reversed slice is reported as missing speed data.
            if (!TryNormalizeSlice(speedSamples.Count, sliceStart, sliceEnd, out int start, out int end))
            {
                errorMessage = Ican.T("ICAN.SpeedFluct.Err.NoSpeedData");
                return false;
            }

            int thr = Math.Max(1, targetRpm);
            int firstIdx = -1;
            int lastIdx = -1;

            // Records only the first and last qualifying samples, not a contiguous run, so dips
            // below target between them stay inside the window.
            for (int i = start; i <= end; i++)
            {
                if (!SampleMeetsDirectionTarget(speedSamples[i], thr, direction))
                {
                    continue;
                }

                if (firstIdx < 0)
                {
                    firstIdx = i;
                }

                lastIdx = i;
            }

            if (firstIdx < 0 || lastIdx < 0)
            {
                errorMessage = direction == SpeedFluctuationRunDirection.Forward
                    ? Ican.F("ICAN.SpeedFluct.Err.NeverReachedTargetFmt", thr)
                    : Ican.F("ICAN.SpeedFluct.Err.ReverseNeverReachedTargetFmt", thr);
                return false;
            }

            // Rounding the constant 250 gives exactly 250 samples.
            int marginSamples = (int)Math.Round(250.0, MidpointRounding.AwayFromZero);
            // The skip applies only if at least one sample remains. For example, with first 100
            // and last 400 the window becomes 350..400; with last 300 no skip happens and the
            // window stays 100..300.
            if (marginSamples > 0 && firstIdx + marginSamples <= lastIdx)
            {
                firstIdx += marginSamples;
            }

            var magnitudes = new List<double>(lastIdx - firstIdx + 1);
            CollectWindowMagnitudes(speedSamples, firstIdx, lastIdx, magnitudes);
            if (!TryComputeFluctuationFromMagnitudes(
                    magnitudes,
                    out double averageRpm,
                    out double fluctuationPct,
                    out errorMessage))
            {
                return false;
            }

            output.WindowFirstIndex = firstIdx;
            output.WindowLastIndex = lastIdx;
            output.AverageRpmMagnitude = averageRpm;
            output.FluctuationPct = fluctuationPct;
            return true;
        }

        private static bool SampleMeetsDirectionTarget(
            short sample,
            int targetRpm,
            SpeedFluctuationRunDirection direction)
        {
            // Both comparisons are inclusive; with target 1500, reverse accepts samples of -1500
            // or lower.
            return direction == SpeedFluctuationRunDirection.Forward
                ? sample >= targetRpm
                : sample <= -targetRpm;
        }
        private static void CollectWindowMagnitudes(
            IReadOnlyList<short> speedSamples,
            int firstIndex,
            int lastIndex,
            List<double> destination)
        {
            if (speedSamples == null || destination == null || firstIndex < 0 || lastIndex < firstIndex)
            {
                return;
            }

            // Clamps to the last available sample so an oversized window cannot index past the
            // list.
            int safeLast = Math.Min(lastIndex, speedSamples.Count - 1);
            for (int i = firstIndex; i <= safeLast; i++)
            {
                // Widening to int before Math.Abs lets -32768 become 32768; Math.Abs on that short
                // value would throw an OverflowException.
                destination.Add(Math.Abs((int)speedSamples[i]));
            }
        }

        private static bool TryComputeFluctuationFromMagnitudes(
            IReadOnlyList<double> magnitudes,
            out double averageRpm,
            out double fluctuationPct,
            out string? errorMessage)
        {
            averageRpm = double.NaN;
            fluctuationPct = double.NaN;
            errorMessage = null;

            if (magnitudes == null || magnitudes.Count == 0)
            {
                errorMessage = Ican.T("ICAN.SpeedFluct.Err.NoSpeedData");
                return false;
            }

            double sum = 0;
            // Starting at the opposite extremes lets the first magnitude set both min and max.
            double min = double.MaxValue;
            double max = double.MinValue;
            for (int i = 0; i < magnitudes.Count; i++)
            {
                double v = magnitudes[i];
                sum += v;
                if (v < min)
                {
                    min = v;
                }

                if (v > max)
                {
                    max = v;
                }
            }

            averageRpm = sum / magnitudes.Count;
            // An all-zero window gives average 0; rejecting it prevents division by zero below.
            if (averageRpm <= 0 || double.IsNaN(averageRpm) || double.IsInfinity(averageRpm))
            {
                errorMessage = Ican.T("ICAN.SpeedFluct.Err.InvalidAverage");
                return false;
            }

            // Example: magnitudes 1000, 1000 and 1090 give average 1030. The upward deviation is
            // 60/1030, or 5.825%, and the downward one is 30/1030, or 2.913%, so 5.825% is
            // returned.
            fluctuationPct = Math.Max((max - averageRpm) / averageRpm, (averageRpm - min) / averageRpm) * 100.0;
            return true;
        }

        private static bool TryNormalizeSlice(int sampleCount, int sliceStart, int sliceEnd, out int start, out int end)
        {
            start = 0;
            end = -1;
            // A negative start or reversed slice fails. A slice lying entirely past the data is
            // clamped instead; with 100 samples, 150..200 becomes 99..99.
            if (sampleCount <= 0 || sliceStart < 0 || sliceEnd < sliceStart)
            {
                return false;
            }

            start = Math.Max(0, Math.Min(sliceStart, sampleCount - 1));
            end = Math.Max(start, Math.Min(sliceEnd, sampleCount - 1));
            return true;
        }

        /// <summary>波动结果界面使用：1 位小数，ToString("F1")。</summary>
        public static string FormatRpm(double rpm)
        {
            if (double.IsNaN(rpm) || double.IsInfinity(rpm))
            {
                return string.Empty;
            }

            // Rounds half away from zero before formatting, so 1234.25 becomes "1234.3"; invariant
            // culture always uses a dot.
            double r = Math.Round(rpm, 1, MidpointRounding.AwayFromZero);
            return r.ToString("F1", CultureInfo.InvariantCulture);
        }

        /// <summary>波动结果界面使用：3 位小数文本表示（Math.Round(…,3) + ToString("F3")）。</summary>
        public static string FormatFluctuationPct(double pct)
        {
            if (double.IsNaN(pct) || double.IsInfinity(pct))
            {
                return string.Empty;
            }

            // Same rounding rule at three decimals; 0.5 becomes "0.500".
            double r = Math.Round(pct, 3, MidpointRounding.AwayFromZero);
            return r.ToString("F3", CultureInfo.InvariantCulture);
        }
    }
}
