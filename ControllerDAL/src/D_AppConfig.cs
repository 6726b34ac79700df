/*
 * Reads system parameter rows from the AppConfig table, either filtered by group or all of them.
 */
using System.Data;

namespace ControllerDAL
{
    /// <summary>
    /// 系统参数
    /// </summary>
    public class D_AppConfig : D_Base
    {
        public D_AppConfig() { }

        public D_AppConfig(string connectionString) : base(connectionString) { }

        /// <summary>
        /// 系统参数，GroupCode 为空取全部
        /// </summary>
        public DataTable GetAppConfig(string GroupCode)
        {
            // null is sent as "". The condition @p0 = '' is then true for every row, so all groups
            // are returned, ordered by group, serial number and id.
            return Query(@"SELECT id, ""GroupCode"", ""ConfigItem"", ""ConfigTitle"", ""ConfigValue"", ""SerialNumber"", ""LanguageWordCode"" FROM ""AppConfig""
                WHERE @p0 = '' OR ""GroupCode"" = @p0 ORDER BY ""GroupCode"", ""SerialNumber"", id", GroupCode ?? "");
        }
    }
}
