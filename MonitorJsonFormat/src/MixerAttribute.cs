/*
 * Tracks six on/off states of a mixer (running, ready, paused, automatic, PLC error, loading) and
 * reports changes through PropertyChanged for data binding. Ready, Pause, Auto and PLCError notify
 * only when the value actually changes, while Running and Loading notify on every assignment.
 * Dispose returns all six to false through those setters, so listeners see the reset.
 */
using System;
using System.ComponentModel;

namespace MonitorJsonFormat
{
    public class MixerAttribute : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so a subclass can raise notifications for its own properties; it does nothing
        /// while no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            // Worked case on a fresh instance: Running and Loading raise although already false,
            // PLCError goes from true to false and raises, and Ready, Pause and Auto stay silent.
            this.Running = false;
            this.Ready = false;
            this.Pause = false;
            this.Auto = false;
            this.PLCError = false;
            this.Loading = false;
        }

        private bool _Running = false;
        private bool _Ready = false;
        private bool _Pause = false;
        private bool _Auto = false;
        /// <summary>
        /// Starts true, unlike the other five flags, so a new instance reads as in error until a
        /// value is set; Dispose leaves it false.
        /// </summary>
        private bool _PLCError = true;
        private bool _Loading = false;

        /// <summary>
        /// 运行
        /// </summary>
        public bool Running
        {
            get
            {
                return _Running;
            }
            set
            {
                if (_Running != value)
                {
                    
                    this._Running = value;
                }
                // Outside the change check, so assigning the same value still notifies and bound
                // views re-read Running on every write.
                OnPropertyChanged("Running");
            }
        }
        /// <summary>
        /// 准备
        /// </summary>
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
                    this._Ready = value;
                    OnPropertyChanged("Ready");
                }
            }
        }
        /// <summary>
        /// 暂停
        /// </summary>
        public bool Pause
        {
            get
            {
                return _Pause;
            }
            set
            {
                if (_Pause != value)
                {
                    this._Pause = value;
                    OnPropertyChanged("Pause");
                }
            }
        }
        /// <summary>
        /// 自动
        /// </summary>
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
                    this._Auto = value;
                    OnPropertyChanged("Auto");
                }
            }
        }
        /// <summary>
        /// 错误
        /// </summary>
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
                    this._PLCError = value;
                    OnPropertyChanged("PLCError");
                }
            }
        }
        /// <summary>
        ///  是否正在加载
        /// </summary>
        public bool Loading
        {
            get
            {
                return _Loading;
            }
            set
            {
                if (_Loading != value)
                {
                    
                    this._Loading = value;
                }
                OnPropertyChanged("Loading");
            }
        }
    }
}
