/*
 * Represents one weighing scale for monitoring: its configuration flags, set and accumulated
 * values, current weights in the scale and its receiving hopper, discharge, fan and valve signals,
 * and the tank and material now being weighed. The bool and double setters raise PropertyChanged
 * only when the value differs, the string setters raise on every assignment, and ScaleType never
 * notifies. Dispose resets all but ScaleType by reflection, so the scale keeps its kind across a
 * reset.
 */
using System;
using System.ComponentModel;

namespace MonitorJsonFormat
{
    public class ScaleAttribute : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public delegate void ValueChangeEventArgs(string propertyName, object Value);

        /// <summary>
        /// Protected so a derived scale can notify for its own properties; a no-op while nothing is
        /// subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event ValueChangeEventArgs ValueChange;

        /// <summary>
        /// 秤的类型(类型的定义参考    MonitorEnum  中的定义)
        /// </summary>
        public int ScaleType { get; set; }

        #region 增加是否是中转头和是否合用秤的属性 20180521
        /// <summary>
        /// 进料与出料，true为进料
        /// </summary>
        private bool _PORL = true;
        /// <summary>
        /// 是否是中转秤
        /// </summary>
        private bool _IsMiddleScale = false;
        /// <summary>
        /// 出料方式
        /// </summary>
        private bool _BlankingWay = false;
        /// <summary>
        /// 是否同一管路
        /// </summary>
        private bool _SamePipeline = false;
        /// <summary>
        /// 抽吸要求
        /// </summary>
        private bool _BucketAsking = false;
        #endregion
        #region 中转添加 20180518
        /// <summary>
        /// 设定值
        /// </summary>
        private double _SetValue = 0d;
        /// <summary>
        /// 累计值
        /// </summary>
        private double _TotalMeteringValue = 0d;
        /// <summary>
        /// 当前胶重
        /// </summary>
        private double _ScaleValue = 0.0d;
        #endregion
        /// <summary>
        /// 接料斗里物料的实际值
        /// </summary>
        private double _MiddleScaleValue = 0.0d;

        /// <summary>
        /// 将接料斗值归零后记录数
        /// </summary>
        private double _MiddleScaleZero = 0.0d;

        /// <summary>
        /// 出料信号
        /// </summary>
        private bool _Discharge = false;

        /// <summary>
        /// 接料斗出料信号
        /// </summary>
        private bool _MiddleDischarge = false;

        /// <summary>
        /// 风机运行
        /// </summary>
        private bool _FanRun = false;

        /// <summary>
        /// 落料气缸
        /// </summary>
        private bool _DischargeValve = false;

        /// <summary>
        /// 接料斗落料气缸
        /// </summary>
        private bool _MiddleDischargeValve = false;

        /// <summary>
        /// 当前称中的物料料仓号
        /// </summary>
        private string _TankNo = "";

        /// <summary>
        /// 当前炼胶机称中的物料代码
        /// </summary>
        private string _MaterialNo = "";


        /// <summary>
        /// 当前炼胶机称中的物料名称
        /// </summary>
        private string _MaterialName = "";


        /// <summary>
        /// 物料料仓信号
        /// </summary>
        private bool _ScaleWeighing = false;

        /// <summary>
        /// 物料料仓报警信号
        /// </summary>
        private bool _ScaleAlarm = false;


        /// <summary>
        /// 物料料仓的实际值
        /// </summary>
        private double _WeighingValue = 0.0d;

        /// <summary>
        /// 高料位
        /// </summary>
        private bool _HighLevel = false;

