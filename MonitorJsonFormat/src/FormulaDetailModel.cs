/*
 * Holds one material entry of a formula: the factory, line, work order and formula it belongs to,
 * the material, its set and actual values with upper and lower limits, equipment numbers, metering
 * state and timing. Only the eight field-backed properties (CurrentBatch, ScaleNo, Section,
 * MaterialNo, SetValue, ActualValue, MeteringEnum, BeltingType) raise PropertyChanged, so a bound
 * view refreshes only for them, and the auto-properties change silently. Those setters raise the
 * event on every assignment, even when the value is unchanged. Dispose releases nothing; it resets
 * properties through reflection. Because that goes through the setters, subscribers, which stay
 * attached, receive a burst of notifications.
 */
using System;

namespace MonitorJsonFormat
{
    public class FormulaDetailModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. The name is a plain string, so renaming a
        /// property without changing the literal in its setter leaves views bound to the new name
        /// without updates.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// 項次
        /// </summary>
        public Int64 DenseRank { get; set; }

        /// <summary>
        /// 工廠別
        /// </summary>
        public string BU_Code { get; set; } 

        /// <summary>
        /// 產線別
        /// </summary>
        public string LineNo { get; set; } 

        /// <summary>
        /// 工單號碼
        /// </summary>
        public string WorkOrderNo { get; set; } 

        /// <summary>
        /// 配方編碼
        /// </summary>
        public string FormulaNo { get; set; } 

        /// <summary>
        /// 配方名稱
        /// </summary>
        public string FormulaName { get; set; }

        /// <summary>
        /// 批數
        /// </summary>
        public int Batch { get; set; }

        
        /// <summary>
        /// Field initialisers give the notifying properties their starting values (0, "" or
        /// decimal.Zero). Auto-properties start at the CLR defaults instead, so the auto-property
        /// strings such as FormulaName begin as null rather than "".
        /// </summary>
        private int _CurrentBatch = 0;
        /// <summary>
        /// 目前序號表示配方內容物的種類數，有個編號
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

        private int _ScaleNo = 0;
        /// <summary>
        /// 秤號
        /// </summary>
        public int ScaleNo
        {
            get
            {
                return _ScaleNo;
            }
            set
            {
                _ScaleNo = value;
                OnPropertyChanged("ScaleNo");
            }
        }


        private int _Section = 0;
        /// <summary>
        /// 配方種類
        /// </summary>
        public int Section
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
        /// 間隔
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// 順序
        /// </summary>
        public Int64 Sequence { get; set; }


        private string _MaterialNo = "";
        /// <summary>
        /// 原料編碼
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

        /// <summary>
        /// 原料名稱
        /// </summary>
        public string MaterialName { get; set; }

        /// <summary>
        /// 原料種類
        /// </summary>
        public string MaterialType { get; set; }


        private decimal _SetValue = decimal.Zero;
        /// <summary>
        /// 設定值
        /// </summary>
        public decimal SetValue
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

        /// <summary>
        /// 速度
        /// </summary>
        public decimal Speed { get; set; }

        /// <summary>
        /// 下料量
        /// </summary>
        public decimal Drop { get; set; }

        /// <summary>
        /// 停止下料量
        /// </summary>
        public decimal StopValue { get; set; }

        /// <summary>
        /// 過磅上限
        /// </summary>
        public decimal OverproofUp { get; set; }

        /// <summary>
        /// 過磅下限
        /// </summary>
        public decimal OverproofDown { get; set; }

        /// <summary>
        /// 寸動
        /// </summary>
        public decimal Inch { get; set; }

        /// <summary>
        /// 導管編號
        /// </summary>
        public string ConduitNo { get; set; }

        /// <summary>
        /// 頻道編號
        /// </summary>
        public int ChannelNo { get; set; }

        /// <summary>
        /// 區塊編號
        /// </summary>
        public int AreaNo { get; set; }

        /// <summary>
        /// 桶號
        /// </summary>
        public int BarrelNo { get; set; }

        /// <summary>
        /// 桶編號
        /// </summary>
        public string BucketNo { get; set; }

        /// <summary>
        /// 桶編號群組，此欄位用於橡塑膠連線線倉合併倉位使用(暫時無用)
        /// </summary>
        public string BucketGroupNo { get; set; }


        private decimal _ActualValue = decimal.Zero;
        /// <summary>
        /// 實際值
        /// </summary>
        public decimal ActualValue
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
        /// The summary lists states 1 to 5. The field starts at 0, and Dispose sets it back to 0,
        /// so 0 means none of the listed states has been assigned yet.
        /// </summary>
        private int _MeteringEnum = 0;
        /// <summary>
        /// 計量狀態列舉(1.等待進料 2.進料中 3.等待計量 4.計量中 5.等待下一工站)
        /// </summary>
        public int MeteringEnum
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

        private string _BeltingType = "";
        /// <summary>
        /// 膠條型態 PieceWork、CompleteRoll
        /// </summary>
        public string BeltingType
        {
            get
            {
                return _BeltingType;
            }
            set
            {
                _BeltingType = value;
                OnPropertyChanged("BeltingType");
            }
        }

        /// <summary>
        /// StartTime, DenseRank, Sequence and AskTime are DateTime or Int64, and no Dispose branch
        /// handles those types. They therefore keep their values across a reset.
        /// </summary>
        public DateTime StartTime { get; set; }

        public int HighSpeedTime { get; set; }

        public int LowSpeedTime { get; set; }

        public long AskTime { get; set; }

        public bool Asking { get; set; }  
    

       /// <summary>
       /// Resets the model to blanks rather than freeing anything, so the instance can still be
       /// used afterwards. Take a model with MaterialNo "A1", Batch 3 and Asking true. After the
       /// call MaterialNo is "", Batch is 0 and Asking is false, and a PropertyChanged for
       /// "MaterialNo" is raised along the way.
       /// </summary>
       public void Dispose()
        {
            try
            {
                Type type = GetType();
                // GetProperties with no binding flags returns only the public properties, here
                // including the inherited ones. Reflection does not promise any order, so the
                // order in which change events fire is not fixed either.
                System.Reflection.PropertyInfo[] properties = type.GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    var item = properties[i];
                    // The branch is chosen by comparing type full names, which matches only the
                    // exact types bool, string, decimal and int. Int64, DateTime and nullable
                    // properties fall through every branch and are left untouched.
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
                // An exception from a setter or from a PropertyChanged handler stops the loop. The
                // properties already visited stay reset, and the exception reaches the caller of
                // Dispose.
                throw ex;
            }
        }
    }
}
