/*
 * Computes pass/fail verdicts for drive test CSV captures: it finds a plateau window in the speed
 * samples, then checks speed, torque and current statistics over that one window.
 * TryAnalyzeSpeedRun locates the window and checks the speed mean and, when torque data covers it,
 * the torque mean. It returns the plateau indices, which the current, speed-band, extremes and
 * summary helpers take as their inclusive bounds, so every figure describes the same samples.
 * Verdict text comes from BuildSpeedRunFailLines and BuildSpeedRunPassLines and is stitched by
 * JoinSpeedRunVerdictLines. Separate helpers classify a CSV by its first non-empty line and read a
 * target speed from a file name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 驱动器动态测试（调速 / 扭矩线）CSV 平台段指标计算。
    /// </summary>
    internal static class DriveTestSpeedRunAnalysis
    {
        /// <summary>
        /// The speed check passes when |plateau mean − target| is at most this value; e.g. target
        /// 3000 with mean 2860 gives 140 and passes, while mean 2840 gives 160 and fails.
        /// </summary>
        private const int SpeedPlateauMeanPassMaxAbsDiffRpm = 150;
        public const double DefaultSampleIntervalMs = 2d;
        public const int ValidWindowStartSkipMs = 500;
        /// <summary>
        /// The torque plateau mean must be strictly below this percentage for targets under 20000
        /// rpm; the 20000 constant below applies at or above that speed.
        /// </summary>
        private const double TorquePlateauMeanPassBelowPctLowSpeed = 50;
        private const double TorquePlateauMeanPassBelowPct20000 = 75;
        /// <summary>
        /// Both prefixes are looked up through Ican.T on every access rather than cached; the
        /// detail indents below are derived from them.
        /// </summary>
        internal static string SpeedRunPassLinePrefix => Ican.T("ICAN.DriveTest.Verdict.PassPrefix");
        internal static string SpeedRunFailLinePrefix => Ican.T("ICAN.DriveTest.Verdict.FailPrefix");

        /// <summary>通过/不通过结果续行的缩进（与对应前缀等宽的空格）。</summary>
        internal static string SpeedRunPassDetailIndent => new string(' ', SpeedRunPassLinePrefix.Length);
        /// <summary>
        /// The indent is as many spaces as the prefix has UTF-16 characters, so continuation lines
        /// line up with the text after the prefix in character count.
        /// </summary>
        internal static string SpeedRunFailDetailIndent => new string(' ', SpeedRunFailLinePrefix.Length);
        /// <summary>
        /// Exposed read-only through SpeedBandCheckTarget; TryCheckSpeedBandInPlateau takes
        /// explicit bounds and does not read this value.
        /// </summary>
        private const int SpeedBandCheckTargetRpm = 700;
        public static int SpeedBandCheckTarget => SpeedBandCheckTargetRpm;

        public static double GetTorquePlateauMeanPassBelowPct(int targetSpeedRpm)
        {
            // Picks the torque limit by target speed: 19999 rpm gives 50, 20000 rpm gives 75, and
            // zero or negative targets also get 50.
            return targetSpeedRpm >= 20000 ? TorquePlateauMeanPassBelowPct20000 : TorquePlateauMeanPassBelowPctLowSpeed;
        }

        /// <summary>
        /// 从驱动器测试文件名中解析「Target{n}rpm」形式的目标转速；无法解析或不大于 0 时返回 null。
        /// </summary>
        public static System.Nullable<int> TryParseTargetRpmFromDriveTestFileName(string path) {
            // A null, empty or whitespace path returns null without touching the file system.
            if (string.IsNullOrWhiteSpace(path)) {
                return default(System.Nullable<int>);
            } else {
                // Directories and the extension are stripped first, so only the bare file name is
                // searched.
                string fileName = Path.GetFileNameWithoutExtension(path) ?? string.Empty;
                // Matching ignores case, so "target1500RPM" also matches; only the first
                // occurrence is used.
                Match match = Regex.Match(fileName, "Target(\\d+)rpm", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // "Run_Target1500rpm_01.csv" yields 1500; "Target0rpm" yields null because rpm
                // must be above zero, and a digit run too large for int fails TryParse and also
                // yields null.
                return !match.Success ? default(System.Nullable<int>) : int.TryParse(match.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int rpm) && rpm > 0 ? new System.Nullable<int>(rpm) : default(System.Nullable<int>);
            }
        }

        /// <summary>
        /// 判断导出驱动器测试数据日志的 CSV 形态（头部启发式，不遍历全文）。
        /// </summary>
        public static bool TryPeekDriveTestCsvKind(string path, out DriveTestCsvKind kind) {
            // kind stays Unknown on every false return, so callers can rely on it only when true
            // comes back.
            kind = DriveTestCsvKind.Unknown;
            if (!(string.IsNullOrWhiteSpace(path) || !File.Exists(path))) {
                try {
                    // StreamReader detects and skips a byte order mark by default, so a
                    // BOM-prefixed header still matches the StartsWith tests.
                    using (StreamReader streamReader = new StreamReader(path, new UTF8Encoding(true))) {
                        string item;
                        // Blank and whitespace-only lines are skipped; the first non-empty line
                        // alone decides the outcome.
                        while ((item = streamReader.ReadLine()) != null) {
                            string text = item.Trim();
                            if (text.Length != 0) {
                                // The first two prefixes both begin with the third, so any header
                                // starting "Index,ElapsedMs,SpeedFeedbackRpm,TorqueCommandPct" is
                                // WaveAligned whatever follows. This test must run before the
                                // speed-only test below.
                                if (text.StartsWith("Index,ElapsedMs,SpeedFeedbackRpm,TorqueCommandPct,CurrentA", StringComparison.OrdinalIgnoreCase) || text.StartsWith("Index,ElapsedMs,SpeedFeedbackRpm,TorqueCommandPct,CurrentMa", StringComparison.OrdinalIgnoreCase) || text.StartsWith("Index,ElapsedMs,SpeedFeedbackRpm,TorqueCommandPct", StringComparison.OrdinalIgnoreCase)) {
                                    kind = DriveTestCsvKind.WaveAligned;
                                    return true;
                                }

                                // A speed header containing "Torque" anywhere that failed the test
                                // above is rejected; e.g.
                                // "Index,ElapsedMs,SpeedFeedbackRpm,TorqueX" returns false rather
                                // than SpeedFeedback.
                                if (text.StartsWith("Index,ElapsedMs,SpeedFeedback", StringComparison.OrdinalIgnoreCase) && text.IndexOf("Torque", StringComparison.OrdinalIgnoreCase) < 0) {
                                    kind = DriveTestCsvKind.SpeedFeedback;
                                    return true;
                                }

                                // Any other first non-empty line means an unrecognized layout.
                                return false;
                            }
                        }
                    }
                } catch {
                    // Any exception while opening or reading, such as an I/O or access error, is
                    // swallowed and reported as unrecognized.
                    return false;
                }

                // Reached when the file is empty or has only blank lines.
                return false;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// 平台段：从「首个达到目标速度」的采样点起跳过 250 个采样，至「最后一次达到目标速度」的采样点为止。
        /// <para><paramref name="line1"/>：结果文本；<paramref name="line2"/>：分析区间说明。</para>
        /// </summary>
        public static bool TryAnalyzeSpeedRun(IReadOnlyList<short> speedSamples, int targetSpeed, out SpeedRunVerdictFailReason failReason, out string line1, out string line2, out int plateauFirstIndex, out int plateauLastIndex, out double plateauAverageSpeedRpm, IReadOnlyList<short> torquePctSamples = null) {
            // All out values are set first, so every early return leaves the indices at -1, the
            // average at NaN and line2 null.
            failReason = SpeedRunVerdictFailReason.None;
            line1 = string.Empty;
            line2 = null;
            plateauFirstIndex = -1;
            plateauLastIndex = -1;
            plateauAverageSpeedRpm = double.NaN;
            int reachRpm;
            int firstIdx;
            int lastIdx;
            int marginSamples;
            double speedDiff;
            string speedLine;
            string torqueLine;
            string text;
            // Missing speed data yields NoSpeedData; only the speed fail line is returned, and the
            // torque and current lines are not used.
            if (speedSamples == null || speedSamples.Count == 0) {
                failReason = SpeedRunVerdictFailReason.NoSpeedData;
                BuildSpeedRunFailLines(failReason, double.NaN, double.NaN, targetSpeed, torquePctSamples, -1, -1, null, 0.0, 0.0, out speedLine, out torqueLine, out text);
                line1 = speedLine;
                return false;
            } else {
                // The reach threshold is clamped to at least 1, so a target of 0 or below still
                // needs some sample ≥ 1; the mean check below still compares against the unclamped
                // targetSpeed.
                reachRpm = Math.Max(1, targetSpeed);
                firstIdx = -1;
                lastIdx = -1;
                // Forward scan for the first sample at or above the reach threshold.
                for (int i = 0; i < speedSamples.Count; i++) {
                    if (!(speedSamples[i] < reachRpm)) {
                        firstIdx = i;
                        break;
                    }
                }

                // Backward scan for the last sample at or above the reach threshold; samples
                // between the two may dip below it.
                for (int i = speedSamples.Count - 1; i >= 0; i--) {
                    if (!(speedSamples[i] < reachRpm)) {
                        lastIdx = i;
                        break;
                    }
                }

                // Reached when no sample reaches the threshold, giving NoPlateau with a single
                // speed line.
                if (!(firstIdx >= 0 && lastIdx >= 0) || firstIdx > lastIdx) {
                    failReason = SpeedRunVerdictFailReason.NoPlateau;
                    BuildSpeedRunFailLines(failReason, double.NaN, double.NaN, targetSpeed, torquePctSamples, -1, -1, null, 0.0, 0.0, out string speedLine3, out torqueLine, out text);
                    line1 = speedLine3;
                    return false;
                } else {
                    // A 250-sample margin is trimmed from the start of the window to leave out the
                    // run-up after the first reach.
                    marginSamples = (int)Math.Round(250.0, MidpointRounding.AwayFromZero);
                    // The trim is applied only if the window keeps at least one sample: first 100
                    // and last 400 give 350..400; first 100 and last 300 give 350 > 300, so
                    // 100..300 is kept untrimmed.
                    if (marginSamples > 0 && firstIdx + marginSamples <= lastIdx) {
                        firstIdx += marginSamples;
                    }

                    // The mean covers every sample in the inclusive window, including any that dip
                    // below the reach threshold.
                    plateauAverageSpeedRpm = MeanSpeedInPlateau(speedSamples, firstIdx, lastIdx);
                    plateauFirstIndex = firstIdx;
                    plateauLastIndex = lastIdx;
                    speedDiff = Math.Abs(plateauAverageSpeedRpm - targetSpeed);
                    // line2 shows 1-based positions; a window of 350..400 is reported as 351 to
                    // 401, together with the reach threshold.
                    line2 = string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.AnalysisWindowFmt"), firstIdx + 1, lastIdx + 1, reachRpm);
                    // Equality passes: a difference of exactly 150 rpm is accepted.
                    var speedOk = speedDiff <= SpeedPlateauMeanPassMaxAbsDiffRpm;
                    if (!speedOk) {
                        failReason = SpeedRunVerdictFailReason.SpeedMean;
                        BuildSpeedRunFailLines(failReason, plateauAverageSpeedRpm, speedDiff, targetSpeed, torquePctSamples, firstIdx, lastIdx, null, 0.0, 0.0, out string speedLine4, out string torqueLine2, out string currentFail);
                        line1 = JoinSpeedRunVerdictLines(speedLine4, torqueLine2, currentFail);
                        return false;
                    } else {
                        // Torque is judged only when the torque list reaches lastIdx; with a null
                        // or shorter list the run can pass and the torque line says it was not
                        // checked.
                        if (torquePctSamples != null && torquePctSamples.Count > lastIdx) {
                            double torqueThresholdPct = GetTorquePlateauMeanPassBelowPct(targetSpeed);
                            double torqueMeanPct = MeanTorqueInPlateau(torquePctSamples, firstIdx, lastIdx);
                            // The limit is exclusive: a mean of exactly 50% at a 3000 rpm target
                            // fails.
                            if (torqueMeanPct >= torqueThresholdPct) {
                                failReason = SpeedRunVerdictFailReason.TorqueMean;
                                // No current samples are passed, so the current part of the fail
                                // text reports a missing column.
                                BuildSpeedRunFailLines(failReason, plateauAverageSpeedRpm, speedDiff, targetSpeed, torquePctSamples, firstIdx, lastIdx, null, 0.0, 0.0, out string speedLine5, out string torqueLine3, out string currFail2);
                                line1 = JoinSpeedRunVerdictLines(speedLine5, torqueLine3, currFail2);
                                return false;
                            }

                            BuildSpeedRunPassLines(plateauAverageSpeedRpm, speedDiff, targetSpeed, torquePctSamples, firstIdx, lastIdx, out string speedLine6, out string torqueLine4);
                            // Pass output puts the torque line on a new line indented to the pass
                            // prefix width; fail output is joined without that indent.
                            line1 = speedLine6 + Environment.NewLine + SpeedRunPassDetailIndent + torqueLine4;
                        } else {
                            BuildSpeedRunPassLines(plateauAverageSpeedRpm, speedDiff, targetSpeed, null, firstIdx, lastIdx, out string speedLine7, out string torqueLine5);
                            line1 = speedLine7 + Environment.NewLine + SpeedRunPassDetailIndent + torqueLine5;
                        }

                        return true;
                    }
                }
            }
        }

        /// <summary>将「速度 / 转矩 / 电流」分行段落拼接为结果文本（换行使用 <see cref="Environment.NewLine"/>）。</summary>
        internal static string JoinSpeedRunVerdictLines(string speedLine, string torqueLine, string currentLine) {
            // Null or empty parts are dropped, so a single-line fail gives no stray line breaks.
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(speedLine)) {
                list.Add(speedLine);
            }

            if (!string.IsNullOrEmpty(torqueLine)) {
                list.Add(torqueLine);
            }

            if (!string.IsNullOrEmpty(currentLine)) {
                list.Add(currentLine);
            }

            return string.Join(Environment.NewLine, list);
        }

        /// <summary>
        /// For NoSpeedData and NoPlateau only speedLine is set and the torque and current lines
        /// stay null. Any other reason, None included, produces all three lines. Only the item
        /// named by failReason gets the requirement-style tail; the others get the plain comparison
        /// tail.
        /// </summary>
        public static void BuildSpeedRunFailLines(SpeedRunVerdictFailReason failReason, double plateauAverageSpeedRpm, double speedDiff, int targetSpeed, IReadOnlyList<short> torquePctSamples, int plateauFirstIndex, int plateauLastIndex, IReadOnlyList<double> currentASamples, double maxThresholdA, double meanThresholdA, out string speedLine, out string torqueLine, out string currentLine) {
            speedLine = null;
            torqueLine = null;
            currentLine = null;
            if (failReason == SpeedRunVerdictFailReason.NoSpeedData) {
                speedLine = SpeedRunFailLinePrefix + Ican.T("ICAN.DriveTest.Verdict.NoSpeedData");
            } else {
                if (failReason == SpeedRunVerdictFailReason.NoPlateau) {
                    // The message shows both the clamped reach threshold and the raw target; e.g.
                    // target 0 is reported as threshold 1 and target 0.
                    int num = Math.Max(1, targetSpeed);
                    speedLine = SpeedRunFailLinePrefix + string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.NoPlateauFmt"), num, targetSpeed);
                } else {
                    var speedMeanFail = failReason == SpeedRunVerdictFailReason.SpeedMean;
                    var torqueMeanFail = failReason == SpeedRunVerdictFailReason.TorqueMean;
                    string speedMeanText = string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.SpeedMeanBodyFmt"), plateauAverageSpeedRpm, speedDiff);
                    string speedTail = speedMeanFail
                        ? string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.ReqLeFmt"), SpeedPlateauMeanPassMaxAbsDiffRpm)
                        : string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.LeFmt"), SpeedPlateauMeanPassMaxAbsDiffRpm);
                    speedLine = SpeedRunFailLinePrefix + speedMeanText + speedTail;
                    // Torque is reported only when samples exist, a real window index is given and
                    // the list reaches it; otherwise the not-checked text is used.
                    if (torquePctSamples != null && plateauLastIndex >= 0 && torquePctSamples.Count > plateauLastIndex) {
                        double torqueThresholdPct = GetTorquePlateauMeanPassBelowPct(targetSpeed);
                        // The torque mean is recomputed here over the same window, so it matches
                        // the value TryAnalyzeSpeedRun compared.
                        double torqueMeanPct = MeanTorqueInPlateau(torquePctSamples, plateauFirstIndex, plateauLastIndex);
                        string torqueMeanText = string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.TorqueMeanFmt"), torqueMeanPct);
                        string torqueTail = torqueMeanFail
                            ? string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.ReqLtPctFmt"), torqueThresholdPct)
                            : string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.LtPctFmt"), torqueThresholdPct);
                        torqueLine = torqueMeanText + torqueTail;
                    } else {
                        torqueLine = Ican.T("ICAN.DriveTest.Verdict.TorqueNotChecked");
                    }

                    // The current summary is built for every reason past the two no-data cases, so
                    // current failures also show speed and torque context.
                    currentLine = FormatCurrentPlateauResultSummary(currentASamples, plateauFirstIndex, plateauLastIndex, maxThresholdA, meanThresholdA, failReason);
                }
            }
        }

        public static void BuildSpeedRunPassLines(double plateauAverageSpeedRpm, double speedDiff, int targetSpeed, IReadOnlyList<short> torquePctSamples, int plateauFirstIndex, int plateauLastIndex, out string speedLine, out string torqueLine) {
            // The speed pass line always includes the mean, the difference and the 150 rpm limit.
            speedLine = SpeedRunPassLinePrefix + string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.SpeedPassBodyFmt"), plateauAverageSpeedRpm, speedDiff, SpeedPlateauMeanPassMaxAbsDiffRpm);
            // Torque is summarized only when the list reaches the window end and the first index
            // is valid; otherwise the not-checked text is used.
            if (torquePctSamples != null && torquePctSamples.Count > plateauLastIndex && plateauFirstIndex >= 0) {
                var torqueThresholdPct = GetTorquePlateauMeanPassBelowPct(targetSpeed);
                double torqueMean = MeanTorqueInPlateau(torquePctSamples, plateauFirstIndex, plateauLastIndex);
                torqueLine = string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.TorquePassFmt"), torqueMean, torqueThresholdPct);
            } else {
                torqueLine = Ican.T("ICAN.DriveTest.Verdict.TorqueNotChecked");
            }
        }

        public static double MeanTorqueInPlateau(IReadOnlyList<short> torquePct, int from, int to) {
            // A null list, a reversed window or an out-of-range index returns NaN rather than
            // throwing.
            if (torquePct == null || from > to || from < 0 || to >= torquePct.Count) {
                return double.NaN;
            }

            // Summing in double avoids overflow of the short samples; e.g. torque 10, 20, 30 over
            // 0..2 gives 60 / 3 = 20.
            double num = 0.0;
            for (int i = from; i <= to; i++) {
                num += torquePct[i];
            }

            // The window is inclusive, so the divisor is to − from + 1; e.g. 350..400 averages 51
            // samples.
            return num / (double)(to - from + 1);
        }

        public static double MeanSpeedInPlateau(IReadOnlyList<short> samples, int from, int to) {
            // Same bounds rules as the torque mean: invalid input gives NaN.
            if (samples == null || from > to || from < 0 || to >= samples.Count) {
                return double.NaN;
            }

            double num = 0.0;
            for (int i = from; i <= to; i++) {
                num += samples[i];
            }

            return num / (double)(to - from + 1);
        }

        /// <summary>列表第 2 行：平台段平均速度（xx.xx rpm）。</summary>
        public static string FormatPlateauAverageSpeedLine(double plateauAverageSpeedRpm) {
            return string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.PlateauSpeedFmt"), plateauAverageSpeedRpm);
        }

        /// <summary>列表第 3 行：平台段平均瞬时转矩（xx.xx%）。</summary>
        public static string FormatPlateauAverageTorqueLine(double plateauAverageTorquePct) {
            return string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.PlateauTorqueFmt"), plateauAverageTorquePct);
        }

        /// <summary>
        /// 未勾选阈值时：列表第 4 行 — 平台段平均瞬时电流（格式见 <see cref="DriveTestWaveCurrentPresentation"/>）。
        /// </summary>
        public static string FormatPlateauAverageCurrentLine(double plateauAverageCurrentA) {
            // The value is formatted by FormatCurrentA first and then placed into the localized
            // template.
            return string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.PlateauCurrentFmt"), DriveTestWaveCurrentPresentation.FormatCurrentA(plateauAverageCurrentA));
        }

        /// <summary>平台段电流校验通过（含已填阈值）：最大值与平均值摘要，用全角逗号分隔。</summary>
        public static string FormatCurrentPlateauPassSummary(IReadOnlyList<double> currentASamples, int plateauFirst, int plateauLast, double maxThresholdA, double meanThresholdA) {
            // Passing None means neither current part gets the requirement-style tail.
            return FormatCurrentPlateauResultSummary(currentASamples, plateauFirst, plateauLast, maxThresholdA, meanThresholdA, SpeedRunVerdictFailReason.None);
        }

        /// <summary>
        /// 第 4 行摘要：平台段（与速度/转矩分析一致）内最大电流与平均电流，与填写的阈值比较并写出「是否≤阈值」；未填阈值仅描述平台段统计。
        /// </summary>
        public static string FormatCurrentPlateauResultSummary(IReadOnlyList<double> currentASamples, int plateauFirst, int plateauLast, double maxThresholdA, double meanThresholdA, SpeedRunVerdictFailReason failReason) {
            // CurrentNoData short-circuits even when samples are present.
            if (failReason == SpeedRunVerdictFailReason.CurrentNoData) {
                return Ican.T("ICAN.DriveTest.Verdict.CurrentNoData");
            } else if (!(currentASamples != null && plateauFirst >= 0 && plateauLast >= plateauFirst) || currentASamples.Count <= plateauLast) {
                return Ican.T("ICAN.DriveTest.Verdict.CurrentNoColumn");
            } else {
                double maxA = MaxCurrentInPlateau(currentASamples, plateauFirst, plateauLast);
                double meanA = MeanCurrentInPlateau(currentASamples, plateauFirst, plateauLast);
                // A NaN sample makes both statistics NaN, because Math.Abs, the running sum and
                // Math.Max carry NaN through, so such data is reported as invalid.
                if (double.IsNaN(maxA) || double.IsNaN(meanA)) {
                    return Ican.T("ICAN.DriveTest.Verdict.CurrentInvalid");
                }

                string maxText = DriveTestWaveCurrentPresentation.FormatCurrentA(maxA);
                string meanText = DriveTestWaveCurrentPresentation.FormatCurrentA(meanA);
                // A threshold of zero or below means not set; with both unset, only the plateau
                // statistics are described.
                if (maxThresholdA <= 0.0 && meanThresholdA <= 0.0) {
                    return string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.CurrentNoThresholdFmt"), maxText, meanText);
                } else {
                    var maxFail = failReason == SpeedRunVerdictFailReason.CurrentMax;
                    var meanFail = failReason == SpeedRunVerdictFailReason.CurrentMean;
                    // Each part is handled on its own: with max threshold 10 and mean threshold 0,
                    // the max part shows a comparison against 10 and the mean part shows only the
                    // value.
                    string maxPart = (maxThresholdA > 0.0)
                        ? string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.CurrentMaxFmt"), maxText, maxFail
                            ? string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.ReqLeCurrentFmt"), DriveTestWaveCurrentPresentation.FormatCurrentA(maxThresholdA))
                            : string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.LeCurrentFmt"), DriveTestWaveCurrentPresentation.FormatCurrentA(maxThresholdA)))
                        : string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.CurrentMaxNoThresholdFmt"), maxText);
                    string meanPart = (meanThresholdA > 0.0)
                        ? string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.CurrentMeanFmt"), meanText, meanFail
                            ? string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.ReqLeCurrentFmt"), DriveTestWaveCurrentPresentation.FormatCurrentA(meanThresholdA))
                            : string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.LeCurrentFmt"), DriveTestWaveCurrentPresentation.FormatCurrentA(meanThresholdA)))
                        : string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.CurrentMeanNoThresholdFmt"), meanText);
                    // The two parts are joined with a full-width comma.
                    return maxPart + "，" + meanPart;
                }
            }
        }

        /// <summary>平台段（与速度/转矩分析同一 plateau 索引）内瞬时电流绝对值平均（A，保留四位小数）。</summary>
        public static double MeanCurrentInPlateau(IReadOnlyList<double> currentA, int from, int to) {
            // Invalid input gives NaN. Magnitudes are averaged, so samples −2 and 4 give a mean of
            // 3, not 1.
            if (currentA == null || from > to || from < 0 || to >= currentA.Count) {
                return double.NaN;
            }

            double num = 0.0;
            for (int i = from; i <= to; i++) {
                num += Math.Abs(currentA[i]);
            }

            return MathHelper.RoundAwayFromZero(num / (double)(to - from + 1), 4);
        }

        /// <summary>平台段（与速度/转矩分析同一 plateau 索引）内瞬时电流绝对值最大值（A，保留四位小数）。</summary>
        public static double MaxCurrentInPlateau(IReadOnlyList<double> currentA, int from, int to) {
            if (currentA == null || from > to || from < 0 || to >= currentA.Count) {
                return double.NaN;
            }

            // Seeding with the first magnitude makes a one-sample window return that sample; −7.5
            // and 3 give 7.5.
            double num = Math.Abs(currentA[from]);
            for (int i = from + 1; i <= to; i++) {
                num = Math.Max(num, Math.Abs(currentA[i]));
            }

            return MathHelper.RoundAwayFromZero(num, 4);
        }

        /// <summary>平台段（与速度/转矩分析同一 plateau 索引）内瞬时电流绝对值最小值（A，保留四位小数）。</summary>
        public static double MinCurrentInPlateau(IReadOnlyList<double> currentA, int from, int to) {
            if (currentA == null || from > to || from < 0 || to >= currentA.Count) {
                return double.NaN;
            }

            // Same seeding as the maximum, but keeps the smallest magnitude; −7.5 and 3 give 3.
            double num = Math.Abs(currentA[from]);
            for (int i = from + 1; i <= to; i++) {
                num = Math.Min(num, Math.Abs(currentA[i]));
            }

            return MathHelper.RoundAwayFromZero(num, 4);
        }

        /// <summary>
        /// Invalid input returns false with min and max left at 0; values are widened from short to
        /// int before comparison.
        /// </summary>
        public static bool TryMinMaxShortInPlateau(IReadOnlyList<short> samples, int from, int to, out int min, out int max) {
            min = 0;
            max = 0;
            if (samples == null || from > to || from < 0 || to >= samples.Count) {
                return false;
            }

            min = samples[from];
            max = samples[from];
            for (int i = from + 1; i <= to; i++) {
                int num = samples[i];
                if (num < min) {
                    min = num;
                }

                if (num > max) {
                    max = num;
                }
            }

            return true;
        }

        /// <summary>
        /// 平台段内速度、转矩、电流的<strong>瞬时</strong>最值（电流为 |电流|，与 plateau 内最小/最大一致）。
        /// </summary>
        public static string FormatPlateauExtremesLine(IReadOnlyList<short> speedSamples, IReadOnlyList<short> torquePctSamples, IReadOnlyList<double> currentASamples, int plateauFirst, int plateauLast) {
            // An invalid window yields an empty string rather than a partial line.
            if (plateauFirst < 0 || plateauLast < plateauFirst) {
                return string.Empty;
            }

            List<string> list = new List<string>();
            // Each quantity is added only when its list covers the window; a missing or short list
            // is left out without notice.
            if (TryMinMaxShortInPlateau(speedSamples, plateauFirst, plateauLast, out int min, out int max)) {
                list.Add(string.Format(CultureInfo.InvariantCulture, "速度 {0}～{1} rpm", min, max));
            }

            if (TryMinMaxShortInPlateau(torquePctSamples, plateauFirst, plateauLast, out int min2, out int max2)) {
                list.Add(string.Format(CultureInfo.InvariantCulture, "转矩 {0}～{1} %", min2, max2));
            }

            // The length is checked first so a short current list is skipped; NaN results from bad
            // samples are also left out.
            if (currentASamples != null && currentASamples.Count > plateauLast) {
                double num = MinCurrentInPlateau(currentASamples, plateauFirst, plateauLast);
                double num2 = MaxCurrentInPlateau(currentASamples, plateauFirst, plateauLast);
                if (!double.IsNaN(num) && !double.IsNaN(num2)) {
                    list.Add(string.Format(CultureInfo.InvariantCulture, "电流 {0}～{1} A", DriveTestWaveCurrentPresentation.FormatCurrentA(num), DriveTestWaveCurrentPresentation.FormatCurrentA(num2)));
                }
            }

            // When nothing qualifies, an empty string is returned instead of a bare label.
            if (list.Count == 0) {
                return string.Empty;
            }

            return "区间极值 — " + string.Join("，", list);
        }

        /// <summary>
        /// 启用 CSV 电流分析后的结果校验。<paramref name="maxThresholdA"/>、<paramref name="meanThresholdA"/> 单位 A，≤0 表示该项不参与结果判定。
        /// </summary>
        public static bool TryCheckCurrentInPlateau(IReadOnlyList<double> currentASamples, int plateauFirstIndex, int plateauLastIndex, double maxThresholdA, double meanThresholdA, out SpeedRunVerdictFailReason failReason, out string failLine, out double plateauMaxA, out double plateauMeanA) {
            // Outputs start as pass with NaN statistics; the statistics stay NaN if the check ends
            // before computing them.
            failReason = SpeedRunVerdictFailReason.None;
            failLine = null;
            plateauMaxA = double.NaN;
            plateauMeanA = double.NaN;
            // With both thresholds unset, the check passes without reading samples.
            if (maxThresholdA <= 0.0 && meanThresholdA <= 0.0) {
                return true;
            } else if (!(currentASamples != null && currentASamples.Count > plateauLastIndex && plateauFirstIndex >= 0) || plateauLastIndex < plateauFirstIndex) {
                failReason = SpeedRunVerdictFailReason.CurrentNoData;
                failLine = SpeedRunFailLinePrefix + Ican.T("ICAN.DriveTest.Verdict.CurrentFailNoData");
                return false;
            } else {
                // Both statistics are computed before comparing, so both outputs are filled even
                // when the maximum fails.
                plateauMaxA = MaxCurrentInPlateau(currentASamples, plateauFirstIndex, plateauLastIndex);
                plateauMeanA = MeanCurrentInPlateau(currentASamples, plateauFirstIndex, plateauLastIndex);
                // The maximum is checked first, so when both exceed their limits only CurrentMax
                // is reported; the comparison is strict, so a maximum equal to the threshold
                // passes.
                if (maxThresholdA > 0.0 && plateauMaxA > maxThresholdA) {
                    failReason = SpeedRunVerdictFailReason.CurrentMax;
                    // Unlike the other fail lines, the prefix goes in as a format argument, so the
                    // template decides where it appears.
                    failLine = string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.CurrentFailMaxFmt"), SpeedRunFailLinePrefix, DriveTestWaveCurrentPresentation.FormatCurrentA(plateauMaxA), DriveTestWaveCurrentPresentation.FormatCurrentA(maxThresholdA));
                    return false;
                } else if (meanThresholdA > 0.0 && plateauMeanA > meanThresholdA) {
                    failReason = SpeedRunVerdictFailReason.CurrentMean;
                    failLine = string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.DriveTest.Verdict.CurrentFailMeanFmt"), SpeedRunFailLinePrefix, DriveTestWaveCurrentPresentation.FormatCurrentA(plateauMeanA), DriveTestWaveCurrentPresentation.FormatCurrentA(meanThresholdA));
                    return false;
                } else {
                    return true;
                }
            }
        }

        /// <summary>
        /// 在速度波形平台段（与速度/转矩分析相同的 plateau 索引）内，逐点转速须落在 [lowerRpm, upperRpm] 闭区间内；<strong>任一点</strong>越界即判差。
        /// <para><paramref name="offendingIndex"/> 为 CSV 全局行索引（0 起）；<paramref name="offendingRpm"/> 为该点实测值。</para>
        /// </summary>
        public static bool TryCheckSpeedBandInPlateau(IReadOnlyList<short> speedSamples, int plateauFirstIndex, int plateauLastIndex, int lowerRpm, int upperRpm, out SpeedRunVerdictFailReason failReason, out string failLine, out int offendingIndex, out int offendingRpm) {
            failReason = SpeedRunVerdictFailReason.None;
            failLine = null;
            offendingIndex = -1;
            offendingRpm = 0;
            // Reversed bounds are swapped, so (1200, 800) is treated as [800, 1200].
            if (lowerRpm > upperRpm) {
                int num = lowerRpm;
                lowerRpm = upperRpm;
                upperRpm = num;
            }

            // Missing or short data, or an invalid window, passes with reason None, unlike the
            // current check, which reports CurrentNoData.
            if (!(speedSamples != null && speedSamples.Count > plateauLastIndex && plateauFirstIndex >= 0) || plateauLastIndex < plateauFirstIndex) {
                return true;
            } else {
                // Bounds are inclusive, and the scan stops at the first out-of-band sample; later
                // violations are not reported.
                for (int i = plateauFirstIndex; i <= plateauLastIndex; i++) {
                    int rpm = speedSamples[i];
                    if (rpm < lowerRpm || rpm > upperRpm) {
                        failReason = SpeedRunVerdictFailReason.SpeedBand;
                        offendingIndex = i;
                        offendingRpm = rpm;
                        // The message shows the 1-based position i + 1, while offendingIndex keeps
                        // the 0-based index.
                        failLine = SpeedRunFailLinePrefix + string.Format(CultureInfo.InvariantCulture, "第 {0} 点速度 {1} rpm 超出允许范围（要求 {2}～{3} rpm）", i + 1, rpm, lowerRpm, upperRpm);
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// None means passed; each other value names the check that failed and decides which
        /// verdict line gets the requirement-style tail in the line builders.
        /// </summary>
        internal enum SpeedRunVerdictFailReason {
            None,
            NoSpeedData,
            NoPlateau,
            SpeedMean,
            TorqueMean,
            CurrentNoData,
            CurrentMax,
            CurrentMean,
            SpeedBand
        }
    }
}
