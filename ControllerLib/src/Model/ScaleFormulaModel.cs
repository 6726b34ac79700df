using System.Collections.Generic;
using ControllerLib.Business.Enum;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 工单中一台秤的配方
    /// </summary>
    public class ScaleFormulaModel
    {
        /// <summary>
        /// 秤类型
        /// </summary>
        public ScaleTypeEnum ScaleType { get; set; }
        /// <summary>
        /// 配方批次
        /// </summary>
        public int Batch { get; set; }
        /// <summary>
        /// 当前批次
        /// </summary>
        public int CurrentBatch { get; set; }
        /// <summary>
        /// 目标批数
        /// </summary>
        public int TargetBatch { get; set; }
        /// <summary>
        /// 按段配方
        /// </summary>
        public List<SectionFormulaModel> SectionFormulaModels { get; set; }
        /// <summary>
        /// 小料秤明细（与段中的明细为同一对象）
        /// </summary>
        public List<FormulaDetailModel> SmallFormulaDetailModels { get; set; }
    }
}
