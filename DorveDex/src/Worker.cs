/*
 * Connects a worker to one TCP server through DotNetty and hands its traffic to a pipeline that
 * ends in MainLogicHandler, which receives the Worker itself. Before connecting, Run loads the
 * device map and, if configured, the server settings from the database under dbSync. When the
 * channel closes, a continuation sets phase to Terminate, clears IsActive and shuts down the event
 * loop. LastActivity is refreshed by Touch, and Ping and the two StopBy methods let a caller act
 * on it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading.Tasks;

using MySqlConnector;
using ProtoBuf;
using ProtoBuf.Meta;

using Dapper;

using log4net;

using DorraDor;
using DorraDor.Packet;
using DotNetty.Handlers.Timeout;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;


namespace DorveDex
{
    /// <summary>
    /// Every field is required, so protobuf-net expects all four on deserialization.
    /// </summary>
    [ProtoContract]
    public class FormatRCS
    {
        /// <summary>
        /// The numbers 1 to 4 are the protobuf field tags, so changing them breaks reading data
        /// serialized with the old tags.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public Boolean valid;

        [ProtoMember(2, IsRequired = true)]
        public UInt32 logId;

        [ProtoMember(3, IsRequired = true)]
        public byte[] events;

        [ProtoMember(4, IsRequired = true)]
        public byte[] sensors;
    }

    public class Worker
    {
        public WorkerConfig workerConfig;
        public DataManager db;
        // Все обращения к БД из канала и службы идут под этой блокировкой
        public readonly object dbSync = new object();
        // Идентификатор устройства в пакетах -> Mobitel_ID
        public Dictionary<string, int> mobitels;
        /// <summary>
        /// Filled only when UsePOP3PumpSettings is set. Run then reads its "ServerAddress" key, and
        /// the indexer throws if that key is absent.
        /// </summary>
        public Dictionary<string, string> POP3PumpSettings;

        public Phase phase;
        public Extension extension;
        /// <summary>
        /// Set to true by Ping before the request is written.
        /// </summary>
        public bool waitingPingReply;

        public bool IsActive { get; private set; }
        /// <summary>
        /// Kept in UTC, so elapsed-time checks against it do not shift with the local time zone.
        /// </summary>
        public DateTime LastActivity { get; private set; }

        private readonly ILog log;
        private MultithreadEventLoopGroup group;
        private IChannel channel;
        private Task closed;

        public Worker(WorkerConfig workerConfig)
        {
            this.workerConfig = workerConfig;
            log = LogManager.GetLogger(workerConfig.ID);
            db = new DataManager(workerConfig, log);
            // Idle time is counted from construction, not only from the first Run.
            Touch();
        }

        public void Touch()
        {
            LastActivity = DateTime.UtcNow;
        }

        public void Run()
        {
            Touch();
            IsActive = true;
            try
            {
                if (workerConfig.UsePOP3PumpSettings)
                {
                    lock (dbSync)
                    {
                        POP3PumpSettings = db.GetPOP3PumpSettings();
                    }
                }
                // Passing false loads the device map only on the first Run. Later runs reuse the
                // cached map unless MobitelsFetcher(true) is called.
                MobitelsFetcher(false);

                string serverAddress = workerConfig.UsePOP3PumpSettings ? POP3PumpSettings["ServerAddress"] : workerConfig.ServerAddress;
                // A single event loop thread serves the one channel.
                group = new MultithreadEventLoopGroup(1);
                // Inbound data passes the read timeout, then PacketDecoder, then MainLogicHandler.
                // With no read for 10 minutes or a write taking over 1 minute, the timeout
                // handlers fire a timeout.
                Bootstrap bootstrap = new Bootstrap()
                    .Group(group)
                    .Channel<TcpSocketChannel>()
                    .Resolver(new StraightforwardNameResolver())
                    .Handler(new ActionChannelInitializer<ISocketChannel>(ch => ch.Pipeline.AddLast(
                        new ReadTimeoutHandler(TimeSpan.FromMinutes(10)),
                        new WriteTimeoutHandler(TimeSpan.FromMinutes(1)),
                        new PacketDecoder(log),
                        new PacketEncoder(log),
                        new MainLogicHandler(this, log))));

                log.InfoFormat("Соединяемся с {0}:{1}...", serverAddress, workerConfig.ServerPort);
                // Blocks until connected. A failed connect throws here and reaches the catch
                // below.
                channel = bootstrap.ConnectAsync(serverAddress, workerConfig.ServerPort).Result;
                // The local copy lets the continuation shut down the group of this run, even if
                // the field is replaced later.
                MultithreadEventLoopGroup channelGroup = group;
                closed = channel.CloseCompletion.ContinueWith(t =>
                {
                    phase = Phase.Terminate;
                    IsActive = false;
                    channelGroup.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
                });
            }
            catch (Exception)
            {
                // Releases whatever was created before the failure; Stop tolerates a null channel
                // and a null continuation.
                Stop();
                throw;
            }
        }

        public void Stop()
        {
            // Закрытый канал больше не может обратиться к своему циклу событий
            if (channel != null && channel.Open)
            {
                channel.CloseAsync().Wait();
            }
            // Waiting on the continuation ensures phase and IsActive were set by it before Stop
            // returns.
            closed?.Wait();
            group?.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1)).Wait();
            IsActive = false;
        }

        public void Ping()
        {
            // Таймаут ответа на Ping отсчитывается от его отправки
            Touch();
            waitingPingReply = true;
            // Not awaited. Run must already have connected, or channel is null.
            channel.WriteAndFlushAsync(new Ping());
        }

        public void StopByPingTimeout(int minutes)
        {
            log.InfoFormat("Нет ответа на Ping в течение {0} минут, останавливаем", minutes);
            Stop();
        }

        public void StopByTimeout(int minutes)
        {
            log.InfoFormat("Нет активности в течение {0} минут, останавливаем", minutes);
            Stop();
        }

        /// <summary>
        /// Читает список устройств из БД; без force только если он ещё не загружен.
        /// </summary>
        public void MobitelsFetcher(bool force)
        {
            if (!force && mobitels != null)
            {
                return;
            }
            lock (dbSync)
            {
                mobitels = db.GetMobitels();
            }
            log.InfoFormat("Загружено устройств: {0}", mobitels.Count);
        }

        /// <summary>
        /// Names separated by commas; names that Extension lacks are skipped.
        /// </summary>
        public List<Extension> ParseExtensions(string extensions)
        {
            List<Extension> result = new List<Extension>();
            foreach (string name in extensions.Split(','))
            {
                // TryParse is case-sensitive and also accepts numbers, so IsDefined drops a number
                // such as " 7" unless 7 is a defined value. An empty string gives an empty list.
                if (Enum.TryParse(name.Trim(), out Extension extension) && Enum.IsDefined(typeof(Extension), extension))
                {
                    result.Add(extension);
                }
            }
            return result;
        }
    }
}
