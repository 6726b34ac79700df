/*
 * Mirrors the mixer's valve, door, ram, latch and motor signals as bindable flags, plus display
 * strings for the machine kind and speed mode. Each setter raises PropertyChanged on every
 * assignment, including HighLowSpeedValue and HighMixerCoverOpenEnough whose checks guard only the
 * field write, so code that rewrites all signals each cycle refreshes every bound view each time.
 * Dispose clears every public property through reflection, bools to false and strings to empty.
 */
using System;
using System.ComponentModel;

namespace MonitorJsonFormat
{
    public class MixerValveModel : INotifyPropertyChanged,IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, so notifications come only from this class's setters; with no handler attached
        /// nothing happens.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            try
            {
                // Every public property here is bool or string, so the two cases below reach all
                // of them; a property of any other type would be passed over.
                Type type = this.GetType();
                var properties = type.GetProperties();

                foreach (System.Reflection.PropertyInfo property in properties)
                {
                    // Worked result on reset: each bool becomes false and each string becomes
                    // empty, and since no setter here suppresses unchanged values, every property
                    // raises PropertyChanged once.
                    if (property.PropertyType.FullName == typeof(bool).FullName)
                        property.SetValue(this, false, null);
                    else if (property.PropertyType.FullName == typeof(string).FullName)
                        property.SetValue(this, "", null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        #region 密闭内网
        /// <summary>
        /// 加料门开到位
        /// </summary>
        private bool _FeedingDoorOpenEnough = false;
        /// <summary>
        /// 加料门关到位
        /// </summary>
        private bool _FeedingDoorCloseEnough = false;
        /// <summary>
        /// 压料装置上油缸电磁阀关到位
        /// </summary>
        private bool _TopRamUpEnough = false;
        /// <summary>
        /// 压料装置上油缸电磁阀压料到位(停止在中间)
        /// </summary>
        private bool _TopRamMiddleEnough = false;
        /// <summary>
        /// 排胶门机构电磁阀开到位
        /// </summary>
        private bool _OpenDischargeDoorEnough = false;
        /// <summary>
        /// 排胶门机构电磁阀关到位
        /// </summary>
        private bool _CloseDischargeDoorEnough = false;
        /// <summary>
        /// 工作/调模方式选择电磁阀调模到位
        /// </summary>
        private bool _MixerControlMode = false;
        /// <summary>
        /// 排胶门Lock油缸电磁阀lock到位
        /// </summary>
        private bool _DischargeDoorLockEnough = false;
        /// <summary>
        /// 排胶门Lock油缸电磁阀unLock到位
        /// </summary>
        private bool _DischargeDoorUnLockEnough = false;

        /// <summary>
        /// 主电机暂停到位
        /// </summary>
        private bool _HostMotorStop = false;
        /// <summary>
        /// 主电机运行到位
        /// </summary>
        private bool _HostMotorRun = false;

        /// <summary>
        /// 加料门有卡
        /// </summary>
        private bool _MixerPause = false;
        /// <summary>
        /// 加料门开成功
        /// </summary>
        private bool _FeedingDoorOpen = false;
        /// <summary>
        /// 加料门关成功
        /// </summary>
        private bool _FeedingDoorClose = false;
        /// <summary>
        /// 压料装置上油缸电磁阀压料成功
        /// </summary>
        private bool _TopRamUp = false;
        /// <summary>
        /// 压料装置上油缸电磁阀复位成功
        /// </summary>
        private bool _TopRamDown = false;
        /// <summary>
        /// 排胶门机构电磁阀排完成功
        /// </summary>
        private bool _OpenDischargeDoor = false;
        /// <summary>
        /// 排胶门机构电磁阀关成功
        /// </summary>
        private bool _CloseDischargeDoor = false;
        /// <summary>
        /// 排胶门Lock油缸电磁阀lock成功
        /// </summary>
        private bool _DischargeDoorLock = false;
        /// <summary>
        /// 排胶门Lock油缸电磁阀unLock成功
        /// </summary>
        private bool _DischargeDoorUnLock = false;
        /// <summary>
        /// 如果是过炭/密炼机,表示主电机是反转;否则表示排胶门中油缸开出后处于下转位置时
        /// </summary>
        private bool _ReverseOrFallen = false;
        /// <summary>
        /// 排料门锁上
        /// </summary>
        private bool _ExistLatch = false;
        /// <summary>
        /// Kept as a string rather than a bool; it starts as "0" and any text assigned is stored
        /// without validation.
        /// </summary>
        private string _HighMixerORBanburyMixer = "0";
        #endregion

        #region F270C
        /// <summary>
        /// 高低速选择；0为高速炼胶机，1为低速炼胶机
        /// </summary>
        private bool _HighLowSpeedValue = false;
        /// <summary>
        /// 高低速选择显示文字
        /// </summary>
        private string _HighLowSpeed = "";
        /// <summary>
        /// 高速炼胶机风门盖关闭到位
        /// </summary>
        private bool _HighMixerCoverOpenEnough = false;
        #endregion
        #region 密闭内网
        /// <summary>
        /// 加料门开到位
        /// </summary>
        public bool FeedingDoorOpenEnough
        {
            // Properties in this region follow the field order above, with the ...Enough flags
            // first and the completion flags after, per the field comments; the class ties no pair
            // together, so both flags of a pair can be true at once.
            get { return _FeedingDoorOpenEnough; }
            set
            {
                // No check against FeedingDoorCloseEnough, so open and closed can both read true
                // if both are assigned.
                _FeedingDoorOpenEnough = value;
                OnPropertyChanged("FeedingDoorOpenEnough");
            }
        }
        /// <summary>
        /// 加料门关到位
        /// </summary>
        public bool FeedingDoorCloseEnough
        {
            get { return _FeedingDoorCloseEnough; }
            set
            {
                _FeedingDoorCloseEnough = value;
                OnPropertyChanged("FeedingDoorCloseEnough");
            }
        }

        /// <summary>
        /// 压料装置上油缸电磁阀关到位
        /// </summary>
        public bool TopRamUpEnough
        {
            get { return _TopRamUpEnough; }
            set
            {
                // TopRamUpEnough and TopRamMiddleEnough are independent flags; setting one does
                // not clear the other.
                _TopRamUpEnough = value;
                OnPropertyChanged("TopRamUpEnough");
            }
        }

        /// <summary>
        /// 压料装置上油缸电磁阀压料到位(停止在中间)
        /// </summary>
        public bool TopRamMiddleEnough
        {
            get { return _TopRamMiddleEnough; }
            set
            {
                _TopRamMiddleEnough = value;
                OnPropertyChanged("TopRamMiddleEnough");
            }
        }

        /// <summary>
        /// 排胶门机构电磁阀开到位
        /// </summary>
        public bool OpenDischargeDoorEnough
        {
            // Starts false like every flag here, so before the first update a view shows the door
            // as not open; the class has no unknown state.
            get { return _OpenDischargeDoorEnough; }
            set
            {
                _OpenDischargeDoorEnough = value;
                OnPropertyChanged("OpenDischargeDoorEnough");
            }
        }
        /// <summary>
        /// 排胶门机构电磁阀关到位
        /// </summary>
        public bool CloseDischargeDoorEnough
        {
            // Open and closed position flags for the discharge door are written independently, so
            // both may read false at once, and no third state marks a position in between.
            get { return _CloseDischargeDoorEnough; }
            set
            {
                _CloseDischargeDoorEnough = value;
                OnPropertyChanged("CloseDischargeDoorEnough");
            }
        }
        /// <summary>
        /// 工作/调模方式选择电磁阀调模到位
        /// </summary>
        public bool MixerControlMode
        {
            // A single bool: per its comment, true means the mode-select valve is in the
            // die-adjust position, and false covers every other state.
            get { return _MixerControlMode; }
            set
            {
                _MixerControlMode = value;
                OnPropertyChanged("MixerControlMode");
            }
        }

        /// <summary>
        /// 排胶门Lock油缸电磁阀lock到位
        /// </summary>
        public bool DischargeDoorLockEnough
        {
            // Lock and unlock positions are separate flags rather than one state, so a view can
            // show neither, one or both as set.
            get { return _DischargeDoorLockEnough; }
            set
            {
                _DischargeDoorLockEnough = value;
                OnPropertyChanged("DischargeDoorLockEnough");
            }
        }

        /// <summary>
        /// 排胶门Lock油缸电磁阀unLock到位
        /// </summary>
        public bool DischargeDoorUnLockEnough
        {
            get { return _DischargeDoorUnLockEnough; }
            set
            {
                _DischargeDoorUnLockEnough = value;
                OnPropertyChanged("DischargeDoorUnLockEnough");
            }
        }

        /// <summary>
        /// 主电机暂停到位
        /// </summary>
        public bool HostMotorStop
        {
            // Stop and run are separate flags as well; nothing here forces HostMotorRun false when
            // HostMotorStop is set.
            get { return _HostMotorStop; }
            set
            {
                _HostMotorStop = value;
                OnPropertyChanged("HostMotorStop");
            }
        }

        /// <summary>
        /// 主电机运行到位
        /// </summary>
        public bool HostMotorRun
        {
            get { return _HostMotorRun; }
            set
            {
                _HostMotorRun = value;
                OnPropertyChanged("HostMotorRun");
            }
        }

        /// <summary>
        /// 加料门有卡
        /// </summary>
        public bool MixerPause
        {
            // Notified under the name "MixerPause"; a binding path must use that exact name.
            get { return _MixerPause; }
            set
            {
                _MixerPause = value;
                OnPropertyChanged("MixerPause");
            }
        }

        /// <summary>
        /// 加料门开成功
        /// </summary>
        public bool FeedingDoorOpen
        {
            // Completion counterpart of FeedingDoorOpenEnough; the two are set by separate
            // assignments and can disagree.
            get { return _FeedingDoorOpen; }
            set
            {
                _FeedingDoorOpen = value;
                OnPropertyChanged("FeedingDoorOpen");
            }
        }
        /// <summary>
        /// 加料门关成功
        /// </summary>
        public bool FeedingDoorClose
        {
            // Each notification carries only the property name, not the value; handlers read the
            // new value back through this getter.
            get { return _FeedingDoorClose; }
            set
            {
                _FeedingDoorClose = value;
                OnPropertyChanged("FeedingDoorClose");
            }
        }
        /// <summary>
        /// 压料装置上油缸电磁阀压料成功
        /// </summary>
        public bool TopRamUp
        {
            get { return _TopRamUp; }
            set
            {
                _TopRamUp = value;
                OnPropertyChanged("TopRamUp");
            }
        }
        /// <summary>
        /// 压料装置上油缸电磁阀复位成功
        /// </summary>
        public bool TopRamDown
        {
            // Paired with TopRamUp; both are plain flags with no interlock, so setting one leaves
            // the other as it was.
            get { return _TopRamDown; }
            set
            {
                _TopRamDown = value;
                OnPropertyChanged("TopRamDown");
            }
        }
        /// <summary>
        /// 排胶门机构电磁阀排完成功
        /// </summary>
        public bool OpenDischargeDoor
        {
            get { return _OpenDischargeDoor; }
            set
            {
                _OpenDischargeDoor = value;
                OnPropertyChanged("OpenDischargeDoor");
            }
        }
        /// <summary>
        /// 排胶门机构电磁阀关成功
        /// </summary>
        public bool CloseDischargeDoor
        {
            get { return _CloseDischargeDoor; }
            set
            {
                _CloseDischargeDoor = value;
                OnPropertyChanged("CloseDischargeDoor");
            }
        }

        /// <summary>
        /// 排胶门Lock油缸电磁阀lock完成
        /// </summary>
        public bool DischargeDoorLock
        {
            // Completion flags for the lock cylinder, alongside DischargeDoorLockEnough and
            // DischargeDoorUnLockEnough above; four flags in all describe the lock.
            get { return _DischargeDoorLock; }
            set
            {
                _DischargeDoorLock = value;
                OnPropertyChanged("DischargeDoorLock");
            }
        }

        /// <summary>
        /// 排胶门Lock油缸电磁阀unLock完成
        /// </summary>
        public bool DischargeDoorUnLock
        {
            // Any assignment, true or false, triggers a notification, so updating at a fixed rate
            // yields one event per update per property.
            get { return _DischargeDoorUnLock; }
            set
            {
                _DischargeDoorUnLock = value;
                OnPropertyChanged("DischargeDoorUnLock");
            }
        }

        /// <summary>
        /// 如果是过炭/密炼机,表示主电机是反转;否则表示排胶门中油缸开出后处于下转位置时
        /// </summary>
        public bool ReverseOrFallen
        {
            // One flag whose meaning, per its comment, depends on the machine kind; nothing in
            // this class selects or checks that meaning.
            get { return _ReverseOrFallen; }
            set
            {
                _ReverseOrFallen = value;
                OnPropertyChanged("ReverseOrFallen");
            }
        }
        /// <summary>
        /// 排料门锁上
        /// </summary>
        public bool ExistLatch
        {
            // Independent of DischargeDoorLock; the two flags are not synchronised.
            get { return _ExistLatch; }
            set
            {
                _ExistLatch = value;
                OnPropertyChanged("ExistLatch");
            }
        }

        /// <summary>
        /// Plain string with no allowed-value check; code comparing it to "0" has to handle the
        /// empty string left after Dispose.
        /// </summary>
        public string HighMixerORBanburyMixer
        {
            get { return _HighMixerORBanburyMixer; }
            set
            {
                _HighMixerORBanburyMixer = value;
                OnPropertyChanged("HighMixerORBanburyMixer");
            }
        }
        #endregion

        #region F270C
        /// <summary>
        /// 高低速选择；0为高速炼胶机，1为低速炼胶机
        /// </summary>
        public bool HighLowSpeedValue
        {
            // Per its comment false selects one speed kind and true the other; the display text
            // lives separately in HighLowSpeed and is not derived from this flag.
            get
            {
                return _HighLowSpeedValue;
            }
            set
            {
                // This comparison only skips the field write; OnPropertyChanged below still runs,
                // so same-value writes notify like every other setter in this class.
                if (_HighLowSpeedValue != value)
                {
                    this._HighLowSpeedValue = value;
                }
                OnPropertyChanged("HighLowSpeedValue");
            }
        }
        /// <summary>
        /// 高低速选择显示文字
        /// </summary>
        public string HighLowSpeed
        {
            get
            {
                return _HighLowSpeed;
            }
            set
            {
                // Any string, including null, is stored; Dispose resets it to empty.
                _HighLowSpeed = value;
                OnPropertyChanged("HighLowSpeed");
            }
        }
        /// <summary>
        /// 高速炼胶机风门盖关闭到位
        /// </summary>
        public bool HighMixerCoverOpenEnough
        {
            get
            {
                return _HighMixerCoverOpenEnough;
            }
            set
            {
                // Same pattern as HighLowSpeedValue: the check guards only the write, and the
                // notification below fires for every assignment.
                if (_HighMixerCoverOpenEnough != value)
                {

                    this._HighMixerCoverOpenEnough = value;
                }
                OnPropertyChanged("HighMixerCoverOpenEnough");
            }
        }
        #endregion
    }
}
