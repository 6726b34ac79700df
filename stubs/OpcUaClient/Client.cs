// Stand-in for the maker's OPC UA client library (Opc.Ua.Reference.Client, .Event.ReceiveEvent, .Enum).
// There is no OPC UA server here: every session works on PlcStandIn, the in-memory value table of the PLC.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event.ReceiveEvent;

namespace Opc.Ua.Reference.Client.Event.ReceiveEvent
{
    public delegate void SessionEventArgs(bool Status);
    public delegate void DataChangeEventHandler(Item[] values, object requestHandle);
    public delegate void AsyncCompleteEventHandler(Item[] ItemValues, object requestHandle);
    public delegate void DeviceActionEventArgs(object ActionEventArgs, object requestHandle);
    public delegate void TimeElapsedEventArgs(object[] ActionEventArgs);
}

namespace Opc.Ua.Reference.Client.Enum
{
    public static class OpcType { public const int WrapOpcUa = ServerType.ZJ02; }
}

namespace Opc.Ua.Reference.Client
{
    /// <summary>Server.CommType 的取值</summary>
    public static class ServerType { public const int ZJ02 = 0; }
    public static class CommType { public const int ZJ = ServerType.ZJ02; }

    #region PLC 替身
    /// <summary>
    /// 内存中的PLC：每个服务器 Num 一张表，以 NodeId 为键，进程内所有会话共用。
    /// 测试（或宿主）以 SetValue / GetValue 充当PLC；值只在有人写入时改变。
    /// </summary>
    public static class PlcStandIn
    {
        private static readonly Dictionary<int, Dictionary<string, object>> tables = new Dictionary<int, Dictionary<string, object>>();

        public static void SetValue(int serverNum, string nodeId, object value)
        {
            lock (tables)
            {
                if (!tables.ContainsKey(serverNum)) tables[serverNum] = new Dictionary<string, object>();
                tables[serverNum][nodeId] = value;
            }
        }

        /// <summary>从未写过的点位返回 false</summary>
        public static bool TryGetValue(int serverNum, string nodeId, out object value)
        {
            lock (tables)
            {
                value = null;
                return tables.ContainsKey(serverNum) && tables[serverNum].TryGetValue(nodeId, out value);
            }
        }

        /// <summary>从未写过的点位返回 null</summary>
        public static object GetValue(int serverNum, string nodeId)
        {
            TryGetValue(serverNum, nodeId, out object value);
            return value;
        }
    }
    #endregion

    #region 配置与会话
    public interface IOpcuaConfig { }

    public class OpcuaConfig : IOpcuaConfig
    {
        public OpcuaConfig(Server server) { }
    }

    public class ZJConfig : OpcuaConfig
    {
        public ZJConfig(Server server) : base(server) { }
    }

    public interface IOpcuaSession
    {
        event SessionEventArgs ConnectComplete;
        void Create();
        IOpcuaGroup CreateGroup(List<Item> items, string name);
        IOpcuaGroup CreateGroup(Group group);
    }

    public class OpcuaSession : IOpcuaSession
    {
        /// <summary>连接在后台完成，如同真实会话的网络往返</summary>
        private const int ConnectMilliseconds = 100;
        internal readonly int ServerNum;

        public event SessionEventArgs ConnectComplete;

        public OpcuaSession(IOpcuaConfig config, Server server, string name)
        {
            ServerNum = server.Num;
        }

