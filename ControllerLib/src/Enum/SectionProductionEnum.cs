using System;

namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// Section production measuring state, numbered 0 waiting, 1 measuring, 2 complete.
    /// </summary>
    public enum SectionProductionEnum
    {
        /// <summary>
        /// 等待测量
        /// </summary>
        WaitingMeasuring = 0,

        /// <summary>
        /// 正在测量
        /// </summary>
        InMeasurement = 1,

        /// <summary>
        /// 测量完成
        /// </summary>
        Complete = 2,
    }
}
