namespace CommonControl
{
    /// <summary>
    /// 机台按钮运行状态枚举(MachineAttribute.SystemButtonRun / MixerButtonRun)
    /// </summary>
    public enum SRunEnum
    {
        /// <summary>
        /// 未知
        /// </summary>
        未知 = 0,
        /// <summary>
        /// 手动
        /// </summary>
        手动 = 1,
        /// <summary>
        /// 启动
        /// </summary>
        Start = 2,
        /// <summary>
        /// 运行中
        /// </summary>
        Running = 3
    }
}
