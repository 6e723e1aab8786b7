// Stand-in for the telematics server that DorveDex connects to (no real server can be had here).
// Frame: PacketType byte, varint length, protobuf body (Data deflated when agreed).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DorraDor;
using DorraDor.Packet;
using DorveDex.RPC;
using Google.Protobuf;
using Extension = DorraDor.Extension;

namespace DorraDorServer
{
    public class Server
    {
        private static readonly Dictionary<PacketType, MessageParser> Parsers = new Dictionary<PacketType, MessageParser>
        {
            { PacketType.Hello, Hello.Parser }, { PacketType.Auth, Auth.Parser }, { PacketType.DataAck, DataAck.Parser },
            { PacketType.CmdAck, CmdAck.Parser }, { PacketType.CmdRes, CmdRes.Parser }, { PacketType.CmdDelivered, CmdDelivered.Parser },
            { PacketType.DbData, DbData.Parser }, { PacketType.DbClose, DbClose.Parser }, { PacketType.Ack, Ack.Parser },
            { PacketType.Ping, Ping.Parser },
        };

        private readonly TcpListener listener;
        private readonly string extensions, login, password;
        private readonly object writeLock = new object();
        private readonly Dictionary<uint, string> commands = new Dictionary<uint, string>();
        private readonly ConcurrentDictionary<uint, Socket> dbraSockets = new ConcurrentDictionary<uint, Socket>();
        private Stream stream;
        private uint lastPacketId, lastCommandId, lastChannelId;

        /// <summary>What the client agreed in its Hello.</summary>
        public Extension Agreed { get; private set; }
        /// <summary>Every packet received, in order.</summary>
        public BlockingCollection<IPacket> Received { get; } = new BlockingCollection<IPacket>();
        public Action<string> Print = Console.WriteLine;
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public Server(int port, string extensions, string login, string password)
        {
            this.extensions = extensions;
            this.login = login;
            this.password = password;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Print("connected " + client.Client.RemoteEndPoint);
                stream = client.GetStream();
                Agreed = 0;
                Send(new Hello { Extensions = extensions, Name = "stand-in server" });
                try
                {
                    IPacket packet;
                    while ((packet = Read(stream)) != null)
                    {
                        Handle(packet);
                    }
                }
                catch (IOException)
                {
                }
                client.Close();
                Print("disconnected");
            }
        }

        private static IPacket Read(Stream input)
        {
            int type = input.ReadByte();
            if (type < 0)
            {
                return null;
            }
            int length = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = input.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                length |= (b & 0x7F) << shift;
                if (b < 0x80)
                {
                    break;
                }
            }
            byte[] body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = input.Read(body, read, length - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return (IPacket)Parsers[(PacketType)type].ParseFrom(body);
        }

        private void Handle(IPacket packet)
        {
            Print("< " + packet.AsShortText());
            switch (packet)
            {
                case Hello hello:
                    foreach (string name in hello.Extensions.Split(','))
                    {
                        if (Enum.TryParse(name, out Extension extension))
                        {
                            Agreed |= extension;
                        }
                    }
                    Send(new Ack { Code = true });
                    break;
                case Auth auth:
                    bool ok = auth.Login == login && auth.Password == password;
                    Send(new Ack { Code = ok, Message = ok ? "" : "Wrong login or password" });
                    break;
                case Ping _:
                    Send(new Ping());
                    break;
                case CmdRes res:
                    if (res.Code && commands.TryGetValue(res.CommandId, out string commandName))
                    {
                        Print("  " + Decode(commandName, res.Result));
                    }
                    break;
                case DbData data:
                    if (dbraSockets.TryGetValue(data.ChannelId, out Socket socket))
                    {
                        socket.Send(data.Data.ToByteArray());
                    }
                    break;
                case DbClose close:
                    if (dbraSockets.TryRemove(close.ChannelId, out Socket closed))
                    {
                        closed.Shutdown(SocketShutdown.Both);
                        closed.Close();
                    }
                    break;
            }
            Received.Add(packet);
        }

        private static IMessage Decode(string name, ByteString result)
        {
            switch (name)
            {
                case "GetDescriptions": return GetDescriptionsRes.Parser.ParseFrom(result);
                case "GetGroups": return GetGroupsRes.Parser.ParseFrom(result);
                case "GetZones": return GetZonesRes.Parser.ParseFrom(result);
                default: return GetSensorsRes.Parser.ParseFrom(result);
            }
        }

