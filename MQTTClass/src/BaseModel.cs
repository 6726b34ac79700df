using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MQTTClass
{
    /// <summary>
    /// MFormulaDetail 单个配方详情
    /// </summary> 
    [Serializable]
    public class MFormulaDetail : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Only MeteringEnum raises PropertyChanged. Every other property is a plain auto property,
        /// so a bound view sees changes to MeteringEnum alone.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)//定义一个属性变更的通知 方法  
        {
            if (PropertyChanged != null)//判断事件处理程序不为空   
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));//引发事件，返回属性变更的名字
        }
        /// <summary>
        /// 排序
        /// </summary>
        public Int64 DenseRank { get; set; }

        /// <summary>
        /// 订货单位
        /// </summary>
        public string BU_Code { get; set; }

        /// <summary>
        /// LineNo	线别
        /// </summary>
        public string LineNo { get; set; }

        /// <summary>
        /// 投料单号
        /// </summary>
        public string WorkOrderNo { get; set; }

        /// <summary>
        /// FormulaNo	配方代码
        /// </summary>
        public string FormulaNo { get; set; }

        /// <summary>
        /// FormulaName	配方名称
        /// </summary>
        public string FormulaName { get; set; }

        /// <summary>
        /// 预测的批数
        /// </summary>
        public Int32 Batch { get; set; }

        /// <summary>
        /// 当前批数标记
        /// </summary>
        public Int32 CurrentBatch { get; set; }

        /// <summary>
        /// 起始批数
        /// </summary>
        public Int32 StartBatch { get; set; }

        /// <summary>
        /// FormulaType	配方类型
        /// </summary>
        public string FormulaType { get; set; }

        /// <summary>
        /// AreaNo	区域号
        /// </summary>
        public Int32 AreaNo { get; set; }

        /// <summary>
        /// ConduitNo	导管/第几个粉槽计量
        /// </summary>
        public string ConduitNo { get; set; }

        /// <summary>
        /// ConduitNo	导管/第几个粉槽计量转化成数字 用于排序计算的辅助
        /// </summary>
        public Int32 ConduitNoSort { get; set; }

        /// <summary>
        /// BarrelNo	机筒号 通过绑定的进料桶号 /第几个料桶号计量
        /// </summary>
        public Int32 BarrelNo { get; set; }

        /// <summary>
        /// BucketNo	桶号
        /// </summary>
        public string BucketNo { get; set; }

        /// <summary>
        /// BucketGroupNo	桶组合号
        /// </summary>
        public string BucketGroupNo { get; set; }

        /// <summary>
        /// 计量说明的排序数字
        /// </summary>
        public Int32 Section { get; set; }

        /// <summary>
        /// MaterialNo	物料编码
        /// </summary>
        public string MaterialNo { get; set; }

        /// <summary>
        /// MaterialName	物料名称
        /// </summary>
        public string MaterialName { get; set; }

        /// <summary>
        /// 数据类型( 微量组份/主料/补加需求(要运算出来) /黑料 )
        /// 微量组份需要完成所有 
        /// </summary>
        public string MaterialType { get; set; }

        /// <summary>
        /// SetValue	设定值
        /// </summary>
        public decimal SetValue { get; set; }

        /// <summary>
        /// OriginalWeight	原投料重
        /// </summary>
        public decimal OriginalWeight { get; set; }

        /// <summary>
        /// 速度
        /// </summary>
        public decimal Speed { get; set; }

        /// <summary>
        /// Drop	落差
        /// </summary>
        public decimal Drop { get; set; }

        /// <summary>
        /// StopValue	
        /// </summary>
        public decimal StopValue { get; set; }

        /// <summary>
        /// OverproofUp
        /// </summary>
        public decimal OverproofUp { get; set; }

        /// <summary>
        /// OverproofDown
        /// </summary>
        public decimal OverproofDown { get; set; }

        /// <summary>
        /// Inch	点动值
        /// </summary>
        public decimal Inch { get; set; }

        /// <summary>
        /// Interval	间隔时间
        /// </summary>
        public Int32 Interval { get; set; }

        /// <summary>
        /// WeighingSequenceNo	顺序号
        /// </summary>
        public string WeighingSequenceNo { get; set; }

        /// <summary>
        /// Sequence	几次计量
        /// </summary>
        public Int64 Sequence { get; set; }

        /// <summary>
        /// Starts at 0. The setter raises PropertyChanged on every assignment, even when the value
        /// is the same.
        /// </summary>
        private int _MeteringEnum = 0;
        public Int32 MeteringEnum
        {
            get { return _MeteringEnum; }
            set
            {
                _MeteringEnum = value; OnPropertyChanged("MeteringEnum");
            }
        }

        /// <summary>
        /// ActualValue	实际值
        /// </summary>
        public decimal ActualValue { get; set; }

        /// <summary>
        /// StartTime	开始计量时间
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// 高速计量时间
        /// </summary>
        public Int32 HighSpeedTime { get; set; }

        /// <summary>
        /// 低速计量时间
        /// </summary>
        public Int32 LowSpeedTime { get; set; }

        /// <summary>
        /// Barcode 条码
        /// </summary>
        public string Barcode { get; set; }
        /// <summary>
        /// dispose
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// 工单
    /// </summary>
    [Serializable]
    public class MWorkOrder : INotifyPropertyChanged, IDisposable//称量线工单
    {
        /// <summary>
        /// LineWoBatch is the only property of the work order that raises PropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)//定义一个属性变更的通知 方法  
        {
            if (PropertyChanged != null)//判断事件处理程序不为空   
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));//引发事件，返回属性变更的名字
        }
        /// <summary>
        /// 工单号 每次投料需要从PLC读数值  获取新单号
        /// </summary>
        public string WorkOrderNo { get; set; }

        /// <summary>
        /// 线体
        /// </summary>
        public Int32 LineNo { get; set; }

        /// <summary>
        /// 批数
        /// </summary>
        public Int32 Batch { get; set; }

        /// <summary>
        /// 由 {线体}_{批数} 组成的线体集合批数
        /// 与工单绑定
        /// </summary>
        private string _LineWoBatch = "";
        public string LineWoBatch
        {
            get
            {
                return _LineWoBatch;
            }
            set
            {
                // The setter has no equality check, so assigning the same text still notifies.
                _LineWoBatch = value;
                OnPropertyChanged("LineWoBatch");
            }
        }

        /// <summary>
        /// 配方代码
        /// </summary>
        public String FormulaCode { get; set; }


        /// <summary>
        /// 配方详情 
        /// </summary>
        public String FormualDetails { get; set; }


        /// <summary>
        /// 含有按顺序的秤集合， 
        /// 秤的称量数 和 配方具体数据由 秤对象维护 向配方容器添加项时 要按照降序插入， 降低自动计量时的搜索遍历复杂度
        /// </summary>
        public List<MScale> ListScales { get; set; }

        /// <summary>
        /// 工单状态
        /// </summary>
        public WorkOrderStateEnum WoState { get; set; }

        /// <summary>
        /// 绑定 投料口
        /// </summary>
        public Int32 DischargeLineNo { get; set; }

        /// <summary>
        /// 握手信号
        /// </summary>
        public Handshake H_Operation { get; set; }
        /// <summary>
        /// dispose
        /// </summary>
        public void Dispose()
        {
            // Dispose releases nothing. It resets the order to an empty order in the
            // AwaitProducted state so the object can be reused.
            WoState = WorkOrderStateEnum.AwaitProducted;
            // A new list replaces the old one rather than clearing it, so code still holding the
            // old list keeps its scales.
            ListScales = new List<MScale>();
            FormualDetails = "";
            FormulaCode = "";
            WorkOrderNo = "";
            LineNo = 0;
            Batch = 0;
            DischargeLineNo = 0;
            // H_Operation is not touched, so the handshake flags and any HandshakeComplete
            // subscribers survive the reset.
            LineWoBatch = "";
        }
    }


    /// <summary>
    /// 单个秤线
    /// </summary>
    [Serializable]
    public class MScale : IDisposable
    {
        /// <summary>
        /// 秤号
        /// </summary>
        public Int32 ScaleNo { get; set; }

        /// <summary>
        /// 同一工单下的配方详情集合
        /// </summary>
        public List<MFormulaDetail> ListFormulaDetails { get; set; }

        /// <summary>
        /// 秤线 配方详情集合的 综合状态
        /// </summary>
        public ScaleStateEnum ScaleState { get; set; }
        /// <summary>
        /// dispose
        /// </summary>
        public void Dispose()
        {
        }
    }
}
