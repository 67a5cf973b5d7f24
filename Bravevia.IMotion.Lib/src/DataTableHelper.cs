/*
 * Extension methods that read a DataRow cell by column name, trim its text and convert it through
 * ConvertHelper, falling back to a default when the column is absent or the text does not convert.
 * GetFieldContent uses a direct column lookup. GetFieldsContent tries several names in order with
 * a case-insensitive match, and GetFieldContents splits one cell into an array.
 */
using System;
using System.Data;
using System.Linq;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     DataTable类辅助操作
    /// </summary>
    public static class DataTableHelper
    {
        /// <summary>
        ///     获取DataRow特定字段的内容
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static T GetFieldContent<T>(this DataRow row, string columnName) where T : IComparable
        {
            return GetFieldContent<T>(row, columnName, default);
        }

        /// <summary>
        ///     获取DataRow特定字段的内容
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        /// <param name="columnName"></param>
        /// <param name="default"></param>
        /// <returns></returns>
        public static T GetFieldContent<T>(this DataRow row, string columnName, T @default) where T : IComparable
        {
            // A DBNull cell becomes an empty string after ToString. That fails to convert for
            // numeric types and returns the default, but for string it returns the empty string.
            return row.Table.Columns.Contains(columnName) ? ConvertHelper.Convert(row[columnName]?.ToString().Trim(), @default) : @default;
        }

        /// <summary>
        ///     获取DataRow特定字段的内容
        /// </summary>
        /// <param name="row"></param>
        /// <param name="separator"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static T[] GetFieldContents<T>(this DataRow row, char separator, string columnName) where T : IComparable
        {
            // Returns null when the column is missing. Empty pieces are dropped, and a piece that
            // fails becomes default(T) rather than being removed: "1,,x" split on ',' gives [1, 0]
            // for int.
            return row.Table.Columns.Contains(columnName) && row[columnName] != null
                ? row[columnName].ToString().Trim().Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Convert<T>()).ToArray()
                : null;
        }

        /// <summary>
        ///     获取DataRow特定字段的内容
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        /// <param name="columnNames"></param>
        /// <returns></returns>
        public static T GetFieldsContent<T>(this DataRow row, params string[] columnNames) where T : IComparable
        {
            return GetFieldsContent(row, columnNames, default(T));
        }

        /// <summary>
        ///     获取DataRow特定字段的内容，无法转换时返回默认值
        /// </summary>
        public static T GetFieldsContent<T>(this DataRow row, string[] columnNames, T @default) where T : IComparable
        {
            // Names are tried in order, and the first that exists decides even if its value fails
            // to convert; no later name is tried then. Example: with columns Id and Code, the
            // names {"code","id"} read Code.
            for (int i = 0; row != null && columnNames != null && i < columnNames.Length; i++)
            {
                var column = GetDataColumn(row.Table, columnNames[i]);
                if (column != null)
                {
                    return row[column].ToString().Trim().Convert(@default);
                }
            }

            return @default;
        }

        /// <summary>
        ///     按名称（不区分大小写）获取列，不存在时返回null
        /// </summary>
        public static DataColumn GetDataColumn(DataTable table, string columnName)
        {
            // Compares with ordinal ignore-case, and the first matching column in table order
            // wins.
            return table.Columns.Cast<DataColumn>().FirstOrDefault(t => string.Equals(t.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
