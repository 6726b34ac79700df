namespace ControllerModel
{
    /// <summary>
    /// 称量记录：一种物料一次称量
    /// </summary>
    public class WeighingRecordModel
    {
        public string WorkOrderNo { get; set; }
        public int Batch { get; set; }
        /// <summary>
        /// 步序（段）
        /// </summary>
        public int StepNo { get; set; }
        public int AreaNo { get; set; }
        public int BucketNo { get; set; }
        public int ChannelNo { get; set; }
        public string MaterialNo { get; set; }
        /// <summary>
        /// 秤号，"0" 为胶料秤
        /// </summary>
        public string ScaleNo { get; set; }
        /// <summary>
        /// 称量值
        /// </summary>
        public double WeighingValue { get; set; }
        /// <summary>
        /// 开始时间 yyyy-MM-dd HH:mm:ss.fff
        /// </summary>
        public string StartTime { get; set; }
        public int HighSpeedTime { get; set; }
        public int LowSpeedTime { get; set; }
        public string OperatorID { get; set; }
    }
}
