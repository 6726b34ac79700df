/*
 * Holds bindable flags and two line numbers for a view: the two AbsorbingValve flags with matching
 * state flags, plus MiddleScaleDischarging, LowLevel and AwaitDischarged. Every setter stores the
 * value and raises PropertyChanged with the property's name, without comparing it to the old
 * value, so writing the same value again still notifies.
 */
using ControllerLib.Business.Model;
using System.ComponentModel;
using System.Windows;

namespace ControllerLib.Business.Component
{
    public class SmallMiddleNotify: INotifyPropertyChanged
    {

        /// <summary>
        /// Bindings refresh only when the notified string matches the property name exactly, and
        /// each setter passes its own name as a literal, so renaming a property means changing its
        /// string too.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _AbsorbingValve_01 = false;
        public bool AbsorbingValve_01
        {
            get { return _AbsorbingValve_01; }
            set
            {
                // There is no comparison with the old value, so each assignment, repeated or not,
                // reaches every subscriber.
                _AbsorbingValve_01 = value;
                OnPropertyChanged("AbsorbingValve_01");
            }
        }
        private bool _AbsorbingValve_02 = false;
        public bool AbsorbingValve_02
        {
            get { return _AbsorbingValve_02; }
            set
            {
                _AbsorbingValve_02 = value;
                OnPropertyChanged("AbsorbingValve_02");
            }
        }
        /// <summary>
        /// The state flags use fields separate from AbsorbingValve_01 and AbsorbingValve_02, so
        /// setting one never changes the other.
        /// </summary>
        private bool _AbsorbingValveState_01 = false;
        public bool AbsorbingValveState_01
        {
            get { return _AbsorbingValveState_01; }
            set
            {
                _AbsorbingValveState_01 = value;
                OnPropertyChanged("AbsorbingValveState_01");
            }
        }
        private bool _AbsorbingValveState_02 = false;
        public bool AbsorbingValveState_02
        {
            get { return _AbsorbingValveState_02; }
            set
            {
                _AbsorbingValveState_02 = value;
                OnPropertyChanged("AbsorbingValveState_02");
            }
        }
        private bool _MiddleScaleDischarging = false;
        public bool MiddleScaleDischarging
        {
            get { return _MiddleScaleDischarging; }
            set
            {
                _MiddleScaleDischarging = value;
                OnPropertyChanged("MiddleScaleDischarging");
            }
        }
        /// <summary>
        /// All the flags start false, so a view shows them off until something assigns true.
        /// </summary>
        private bool _LowLevel = false;
        public bool LowLevel
        {
            get { return _LowLevel; }
            set
            {
                _LowLevel = value;
                OnPropertyChanged("LowLevel");
            }
        }
        private bool _AwaitDischarged = false;
        public bool AwaitDischarged
        {
            get { return _AwaitDischarged; }
            set
            {
                _AwaitDischarged = value;
                OnPropertyChanged("AwaitDischarged");
            }
        }
        /// <summary>
        /// Line_01 starts at 1 and Line_02 at 2; nothing here keeps them distinct or within a
        /// range, so any int is stored and notified.
        /// </summary>
        private int _Line_01 = 1;
        public int Line_01
        {
            get { return _Line_01; }
            set
            {
                _Line_01 = value;
                OnPropertyChanged("Line_01");
            }
        }
        private int _Line_02 = 2;
        public int Line_02
        {
            get { return _Line_02; }
            set
            {
                _Line_02 = value;
                OnPropertyChanged("Line_02");
            }
        }
    }
}
