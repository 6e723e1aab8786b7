/*
 * Drives the client side of one server connection through the phases Handshake, Authenticate,
 * Network and Terminate, which are kept in the shared Worker object. Decoded packets arrive in
 * ChannelRead, which accepts only the packet types allowed in the current phase and closes the
 * connection on anything else. Hello negotiates extensions into worker.extension, which the packet
 * encoder and decoder also read to decide on Deflate compression, and Ack leads to authentication
 * and then to Network. In Network it stores Data through worker.db, answers RPC requests, relays
 * database traffic to per-channel Client objects and clears the pending-ping flag. Every channel
 * event and every write calls worker.Touch().
 */
using DorraDor;
using DorraDor.Packet;
using DorveDex.RPC;
using log4net;
using System;
using System.Collections.Generic;
using DotNetty.Handlers.Timeout;
using DotNetty.Transport.Channels;
using DotNetty.Codecs;
using System.Net.Sockets;
using Google.Protobuf;
using MySqlConnector;
using DorveDex.DBRA;
using System.Threading.Tasks;
using Extension = DorraDor.Extension;

namespace DorveDex
{
    /// <summary>
    /// PacketDecoder and PacketEncoder look this handler up in the pipeline and read
    /// worker.extension through the public worker field, so it must sit in the same pipeline as
    /// they do.
    /// </summary>
    public class MainLogicHandler : ChannelHandlerAdapter
    {
        private readonly ILog log;
        public Worker worker;

        /// <summary>
        /// Guards dbraClients: DbOpen, DbData and DbClose each take it before touching the map.
        /// </summary>
        private readonly object dbraClientsLock = new object();
        /// <summary>
        /// Relay clients keyed by the ChannelId the server gives in DbOpen; an entry lives from
        /// DbOpen until the matching DbClose.
        /// </summary>
        private readonly Dictionary<uint, Client> dbraClients = new Dictionary<uint, Client>();

        public MainLogicHandler(Worker worker, ILog log)
        {
            this.worker = worker;
            this.log = log;
            worker.Touch();
        }

        /// <summary>
        /// Set in ChannelRegistered and null before that.
        /// </summary>
        public IChannel Channel { get; private set; }

        /// <summary>
        /// Removes the client for the channel id and then stops it; an id with no entry is ignored,
        /// so a repeated DbClose does nothing.
        /// </summary>
        private void CommandDbClose(IChannelHandlerContext context, DbClose packetDbClose)
        {
            lock (dbraClientsLock)
            {
                if (dbraClients.ContainsKey(packetDbClose.ChannelId))
                {
                    Client dbraClient = dbraClients[packetDbClose.ChannelId];
                    dbraClients.Remove(packetDbClose.ChannelId);
                    dbraClient.Stop();
                }
            }
        }

        /// <summary>
        /// Forwards the payload to the relay client's own channel; data for an id with no open
        /// client is dropped silently.
        /// </summary>
        private void CommandDbData(IChannelHandlerContext context, DbData packetDbData)
        {
            lock (dbraClientsLock)
            {
                if (dbraClients.ContainsKey(packetDbData.ChannelId))
                {
                    Client dbraClient = dbraClients[packetDbData.ChannelId];
                    try
                    {
                        // The write is waited on while dbraClientsLock is held, so DbOpen, DbData
                        // and DbClose for every channel wait until it completes.
                        dbraClient.clientChannel.WriteAndFlushAsync(packetDbData.Data.ToByteArray()).Wait();
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                        // On a failed write the client's channel is closed, but the map entry
                        // stays until the server sends DbClose for that id.
                        dbraClient.clientChannel.CloseAsync();
                    }
                }
            }
        }

        private void CommandDbOpen(IChannelHandlerContext context, DbOpen packetDbOpen)
        {
            // The relay target host and port come from the worker's own connection string; the
            // Client also receives this connection's channel.
            MySqlConnectionStringBuilder mySqlConnectionStringBuilder = new MySqlConnectionStringBuilder(worker.workerConfig.ConnectionString);
            Client dbraClient = new Client(packetDbOpen.ChannelId, log, context.Channel, mySqlConnectionStringBuilder.Server, mySqlConnectionStringBuilder.Port);
            lock (dbraClientsLock)
            {
                // Dictionary.Add throws on a ChannelId already present, so a second DbOpen for an
                // open id fails here, before Run.
                dbraClients.Add(packetDbOpen.ChannelId, dbraClient);
            }
            // Run is called outside the lock.
            dbraClient.Run();
        }

