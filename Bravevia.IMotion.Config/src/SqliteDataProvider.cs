/*
 * Reads configuration tables from a read-only SQLite file in the program directory. A lazily
 * created singleton uses the override file name or the default one, and ResetInstance drops it so
 * the next access reopens. The constructor loads table and column metadata once, and only when the
 * file exists. LoadData resolves a model id to its config, and GetDataTable fills one table on
 * demand. Every read opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace Bravevia.IMotion.Config
{
    /// <summary>
    /// SQLite配置库：程序目录下的数据库文件，表名为“分类_名称”
    /// </summary>
    public sealed class SqliteDataProvider : AbstractDataProvider, IDataProvider
    {
        private static SqliteDataProvider instance;

        /// <summary>
        /// 数据库文件名（程序目录下）；为空时使用 iMotion(zh-CN)
        /// </summary>
        public static string ParameterDatabaseFolderOverride { get; set; }

        /// <summary>
        /// The override is a file name under the program directory, not a folder. Null falls back
        /// to the default name.
        /// </summary>
        public static SqliteDataProvider Instance => instance ?? (instance = new SqliteDataProvider(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ParameterDatabaseFolderOverride ?? "iMotion(zh-CN)")));

        /// <summary>
        /// 下次访问 Instance 时按当前文件名重新打开
        /// </summary>
        public static void ResetInstance()
        {
            instance = null;
        }

        public string FileName { get; }

        public SqliteDataProvider(string fileName)
        {
            FileName = fileName;
            // Without the file no connection is opened, and the table list is empty.
            TableInfos = File.Exists(fileName) ? GetTableInfos() : new TableInfo[0];
        }

        public DataSet LoadData(string[] classifications, string mid)
        {
            // An id with no model config gets a minimal item carrying only that id, so an unknown
            // id is passed on rather than rejected.
            return LoadData(classifications, DriveConfig.ModelConfigs.TryGetValue(mid, out var model) ? model : new ModelConfigItem { Id = mid });
        }

        private SqliteConnection Open()
        {
            // Each call opens a separate read-only connection, and the caller disposes it, as the
            // using blocks below do.
            var connection = new SqliteConnection($"Data Source={FileName};Version=3;Read Only=True");
            connection.Open();
            return connection;
        }

        protected override TableInfo[] GetTableInfos()
        {
            using (var connection = Open())
            {
                var names = new List<string>();
                using (var command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0));
                    }
                }
                // ToArray runs inside the using block, so the lazy query reads every table's
                // columns while the connection is still open. Tables whose TableInfo is not
                // Enabled are dropped afterwards.
                return names.Select(name =>
                {
                    var tableInfo = new TableInfo(name);
                    // Double quotes in the name are doubled so it stays one quoted identifier.
                    using (var command = new SqliteCommand($"PRAGMA table_info(\"{name.Replace("\"", "\"\"")}\")", connection))
                    using (var reader = command.ExecuteReader())
                    {
                        var columns = new List<ColumnInfo>();
                        while (reader.Read())
                        {
                            columns.Add(new ColumnInfo
                            {
                                CID = Convert.ToInt32(reader["cid"]),
                                Name = reader["name"].ToString(),
                                Type = reader["type"].ToString(),
                                NotNull = Convert.ToInt32(reader["notnull"]) != 0,
                                DefaultValue = reader["dflt_value"],
                                IsPrimaryKey = Convert.ToInt32(reader["pk"]) != 0,
                                IsIndex = Convert.ToInt32(reader["pk"]) != 0,
                            });
                        }
                        tableInfo.Columns = columns.ToArray();
                    }
                    return tableInfo;
                }).Where(p => p.Enabled).ToArray();
            }
        }

        protected override DataTable GetDataTable(TableInfo tableInfo)
        {
            var dataTable = new DataTable(tableInfo.Name);
            // The query uses FullName with its quotes doubled, while the returned table is named
            // by Name.
            using (var connection = Open())
            using (var adapter = new SqliteDataAdapter($"SELECT * FROM \"{tableInfo.FullName.Replace("\"", "\"\"")}\"", connection))
            {
                adapter.Fill(dataTable);
            }
            dataTable.TableName = tableInfo.Name;
            return dataTable;
        }
    }
}
