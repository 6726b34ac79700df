using System;

namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 工单生产状态
    /// </summary>
    public enum WorkOrderProductionEnum
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default = 0,

        /// <summary>
        /// 等待生产
        /// </summary>
        WaitProduction = 1,

        /// <summary>
        /// 正在生产
        /// </summary>
        InProduction = 2
    }
}
