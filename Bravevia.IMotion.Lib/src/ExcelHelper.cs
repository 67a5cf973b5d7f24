/*
 * Reads xlsx workbooks into a DataSet and writes DataTables or DataSets back to xlsx through
 * EPPlus. Import opens a package on the stream and creates one table per worksheet. GetDataColumns
 * then decides which sheet columns to keep and which row the content starts on, and the cell
 * values are copied row by row into those columns. Export deletes any existing file, loads each
 * table with a header row, applies centered wrapping styles, and sets each column width from the
 * average text length of its values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     表格辅助
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        ///     从文件导入数据
        /// </summary>
        /// <param name="filePath"> 文件</param>
        /// <param name="hasColumnRow">是否具有列名行，默认包含，否则按照第0列命名</param>
        /// <returns>优先</returns>
        public static DataSet Import(string filePath, bool hasColumnRow = true)
        {
            // Opening with only read access uses the default share mode, so other processes may
            // read the file while it is open but not write it.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return Import(fileStream, hasColumnRow);
            }
        }

        /// <summary>
        ///     从流中导入数据
        /// </summary>
        /// <param name="stream">流</param>
        /// <param name="hasColumnRow">是否具有列名行，默认包含，否则按照第0列命名</param>
        /// <returns></returns>
        public static DataSet Import(Stream stream, bool hasColumnRow = true)
        {
            DataSet dataSet = new DataSet();

            using (ExcelPackage excelPackage = new ExcelPackage(stream))
            {
                foreach (ExcelWorksheet worksheet in excelPackage.Workbook.Worksheets)
                {
                    // The table is added before the empty check, so the DataSet keeps one table
                    // per worksheet in workbook order.
                    DataTable dataTable = dataSet.Tables.Add(worksheet.Name);
                    // Dimension is null when a sheet has no cells; its table is then left with no
                    // columns or rows.
                    if (worksheet.Dimension == null)
                    {
                        continue;
                    }

                    // With a header row, columns are named by the header text; without one, by their
                    // 1-based sheet index.
                    DataColumn[] dataColumns = GetDataColumns(worksheet, hasColumnRow, out int[] columnIndexes, out int contentRowIndex);
                    dataTable.Columns.AddRange(dataColumns);

                    // 可能会出现内容为空的情况，导致Rows.end == row.end, cells.end 结束,使用worksheet.Dimension.Rows代替row-end
                    for (int r = contentRowIndex; r <= worksheet.Dimension.Rows; r++)
                    {
                        // Every column is created with only a name, so its type is string and each
                        // cell value is stored as text.
                        object[] content = new object[columnIndexes.Length];
                        for (int j = 0; j < content.Length; j++)
                        {
                            // 此处Row和Column皆以1为基数
                            content[j] = worksheet.Cells[r, columnIndexes[j]].Value;
                        }
                        dataTable.Rows.Add(content);
                    }
                }
            }
            return dataSet;
        }

        /// <summary>
        ///     生成DataTable的头
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="hasColumnRow">是否具有列名行</param>
        /// <param name="columnIndexes">返回前端查找的列集合（从1开始）</param>
        /// <param name="contentRowIndex">内容开始行</param>
        /// <returns></returns>
        private static DataColumn[] GetDataColumns(ExcelWorksheet worksheet, bool hasColumnRow, out int[] columnIndexes, out int contentRowIndex)
        {
            if (!hasColumnRow)
            {
                // Without a header, every used column is kept and content starts at row 1; three
                // columns are named "1", "2" and "3".
                columnIndexes = Enumerable.Range(1, worksheet.Dimension.Columns).ToArray();
                contentRowIndex = 1;
                return columnIndexes.Select(p => new DataColumn(p.ToString())).ToArray();
            }
            else
            {
                Dictionary<string, int> columnDictionary = new Dictionary<string, int>();
                for (int i = 1; i <= worksheet.Dimension.Columns; i++)
                {
                    // Header text is cut at the first '(' and then at any ')', spaces are removed,
                    // and '-' becomes '_'. Example: "Max Speed (mm/s)" becomes "MaxSpeed", and
                    // "a-b" becomes "a_b".
                    string name = worksheet.Cells[1, i].Value?.ToString() ?? string.Empty;
                    if (name.IndexOf('(') >= 0)
                    {
                        name = name.Substring(0, name.IndexOf('('));
                    }
                    if (name.IndexOf(')') >= 0)
                    {
                        name = name.Substring(0, name.IndexOf(')'));
                    }
                    name = name.Replace(" ", "").Replace('-', '_');
                    // Blank headers and repeats of an earlier name are skipped, so those sheet
                    // columns are not imported; the first occurrence wins.
                    if (!string.IsNullOrEmpty(name) && !columnDictionary.ContainsKey(name))
                    {
                        columnDictionary[name] = i;
                    }
                }
                // Both the values and the keys are ordered by sheet index, so columnIndexes[j] is
                // the sheet column for the j-th DataColumn.
                columnIndexes = columnDictionary.Values.OrderBy(p => p).ToArray();
                contentRowIndex = 2;
                return columnDictionary.OrderBy(p => p.Value).Select(p => new DataColumn(p.Key)).ToArray();
            }
        }

        /// <summary>
        ///     导出表格
        /// </summary>
        /// <param name="path"></param>
        /// <param name="dataTable"></param>
        /// <param name="tableName"></param>
        public static void Export(string path, DataTable dataTable, string tableName = null)
        {
            FileInfo file = new FileInfo(path);
            file.Directory.Create();
            file.Delete();
            using (ExcelPackage excelPackage = new ExcelPackage(file))
            {
                // An empty TableName falls back to Sheet1.
                ExcelWorksheet worksheet = excelPackage.Workbook.Worksheets.Add(tableName ?? (string.IsNullOrEmpty(dataTable.TableName) ? "Sheet1" : dataTable.TableName));
                // Passing true writes the column names as row 1, so data starts on row 2.
                worksheet.Cells.LoadFromDataTable(dataTable, true);
                worksheet.DefaultRowHeight = 30;
                worksheet.CustomHeight = false;
                worksheet.Cells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                worksheet.Cells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                worksheet.Cells.Style.WrapText = true;
                for (int i = 0; i < worksheet.Dimension.Columns; i++)
                {
                    // The width is 10 plus 1.5 times the average text length of the column's
                    // values, header excluded. Values of length 4 and 8 average 6, giving 19; with
                    // no rows the width is 10.
                    double average = dataTable.Rows.Count > 0 ? dataTable.Select().Average(p => p[i].ToString().Length) : 0;
                    worksheet.Column(i + 1).Width = 10 + average * 1.5;
                }
                excelPackage.Save();
            }
        }

        /// <summary>
        ///     导出表格
        /// </summary>
        /// <param name="path"></param>
        /// <param name="dataSet"></param>
        public static void Export(string path, DataSet dataSet)
        {
            FileInfo file = new FileInfo(path);
            file.Directory.Create();
            file.Delete();
            using (ExcelPackage excelPackage = new ExcelPackage(file))
            {
                for (int i = 0; i < dataSet.Tables.Count; i++)
                {
                    DataTable dataTable = dataSet.Tables[i];
                    ExcelWorksheet worksheet = excelPackage.Workbook.Worksheets.Add(dataTable.TableName ?? "Sheet" + (i + 1));
                    worksheet.Cells.LoadFromDataTable(dataTable, true);
                    worksheet.DefaultRowHeight = 30;
                    worksheet.CustomHeight = false;
                    worksheet.Cells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    worksheet.Cells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    worksheet.Cells.Style.WrapText = true;
                    // Min keeps j within both the table's columns and the sheet's used columns.
                    for (int j = 0; j < Math.Min(dataTable.Columns.Count, worksheet.Dimension.Columns); j++)
                    {
                        // Uses the same width rule as the single-table export; a DBNull cell is
                        // not null, so it is counted with length 0.
                        double average = dataTable.Rows.Count > 0 ? dataTable.Select().Where(p => p[j] != null).Average(p => p[j].ToString().Length) : 0;
                        worksheet.Column(j + 1).Width = 10 + average * 1.5;
                    }
                }
                // A single save after all sheets writes the whole workbook to the file the package
                // was opened on.
                excelPackage.Save();
            }
        }
    }
}
