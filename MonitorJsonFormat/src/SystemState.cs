/*
 * Holds the machine and connection status flags that a monitor screen shows: run, ready, pause,
 * auto or manual, local or remote, emergency stop, loading, PLC and area error, call, metering,
 * discharge and ready lights for sides A and B, and database and MQTT connectivity. Each flag is a
 * bool. Most setters raise PropertyChanged only when the value actually changes. Running, Scram
 * and Loading raise it on every assignment, so repeated polling of the same value produces
 * repeated notifications for those three. Scram additionally raises the separate ValueChange
 * event, but only on a real transition. Dispose sets every flag to false by reflection.
 */
using System;

namespace MonitorJsonFormat
{
    public class SystemState : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with a hard-coded name. Each setter passes its own property name
        /// as a literal, including the spelling of Loacl, AMeteringlLight and BMeteringlLight, so
        /// bindings must use those exact names.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Despite its name, this is a delegate type rather than an EventArgs class. Handlers
        /// receive the property name and the new value boxed as object.
        /// </summary>
        public delegate void ValueChangeEventArgs(string propertyName, object Value);
        /// <summary>
        /// ValueChange is raised only by the Scram setter. Subscribers get ("Scram", true) when the
        /// stop engages and ("Scram", false) when it clears, never a repeat of the same value.
        /// </summary>
        public event ValueChangeEventArgs ValueChange;



