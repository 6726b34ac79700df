// Stand-in for the maker's OPC UA client library (Opc.Ua.Reference.Client.Handshake): the
// Start/Request/Receive/Complete handshakes between PC and PLC. The caller feeds the PLC's bits into
// handshakeValue (from its subscription); the handshake writes the PC's bits through a group of its items.
// A handshake group lists its items in the order Start, Request, Receive, Complete.
using System.Collections.Generic;
using System.Linq;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event.ReceiveEvent;

namespace Opc.Ua.Reference.Client.Handshake
{
    /// <summary>交握点位的值；值改变时触发 ValueChange（索引 0 Start、1 Request、2 Receive、3 Complete、4 SinglePoint）</summary>
    public class HandshakeValue
    {
        public delegate void ValueChangeEventArgs(int AttributeIndex, bool Value);
        public event ValueChangeEventArgs ValueChange;
        private readonly bool[] values = new bool[5];

        public bool Start { get => values[0]; set => Set(0, value); }
        public bool Request { get => values[1]; set => Set(1, value); }
        public bool Receive { get => values[2]; set => Set(2, value); }
        public bool Complete { get => values[3]; set => Set(3, value); }
        public bool SinglePoint { get => values[4]; set => Set(4, value); }

        private void Set(int index, bool value)
        {
            if (values[index] == value) return;
            values[index] = value;
            ValueChange?.Invoke(index, value);
        }
    }

    #region PC 请求
    public interface IPCRequestHandshake
    {
        HandshakeValue handshakeValue { get; }
        event DeviceActionEventArgs DeviceActionComplete;
        void DeviceAction(int requestHandle);
    }

    /// <summary>PC 置 Start、Request；PLC 回 Receive、Complete 后触发 DeviceActionComplete，PC 再复位 Start、Request</summary>
    public class PCRequestHandshake : IPCRequestHandshake
    {
        private readonly IOpcuaGroup group;
        private bool pending;
        private int requestHandle;

        public HandshakeValue handshakeValue { get; } = new HandshakeValue();
        public event DeviceActionEventArgs DeviceActionComplete;

        public PCRequestHandshake(IOpcuaSession session, Group group) : this(session, group.Items, group.Name) { }

        public PCRequestHandshake(IOpcuaSession session, List<Item> items, string name)
        {
            group = session.CreateGroup(items, name);
            handshakeValue.ValueChange += (index, value) =>
            {
                lock (this)
                {
                    if (!pending || !handshakeValue.Receive || !handshakeValue.Complete) return;
                    pending = false;
                }
                DeviceActionComplete?.Invoke(name, requestHandle);
                Write(false);
            };
        }

        public void DeviceAction(int requestHandle)
        {
            lock (this)
            {
                this.requestHandle = requestHandle;
                pending = true;
            }
            Write(true);
        }

        private void Write(bool value)
        {
            Item[] items = group.Items.Take(2).ToArray();
            foreach (Item item in items) item.Value = value;
            group.AsyncWrite(items, value);
        }
    }

    public class ZJPCRequestHandshake : PCRequestHandshake
    {
        public ZJPCRequestHandshake(IOpcuaSession session, List<Item> items, string name) : base(session, items, name) { }
    }
    #endregion

    #region PLC 请求
    public interface IPLCRepuestHandshake
    {
        HandshakeValue handshakeValue { get; }
        event DeviceActionEventArgs DeviceActionComplete;
        event DeviceActionEventArgs ReceiveONComplete;
        event DeviceActionEventArgs RequestOFFComplete;
        event DeviceActionEventArgs ReceiveOFFComplete;
        void ReceiveCompleteON();
        void ReceiveCompleteOFF();
        void GetRequestOFF();
    }

    /// <summary>
    /// PLC 置 Request → DeviceActionComplete；ReceiveCompleteON/OFF 写 PC 的 Receive、Complete，写完触发
    /// ReceiveONComplete/ReceiveOFFComplete；GetRequestOFF 之后 PLC 复位 Request → RequestOFFComplete。
    /// </summary>
    public class PLCRepuestHandshake : IPLCRepuestHandshake
    {
        private readonly IOpcuaGroup group;
        private readonly string name;
        private bool awaitRequestOFF;

        public HandshakeValue handshakeValue { get; } = new HandshakeValue();
        public event DeviceActionEventArgs DeviceActionComplete;
        public event DeviceActionEventArgs ReceiveONComplete;
        public event DeviceActionEventArgs RequestOFFComplete;
        public event DeviceActionEventArgs ReceiveOFFComplete;

        public PLCRepuestHandshake(IOpcuaSession session, Group group)
        {
            name = group.Name;
            this.group = session.CreateGroup(group);
            this.group.AsyncWriteComplete += (items, requestHandle) =>
                ((bool)requestHandle ? ReceiveONComplete : ReceiveOFFComplete)?.Invoke(name, requestHandle);
            handshakeValue.ValueChange += (index, value) =>
            {
                if (index != 1) return;
                if (value)
                {
                    DeviceActionComplete?.Invoke(name, null);
                    return;
                }
                lock (this)
                {
                    if (!awaitRequestOFF) return;
                    awaitRequestOFF = false;
                }
                RequestOFFComplete?.Invoke(name, null);
            };
        }

        public void ReceiveCompleteON() => Write(true);

        public void ReceiveCompleteOFF() => Write(false);

        /// <summary>等待 PLC 复位 Request；已复位则立即触发 RequestOFFComplete</summary>
        public void GetRequestOFF()
        {
            lock (this)
            {
                awaitRequestOFF = handshakeValue.Request;
                if (awaitRequestOFF) return;
            }
            RequestOFFComplete?.Invoke(name, null);
        }

        private void Write(bool value)
        {
            Item[] items = group.Items.Skip(2).Take(2).ToArray();
            foreach (Item item in items) item.Value = value;
            group.AsyncWrite(items, value);
        }
    }

    public class ZJPLCRepuestHandshake : PLCRepuestHandshake
    {
        public ZJPLCRepuestHandshake(IOpcuaSession session, Group group) : base(session, group) { }
    }
    #endregion
}
