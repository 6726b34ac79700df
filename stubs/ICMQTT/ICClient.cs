// Stand-in for the maker's MQTT client ICMQTT.ICClient (which sat on MQTTnet): speaks MQTT 3.1.1 over TCP
// itself. Connects by itself (shortly after construction), subscribes subTopic, reconnects after a drop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MQTTnet.Protocol;

namespace ICMQTT
{
    public class ClientOptions
    {
        public string clientId { get; set; }
        public string IP { get; set; }
        public int port { get; set; }
        public string uid { get; set; }
        public string pwd { get; set; }
    }

    public class ICClient
    {
        public delegate void DisconnectedEventHandler();
        public delegate void AsyncCompleteEventHandler2(string Topic, string SubMsg);
        public event DisconnectedEventHandler Connected;
        public event DisconnectedEventHandler Disconnected;
        public event AsyncCompleteEventHandler2 MessageReceived2;

        private const ushort KeepAliveSeconds = 60;
        /// <summary>首次连接前稍候，调用者在构造之后才挂上 Connected 的处理</summary>
        private const int FirstConnectMilliseconds = 100;
        private readonly ClientOptions options;
        private readonly string subTopic;
        private Stream stream;
        private ushort packetId;

        public ICClient(ClientOptions options, string subTopic)
        {
            this.options = options;
            this.subTopic = subTopic;
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Publish(string topic, string payload) => Publish(topic, payload, MqttQualityOfServiceLevel.AtMostOnce);

        /// <summary>未连接时消息丢弃</summary>
        public void Publish(string topic, string payload, MqttQualityOfServiceLevel qos)
        {
            List<byte> body = Str(topic);
            if (qos != MqttQualityOfServiceLevel.AtMostOnce) body.AddRange(NextId());
            body.AddRange(Encoding.UTF8.GetBytes(payload ?? ""));
            Send(0x30 | ((int)qos << 1), body);
        }

        /// <summary>连接、订阅、接收；断开后 5 秒重连</summary>
        private void Run()
        {
            Thread.Sleep(FirstConnectMilliseconds);
            while (true)
            {
                bool connected = false;
                try
                {
                    using (TcpClient tcp = new TcpClient(options.IP, options.port))
                    {
                        Stream s = tcp.GetStream();
                        List<byte> body = Str("MQTT");
                        bool user = !string.IsNullOrEmpty(options.uid), pass = !string.IsNullOrEmpty(options.pwd);
                        body.Add(4);
                        body.Add((byte)(0x02 | (user ? 0x80 : 0) | (pass ? 0x40 : 0)));
                        body.Add(KeepAliveSeconds >> 8);
                        body.Add(KeepAliveSeconds & 0xFF);
                        body.AddRange(Str(options.clientId));
                        if (user) body.AddRange(Str(options.uid));
                        if (pass) body.AddRange(Str(options.pwd));
                        Write(s, 0x10, body);
                        byte[] ack = Read(s, out int type);
                        if (type != 0x20 || ack[1] != 0) throw new IOException("CONNACK " + ack[1]);

                        body = new List<byte>(NextId());
                        body.AddRange(Str(subTopic));
                        body.Add(0);
                        Write(s, 0x82, body);
                        stream = s;
                        connected = true;
                        Connected?.Invoke();
                        using (new Timer(_ => Send(0xC0, new List<byte>()), null, KeepAliveSeconds * 500, KeepAliveSeconds * 500))
                        {
                            while (true)
                            {
                                byte[] packet = Read(s, out type);
                                if ((type & 0xF0) == 0x30) Received(packet, (type >> 1) & 3);
                                else if (type == 0x50) Send(0x62, new List<byte> { packet[0], packet[1] }); // PUBREC → PUBREL
                            }
                        }
                    }
                }
                catch (Exception) { }
                stream = null;
                if (connected) Disconnected?.Invoke();
                Thread.Sleep(5000);
            }
        }

        private void Received(byte[] packet, int qos)
        {
            int len = (packet[0] << 8) | packet[1];
            int start = 2 + len + (qos > 0 ? 2 : 0);
            if (qos == 1) Send(0x40, new List<byte> { packet[2 + len], packet[3 + len] }); // PUBACK
            MessageReceived2?.Invoke(Encoding.UTF8.GetString(packet, 2, len), Encoding.UTF8.GetString(packet, start, packet.Length - start));
        }

        private void Send(int type, List<byte> body)
        {
            Stream s = stream;
            if (s == null) return;
            try { Write(s, type, body); } catch (Exception) { }
        }

        private byte[] NextId()
        {
            ushort id = ++packetId == 0 ? ++packetId : packetId;
            return new[] { (byte)(id >> 8), (byte)id };
        }

        private static List<byte> Str(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            List<byte> list = new List<byte> { (byte)(bytes.Length >> 8), (byte)bytes.Length };
            list.AddRange(bytes);
            return list;
        }

        private static void Write(Stream s, int type, List<byte> body)
        {
            List<byte> packet = new List<byte> { (byte)type };
            int len = body.Count;
            do
            {
                byte b = (byte)(len % 128);
                len /= 128;
                packet.Add(len > 0 ? (byte)(b | 0x80) : b);
            } while (len > 0);
            packet.AddRange(body);
            lock (s) s.Write(packet.ToArray(), 0, packet.Count);
        }

        private static byte[] Read(Stream s, out int type)
        {
            type = ReadByte(s);
            int len = 0, shift = 0, b;
            do
            {
                b = ReadByte(s);
                len |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            byte[] body = new byte[len];
            for (int read = 0; read < len;)
            {
                int n = s.Read(body, read, len - read);
                if (n <= 0) throw new IOException("closed");
                read += n;
            }
            return body;
        }

        private static int ReadByte(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0) throw new IOException("closed");
            return b;
        }
    }
}
