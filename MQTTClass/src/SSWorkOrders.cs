/*
 * Keeps four fixed work-order display slots, numbered 1 to 4 through their Sort value, each
 * bindable through INotifyPropertyChanged. SSWorkOrders creates the slots once, and its Dispose
 * empties all four in place rather than replacing them, so bindings to each slot stay attached.
 * Every setter in SSWorkOrder raises PropertyChanged even when the value is unchanged.
 */
using System;
using System.ComponentModel;

namespace MQTTClass
{
    public class SSWorkOrders:IDisposable
    {
        public SSWorkOrder SSWorkOrder_01 { get; set; }

        public SSWorkOrder SSWorkOrder_02 { get; set; }

        public SSWorkOrder SSWorkOrder_03 { get; set; }

        public SSWorkOrder SSWorkOrder_04 { get; set; }

        /// <summary>
        /// The slots are created here and this class never sets them to null, which Dispose relies
        /// on when it calls each one.
        /// </summary>
        public SSWorkOrders() 
        {
            SSWorkOrder_01 = new SSWorkOrder(1);
            SSWorkOrder_02 = new SSWorkOrder(2);
            SSWorkOrder_03 = new SSWorkOrder(3);
            SSWorkOrder_04 = new SSWorkOrder(4);
        }

        public void Dispose()
        {
            SSWorkOrder_01.Dispose();
            SSWorkOrder_02.Dispose();
            SSWorkOrder_03.Dispose();
            SSWorkOrder_04.Dispose();
        }
    }

    public class SSWorkOrder : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)//定义一个属性变更的通知 方法  
        {
            if (PropertyChanged != null)//判断事件处理程序不为空   
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));//引发事件，返回属性变更的名字
        }
        private string _WorkOrderNo = "";
        private string _LineNo = "";
        private string _DLineNo = "";
        private Int32 _Batch = 0;
        private Int32 _Sort = 0;
        private Int32 _State = 0;

        private string _MisarrangeStatus = "";

        /// <summary>
        /// Setting Sort here raises PropertyChanged before any handler can be attached, so no
        /// handler receives it.
        /// </summary>
        public SSWorkOrder(int Sort)
        {
            this.Sort = Sort;
        }

        public string WorkOrderNo
        {
            get { return _WorkOrderNo; }
            set { _WorkOrderNo = value; OnPropertyChanged("WorkOrderNo"); }
        }

        public string LineNo
        {
            get { return _LineNo; }
            set
            {
                _LineNo = value; OnPropertyChanged("LineNo");
            }
        }

        public string DLineNo
        {
            get { return _DLineNo; }
            set
            {
                _DLineNo = value; OnPropertyChanged("DLineNo");
            }
        }

        public Int32 Batch
        {
            get { return _Batch; }
            set { _Batch = value; OnPropertyChanged("Batch"); }
        }

        public Int32 Sort
        {
            get { return _Sort; }
            set { _Sort = value; OnPropertyChanged("Sort"); }
        }

        public Int32 State
        {
            get { return _State; }
            set { _State = value; OnPropertyChanged("State"); }
        }

        public string MisarrangeStatus
        {
            get { return _MisarrangeStatus; }
            set { _MisarrangeStatus = value; OnPropertyChanged("MisarrangeStatus"); }
        }

        /// <summary>
        /// Clears every field back to its initial value except Sort, so a slot keeps its number and
        /// can be reused for the next order; each reset raises a PropertyChanged notification.
        /// </summary>
        public void Dispose()
        {
            WorkOrderNo = "";
            Batch = 0;
            LineNo = "";
            DLineNo = "";
            State = 0;
            MisarrangeStatus = "";
        }
    }
}
