using System;

namespace MQTTClass
{
    /// <summary>
    /// 工单状态枚举
    /// </summary>
    [Serializable]
    public enum WorkOrderStateEnum
    {
        /// <summary>
        /// 等待规划
        /// </summary>
        AwaitProducted = 1,
        /// <summary>
        /// 称量中
        /// </summary>
        InTheMeasurement = 2,
        /// <summary>
        /// 称量完成
        /// </summary>
        MeteringComplete = 3,
        /// <summary>
        /// 投料中
        /// </summary>
        AwaitDischarged = 4,
        /// <summary>
        /// 投料完成
        /// </summary>
        DischargedComplete = 5
    }

    /// <summary>
    /// 秤的状态枚举
    /// </summary>
    [Serializable]
    public enum ScaleStateEnum
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default = 0,
        /// <summary>
        /// 等待配方称量
        /// </summary>
        WaitMetering = 1,
        /// <summary>
        /// 无误差计量中
        /// </summary>
        Metering = 2,
        /// <summary>
        /// 配方微量组份称重完成
        /// </summary>
        MeteringComplete = 3,
        /// <summary>
        /// 秤等待可以投料
        /// </summary>
        WaitDischarging = 4,
        /// <summary>
        /// 投料完成
        /// </summary>
        DischargingComplete = 5
    }


    /// <summary>
    /// 秤线运行状态枚举
    /// </summary>
    [Serializable]
    public enum SRunEnum
    {
        /// <summary>
        /// 远程
        /// </summary>
        Auto = 0,
        /// <summary>
        /// 本地
        /// </summary>
        Manual = 1,
        /// <summary>
        /// 就绪
        /// </summary>
        Ready = 2,
        /// <summary>
        /// 称量中
        /// </summary>
        Running = 3,
        /// <summary>
        /// 暂停
        /// </summary>
        Pause = 4,
        /// <summary>
        /// 警告
        /// </summary>
        Error = 5
    }
}
