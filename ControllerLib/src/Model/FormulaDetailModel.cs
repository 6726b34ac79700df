using System;
using System.ComponentModel;
using ControllerLib.Business.Enum;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 配方明细：一种物料在某秤某段的设定与实称（界面绑定的值变化时通知）
    /// </summary>
    public class FormulaDetailModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 工厂别
        /// </summary>
        public string BU_Code { get; set; }
        /// <summary>
        /// 产线别
        /// </summary>
        public string LineNo { get; set; }
        /// <summary>
        /// 工单号
        /// </summary>
        public string WorkOrderNo { get; set; }
        /// <summary>
        /// 配方编码
        /// </summary>
        public string FormulaNo { get; set; }
        /// <summary>
        /// 配方名称
        /// </summary>
        public string FormulaName { get; set; }
        /// <summary>
        /// 批数
        /// </summary>
        public int Batch { get; set; }

        private int _CurrentBatch = 0;
        /// <summary>
        /// 当前批次
        /// </summary>
        public int CurrentBatch { get { return _CurrentBatch; } set { _CurrentBatch = value; OnPropertyChanged("CurrentBatch"); } }

        private int _ScaleNo = 0;
        /// <summary>
        /// 秤号（ScaleTypeEnum 的值）
        /// </summary>
        public int ScaleNo { get { return _ScaleNo; } set { _ScaleNo = value; OnPropertyChanged("ScaleNo"); } }

        private int _Section = 0;
        /// <summary>
        /// 段
        /// </summary>
        public int Section { get { return _Section; } set { _Section = value; OnPropertyChanged("Section"); } }

        /// <summary>
        /// 间隔（秒）
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// 步序
        /// </summary>
        public Int64 Sequence { get; set; }

        private string _MaterialNo = "";
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialNo { get { return _MaterialNo; } set { _MaterialNo = value; OnPropertyChanged("MaterialNo"); } }

        /// <summary>
        /// 物料名称
        /// </summary>
        public string MaterialName { get; set; }
        /// <summary>
        /// 物料类别
        /// </summary>
        public string MaterialType { get; set; }

        private decimal _SetValue = decimal.Zero;
        /// <summary>
        /// 设定值
        /// </summary>
        public decimal SetValue { get { return _SetValue; } set { _SetValue = value; OnPropertyChanged("SetValue"); } }

        /// <summary>
        /// 快慢速切换
        /// </summary>
        public decimal Speed { get; set; }
        /// <summary>
        /// 落差
        /// </summary>
        public decimal Drop { get; set; }
        /// <summary>
        /// 停止值
        /// </summary>
        public decimal StopValue { get; set; }
        /// <summary>
        /// 超差上限
        /// </summary>
        public decimal OverproofUp { get; set; }
        /// <summary>
        /// 超差下限
        /// </summary>
        public decimal OverproofDown { get; set; }
        /// <summary>
        /// 点动
        /// </summary>
        public decimal Inch { get; set; }
        /// <summary>
        /// 管道号
        /// </summary>
        public string ConduitNo { get; set; }
        /// <summary>
        /// 通道号
        /// </summary>
        public int ChannelNo { get; set; }
        /// <summary>
        /// 区域号
        /// </summary>
        public int AreaNo { get; set; }
        /// <summary>
        /// 桶号
        /// </summary>
        public int BarrelNo { get; set; }
        /// <summary>
        /// 料桶编号
        /// </summary>
        public string BucketNo { get; set; }
        /// <summary>
        /// 料桶组
        /// </summary>
        public string BucketGroupNo { get; set; }

        private decimal _ActualValue = decimal.Zero;
        /// <summary>
        /// 实称值
        /// </summary>
        public decimal ActualValue { get { return _ActualValue; } set { _ActualValue = value; OnPropertyChanged("ActualValue"); } }

        private MeteringEnum _MeteringEnum = MeteringEnum.WaitMetering;
        /// <summary>
        /// 计量状态
        /// </summary>
        public MeteringEnum MeteringEnum { get { return _MeteringEnum; } set { _MeteringEnum = value; OnPropertyChanged("MeteringEnum"); } }

        /// <summary>
        /// 开始称量时间
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// 快速时间
        /// </summary>
        public int HighSpeedTime { get; set; }
        /// <summary>
        /// 慢速时间
        /// </summary>
        public int LowSpeedTime { get; set; }
    }
}
