namespace ControllerDAL
{
    /// <summary>
    /// 工单
    /// </summary>
    public class WorkOrder : D_Base
    {
        public WorkOrder() { }

        public WorkOrder(string connectionString) : base(connectionString) { }
    }
}