        /// <summary>
        /// Clears values through the setters so bound screens update. Each bool that was true and
        /// each double that was not 0 raises PropertyChanged, and the three strings always raise.
        /// </summary>
        public void Dispose()
        {
            // Any exception thrown by a setter ends the loop, leaving later properties as they
            // were, and is rethrown to the caller.
            try
            {
                // Reflection over the runtime type also reaches public properties a subclass adds,
                // applying the same type rules to them.
                Type type = this.GetType();
                var properties = type.GetProperties();

                foreach (System.Reflection.PropertyInfo property in properties)
                {
                    // ScaleType is compared by name and left out, so a disposed instance keeps its
                    // scale type; renaming that property would bring it into the reset.
                    if (property.Name != "ScaleType")
                    {
                        // Bool, string, decimal, int and double are matched, and no property here
                        // besides the skipped ScaleType is int or decimal. PORL ends false instead
                        // of its initial true.
                        if (property.PropertyType.FullName == typeof(bool).FullName)
                            property.SetValue(this, false, null);
                        else if (property.PropertyType.FullName == typeof(string).FullName)
                            property.SetValue(this, "", null);
                        else if (property.PropertyType.FullName == typeof(decimal).FullName)
                            property.SetValue(this, 0M, null);
                        else if (property.PropertyType.FullName == typeof(int).FullName)
                            property.SetValue(this, 0, null);
                        else if (property.PropertyType.FullName == typeof(double).FullName)
                            property.SetValue(this, 0d, null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #region 增加是否是中转头和是否合用秤的属性 20180521
        /// <summary>
        ///  进料与出料，true为进料
        /// </summary>
        public bool PORL
        {
            get
            {
                return _PORL;
            }
            set
            {
                // Notifies only on a real change; a Dispose that turns it false raises "PORL"
                // once, and a second Dispose raises nothing for it.
                if (_PORL != value)
                {
                    this._PORL = value;
                    // The notification comes after the field is updated, so a handler reading the
                    // property sees the new value.
                    OnPropertyChanged("PORL");
                }
            }
        }
        /// <summary>
        /// 是否是中转秤
        /// </summary>
        public bool IsMiddleScale
        {
            get
            {
                return _IsMiddleScale;
            }
            set
            {
                // Flags in this region use the same compare-then-notify setter, so rewriting an
                // unchanged flag on every update produces no events.
                if (_IsMiddleScale != value)
                {
                    this._IsMiddleScale = value;
                    OnPropertyChanged("IsMiddleScale");
                }
            }
        }
        /// <summary>
        /// 出料方式
        /// </summary>
        public bool BlankingWay
        {
            get
            {
                return _BlankingWay;
            }
            set
            {
                // Starts false; a true written once is kept until something writes false,
                // including Dispose.
                if (_BlankingWay != value)
                {
                    this._BlankingWay = value;
                    OnPropertyChanged("BlankingWay");
                }
            }
        }
        /// <summary>
        /// 是否同一管路
        /// </summary>
        public bool SamePipeline
        {
            get
            {
                return _SamePipeline;
            }
            set
            {
                // Flags are independent: nothing here ties SamePipeline or BlankingWay to
                // IsMiddleScale or PORL.
                if (_SamePipeline != value)
                {
                    this._SamePipeline = value;
                    OnPropertyChanged("SamePipeline");
                }
            }
        }
        /// <summary>
        /// 抽吸要求
        /// </summary>
        public bool BucketAsking
        {
            get
            {
                return _BucketAsking;
            }
            set
            {
                // Each flag notifies under its own property name, which is the string a binding or
                // handler must match.
                if (_BucketAsking != value)
                {
                    this._BucketAsking = value;
                    OnPropertyChanged("BucketAsking");
                }
            }
        }
        #endregion
        #region 中转添加 20180518
        /// <summary>
        /// 设定值
        /// </summary>
        public double SetValue
        {
            get
            {
                return _SetValue;
            }
            set
            {
                // Doubles are compared with exact inequality, so 10.0 then 10.0 stays silent but
                // 10.0 then 10.000001 notifies; NaN never equals itself, so assigning NaN notifies
                // every time.
                if (_SetValue != value)
                {
                    this._SetValue = value;
                    OnPropertyChanged("SetValue");
                }
            }
        }
        /// <summary>
        /// 累计值
        /// </summary>
        public double TotalMeteringValue
        {
            get
            {
                return _TotalMeteringValue;
            }
            set
            {
                // Stored as given; no relation to SetValue or ScaleValue is computed or enforced
                // here, so any accumulation happens in the caller.
                if (_TotalMeteringValue != value)
                {
                    this._TotalMeteringValue = value;
                    OnPropertyChanged("TotalMeteringValue");
                }
            }
        }
        /// <summary>
        /// 当前实际值*主称撤衡时，油变含炭量，其余称中的当前值
        /// </summary>
        public double ScaleValue
        {
            get
            {
                return _ScaleValue;
            }
            set
            {
                // Example: a reading that moves 0 to 25.5 to 25.5 raises "ScaleValue" once, and a
                // later write of 0 raises it again.
                if (_ScaleValue != value)
                {
                    this._ScaleValue = value;
                    OnPropertyChanged("ScaleValue");
                }
            }
        }
        #endregion
        /// <summary>
        /// 接料斗里物料的实际值
        /// </summary>
        public double MiddleScaleValue
        {
            get
            {
                return _MiddleScaleValue;
            }
            set
            {
                // Hopper weight kept apart from ScaleValue; each notifies under its own name, so
                // views can track scale and hopper separately.
                if (_MiddleScaleValue != value)
                {
                    this._MiddleScaleValue = value;
                    OnPropertyChanged("MiddleScaleValue");
                }
            }
        }
        /// <summary>
        /// 将接料斗值归零后记录数
        /// </summary>
        public double MiddleScaleZero
        {
            get
            {
                return _MiddleScaleZero;
            }
            set
            {
                // Held as a separate number next to MiddleScaleValue; the class subtracts nothing,
                // so any zero offset is applied by whoever reads both.
                if (_MiddleScaleZero != value)
                {
                    this._MiddleScaleZero = value;
                    OnPropertyChanged("MiddleScaleZero");
                }
            }
        }
        /// <summary>
        /// 出料信号
        /// </summary>
        public bool Discharge
        {
            get
            {
                return _Discharge;
            }
            set
            {
                // Discharge and MiddleDischarge are separate signals for the scale and the hopper;
                // a change in one does not touch the other.
                if (_Discharge != value)
                {
                    this._Discharge = value;
                    OnPropertyChanged("Discharge");
                }
            }
        }

        /// <summary>
        /// 接料斗出料信号
        /// </summary>
        public bool MiddleDischarge
        {
            get
            {
                return _MiddleDischarge;
            }
            set
            {
                // Worked case: writes of false, true, true, false produce two notifications, one
                // at each flip.
                if (_MiddleDischarge != value)
                {
                    this._MiddleDischarge = value;
                    OnPropertyChanged("MiddleDischarge");
                }
            }
        }

        /// <summary>
        /// 风机运行
        /// </summary>                                           
        public bool FanRun
        {
            get
            {
                return _FanRun;
            }
            set
            {
                // Like every bool here, false is the starting and post-Dispose value, and only a
                // true/false flip notifies.
                if (_FanRun != value)
                {
                    this._FanRun = value;
                    OnPropertyChanged("FanRun");
                }
            }
        }

        /// <summary>
        /// 落料气缸
        /// </summary>            
        public bool DischargeValve
        {
            get
            {
                return _DischargeValve;
            }
            set
            {
                // Valve state is kept apart from the Discharge signal; the class does not derive
                // one from the other.
                if (_DischargeValve != value)
                {
                    this._DischargeValve = value;
                    OnPropertyChanged("DischargeValve");
                }
            }
        }

        /// <summary>
        /// 接料斗落料气缸
        /// </summary>
        public bool MiddleDischargeValve
        {
            get
            {
                return _MiddleDischargeValve;
            }
            set
            {
                // Hopper valve, independent of DischargeValve; Dispose clears both to false.
                if (_MiddleDischargeValve != value)
                {
                    this._MiddleDischargeValve = value;
                    OnPropertyChanged("MiddleDischargeValve");
                }
            }
        }

        /// <summary>
        /// 当前称中的物料料仓号
        /// </summary>            
        public string TankNo
        {
            get
            {
                return _TankNo;
            }
            set
            {
                // No change check on strings: assigning the same tank number again still raises
                // "TankNo", and null is stored as is.
                _TankNo = value;
                OnPropertyChanged("TankNo");
            }
        }

        /// <summary>
        /// 当前炼胶机称中的物料代码
        /// </summary>
        public string MaterialNo
        {
            get
            {
                return _MaterialNo;
            }
            set
            {
                // MaterialNo and MaterialName are set separately, so a view may show a new code
                // with the old name until the second assignment.
                _MaterialNo = value;
                OnPropertyChanged("MaterialNo");
            }
        }

        /// <summary>
        /// 当前炼胶机称中的物料名称
        /// </summary>
        public string MaterialName
        {
            get
            {
                return _MaterialName;
            }
            set
            {
                _MaterialName = value;
                OnPropertyChanged("MaterialName");
            }
        }

        /// <summary>
        /// 物料料仓信号
        /// </summary>
        public bool ScaleWeighing
        {
            get
            {
                return _ScaleWeighing;
            }
            set
            {
                // Weighing and alarm flags are independent; setting ScaleAlarm does not clear
                // ScaleWeighing.
                if (_ScaleWeighing != value)
                {
                    this._ScaleWeighing = value;
                    OnPropertyChanged("ScaleWeighing");
                }
            }
        }

        /// <summary>
        /// 物料料仓报警信号
        /// </summary>
        public bool ScaleAlarm
        {
            get
            {
                return _ScaleAlarm;
            }
            set
            {
                // Raises "ScaleAlarm" only on a flip, so a handler sees the alarm start and clear,
                // not each update that repeats it.
                if (_ScaleAlarm != value)
                {
                    this._ScaleAlarm = value;
                    OnPropertyChanged("ScaleAlarm");
                }
            }
        }

        /// <summary>
        /// 物料料仓的实际值
        /// </summary>
        public double WeighingValue
        {
            get
            {
                return _WeighingValue;
            }
            set
            {
                // Tank-side weight, separate from ScaleValue and MiddleScaleValue, with the same
                // exact-compare rule as the other doubles.
                if (_WeighingValue != value)
                {
                    this._WeighingValue = value;
                    OnPropertyChanged("WeighingValue");
                }
            }
        }

        /// <summary>
        /// 高料位
        /// </summary>
        public bool HighLevel
        {
            get
            {
                return _HighLevel;
            }
            set
            {
                // Same compare-then-notify rule: writing true twice in a row raises "HighLevel"
                // once.
                if (_HighLevel != value)
                {
                    this._HighLevel = value;

                    OnPropertyChanged("HighLevel");
                }
            }
        }

    }
}
