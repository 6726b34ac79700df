namespace ControllerLib.Business.Component.AttributeNotify
{
    /// <summary>
    /// Settings for one weighing scale. Every option flag starts false, and ScaleNo and
    /// DecimalDigit start at zero until assigned.
    /// </summary>
    public class ScaleSettingType
    {
        /// <summary>
        /// 秤号
        /// </summary>
        public int ScaleNo { get; set; }

        /// <summary>
        /// 完整开启
        /// </summary>
        public bool PL { get; set; } = false;

        /// <summary>
        /// 空开投料方式
        /// </summary>
        public bool BlankingWay { get; set; } = false;

        /// <summary>
        /// 中桶
        /// </summary>
        public bool MiddleBucket { get; set; } = false;

        /// <summary>
        /// 同管路称
        /// </summary>
        public bool SamePipeline { get; set; } = false;

        /// <summary>
        /// 小数位数
        /// </summary>
        public int DecimalDigit { get; set; }
    }
}
