/*
 * Wraps one boolean point, such as a pipe or alarm state, and raises both the standard
 * PropertyChanged and its own ValueChange with the fixed Index when the value actually changes.
 */
using System.ComponentModel;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 单点状态（管道、报警）：值变化时带回自身序号
    /// </summary>
    public class StateValueModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public delegate void ValueChangeEventArgs(int AttributeIndex, bool Value);
        public event ValueChangeEventArgs ValueChange;

        /// <summary>
        /// 序号（从1开始）
        /// </summary>
        public int Index { get; }

        public StateValueModel(int Index)
        {
            this.Index = Index;
        }

        private bool _Value = false;
        public bool Value
        {
            get { return _Value; }
            set
            {
                // Writing the same value again raises neither event, so repeated identical updates
                // stay silent.
                if (_Value != value)
                {
                    _Value = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                    ValueChange?.Invoke(Index, value);
                }
            }
        }
    }
}