        public void Create()
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(ConnectMilliseconds);
                ConnectComplete?.Invoke(true);
            });
        }

        public IOpcuaGroup CreateGroup(List<Item> items, string name) => new OpcuaGroup(ServerNum, items);

        public IOpcuaGroup CreateGroup(Group group) => CreateGroup(group.Items, group.Name);
    }

    public class ZJSession : OpcuaSession
    {
        public ZJSession(IOpcuaConfig config, Server server) : base(config, server, "") { }
    }
    #endregion

    #region 组：异步读写
    public interface IOpcuaGroup
    {
        List<Item> Items { get; }
        event AsyncCompleteEventHandler AsyncWriteComplete;
        event AsyncCompleteEventHandler AsyncReadComplete;
        void AsyncWrite(Item[] items, object requestHandle);
        void AsyncRead(Item[] items, object requestHandle);
    }

    internal class OpcuaGroup : IOpcuaGroup
    {
        private readonly int serverNum;
        public List<Item> Items { get; }
        public event AsyncCompleteEventHandler AsyncWriteComplete;
        public event AsyncCompleteEventHandler AsyncReadComplete;

        public OpcuaGroup(int serverNum, List<Item> items)
        {
            this.serverNum = serverNum;
            Items = items;
        }

        /// <summary>值写入PLC表，随后在后台线程触发 AsyncWriteComplete</summary>
        public void AsyncWrite(Item[] items, object requestHandle)
        {
            Item[] written = items.Select(i => i.Copy(i.Value, true)).ToArray();
            foreach (Item item in written) PlcStandIn.SetValue(serverNum, item.NodeId, item.Value);
            ThreadPool.QueueUserWorkItem(_ => AsyncWriteComplete?.Invoke(written, requestHandle));
        }

        /// <summary>读PLC表；从未写过的点位 ResultID 为 false</summary>
        public void AsyncRead(Item[] items, object requestHandle)
        {
            Item[] read = items.Select(i => i.Copy(PlcStandIn.GetValue(serverNum, i.NodeId), PlcStandIn.TryGetValue(serverNum, i.NodeId, out _))).ToArray();
            ThreadPool.QueueUserWorkItem(_ => AsyncReadComplete?.Invoke(read, requestHandle));
        }
    }
    #endregion

    #region 订阅
    public interface IOpcuaSubscription { }

    /// <summary>
    /// 每个发布周期比较PLC表，回调值变化的点位；第一次回调全部已有值的点位。
    /// </summary>
    public class OpcuaSubscription : IOpcuaSubscription
    {
        private const int PublishingInterval = 100;
        private readonly Dictionary<Item, object> lastValues = new Dictionary<Item, object>();
        private readonly Timer timer;

        public OpcuaSubscription(IOpcuaSession session, List<Item> items, string name, DataChangeEventHandler callback)
        {
            int serverNum = ((OpcuaSession)session).ServerNum;
            timer = new Timer(_ =>
            {
                List<Item> changed = new List<Item>();
                foreach (Item item in items)
                {
                    if (PlcStandIn.TryGetValue(serverNum, item.NodeId, out object value)
                        && !(lastValues.TryGetValue(item, out object last) && Equals(last, value)))
                    {
                        lastValues[item] = value;
                        changed.Add(item.Copy(value, true));
                    }
                }
                try
                {
                    if (changed.Count > 0) callback(changed.ToArray(), null);
                }
                finally
                {
                    timer.Change(PublishingInterval, Timeout.Infinite);
                }
            });
            timer.Change(PublishingInterval, Timeout.Infinite);
        }
    }

    public class ZJSubscription : OpcuaSubscription
    {
        public ZJSubscription(IOpcuaSession session, List<Item> items, string name, DataChangeEventHandler callback)
            : base(session, items, name, callback) { }
    }
    #endregion

    /// <summary>一次性倒计时：seconds 秒后以 Start 的参数触发 TimeElapsedComplete；Stop 取消</summary>
    public class Dountdown
    {
        private readonly int seconds;
        private Timer timer;
        public event TimeElapsedEventArgs TimeElapsedComplete;

        public Dountdown(int seconds)
        {
            this.seconds = seconds;
        }

        public void Start(params object[] ActionEventArgs)
        {
            Stop();
            timer = new Timer(_ => TimeElapsedComplete?.Invoke(ActionEventArgs), null, seconds * 1000, Timeout.Infinite);
        }

        public void Stop()
        {
            timer?.Dispose();
        }
    }
}
