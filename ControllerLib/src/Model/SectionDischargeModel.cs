/*
 * Describes the discharge of one section: the work order, formula and batch it belongs to, the
 * section's discharge state, a remote call flag, and the scales taking part, each with its own
 * ready and done signals.
 */
using System.Collections.Generic;
using ControllerLib.Business.Enum;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 一段的排料：参与的各秤与排料状态
    /// </summary>
    public class SectionDischargeModel
    {
        public string WorkOrderNo { get; set; }
        public string FormulaNo { get; set; }
        public int Batch { get; set; }
        public int CurrentBatch { get; set; }
        /// <summary>
        /// 段
        /// </summary>
        public int Section { get; set; }
        /// <summary>
        /// 段排料状态
        /// </summary>
        public SectionDischargeEnum SectionDischargeStatus { get; set; }
        /// <summary>
        /// 远端叫料
        /// </summary>
        public bool RemoteCall { get; set; }
        /// <summary>
        /// 参与排料的秤
        /// </summary>
        public List<ScaleDischargeModel> ScaleDischarges { get; set; }
    }
}
