/*
 * Tracks four handshake flags (Start, Request, Receive, Complete) for one order, as carried by
 * MWorkOrder.H_Operation, and raises HandshakeComplete once all four are true. Each flag's setter
 * ignores writes of the current value and otherwise calls AddrChange, so the event fires only on a
 * real transition, and the flags may be set in any order.
 */
namespace MQTTClass
{
    public class Handshake
    {
        public int LineNo { get; set; }

        public string FormulaCode { get; set; }

        public int DischargeLineNo { get; set; }

        public string WorkOrderNo { get; set; }

        public int Batch { get; set; }

        public bool Execute { get; set; }

        private bool _Start = false;
        public bool Start
        {
            get
            {
                return _Start;
            }
            set
            {
                // Writing true to a flag that is already true does nothing, so to raise
                // HandshakeComplete again at least one flag has to drop to false and come back.
                if (value != _Start)
                {
                    _Start = value;
                    AddrChange();
                }
            }
        }

        private bool _Request = false;
        public bool Request
        {
            get
            {
                return _Request;
            }
            set
            {
                if (value != _Request)
                {
                    _Request = value;
                    AddrChange();
                }
            }
        }

        private bool _Receive = false;
        public bool Receive
        {
            get
            {
                return _Receive;
            }
            set
            {
                if (value != _Receive)
                {
                    _Receive = value;
                    AddrChange();
                }
            }
        }

        private bool _Complete = false;
        public bool Complete
        {
            get
            {
                return _Complete;
            }
            set
            {
                if (value != _Complete)
                {
                    _Complete = value;
                    AddrChange();
                }
            }
        }

        public delegate void HandshakeActionEventArgs();
        public event HandshakeActionEventArgs HandshakeComplete;
        /// <summary>
        /// Checks for subscribers first; if none are attached when the fourth flag turns true, that
        /// completion is lost and is not replayed when a handler subscribes later.
        /// </summary>
        private void AddrChange()
        {
            if (HandshakeComplete != null)
            {
                if (Start == true && Request == true && Receive == true && Complete == true)
                {
                    this.HandshakeComplete();
                }
            }
        }
    }
}
