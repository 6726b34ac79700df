/*
 * Carries the live state of one mixing process for a monitor view: the work order and formula,
 * batch counters, the current step's values and their measured counterparts, PID gains, end
 * condition and speed mode. Every property with a backing field raises PropertyChanged on each
 * assignment without comparing to the old value, while auto-properties such as OrderRank, StepNo,
 * Condition, UpTime and DownTime never notify. Dispose walks the public properties by reflection
 * and clears the bool, string, decimal and int ones through their setters, so bound views see each
 * reset.
 */
using System;
using System.ComponentModel;

namespace MonitorJsonFormat
{
    public class MixerProcessModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public delegate void IntChangeEventArgs(int OldValue, int Value);
        public event IntChangeEventArgs IntValueChange;
        /// <summary>
        /// Private, so only this class's own setters raise PropertyChanged; the name passed must
        /// match the property name for a binding to pick it up.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Any exception from a setter or from SetValue stops the loop, leaving the properties
        /// after it uncleared, and is rethrown to the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // GetType returns the runtime type, so public properties of a subclass are cleared
                // by the same rules.
                Type type = this.GetType();
                var properties = type.GetProperties();

                foreach (System.Reflection.PropertyInfo property in properties)
                {
                    // Types are matched by full name and others are skipped: OrderRankTimeSpan,
                    // StartTime, EndTime and ArrDischargeScale keep their values. The int case
                    // also covers auto-properties OrderRank, StepNo, Type, Condition and
                    // TippingBucketTime, decimal covers DownTime, UpTime and the rotating-speed
                    // bounds, and IsLowMixer is the only bool.
                    if (property.PropertyType.FullName == typeof(bool).FullName)
                        property.SetValue(this, false, null);
                    else if (property.PropertyType.FullName == typeof(string).FullName)
                        property.SetValue(this, "", null);
                    else if (property.PropertyType.FullName == typeof(decimal).FullName)
                        property.SetValue(this, 0M, null);
                    else if (property.PropertyType.FullName == typeof(int).FullName)
                        property.SetValue(this, 0, null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// 排胶到系统的剩余时间
        /// </summary>
        public TimeSpan OrderRankTimeSpan { get; set; }


        /// <summary>
        /// 排序
        /// </summary>
        public int OrderRank { get; set; }

        /// <summary>
        /// 生产令号
        /// </summary>
        private string _WorkOrderNo = "";
        /// <summary>
        /// 配方名
        /// </summary>"
        private string _FormulaNo = "";
        /// <summary>
        /// 配方名称
        /// </summary>
        private string _FormulaName = "";
        /// <summary>
        /// 生产总胶数
        /// </summary>
        private Int32 _Batch = 0;
        /// <summary>
        /// 已完成胶数
        /// </summary>
        private Int32 _FinishBatch = 0;
        /// <summary>
        /// 正常炼胶时其实同已完成，炼标准胶为本车已炼1/3种炼
        /// </summary>
        private Int32 _CurrentBatch = 0;
        /// <summary>
        /// 步骤号
        /// </summary>
        private Int32 _SN = 0;

        /// <summary>
        /// 混炼过程中当前步骤执行的路线号
        /// </summary>
        public int StepNo { get; set; }

        public string WorkOrderNo
        {
            get
            {
                return _WorkOrderNo;
            }
            set
            {
                // No value check: null is stored as is and replaces the empty string the property
                // starts with.
                _WorkOrderNo = value;
                OnPropertyChanged("WorkOrderNo");
            }
        }
        /// <summary>
        /// FormulaNo and FormulaName are set separately; both start empty and Dispose clears both
        /// to empty strings.
        /// </summary>
        public string FormulaNo
        {
            get
            {
                return _FormulaNo;
            }
            set
            {
                _FormulaNo = value;
                OnPropertyChanged("FormulaNo");
            }
        }
        public string FormulaName
        {
            get
            {
                return _FormulaName;
            }
            set
            {
                _FormulaName = value;
                OnPropertyChanged("FormulaName");
            }
        }
        /// <summary>
        /// Total batches planned; nothing here checks it against FinishBatch or CurrentBatch, so
        /// FinishBatch can exceed Batch if such values are assigned.
        /// </summary>
        public Int32 Batch
        {
            get
            {
                return _Batch;
            }
            set
            {
                _Batch = value;
                OnPropertyChanged("Batch");
            }
        }
        /// <summary>
        /// Counted separately from CurrentBatch; per the field comment they match in normal mixing,
        /// but the class never copies one into the other.
        /// </summary>
        public Int32 FinishBatch
        {
            get
            {
                return _FinishBatch;
            }
            set
            {
                _FinishBatch = value;
                OnPropertyChanged("FinishBatch");
            }
        }
        public Int32 CurrentBatch
        {
            get
            {
                return _CurrentBatch;
            }
            set
            {
                _CurrentBatch = value;
                OnPropertyChanged("CurrentBatch");
            }
        }
        /// <summary>
        /// Independent of StepNo, which is an auto-property and does not notify, so a view bound to
        /// StepNo does not refresh when it changes.
        /// </summary>
        public Int32 SN
        {
            get
            {
                return _SN;
            }
            set
            {
                _SN = value;
                OnPropertyChanged("SN");
            }
        }
        /// <summary>
        /// 工艺配置代码
        /// </summary>
        public string ConfigCode { get; set; }

        /// <summary>
        /// 填充因素
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 混炼时间
        /// </summary>
        private decimal _MixingTime = 0;
        /// <summary>
        /// 转温补偿
        /// </summary>
        private decimal _Temperature = 0;

        /// <summary>
        /// 混炼速度
        /// </summary>
        private decimal _Speed = 0;
        /// <summary>
        /// 传压力补偿
        /// </summary>
        private decimal _Pressure = 0;

        /// <summary>
        /// 功率
        /// </summary>
        private decimal _Current = 0;

        /// <summary>
        /// MixingTime, Temperature, Speed, Pressure and Current each have a counterpart prefixed
        /// Actual below, and ActualPower is a sixth measured value with no unprefixed partner; each
        /// notifies under its own name.
        /// </summary>
        public decimal MixingTime
        {
            get
            {
                return _MixingTime;
            }
            set
            {
                _MixingTime = value;
                OnPropertyChanged("MixingTime");
            }
        }
        public decimal Temperature
        {
            get
            {
                return _Temperature;
            }
            set
            {
                _Temperature = value;
                OnPropertyChanged("Temperature");
            }
        }
        public decimal Speed
        {
            get
            {
                return _Speed;
            }
            set
            {
                _Speed = value;
                OnPropertyChanged("Speed");
            }
        }
        public decimal Pressure
        {
            get
            {
                return _Pressure;
            }
            set
            {
                _Pressure = value;
                OnPropertyChanged("Pressure");
            }
        }
        public decimal Current
        {
            get
            {
                return _Current;
            }
            set
            {
                _Current = value;
                OnPropertyChanged("Current");
            }
        }
        /// <summary>
        /// 混炼时间
        /// </summary>
        private decimal _ActualMixingTime = 0;
        /// <summary>
        /// 转温补偿
        /// </summary>
        private decimal _ActualTemperature = 0;

        /// <summary>
        /// 混炼速度
        /// </summary>
        private decimal _ActualSpeed = 0;
        /// <summary>
        /// 传压力补偿
        /// </summary>
        private decimal _ActualPressure = 0;

        /// <summary>
        /// 功率
        /// </summary>
        private decimal _ActualPower = 0;

        /// <summary>
        /// 电流
        /// </summary>
        private decimal _ActualCurrent = 0;

        /// <summary>
        /// Stored exactly as given, with no scaling, rounding or range check, so negative readings
        /// pass through unchanged.
        /// </summary>
        public decimal ActualMixingTime
        {
            get
            {
                return _ActualMixingTime;
            }
            set
            {
                _ActualMixingTime = value;
                OnPropertyChanged("ActualMixingTime");
            }
        }
        public decimal ActualTemperature
        {
            get
            {
                return _ActualTemperature;
            }
            set
            {
                _ActualTemperature = value;
                OnPropertyChanged("ActualTemperature");
            }
        }
        public decimal ActualSpeed
        {
            get
            {
                return _ActualSpeed;
            }
            set
            {
                _ActualSpeed = value;
                OnPropertyChanged("ActualSpeed");
            }
        }
        public decimal ActualPressure
        {
            get
            {
                return _ActualPressure;
            }
            set
            {
                _ActualPressure = value;
                OnPropertyChanged("ActualPressure");
            }
        }
        public decimal ActualPower
        {
            get
            {
                return _ActualPower;
            }
            set
            {
                _ActualPower = value;
                OnPropertyChanged("ActualPower");
            }
        }
        public decimal ActualCurrent
        {
            get
            {
                return _ActualCurrent;
            }
            set
            {
                _ActualCurrent = value;
                OnPropertyChanged("ActualCurrent");
            }
        }
        /// <summary>
        /// 计量类型
        /// </summary>
        private int _MeteringEnum = 0;
        /// <summary>
        /// Plain int with no mapping here; any value, including one outside a defined set, is
        /// stored and notified.
        /// </summary>
        public int MeteringEnum
        {
            get
            {
                return _MeteringEnum;
            }
            set
            {
                _MeteringEnum = value;
                OnPropertyChanged("MeteringEnum");
            }
        }
        /// <summary>
        /// 混炼结束条件 0 时间 1 功率 2 阻值
        /// </summary>
        public int Condition { get; set; }

        /// <summary>
        /// 混炼时间
        /// </summary>
        public int TippingBucketTime { get; set; }

        /// <summary>
        /// 提上时间 HL204.12 0.1S
        /// 转速达到上下转子的速度 也就是结束转速
        /// </summary>
        public decimal DownTime { get; set; }


        /// <summary>
        /// 落下时间 HL204.13 0.1S
        /// </summary>
        public decimal UpTime { get; set; }

        /// <summary>
        /// 工艺文字
        /// </summary>
        private string _ProcessMassage = "";

        /// <summary>
        /// WordCode beside this text is a plain auto-property, so a view showing WordCode does not
        /// update when it alone changes.
        /// </summary>
        public string ProcessMassage
        {
            get
            {
                return _ProcessMassage;
            }
            set
            {
                _ProcessMassage = value;
                OnPropertyChanged("ProcessMassage");
            }
        }
        public string WordCode { get; set; }
        /// <summary>
        /// 结束条件文字
        /// </summary>
        private string _ConditionMassage = "";
        /// <summary>
        /// Set independently of the numeric Condition, so nothing here keeps the text and the code
        /// in agreement.
        /// </summary>
        public string ConditionMassage
        {
            get
            {
                return _ConditionMassage;
            }
            set
            {
                _ConditionMassage = value;
                OnPropertyChanged("ConditionMassage");
            }
        }
        public string ConditionWordCode { get; set; }
        /// <summary>
        /// 落料完成刻度
        /// </summary>
        public string DischargeScale { get; set; }

        /// <summary>
        /// PID值
        /// </summary>
        public decimal _P = 0;
        public decimal _I = 0;
        public decimal _D = 0;

        public decimal P
        {
            get
            {
                return _P;
            }
            set
            {
                _P = value;
                OnPropertyChanged("P");
            }
        }
        public decimal I
        {
            get
            {
                return _I;
            }
            set
            {
                _I = value;
                OnPropertyChanged("I");
            }
        }
        public decimal D
        {
            get
            {
                return _D;
            }
            set
            {
                _D = value;
                OnPropertyChanged("D");
            }
        }

        /// <summary>
        /// 最小转速
        /// </summary>
        public decimal MinRotatingSpeed { get; set; }

        /// <summary>
        /// 最大转速
        /// </summary>
        public decimal MaxRotatingSpeed { get; set; }
        /// <summary>
        /// 倒胶方式中落料完成刻度拆分数组
        /// </summary>
        public char[] ArrDischargeScale { get; set; }
        /// <summary>
        /// 低速混炼机
        /// </summary>
        public bool IsLowMixer { get; set; }
        /// <summary>
        /// 高速炼胶机速度 1：高速 2：低速
        /// </summary>
        public Int32 HighLowSpeed
        {
            // Backing field _HighLowSpeed is declared further down, which C# allows; it starts at
            // 0, which is neither of the 1 and 2 codes in the comment.
            get
            {
                return _HighLowSpeed;
            }
            set
            {
                _HighLowSpeed = value;
                OnPropertyChanged("HighLowSpeed");
            }
        }
        /// <summary>
        /// 高速消息文字
        /// </summary>
        private string _HighLowSpeedMassage = "";

        /// <summary>
        /// Set separately from HighLowSpeed, so both must be assigned for the number and its text
        /// to show the same mode.
        /// </summary>
        public string HighLowSpeedMassage
        {
            get
            {
                return _HighLowSpeedMassage;
            }
            set
            {
                _HighLowSpeedMassage = value;
                OnPropertyChanged("HighLowSpeedMassage");
            }
        }
        /// <summary>
        /// 实际电机速度 1：高速 2：低速
        /// </summary>
        public Int32 ActualHighLowSpeed
        {
            // Measured counterpart of HighLowSpeed with the same 1/2 codes; Dispose resets both to
            // 0.
            get
            {
                return _ActualHighLowSpeed;
            }
            set
            {
                _ActualHighLowSpeed = value;
                OnPropertyChanged("ActualHighLowSpeed");
            }
        }
        /// <summary>
        /// Backing fields for the two speed-mode properties above; the int reset in Dispose reaches
        /// them through those setters.
        /// </summary>
        private int _HighLowSpeed = 0;
        private int _ActualHighLowSpeed = 0;

        /// <summary>
        /// DateTime is not matched in Dispose, so StartTime and EndTime keep their values after a
        /// reset; both hold DateTime.MinValue until set.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
