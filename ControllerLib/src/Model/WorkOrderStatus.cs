namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 库中工单状态 OrderState
    /// </summary>
    public enum WorkOrderStatus
    {
        /// <summary>
        /// 生产中
        /// </summary>
        Produce = 2
    }
}
