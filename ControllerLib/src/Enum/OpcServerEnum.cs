using System;

namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// OPC服务类型
    /// </summary>
    public enum OpcServerEnum
    {
        /// <summary>
        /// 密炼开关信号
        /// </summary>
        HighMixer = 20,

        /// <summary>
        /// 通用设备的子称开关信号
        /// </summary>
        SubScale = 80,

        /// <summary>
        /// 通用设备的小秤开关信号
        /// </summary>
        SmallScale = 90
    }
}
