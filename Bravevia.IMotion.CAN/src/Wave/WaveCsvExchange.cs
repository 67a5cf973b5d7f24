/*
 * Reads and writes client waveform CSV files. A file has a *Head* section with Interval and
 * WaveItem lines, an optional *Trigger* section, and a *Data* section: a column header, then rows
 * of index, time and one value column per item. TryParseFile cuts a file into these sections and
 * builds a WaveCsvContext. LoadContexts gathers contexts from several paths,
 * ValidateContextsForMerge checks that they agree, and ApplyContextsToChart replaces the chart's
 * series with theirs. BuildCsv goes the other way and writes the chart's series and an optional
 * trigger in the same layout, which TryParseFile can read back.
 */
using DevComponents.DotNetBar.Charts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.CAN.Wave
{
    /// <summary>
    /// 波形控制客户端 CSV 的读写与合并逻辑（不含 WinForms 对话框）。
    /// </summary>
    internal static class WaveCsvExchange
    {
        /// <summary>
        /// Code page used by TryParseFile to read every line of a file.
        /// </summary>
        private static readonly Encoding Gb2312Encoding = Encoding.GetEncoding("GB2312");

        /// <summary>
        /// One parsed file. YValues[k] belongs to Items[k] by position. Trigger is null when no
        /// trigger line was recognised. HadTriggerSection records that the *Trigger* marker was
        /// present even if Trigger is still null.
        /// </summary>
        internal sealed class WaveCsvContext
        {
            public WaveCsvContext(double interval, List<CsvWaveMonitorItem> items, double[][] yValues, WaveTrigger trigger, bool hadTriggerSection)
            {
                Interval = interval;
                // Items and YValues must not be null; Interval and Trigger are not checked.
                Items = items ?? throw new ArgumentNullException(nameof(items));
                YValues = yValues ?? throw new ArgumentNullException(nameof(yValues));
                Trigger = trigger;
                HadTriggerSection = hadTriggerSection;
            }

            public double Interval { get; }
            public List<CsvWaveMonitorItem> Items { get; }
            public double[][] YValues { get; }
            public WaveTrigger Trigger { get; }
            public bool HadTriggerSection { get; }
        }

        /// <summary>
        /// Blank or missing paths, and files that fail to parse, are skipped without any message.
        /// The result keeps the input order and may be empty.
        /// </summary>
        internal static List<WaveCsvContext> LoadContexts(IEnumerable<string> paths)
        {
            var list = new List<WaveCsvContext>();
            foreach (var path in paths)
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    continue;
                }

                if (TryParseFile(path, out var ctx))
                {
                    list.Add(ctx);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns false with a null context when the *Head* or *Data* marker is missing, when the
        /// head has no usable WaveItem, or when reading or parsing throws.
        /// </summary>
        internal static bool TryParseFile(string path, out WaveCsvContext context)
        {
            context = null;
            try
            {
                var lines = File.ReadAllLines(path, Gb2312Encoding);
                bool hasTrigger = false;
                // Markers are matched after trimming, ignoring case. Data rows start two lines
                // past the marker, so the column header line is skipped.
                var dataIndex = Array.FindIndex(lines, p => StringEquals("*Data*", p));
                string[] dataLines = null;
                if (dataIndex >= 0)
                {
                    dataLines = lines.Skip(dataIndex + 2).ToArray();
                    // This keeps everything up to and including the marker and the header line.
                    // For example, with 10 lines and *Data* at index 6, rows 8–9 become data and 8
                    // lines remain. The marker and header line then fall into the trigger or head
                    // lines, which ignore them because their first cell matches no key.
                    lines = lines.Take(lines.Length - dataLines.Length).ToArray();
                }

                var triggerIndex = Array.FindIndex(lines, p => StringEquals("*Trigger*", p));
                WaveTrigger trigger = null;
                if (triggerIndex >= 0)
                {
                    hasTrigger = true;
                    // Everything after the trigger marker is treated as trigger lines, so the
                    // trigger section has to come after the head.
                    var triggerLines = lines.Skip(triggerIndex + 1).ToArray();
                    lines = lines.Take(lines.Length - triggerLines.Length).ToArray();
                    trigger = ParseTriggerLines(triggerLines);
                }

                var headIndex = Array.FindIndex(lines, p => StringEquals("*Head*", p));
                // The data section is only needed as a marker here. An empty data section still
                // succeeds, with zero value columns.
                if (headIndex < 0 || dataLines == null)
                {
                    return false;
                }

                var headLines = lines.Skip(headIndex + 1).ToArray();
                if (!TryParseHead(path, headLines, out var interval, out var items))
                {
                    return false;
                }

                // Value columns are matched to items by position alone; the names in the data
                // header are never read.
                var dataNode = new ParsedDataNode(dataLines);

                context = new WaveCsvContext(interval, items, dataNode.YValues, trigger, hasTrigger);
                return true;
            }
            catch
            {
                context = null;
                return false;
            }
        }

        /// <summary>
        /// Returns a user-facing message when the contexts cannot be merged, or null when they can.
        /// Intervals must be exactly equal doubles.
        /// </summary>
        internal static string ValidateContextsForMerge(IReadOnlyList<WaveCsvContext> contexts)
        {
            if (contexts == null || contexts.Count == 0)
            {
                return "未选择有效的波形文件。";
            }
            if (contexts.GroupBy(c => c.Interval).Count() > 1)
            {
                return "所选波形文件的采样周期（Interval）不一致。";
            }
            // The comparer's hash is constant, so GroupBy decides only through its Equals. A null
            // trigger and a Condition 0 trigger count as the same.
            if (contexts.GroupBy(c => c.Trigger, WaveTriggerMergeComparer.Instance).Count() > 1)
            {
                return "所选波形文件的触发条件不一致。";
            }
            return null;
        }

        /// <summary>
        /// Every series gets the first context's interval. Contexts with differing intervals would
        /// therefore be drawn on the first one's time scale, which is why ValidateContextsForMerge
        /// matters before this call.
        /// </summary>
        internal static void ApplyContextsToChart(_ChartXy chartXy, IReadOnlyList<WaveCsvContext> contexts, int? dataCapacity)
        {
            if (chartXy == null || contexts == null || contexts.Count == 0)
            {
                return;
            }
            // The existing series are removed first, so the chart shows only the given files.
            chartXy.ClearSeries();
            double interval = contexts[0].Interval;
            foreach (var ctx in contexts)
            {
                for (var i = 0; i < ctx.Items.Count; i++)
                {
                    var m = ctx.Items[i];
                    var series = chartXy.AddChartSeries(m);
                    // For example, a rate of 2 and a factor of 0.5 give a scale of 1.0.
                    var pickFac = (double)(m.PickFactor * m.PickRate);
                    series.SetProperty(null, interval, pickFac, null, null, null, dataCapacity, null, false);
                    // An item without a matching data column still gets a series, but it holds no
                    // data.
                    if (i < ctx.YValues.Length && ctx.YValues[i] != null)
                    {
                        series.AddRawDatas(ctx.YValues[i].ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the chart has no waveform series. Sections are joined with
        /// "\n", and the trigger section is left out when the trigger is null.
        /// </summary>
        internal static string BuildCsv(_ChartXy chartXy, WaveTrigger triggerOrNull)
        {
            var seriesList = BaseChartControlHelper.GetSerieses<WaveFormChartSeries>(chartXy);
            if (seriesList.Length == 0)
            {
                return string.Empty;
            }

            // Single() throws InvalidOperationException when the series have different intervals,
            // and the exception reaches the caller.
            var interval = seriesList.Select(s => s.Interval).Distinct().Single();
            var headLines = new List<string> { "*Head*" };
            headLines.Add(string.Format(CultureInfo.InvariantCulture, "Interval,{0}", interval));
            // Repeated names get a numeric suffix. Three series named "Speed" are written as
            // Speed, Speed-2 and Speed-3.
            var dedup = new HashSet<string>(StringComparer.Ordinal);
            foreach (var s in seriesList)
            {
                var m = s.MonitorItem;
                var name = m.CompleteName;
                var attempt = 2;
                while (!dedup.Add(name))
                {
                    name = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", m.CompleteName, attempt++);
                }
                var addr = TryGetExportAddress(m);
                // The address is written as eight uppercase hex digits. Cell 3 is left empty
                // because TryParseHead reads rate, factor and classification from cells 4, 5 and
                // 6.
                headLines.Add(string.Format(CultureInfo.InvariantCulture, "WaveItem,{0},0x{1:X8},,{2},{3},{4}", name, addr, m.PickRate, m.PickFactor, m.Classification));
            }

            var sections = new List<string> { string.Join("\n", headLines) };
            var trigSec = FormatTriggerSection(triggerOrNull);
            if (!string.IsNullOrEmpty(trigSec))
            {
                sections.Add(trigSec);
            }

            sections.Add(FormatDataSection(interval, seriesList));

            return string.Join("\n", sections.Where(p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>
        /// A CSV item returns its stored address, even when that is 0. Any other item uses the
        /// first hex token after "0x" in CompleteName, so "Pos(0x2001A0)" gives 0x2001A0; with no
        /// token the result is 0.
        /// </summary>
        internal static uint TryGetExportAddress(IMonitorItem m)
        {
            if (m is CsvWaveMonitorItem csvItem)
            {
                return csvItem.WaveAddress;
            }
            return TryParseHexAddressToken(m?.CompleteName, out var a) ? a : 0u;
        }

        /// <summary>
        /// Finds the first "0x", ignoring case, and reads the longest run of hex digits after it;
        /// "Speed 0X1Fz" yields 0x1F. Returns false when there is no "0x", no digits follow it, or
        /// the value does not fit a uint.
        /// </summary>
        private static bool TryParseHexAddressToken(string text, out uint addr)
        {
            addr = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            text = text.Trim();
            var xIdx = text.IndexOf("0x", StringComparison.OrdinalIgnoreCase);
            if (xIdx < 0)
            {
                return false;
            }
            var start = xIdx + 2;
            var end = start;
            while (end < text.Length && Uri.IsHexDigit(text[end]))
            {
                end++;
            }
            if (end == start)
            {
                return false;
            }
            return uint.TryParse(text.Substring(start, end - start), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out addr);
        }

        /// <summary>
        /// Uses the stored WaveAddress unless it is 0, then falls back to a hex token in Name. A
        /// null item gives 0.
        /// </summary>
        internal static uint GetPreferredAddressForCapture(CsvWaveMonitorItem it)
        {
            if (it == null)
            {
                return 0u;
            }
            return it.WaveAddress != 0
                ? it.WaveAddress
                : TryParseHexAddressToken(it.Name, out var a) ? a : 0u;
        }

        /// <summary>
        /// A null trigger gives null, so BuildCsv omits the section. TriggerA and TriggerB are
        /// dereferenced and must be non-null.
        /// </summary>
        private static string FormatTriggerSection(WaveTrigger t)
        {
            if (t == null)
            {
                return null;
            }
            // Both trigger items are written whatever the Condition. Addresses are unpadded
            // uppercase hex, such as 0x1A2B.
            return string.Join("\n", new[]
            {
                "*Trigger*",
                string.Format(CultureInfo.InvariantCulture, "Position,{0}", t.Position),
                string.Format(CultureInfo.InvariantCulture, "Single,{0}", t.Single),
                string.Format(CultureInfo.InvariantCulture, "Condition,{0}", t.Condition),
                string.Format(CultureInfo.InvariantCulture, "TriggerA,0x{0},{1},{2},{3},{4}", Convert.ToString((long)t.TriggerA.Address, 16).ToUpperInvariant(), t.TriggerA.DataBits, t.TriggerA.Filter, t.TriggerA.Level, t.TriggerA.Slope),
                string.Format(CultureInfo.InvariantCulture, "TriggerB,0x{0},{1},{2},{3},{4}", Convert.ToString((long)t.TriggerB.Address, 16).ToUpperInvariant(), t.TriggerB.DataBits, t.TriggerB.Filter, t.TriggerB.Level, t.TriggerB.Slope),
            });
        }

        /// <summary>
        /// The row count is the length of the longest series. The time column is interval × index,
        /// so an interval of 0.5 gives 0, 0.5, 1.0 and so on.
        /// </summary>
        private static string FormatDataSection(double interval, WaveFormChartSeries[] seriesList)
        {
            var allY = seriesList.Select(s => s.RawDatas.ToArray()).ToArray();
            var maxLen = allY.Length == 0 ? 0 : allY.Max(a => a.Length);
            var xAxis = Enumerable.Range(0, maxLen).Select(i => interval * i).ToArray();
            var rows = new List<string> { "*Data*", "Index,Time(ms)" };
            for (var i = 0; i < maxLen; i++)
            {
                var row = new List<object> { i, xAxis[i] };
                // A shorter series gets empty cells after its end. On reading back, these fail
                // double parsing and are skipped, so the series keeps its original length.
                row.AddRange(allY.Select(p => i < p.Length ? (object)p[i] : string.Empty));
                rows.Add(JoinCsvRow(row));
            }
            return string.Join("\n", rows);
        }

        /// <summary>
        /// The interval is 1 unless a parsable Interval line is present; a later Interval line
        /// overrides an earlier one. WaveItem lines with fewer than 6 cells are ignored, and the
        /// method returns true only when at least one item was read.
        /// </summary>
        private static bool TryParseHead(string filename, string[] lines, out double interval, out List<CsvWaveMonitorItem> items)
        {
            interval = 1;
            items = new List<CsvWaveMonitorItem>();
            foreach (var line in lines.Where(p => !string.IsNullOrEmpty(p)))
            {
                var cells = Slice(line);
                // Slice always returns at least one cell, so cells[0] exists even for a line with
                // no comma.
                if (StringEquals("Interval", cells[0]) && cells.Length >= 2 && double.TryParse(cells[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var iv))
                {
                    interval = iv;
                    continue;
                }
                if (!StringEquals("WaveItem", cells[0]) || cells.Length < 6)
                {
                    continue;
                }
                var name = cells[1];
                uint addr = 0;
                if (cells.Length > 2 && !string.IsNullOrWhiteSpace(cells[2]))
                {
                    var hex = cells[2].Trim();
                    if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        hex = hex.Substring(2);
                    }
                    // The 0x prefix is optional. An unparsable address leaves addr at 0, because
                    // TryParse sets 0 on failure.
                    uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out addr);
                }
                // An unparsable rate or factor becomes 1. Zero or negative values also become 1 in
                // the constructor.
                var pickRate = decimal.TryParse(cells[4], NumberStyles.Any, CultureInfo.InvariantCulture, out var pr) ? pr : 1M;
                var pickFac = decimal.TryParse(cells[5], NumberStyles.Any, CultureInfo.InvariantCulture, out var pf) ? pf : 1M;
                // An empty or missing classification falls back to the item's name.
                var cls = cells.Length >= 7 && !string.IsNullOrEmpty(cells[6]) ? cells[6] : name;
                var m = new CsvWaveMonitorItem(name, addr, pickRate, pickFac, cls);
                items.Add(m);
            }
            return items.Count > 0;
        }

        /// <summary>
        /// Returns null when no line is recognised. The trigger is created on the first recognised
        /// line, and a repeated key overwrites the earlier value. For Position, Single and
        /// Condition, a value outside 0–255 fails to parse and that line is skipped.
        /// </summary>
        private static WaveTrigger ParseTriggerLines(string[] lines)
        {
            WaveTrigger trigger = null;
            foreach (var line in lines.Where(p => !string.IsNullOrEmpty(p)))
            {
                var cells = Slice(line);
                if (StringEquals("Position", cells[0]) && cells.Length >= 2 && byte.TryParse(cells[1], out var pos))
                {
                    trigger = trigger ?? new WaveTrigger();
                    trigger.Position = pos;
                }
                else if (StringEquals("Single", cells[0]) && cells.Length >= 2 && byte.TryParse(cells[1], out var single))
                {
                    trigger = trigger ?? new WaveTrigger();
                    trigger.Single = single;
                }
                else if (StringEquals("Condition", cells[0]) && cells.Length >= 2 && byte.TryParse(cells[1], out var cond))
                {
                    trigger = trigger ?? new WaveTrigger();
                    trigger.Condition = cond;
                }
                else if (StringEquals("TriggerA", cells[0]) && cells.Length >= 6)
                {
                    trigger = trigger ?? new WaveTrigger();
                    // TrimStart removes every leading '0', 'x' or 'X'. "0x00A0" becomes "A0",
                    // while "0x0" becomes "", which fails to parse and yields 0. Any bad field
                    // defaults to 0 instead of skipping the line.
                    trigger.TriggerA.Address = uint.TryParse(cells[1].TrimStart('0', 'x', 'X'), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var a) ? a : 0;
                    trigger.TriggerA.DataBits = byte.TryParse(cells[2], out var db) ? db : (byte)0;
                    trigger.TriggerA.Filter = byte.TryParse(cells[3], out var fl) ? fl : (byte)0;
                    trigger.TriggerA.Level = int.TryParse(cells[4], NumberStyles.Any, CultureInfo.InvariantCulture, out var lv) ? lv : 0;
                    trigger.TriggerA.Slope = byte.TryParse(cells[5], out var sp) ? sp : (byte)0;
                }
                else if (StringEquals("TriggerB", cells[0]) && cells.Length >= 6)
                {
                    trigger = trigger ?? new WaveTrigger();
                    trigger.TriggerB.Address = uint.TryParse(cells[1].TrimStart('0', 'x', 'X'), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var a) ? a : 0;
                    trigger.TriggerB.DataBits = byte.TryParse(cells[2], out var db) ? db : (byte)0;
                    trigger.TriggerB.Filter = byte.TryParse(cells[3], out var fl) ? fl : (byte)0;
                    trigger.TriggerB.Level = int.TryParse(cells[4], NumberStyles.Any, CultureInfo.InvariantCulture, out var lv) ? lv : 0;
                    trigger.TriggerB.Slope = byte.TryParse(cells[5], out var sp) ? sp : (byte)0;
                }
            }
            return trigger;
        }

        /// <summary>
        /// Splits on commas that are outside double quotes. Quote characters open and close quoting
        /// and are dropped, and a doubled quote inside quotes yields one quote. For example,
        /// "a,b","c""d" gives a,b and c"d. An empty line yields one empty cell, and a trailing
        /// comma yields a trailing empty cell.
        /// </summary>
        private static string[] Slice(string line)
        {
            var list = new List<string>();
            var builder = new StringBuilder();
            var quoted = false;
            var chars = new Queue<char>(line);
            while (chars.Count > 0)
            {
                var c = chars.Dequeue();
                if (c == '"')
                {
                    if (!quoted)
                    {
                        quoted = true;
                        continue;
                    }
                    if (chars.Count > 0 && chars.Peek() == '"')
                    {
                        builder.Append(chars.Dequeue());
                        continue;
                    }
                    quoted = false;
                    continue;
                }
                if (c == ',')
                {
                    if (!quoted)
                    {
                        list.Add(builder.ToString());
                        builder.Clear();
                    }
                    else
                    {
                        builder.Append(c);
                    }
                }
                else
                {
                    builder.Append(c);
                }
            }
            list.Add(builder.ToString());
            return list.ToArray();
        }

        /// <summary>
        /// Every cell is quoted, inner quotes are doubled, and numbers use invariant formatting.
        /// The values 3.5 and a"b become "3.5","a""b", which Slice turns back into the same text.
        /// </summary>
        internal static string JoinCsvRow(List<object> cells) => string.Join(",", cells.Select(q =>
        {
            var t = "\"";
            return t + (Convert.ToString(q, CultureInfo.InvariantCulture) ?? string.Empty).Replace("\"", "\"\"") + t;
        }));

        /// <summary>
        /// Trims both strings and ignores case, so " *data* " matches "*Data*".
        /// </summary>
        private static bool StringEquals(string s1, string s2) => string.Equals(s1?.Trim(), s2?.Trim(), StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Drops the first two columns (index and time); column k+2 fills bucket k. The bucket
        /// count grows to the widest row. Empty or unparsable cells are skipped, so the rows
        /// "0,0,1.5,2" and "1,0.5,1.7" give [[1.5,1.7],[2]].
        /// </summary>
        private sealed class ParsedDataNode
        {
            public ParsedDataNode(string[] lines)
            {
                var nodes = lines.Where(p => !string.IsNullOrEmpty(p)).Select(Slice).ToArray();
                var yBuckets = new List<List<double>>();
                for (var i = 0; i < nodes.Length; i++)
                {
                    while (yBuckets.Count < nodes[i].Length - 2)
                    {
                        yBuckets.Add(new List<double>());
                    }
                    for (var i2 = 2; i2 < nodes[i].Length; i2++)
                    {
                        if (double.TryParse(nodes[i][i2], NumberStyles.Any, CultureInfo.InvariantCulture, out var d))
                        {
                            yBuckets[i2 - 2].Add(d);
                        }
                    }
                }
                YValues = yBuckets.Select(p => p.ToArray()).ToArray();
            }

            public double[][] YValues { get; }
        }

        /// <summary>
        /// Treats null and Condition 0 as "no trigger", and these are equal to each other.
        /// Otherwise Position, Single and Condition must match, and then the trigger items are
        /// compared according to the condition.
        /// </summary>
        private sealed class WaveTriggerMergeComparer : IEqualityComparer<WaveTrigger>
        {
            internal static readonly WaveTriggerMergeComparer Instance = new WaveTriggerMergeComparer();

            public bool Equals(WaveTrigger x, WaveTrigger y)
            {
                if ((x == null || x.Condition == 0) && (y == null || y.Condition == 0))
                {
                    return true;
                }
                if ((x == null && y != null && y.Condition != 0) || (x != null && x.Condition != 0 && y == null))
                {
                    return false;
                }
                // Both triggers are non-null here. A zero Condition against a nonzero one is
                // unequal at the Condition check.
                if (!x.Position.Equals(y.Position) || !x.Single.Equals(y.Single) || !x.Condition.Equals(y.Condition))
                {
                    return false;
                }
                if (x.Condition == 1)
                {
                    return ItemEquals(x.TriggerA, y.TriggerA);
                }
                if (x.Condition == 2)
                {
                    return ItemEquals(x.TriggerB, y.TriggerB);
                }
                if (x.Condition == 3 || x.Condition == 4)
                {
                    return ItemEquals(x.TriggerA, y.TriggerA) && ItemEquals(x.TriggerB, y.TriggerB);
                }
                // Any condition other than 1–4 makes the triggers unequal, even for identical
                // objects.
                return false;
            }

            /// <summary>
            /// The constant hash sends every trigger to one bucket, so equality is decided by
            /// Equals alone.
            /// </summary>
            public int GetHashCode(WaveTrigger obj) => 0;

            private static bool ItemEquals(WaveTriggerItem a, WaveTriggerItem b)
            {
                if (a == null && b == null)
                {
                    return true;
                }
                if (a == null ^ b == null)
                {
                    return false;
                }
                return a.Address == b.Address
                    && a.DataBits == b.DataBits
                    && a.Filter == b.Filter
                    && a.Level == b.Level
                    && a.Slope == b.Slope;
            }
        }
    }
}
