/*
 * Chooses CAN bit-timing register values for a target bit rate and sample point by brute-force
 * search over prescaler and segment lengths, using an 80 MHz clock. TrySolve scores each candidate
 * by its relative rate error plus a lightly weighted sample-point error and keeps the best.
 * TryResolveRegisters runs TrySolve once for the arbitration phase and once for the data phase,
 * with narrower limits for the data phase. It then packs the results into the eight Case 2
 * register values.
 */
using System;

namespace Bravevia.IMotion.CAN.Common.Protocol
{
    /// <summary>
    /// Case 2：根据目标码率与采样点比例，搜索 BRP 与 TSEG1/TSEG2。
    /// 公式：比特率 ≈ FCLK / (BRP × (1 + TSEG1 + TSEG2))，FCLK 取 80 MHz。
    /// </summary>
    public static class NodeBaudCase2TimingResolver
    {
        /// <summary>基础参考时钟（Hz）。</summary>
        public const ulong FclkHz = 80000000UL;

        /// <summary>根据 BRP 与 TSEG1/2 计算比特率（bps）。</summary>
        public static double ComputeBitRateBps(ushort brp, int tseg1, int tseg2)
        {
            if (brp == 0)
            {
                return 0;
            }

            // A bit consists of one sync quantum plus both segments; fewer than 3 quanta returns
            // 0, as does a brp of 0.
            int tq = 1 + tseg1 + tseg2;
            if (tq < 3)
            {
                return 0;
            }

            // For example, brp 1, tseg1 59 and tseg2 20 give 80 quanta, and 80e6 / 80 = 1,000,000
            // bps.
            return (double)FclkHz / ((double)brp * tq);
        }

        public static double ComputeSamplePointPercent(int tseg1, int tseg2)
        {
            int tq = 1 + tseg1 + tseg2;
            if (tq < 3)
            {
                return 0;
            }

            // The sample point falls after the sync quantum plus tseg1: with 59 and 20 it is 60 /
            // 80 = 75%.
            return (1.0 + tseg1) / tq * 100.0;
        }

        /// <summary>
        /// 搜索 BRP ∈ [<paramref name="brpMin"/>,<paramref name="brpMax"/>]，TSEG1 ∈ [1,<paramref name="tseg1Max"/>]，
        /// TSEG2 ∈ [1,<paramref name="tseg2Max"/>] 使比特率与采样点接近目标；采样点尽量匹配 <paramref name="samplePointRatio"/>（0～1）。
        /// </summary>
        public static bool TrySolve(
            uint targetBps,
            double samplePointRatio,
            int brpMin,
            int brpMax,
            int tseg1Max,
            int tseg2Max,
            out ushort brp,
            out ushort tseg1,
            out ushort tseg2,
            out double achievedBps,
            out double achievedSamplePercent)
        {
            brp = 0;
            tseg1 = 0;
            tseg2 = 0;
            achievedBps = 0;
            achievedSamplePercent = 0;
            // The ratio must lie strictly between 0 and 1, where 0.75 means 75%; a target of 0 bps
            // is rejected.
            if (targetBps == 0 || samplePointRatio <= 0 || samplePointRatio >= 1)
            {
                return false;
            }

            // MaxValue marks that no candidate has passed the checks yet.
            double best = double.MaxValue;
            ushort bestBrp = 0;
            int bestT1 = 0, bestT2 = 0;

            int maxTq = 1 + tseg1Max + tseg2Max;
            for (int b = brpMin; b <= brpMax; b++)
            {
                // This is the number of quanta per bit that would hit the target exactly with this
                // prescaler; for example, 80e6 / (1e6 × 2) = 40.
                double ideal = (double)FclkHz / ((double)targetBps * b);
                int nearest = (int)Math.Round(ideal);
                // Tries 12 quanta on either side of the ideal count; a candidate is skipped if it
                // is below 3 or above the segment limits.
                for (int dTq = -12; dTq <= 12; dTq++)
                {
                    int tq = nearest + dTq;
                    if (tq < 3 || tq > maxTq)
                    {
                        continue;
                    }

                    // Picks tseg1 so that sync plus tseg1 lands on the quantum nearest the sample
                    // point: 40 quanta at 0.8 give round(31) = 31, which leaves tseg2 = 8 and an
                    // 80% sample point.
                    int t1 = (int)Math.Round(samplePointRatio * tq - 1.0);
                    if (t1 < 1)
                    {
                        t1 = 1;
                    }

                    // If tseg1 comes out too large for this tq, the tq is skipped rather than
                    // rebalanced.
                    if (t1 > tseg1Max)
                    {
                        continue;
                    }

                    int t2 = tq - 1 - t1;
                    if (t2 < 1 || t2 > tseg2Max)
                    {
                        continue;
                    }

                    double bps = ComputeBitRateBps((ushort)b, t1, t2);
                    if (bps <= 0)
                    {
                        continue;
                    }

                    double bpsErr = Math.Abs(bps - targetBps) / targetBps;
                    double sp = ComputeSamplePointPercent(t1, t2) / 100.0;
                    double spErr = Math.Abs(sp - samplePointRatio);
                    // Rate error dominates: a 1% rate miss scores the same as a 12.5-point
                    // sample-point miss (0.01 / 0.08 = 0.125).
                    double score = bpsErr + spErr * 0.08;
                    // Strict less-than keeps the first of equal scores, so ties go to the smaller
                    // prescaler and then to the smaller tq.
                    if (score < best)
                    {
                        best = score;
                        bestBrp = (ushort)b;
                        bestT1 = t1;
                        bestT2 = t2;
                    }
                }
            }

            // If best is still MaxValue, no combination fit the limits.
            if (best >= double.MaxValue)
            {
                return false;
            }

            brp = bestBrp;
            tseg1 = (ushort)bestT1;
            tseg2 = (ushort)bestT2;
            // The reported rate and sample point are recomputed from the chosen values, so they
            // reflect the actual result rather than the target.
            achievedBps = ComputeBitRateBps(brp, bestT1, bestT2);
            achievedSamplePercent = ComputeSamplePointPercent(bestT1, bestT2);
            return true;
        }

