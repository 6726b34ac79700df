using System;

namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 工段卸料状态
    /// </summary>
    public enum SectionDischargeEnum
    {
        /// <summary>
        /// 等待卸料
        /// </summary>
        WaitingDischarge = 0,

        /// <summary>
        /// 正在卸料
        /// </summary>
        Discharging = 1,

        /// <summary>
        /// 卸料完成
        /// </summary>
        Complete = 2
    }
}
