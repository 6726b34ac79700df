using System;

namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 配料秤类型
    /// </summary>
    public enum ScaleTypeEnum
    {
        /// <summary>
        /// 胶料秤
        /// </summary>
        RubberScale = 0,

        /// <summary>
        /// 主秤
        /// </summary>
        HostScale = 1,

        /// <summary>
        /// 副秤
        /// </summary>
        DeputyScale = 2,

        /// <summary>
        /// 液料秤
        /// </summary>
        LiquidScale = 3,

        /// <summary>
        /// 色母秤
        /// </summary>
        ColorMstScale = 4,

        /// <summary>
        /// 小秤01
        /// </summary>
        Small_01 = 5,

        /// <summary>
        /// 小秤02
        /// </summary>
        Small_02 = 6
    }
}
