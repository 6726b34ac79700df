/*
 * Base data access for the form business classes. It formats a PostgreSQL connection string once
 * from config, runs parameterized queries that each open and dispose their own connection, and
 * copies a grid's displayed text into a string-typed DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Npgsql;

namespace AutoScale.BLL
{
    /// <summary>
    /// 通用业务：数据库连接（dicConfig["connstring"]，{0}=DBIP，{1}=超时秒数）、表格转表
    /// </summary>
    public class B_Common
    {
        protected string connstring;

        public B_Common(Dictionary<string, string> dicConfig)
        {
            // Throws KeyNotFoundException if "connstring" or "DBIP" is missing. The timeout
            // placeholder is always filled with 15.
            connstring = string.Format(dicConfig["connstring"], dicConfig["DBIP"], 15);
        }

        /// <summary>
        /// 执行查询（值全部作为参数）
        /// </summary>
        protected DataTable GetDataTable(string sql, params NpgsqlParameter[] ps)
        {
            DataTable dt = new DataTable();
            using (NpgsqlConnection conn = new NpgsqlConnection(connstring))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
            {
                // With no parameters passed, ps is an empty array and nothing is added.
                cmd.Parameters.AddRange(ps);
                conn.Open();
                using (NpgsqlDataReader dr = cmd.ExecuteReader())
                {
                    // Load reads every row before the reader and connection are disposed, so the
                    // returned table needs no open connection.
                    dt.Load(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// 把表格的内容（显示的文字）转为 DataTable，列名为表格列的 Name
        /// </summary>
        public DataTable GetDgvToTable(DataGridView dgv)
        {
            DataTable dt = new DataTable();
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                dt.Columns.Add(col.Name);
            }
            // Rows includes the grid's new-row placeholder when AllowUserToAddRows is true, which
            // adds a blank row.
            foreach (DataGridViewRow row in dgv.Rows)
            {
                DataRow dr = dt.NewRow();
                foreach (DataGridViewColumn col in dgv.Columns)
                {
                    // FormattedValue copies the text as shown, with cell formats applied; a null
                    // formatted value becomes an empty string.
                    dr[col.Name] = Convert.ToString(row.Cells[col.Index].FormattedValue);
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }
    }
}