        private void CommandCmdDelivered(IChannelHandlerContext context, CmdDelivered packetCmdDelivered)
        {
            log.Debug(packetCmdDelivered);
        }

        /// <summary>
        /// CmdAck from the server needs no action; it is accepted so that it does not fall to the
        /// wrong-packet branch.
        /// </summary>
        private void CommandCmdAck(IChannelHandlerContext context, CmdAck packetCmdAck)
        {
        }

        /// <summary>
        /// Acknowledges the request at once with CmdAck, then runs the named RPC and answers with a
        /// CmdRes carrying the same CommandId. Results are protobuf messages serialized into
        /// Result; an unknown name yields Code false and a message instead.
        /// </summary>
        private void CommandCmdReq(IChannelHandlerContext context, CmdReq packetCmdReq)
        {
            context.WriteAndFlushAsync(new CmdAck
            {
                CommandId = packetCmdReq.CommandId,
                Code = true
            });
            CmdRes cmdRes = new CmdRes
            {
                CommandId = packetCmdReq.CommandId
            };
            // RPC
            switch (packetCmdReq.Name)
            {
                // Запросить список описаний
                case "GetDescriptions":
                    // Only GetDescriptions reads parameters, parsing Content as
                    // GetDescriptionsParams; malformed Content throws here, before any CmdRes is
                    // sent.
                    cmdRes.Result = worker.db.RPCGetDescriptions(GetDescriptionsParams.Parser.ParseFrom(packetCmdReq.Content)).ToByteString();
                    cmdRes.Code = true;
                    break;
                // Запросить список групп
                case "GetGroups":
                    cmdRes.Result = worker.db.RPCGetGroups().ToByteString();
                    cmdRes.Code = true;
                    break;
                case "GetZones":
                    // GetZones is the only query that also receives the negotiated extensions.
                    cmdRes.Result = worker.db.RPCGetZones(worker.extension).ToByteString();
                    cmdRes.Code = true;
                    break;
                // Запросить список датчиков
                case "GetSensors":
                    cmdRes.Result = worker.db.RPCGetSensors().ToByteString();
                    cmdRes.Code = true;
                    break;
                // Неизвестный RPC запрос
                default:
                    cmdRes.Code = false;
                    cmdRes.Message = "Unknown RPC request '" + packetCmdReq.Name + "'";
                    break;
            }
            context.WriteAndFlushAsync(cmdRes);
        }

        /// <summary>
        /// An incoming Ping is taken as the reply to the worker's own ping and clears
        /// waitingPingReply, which the service loop checks before stopping a worker on ping
        /// timeout.
        /// </summary>
        private void CommandPing(IChannelHandlerContext context)
        {
            if (worker.waitingPingReply)
            {
                worker.waitingPingReply = false;
            }
        }

        /// <summary>
        /// In Handshake an Ack moves the phase to Authenticate and sends Auth; in Authenticate,
        /// Code true moves to Network and false ends the connection.
        /// </summary>
        private void CommandAck(IChannelHandlerContext context, Ack packetAck)
        {
            if (worker.phase == Phase.Handshake)
            {
                worker.phase = Phase.Authenticate;
                log.Debug("Phase: AUTHENTICATE");
                Auth packetAuth = new Auth();
                // Credentials come from POP3PumpSettings when UsePOP3PumpSettings is true,
                // otherwise from the worker config.
                if (worker.workerConfig.UsePOP3PumpSettings == true)
                {
                    packetAuth.Login = worker.POP3PumpSettings["Login"];
                    packetAuth.Password = worker.POP3PumpSettings["Password"];
                }
                else
                {
                    packetAuth.Login = worker.workerConfig.Login;
                    packetAuth.Password = worker.workerConfig.Password;
                }
                // Database name and credentials are sent only when DBRA was agreed and the
                // database is MySQL; they come from the same connection string that DbOpen later
                // uses for host and port.
                if ((worker.extension & Extension.DBRA) == Extension.DBRA && worker.workerConfig.DBType == DBType.MySQL)
                {
                    MySqlConnectionStringBuilder mySqlConnectionStringBuilder = new MySqlConnectionStringBuilder(worker.workerConfig.ConnectionString);
                    packetAuth.Db = new Auth.Types.DB
                    {
                        Type = Auth.Types.DB.Types.Type.MySql,
                        Name = mySqlConnectionStringBuilder.Database,
                        User = mySqlConnectionStringBuilder.UserID,
                        Password = mySqlConnectionStringBuilder.Password
                    };
                }
                context.WriteAndFlushAsync(packetAuth);
            }
            else if (worker.phase == Phase.Authenticate)
            {
                if (packetAck.Code)
                {
                    worker.phase = Phase.Network;
                    log.Debug("Phase: NETWORK");
                }
                else
                {
                    // Wrong credentials end the connection with phase Terminate; no Ack is sent
                    // back.
                    CommandTerm(context, "Неправильный логин или пароль");
                }
            }
        }

