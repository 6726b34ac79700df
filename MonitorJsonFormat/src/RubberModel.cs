/*
 * Holds material check data for a batch: a list of per-material plan and actual values plus the
 * current batch and section. Neither class raises change notifications, so a bound view keeps the
 * values it read at binding time.
 */
using System;
using System.Collections.Generic;

namespace MonitorJsonFormat
{
    /// <summary>
    /// rubberMaterials starts null, since the property has no initializer; a list must be assigned
    /// before items are added.
    /// </summary>
    public class RubberModel
    {
        /// <summary>
        /// 物料核对数据
        /// </summary>
        public List<RubberMaterial> rubberMaterials { get; set; }

        /// <summary>
        /// 从状态字取得当前胶
        /// </summary>
        public int CurrentBatch { get; set; }

        /// <summary>
        /// 从状态字取得当前段
        /// </summary>                          
        public int CurrentSection { get; set; }

    }

    /// <summary>
    /// 物料核对数据模型
    /// </summary>  
    public class RubberMaterial
    {
        /// <summary>
        /// 物料代码
        /// </summary>
        public string MaterialNo { get; set; }

        /// <summary>
        /// 计划值
        /// </summary>
        public string PlanValue { get; set; }

        /// <summary>
        /// 实际值
        /// </summary>
        public string ActualValue { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int MeteringState { get; set; }

        /// <summary>
        /// The public field and the property share the value, so writing either changes what
        /// FeedingStep returns.
        /// </summary>
        public Int32 _FeedingStep = 0;
        public Int32 FeedingStep
        {
            get
            {
                return _FeedingStep;
            }
            set
            {
                _FeedingStep = value;
            }
        }

        /// <summary>
        /// Starts as an empty string, so Barcode is not null unless null is assigned.
        /// </summary>
        public string _Barcode = System.String.Empty;
        /// <summary>
        /// 进仓条码
        /// </summary>
        public string Barcode
        {
            get
            {
                return _Barcode;
            }
            set
            {
                _Barcode = value;
            }
        }
    }
}
