/*
 * Holds status flags for a WPF view as bindable properties: Running, Ready, Pause, Auto, Manual,
 * Loacl, Remote, Scram, Loading, the error flags, the A and B light flags, Buzzer, Light, and the
 * database and MQTT connection flags. Each property is a backing field plus a setter that raises
 * PropertyChanged, but the setters follow two rules. FactoryDog, Running, Scram and Loading notify
 * on every assignment, while the rest notify only when the value really changes. Scram also raises
 * ValueChange on a real change, the only place this class raises that event.
 */
using ControllerLib.Business.Convert;
using System;
using System.ComponentModel;
using System.Windows;

namespace ControllerLib.Business.Component
{
    public class SystemState : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The event carries only the property name string, so renaming a property without changing
        /// its string stops change notification for it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// ValueChange passes the property name and the new value boxed as object.
        /// </summary>
        public delegate void ValueChangeEventArgs(String propertyName, object Value);
        public event ValueChangeEventArgs ValueChange;

        private Visibility _FactoryDog = Visibility.Collapsed;
        /// <summary>
        /// It is typed as WPF Visibility rather than bool, so it can bind straight to an element's
        /// Visibility; it starts as Collapsed and notifies on every assignment.
        /// </summary>
        public Visibility FactoryDog
        {
            get { return _FactoryDog; }
            set
            {
                if (_FactoryDog != value)
                {
                    _FactoryDog = value;
                }
                OnPropertyChanged("FactoryDog");
            }
        }

        private bool _Running = false;
        public bool Running
        {
            get { return _Running; }
            // It notifies on every assignment, so writing the same state again still raises
            // PropertyChanged each time.
            set
            {
                if (_Running != value)
                {
                    _Running = value;
                }
                OnPropertyChanged("Running");
            }
        }

        private bool _Ready = false;
        public bool Ready
        {
            get { return _Ready; }
            // Unlike Running, it notifies only on a real change, so assigning false while already
            // false raises nothing.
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
            // Pause, Auto, Manual, Loacl and Remote all start false and follow the
            // notify-on-change rule.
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
        public bool Auto
        {
            get { return _Auto; }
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
            get { return _Manual; }
            set
            {
                if (_Manual != value)
                {
                    _Manual = value;
                    OnPropertyChanged("Manual");
                }
            }
        }

        /// <summary>
        /// Loacl and Remote are independent fields, as are Auto and Manual; nothing here makes them
        /// mutually exclusive, so both of a pair can be true at once.
        /// </summary>
        private bool _Loacl = false;
        public bool Loacl
        {
            get { return _Loacl; }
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
        public bool Remote
        {
            get { return _Remote; }
            set
            {
                if (_Remote != value)
                {
                    _Remote = value;
                    OnPropertyChanged("Remote");
                }
            }
        }

        private bool _Scram = false;
        public bool Scram
        {
            get { return _Scram; }
            // On a real change, ValueChange fires first with the new value and PropertyChanged
            // follows; a repeated value skips ValueChange but still raises PropertyChanged.
            set
            {
                if (_Scram != value)
                {
                    _Scram = value;
                    if (ValueChange != null)
                        ValueChange("Scram", value);
                }
                OnPropertyChanged("Scram");
            }
        }

        private bool _Loading = false;
        public bool Loading
        {
            get { return _Loading; }
            // Like Running, it notifies on every assignment, even when the value is unchanged.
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
        /// PLCError and AreaError start true and notify only on change, so a first assignment of
        /// true raises nothing and a view reads the initial true directly.
        /// </summary>
        private bool _PLCError = true;
        public bool PLCError
        {
            get { return _PLCError; }
            set
            {
                if (_PLCError != value)
                {
                    _PLCError = value;
                    OnPropertyChanged("PLCError");
                }
            }
        }

        private bool _AreaError = true;
        public bool AreaError
        {
            get { return _AreaError; }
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
        /// The eight A and B light flags all start false and notify only when their value changes.
        /// </summary>
        private bool _ACallLight = false;
        public bool ACallLight
        {
            get { return _ACallLight; }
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
        public bool BCallLight
        {
            get { return _BCallLight; }
            set
            {
                if (_BCallLight != value)
                {
                    _BCallLight = value;
                    OnPropertyChanged("BCallLight");
                }
            }
        }

        /// <summary>
        /// The notified names keep the Meteringl spelling of AMeteringlLight and BMeteringlLight,
        /// so binding paths must use it exactly.
        /// </summary>
        private bool _AMeteringlLight = false;
        public bool AMeteringlLight
        {
            get { return _AMeteringlLight; }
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
        public bool BMeteringlLight
        {
            get { return _BMeteringlLight; }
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
        public bool ADischargeLight
        {
            get { return _ADischargeLight; }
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
        public bool BDischargeLight
        {
            get { return _BDischargeLight; }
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
        public bool AReadyLight
        {
            get { return _AReadyLight; }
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
        public bool BReadyLight
        {
            get { return _BReadyLight; }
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
        /// RemoteDatabaseConnection, PCError, Buzzer, Light and MQTTConnect start false until
        /// assigned and notify only on a real change.
        /// </summary>
        private bool _RemoteDatabaseConnection = false;
        public bool RemoteDatabaseConnection
        {
            get { return _RemoteDatabaseConnection; }
            set
            {
                if (_RemoteDatabaseConnection != value)
                {
                    _RemoteDatabaseConnection = value;
                    OnPropertyChanged("RemoteDatabaseConnection");
                }
            }
        }

        private bool _PCError = false;
        public bool PCError
        {
            get { return _PCError; }
            set
            {
                if (_PCError != value)
                {
                    _PCError = value;
                    OnPropertyChanged("PCError");
                }
            }
        }

        private bool _Buzzer = false;
        public bool Buzzer
        {
            get { return _Buzzer; }
            set
            {
                if (_Buzzer != value)
                {
                    _Buzzer = value;
                    OnPropertyChanged("Buzzer");
                }
            }
        }

        private bool _Light = false;
        public bool Light
        {
            get { return _Light; }
            set
            {
                if (_Light != value)
                {
                    _Light = value;
                    OnPropertyChanged("Light");
                }
            }
        }

        private bool _MQTTConnect = false;
        public bool MQTTConnect
        {
            get { return _MQTTConnect; }
            set
            {
                if (_MQTTConnect != value)
                {
                    _MQTTConnect = value;
                    OnPropertyChanged("MQTTConnect");
                }
            }
        }

        public void Dispose()
        {

        }




    }
}
