/*
 * Reads shift definitions for selection, with a leading placeholder row that stands for not
 * filtering by shift.
 */
using System.Collections.Generic;
using System.Data;

namespace AutoScale.BLL.AWS
{
    /// <summary>
    /// 班次（表 "Shifts"，起止时间为自零点起的分钟数）
    /// </summary>
    public class B_Shifts : B_Common
    {
        public B_Shifts(Dictionary<string, string> dicConfig) : base(dicConfig)
        {
        }

        /// <summary>
        /// 班次明细：首行 id=0 为“不按班次”，其后各班次按 id
        /// </summary>
        public DataTable GetShiftEntryByDate()
        {
            // ORDER BY sorts the whole UNION ALL result, so the id 0 row comes first only while
            // real shift ids are above zero.
            return GetDataTable(@"SELECT 0 AS id, '' AS ""ShiftName"", 0 AS ""StartTimeMinutes"", 0 AS ""EndTimeMinutes""
                UNION ALL SELECT id, ""ShiftName"", ""StartTimeMinutes"", ""EndTimeMinutes"" FROM ""Shifts"" ORDER BY id");
        }
    }
}
