/*
 * Loads configuration tables from a source supplied by a subclass and packs them into DataSets by
 * classification, optionally narrowed to one model or to each axis of an axis group. A subclass
 * provides the table list through TableInfos and the raw rows through GetDataTable. Each LoadData
 * overload picks the tables whose Classification matches and filters their rows by the chain of
 * ids. ArrangeDataTable then drops rows whose access reads "0" and merges inherited rows, so that
 * later ids in the chain override or delete the rows of earlier ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;

namespace Bravevia.IMotion.Config
{
    public abstract class AbstractDataProvider
    {
        /// <summary>
        /// Describes one table: its columns, and a name split at the first underscore into
        /// Classification and Name. For example, "MOTOR_PARAM_LIST" gives Classification "MOTOR"
        /// and Name "PARAM_LIST".
        /// </summary>
        public class TableInfo
        {
            public ColumnInfo[] Columns { get; set; }
            /// <summary>
            /// These role columns are found by a case-insensitive name match. Each is null when the
            /// table lacks that column or when Columns is null.
            /// </summary>
            public ColumnInfo ModelIdColumn { get { return Columns?.FirstOrDefault(p => p.Name.ToLower() == "model_id"); } }
            public ColumnInfo AxisIdColumn { get { return Columns?.FirstOrDefault(p => p.Name.ToLower() == "axis_id"); } }
            public ColumnInfo InheritColumn { get { return Columns?.FirstOrDefault(p => p.Name.ToLower() == "inherit"); } }
            public ColumnInfo AccessColumn { get { return Columns?.FirstOrDefault(p => p.Name.ToLower() == "access"); } }
            /// <summary>
            /// Key columns used to match inherited rows: the columns flagged IsIndex, other than
            /// model_id, axis_id and inherit. If none are flagged, it uses every column other than
            /// those three and access. Unlike the role lookups, this throws when Columns is null.
            /// </summary>
            public ColumnInfo[] IndexColumns
            {
                get
                {
                    var retVal = Columns.Where(p => p != ModelIdColumn && p != AxisIdColumn && p != InheritColumn && p.IsIndex).ToArray();
                    return retVal.Length > 0 ? retVal :
                        Columns.Where(p => p != ModelIdColumn && p != AxisIdColumn && p != InheritColumn && p != AccessColumn).ToArray();
                }
            }
            public string Classification { get; set; }
            public string Name { get; set; }
            public string FullName { get { return string.Format("{0}_{1}", Classification, Name); } }
            /// <summary>
            /// A table name without an underscore leaves Name empty, so the table reports itself as
            /// not enabled.
            /// </summary>
            public bool Enabled { get { return !string.IsNullOrEmpty(Classification) && !string.IsNullOrEmpty(Name); } }
            public TableInfo(string tablename)
            {
                // A null name gives a count of 0 and leaves both parts empty. An empty name splits
                // into one empty part, so Classification is empty.
                int classLength = tablename?.Split('_')?.Length ?? 0;
                Classification = (classLength >= 1) ? tablename.Split('_')[0] : string.Empty;
                Name = (classLength >= 2) ? tablename.Substring(Classification.Length + 1) : string.Empty;
            }
            public FileInfo FileInfo { get; set; }
            /// <summary>
            /// Takes the table name from the file name, uppercased with ".CSV" removed, so
            /// "axis_model.csv" yields Classification "AXIS" and Name "MODEL".
            /// </summary>
            public TableInfo(FileInfo fileInfo)
            {
                FileInfo = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));
                string tablename = fileInfo.Name.ToUpper().Replace(".CSV", string.Empty);

                int classLength = tablename?.Split('_')?.Length ?? 0;
                Classification = (classLength >= 1) ? tablename.Split('_')[0] : string.Empty;
                Name = (classLength >= 2) ? tablename.Substring(Classification.Length + 1) : string.Empty;
            }
        }
        public class ColumnInfo
        {
            public Boolean IsIndex { get; set; }
            public int CID { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
            public bool NotNull { get; set; }
            public object DefaultValue { get; set; }
            public bool IsPrimaryKey { get; set; }
        }
        /// <summary>
        /// Empty until a subclass assigns it; until then every LoadData call finds no tables.
        /// </summary>
        public TableInfo[] TableInfos { get; protected set; } = new TableInfo[0];

        protected abstract TableInfo[] GetTableInfos();
        protected abstract DataTable GetDataTable(TableInfo tableInfo);

        /// <summary>
        /// Loads all rows of every table in the given classifications, dropping only rows whose
        /// access column reads "0"; no inheritance merge runs because no ids are passed.
        /// </summary>
        public virtual DataSet LoadData(string[] classifications)
        {
            DataSet dataSets = new DataSet();

            dataSets.Tables.AddRange(classifications.SelectMany(p => GetDataTables(p)).ToArray());

            return dataSets;
        }
        /// <summary>
        /// Rows are narrowed to the model and, for tables with an inherit column, merged across the
        /// model's chain of ids.
        /// </summary>
        public virtual DataSet LoadData(string[] classifications, ModelConfigItem model)
        {
            DataSet dataSets = new DataSet();

            dataSets.Tables.AddRange(classifications.SelectMany(p => GetDataTables(p, model)).ToArray());

            return dataSets;
        }
        /// <summary>
        /// Returns one DataSet per axis of the group, in AxisConfigs order, each built with the
        /// per-axis filtering. A null group, or one without axes, gives an empty array.
        /// </summary>
        public virtual DataSet[] LoadData(string[] classifications, AxisGroupConfigItem axisgroup)
        {
            DataSet[] dataSets = new DataSet[axisgroup?.AxisConfigs?.Length ?? 0];

            for (int i = 0; i < dataSets.Length; i++)
            {
                dataSets[i] = new DataSet();
                dataSets[i].Tables.AddRange(classifications.SelectMany(p => GetDataTables(p, axisgroup.AxisConfigs[i])).ToArray());
            }

            return dataSets;
        }

        private DataTable[] GetDataTables(string classification)
        {
            List<DataTable> dataTables = new List<DataTable>();

            foreach (var tableInfo in TableInfos.Where(p => string.Equals(classification, p.Classification, StringComparison.InvariantCultureIgnoreCase)))
            {
                DataTable dataTable = GetDataTable(tableInfo);
                ArrangeDataTable(dataTable, tableInfo);

                dataTables.Add(dataTable);
            }

            return dataTables.ToArray();
        }
        private DataTable[] GetDataTables(string classification, ModelConfigItem model)
        {
            List<DataTable> dataTables = new List<DataTable>();

            // The chain of model ids comes from DriveConfig. The merge in ArrangeDataTable applies
            // the ids in this order, so later ids override earlier ones.
            var idList = DriveConfig.GetChainModelConfigItems(model?.Id).Select(p => p.Id).ToArray();
            foreach (var tableInfo in TableInfos.Where(p => string.Equals(classification, p.Classification, StringComparison.InvariantCultureIgnoreCase)))
            {
                string condFormat = "model_id = '{0}'";
                // With no model_id column, every row is kept. With model_id but no inherit column,
                // only this model's rows are kept. With both, rows of every id in the chain are
                // kept, e.g. "model_id = 'A'" then "model_id = 'B'".
                string[] conditions = tableInfo.ModelIdColumn == null ? null : tableInfo.InheritColumn == null ? new string[] { string.Format(condFormat, model.Id) } : idList.Select(p => string.Format(condFormat, p)).ToArray();
                var dataTable = FilterDataTable(GetDataTable(tableInfo), conditions);
                ArrangeDataTable(dataTable, tableInfo, idList.ToArray());

                dataTables.Add(dataTable);
            }

            return dataTables.ToArray();
        }
        private DataTable[] GetDataTables(string classification, AxisConfigItem axis)
        {
            List<DataTable> dataTables = new List<DataTable>();

            // GetChainAxisConfigItems returns ancestors before the axis itself, e.g. [A, B, C] for
            // C, whose father is B, whose father is A.
            var idList = AxisConfig.GetChainAxisConfigItems(axis?.Id).Select(p => p.Id).ToArray();
            foreach (var tableInfo in TableInfos.Where(p => string.Equals(classification, p.Classification, StringComparison.InvariantCultureIgnoreCase)))
            {
                string condFormat = "Axis_Id = '{0}'";
                // The same three cases as the model variant, keyed on the axis id column.
                string[] conditions = tableInfo.AxisIdColumn == null ? null : tableInfo.InheritColumn == null ? new string[] { string.Format(condFormat, axis.Id) } : idList.Select(p => string.Format(condFormat, p)).ToArray();
                var dataTable = FilterDataTable(GetDataTable(tableInfo), conditions);
                ArrangeDataTable(dataTable, tableInfo, idList.ToArray());

                dataTables.Add(dataTable);
            }

            return dataTables.ToArray();
        }

        /// <summary>
        /// Conditions are DataTable.Select filter expressions. With no conditions, the source table
        /// itself is returned, not a copy.
        /// </summary>
        private DataTable FilterDataTable(DataTable totalInfos, params string[] conditions)
        {
            if ((conditions == null || conditions.Length == 0) == true) return totalInfos;

            // Clone copies the schema only. Matching rows are then appended condition by
            // condition, so they end up grouped in chain order.
            var dataTable = totalInfos.Clone();
            for (int i = 0; (conditions != null && i < conditions.Length) == true; ++i)
            {
                totalInfos.Select(conditions[i]).CopyToDataTable(dataTable, LoadOption.OverwriteChanges);
            }

            return dataTable;
        }
        private void ArrangeDataTable(DataTable dataTable, TableInfo tableInfo, string[] ids = null)
        {
            if (tableInfo.AccessColumn != null)
            {
                var accessColumnName = tableInfo.AccessColumn.Name;
                // Walks backwards so that removing a row does not shift rows not yet visited.
                for (int i = dataTable.Rows.Count - 1; i >= 0; --i)
                {
                    if (dataTable.Rows[i][accessColumnName].ToString() == "0") dataTable.Rows.RemoveAt(i);
                }
            }

            var idColumn = (tableInfo.ModelIdColumn ?? tableInfo.AxisIdColumn);
            var inheritColumn = (tableInfo.InheritColumn);
            // Merging runs only for a chain of two or more ids, on a table that has both an id
            // column and an inherit column.
            if ((ids != null && ids.Length > 1 && idColumn != null && inheritColumn != null) == true)
            {
                var idxColumns = tableInfo.IndexColumns;

                var idxOperations = new Dictionary<string, object[]>();
                for (int i = 0; i < ids.Length; ++i)
                {
                    // Ids are processed in chain order. The id cell is read using the column's CID
                    // as a column index.
                    foreach (DataRow row in dataTable.Select().Where(row => ids[i].ToString() == row[idColumn.CID].ToString()))
                    {
                        // Rows are matched across ids by their index-column values joined with
                        // "|", e.g. "1|speed".
                        string idxValue = String.Join("|", idxColumns.Select(idxCol => row[idxCol.CID]));
                        switch (row[inheritColumn.Name].ToString().ToLower())
                        {
                            // A value of new, chg or blank stores or replaces the row for that
                            // key, so a son's row overrides its father's; del drops whatever an
                            // earlier id stored, and other values are ignored. For example, if A
                            // has keys x and y marked "new" and B has x "chg" and y "del", only
                            // B's x row remains.
                            case ("new"):
                            case ("chg"):
                            case (""):
                                idxOperations[idxValue] = row.ItemArray;
                                break;
                            case ("del"):
                                idxOperations.Remove(idxValue);
                                break;
                            default: break;
                        }
                    }
                }

                // The table is emptied and refilled from the merged rows, so rows sharing a key
                // across different ids collapse into one.
                dataTable.Clear();
                foreach (var op in idxOperations.Values) dataTable.Rows.Add(op);
            }
        }
    }
}
