/*
 * Serves configuration tables from the CSV files of one directory. A file named like
 * "CLASS_NAME.csv" becomes a table with a classification and a name, and the constructor reads
 * each file once to record its column names. LoadData returns every table of the requested
 * classifications. The model-id overload first follows the father_id chain in the driver/model
 * table. It then filters each table to that model or its chain, and merges the rows so a
 * descendant's rows replace or delete its ancestors'. Every load reads the files again; only the
 * TableInfo list is kept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Config
{
    public sealed class CSVDataProvider : IDataProvider
    {
        /// <summary>
        /// If this directory is missing, GetTableInfos yields no tables, so every load returns an
        /// empty DataSet.
        /// </summary>
        public static CSVDataProvider Instance = new CSVDataProvider(@"F:\Workspaces\ServoShare\01.iMotion参数表\iMotion2数据库\CSV");
        public string Directory { get; }
        public TableInfo[] TableInfos { get; }

        public CSVDataProvider(string directory)
        {
            // Errors while scanning are logged rather than thrown, so the instance is still
            // created.
            try
            {
                Directory = directory;
                TableInfos = GetTableInfos();
                foreach (var tableInfo in TableInfos)
                {
                    var dataTable = GetDataTable(tableInfo);
                    // Each column gets its position as CID. IsIndex stays false here, so
                    // IndexColumns falls back to its default set.
                    tableInfo.Columns = dataTable.Columns.OfType<DataColumn>().Select((column, index) => new ColumnInfo() { CID = index, Name = column.ColumnName }).ToArray();
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("CSV数据库初始化失败", e.GetBaseMessage(), LogLevel.Error);
            }

        }

        private TableInfo[] GetTableInfos()
        {
            var root = new DirectoryInfo(Directory);
            return root.Exists ? root.GetFiles("*.CSV").Select(p => new TableInfo(p)).ToArray() : new TableInfo[0];
        }

        public DataSet LoadData(string[] classifications)
        {
            var dataSetTmp = new DataSet();
            dataSetTmp.Tables.AddRange(classifications.SelectMany(p => GetDataTables(p)).ToArray());
            return dataSetTmp;
        }

        public DataSet LoadData(string[] classifications, string mid)
        {
            var dataSetTmp = new DataSet();
            dataSetTmp.Tables.AddRange(classifications.SelectMany(p => GetDataTables(p, mid)).ToArray());
            return dataSetTmp;
        }
        private DataTable[] GetDataTables(string classification)
        {
            var list = new List<DataTable>();
            foreach (var tableInfo in TableInfos)
            {
                // File-derived classifications are upper-cased, so the match ignores case.
                if (string.Equals(tableInfo.Classification, classification, StringComparison.OrdinalIgnoreCase))
                {
                    var dataTable = GetDataTable(tableInfo);
                    ArrangeDataTable(dataTable, tableInfo);
                    list.Add(dataTable);
                }
            }
            return list.ToArray();
        }

        private DataTable[] GetDataTables(string classification, string model_id)
        {
            #region 计算继承链
            var list = new List<DataTable>();
            var mids = new List<string>() { model_id };
            // The chain is only walked when a driver/model table exists and has a father_id
            // column. Otherwise mids holds just the requested id.
            var modelTableInfo = TableInfos.FirstOrDefault(p => string.Equals(p.Classification, "driver", StringComparison.OrdinalIgnoreCase) && string.Equals(p.Name, "model", StringComparison.OrdinalIgnoreCase));
            if (modelTableInfo != null && Array.Exists(modelTableInfo.Columns, p => p.Name.ToLower() == "father_id"))
            {
                var dataTable = CSVHelper.CSVToDataTable(modelTableInfo.FileInfo);
                // Single quotes are doubled to escape them in the DataTable.Select expression. The
                // walk stops when the id has no row or its father is already listed, which also
                // ends cycles: A→B→A gives mids [A, B]. The order is the model, then its father,
                // then the grandfather.
                while (GetSimpleInfo(dataTable, "father_id", $"id = '{mids.Last()?.Replace("'", "''")}'", KeepString, mids.Last(), out var fatherid) && !mids.Contains(fatherid))
                {
                    mids.Add(fatherid);
                }
            }
            #endregion
            foreach (var tableInfo in TableInfos)
            {
                if (string.Equals(tableInfo.Classification, classification, StringComparison.OrdinalIgnoreCase))
                {
                    string conditionAlone = $"model_id = '{model_id?.Replace("'", "''")}'";
                    string conditionInherit = $"model_id in ({string.Join(",", mids.Select(mid => "'" + mid?.Replace("'", "''") + "'"))})";
                    // No model_id column means the whole table is kept. A model_id column without
                    // an inherit column keeps only this model's rows. With both columns, rows of
                    // every model in the chain are kept for merging.
                    string condition = tableInfo.MIdColumn == null ? null : tableInfo.InheritColumn == null ? conditionAlone : conditionInherit;
                    var dataTable = GetDataTable(tableInfo, condition);
                    ArrangeDataTable(dataTable, tableInfo, mids.ToArray());
                    list.Add(dataTable);
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Identity converter, so GetSimpleInfo returns the raw cell text.
        /// </summary>
        internal static bool KeepString(string str, out string result)
        {
            result = str;
            return true;
        }
        private static string[] GetSimpleInfos(DataTable dataTable, string columnName, string filterExpression)
        {
            return dataTable.Select(filterExpression).Select(p => p[columnName]?.ToString()).ToArray();
        }

        private delegate T ConvertDelegate<T>(string str);
        private delegate bool TryConvertDelegate<T>(string str, out T result);
        /// <summary>
        /// An item the converter rejects becomes defValue. An exception from the filter, such as an
        /// unknown column, yields false with infos set to null.
        /// </summary>
        private static bool GetSimpleInfos<T>(DataTable dataTable, string columnName, string filterExpression, TryConvertDelegate<T> converter, T defValue, out T[] infos)
        {
            try
            {
                infos = GetSimpleInfos(dataTable, columnName, filterExpression).Select(simpleInfo =>
                {
                    return converter(simpleInfo, out T v) ? v : defValue;
                }).ToArray();
                return true;
            }
            catch (Exception)
            {
                infos = null;
                return false;
            }
        }
        /// <summary>
        /// Only the first matching row is used; no match returns false with defValue.
        /// </summary>
        private static bool GetSimpleInfo<T>(DataTable dataTable, string columnName, string filterExpression, TryConvertDelegate<T> converter, T defValue, out T info)
        {
            if (GetSimpleInfos(dataTable, columnName, filterExpression, converter, defValue, out T[] infos) && infos.Length != 0)
            {
                info = infos[0];
                return true;
            }
            else
            {
                info = defValue;
                return false;
            }
        }
        private static T[] GetSimpleInfos<T>(DataTable dataTable, string columnName, string filterExpression, ConvertDelegate<T> converter)
        {
            return GetSimpleInfos(dataTable, columnName, filterExpression).Select(simpleInfo => converter(simpleInfo)).ToArray();
        }
        private static T[] GetComplicatedInfo<T>(DataTable dataTable, string filterExpression, Func<DataRow, T> converter)
        {
            return dataTable.Select(filterExpression).Select(p => converter(p)).ToArray();
        }

        /// <summary>
        /// The branch is needed because CopyToDataTable throws on an empty row sequence. Clear
        /// instead keeps the columns and drops all rows.
        /// </summary>
        private static DataTable GetDataTable(TableInfo tableInfo, string condition = null)
        {
            var dataTable = CSVHelper.CSVToDataTable(tableInfo.FileInfo);
            if (!string.IsNullOrEmpty(condition))
            {
                var rows = dataTable.Select(condition);
                if (rows.Length != 0)
                {
                    dataTable = rows.CopyToDataTable();
                }
                else
                {
                    dataTable.Clear();
                }
            }
            // The table is named after the file part that follows the classification, which is the
            // name subclasses look up, such as "History".
            dataTable.TableName = tableInfo.Name;
            return dataTable;
        }
        private static void ArrangeDataTable(DataTable dataTable, TableInfo tableInfo, string[] mids = null)
        {
            if (tableInfo.AccessColumn != null)
            {
                var columnName = tableInfo.AccessColumn.Name;
                // The loop runs backwards so removing a row does not shift the rows still to be
                // checked. Only the exact text "0" hides a row.
                for (int i = dataTable.Rows.Count - 1; i >= 0; i--)
                {
                    if (dataTable.Rows[i][columnName].ToString() == "0")
                    {
                        dataTable.Rows.RemoveAt(i);
                    }
                }
                // The access column is removed before merging, so the ItemArray values copied
                // below match the remaining columns.
                dataTable.Columns.Remove(columnName);
            }
            // Merging only runs when the model has at least one ancestor in the chain.
            if (tableInfo.MIdColumn != null && tableInfo.InheritColumn != null && mids != null && mids.Length > 1)
            {
                var indexColumns = tableInfo.IndexColumns;
                var indexValues = new Dictionary<string, object[]>();
                // The loop starts at the oldest ancestor (the end of mids), so each descendant's
                // rows are applied after its ancestors' and win.
                for (int i = mids.Length - 1; i >= 0; i--)
                {
                    var rows = dataTable.Select().Where(row => mids[i].ToString() == row[tableInfo.MIdColumn.Name].ToString());
                    foreach (var row in rows)
                    {
                        // Rows are matched across models by their index-column values joined with
                        // "|".
                        var id = string.Join("|", indexColumns.Select(idxCol => row[idxCol.Name]));
                        var inherit = row[tableInfo.InheritColumn.Name].ToString().ToLower();
                        // An empty value, "new" or "chg" sets or replaces the entry for that key,
                        // and "del" removes it; any other value leaves it unchanged. Example: if
                        // ancestor B has key X as "new" and model A has X as "del", X is dropped.
                        // If A has key Y as "chg", A's Y row replaces B's.
                        switch (inherit)
                        {
                            case "":
                            case "new":
                            case "chg":
                                indexValues[id] = row.ItemArray;
                                break;
                            case "del":
                                indexValues.Remove(id);
                                break;
                            default:
                                break;
                        }
                    }
                }
                // The table is rebuilt from the merged rows, in the dictionary's enumeration
                // order.
                dataTable.Clear();
                foreach (var newRow in indexValues.Values)
                {
                    dataTable.Rows.Add(newRow);
                }
            }
        }
        public class TableInfo
        {
            public string Classification { get; set; }
            public string Name { get; set; }
            public FileInfo FileInfo { get; set; }
            public ColumnInfo[] Columns { get; set; }
            /// <summary>
            /// These lookups match the column name ignoring case and run again on each access.
            /// </summary>
            public ColumnInfo MIdColumn => Columns == null ? null : Columns.FirstOrDefault(p => p.Name.ToLower() == "model_id");
            public ColumnInfo InheritColumn => Columns == null ? null : Columns.FirstOrDefault(p => p.Name.ToLower() == "inherit");
            public ColumnInfo AccessColumn => Columns == null ? null : Columns.FirstOrDefault(p => p.Name.ToLower() == "access");
            public ColumnInfo[] IndexColumns
            {
                get
                {
                    // The key is the columns marked IsIndex, or failing that every column except
                    // model_id, inherit and access.
                    var columns = Columns.Where(p => p != MIdColumn && p != InheritColumn && p.IsIndex).ToArray();
                    return columns.Length == 0 ? Columns.Where(p => p != MIdColumn && p != InheritColumn && p != AccessColumn).ToArray() : columns;
                }
            }
            public TableInfo(FileInfo fileInfo)
            {
                FileInfo = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));
                // Example: "Driver_Model.csv" gives Classification "DRIVER" and Name "MODEL", and
                // "A_B_C.csv" gives "A" and "B_C". A name without "_" leaves both null and matches
                // no classification.
                var fileName = fileInfo.Name.ToUpper().Replace(".CSV", string.Empty);
                var array = fileName.Split('_');
                if (array.Length >= 2)
                {
                    Classification = array[0];
                    Name = fileName.Substring(Classification.Length + 1);
                }
            }
        }
        public class ColumnInfo
        {
            public bool IsIndex { get; set; } = false;
            public int CID { get; set; }
            public string Name { get; set; }
        }
    }
}
