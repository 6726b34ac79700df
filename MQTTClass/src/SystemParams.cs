/*
 * Collects system status flags, raises PropertyChanged only when a flag actually changes, and
 * folds them into a single SRunEnum through GetSmallSystem. A new instance starts with PLCError
 * and Auto true and the rest false, so it reports Error until PLCError is cleared. No notification
 * is raised for the combined result, so callers that display it must call GetSmallSystem again
 * after flags change.
 */
using System.ComponentModel;

namespace MQTTClass
{
    public class SystemParams : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)//定义一个属性变更的通知 方法  
        {
            if (PropertyChanged != null)//判断事件处理程序不为空   
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));//引发事件，返回属性变更的名字
        }

        private bool _Ready = false;
        public bool Ready
        {
            get
            {
                return _Ready;
            }
            set
            {
                if (_Ready != value)
                {
                    _Ready = value;
                    OnPropertyChanged("Ready");
                }
            }
        }

        private bool _Pause = false;
        public bool Pause
        {
            get { return _Pause; }
            set
            {
                if (_Pause != value)
                {
                    _Pause = value;
                    OnPropertyChanged("Pause");
                }
            }
        }

        private bool _Measurement = false;
        public bool Measurement
        {
            get
            {
                return _Measurement;
            }
            set
            {
                if (_Measurement != value)
                {
                    _Measurement = value;
                    OnPropertyChanged("Measurement");
                }
            }
        }

        /// <summary>
        /// Starts true, so the first write of false counts as a change and does notify.
        /// </summary>
        private bool _PLCError = true;
        public bool PLCError
        {
            get
            {
                return _PLCError;
            }
            set
            {
                if (_PLCError != value)
                {
                    _PLCError = value;
                    OnPropertyChanged("PLCError");
                }
            }
        }

        private bool _Auto = true;
        public bool Auto
        {
            get
            {
                return _Auto;
            }
            set
            {
                if (_Auto != value)
                {
                    _Auto = value;
                    OnPropertyChanged("Auto");
                }
            }
        }

        private bool _Manual = false;
        public bool Manual
        {
            get
            {
                return _Manual;
            }
            set
            {
                if (_Manual != value)
                {
                    _Manual = value;
                    OnPropertyChanged("Manual");
                }
            }
        }

        private string _ErrorMessage = "";
        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                if (_ErrorMessage != value)
                {
                    _ErrorMessage = value;
                }
                // Unlike the other properties, this notification sits outside the change check, so
                // assigning the same message again still raises PropertyChanged.
                OnPropertyChanged("ErrorMessage");
            }
        }


        /// <summary>
        /// 获取小中料斗状态
        /// </summary>
        /// <returns></returns>
        public SRunEnum GetSmallSystem()
        {
            // Priority runs Error, Pause, Running, Ready, Auto, Manual, and the first true flag
            // wins. For example, PLCError false, Pause false, Measurement true and Ready true give
            // Running.
            SRunEnum srunEnum = SRunEnum.Error;
            if (_PLCError)
            {
                srunEnum = SRunEnum.Error;
            }
            else if (_Pause)
            {
                srunEnum = SRunEnum.Pause;
            } 
            else if (_Measurement)
            {
                srunEnum = SRunEnum.Running;
            } 
            else if (_Ready)
            {
                srunEnum = SRunEnum.Ready;
            }
            else if (_Auto)
            {
                srunEnum = SRunEnum.Auto;
            }
            else
            {
                // Reached whenever PLCError, Pause, Measurement, Ready and Auto are all false; the
                // Manual property is not read, so Manual being true on its own does not decide the
                // result.
                srunEnum = SRunEnum.Manual;
            }
            return srunEnum;
        }
    }
}
