/*
 * Holds one material step of a rubber formula: the material code, name, barcode and type, its set
 * value, drop amount and limits, the measured value, metering state and timing, plus a barcode
 * error text. Weights are double here, unlike the decimal used by FormulaDetailModel, so anything
 * copying values between the two models must convert them. Every field-backed setter raises
 * PropertyChanged on each assignment, whether or not the value changed. StartTime, HighSpeedTime
 * and LowSpeedTime are auto-properties and never notify. Dispose resets a fixed list of properties
 * by direct assignment instead of by reflection.
 */
using System;

namespace MonitorJsonFormat
{
    /// <summary>
    /// 橡膠配方明細
    /// </summary>
    public class RubberFormulaDetailModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with a hard-coded property name. Each setter must pass exactly
        /// its own property's name for bindings to refresh.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Section is the one field-backed property that Dispose does not reset, so it survives a
        /// Dispose call.
        /// </summary>
        private int _Section = 0;
        /// <summary>
        /// 配方編碼
        /// </summary>
        public Int32 Section
        {
            get
            {
                return _Section;
            }
            set
            {
                _Section = value;
                OnPropertyChanged("Section");
            }
        }

        /// <summary>
        /// Sequence counts the steps of the formula from 1 upward, and Dispose returns it to 0.
        /// Code that derives from Sequence whether a barcode scan is needed sees 0 after a reset.
        /// </summary>
        private Int64 _Sequence = 0;
        /// <summary>
        /// 配方順序(1..2..3..4..5..6..)，該順序檢驗是否需要掃碼
        /// </summary>
        public Int64 Sequence
        {
            get
            {
                return _Sequence;
            }
            set
            {
                _Sequence = value;
                OnPropertyChanged("Sequence");
            }
        }

        private string _MaterialNo = "";
        /// <summary>
        /// 原料編號
        /// </summary>
        public string MaterialNo
        {
            get
            {
                return _MaterialNo;
            }
            set
            {
                _MaterialNo = value;
                OnPropertyChanged("MaterialNo");
            }
        }

        private string _MaterialName = "";
        /// <summary>
        /// 原料名稱
        /// </summary>
        public string MaterialName
        {
            get
            {
                return _MaterialName;
            }
            set
            {
                _MaterialName = value;
                OnPropertyChanged("MaterialName");
            }
        }

        private string _MaterialBarcode = "";
        /// <summary>
        /// 原料條碼
        /// </summary>
        public string MaterialBarcode
        {
            get
            {
                return _MaterialBarcode;
            }
            set
            {
                _MaterialBarcode = value;
                OnPropertyChanged("MaterialBarcode");
            }
        }

        private string _MaterialType = "";
        /// <summary>
        /// 原料類別
        /// </summary>
        public string MaterialType
        {
            get
            {
                return _MaterialType;
            }
            set
            {
                _MaterialType = value;
                OnPropertyChanged("MaterialType");
            }
        }


        /// <summary>
        /// All five numeric values use double and start at 0. Comparing ActualValue against the
        /// OverproofUp and OverproofDown limits is therefore subject to binary rounding; for
        /// example, 0.1 + 0.2 is stored slightly above 0.3.
        /// </summary>
        private double _SetValue = 0;
        /// <summary>
        /// 設定值
        /// </summary>
        public double SetValue
        {
            get
            {
                return _SetValue;
            }
            set
            {
                _SetValue = value;
                OnPropertyChanged("SetValue");
            }
        }

        private double _Drop = 0;
        /// <summary>
        /// 停止下料量
        /// </summary>
        public double Drop
        {
            get
            {
                return _Drop;
            }
            set
            {
                _Drop = value;
                OnPropertyChanged("Drop");
            }
        }

        private double _OverproofUp = 0;
        /// <summary>
        /// 允許上限
        /// </summary>
        public double OverproofUp
        {
            get
            {
                return _OverproofUp;
            }
            set
            {
                _OverproofUp = value;
                OnPropertyChanged("OverproofUp");
            }
        }

        private double _OverproofDown = 0;
        /// <summary>
        /// 允許下限
        /// </summary>
        public double OverproofDown
        {
            get
            {
                return _OverproofDown;
            }
            set
            {
                _OverproofDown = value;
                OnPropertyChanged("OverproofDown");
            }
        }


        private double _ActualValue = 0;
        /// <summary>
        /// 實際值
        /// </summary>
        public double ActualValue
        {
            get
            {
                return _ActualValue;
            }
            set
            {
                _ActualValue = value;
                OnPropertyChanged("ActualValue");
            }
        }

        /// <summary>
        /// 開始下料時間
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 高速計量時間
        /// </summary>
        public Int32 HighSpeedTime { get; set; }

        /// <summary>
        /// 低速計量時間
        /// </summary>
        public Int32 LowSpeedTime { get; set; }

        /// <summary>
        /// The documented states are 0 (not metered), 1 (high speed), 2 (low speed) and 3 (drop
        /// finished). A fresh instance and one that has been disposed both sit at 0.
        /// </summary>
        private Int32 _MeteringEnum = 0;
        /// <summary>
        /// 計量狀態(0:未計量、1:高速、2:低速、3:下料完成)
        /// </summary>
        public Int32 MeteringEnum
        {
            get
            {
                return _MeteringEnum;
            }
            set
            {
                _MeteringEnum = value;
                OnPropertyChanged("MeteringEnum");
            }
        }

        private string _BarcodeErrorMessage = "";
        /// <summary>
        /// 條碼異常訊息
        /// </summary>
        public string BarcodeErrorMessage
        {
            get
            {
                return _BarcodeErrorMessage;
            }
            set
            {
                _BarcodeErrorMessage = value;
                OnPropertyChanged("BarcodeErrorMessage");
            }
        }


        /// <summary>
        /// Clears the step for reuse by assigning each listed property. Each assignment to a
        /// field-backed property raises PropertyChanged, in the order written here. Only explicitly
        /// listed properties are reset, so a new property stays untouched until it is added to this
        /// list.
        /// </summary>
        public void Dispose()
        {
            ActualValue = 0;
            Drop = 0;
            // HighSpeedTime and LowSpeedTime are auto-properties, so resetting them raises no
            // event. A view showing them will not refresh from this call.
            HighSpeedTime = 0;
            LowSpeedTime = 0;
            MaterialName = "";
            MaterialNo = "";
            MaterialType = "";
            OverproofDown = 0;
            OverproofUp = 0;
            MeteringEnum = 0;
            Sequence = 0;
            SetValue = 0;
            // StartTime is set to the current local time rather than to DateTime.MinValue. A
            // disposed step therefore looks as if it has just started, and any elapsed-time
            // calculation restarts from this moment.
            StartTime = DateTime.Now;
            BarcodeErrorMessage = "";
            MaterialBarcode = "";
        }
    }
}