        private void CommandData(IChannelHandlerContext context, Data packetData)
        {
            DataAck packetDataAck = new DataAck
            {
                PacketId = packetData.PacketId
            };
            // SaveData runs under worker.dbSync; the DataAck echoes PacketId and carries
            // SaveData's result code and message, and it is sent whether or not saving succeeded.
            lock (worker.dbSync)
            {
                var (resultCode, errorMessage) = worker.db.SaveData(packetData, worker.mobitels, worker.extension);
                packetDataAck.Code = resultCode;
                packetDataAck.Message = errorMessage;
            }
            context.WriteAndFlushAsync(packetDataAck);
        }

        /// <summary>
        /// Builds the reply Hello from the server's offered extensions and this worker's config,
        /// stores the agreed set in worker.extension and sends it with Program.UserAgent as the
        /// name.
        /// </summary>
        private void CommandHello(IChannelHandlerContext context, Hello packetHello)
        {
            Extension serverExtensions = 0;
            Extension agreedExtensions = 0; //Общее в наших расширениях и том, что прислал сервер

            //Перекладываем расширения, которые передают нам, в список
            foreach (Extension extension in worker.ParseExtensions(packetHello.Extensions))
            {
                serverExtensions |= extension;
            }

            // With no Extensions in config, the agreed set is the server's offer filtered by what
            // this client supports, and Imei is always included even if it was not offered.
            // Example: the server offers Odometer and DBRA and DBType is not MySQL, so the agreed
            // set is Imei|Odometer.
            if (worker.workerConfig.Extensions == "")
            {
                //Пытаемся найти соответствие всему, что умеем
                agreedExtensions |= Extension.Imei;
                // SensorBitMask also needs RawExtraData in config, just as DBRA also needs a MySQL
                // database.
                if (serverExtensions.HasFlag(Extension.SensorBitMask) && worker.workerConfig.RawExtraData)
                {
                    agreedExtensions |= Extension.SensorBitMask;
                }
                if (serverExtensions.HasFlag(Extension.ExtendedIgnitionState))
                {
                    agreedExtensions |= Extension.ExtendedIgnitionState;
                }
                if (serverExtensions.HasFlag(Extension.Odometer))
                {
                    agreedExtensions |= Extension.Odometer;
                }
                if (serverExtensions.HasFlag(Extension.DeflateCompression))
                {
                    agreedExtensions |= Extension.DeflateCompression;
                }
                if (serverExtensions.HasFlag(Extension.DBRA) && worker.workerConfig.DBType == DBType.MySQL)
                {
                    agreedExtensions |= Extension.DBRA;
                }
                if (serverExtensions.HasFlag(Extension.GeoZones))
                {
                    agreedExtensions |= Extension.GeoZones;
                }
                if (serverExtensions.HasFlag(Extension.AllSensorsBitMask))
                {
                    agreedExtensions |= Extension.AllSensorsBitMask;
                }
            }
            else
            {
                //Указываем, что могем
                foreach (Extension extension in worker.ParseExtensions(worker.workerConfig.Extensions))
                {
                    agreedExtensions |= extension;
                }
            }

            // Set before the reply goes out; the decoder and encoder read it for each Data packet
            // to decide on Deflate.
            worker.extension = agreedExtensions;

            // Extensions are sent as the enum's text form with spaces removed, so "A, B" becomes
            // "A,B".
            context.WriteAndFlushAsync(new Hello
            {
                Extensions = agreedExtensions.ToString().Replace(" ", ""),
                Name = Program.UserAgent
            });
        }

        /// <summary>
        /// Logs the error, sends an Ack with Code false only when sendAck is set, sets phase
        /// Terminate and closes the channel; any packet read before the close completes falls to
        /// the default branch of ChannelRead.
        /// </summary>
        private void CommandTerm(IChannelHandlerContext context, string errorMessage, bool sendAck = false)
        {
            log.Error(errorMessage);
            if (sendAck)
            {
                context.WriteAndFlushAsync(new Ack
                {
                    Code = false,
                    Message = errorMessage
                });
            }
            worker.phase = Phase.Terminate;
            log.Debug("Phase: TERMINATE");
            log.Info("Закрываем соединение");
            context.CloseAsync();
        }

