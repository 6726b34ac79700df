/*
 * Holds shared database operations; currently, creating a process database on demand.
 */
namespace ControllerDAL
{
    /// <summary>
    /// 公共查询
    /// </summary>
    public class D_Common : D_Base
    {
        public D_Common() { }

        public D_Common(string connectionString) : base(connectionString) { }

        /// <summary>
        /// 建立工艺数据库（半年一库，如 AMMWS20260101）；已存在则不再建立。返回 true 表示该库已在
        /// </summary>
        public bool CreateProcessDataBase(string dbName)
        {
            // pg_database lists the server's databases. Zero matching rows means the name is not
            // taken yet.
            if (Query("SELECT 1 FROM pg_database WHERE datname = @p0", dbName).Rows.Count == 0)
            {
                // The name is placed in double quotes, so PostgreSQL keeps its exact case. The
                // method returns true after the check whether or not a CREATE ran.
                Execute("CREATE DATABASE \"" + dbName + "\"");
            }
            return true;
        }
    }
}