        /// <summary>
        /// The guard only skips the field write. PropertyChanged("Running") is raised even when the
        /// same value is assigned again, so setting Running to true twice notifies twice.
        /// </summary>
        private bool _Running = false;
        /// <summary>
        /// 運轉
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
                    _Running = value;
                }
                OnPropertyChanged("Running");
            }
        }


        /// <summary>
        /// Ready notifies only on a real change. Assigning false to a flag that is already false
        /// raises nothing, and the same holds for every flag below except Scram and Loading.
        /// </summary>
        private bool _Ready = false;
        /// <summary>
        /// 準備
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
                    _Ready = value;
                    OnPropertyChanged("Ready");
                }
            }
        }

        private bool _Pause = false;
        /// <summary>
        /// 暫停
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
                    _Pause = value;
                    OnPropertyChanged("Pause");
                }
            }
        }

        private bool _Auto = false;
        /// <summary>
        /// 自動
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
                    _Auto = value;
                    OnPropertyChanged("Auto");
                }
            }
        }

        private bool _Manual = false;
        /// <summary>
        /// 手動
        /// </summary>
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

        private bool _Loacl = false;
        /// <summary>
        /// 本地
        /// </summary>
        public bool Loacl
        {
            get
            {
                return _Loacl;
            }
            set
            {
                if (_Loacl != value)
                {
                    _Loacl = value;
                    OnPropertyChanged("Loacl");
                }
            }
        }


        private bool _Remote = false;
        /// <summary>
        /// 遠端
        /// </summary>
        public bool Remote
        {
            get
            {
                return _Remote;
            }
            set
            {
                if (_Remote != value)
                {
                    _Remote = value;
                    OnPropertyChanged("Remote");
                }
            }
        }

        /// <summary>
        /// Scram combines both behaviours. ValueChange fires only when the value flips, while
        /// PropertyChanged("Scram") fires on every assignment.
        /// </summary>
        private bool _Scram = false;
        /// <summary>
        /// 緊急停止
        /// </summary>
        public bool Scram
        {
            get
            {
                return _Scram;
            }
            set
            {
                if (_Scram != value)
                {
                    _Scram = value;
                    // ValueChange runs before PropertyChanged. A handler of ValueChange therefore
                    // already sees the new value in Scram, but bound views have not yet been
                    // notified.
                    ValueChange?.Invoke("Scram", value);
                }

                OnPropertyChanged("Scram");
            }
        }

        /// <summary>
        /// As with Running, PropertyChanged("Loading") is raised on every assignment, changed or
        /// not.
        /// </summary>
        private bool _Loading = false;
        /// <summary>
        /// 讀取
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
                    _Loading = value;
                }
                OnPropertyChanged("Loading");
            }
        }


          /// <summary>
          /// PLCError and AreaError are the only flags that start as true. A new instance therefore
          /// reports both errors until something assigns false.
          /// </summary>
          private bool _PLCError = true;
        /// <summary>
        /// PLCError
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
                    _PLCError = value;
                    OnPropertyChanged("PLCError");
                }
            }
        }

        /// <summary>
        /// Because this flag starts true, the first assignment of false is the first change that
        /// notifies; an initial assignment of true raises nothing.
        /// </summary>
        private bool _AreaError = true;
        /// <summary>
        /// AreaError
        /// </summary>
        public bool AreaError
        {
            get
            {
                return _AreaError;
            }
            set
            {
                if (_AreaError != value)
                {
                    _AreaError = value;
                    OnPropertyChanged("AreaError");
                }
            }
        }

        /// <summary>
        /// The A and B light flags are independent, and nothing here keeps a pair exclusive. Both
        /// ACallLight and BCallLight, for example, can be true at once.
        /// </summary>
        private bool _ACallLight = false;
        /// <summary>
        /// A呼叫
        /// </summary>
        public bool ACallLight
        {
            get
            {
                return _ACallLight;
            }
            set
            {
                if (_ACallLight != value)
                {
                    _ACallLight = value;
                    OnPropertyChanged("ACallLight");
                }
            }
        }

        private bool _BCallLight = false;
        /// <summary>
        /// B呼叫
        /// </summary>
        public bool BCallLight
        {
            get
            {
                return _BCallLight;
            }
            set
            {
                if (_BCallLight != value)
                {
                    _BCallLight = value;
                    OnPropertyChanged("BCallLight");
                }
            }
        }




        private bool _AMeteringlLight = false;
        /// <summary>
        /// A計量中
        /// </summary>
        public bool AMeteringlLight
        {
            get
            {
                return _AMeteringlLight;
            }
            set
            {
                if (_AMeteringlLight != value)
                {
                    _AMeteringlLight = value;
                    OnPropertyChanged("AMeteringlLight");
                }
            }
        }

        private bool _BMeteringlLight = false;
        /// <summary>
        /// B計量中
        /// </summary>
        public bool BMeteringlLight
        {
            get
            {
                return _BMeteringlLight;
            }
            set
            {
                if (_BMeteringlLight != value)
                {
                    _BMeteringlLight = value;
                    OnPropertyChanged("BMeteringlLight");
                }
            }
        }

        private bool _ADischargeLight = false;
        /// <summary>
        /// A下料中
        /// </summary>
        public bool ADischargeLight
        {
            get
            {
                return _ADischargeLight;
            }
            set
            {
                if (_ADischargeLight != value)
                {
                    _ADischargeLight = value;
                    OnPropertyChanged("ADischargeLight");
                }
            }
        }

        private bool _BDischargeLight = false;
        /// <summary>
        /// B下料中
        /// </summary>
        public bool BDischargeLight
        {
            get
            {
                return _BDischargeLight;
            }
            set
            {
                if (_BDischargeLight != value)
                {
                    _BDischargeLight = value;
                    OnPropertyChanged("BDischargeLight");
                }
            }
        }


        private bool _AReadyLight = false;
        /// <summary>
        /// AReady
        /// </summary>
        public bool AReadyLight
        {
            get
            {
                return _AReadyLight;
            }
            set
            {
                if (_AReadyLight != value)
                {
                    _AReadyLight = value;
                    OnPropertyChanged("AReadyLight");
                }
            }
        }

        private bool _BReadyLight = false;
        /// <summary>
        /// BReady
        /// </summary>
        public bool BReadyLight
        {
            get
            {
                return _BReadyLight;
            }
            set
            {
                if (_BReadyLight != value)
                {
                    _BReadyLight = value;
                    OnPropertyChanged("BReadyLight");
                }
            }
        }


        /// <summary>
        /// This flag only records the connection state that other code assigns; nothing in this
        /// class opens or checks a connection.
        /// </summary>
        private bool _RemoteDatabaseConnection = false;
        /// <summary>
        /// 遠端資料連線中
        /// </summary>
        public bool RemoteDatabaseConnection
        {
            get
            {
                return _RemoteDatabaseConnection;
            }
            set
            {
                if (_RemoteDatabaseConnection != value)
                {
                    _RemoteDatabaseConnection = value;
                    OnPropertyChanged("RemoteDatabaseConnection");
                }
            }
        }

        private bool _MQTTConnect = false;
        /// <summary>
        /// MQTT連線中
        /// </summary>
        public bool MQTTConnect
        {
            get
            {
                return _MQTTConnect;
            }
            set
            {
                if (_MQTTConnect != value)
                {
                    _MQTTConnect = value;
                    OnPropertyChanged("MQTTConnect");
                }
            }
        }

        /// <summary>
        /// Sets every public bool property to false through its setter; the string, decimal and int
        /// branches find no match here. PLCError and AreaError therefore end up false, unlike a new
        /// instance where both are true. Flags that change raise PropertyChanged, Running, Loading
        /// and Scram always do, and Scram also raises ValueChange if it was true.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Type type = GetType();
                // GetProperties returns the public properties in no guaranteed order, so the order
                // of the resulting notifications is not fixed.
                System.Reflection.PropertyInfo[] properties = type.GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    var item = properties[i];
                    // The type is matched by full name. All current properties are bool, so only
                    // the first branch applies until a property of another type is added.
                    if (item.PropertyType.FullName == typeof(System.Boolean).FullName)
                        item.SetValue(this, false);
                    else if (item.PropertyType.FullName == typeof(System.String).FullName)
                        item.SetValue(this, "");
                    else if (item.PropertyType.FullName == typeof(System.Decimal).FullName)
                        item.SetValue(this, decimal.Zero);
                    else if (item.PropertyType.FullName == typeof(System.Int32).FullName)
                        item.SetValue(this, 0);
                }
            }
            catch (Exception ex)
            {
                // An exception thrown by a handler during the reset stops the loop. The flags
                // already visited stay false, and the exception propagates to the caller.
                throw ex;
            }
        }
    }
}
