/*
 * Base class for the PostgreSQL data classes. It holds a connection string and offers Query and
 * Execute. Both build the command through Command, which binds the values in order as p0, p1, and
 * so on. Each call opens its own connection and disposes it when done, so no connection is held
 * between calls.
 */
using System.Configuration;
using System.Data;
using Npgsql;

namespace ControllerDAL
{
    /// <summary>
    /// 数据访问基类：连接字符串由调用方给出；无参构造时取程序配置的 connstring（{0}=DBIP，{1}=超时秒数）
    /// </summary>
    public class D_Base
    {
        protected string ConnectionString { get; set; }

        public D_Base()
        {
            // An empty string is used if connstring is missing. Placeholder {0} becomes the DBIP
            // setting and {1} becomes 15.
            ConnectionString = string.Format(ConfigurationManager.AppSettings["connstring"] ?? "", ConfigurationManager.AppSettings["DBIP"], 15);
        }

        public D_Base(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// 执行查询，参数依次为 @p0、@p1…
        /// </summary>
        protected DataTable Query(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(ConnectionString))
            using (NpgsqlCommand cmd = Command(conn, sql, values))
            {
                DataTable dt = new DataTable();
                // The adapter's Fill opens the closed connection itself and closes it again, so
                // Query needs no Open call.
                new NpgsqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// 执行增删改，参数依次为 @p0、@p1…
        /// </summary>
        protected int Execute(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(ConnectionString))
            using (NpgsqlCommand cmd = Command(conn, sql, values))
            {
                // ExecuteNonQuery needs an open connection, so Execute opens it explicitly. The
                // return value is the affected row count.
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        private static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] values)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                // The name "p" + i matches @p0, @p1 in the SQL. A null value is sent as DBNull so
                // that it binds as SQL NULL.
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? System.DBNull.Value);
            }
            return cmd;
        }
    }
}
