/*
 * Holds one work order for the controller: a header of bindable properties, plus production flags
 * and per-scale recipe, section-discharge and on-screen detail lists. Each header setter stores
 * its value and then raises PropertyChanged with the property's name, so bound screens refresh.
 * The production members are plain auto-properties and change silently. Dispose does not release
 * anything. It writes blank values back through the public setters, so listeners see each reset,
 * and the lists and subscribers are left in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 工单：表头（界面显示）＋ 各秤配方、各段排料
    /// </summary>
    public class WorkOrderModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised on every header assignment, even when the new value equals the old one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing, so setters work on an
            // object nobody is bound to.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region 表头
        /// <summary>
        /// Starts null, while the other header strings start empty. After Dispose it is empty like
        /// them.
        /// </summary>
        private string _SerialNo;
        /// <summary>
        /// 序号
        /// </summary>
        public string SerialNo { get { return _SerialNo; } set { _SerialNo = value; OnPropertyChanged("SerialNo"); } }

        private string _BU_Code = "";
        /// <summary>
        /// 工厂别
        /// </summary>
        public string BU_Code { get { return _BU_Code; } set { _BU_Code = value; OnPropertyChanged("BU_Code"); } }

        private string _LineNo = "";
        /// <summary>
        /// 产线别
        /// </summary>
        public string LineNo { get { return _LineNo; } set { _LineNo = value; OnPropertyChanged("LineNo"); } }

        private string _WorkOrderNo = "";
        /// <summary>
        /// 工单号
        /// </summary>
        public string WorkOrderNo { get { return _WorkOrderNo; } set { _WorkOrderNo = value; OnPropertyChanged("WorkOrderNo"); } }

        private string _FormulaNo = "";
        /// <summary>
        /// 配方编码
        /// </summary>
        public string FormulaNo { get { return _FormulaNo; } set { _FormulaNo = value; OnPropertyChanged("FormulaNo"); } }

        private string _FormulaName = "";
        /// <summary>
        /// 配方名称
        /// </summary>
        public string FormulaName { get { return _FormulaName; } set { _FormulaName = value; OnPropertyChanged("FormulaName"); } }

        private int _Batch = 0;
        /// <summary>
        /// 配方批次
        /// </summary>
        public int Batch { get { return _Batch; } set { _Batch = value; OnPropertyChanged("Batch"); } }

        /// <summary>
        /// No setter relates TargetBatch to FinishBatch or CurrentBatch, so a finished count above
        /// the target is accepted as written.
        /// </summary>
        private int _TargetBatch = 0;
        /// <summary>
        /// 目标批数
        /// </summary>
        public int TargetBatch { get { return _TargetBatch; } set { _TargetBatch = value; OnPropertyChanged("TargetBatch"); } }

        private int _FinishBatch = 0;
        /// <summary>
        /// 完成批数
        /// </summary>
        public int FinishBatch { get { return _FinishBatch; } set { _FinishBatch = value; OnPropertyChanged("FinishBatch"); } }

        private int _CurrentBatch = 0;
        /// <summary>
        /// 当前批次
        /// </summary>
        public int CurrentBatch { get { return _CurrentBatch; } set { _CurrentBatch = value; OnPropertyChanged("CurrentBatch"); } }

        /// <summary>
        /// Starts at 1. WorkOrderStatus names 2 as Produce, and Dispose writes 0 here.
        /// </summary>
        private int _OrderState = 1;
        /// <summary>
        /// 工单状态（库中 OrderState）
        /// </summary>
        public int OrderState { get { return _OrderState; } set { _OrderState = value; OnPropertyChanged("OrderState"); } }

        /// <summary>
        /// Neither weight setter checks sign or compares FinishWeight with OrderWeight.
        /// </summary>
        private decimal _OrderWeight = decimal.Zero;
        /// <summary>
        /// 工单重量
        /// </summary>
        public decimal OrderWeight { get { return _OrderWeight; } set { _OrderWeight = value; OnPropertyChanged("OrderWeight"); } }

        private decimal _FinishWeight = decimal.Zero;
        /// <summary>
        /// 完成重量
        /// </summary>
        public decimal FinishWeight { get { return _FinishWeight; } set { _FinishWeight = value; OnPropertyChanged("FinishWeight"); } }
        #endregion

        #region 生产
        /// <summary>
        /// 已叫料
        /// </summary>
        public bool Call { get; set; }
        /// <summary>
        /// 工单生产状态
        /// </summary>
        public WorkOrderProductionEnum WorkOrderProductionEnum { get; set; }
        /// <summary>
        /// 小料站工单状态
        /// </summary>
        public MQTTClass.WorkOrderStateEnum WoState { get; set; }
        /// <summary>
        /// 主秤配方（小料秤除外）
        /// </summary>
        public List<ScaleFormulaModel> ScaleFormulaModels { get; set; }
        /// <summary>
        /// 小料秤配方
        /// </summary>
        public List<ScaleFormulaModel> SmallFormulaModels { get; set; }
        /// <summary>
        /// 按段排料
        /// </summary>
        public List<SectionDischargeModel> SectionDischarges { get; set; }
        /// <summary>
        /// 当前批次配方明细（界面）
        /// </summary>
        public AsyncObservableCollection<FormulaDetailModel> FormulaDetailModels { get; set; }
        /// <summary>
        /// 当前批次小料明细（界面）
        /// </summary>
        public AsyncObservableCollection<FormulaDetailModel> SmallFormulaDetailModels { get; set; }
        #endregion

        /// <summary>
        /// 表头复位：bool、string、decimal、int 属性经 setter 清零，集合保留
        /// </summary>
        public void Dispose()
        {
            // Reflection walks every public property, so a new bool, string, decimal or int
            // property added later is reset too. For example, Call becomes false, but
            // WorkOrderProductionEnum, WoState and the four lists keep their values, because their
            // types match no branch.
            foreach (var item in GetType().GetProperties())
            {
                // The checks compare exact types, so an enum with an int underlying type, or a
                // nullable int, is not treated as int and is skipped.
                if (item.PropertyType == typeof(bool))
                    item.SetValue(this, false);
                else if (item.PropertyType == typeof(string))
                    item.SetValue(this, "");
                else if (item.PropertyType == typeof(decimal))
                    item.SetValue(this, decimal.Zero);
                else if (item.PropertyType == typeof(int))
                    item.SetValue(this, 0);
            }
        }
    }
}
