/*
 * Writes a DataTable to a CSV file in the system default encoding. The header row holds the column
 * captions and each row is one line. Every field goes through CsvField, which quotes it only when
 * needed.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Common
{
    /// <summary>
    /// CSV 文件
    /// </summary>
    public class CSVFileHelper
    {
        /// <summary>
        /// 把表存为 CSV（系统默认编码）：首行为各列 Caption，其后每行一条；目录不存在则创建
        /// </summary>
        public void SaveCSV_EncodingDefault(DataTable dt, string fullPath)
        {
            // The folder is the text before the last '\' or '/', and it is created if it does not
            // exist. A bare file name with no separator gives index -1, and Substring then throws.
            Directory.CreateDirectory(fullPath.Substring(0, fullPath.LastIndexOfAny(new[] { '\\', '/' })));
            // append is false, so an existing file is overwritten, not extended.
            using (StreamWriter sw = new StreamWriter(fullPath, false, Encoding.Default))
            {
                sw.WriteLine(string.Join(",", dt.Columns.Cast<DataColumn>().Select(c => CsvField(c.Caption))));
                foreach (DataRow dr in dt.Rows)
                {
                    // Each cell is written through ToString(), so DBNull cells come out as empty
                    // fields.
                    sw.WriteLine(string.Join(",", dr.ItemArray.Select(v => CsvField(v.ToString()))));
                }
            }
        }

        /// <summary>
        /// 含逗号、引号或换行的字段加引号，引号双写
        /// </summary>
        private static string CsvField(string s)
        {
            // Example: a"b,c contains a comma and a quote, so it becomes "a""b,c". A plain value
            // such as abc is returned unchanged.
            return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
        }
    }
}
