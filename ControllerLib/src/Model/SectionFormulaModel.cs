/*
 * Holds one scale's formula for one section, with its material details and weighing state; Dispose
 * resets the header so the slot reads as free again.
 */
using System;
using System.Collections.Generic;
using ControllerLib.Business.Enum;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 一台秤一段的配方（称量时由 XMLConvert.DeepCopy 复制给磅秤）
    /// </summary>
    public class SectionFormulaModel : IDisposable
    {
        public string WorkOrderNo { get; set; }
        public string FormulaNo { get; set; }
        public string FormulaName { get; set; }
        public int Batch { get; set; }
        public int CurrentBatch { get; set; }
        /// <summary>
        /// 段
        /// </summary>
        public int Section { get; set; }
        /// <summary>
        /// 间隔（秒）
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// 段称量状态
        /// </summary>
        public SectionProductionEnum SectionProductionEnum { get; set; }
        /// <summary>
        /// 物料明细
        /// </summary>
        public List<FormulaDetailModel> FormulaDetailModels { get; set; }

        /// <summary>
        /// 释放：工单号清空、数值清零、状态回到等待称量（磅秤的段位空出）
        /// </summary>
        public void Dispose()
        {
            // Dispose resets only the header fields and the state; FormulaDetailModels is left as
            // it is, so the detail list keeps its items.
            WorkOrderNo = "";
            FormulaNo = "";
            FormulaName = "";
            Batch = 0;
            CurrentBatch = 0;
            Section = 0;
            Interval = 0;
            // WaitingMeasuring marks the section as not yet weighed.
            SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
        }
    }
}
