/*
 * Builds the weighing-record report in two steps. A parameterized query returns one row per
 * weighed material. Those rows are then pivoted in memory into one row per work order and batch,
 * with a double column per distinct material number. Empty filters match everything, and a null
 * date bound means that side is open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;

namespace AutoScale.BLL.AWS
{
    /// <summary>
    /// 报表
    /// </summary>
    public class B_Reports : B_Common
    {
        public B_Reports(Dictionary<string, string> dicConfig) : base(dicConfig)
        {
        }

        /// <summary>
        /// 称量记录：每次称量（工单+批次）一行，每种物料一列称量值；条件为空则不过滤，notShowRubber 时不含胶料秤（秤号 0）的记录
        /// </summary>
        public DataTable GetWeighingRecord(string workOrderNo, DateTime? from, DateTime? to, string formulaCode, string formulaName, bool notShowRubber)
        {
            // Null text filters become "" so that LIKE '%%' matches all rows. COALESCE lets rows
            // without a matching work order pass an empty filter, but they fail any non-empty one.
            // The ::timestamp casts let PostgreSQL type the parameters when they are NULL.
            // Ordering by time and then id makes Last() in each group the latest record.
            DataTable dtRecord = GetDataTable(@"SELECT r.""WeighTime"", r.""WorkOrderNo"", w.""LineID"", w.""ProductNo"" AS ""FormulaCode"", r.""Batch"", w.""FormulaName"", r.""MaterialNo"", r.""WeighingValue""
                FROM ""WeighingRecord"" r LEFT JOIN ""WorkOrder"" w ON w.""WorkOrderNo"" = r.""WorkOrderNo""
                WHERE r.""WorkOrderNo"" LIKE '%' || @wo || '%' AND COALESCE(w.""ProductNo"", '') LIKE '%' || @fc || '%' AND COALESCE(w.""FormulaName"", '') LIKE '%' || @fn || '%'
                AND (@from::timestamp IS NULL OR r.""WeighTime"" >= @from) AND (@to::timestamp IS NULL OR r.""WeighTime"" <= @to)
                AND NOT (@nsr AND r.""ScaleNo"" = '0')
                ORDER BY r.""WeighTime"", r.""id""",
                new NpgsqlParameter("wo", workOrderNo ?? ""), new NpgsqlParameter("fc", formulaCode ?? ""), new NpgsqlParameter("fn", formulaName ?? ""),
                new NpgsqlParameter("from", NpgsqlTypes.NpgsqlDbType.Timestamp) { Value = (object)from ?? DBNull.Value },
                new NpgsqlParameter("to", NpgsqlTypes.NpgsqlDbType.Timestamp) { Value = (object)to ?? DBNull.Value },
                new NpgsqlParameter("nsr", notShowRubber));

            DataTable dt = new DataTable();
            dt.Columns.Add("WeighTime", typeof(DateTime));
            dt.Columns.Add("WorkOrderNo", typeof(string));
            dt.Columns.Add("LineID", typeof(string));
            dt.Columns.Add("FormulaCode", typeof(string));
            dt.Columns.Add("Batch", typeof(int));
            dt.Columns.Add("FormulaName", typeof(string));
            // Material columns are sorted by material number, so their order does not depend on
            // weighing order.
            foreach (string materialNo in dtRecord.AsEnumerable().Select(r => r.Field<string>("MaterialNo")).Distinct().OrderBy(m => m))
            {
                dt.Columns.Add(materialNo, typeof(double));
            }
            // 同一工单同一批次为一次称量，称量时间取该批最后一条记录
            foreach (var g in dtRecord.AsEnumerable().GroupBy(r => new { WorkOrderNo = r.Field<string>("WorkOrderNo"), Batch = r.Field<int>("Batch") }))
            {
                DataRow dr = dt.NewRow();
                DataRow last = g.Last();
                dr["WeighTime"] = last["WeighTime"];
                dr["WorkOrderNo"] = g.Key.WorkOrderNo;
                dr["LineID"] = last["LineID"];
                dr["FormulaCode"] = last["FormulaCode"];
                dr["Batch"] = g.Key.Batch;
                dr["FormulaName"] = last["FormulaName"];
                foreach (DataRow r in g)
                {
                    string m = r.Field<string>("MaterialNo");
                    // Repeated records of one material in a batch are summed. For example, M1 at
                    // 10.5 and then 4.5 gives 15.0. Materials not weighed in a batch stay DBNull.
                    dr[m] = (dr[m] == DBNull.Value ? 0 : (double)dr[m]) + r.Field<double>("WeighingValue");
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }
    }
}