        public override void ChannelRegistered(IChannelHandlerContext context)
        {
            worker.Touch();
            //Запоминаем канал
            this.Channel = context.Channel;

            log.InfoFormat("Соединяемся...");
        }
        public override void ChannelUnregistered(IChannelHandlerContext context)
        {
            worker.Touch();
        }

        /// <summary>
        /// Resets per-connection state on each new connection (phase Handshake, no agreed
        /// extensions, no pending ping), so nothing from a previous connection carries over.
        /// </summary>
        public override void ChannelActive(IChannelHandlerContext context)
        {
            worker.Touch();
            log.InfoFormat("Соединение откыто с {0}", context.Channel.RemoteAddress);
            worker.phase = Phase.Handshake;
            log.Debug("Phase: HANDSHAKE");
            worker.extension = 0;
            worker.waitingPingReply = false;
        }
        public override void ChannelInactive(IChannelHandlerContext context)
        {
            worker.Touch();
            log.Info("Соединение закрыто");
        }

        /// <summary>
        /// A null message is ignored after the touch; each phase accepts only its listed packet
        /// types, and anything else terminates the connection.
        /// </summary>
        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            worker.Touch();

            if (message == null)
            {
                return;
            }

            // Обработка входящих пакетов
            switch (worker.phase)
            {
                // Фаза 1: HANDSHAKE
                // Ожидаем только Hello, Ack
                case Phase.Handshake:
                    // During Handshake both Hello and Ack are accepted; an Ack here starts
                    // authentication.
                    if (message is Hello)
                    {
                        CommandHello(context, message as Hello);
                    }
                    else if (message is Ack)
                    {
                        CommandAck(context, message as Ack);
                    }
                    else
                    {
                        CommandTerm(context, "HANDSHAKE: wrong packet");
                    }
                    break;
                // Фаза 2: AUTH
                // Ожидаем только Ack
                case Phase.Authenticate:
                    if (message is Ack)
                    {
                        CommandAck(context, message as Ack);
                    }
                    else
                    {
                        CommandTerm(context, "AUTH: wrong packet");
                    }
                    break;
                // Фаза 3: NETWORK
                // Ожидаем Data
                case Phase.Network:
                    // Data
                    if (message is Data)
                    {
                        CommandData(context, message as Data);
                    }
                    // CmdReq
                    else if (message is CmdReq)
                    {
                        CommandCmdReq(context, message as CmdReq);
                    }
                    // CmdAck
                    else if (message is CmdAck)
                    {
                        CommandCmdAck(context, message as CmdAck);
                    }
                    // CmdDelivered
                    else if (message is CmdDelivered)
                    {
                        CommandCmdDelivered(context, message as CmdDelivered);
                    }
                    // DbOpen
                    else if (message is DbOpen)
                    {
                        CommandDbOpen(context, message as DbOpen);
                    }
                    // DbData
                    else if (message is DbData)
                    {
                        CommandDbData(context, message as DbData);
                    }
                    // DbClose
                    else if (message is DbClose)
                    {
                        CommandDbClose(context, message as DbClose);
                    }
                    // Ping
                    else if (message is Ping)
                    {
                        CommandPing(context);
                    }
                    // Неизвестный пакет
                    else
                    {
                        CommandTerm(context, "NETWORK: wrong packet");
                    }
                    break;
                // Фаза: НЕИЗВЕСТНАЯ
                // Разрываем соединение
                default:
                    // Reached in Terminate or any other phase value, so a read after termination
                    // closes the connection again.
                    CommandTerm(context, "Wrong phase");
                    break;
            }
        }

        /// <summary>
        /// Every write through this handler touches the worker and is passed on unchanged.
        /// </summary>
        public override Task WriteAsync(IChannelHandlerContext context, object message)
        {
            worker.Touch();
            return base.WriteAsync(context, message);
        }

        /// <summary>
        /// Timeouts and socket errors are logged at Info with a short text, anything else at Error
        /// with the full exception; the channel is closed in every case.
        /// </summary>
        public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
        {
            // Что-то пошло не так
            if (exception is WriteTimeoutException)
            {
                log.Info("Writing timeout");
            }
            else if (exception is ReadTimeoutException)
            {
                log.Info("Reading timeout");
            }
            else if (exception is SocketException)
            {
                log.Info(exception.Message);
            }
            else
            {
                log.ErrorFormat("Unexpected exception: {0}", exception);
            }
            context.CloseAsync();
        }
    }
}
