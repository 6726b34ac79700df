/*
 * Holds the header of one work order: the checksum-style serial, factory and line, the order and
 * formula identity, batch counts, the order state and weights. Every property is field-backed and
 * raises PropertyChanged on each assignment, without comparing old and new values. Dispose resets
 * all string, int and decimal properties by reflection, going through those setters. Each reset
 * value is therefore announced to subscribers, which remain attached afterwards.
 */
using System;

namespace MonitorJsonFormat
{
    public class WorkOrderModel:System.ComponentModel.INotifyPropertyChanged,IDisposable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged using the literal name passed by each setter. A mismatch between
        /// that literal and the property name silently breaks binding updates for the property.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Unlike the other strings, _SerialNo has no initialiser, so SerialNo starts as null.
        /// After Dispose it becomes "", so callers may see either value for "no serial".
        /// </summary>
        private string _SerialNo;
        /// <summary>
        /// CheckSum
        /// </summary>
        public string SerialNo
        {
            get
            {
                return _SerialNo;
            }
            set
            {
                _SerialNo = value;
                OnPropertyChanged("SerialNo");
            }
        }


        private string _BU_Code = "";
        /// <summary>
        /// 工廠別
        /// </summary>
        public string BU_Code
        {
            get
            {
                return _BU_Code;
            }
            set
            {
                _BU_Code = value;
                OnPropertyChanged("BU_Code");
            }
        }

        private string _LineNo = "";
        /// <summary>
        /// 產線別
        /// </summary>
        public string LineNo
        {
            get
            {
                return _LineNo;
            }
            set
            {
                _LineNo = value;
                OnPropertyChanged("LineNo");
            }
        }

        private string _WorkOrderNo = "";
        /// <summary>
        /// 工單號碼
        /// </summary>
        public string WorkOrderNo
        {
            get
            {
                return _WorkOrderNo;
            }
            set
            {
                _WorkOrderNo = value;
                OnPropertyChanged("WorkOrderNo");
            }
        }

        private string _FormulaNo = "";
        /// <summary>
        /// 配方編碼
        /// </summary>
        public string FormulaNo
        {
            get
            {
                return _FormulaNo;
            }
            set
            {
                _FormulaNo = value;
                OnPropertyChanged("FormulaNo");
            }
        }

        private string _FormulaName = "";
        /// <summary>
        /// 配方名稱
        /// </summary>
        public string FormulaName
        {
            get
            {
                return _FormulaName;
            }
            set
            {
                _FormulaName = value;
                OnPropertyChanged("FormulaName");
            }
        }


        /// <summary>
        /// Batch, TargetBatch, FinishBatch and CurrentBatch are independent ints. No setter checks
        /// that finished or current counts stay within TargetBatch, so any relation between them
        /// must be kept by the code that assigns them.
        /// </summary>
        private int _Batch = 0;
        /// <summary>
        /// 回傳回報批號
        /// </summary>
        public int Batch
        {
            get
            {
                return _Batch;
            }
            set
            {
                _Batch = value;
                OnPropertyChanged("Batch");
            }
        }

        private int _TargetBatch = 0;
        /// <summary>
        /// 目標批數
        /// </summary>
        public int TargetBatch
        {
            get
            {
                return _TargetBatch;
            }
            set
            {
                _TargetBatch = value;
                OnPropertyChanged("TargetBatch");
            }
        }

        private int _FinishBatch = 0;
        /// <summary>
        /// 完成批數
        /// </summary>
        public int FinishBatch
        {
            get
            {
                return _FinishBatch;
            }
            set
            {
                _FinishBatch = value;
                OnPropertyChanged("FinishBatch");
            }
        }

        private int _CurrentBatch = 0;
        /// <summary>
        /// 目前批數
        /// </summary>
        public int CurrentBatch
        {
            get
            {
                return _CurrentBatch;
            }
            set
            {
                _CurrentBatch = value;
                OnPropertyChanged("CurrentBatch");
            }
        }

        /// <summary>
        /// The field starts at 1, which is Wait. Dispose sets every int to 0, so a disposed order
        /// reports state 0, which is none of the five listed values.
        /// </summary>
        private int _OrderState = 1;
        /// <summary>
        /// 工單狀態(Wait=1,Running=2,Pause=3,Complete=4,Delete=5)
        ///  Wait:等待中
        ///  Running:進行中
        ///  Pause:已暫停
        ///  Complete:已完工
        ///  Delete:已刪除
        /// </summary>
        public int OrderState
        {
            get
            {
                return _OrderState;
            }
            set
            {
                _OrderState = value;
                OnPropertyChanged("OrderState");
            }
        }

        /// <summary>
        /// OrderWeight and FinishWeight are decimals starting at decimal.Zero. No check here ties
        /// FinishWeight to OrderWeight.
        /// </summary>
        private decimal _OrderWeight = decimal.Zero;
        /// <summary>
        /// 工單重量
        /// </summary>
        public decimal OrderWeight
        {
            get
            {
                return _OrderWeight;
            }
            set
            {
                _OrderWeight = value;
                OnPropertyChanged("OrderWeight");
            }
        }

        private decimal _FinishWeight = decimal.Zero;
        /// <summary>
        /// 完成重量
        /// </summary>
        public decimal FinishWeight
        {
            get
            {
                return _FinishWeight;
            }
            set
            {
                _FinishWeight = value;
                OnPropertyChanged("FinishWeight");
            }
        }





        /// <summary>
        /// Resets the order in place by walking its public properties through reflection. Strings
        /// become "", ints 0 and decimals 0.0M, and each assignment raises PropertyChanged. For
        /// example, an order with WorkOrderNo "W1", OrderState 2 and FinishBatch 5 ends with "", 0
        /// and 0.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Type type = GetType();
                System.Reflection.PropertyInfo[] properties = type.GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    var item = properties[i];
                    // Decimals are reset with 0.0M rather than decimal.Zero. The two are equal,
                    // but 0.0M keeps one decimal place, so after Dispose OrderWeight.ToString()
                    // yields "0.0" where a new instance yields "0".
                    if (item.PropertyType.FullName == typeof(System.Boolean).FullName)
                        item.SetValue(this, false);
                    else if (item.PropertyType.FullName == typeof(System.String).FullName)
                        item.SetValue(this, "");
                    else if (item.PropertyType.FullName == typeof(System.Decimal).FullName)
                        item.SetValue(this, 0.0M);
                    else if (item.PropertyType.FullName == typeof(System.Int32).FullName)
                        item.SetValue(this, 0);
                }
            }
            catch (Exception ex)
            {
                // A failing setter or PropertyChanged handler stops the loop partway. Properties
                // visited before it stay reset, and the exception reaches the caller.
                throw ex;
            }
        }
    }
}
