/*
 * Collects non-empty diagnostic lines from parameter reads and writes and joins them with newlines
 * for display. A static helper renders a batch of DataInfo entries as a comma-separated list of
 * P-codes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Bravevia.IMotion.CAN.Parameter
{
    /// <summary>
    /// 参数读写过程中的诊断文本行缓存。
    /// </summary>
    public sealed class ParameterIoDiagnostics
    {
        private readonly List<string> _lines = new List<string>();

        public IReadOnlyList<string> Lines
        {
            get { return _lines; }
        }

        public bool HasLines
        {
            get { return _lines.Count > 0; }
        }

        public void AddLine(string line)
        {
            // Null or empty lines are dropped, so HasLines and BuildTextBody reflect only lines
            // with content.
            if (!string.IsNullOrEmpty(line))
            {
                _lines.Add(line);
            }
        }

        public string BuildTextBody()
        {
            if (_lines.Count == 0)
            {
                return string.Empty;
            }

            return string.Join(System.Environment.NewLine, _lines);
        }

        public static string FormatPrBatch(IEnumerable<DataInfo> batch)
        {
            if (batch == null)
            {
                return string.Empty;
            }

            // An existing list is reused, so an arbitrary sequence is enumerated only once.
            IList<DataInfo> items = batch as IList<DataInfo> ?? batch.ToList();
            if (items.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }

                DataInfo p = items[i];
                // SubIndex is padded to two digits: Index 3, SubIndex 5 gives "P3.05", and two
                // entries give "P3.05, P3.06".
                sb.AppendFormat(CultureInfo.InvariantCulture, "P{0}.{1:D2}", p.Index, p.SubIndex);
            }

            return sb.ToString();
        }
    }
}
