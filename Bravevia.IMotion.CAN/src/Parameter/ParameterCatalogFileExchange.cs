/*
 * Writes parameter catalog rows to an XML drive file and reads such files back, either updating
 * the staging values of existing rows or building new rows. Export builds the document as text
 * lines, escaping text with EscapeXml, and writes it as UTF-8 with a byte-order mark. Both imports
 * remove NUL characters and the byte-order mark, load the text with XmlDocument, pick a root
 * element and walk the Parameter children of Parameters, or of the root itself. GetIntChild and
 * GetTextChild try alternative tag names in order, so files that use other element names still
 * load. Any exception makes the Try methods return false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Bravevia.IMotion.CAN.Parameter
{
    /// <summary>
    /// Parameter export/import using XML format
    /// </summary>
    internal static class ParameterCatalogFileExchange
    {
        /// <summary>
        /// Null or empty input gives an empty string. Any text holding &lt;, &gt;, &amp;, ' or " is
        /// wrapped whole in a CDATA section, so the Replace chain below only ever sees strings
        /// without those characters. For example, "A&amp;B" becomes "&lt;![CDATA[A&amp;B]]&gt;",
        /// while "Speed" is returned unchanged.
        /// </summary>
        private static string EscapeXml(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            if (s.Contains("<") || s.Contains(">") || s.Contains("&") || s.Contains("'") || s.Contains("\""))
            {
                return "<![CDATA[" + s + "]]>";
            }

            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Numeric file data type codes listed here count as unsigned; every other code, including
        /// negative ones, counts as signed.
        /// </summary>
        private static bool IsUnsignedDataType(int fileDt)
        {
            switch (fileDt)
            {
                case 5:
                case 6:
                case 7:
                case 22:
                case 27:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// DataType names derived from the data length and sign of the row.
        /// </summary>
        private static string DataTypeNameForImotionExport(ParameterCatalogRow r)
        {
            // DataLength is clamped to the range 1 to 4. A length of 0 gets an 8-bit name, 3 gets
            // a 32-bit name, and 8 becomes span 4, which gives INTEGER32 or UNSIGNED32.
            int span = Math.Max(1, Math.Min(4, (int)r.DataLength));
            bool unsigned = ParameterCatalogValueFormat.IsUnsigned(r);

            if (span == 1)
            {
                return unsigned ? "UNSIGNED8" : "INTEGER8";
            }
            if (span == 2)
            {
                return unsigned ? "UNSIGNED16" : "INTEGER16";
            }

            return unsigned ? "UNSIGNED32" : "INTEGER32";
        }

        /// <summary>
        /// This is the fallback used when the DataType text is not a number. The prefix test
        /// ignores case, so "uint16" counts as unsigned and "INTEGER16" does not.
        /// </summary>
        private static bool IsUnsignedDataTypeName(string dataTypeText)
        {
            if (string.IsNullOrWhiteSpace(dataTypeText))
            {
                return false;
            }

            string t = dataTypeText.Trim();
            return t.StartsWith("UNSIGNED", StringComparison.OrdinalIgnoreCase)
                   || t.StartsWith("UINT", StringComparison.OrdinalIgnoreCase);
        }

        private static void AppendParameterExportLines(List<string> lines, ParameterCatalogRow r)
        {
            // Null rows and rows of any kind other than CanPr or EtherCat add no lines at all.
            if (r == null)
            {
                return;
            }

            if (r.CatalogKind != ParameterCatalogKind.CanPr && r.CatalogKind != ParameterCatalogKind.EtherCat)
            {
                return;
            }

            // When the packed attribute bits are unavailable, the Attribute element is written as
            // 0.
            if (!r.TryGetPackedAttributeBits(out uint parAtt))
            {
                parAtt = 0;
            }

            // A missing value is written as an empty element. TryImport skips a Parameter whose
            // EEPValue is empty, so such rows do not overwrite anything when the file is read
            // back.
            string eep = r.StagingValue.HasValue
                ? ParameterCatalogValueFormat.FormatNumeric(r.StagingValue, r.DataLength, false, r)
                : string.Empty;
            string defAtt = r.DEFValue.HasValue
                ? ParameterCatalogValueFormat.FormatNumeric(r.DEFValue, r.DataLength, false, r)
                : string.Empty;
            string minAtt = r.MinValue.HasValue
                ? ParameterCatalogValueFormat.FormatNumeric(r.MinValue, r.DataLength, false, r)
                : string.Empty;
            string maxAtt = r.MaxValue.HasValue
                ? ParameterCatalogValueFormat.FormatNumeric(r.MaxValue, r.DataLength, false, r)
                : string.Empty;

            bool isEtherCat = r.CatalogKind == ParameterCatalogKind.EtherCat;

            // The Type attribute is the only place where EtherCAT rows differ in the output;
            // neither import reads it.
            lines.Add(isEtherCat ? "<Parameter Type=\"EtherCATParameter\">" : "<Parameter Type=\"Parameter\">");

            lines.Add("<Axis>0</Axis>");
            lines.Add($"<PrIndex>{r.Index}</PrIndex>");
            lines.Add($"<PrSubIndex>{r.SubIndex}</PrSubIndex>");
            lines.Add($"<Name>{EscapeXml(r.Name ?? string.Empty)}</Name>");
            lines.Add($"<Unit>{EscapeXml(r.Unit ?? string.Empty)}</Unit>");
            lines.Add($"<EEPValue>{EscapeXml(eep)}</EEPValue>");
            lines.Add($"<DEFValue>{EscapeXml(defAtt)}</DEFValue>");
            lines.Add($"<MaxValue>{EscapeXml(maxAtt)}</MaxValue>");
            lines.Add($"<MinValue>{EscapeXml(minAtt)}</MinValue>");
            lines.Add($"<Attribute>{parAtt}</Attribute>");
            lines.Add($"<DataType>{DataTypeNameForImotionExport(r)}</DataType>");
            lines.Add($"<DataLength>{r.DataLength}</DataLength>");
            lines.Add("</Parameter>");
        }

        /// <summary>
        /// Returns false on any failure, including I/O errors, with no further detail. A null rows
        /// sequence exports an empty Parameters list, and null rows or rows for which
        /// IsAttributeUseless is true are skipped.
        /// </summary>
        public static bool TryExport(string filePath, string driveModel,
                                     IEnumerable<ParameterCatalogRow> rows)
        {
            try
            {
                var lines = new List<String>();

                lines.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                lines.Add("<Drive>");
                // The timestamp uses local time, formatted with the invariant culture so the
                // output does not depend on the machine's regional settings.
                lines.Add($"<DateTime>{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)}</DateTime>");
                lines.Add($"<DriveModel>{EscapeXml(driveModel ?? string.Empty)}</DriveModel>");
                lines.Add("<DSPVersion></DSPVersion>");
                lines.Add("<FPGAVersion></FPGAVersion>");
                lines.Add("<Axis>0</Axis>");
                lines.Add("<Parameters>");

                foreach (var r in (rows ?? Enumerable.Empty<ParameterCatalogRow>()))
                {
                    if (r == null || r.IsAttributeUseless())
                    {
                        continue;
                    }

                    AppendParameterExportLines(lines, r);
                }

                lines.Add("</Parameters>");
                lines.Add("</Drive>");

                // UTF8Encoding(true) writes a byte-order mark; both imports trim it again. An
                // existing file at the path is replaced.
                File.WriteAllLines(filePath, lines, new UTF8Encoding(true));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Imports parameters from XML file using column names (Index/SubIndex).
        /// </summary>
        public static bool TryImport(string filePath,
                                     IEnumerable<ParameterCatalogRow> targetRows,
                                     out int updated,
                                     out int notFound)
        {
            // The counters are set before the try block so they are defined even when the method
            // returns false. After a failure they reflect only the nodes processed up to that
            // point.
            updated = 0;
            notFound = 0;

            try
            {
                // NUL characters and a leading or trailing BOM character are removed so they never
                // reach LoadXml.
                string content = File.ReadAllText(filePath)
                                   .Replace("\0", string.Empty)
                                   .Trim('\uFEFF');

                var doc = new XmlDocument();
                // Clearing the resolver stops the document from fetching external resources such
                // as external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(content);

                // Accepts either a Drive or a ParameterTarget root, falling back to whatever the
                // document element is.
                XmlNode root = doc["Drive"] ?? doc["ParameterTarget"] ?? doc.DocumentElement;
                if (root == null)
                {
                    return false;
                }

                XmlNode paramsNode = root["Parameters"] ?? root;

                // Keys are (Index, SubIndex), and a later row with the same pair replaces an
                // earlier one. EtherCat rows are matchable only when SupportsCanBusAccess is true;
                // rows of any other kind are never matched and so end up counted in notFound.
                var byIndex = new Dictionary<(byte Index, byte SubIndex), ParameterCatalogRow>();
                foreach (var r in (targetRows ?? Enumerable.Empty<ParameterCatalogRow>()))
                {
                    if (r == null)
                    {
                        continue;
                    }

                    if (r.CatalogKind == ParameterCatalogKind.CanPr)
                    {
                        byIndex[(r.Index, r.SubIndex)] = r;
                        continue;
                    }

                    if (r.CatalogKind == ParameterCatalogKind.EtherCat && r.SupportsCanBusAccess)
                    {
                        byIndex[(r.Index, r.SubIndex)] = r;
                    }
                }

                foreach (XmlNode node in paramsNode.ChildNodes)
                {
                    if (node == null || node.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if (!string.Equals(node.Name, "Parameter", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // A missing or unparsable index gives -1 and counts as notFound. A hex value
                    // such as "1AH" reads as 26.
                    int pi = GetIntChild(node, new[] { "PrIndex", "Index", "Assortment" }, -1);
                    int ps = GetIntChild(node, new[] { "PrSubIndex", "SubIndex", "No" }, -1);
                    // The range check runs before the byte casts; without it, a value of 256 would
                    // wrap to 0 and match the wrong row.
                    if (pi < 0 || pi > 255 || ps < 0 || ps > 255)
                    {
                        notFound++;
                        continue;
                    }

                    if (!byIndex.TryGetValue(((byte)pi, (byte)ps), out var dst))
                    {
                        notFound++;
                        continue;
                    }

                    // A Parameter with a blank value is counted as neither updated nor notFound.
                    string valueText = GetTextChild(node, new[] { "EEPValue", "Value" });
                    if (string.IsNullOrWhiteSpace(valueText))
                    {
                        // Skip blank values (keep existing StagingValue if any)
                        continue;
                    }

                    string typeText = GetTextChild(node, new[] { "DataType", "ValueType" });
                    // A numeric code takes precedence over the type name. Because GetIntChild
                    // tries each name in turn, the code may come from ValueType even when typeText
                    // was taken from DataType.
                    int fileDt = GetIntChild(node, new[] { "DataType", "ValueType" }, -1);
                    bool unsigned;
                    if (fileDt >= 0)
                    {
                        unsigned = IsUnsignedDataType(fileDt);
                    }
                    else
                    {
                        // If the type name does not say unsigned, the sign of the target row
                        // itself decides.
                        unsigned = IsUnsignedDataTypeName(typeText) || ParameterCatalogValueFormat.IsUnsigned(dst);
                    }

                    // If the value fails to parse, the row keeps its old StagingValue and is
                    // counted in neither total.
                    if (ParameterCatalogValueFormat.TryParseNumeric(valueText, dst.DataLength, false, unsigned,
                            out long parsed))
                    {
                        dst.StagingValue = parsed;
                        updated++;
                    }
                }

                // Returns true even when nothing was updated, so callers must check the counts.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one new row from each Parameter element that has a non-blank value, using the
        /// XmlNode constructor, with no index check or de-duplication. The list is created before
        /// the try block, so it is never null; on failure it holds the rows read so far.
        /// </summary>
        public static bool TryImport(string filePath, out List<ParameterCatalogRow> targetRows)
        {
            targetRows = new List<ParameterCatalogRow>();

            try
            {
                string content = File.ReadAllText(filePath)
                                   .Replace("\0", string.Empty)
                                   .Trim('\uFEFF');

                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(content);

                XmlNode root = doc["Drive"] ?? doc["ParameterTarget"] ?? doc.DocumentElement;
                if (root == null)
                {
                    return false;
                }

                XmlNode paramsNode = root["Parameters"] ?? root;

                foreach (XmlNode node in paramsNode.ChildNodes)
                {
                    if (node == null || node.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if (!string.Equals(node.Name, "Parameter", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string valueText = GetTextChild(node, new[] { "EEPValue", "Value" });
                    if (string.IsNullOrWhiteSpace(valueText))
                    {
                        // Skip blank values
                        continue;
                    }

                    var row = new ParameterCatalogRow(node);
                    targetRows.Add(row);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks at the names in order and returns the first direct child element whose text
        /// parses. When an element's text fails to parse, the next name is tried, and defaultValue
        /// is returned only when none of them parse. The root[name] indexer matches child names
        /// exactly, including case.
        /// </summary>
        private static int GetIntChild(XmlNode root, string[] names, int defaultValue)
        {
            foreach (string name in names)
            {
                var el = root[name];
                if (el != null && !string.IsNullOrWhiteSpace(el.InnerText))
                {
                    string s = el.InnerText.Trim();
                    // A trailing H marks hex, so "10H" gives 16. If the hex parse fails, the
                    // stripped text is still tried as decimal; "G1H" fails both and moves on to
                    // the next name.
                    if (s.EndsWith("H", StringComparison.OrdinalIgnoreCase))
                    {
                        s = s.Substring(0, s.Length - 1);
                        if (int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int hv))
                        {
                            return hv;
                        }
                    }

                    if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                    {
                        return v;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns the trimmed text of the first element that exists, even when that text is empty.
        /// So an empty EEPValue element hides a later Value element.
        /// </summary>
        private static string GetTextChild(XmlNode root, string[] names)
        {
            foreach (string name in names)
            {
                var el = root[name];
                if (el != null)
                {
                    return el.InnerText?.Trim() ?? string.Empty;
                }
            }

            return string.Empty;
        }
    }
}
