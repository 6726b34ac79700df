/*
 * Reads and updates work orders for scheduling and weighing. The list queries return orders in
 * queue order: SortNo, then CreateTime, then WorkOrderNo. UpdateJumpState lowers an order's SortNo
 * to move it ahead of another order. The formula queries join each order to its formula detail
 * rows, and ToDataSet wraps the single result table for callers that expect a DataSet.
 */
using System.Data;

namespace ControllerDAL
{
    /// <summary>
    /// 工单：OrderState 0/1 待生产，2 生产中，3 完成；队列按 SortNo、建单时间排序
    /// </summary>
    public class WorkOrder : D_Base
    {
        public WorkOrder() { }

        public WorkOrder(string connectionString) : base(connectionString) { }

        /// <summary>
        /// 工单＋配方明细，一行一种物料，列名同 FormulaDetailModel 属性；CurrentBatch = 已完成批数 + 1
        /// </summary>
        private const string FormulaDetailSql = @"SELECT w.""LineID"" AS ""LineNo"", w.""BU_Code"", w.""WorkOrderNo"", w.""TargetBatchNum"" AS ""Batch"", w.""BatchNum"" + 1 AS ""CurrentBatch"",
            w.""ProductNo"" AS ""FormulaNo"", w.""FormulaName"", d.""ScaleNo"", d.""Section"", d.""Interval"", d.""Sequence"", d.""MaterialNo"", d.""MaterialName"", d.""MaterialType"",
            d.""AreaNo"", d.""BarrelNo"", d.""ConduitNo"", d.""ChannelNo"", d.""SetValue"", d.""Speed"", d.""Drop"", d.""StopValue"", d.""OverproofUp"", d.""OverproofDown"", d.""Inch"",
            d.""BucketNo"", d.""BucketGroupNo""
            FROM ""WorkOrder"" w JOIN ""FormulaDetail"" d ON d.""FormulaNo"" = w.""ProductNo"" ";

        /// <summary>
        /// 本机台、所给产线上未完成的工单及其配方明细
        /// </summary>
        public DataSet GetWorkOrder(string[] Lines, int MachineID)
        {
            // OrderState < 3 keeps states 0, 1 and 2. The string[] Lines is sent as a PostgreSQL
            // array for ANY, so for example {"A","B"} matches either line.
            return ToDataSet(Query(FormulaDetailSql + @"WHERE w.""OrderState"" < 3 AND w.""LineID"" = ANY(@p0) AND w.""MachineID"" = @p1
                ORDER BY w.""SortNo"", w.""CreateTime"", w.""WorkOrderNo"", d.""ScaleNo"", d.""Section"", d.""Sequence""", Lines, MachineID));
        }

        /// <summary>
        /// 一张工单的配方明细（刷新称量参数）
        /// </summary>
        public DataSet GetUpdateFormulaDetail(string WorkOrderNo, int MachineID)
        {
            // No OrderState filter, so a finished order's details are returned too.
            return ToDataSet(Query(FormulaDetailSql + @"WHERE w.""WorkOrderNo"" = @p0 AND w.""MachineID"" = @p1
                ORDER BY d.""ScaleNo"", d.""Section"", d.""Sequence""", WorkOrderNo, MachineID));
        }

        /// <summary>
        /// 更改工单状态；工单号为空时作用于所有生产中的工单（复位）
        /// </summary>
        public int UpdateWorkOrderState(string WorkOrderNo, int OrderState)
        {
            // With a non-empty number only that order changes. With null or "", every order in
            // state 2 gets the new state, for example all running orders set back to 1.
            return Execute(@"UPDATE ""WorkOrder"" SET ""OrderState"" = @p1 WHERE ""WorkOrderNo"" = @p0 OR (@p0 = '' AND ""OrderState"" = 2)", WorkOrderNo ?? "", OrderState);
        }

        /// <summary>
        /// 已完成批数
        /// </summary>
        public int UpdateWorkOrderFinishBatch(string WorkOrderNo, int Batch)
        {
            // Sets BatchNum, which the formula query turns into CurrentBatch = BatchNum + 1.
            return Execute(@"UPDATE ""WorkOrder"" SET ""BatchNum"" = @p1 WHERE ""WorkOrderNo"" = @p0", WorkOrderNo, Batch);
        }

        /// <summary>
        /// 目标批数
        /// </summary>
        public int UpdateWorkOrderTargetBatchNum(string WorkOrderNo, int Batch)
        {
            return Execute(@"UPDATE ""WorkOrder"" SET ""TargetBatchNum"" = @p1 WHERE ""WorkOrderNo"" = @p0", WorkOrderNo, Batch);
        }

        /// <summary>
        /// 工单调度：状态不大于 OrderState 的工单，按队列顺序
        /// </summary>
        public DataTable GetWorkOrderList(int OrderState)
        {
            // Passing 2 returns waiting and running orders; passing 3 returns all states.
            return Query(@"SELECT ""WorkOrderNo"", ""ProductNo"", ""TargetBatchNum"", ""BatchNum"", ""OrderState"", ""OrderWeight"", ""FinishWeight"", ""LineID""
                FROM ""WorkOrder"" WHERE ""OrderState"" <= @p0 ORDER BY ""SortNo"", ""CreateTime"", ""WorkOrderNo""", OrderState);
        }

        /// <summary>
        /// 是否有申请插单（JumpState = 1）的未完成工单
        /// </summary>
        public bool CanJumpOrderQueue()
        {
            // EXISTS always yields exactly one boolean row, so Rows[0][0] is present and the cast
            // to bool holds.
            return (bool)Query(@"SELECT EXISTS (SELECT 1 FROM ""WorkOrder"" WHERE ""JumpState"" = 1 AND ""OrderState"" < 3)").Rows[0][0];
        }

        /// <summary>
        /// 最先申请插单的工单号，无则为空
        /// </summary>
        public string GetJumpWorkOrderNo()
        {
            // Queue order picks the request nearest the front, not the earliest request time.
            DataTable dt = Query(@"SELECT ""WorkOrderNo"" FROM ""WorkOrder"" WHERE ""JumpState"" = 1 AND ""OrderState"" < 3 ORDER BY ""SortNo"", ""CreateTime"" LIMIT 1");
            return dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : "";
        }

        /// <summary>
        /// 插单：jWorkOrderNo 排到 WorkOrderNo 之前，插单申请完成
        /// </summary>
        public int UpdateJumpState(string WorkOrderNo, string jWorkOrderNo)
        {
            // If the target order has SortNo 5, the jumping order gets 4 and its request flag is
            // cleared. If the target does not exist, COALESCE keeps the jumping order's own
            // SortNo. An existing order already at 4 is then separated by CreateTime and
            // WorkOrderNo.
            return Execute(@"UPDATE ""WorkOrder"" SET ""JumpState"" = 0,
                ""SortNo"" = COALESCE((SELECT ""SortNo"" - 1 FROM ""WorkOrder"" WHERE ""WorkOrderNo"" = @p0), ""SortNo"") WHERE ""WorkOrderNo"" = @p1", WorkOrderNo, jWorkOrderNo);
        }

        private static DataSet ToDataSet(DataTable dt)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return ds;
        }
    }
}
