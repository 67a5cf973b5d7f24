/*
 * Reads CSV text into a DataTable and writes a DataTable out as CSV, both as UTF-8. Reading goes
 * from a file name to a FileInfo to a stream. The stream reader joins physical lines into one
 * logical row while an odd number of double quotes is open. SplitCsvRow then splits that row on
 * commas and rejoins the pieces by the same quote-parity rule, removing outer quotes and
 * un-doubling inner ones. The first logical row names the columns, and every later row must have
 * exactly that many fields. Writing emits a header line of names, then quotes any value that holds
 * a comma, quote, CR or LF.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     csv处理辅助
    /// </summary>
    public static class CSVHelper
    {
        #region CSV读取

        /// <summary>
        ///     csv转换为DataTable
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static DataTable CSVToDataTable(string filename)
        {
            // A null or empty name returns null instead of throwing, and so does a name for a file
            // that does not exist, through the FileInfo overload.
            return !string.IsNullOrEmpty(filename) ? CSVToDataTable(new FileInfo(filename)) : null;
        }

        /// <summary>
        ///     csv转换为DataTable
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        public static DataTable CSVToDataTable(FileInfo fileInfo)
        {
            // A null or missing file gives null rather than an empty table, so callers must check
            // for null.
            if (fileInfo == null || !fileInfo.Exists) return null;
            // The file is opened for reading only and shared, so read-only or open files can be read.
            using (FileStream stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The table is fully built before this returns, so closing the stream afterwards
                // does not affect it.
                return CSVToDataTable(stream);
            }
        }

        /// <summary>
        ///     csv转换为DataTable
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static DataTable CSVToDataTable(Stream stream)
        {
            DataTable dt = new DataTable();
            // Disposing the reader at the end of this block also closes the stream passed in by
            // the caller.
            using (StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("UTF-8")))
            {
                // Accumulates physical lines until a logical row is complete; in C#, concatenating
                // onto null yields the appended string.
                string rowText = null;
                // True while an opening quote is unmatched, meaning the current logical row
                // continues onto the next physical line.
                bool isStart = false;  // 标志是否是行开始
                bool isFirst = true;  // 标志列名称首行
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    rowText += line;
                    // Splitting on the quote gives one more piece than there are quotes, so this
                    // is 1 for an odd quote count. Example: a,"b has one quote, Split gives 2
                    // pieces, and (2-1)%2 is 1.
                    int count = (line.Split(new char[] { '"' }).Length - 1) % 2; // 最小偶数
                    if (count != 0)
                    {
                        if (isStart)
                        {
                            // An odd line while a quoted field is open closes it, so the row is
                            // complete and falls through to parsing.
                            isStart = false;
                        }
                        else
                        {
                            // 完整的行开始
                            rowText += Environment.NewLine;
                            isStart = true;
                            continue;
                        }
                    }
                    else
                    {
                        if (isStart) // 完整行
                        {
                            // An even line inside an open field is a middle line; its line break
                            // is kept and reading continues.
                            rowText += Environment.NewLine;
                            continue;
                        }
                    }
                    // 解析完整行
                    string[] csvRow = SplitCsvRow(rowText);
                    // Resets the buffer so the next logical row starts empty.
                    rowText = null;
                    // Only the first complete row becomes column names; DataColumnCollection.Add
                    // throws if two header names are the same.
                    if (isFirst)
                    {
                        isFirst = false;
                        foreach (string rowColumn in csvRow)
                        {
                            dt.Columns.Add(rowColumn);
                        }
                    }
                    else
                    {
                        // A row with more or fewer fields than the header stops the whole read
                        // with an exception, so no partial table is returned.
                        if (csvRow.Length == dt.Columns.Count)
                        {
                            DataRow dr = dt.NewRow();
                            dr.ItemArray = csvRow;
                            dt.Rows.Add(dr);
                        }
                        else
                        {
                            throw new Exception("csv文件列格式错误，");
                        }
                    }
                }
                // Input that ends with a quoted field still open means the quotes were unbalanced.
                if (isStart)
                {
                    throw new Exception("csv文件格式错误");
                }
            }
            // An empty stream yields a table with no columns and no rows.
            return dt;
        }

        /// <summary>
        ///     分隔CSV行
        ///     也可用split,用csv对象加入
        /// </summary>
        /// <param name="rowText"></param>
        /// <returns></returns>
        private static string[] SplitCsvRow(string rowText)
        {
            List<string> rowList = new List<string>();
            // Without any quote, the row is a plain comma split, so a,,b gives three fields with
            // an empty middle one.
            if (rowText.IndexOf('"') < 0)
            {
                rowList.AddRange(rowText.Split(new char[] { ',' }));
            }
            else
            {
                string[] splitTemp = rowText.Split(new char[] { ',' });
                string column = null;
                bool isStart = false;
                foreach (string temp in splitTemp)
                {
                    column += temp;
                    // Uses the same parity rule per comma piece. Example: "x,y",z splits into "x,
                    // y" and z. The first piece has one quote, so it opens and its comma is
                    // restored. The second has one quote, so it closes. The field becomes "x,y"
                    // and is then unwrapped to x,y.
                    int count = (temp.Split(new char[] { '"' }).Length - 1) % 2;
                    if (count != 0) //最小偶数
                    {
                        if (isStart)
                        {
                            isStart = false;
                        }
                        else
                        {
                            // 完整的列
                            column += ",";
                            isStart = true;
                            continue;
                        }
                    }
                    else
                    {
                        if (isStart) // 完整列
                        {
                            column += ",";
                            continue;
                        }
                    }
                    if (isStart)  // 完整行
                    {
                        throw new Exception("csv文件行格式错误");
                    }
                    // Only a field that both starts and ends with a quote is unwrapped; text such
                    // as a"b is kept as written.
                    if (column.Length >= 2 && column[0] == '"' && column[column.Length - 1] == '"')
                    {
                        // The outer quotes are removed and doubled quotes inside a field become
                        // single quotes.
                        column = column.Substring(1, column.Length - 2).Replace("\"\"", "\"");
                    }
                    rowList.Add(column);
                    // Clears the field buffer before the next comma piece.
                    column = null;
                }
            }
            return rowList.ToArray();
        }

        #endregion CSV读取

        #region CSV写入

        /// <summary>
        ///     DataTable转换为CSV
        /// </summary>
        /// <param name="path"></param>
        /// <param name="dataTable"></param>
        public static void DataTableToCSV(string path, DataTable dataTable)
        {
            // The directory is created and any existing file is deleted first, so the output
            // always starts from an empty file.
            FileInfo file = new FileInfo(path);
            file.Directory.Create();
            file.Delete();
            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                // The UTF-8 encoding obtained this way writes a byte-order mark at the start of
                // the file.
                using (StreamWriter sw = new StreamWriter(fileStream, Encoding.GetEncoding("UTF-8")))
                {
                    // Header names are joined by commas with no trailing comma and are written
                    // without the quoting applied to values.
                    string colLine = string.Empty;
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                    {
                        colLine += dataTable.Columns[i].ColumnName.ToString();
                        if (i < dataTable.Columns.Count - 1)
                        {
                            colLine += ",";
                        }
                    }
                    sw.WriteLine(colLine);
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        colLine = "";
                        for (int j = 0; j < dataTable.Columns.Count; j++)
                        {
                            // A DBNull cell turns into an empty string through ToString, so it is
                            // written as an empty field.
                            string column = dataTable.Rows[i][j].ToString();
                            // Example: the value he said "hi" is written as "he said ""hi""".
                            if (column.Contains(',') || column.Contains('"') || column.Contains('\r') || column.Contains('\n'))
                            {
                                // The value is wrapped in quotes, and quotes inside it are
                                // doubled.
                                column = string.Format("\"{0}\"", column.Replace("\"", "\"\""));
                            }
                            colLine += column;
                            if (j < dataTable.Columns.Count - 1)
                            {
                                colLine += ",";
                            }
                        }
                        sw.WriteLine(colLine);
                    }
                }
            }
        }

        #endregion CSV写入
    }
}
