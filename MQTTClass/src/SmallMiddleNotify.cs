/*
 * Holds bindable status flags for two absorbing valves and their state flags, the middle scale's
 * discharge, low-level and await-discharge signals, plus two line numbers. Each setter stores the
 * value and raises PropertyChanged unconditionally, so repeated writes of the same value still
 * notify bound views. Dispose resets the whole object through reflection instead of naming each
 * property, so a later property of a handled type is reset without editing Dispose.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace MQTTClass
{
    public class SmallMiddleNotify: INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)//定义一个属性变更的通知 方法  
        {
            if (PropertyChanged != null)//判断事件处理程序不为空   
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));//引发事件，返回属性变更的名字
        }

        private bool _AbsorbingValve_01 = false;
        public bool AbsorbingValve_01
        {
            get
            {
                return _AbsorbingValve_01;
            }
            set
            {
                _AbsorbingValve_01 = value;
                OnPropertyChanged("AbsorbingValve_01");
            }
        }

        private bool _AbsorbingValve_02 = false;
        public bool AbsorbingValve_02
        {
            get
            {
                return _AbsorbingValve_02;
            }
            set
            {
                _AbsorbingValve_02 = value;
                OnPropertyChanged("AbsorbingValve_02");
            }
        }

        private bool _AbsorbingValveState_01 = false;
        public bool AbsorbingValveState_01
        {
            get
            {
                return _AbsorbingValveState_01;
            }
            set
            {
                _AbsorbingValveState_01 = value;
                OnPropertyChanged("AbsorbingValveState_01");
            }
        }

        private bool _AbsorbingValveState_02 = false;
        public bool AbsorbingValveState_02
        {
            get
            {
                return _AbsorbingValveState_02;
            }
            set
            {
                _AbsorbingValveState_02 = value;
                OnPropertyChanged("AbsorbingValveState_02");
            }
        }

        private bool _MiddleScaleDischarging = false;
        public bool MiddleScaleDischarging
        {
            get
            {
                return _MiddleScaleDischarging;
            }
            set
            {
                _MiddleScaleDischarging = value;
                OnPropertyChanged("MiddleScaleDischarging");
            }
        }

        private bool _LowLevel = false;
        public bool LowLevel
        {
            get
            {
                return _LowLevel;
            }
            set
            {
                _LowLevel = value;
                OnPropertyChanged("LowLevel");
            }
        }

        private bool _AwaitDischarged = false;
        public bool AwaitDischarged
        {
            get
            {
                return _AwaitDischarged;
            }
            set
            {
                _AwaitDischarged = value;
                OnPropertyChanged("AwaitDischarged");
            }
        }

        /// <summary>
        /// Starts at 1 and Line_02 at 2, but Dispose sets both to 0, so after a reset they no
        /// longer hold these starting numbers.
        /// </summary>
        private int _Line_01 = 1;
        public int Line_01
        {
            get
            {
                return _Line_01;
            }
            set
            {
                _Line_01 = value;
                OnPropertyChanged("Line_01");
            }
        }

        private int _Line_02 = 2;
        public int Line_02
        {
            get
            {
                return _Line_02;
            }
            set
            {
                _Line_02 = value;
                OnPropertyChanged("Line_02");
            }
        }

        public void Dispose()
        {
            try
            {
                Type type = this.GetType();
                // GetProperties returns the public instance properties, so the private fields are
                // reached only through their setters, and each reset raises PropertyChanged.
                PropertyInfo[] properties = type.GetProperties();
                foreach (var property in properties)
                {
                    // Types are compared by full name; a property of any other type, such as an
                    // enum or double, is left as it is. For example, AbsorbingValve_01 becomes
                    // false and Line_01 becomes 0.
                    if (property.PropertyType.FullName == typeof(bool).FullName)
                        property.SetValue(this, false, null);
                    else if (property.PropertyType.FullName == typeof(string).FullName)
                        property.SetValue(this, "", null);
                    else if (property.PropertyType.FullName == typeof(decimal).FullName)
                        property.SetValue(this, 0m, null);
                    else if (property.PropertyType.FullName == typeof(Int32).FullName)
                        property.SetValue(this, 0, null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

}