        public void Send(IPacket packet)
        {
            byte[] body = packet.ToByteArray();
            if (packet.Type == PacketType.Data && (Agreed & Extension.DeflateCompression) != 0)
            {
                using (MemoryStream compressed = new MemoryStream())
                {
                    using (DeflateStream deflate = new DeflateStream(compressed, CompressionMode.Compress, true))
                    {
                        deflate.Write(body, 0, body.Length);
                    }
                    body = compressed.ToArray();
                }
            }
            MemoryStream frame = new MemoryStream();
            frame.WriteByte((byte)packet.Type);
            for (uint length = (uint)body.Length; ; length >>= 7)
            {
                frame.WriteByte((byte)(length < 0x80 ? length : (length & 0x7F) | 0x80));
                if (length < 0x80)
                {
                    break;
                }
            }
            frame.Write(body, 0, body.Length);
            lock (writeLock)
            {
                stream.Write(frame.GetBuffer(), 0, (int)frame.Length);
            }
            Print("> " + packet.AsShortText());
        }

        /// <summary>
        /// Points from CSV lines: device id, time (yyyy-MM-dd HH:mm:ss, UTC), latitude, longitude,
        /// altitude, speed, direction, satellites, extra data (hex).
        /// </summary>
        public static List<Data.Types.GpsData> ReadCsv(string path)
        {
            List<Data.Types.GpsData> points = new List<Data.Types.GpsData>();
            foreach (string line in File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                string[] f = line.Split(',').Select(s => s.Trim()).ToArray();
                DateTime time = DateTime.ParseExact(f[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                points.Add(new Data.Types.GpsData
                {
                    DeviceId = f[0],
                    LogId = (uint)points.Count + 1,
                    Date = (ulong)new DateTimeOffset(time).ToUnixTimeSeconds(),
                    Latitude = int.Parse(f[2]),
                    Longitude = int.Parse(f[3]),
                    Altitude = int.Parse(f[4]),
                    Speed = uint.Parse(f[5]),
                    Direction = int.Parse(f[6]),
                    SattelitesCnt = uint.Parse(f[7]),
                    ExtraData = ByteString.CopyFrom(Enumerable.Range(0, f[8].Length / 2).Select(i => Convert.ToByte(f[8].Substring(i * 2, 2), 16)).ToArray())
                });
            }
            return points;
        }

        public void SendData(IEnumerable<Data.Types.GpsData> points)
        {
            Data data = new Data { PacketId = ++lastPacketId };
            data.GpsData.Add(points);
            Send(data);
        }

        public void SendCmdReq(string name, IMessage content = null)
        {
            CmdReq req = new CmdReq { CommandId = ++lastCommandId, Name = name };
            if (content != null)
            {
                req.Content = content.ToByteString();
            }
            commands[req.CommandId] = name;
            Send(req);
        }

        /// <summary>
        /// Relays each connection accepted on this loopback port as one DBRA channel.
        /// </summary>
        public int ListenDbra(int port)
        {
            TcpListener dbraListener = new TcpListener(IPAddress.Loopback, port);
            dbraListener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Socket socket = dbraListener.AcceptSocket();
                    uint channelId = ++lastChannelId;
                    dbraSockets[channelId] = socket;
                    Send(new DbOpen { ChannelId = channelId });
                    new Thread(() => Relay(channelId, socket)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)dbraListener.LocalEndpoint).Port;
        }

        private void Relay(uint channelId, Socket socket)
        {
            byte[] buffer = new byte[65536];
            try
            {
                int n;
                while ((n = socket.Receive(buffer)) > 0)
                {
                    Send(new DbData { ChannelId = channelId, Data = ByteString.CopyFrom(buffer, 0, n) });
                }
            }
            catch (Exception)
            {
            }
            if (dbraSockets.TryRemove(channelId, out _))
            {
                Send(new DbClose { ChannelId = channelId, Code = true });
                socket.Close();
            }
        }

        /// <summary>
        /// Takes received packets until one of type T comes, or fails after the timeout.
        /// </summary>
        public T Expect<T>(int seconds = 10) where T : IPacket
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (Received.TryTake(out IPacket packet, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (packet is T match)
                {
                    return match;
                }
            }
            throw new TimeoutException("No " + typeof(T).Name + " received");
        }
    }
}
