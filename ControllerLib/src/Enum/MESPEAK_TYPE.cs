namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 密炼机批次完成后 PC 写入的下一批旗标（NextFlag 组）；0 为复位（无旗标）
    /// </summary>
    public enum MESPEAK_TYPE
    {
        /// <summary>
        /// 工单未完，继续下一批
        /// </summary>
        CANCEL_PEAK = 1,

        /// <summary>
        /// 工单结束
        /// </summary>
        END_PEAK = 2
    }
}
