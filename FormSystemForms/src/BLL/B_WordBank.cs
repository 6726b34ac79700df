/*
 * Reads word-bank entries of one type, ordered by SortNo and capped at a count, optionally
 * narrowed to a single code.
 */
using System.Collections.Generic;
using System.Data;
using Npgsql;

namespace AutoScale.BLL
{
    /// <summary>
    /// 词库（表 "WordBank"）
    /// </summary>
    public class B_WordBank : B_Common
    {
        public B_WordBank(Dictionary<string, string> dicConfig) : base(dicConfig)
        {
        }

        /// <summary>
        /// 取某类词条（按 SortNo 的前 top 条）；wordCode 不为 null 时只取该代码
        /// </summary>
        public DataTable GetWords(string wordType, int top, string wordCode)
        {
            // The ::varchar cast types the parameter when it is NULL. A null wordCode makes the
            // code test true, while "" matches only an empty code. top goes straight into LIMIT.
            return GetDataTable(@"SELECT ""WordCode"", ""WordName"", ""LanguageWordCode"" FROM ""WordBank""
                WHERE ""WordType"" = @type AND (@code::varchar IS NULL OR ""WordCode"" = @code) ORDER BY ""SortNo"" LIMIT @top",
                new NpgsqlParameter("type", wordType), new NpgsqlParameter("code", (object)wordCode ?? System.DBNull.Value), new NpgsqlParameter("top", top));
        }
    }
}
