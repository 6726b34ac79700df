/*
 * Holds a single bindable Ready flag, and its setter raises PropertyChanged on every assignment,
 * even when the value is unchanged.
 */
using System;
using System.ComponentModel;
namespace ControllerLib.Business.Component
{
    public class SmallSystemState : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public delegate void ValueChangeEventArgs(String propertyName, object Value);
        public event ValueChangeEventArgs ValueChange;

        private bool _Ready = false;
        public bool Ready
        {
            get { return _Ready; }
            set
            {
                if (_Ready != value)
                {
                    _Ready = value;
                }
                OnPropertyChanged("Ready");
            }
        }

        /// <summary>
        /// Dispose assigns false through the setter, so any subscriber still attached receives a
        /// PropertyChanged for Ready.
        /// </summary>
        public void Dispose()
        {
            Ready = false;
        }




    }
}
