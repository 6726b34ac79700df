/*
 * Holds the observable state of one weighing scale: configuration flags, set and measured weights,
 * valve and discharge outputs, and material identity. Every property with a backing field reports
 * changes through OnPropertyChanged, which raises the standard PropertyChanged event so bound
 * views or controllers can react. Bool and double setters compare first and notify only on a real
 * change, while the three string setters notify on every assignment. ScaleType carries no
 * notification at all.
 */
using System;
using ControllerLib.Business.Enum;
using System.ComponentModel;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 秤属性
    /// </summary>
    public class ScaleAttribute : INotifyPropertyChanged, IDisposable
    {
        #region Public

        /// <summary>
        /// Raised by OnPropertyChanged, with this instance as the sender and the property name
        /// passed as a literal string.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ValueChange has its own delegate type carrying a name and a boxed value; it is separate
        /// from PropertyChanged, and OnPropertyChanged does not raise it.
        /// </summary>
        public delegate void ValueChangeEventArgs(string propertyName, object Value);
        public event ValueChangeEventArgs ValueChange;

        /// <summary>
        /// 参数值改变
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, so this check skips the call; each
            // notification allocates a new PropertyChangedEventArgs.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }




        #endregion


        #region Private

        /// <summary>
        /// PORL is the only flag that defaults to true; every other flag starts false.
        /// </summary>
        private bool _PORL = true;

        private bool _IsMiddleScale = false;

        private bool _BlankingWay = false;

        private bool _SamePipeline = false;

        private bool _BucketAsking = false;

        /// <summary>
        /// Weights start at 0.0; the exact != comparisons in the setters mean even 0.1 versus
        /// 0.1000001 raises a notification, and NaN is never equal to itself, so assigning NaN
        /// notifies every time.
        /// </summary>
        private double _SetValue = 0.0;

        private double _TotalMeteringValue = 0.0;

        private double _ScaleValue = 0.0;

        private double _MiddleScaleValue = 0.0;

        private double _MiddleScaleZero = 0.0;

        private bool _Discharge = false;

        private bool _MiddleDischarge = false;

        private bool _FanRun = false;

        private bool _DischargeValve = false;

        private bool _MiddleDischargeValve = false;

        /// <summary>
        /// Text fields start empty rather than null, so readers see an empty string on a fresh
        /// instance.
        /// </summary>
        private string _TankNo = "";

        private string _MaterialNo = "";

        private string _MaterialName = "";

        private bool _FeedValve = false;

        private double _WeighingValue = 0.0;

        private bool _HighLevel = false;

        #endregion

        #region 属性

        /// <summary>
        /// Auto-property with no change notification; until assigned it holds the enum's zero
        /// value.
        /// </summary>
        public ScaleTypeEnum ScaleType { get; set; }

        /// <summary>
        /// 炭黑、油料选择快慢加模式
        /// true正加，false反加
        /// </summary>
        public bool PORL
        {
            get
            {
                return _PORL;
            }
            set
            {
                // On a fresh instance, setting PORL to true matches the default, so nothing is
                // stored and no event is raised.
                if(_PORL != value)
                {
                    _PORL = value;
                    OnPropertyChanged("PORL");
                }
            }
        }

        /// <summary>
        /// 大中料秤的中料秤
        /// </summary>
        public bool IsMiddleScale
        {
            get
            {
                return _IsMiddleScale;
            }
            set
            {
                if(_IsMiddleScale != value)
                {
                    _IsMiddleScale = value;
                    OnPropertyChanged("IsMiddleScale");
                }
            }
        }

        /// <summary>
        /// True加料阀口加料，false共用出料口
        /// </summary>
        public bool BlankingWay
        {
            get
            {
                return _BlankingWay;
            }
            set
            {
                if(_BlankingWay != value)
                {
                    _BlankingWay = value;
                    OnPropertyChanged("BlankingWay");
                }
            }
        }

        /// <summary>
        /// true大小料共用进料斗，false独立进料斗
        /// </summary>
        public bool SamePipeline
        {
            get
            {
                return _SamePipeline;
            }
            set
            {
                if(_SamePipeline != value)
                {
                    _SamePipeline = value;
                    OnPropertyChanged("SamePipeline");
                }
            }
        }

        /// <summary>
        /// true需要桶信号，false无桶信号
        /// </summary>
        public bool BucketAsking
        {
            get
            {
                return _BucketAsking;
            }
            set
            {
                if(_BucketAsking != value)
                {
                    _BucketAsking = value;
                    OnPropertyChanged("BucketAsking");
                }
            }
        }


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
                // Example: with SetValue at 0.0, assigning 25.5 stores it and raises "SetValue";
                // assigning 25.5 again is skipped.
                if(_SetValue != value)
                {
                    _SetValue = value;
                    OnPropertyChanged("SetValue");
                }
            }
        }

        /// <summary>
        /// 累计计量值
        /// </summary>
        public double TotalMeteringValue
        {
            get
            {
                return _TotalMeteringValue;
            }
            set
            {
                // The running total is only stored here; nothing in this class adds to it, so
                // whoever sets it supplies the accumulated value.
                if (_TotalMeteringValue != value)
                {
                    _TotalMeteringValue = value;
                    OnPropertyChanged("TotalMeteringValue");
                }
            }
        }

        /// <summary>
        /// 秤值
        /// </summary>
        public double ScaleValue
        {
            get
            {
                return _ScaleValue;
            }
            set
            {
                if(_ScaleValue !=value)
                {
                    _ScaleValue = value;
                    OnPropertyChanged("ScaleValue");
                }
            }
        }

        /// <summary>
        /// 中料量
        /// </summary>
        public double MiddleScaleValue
        {
            get
            {
                return _MiddleScaleValue;
            }
            set
            {
                if(_MiddleScaleValue !=value)
                {
                    _MiddleScaleValue = value;
                    OnPropertyChanged("MiddleScaleValue");
                }
            }
        }

        /// <summary>
        /// 中料秤的差量补偿
        /// </summary>
        public double MiddleScaleZero
        {
            get
            {
                return _MiddleScaleZero;
            }
            set
            {
                // Because 0.0 and -0.0 compare equal, changing one to the other raises no event,
                // while -0.2 to 0.2 does.
                if(_MiddleScaleZero != value)
                {
                    _MiddleScaleZero = value;
                    OnPropertyChanged("MiddleScaleZero");
                }
            }
        }

        /// <summary>
        /// 大料秤卸料口
        /// </summary>
        public bool Discharge
        {
            get
            {
                return _Discharge;
            }
            set
            {
                if(_Discharge != value)
                {
                    _Discharge = value;
                    OnPropertyChanged("Discharge");
                }
            }
        }

        /// <summary>
        /// 中料秤卸料口
        /// </summary>
        public bool MiddleDischarge
        {
            get
            {
                return _MiddleDischarge;
            }
            set
            {
                if(_MiddleDischarge != value)
                {
                    _MiddleDischarge = value;
                    OnPropertyChanged("MiddleDischarge");
                }
            }
        }

        /// <summary>
        /// 风机
        /// </summary>
        public bool FanRun
        {
            get
            {
                return _FanRun;
            }
            set
            {
                if(_FanRun != value)
                {
                    _FanRun = value;
                    OnPropertyChanged("FanRun");
                }
            }
        }

        /// <summary>
        /// 大料秤油料阀得电
        /// </summary>
        public bool DischargeValve
        {
            get
            {
                return _DischargeValve;
            }
            set
            {
                if(_DischargeValve != value)
                {
                    _DischargeValve = value;
                    OnPropertyChanged("DischargeValve");
                }
            }
        }

        /// <summary>
        /// 中料秤加料口阀得电
        /// </summary>
        public bool MiddleDischargeValve
        {
            get
            {
                return _MiddleDischargeValve;
            }
            set
            {
                if(_MiddleDischargeValve != value)
                {
                    _MiddleDischargeValve = value;
                    OnPropertyChanged("MiddleDischargeValve");
                }
            }
        }

        /// <summary>
        /// 罐号
        /// </summary>
        public string TankNo
        {
            get
            {
                return _TankNo;
            }
            set
            {
                // Unlike the numeric and bool setters there is no equality guard, so assigning the
                // same tank number again still raises "TankNo"; null is stored as given.
                _TankNo = value;
                OnPropertyChanged("TankNo");
            }
        }

        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialNo
        {
            get
            {
                return _MaterialNo;
            }
            set
            {
                // Same unconditional notification as TankNo, so listeners must tolerate repeated
                // events that carry an unchanged value.
                _MaterialNo = value;
                OnPropertyChanged("MaterialNo");
            }
        }


        /// <summary>
        /// 物料名称
        /// </summary>
        public string MaterialName
        {
            get
            {
                return _MaterialName;
            }
            set
            {
                // Also unguarded; setting MaterialNo and then MaterialName raises two separate
                // events, so a listener can briefly see the new code alongside the old name.
                _MaterialName = value;
                OnPropertyChanged("MaterialName");
            }
        }


        /// <summary>
        /// 进料阀
        /// </summary>
        public bool FeedValve
        {
            get
            {
                return _FeedValve;
            }
            set
            {
                if(_FeedValve != value)
                {
                    _FeedValve = value;
                    OnPropertyChanged("FeedValve");
                }
            }
        }

        /// <summary>
        /// 地磅值
        /// </summary>
        public double WeighingValue
        {
            get
            {
                return _WeighingValue;
            }
            set
            {
                // Rewriting an unchanged weighbridge reading raises no event, so listeners see
                // only actual changes in the value.
                if(_WeighingValue != value)
                {
                    _WeighingValue = value;
                    OnPropertyChanged("WeighingValue");
                }
            }
        }

        /// <summary>
        /// 一桶料高料位
        /// </summary>
        public bool HighLevel
        {
            get
            {
                return _HighLevel;
            }
            set
            {
                if(_HighLevel != value)
                {
                    _HighLevel = value;
                    OnPropertyChanged("HighLevel");
                }
            }
        }

        #endregion


        /// <summary>
        /// Dispose has an empty body; calling it neither clears the stored values nor detaches
        /// PropertyChanged subscribers.
        /// </summary>
        public void Dispose()
        {
            
        }

    }
}
