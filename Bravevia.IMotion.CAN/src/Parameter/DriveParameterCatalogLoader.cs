/*
 * Builds the parameter catalog for a drive model from the configuration database. It resolves the
 * model and loads its axis group's datasets, using only the first dataset and the first axis id.
 * Every table is first reduced to the rows in effect for that axis by FilterTable's inheritance
 * chain. Enabled Info rows are keyed by (main, sub) in 0–255 and take their remarks and options
 * from Description, then their categories; after that, Info_EC rows are merged onto matching PR
 * rows or kept as separate EtherCAT-only rows. The internal helpers build and match the same
 * category tree tags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.CAN.Parameter
{
    /// <summary>
    /// 从 <see cref="SqliteDataProvider"/> 配置库加载型号对应的参数库。
    /// </summary>
    internal static class DriveParameterCatalogLoader
    {
        /// <summary>轴组内主轴顺序（与 AxisGroup 数组首项一致）。</summary>
        private const int AxisDatasetIndex = 0;

        /// <summary>
        /// Throws if the model id is blank, does not resolve, or has no axis configs, or if the
        /// database returns no datasets. If there is no Info table, the result has no rows but
        /// still carries the category definitions.
        /// </summary>
        public static LoadResult Load(string modelId)
        {
            if (string.IsNullOrWhiteSpace(modelId))
            {
                throw new ArgumentException("型号不能为空。", nameof(modelId));
            }

            // The trimmed id is used both for the lookup and in later error messages.
            modelId = modelId.Trim();
            var drive = DriveConfig.GetDriveModel(modelId);
            if (drive == null)
            {
                throw new InvalidOperationException("未在配置库中解析到型号: " + modelId);
            }
            if (drive.AxisGroup == null || drive.AxisGroup.AxisConfigs == null || drive.AxisGroup.AxisConfigs.Length == 0)
            {
                throw new InvalidOperationException("型号缺少轴组: " + modelId);
            }

            DataSet[] dataSets = SqliteDataProvider.Instance.LoadData(
                new[] { "Parameter", "ObjectDictionary" },
                drive.AxisGroup);
            if (dataSets == null || dataSets.Length == 0)
            {
                throw new InvalidOperationException("数据库未返回参数 DataSet。");
            }

            // The dataset and the axis id are both taken at index 0, so dataset order is expected
            // to match AxisConfigs order.
            var ds = dataSets[AxisDatasetIndex];
            string axisId = drive.AxisGroup.AxisConfigs[AxisDatasetIndex].Id;

            var categoryDefinitions = LoadCategoryDefinitions(ds, axisId);
            var infoRows = ds.Tables.Contains("Info") ? FilterTable(ds.Tables["Info"], axisId, "PrIndex", "PrSubIndex") : null;
            var descRows = ds.Tables.Contains("Description") ? FilterTable(ds.Tables["Description"], axisId, "PrIndex", "PrSubIndex") : null;

            // Keyed by (main, sub): if two enabled Info rows map to the same key, the later row
            // replaces the earlier one.
            var byKey = new Dictionary<(int Main, int Sub), ParameterCatalogRow>();

            if (infoRows == null)
            {
                return new LoadResult(new List<ParameterCatalogRow>(), categoryDefinitions);
            }

            for (int i = 0; i < infoRows.Rows.Count; i++)
            {
                DataRow row = infoRows.Rows[i];
                // A missing Enabled value counts as enabled.
                bool enabled = row.GetFieldContent<bool>("Enabled", true);
                if (!enabled)
                {
                    continue;
                }

                int main = ParameterCatalogRow.ReadWirePrMainFromInfo(row);
                int sub = ParameterCatalogRow.ReadPrSubFromInfo(row);
                // Rows whose main or sub index falls outside one byte are dropped, e.g. main 256
                // or sub -1.
                if (main < 0 || main > 255 || sub < 0 || sub > 255)
                {
                    continue;
                }

                var pr = ParameterCatalogRow.FromDriveConfigRow(row);
                byKey[(main, sub)] = pr;
            }

            if (descRows != null)
            {
                for (int i = 0; i < descRows.Rows.Count; i++)
                {
                    DataRow row = descRows.Rows[i];
                    // Description rows are matched on their raw PrIndex/PrSubIndex columns against
                    // keys already in byKey. Descriptions for disabled, out-of-range or absent
                    // Info rows are therefore ignored.
                    int main = row.GetFieldContent<int>("PrIndex", 0);
                    int sub = row.GetFieldContent<int>("PrSubIndex", 0);
                    if (!byKey.TryGetValue((main, sub), out var target))
                    {
                        continue;
                    }

                    string desc = row.GetFieldContent<string>("Description");
                    if (!string.IsNullOrEmpty(desc))
                    {
                        // Line endings are normalized to LF for display.
                        target.Remark = desc.Replace("\r\n", "\n");
                    }

                    var options = ParseDropDownOptions(row.GetFieldContent<string>("Inputs"));
                    // An empty option set leaves any options already on the row unchanged.
                    if (options != null && options.Count > 0)
                    {
                        target.Options = options;
                    }
                }
            }

            // Categories are assigned before the EtherCAT merge, so EC data merged onto these rows
            // later does not change their category.
            foreach (var r in byKey.Values)
            {
                AssignCategoryByPrMain(r, categoryDefinitions);
            }

            // Info_EC 中映射到已有 PR 的行并入该行，其余作为独立行。
            var ecOnlyRows = new List<ParameterCatalogRow>();
            // Mutates rows in byKey in place and fills ecOnlyRows with the rows that have no
            // matching PR key.
            AppendEtherCatParameters(byKey, ecOnlyRows, ds, axisId);
            foreach (var r in ecOnlyRows)
            {
                AssignCategoryByPrMain(r, categoryDefinitions);
            }

            // 有 CAN PR 的行在上：按表登记的 PR 排序；其后是 Info_EC 中的独立行。
            var ordered = byKey.OrderBy(p => p.Key.Main).ThenBy(p => p.Key.Sub).Select(p => p.Value).ToList();
            // EC-only rows that still support CAN access sort by their own index among themselves,
            // but always after every byKey row.
            ordered.AddRange(ecOnlyRows.OrderBy(SortEcRowMain).ThenBy(SortEcRowSub));
            return new LoadResult(ordered, categoryDefinitions);
        }

        /// <summary>排序：支持 CAN 访问的行在前；仅经 EtherCAT 访问者在后。</summary>
        private static int SortEcRowMain(ParameterCatalogRow r)
        {
            // Rows reachable over CAN sort by their CAN index. Other rows are pushed past the
            // 0–65535 range, e.g. EtherCAT index 0x6040 gives 65536 + 24640 = 90176.
            if (r.SupportsCanBusAccess)
            {
                return r.Index;
            }

            return 65536 + (r.EtherCatIndex & 0xFFFF);
        }

        private static int SortEcRowSub(ParameterCatalogRow r)
        {
            if (r.SupportsCanBusAccess)
            {
                return r.SubIndex;
            }

            // The mask keeps the sub key in 0–65535, matching the main key's treatment.
            return r.EtherCatSubIndex & 0xFFFF;
        }

        /// <summary>读取 Category 表：类别编号、名称及包含的 PR 主索引列表（与 Info.Index 对应）。</summary>
        private static List<(int CategoryNo, string Name, int[] PrMains)> LoadCategoryDefinitions(DataSet ds, string axisId)
        {
            // Category rows are resolved per axis with "Index" as the only key column. The list is
            // returned sorted by category number, or empty if the table is absent or has no rows.
            var list = new List<(int, string, int[])>();
            if (!ds.Tables.Contains("Category"))
            {
                return list;
            }

            var tbl = FilterTable(ds.Tables["Category"], axisId, "Index");
            if (tbl == null || tbl.Rows.Count == 0)
            {
                return list;
            }

            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                DataRow row = tbl.Rows[i];
                int no = row.GetFieldContent<int>("Index", 0);
                // A missing name falls back to a generated label with the category number.
                string name = row.GetFieldContent<string>("Name") ?? ("分类" + no);
                string cat = row.GetFieldContent<string>("Category") ?? string.Empty;
                var prMains = ParseCategoryPrMains(cat);
                list.Add((no, name, prMains));
            }

            list.Sort((a, b) => a.Item1.CompareTo(b.Item1));
            return list;
        }

        private static int[] ParseCategoryPrMains(string cat)
        {
            if (string.IsNullOrWhiteSpace(cat))
            {
                return new int[0];
            }

            // Accepts ASCII and full-width commas and semicolons, as well as whitespace, as
            // separators.
            var parts = cat.Split(new[] { ',', '，', ';', '；', '\r', '\n', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var list = new List<int>();
            foreach (string raw in parts)
            {
                string trimmed = raw.Trim();
                if (trimmed.Length == 0)
                {
                    continue;
                }

                // Only integers from 0 to 255 are kept, duplicates are dropped and first-seen
                // order is preserved, e.g. "3，5; 3 300 x" gives [3, 5].
                if (int.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) && v >= 0 && v <= 255)
                {
                    if (!list.Contains(v))
                    {
                        list.Add(v);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// 由 PR 主索引列表生成树节点的分类标记键（前缀 "PR:"，无有效索引时为 "PR:-1"）。
        /// </summary>
        internal static string BuildCategoryTreeTagFromPrMains(int[] prMains)
        {
            if (prMains == null || prMains.Length == 0)
            {
                return "PR:-1";
            }

            // The tag is order- and duplicate-insensitive, e.g. [5, 3, 5, 300] gives "PR:3_5", the
            // same as [3, 5]. If no entries are in range, the tag is "PR:-1".
            var uniq = prMains.Where(p => p >= 0 && p <= 255).Distinct().OrderBy(p => p).ToArray();
            if (uniq.Length == 0)
            {
                return "PR:-1";
            }

            return "PR:" + string.Join("_", uniq.Select(p => p.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>判断行 <paramref name="r"/> 是否属于指定 CAN 索引列表（用于树节点 CheckBox 与 Category 的对应）。</summary>
        internal static bool RowMatchesCategoryPrMains(ParameterCatalogRow r, int[] prMains)
        {
            if (r == null || prMains == null || prMains.Length == 0)
            {
                return false;
            }

            // CAN-accessible rows match by plain membership of their index in the list.
            if (r.SupportsCanBusAccess)
            {
                int main = r.Index;
                return main >= 0 && main <= 255 && prMains.Contains(main);
            }

            // Other rows match only when their stored tag equals the tag built from this list,
            // i.e. when it came from an equivalent set of indices.
            return string.Equals(r.CategoryTreeTag, BuildCategoryTreeTagFromPrMains(prMains), StringComparison.Ordinal);
        }

        /// <summary>
        /// 根据 Info.PrIndex（CAN 网关 0～255）与 Category 列表写入显示分类；无匹配则为「其它」。
        /// </summary>
        private static void AssignCategoryByPrMain(ParameterCatalogRow r, List<(int CategoryNo, string Name, int[] PrMains)> categories)
        {
            // Rows without CAN access always land in the "other" bucket, with sort key 99999 so
            // that it comes after numbered categories.
            int rowMain = r.SupportsCanBusAccess ? r.Index : -1;
            int main = rowMain; // Info.PrIndex，无专用 CAN 索引时为 -1，进「其它」
            if (main < 0 || main > 255)
            {
                r.CategoryTreeTag = "PR:-1";
                r.CategoryDisplayName = "其它";
                r.CategorySortKey = 99999;
                return;
            }

            // 若同一 PR 出现在多类 Category 中，优先 PR 条目更少、类别编号更小者（更「专属」的类）
            var matches = categories
                .Where(c => c.PrMains != null && c.PrMains.Length > 0 && c.PrMains.Contains(main))
                .OrderBy(c => c.PrMains.Length)
                .ThenBy(c => c.CategoryNo)
                .ToList();

            if (matches.Count == 0)
            {
                r.CategoryTreeTag = "PR:-1";
                r.CategoryDisplayName = "其它";
                r.CategorySortKey = 99999;
                return;
            }

            // Only the top-ranked match is used; the row's tag comes from that category's whole
            // index list, not just the row's own index.
            var (catNo, name, prMains) = matches[0];
            string safeName = (name ?? string.Empty).Trim();
            r.CategoryTreeTag = BuildCategoryTreeTagFromPrMains(prMains);
            // Strips the three-character "PR:" prefix, e.g. "PR:3_5" gives "3_5", which labels
            // categories that have a blank name.
            string numberPart = r.CategoryTreeTag.Length > 3 ? r.CategoryTreeTag.Substring(3) : string.Empty;
            r.CategoryDisplayName = string.IsNullOrWhiteSpace(safeName) ? "分类 " + numberPart : safeName;
            r.CategorySortKey = catNo;
        }

        /// <summary>
        /// 合并或新增 EtherCAT Info_EC：映射到已有 PR 的行并入，其余保留为独立行。
        /// </summary>
        private static void AppendEtherCatParameters(
            Dictionary<(int Main, int Sub), ParameterCatalogRow> byKey,
            List<ParameterCatalogRow> ecOnlyRows,
            DataSet ds,
            string axisId)
        {
            // If Info_EC is absent or empty after filtering, nothing is added or merged.
            if (!ds.Tables.Contains("Info_EC"))
            {
                return;
            }

            var ecInfo = FilterTable(ds.Tables["Info_EC"], axisId, "ECIndex", "ECSubIndex");
            if (ecInfo == null || ecInfo.Rows.Count == 0)
            {
                return;
            }

            DataTable ecDescTable = null;
            if (ds.Tables.Contains("Description_EC"))
            {
                ecDescTable = FilterTable(ds.Tables["Description_EC"], axisId, "ECIndex", "ECSubIndex");
            }

            for (int i = 0; i < ecInfo.Rows.Count; i++)
            {
                DataRow row = ecInfo.Rows[i];
                if (!row.GetFieldContent<bool>("Enabled", true))
                {
                    continue;
                }

                int ecM = row.GetFieldsContent<int>("ECIndex");
                int ecS = row.GetFieldsContent<int>("ECSubIndex");
                // A missing PrIndex or PrSubIndex defaults to -1, which rules out a merge and
                // makes the row EtherCAT-only.
                int prM = row.GetFieldContent<int>("PrIndex", -1);
                int prS = row.GetFieldContent<int>("PrSubIndex", -1);

                string ecDescriptionRaw = null;
                Dictionary<long, string> ecOptionsRaw = null;
                if (ecDescTable != null)
                {
                    // Linear scan of the description table for each EC row; the first row with the
                    // same EC index and sub-index supplies both the description and the options.
                    foreach (DataRow dr in ecDescTable.Rows)
                    {
                        if (dr.GetFieldContent<int>("ECIndex", 0) != ecM || dr.GetFieldContent<int>("ECSubIndex", 0) != ecS)
                        {
                            continue;
                        }

                        ecDescriptionRaw = dr.GetFieldContent<string>("Description");
                        ecOptionsRaw = ParseDropDownOptions(dr.GetFieldContent<string>("Inputs"));
                        break;
                    }
                }

                // Merges only when both PR indices are in 0–255 and an enabled Info row with that
                // key survived earlier.
                if (prM >= 0 && prS >= 0 && prM <= 255 && prS <= 255 && byKey.TryGetValue((prM, prS), out var pr))
                {
                    ParameterCatalogRow.MergeEtherCatOntoPrRow(pr, row, ecDescriptionRaw, ecOptionsRaw);
                    continue;
                }

                // Unlike the merge path, the new row gets its description and options applied here
                // directly.
                var ec = ParameterCatalogRow.FromEtherCatInfoRow(row);
                if (!string.IsNullOrEmpty(ecDescriptionRaw))
                {
                    ec.Remark = ecDescriptionRaw.Replace("\r\n", "\n");
                }

                if (ecOptionsRaw != null && ecOptionsRaw.Count > 0)
                {
                    ec.Options = ecOptionsRaw;
                }

                ecOnlyRows.Add(ec);
            }
        }

        /// <summary>
        /// 按链上轴顺序继承 Inherit/new/chg/del，得到当前轴的有效行。
        /// </summary>
        private static DataTable FilterTable(DataTable dataTable, string axisId, params string[] keys)
        {
            // Walks the axis chain in the order AxisConfig returns it, applying each axis's rows
            // on top of the previous ones. "", "new" and "chg" set the row for its key, "del"
            // removes it, and any other Inherit value is ignored. For example, a row for key "5,1"
            // defined on an earlier axis and marked "del" on a later one is left out.
            if (dataTable == null)
            {
                return null;
            }

            var dic = new Dictionary<string, object[]>(StringComparer.Ordinal);
            var axisConfigs = AxisConfig.GetChainAxisConfigItems(axisId);

            foreach (AxisConfigItem axisConfig in axisConfigs)
            {
                DataRow[] rows = dataTable.AsEnumerable()
                    .Where(p => p.GetFieldContent<string>("Axis_Id") == axisConfig.Id)
                    .ToArray();
                foreach (DataRow row in rows)
                {
                    // The key joins the listed columns with commas, e.g. "5,1" for PrIndex 5 and
                    // PrSubIndex 1. Missing values become empty strings.
                    string key = string.Join(",", keys.Select(p => row.GetFieldContent<string>(p, string.Empty)));
                    // Inherit values are compared case-insensitively after lowercasing; a null
                    // value counts as "".
                    string inherit = (row.GetFieldContent<string>("Inherit") ?? string.Empty).ToLowerInvariant();

                    switch (inherit)
                    {
                        case "":
                        case "new":
                        case "chg":
                            dic[key] = row.ItemArray;
                            break;

                        case "del":
                            dic.Remove(key);
                            break;
                    }
                }
            }

            // Clone copies only the schema, so the result holds just the surviving row values.
            var result = dataTable.Clone();
            foreach (object[] arr in dic.Values)
            {
                result.Rows.Add(arr);
            }

            return result;
        }

        /// <summary>解析 Description.Inputs 中的下拉选项（每项以 "值:说明" 开头）。</summary>
        private static Dictionary<long, string> ParseDropDownOptions(string content)
        {
            // Always returns a dictionary, empty for blank input. Each value keeps the whole entry
            // text, including its "value:" prefix.
            var result = new Dictionary<long, string>();
            if (string.IsNullOrWhiteSpace(content))
            {
                return result;
            }

            // Full-width colons are treated as ASCII colons before splitting.
            content = content.Replace("：", ":");
            var lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            var stack = new Stack<string>();
            foreach (string line in lines)
            {
                string[] parts = line.Split(':');
                string valueStr = parts.Length >= 1 ? parts[0].Trim() : string.Empty;
                // A line starts a new entry only if it has a colon and an integer before the first
                // colon. Other lines are appended, without a newline, to the previous entry; lines
                // before the first entry are dropped.
                if (parts.Length >= 2 && long.TryParse(valueStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                {
                    stack.Push(line);
                }
                else if (stack.Count > 0)
                {
                    stack.Push(stack.Pop() + line);
                }
            }

            // LINQ Reverse on the stack yields the entries in input order, so a later duplicate
            // value overwrites an earlier one. For example, "0:Off\n1:On\nmore" gives {0: "0:Off",
            // 1: "1:Onmore"}.
            foreach (string text in stack.Reverse())
            {
                string[] parts = text.Split(':');
                if (parts.Length >= 1 && long.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long v))
                {
                    result[v] = text;
                }
            }

            return result;
        }

        /// <summary>
        /// Null constructor arguments are replaced with empty lists, so neither property is null.
        /// </summary>
        internal sealed class LoadResult
        {
            public LoadResult(List<ParameterCatalogRow> rows, List<(int, string, int[])> categoryDefinitions)
            {
                Rows = rows ?? new List<ParameterCatalogRow>();
                CategoryDefinitions = categoryDefinitions ?? new List<(int, string, int[])>();
            }

            public List<ParameterCatalogRow> Rows { get; }

            /// <summary>Category 表行：类别号、显示名、包含的 PR 主索引。</summary>
            public List<(int CategoryNo, string Name, int[] PrMains)> CategoryDefinitions { get; }
        }
    }
}
