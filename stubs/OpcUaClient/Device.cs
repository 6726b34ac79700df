// Stand-in for the maker's OPC UA client library (Opc.Ua.Reference.Client.Device): the server list
// read from XML with XmlSerializer (List<Server> → <ArrayOfServer>). Only the fields the controller reads.
using System.Collections.Generic;

namespace Opc.Ua.Reference.Client.Device
{
    /// <summary>一台PLC（OPC服务器）</summary>
    public class Server
    {
        public int Num { get; set; }
        /// <summary>通讯类型：0 = ZJ（见 ServerType）</summary>
        public int CommType { get; set; }
        public string Name { get; set; }
        public List<Group> Groups { get; set; } = new List<Group>();
    }

    /// <summary>点位组</summary>
    public class Group
    {
        public string Name { get; set; }
        public int Num { get; set; }
        public List<Item> Items { get; set; } = new List<Item>();
    }

    /// <summary>点位</summary>
    public class Item
    {
        public int ClientHandle { get; set; }
        public int ServerHandle { get; set; }
        public string NodeId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string LanguageCode { get; set; }
        public string Description { get; set; }
        /// <summary>1 = Int16, 2 = Int32</summary>
        public int Byte { get; set; }
        public int DecimalDigit { get; set; }
        public int WritePriority { get; set; }
        public object Value { get; set; }
        public bool ResultID { get; set; }
        public string StatusCode { get; set; }

        internal Item Copy(object value, bool result)
        {
            Item item = (Item)MemberwiseClone();
            item.Value = value;
            item.ResultID = result;
            item.StatusCode = result ? "Good" : "BadNoValue";
            return item;
        }
    }
}
