using System;

namespace MonitorJsonFormat
{
    /// <summary>
    /// 当前执行
    /// </summary>
    public class CurrentProductionR
    {
         /// <summary>
        /// 生产令号
        /// </summary>
        public string WorkOrderNo { get; set; }
        /// <summary>
        /// 配方代码
        /// </summary>
        public string FormulaNo { get; set; }
        /// <summary>
        /// 配方名称
        /// </summary>
        public string FormulaName { get; set; }
        /// <summary>
        /// 生产流量
        /// </summary>
        public Int32 Batch { get; set; }

        /// <summary>
        /// 当前炼胶数
        /// </summary>
        public Int32 CurrentBatch { get; set; }
    }
}
