using System;

namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 计量状态
    /// </summary>
    public enum MeteringEnum
    {
        /// <summary>
        /// 等待计量
        /// </summary>
        WaitMetering = 0,

        /// <summary>
        /// 正在计量
        /// </summary>
        Metering = 1,

        /// <summary>
        /// 计量完成
        /// </summary>
        MeteringComplete = 2
    }
}
