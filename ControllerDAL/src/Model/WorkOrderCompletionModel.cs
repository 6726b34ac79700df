/*
 * Data holder for one completed batch of a work order, stored by
 * WeighingRecord.AddWorkOrderCompletion.
 */
namespace ControllerModel
{
    /// <summary>
    /// 工单完成表：每完成一批一条
    /// </summary>
    public class WorkOrderCompletionModel
    {
        public string WorkOrderNo { get; set; }
        public int Batch { get; set; }
    }
}
