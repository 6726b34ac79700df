using System;
using ControllerLib.Business.Enum;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 段排料中一台秤的备妥与排料完成
    /// </summary>
    public class ScaleDischargeModel : IDisposable
    {
        /// <summary>
        /// 秤类型
        /// </summary>
        public ScaleTypeEnum ScaleType { get; set; }
        /// <summary>
        /// 备妥
        /// </summary>
        public bool KeepReady { get; set; }
        /// <summary>
        /// 排料完成
        /// </summary>
        public bool DischargeComplete { get; set; }
        /// <summary>
        /// 排料前等待（秒）
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// 清除备妥与排料完成信号
        /// </summary>
        public void Dispose()
        {
            KeepReady = false;
            DischargeComplete = false;
        }
    }
}
