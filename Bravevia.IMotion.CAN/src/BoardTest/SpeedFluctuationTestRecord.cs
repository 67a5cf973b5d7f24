/*
 * Saves and loads one speed-fluctuation result as a sectioned text file. The file holds a marker
 * line, a column header, one comma-separated result row, a [Log] block and an optional [Wave]
 * block of speed samples. TrySave writes every section. TryLoad first calls TryPeek to check the
 * marker, then reads the rest line by line into a new record, switching mode at each section
 * marker. Numbers are written and read in invariant culture. NaN and infinity become empty fields,
 * which load back as NaN. The four window indices are optional trailing columns and default to -1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 速度波动测试正式结果摘要文件（SpeedFluctuationTest.csv）：
    /// 首行魔数，其后为结果表头与数据行，[Log] 段为测试页 Log 全文，[Wave] 段为速波 Speed 列表（含序号）。
    /// </summary>
    internal sealed class SpeedFluctuationTestRecord
    {
        /// <summary>
        /// TrySave writes this as the first line; TryPeek compares it after trimming and ignoring
        /// case.
        /// </summary>
        public const string FileMarker = "#ICAN SpeedFluctuationTest v1";

        /// <summary>
        /// TrySave always writes this name inside the given directory, replacing any existing file.
        /// </summary>
        public const string DefaultSummaryFileName = "SpeedFluctuationTest.csv";

        public int TargetSpeedRpm { get; set; }

        public int HoldTimeMs { get; set; }

        /// <summary>达标段平均转速值。</summary>

        public double AvgSpeedRpm { get; set; }

        /// <summary>转速波动 %。</summary>

        public double FluctuationPct { get; set; }

        public int AnalysisFirstIndex { get; set; }

        public int AnalysisLastIndex { get; set; }

        /// <summary>正向达标段首下标；旧版文件无此列时为 -1。</summary>
        public int ForwardWindowFirstIndex { get; set; } = -1;

        /// <summary>
        /// Stays -1 when the loaded row has fewer than 13 fields or any of the four window columns
        /// fails to parse.
        /// </summary>
        public int ForwardWindowLastIndex { get; set; } = -1;

        public int ReverseWindowFirstIndex { get; set; } = -1;

        public int ReverseWindowLastIndex { get; set; } = -1;

        /// <summary>
        /// Saved with three decimals. When it is zero or negative, TrySave spaces the wave
        /// ElapsedMs column at 2 ms, but this field is still written unchanged.
        /// </summary>
        public double SampleIntervalMs { get; set; }

        public int AnalysisMarginMs { get; set; }

        /// <summary>
        /// Saved only to whole seconds, so milliseconds are dropped on reload.
        /// </summary>
        public DateTime TestTime { get; set; }

        /// <summary>Log 多行文本。</summary>
        public List<string> LogLines { get; } = new();

        /// <summary>速波窗口 Speed 点列。</summary>
        public List<short> SpeedSamples { get; } = new();

        /// <summary>
        /// Returns true only for an existing file whose first line matches FileMarker; any read
        /// exception gives false instead of propagating.
        /// </summary>
        public static bool TryPeek(string? path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return false;
            }

            try
            {
                // The BOM flag affects only writing; StreamReader still detects and strips the BOM
                // that TrySave writes, so the marker comparison sees clean text.
                using var reader = new StreamReader(path, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
                string? first = reader.ReadLine();
                return first != null && first.Trim().Equals(FileMarker, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        public static bool TryLoad(string path, out SpeedFluctuationTestRecord? record, out string? errorMessage)
        {
            record = null;
            errorMessage = null;
            // Missing files and wrong markers share one localized error message.
            if (!TryPeek(path))
            {
                errorMessage = Ican.T("ICAN.SpeedFluct.Err.RecordUnrecognized");
                return false;
            }

            var r = new SpeedFluctuationTestRecord();
            try
            {
                string? section = null;
                using var reader = new StreamReader(path, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
                string? line;
                // The first line is the marker TryPeek already checked, so it is skipped without
                // further inspection.
                bool headerConsumed = false;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!headerConsumed)
                    {
                        headerConsumed = true;
                        continue;
                    }

                    // Trimming runs before any section test, so log lines lose surrounding
                    // whitespace and blank log lines are dropped.
                    line = line.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    // Lines before any section marker are treated as result rows; a log line
                    // reading exactly [Wave] or [Log] would switch sections instead of being
                    // stored.
                    if (line.Equals("[Log]", StringComparison.OrdinalIgnoreCase))
                    {
                        section = "Log";
                        continue;
                    }

                    if (line.Equals("[Wave]", StringComparison.OrdinalIgnoreCase))
                    {
                        section = "Wave";
                        continue;
                    }

                    if (section == "Log")
                    {
                        r.LogLines.Add(line);
                        continue;
                    }

                    if (section == "Wave")
                    {
                        // Skips the wave column header that TrySave writes.
                        if (line.StartsWith("Index,ElapsedMs,SpeedFeedbackRpm", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // Only the third field is used; Index and ElapsedMs are ignored, so
                        // samples keep file order. For example, "5,10,1500" adds 1500. Rows with
                        // non-integer speeds, or speeds outside the short range, are skipped
                        // silently.
                        var parts = line.Split(',');
                        if (parts.Length < 3)
                        {
                            continue;
                        }

                        if (!short.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out short sp))
                        {
                            continue;
                        }

                        r.SpeedSamples.Add(sp);
                        continue;
                    }

                    // Skips the result column header.
                    if (line.StartsWith("TargetSpeed_rpm,", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var header = line.Split(',');
                    // Rows with fewer than nine fields cannot be results and are ignored.
                    if (header.Length < 9)
                    {
                        continue;
                    }

                    // If any of the eight required fields fails, the row is skipped. Each row that
                    // passes overwrites the previous values, so the last valid row wins.
                    if (!int.TryParse(header[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int target) ||
                        !int.TryParse(header[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int hold) ||
                        !TryParseCsvDouble(header[2], out double avg) ||
                        !TryParseCsvDouble(header[3], out double fluct) ||
                        !int.TryParse(header[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out int firstIdx) ||
                        !int.TryParse(header[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out int lastIdx) ||
                        !TryParseCsvDouble(header[6], out double sampleMs) ||
                        !int.TryParse(header[7], NumberStyles.Integer, CultureInfo.InvariantCulture, out int margin))
                    {
                        continue;
                    }

                    r.TargetSpeedRpm = target;
                    r.HoldTimeMs = hold;
                    r.AvgSpeedRpm = avg;
                    r.FluctuationPct = fluct;
                    r.AnalysisFirstIndex = firstIdx;
                    r.AnalysisLastIndex = lastIdx;
                    r.SampleIntervalMs = sampleMs;
                    r.AnalysisMarginMs = margin;
                    // The parse result is ignored: an unparsable time leaves default(DateTime).
                    DateTime.TryParse(header[8], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime testTime);
                    r.TestTime = testTime;
                    // The window indices are applied only when all four parse, so a partial set
                    // never mixes with the -1 defaults.
                    if (header.Length >= 13 &&
                        int.TryParse(header[9], NumberStyles.Integer, CultureInfo.InvariantCulture, out int fwdIdx0) &&
                        int.TryParse(header[10], NumberStyles.Integer, CultureInfo.InvariantCulture, out int fwdIdx1) &&
                        int.TryParse(header[11], NumberStyles.Integer, CultureInfo.InvariantCulture, out int revIdx0) &&
                        int.TryParse(header[12], NumberStyles.Integer, CultureInfo.InvariantCulture, out int revIdx1))
                    {
                        r.ForwardWindowFirstIndex = fwdIdx0;
                        r.ForwardWindowLastIndex = fwdIdx1;
                        r.ReverseWindowFirstIndex = revIdx0;
                        r.ReverseWindowLastIndex = revIdx1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Read failures report the exception message rather than the localized text.
                errorMessage = ex.Message;
                return false;
            }

            // If no valid result row was found, TargetSpeedRpm is still 0, so the file is rejected
            // as unrecognized even though the marker matched.
            if (r.TargetSpeedRpm <= 0)
            {
                errorMessage = Ican.T("ICAN.SpeedFluct.Err.RecordUnrecognized");
                return false;
            }

            record = r;
            return true;
        }

        /// <returns>写入的文件完整路径；失败返回 null。</returns>
        public static string? TrySave(string directory, SpeedFluctuationTestRecord record)
        {
            if (record == null || string.IsNullOrWhiteSpace(directory))
            {
                return null;
            }

            try
            {
                Directory.CreateDirectory(directory);
                string path = Path.Combine(directory, DefaultSummaryFileName);
                // append: false truncates any earlier summary file.
                using (var writer = new StreamWriter(path, false, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true)))
                {
                    writer.WriteLine(FileMarker);
                    writer.WriteLine(
                        "TargetSpeed_rpm,HoldTime_ms,AvgSpeed_rpm,Fluctuation_pct,AnalysisFirstIndex,AnalysisLastIndex,SampleIntervalMs,AnalysisMarginMs,TestTime,FwdWindowFirstIndex,FwdWindowLastIndex,RevWindowFirstIndex,RevWindowLastIndex");
                    writer.WriteLine(string.Format(
                        CultureInfo.InvariantCulture,
                        "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}",
                        record.TargetSpeedRpm,
                        record.HoldTimeMs,
                        FormatCsvNumber(record.AvgSpeedRpm, "F1"),
                        FormatCsvNumber(record.FluctuationPct, "F3"),
                        record.AnalysisFirstIndex,
                        record.AnalysisLastIndex,
                        FormatCsvNumber(record.SampleIntervalMs, "F3"),
                        record.AnalysisMarginMs,
                        record.TestTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        record.ForwardWindowFirstIndex,
                        record.ForwardWindowLastIndex,
                        record.ReverseWindowFirstIndex,
                        record.ReverseWindowLastIndex));
                    // The blank line and [Log] are always written, even with no log lines; [Wave]
                    // appears only when samples exist.
                    writer.WriteLine();
                    writer.WriteLine("[Log]");
                    foreach (string log in record.LogLines)
                    {
                        // Null log entries become empty lines, which TryLoad skips.
                        writer.WriteLine(log ?? string.Empty);
                    }

                    if (record.SpeedSamples.Count > 0)
                    {
                        writer.WriteLine();
                        writer.WriteLine("[Wave]");
                        writer.WriteLine("Index,ElapsedMs,SpeedFeedbackRpm");
                        // ElapsedMs is i × interval, rounded away from zero. For example, an
                        // interval of 2.5 at i = 3 gives 7.5, written as 8. With a zero interval
                        // the fallback gives 0, 2, 4 and so on.
                        double intervalMs = record.SampleIntervalMs > 0 ? record.SampleIntervalMs : 2.0;
                        for (int i = 0; i < record.SpeedSamples.Count; i++)
                        {
                            writer.WriteLine(string.Format(
                                CultureInfo.InvariantCulture,
                                "{0},{1},{2}",
                                i,
                                (int)Math.Round(i * intervalMs, MidpointRounding.AwayFromZero),
                                record.SpeedSamples[i]));
                        }
                    }
                }

                return path;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes NaN and infinity as empty fields so the row stays parseable; TryParseCsvDouble
        /// reads such fields back as NaN.
        /// </summary>
        private static string FormatCsvNumber(double value, string format)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return string.Empty;
            }

            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Empty or whitespace text counts as success with NaN, so fields emptied by
        /// FormatCsvNumber do not cause TryLoad to reject the row.
        /// </summary>
        private static bool TryParseCsvDouble(string text, out double value)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                value = double.NaN;
                return true;
            }

            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