        /// <summary>
        /// 分别求仲裁段与数据段时序并填入 Case 2 寄存器：
        /// p1101～p1104 为仲裁段 BRP、常量 1、TSEG1、TSEG2；p1105～p1108 为数据段 BRP、常量 1、TSEG1、TSEG2。
        /// </summary>
        public static bool TryResolveRegisters(
            uint targetNomBps,
            uint targetDatBps,
            double nomSampleRatio,
            double datSampleRatio,
            out ushort p1101,
            out ushort p1102,
            out ushort p1103,
            out ushort p1104,
            out byte p1105,
            out byte p1106,
            out byte p1107,
            out byte p1108,
            out double nomBpsAchieved,
            out double nomSamplePct,
            out double datBpsAchieved,
            out double datSamplePct)
        {
            p1101 = p1102 = p1103 = p1104 = 0;
            p1105 = p1106 = p1107 = p1108 = 0;
            nomBpsAchieved = nomSamplePct = datBpsAchieved = datSamplePct = 0;

            // The arbitration phase searches prescalers 1 to 512, tseg1 up to 256 and tseg2 up to
            // 128.
            if (!TrySolve(
                    targetNomBps,
                    nomSampleRatio,
                    1,
                    512,
                    256,
                    128,
                    out var arbBrp,
                    out var arbT1,
                    out var arbT2,
                    out nomBpsAchieved,
                    out nomSamplePct))
            {
                return false;
            }

            // The data phase uses smaller limits: prescaler 1 to 32, tseg1 up to 32 and tseg2 up
            // to 16, so every result fits the byte-sized registers p1105 to p1108.
            if (!TrySolve(
                    targetDatBps,
                    datSampleRatio,
                    1,
                    32,
                    32,
                    16,
                    out ushort datBrpActual,
                    out var datT1Actual,
                    out var datT2Actual,
                    out datBpsAchieved,
                    out datSamplePct))
            {
                return false;
            }

            // Registers are written only after both phases solve; if the data phase fails, the
            // registers stay zero while the arbitration results already reported stay set.
            p1101 = arbBrp;
            p1102 = 1;
            p1103 = arbT1;
            p1104 = arbT2;
            p1105 = (byte)datBrpActual;
            p1106 = 1;
            p1107 = (byte)datT1Actual;
            p1108 = (byte)datT2Actual;

            return true;
        }
    }
}
