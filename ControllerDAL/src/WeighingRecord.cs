/*
 * Stores weighing results and batch completions. Each saved weighing also updates the work order's
 * finished weight and the bucket's stock in the same command.
 */
using System.Collections.Generic;
using ControllerModel;

namespace ControllerDAL
{
    /// <summary>
    /// 称量记录
    /// </summary>
    public class WeighingRecord : D_Base
    {
        public WeighingRecord() { }

        public WeighingRecord(string connectionString) : base(connectionString) { }

        /// <summary>
        /// 工单完成表：记一批完成
        /// </summary>
        public int AddWorkOrderCompletion(WorkOrderCompletionModel model)
        {
            // Inserts one row per call. Nothing here prevents the same order and batch from being
            // inserted twice.
            return Execute(@"INSERT INTO ""WorkOrderCompletion"" (""WorkOrderNo"", ""Batch"") VALUES (@p0, @p1)", model.WorkOrderNo, model.Batch);
        }

        /// <summary>
        /// 保存称量记录，称量值计入工单完成重量，并从所称料桶（按桶号，同 GetBucketStock 的 BucketNo）的库存扣除
        /// </summary>
        /// <param name="isManual">手动称量</param>
        public void AddWeighingRecord(List<WeighingRecordModel> WeighingRecordModels, bool isManual)
        {
            // Each model is sent as its own command of three statements. An empty list does
            // nothing. If one record throws, the records before it are already written.
            foreach (WeighingRecordModel m in WeighingRecordModels)
            {
                // @p8 is reused by all three statements. For example, a weighing of 12.5 inserts
                // the record, adds 12.5 to FinishWeight and subtracts 12.5 from Qty2. The stock
                // match uses only BucketNo cast to text (4 becomes '4'), not AreaNo.
                Execute(@"INSERT INTO ""WeighingRecord"" (""WorkOrderNo"", ""Batch"", ""StepNo"", ""AreaNo"", ""BucketNo"", ""ChannelNo"", ""MaterialNo"", ""ScaleNo"", ""WeighingValue"",
                    ""StartTime"", ""HighSpeedTime"", ""LowSpeedTime"", ""OperatorID"", ""IsManual"") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13);
                    UPDATE ""WorkOrder"" SET ""FinishWeight"" = ""FinishWeight"" + @p8 WHERE ""WorkOrderNo"" = @p0;
                    UPDATE ""BucketStock"" SET ""Qty2"" = ""Qty2"" - @p8 WHERE ""BucketNo"" = CAST(@p4 AS varchar)",
                    m.WorkOrderNo, m.Batch, m.StepNo, m.AreaNo, m.BucketNo, m.ChannelNo, m.MaterialNo, m.ScaleNo, m.WeighingValue,
                    m.StartTime, m.HighSpeedTime, m.LowSpeedTime, m.OperatorID, isManual);
            }
        }
    }
}
