/*
 * Exercises the work-order and weighing-record data access against a live PostgreSQL database,
 * reading pending rows through ConvertHelper into FormulaDetailModel as the machine code does. The
 * constructor first runs Dispose to clear leftovers, then seeds three orders and three formula
 * rows. Each test reads or changes that seed through WorkOrder, WeighingRecord, BucketStock and
 * B_Reports, and checks the tables with raw SQL. xUnit builds a fresh instance per test, so every
 * test starts from the same seed and Dispose deletes it again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using AutoScale.BLL.AWS;
using ControllerDAL;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Model;
using ControllerModel;
using Xunit;
using static Tests.TestHelpers;

namespace Tests
{
    /// <summary>
    /// The main line's DAL (work orders, weighing records) on PostgreSQL, read back as CustomMachine reads it.
    /// Rows written here start with "t9_" and are removed afterwards.
    /// </summary>
    public class ControllerDalTests : IDisposable
    {
        /// <summary>
        /// The configured template's placeholders are filled with the DBIP setting and 15; both
        /// settings must be present in the test config or string.Format throws when the class
        /// loads.
        /// </summary>
        static readonly string ConnString = string.Format(ConfigurationManager.AppSettings["connstring"], ConfigurationManager.AppSettings["DBIP"], 15);
        readonly WorkOrder dboWorkOrder = new WorkOrder(ConnString);

        public ControllerDalTests()
        {
            // Clearing first means rows left behind by a run that stopped before Dispose do not
            // double the seed.
            Dispose();
            // t9_WO1: 3 batches, 1 done; t9_WO2 completed; t9_WO3 of another machine
            Sql(@"INSERT INTO ""WorkOrder"" (""WorkOrderNo"", ""LineID"", ""ProductNo"", ""FormulaName"", ""TargetBatchNum"", ""BatchNum"", ""OrderState"", ""MachineID"") VALUES
                ('t9_WO1', 't9L', 't9_F1', 'F1', 3, 1, 0, 9), ('t9_WO2', 't9L', 't9_F1', 'F1', 3, 3, 3, 9), ('t9_WO3', 't9L', 't9_F1', 'F1', 3, 0, 0, 8)");
            // The formula rows are inserted out of order (scale 5 first, M1 last), so the test can
            // show that GetWorkOrder returns them in its own order: M1, M2, then S1.
            Sql(@"INSERT INTO ""FormulaDetail"" (""FormulaNo"", ""ScaleNo"", ""Section"", ""Sequence"", ""MaterialNo"", ""SetValue"", ""Speed"") VALUES
                ('t9_F1', 5, 1, 1, 't9_S1', 1.5, 0), ('t9_F1', 1, 1, 2, 't9_M2', 10, 1), ('t9_F1', 1, 1, 1, 't9_M1', 50, 5)");
        }

        public void Dispose()
        {
            // Child rows are deleted before the WorkOrder rows they name. The backslash makes the
            // underscore literal in the LIKE pattern, so only names starting with t9_ match.
            Sql(@"DELETE FROM ""WeighingRecord"" WHERE ""WorkOrderNo"" LIKE 't9\_%'");
            Sql(@"DELETE FROM ""WorkOrderCompletion"" WHERE ""WorkOrderNo"" LIKE 't9\_%'");
            Sql(@"DELETE FROM ""FormulaDetail"" WHERE ""FormulaNo"" LIKE 't9\_%'");
            Sql(@"DELETE FROM ""WorkOrder"" WHERE ""WorkOrderNo"" LIKE 't9\_%'");
            Sql(@"DELETE FROM ""BucketStock"" WHERE ""MaterialNo"" LIKE 't9\_%'");
        }

        /// <summary>
        /// Returns the pending rows of line t9L for machine 9. Only t9_WO1 qualifies, because
        /// t9_WO2 is completed and t9_WO3 belongs to machine 8; otherwise more than three rows
        /// would come back.
        /// </summary>
        List<FormulaDetailModel> Pending() =>
            new ConvertHelper<FormulaDetailModel>().ConvertToList(dboWorkOrder.GetWorkOrder(new[] { "t9L" }, 9).Tables[0]);

        [Fact]
        public void GetWorkOrder_GivesThePendingOrderOfThisMachineWithItsFormulaRows()
        {
            List<FormulaDetailModel> rows = Pending();
            Assert.Equal(new[] { "t9_M1", "t9_M2", "t9_S1" }, rows.Select(r => r.MaterialNo));
            FormulaDetailModel m1 = rows[0];
            Assert.True(m1.WorkOrderNo == "t9_WO1" && m1.LineNo == "t9L" && m1.FormulaNo == "t9_F1" && m1.FormulaName == "F1");
            // CurrentBatch is 2 while the seed has BatchNum 1, so the reported batch is the next
            // one to run. Sequence is compared as long and SetValue and Speed as decimal; boxed
            // values of any other type would not be equal.
            Assert.Equal(new object[] { 3, 2, 1, 1, 1L, 50m, 5m }, new object[] { m1.Batch, m1.CurrentBatch, m1.ScaleNo, m1.Section, m1.Sequence, m1.SetValue, m1.Speed });
            // The scale 5 row (S1) comes last even though it was inserted first.
            Assert.Equal(5, rows[2].ScaleNo);

            // the schedule shows unfinished orders only
            DataRow[] list = dboWorkOrder.GetWorkOrderList(2).Select("WorkOrderNo LIKE 't9_*'");
            // t9_WO2 (state 3) is absent, while the unfinished orders of both machines appear.
            Assert.Equal(new[] { "t9_WO1", "t9_WO3" }, list.Select(r => r["WorkOrderNo"].ToString()));
            Assert.Equal("t9_F1", list[0]["ProductNo"]);
        }

        [Fact]
        public void OrderProgressWrites_ChangeTheOrderRow()
        {
            dboWorkOrder.UpdateWorkOrderState("t9_WO1", (int)WorkOrderStatus.Produce);
            // Produce is stored as 2.
            Assert.Equal(2, Sql(@"SELECT ""OrderState"" FROM ""WorkOrder"" WHERE ""WorkOrderNo"" = 't9_WO1'"));
            // reset (empty order number) puts orders in production back to waiting
            dboWorkOrder.UpdateWorkOrderState("", 1);
            Assert.Equal(1, Sql(@"SELECT ""OrderState"" FROM ""WorkOrder"" WHERE ""WorkOrderNo"" = 't9_WO1'"));

            // A completion row for batch 2 is recorded, then the finished count and the target are
            // updated directly on the order.
            new WeighingRecord(ConnString).AddWorkOrderCompletion(new WorkOrderCompletionModel { WorkOrderNo = "t9_WO1", Batch = 2 });
            dboWorkOrder.UpdateWorkOrderFinishBatch("t9_WO1", 2);
            dboWorkOrder.UpdateWorkOrderTargetBatchNum("t9_WO1", 5);
            Assert.Equal(1L, Sql(@"SELECT count(*) FROM ""WorkOrderCompletion"" WHERE ""WorkOrderNo"" = 't9_WO1' AND ""Batch"" = 2"));
            FormulaDetailModel m1 = Pending()[0];
            // Batch follows the new target of 5, and CurrentBatch is the finished batches plus
            // one: 2 + 1 = 3.
            Assert.Equal(new[] { 5, 3 }, new[] { m1.Batch, m1.CurrentBatch });

            // State 3 marks the order completed, which drops it from the pending query.
            dboWorkOrder.UpdateWorkOrderState("t9_WO1", 3);
            Assert.Empty(Pending());
        }

        [Fact]
        public void AddWeighingRecord_ShowsInTheReport_CountsToFinishWeight_AndTakesStockOutOfTheBucket()
        {
            // Each bucket starts with 100. Bucket 901 holds M1 and is weighed from; bucket 902
            // holds a material that is never weighed and must keep its stock.
            Sql(@"INSERT INTO ""BucketStock"" (""AreaNo"", ""BucketNo"", ""MaterialNo"", ""PartName"", ""Qty2"") VALUES ('1', '901', 't9_M1', 'M1', 100), ('1', '902', 't9_M3', 'M3', 100)");
            new WeighingRecord(ConnString).AddWeighingRecord(new List<WeighingRecordModel>
            {
                new WeighingRecordModel { WorkOrderNo = "t9_WO1", Batch = 2, StepNo = 1, MaterialNo = "t9_M1", ScaleNo = "1", BucketNo = 901, WeighingValue = 10.5, StartTime = "2024-01-01 08:00:00.000" },
                new WeighingRecordModel { WorkOrderNo = "t9_WO1", Batch = 2, StepNo = 1, MaterialNo = "t9_S1", ScaleNo = "5", WeighingValue = 2.25 }
            }, false);

            var config = new Dictionary<string, string> { { "connstring", ConfigurationManager.AppSettings["connstring"] }, { "DBIP", ConfigurationManager.AppSettings["DBIP"] } };
            // The report pivots materials into columns named by MaterialNo, one row per order and
            // batch, so both weighings of batch 2 land on a single row.
            DataTable report = new B_Reports(config).GetWeighingRecord("t9_", null, null, "", "", true);
            DataRow row = Assert.Single(report.Rows.Cast<DataRow>());
            Assert.Equal(new object[] { "t9_WO1", "t9L", "t9_F1", 2, 10.5, 2.25 },
                new[] { row["WorkOrderNo"], row["LineID"], row["FormulaCode"], row["Batch"], row["t9_M1"], row["t9_S1"] });
            // FinishWeight sums both weighings: 10.5 + 2.25 = 12.75.
            Assert.Equal(12.75, Sql(@"SELECT ""FinishWeight"" FROM ""WorkOrder"" WHERE ""WorkOrderNo"" = 't9_WO1'"));
            // only the bucket weighed from loses stock, as the line's stock list (GetBucketStock) then shows
            DataRow[] stock = new BucketStock(ConnString).GetBucketStock().Select("MaterialNo LIKE 't9_*'");
            // Bucket 901 drops by the weighed 10.5 to 89.5. The S1 record names no bucket, so 902
            // stays at 100.
            Assert.Equal(new object[] { 89.5, 100.0 }, stock.Select(r => r["Qty2"]));
        }
    }
}
