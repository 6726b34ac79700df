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
        DischargedComplete = 5,
        // 称量线与小料站通讯使用的名称（按数值与上面的状态对应）
        Ready = AwaitProducted,
        Confirmation = AwaitProducted,
        Production = InTheMeasurement,
        Discharge = MeteringComplete,
        AwaitDischarge = AwaitDischarged,
        Done = DischargedComplete,
        /// <summary>
        /// 已下发小料站（称量线）
        /// </summary>
        OrderDown = 6,
        /// <summary>
        /// 小料称量中（称量线）
        /// </summary>
        Weigh = 7,
        现场需用无料 = 8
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
        DischargingComplete = 5,
        // 小料站与称量线使用的名称（按数值与上面的状态对应）
        Idle = Default,
        Normal = Default,
        Ready = WaitMetering,
        Downloading = Metering,
        Complete = MeteringComplete,
        TaskComplete = MeteringComplete,
        BeforeDischarging = WaitDischarging,
        AfterDischarging = DischargingComplete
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
