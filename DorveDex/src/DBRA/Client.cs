/*
 * Bridges one DBRA channel between the server link and a TCP connection to a database server. Run
 * connects on a private single-thread DotNetty event loop, with this object as the only pipeline
 * handler. Bytes read from the database go to serverChannel as DbData tagged with channelId, and
 * byte arrays written to clientChannel are wrapped into buffers on the way out. The server hears
 * of the channel's end at most once: DbClose with Code false when the connect fails, Code true
 * when the database side closes it, and nothing after Stop.
 */
using System;
using System.Threading.Tasks;
using DorraDor.Packet;
using DotNetty.Buffers;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;
using Google.Protobuf;
using log4net;

namespace DorveDex.DBRA
{
    /// <summary>
    /// One DBRA channel: a connection to the customer's MySQL server whose bytes travel to the
    /// server as DbData. Writes to clientChannel take byte[].
    /// </summary>
    public class Client : ChannelHandlerAdapter
    {
        /// <summary>
        /// Null until Run connects, and stays null when the connect fails; Stop allows for that
        /// with ?. .
        /// </summary>
        public IChannel clientChannel;

        private readonly uint channelId;
        private readonly ILog log;
        private readonly IChannel serverChannel;
        private readonly string server;
        private readonly uint port;
        private MultithreadEventLoopGroup group;
        /// <summary>
        /// Stop sets this before closing, so the close continuation can tell a close asked for by
        /// the server from one coming from the database side.
        /// </summary>
        private bool stopped;

        public Client(uint channelId, ILog log, IChannel serverChannel, string server, uint port)
        {
            this.channelId = channelId;
            this.log = log;
            this.serverChannel = serverChannel;
            this.server = server;
            this.port = port;
        }

        public void Run()
        {
            group = new MultithreadEventLoopGroup(1);
            // The initializer adds this same instance to the pipeline, so one Client serves
            // exactly one connection and Run is meant to be called once per instance.
            Bootstrap bootstrap = new Bootstrap()
                .Group(group)
                .Channel<TcpSocketChannel>()
                .Resolver(new StraightforwardNameResolver())
                .Handler(new ActionChannelInitializer<ISocketChannel>(ch => ch.Pipeline.AddLast(this)));
            try
            {
                // Run is called on the worker's event loop: connect away from its task scheduler
                clientChannel = Task.Run(() => bootstrap.ConnectAsync(server, (int)port)).Result;
            }
            catch (Exception e)
            {
                log.ErrorFormat("DBRA {0}: нет соединения с {1}:{2}: {3}", channelId, server, port, e.GetBaseException().Message);
                // The failure goes back as DbClose with Code false and the innermost exception's
                // message. The group is then shut down, since no channel will use it.
                serverChannel.WriteAndFlushAsync(new DbClose { ChannelId = channelId, Code = false, Message = e.GetBaseException().Message });
                group.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
                return;
            }
            log.InfoFormat("DBRA {0}: соединение с {1}:{2}", channelId, server, port);
            // Runs once the channel closes for any reason: Stop, ExceptionCaught or the database
            // side. It always shuts down the event loop group.
            clientChannel.CloseCompletion.ContinueWith(t =>
            {
                log.InfoFormat("DBRA {0}: соединение закрыто", channelId);
                // Закрыто со стороны MySQL: сообщаем серверу
                if (!stopped)
                {
                    serverChannel.WriteAndFlushAsync(new DbClose { ChannelId = channelId, Code = true });
                }
                group.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
            });
        }

        public void Stop()
        {
            stopped = true;
            clientChannel?.CloseAsync();
        }

        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            IByteBuffer buffer = (IByteBuffer)message;
            try
            {
                // The bytes are copied into a ByteString before finally releases the buffer.
                // DotNetty buffers are reference counted and this is the only handler, so without
                // Release they would never be freed.
                serverChannel.WriteAndFlushAsync(new DbData { ChannelId = channelId, Data = ByteString.CopyFrom(buffer.MyToArray()) });
            }
            finally
            {
                buffer.Release();
            }
        }

        public override Task WriteAsync(IChannelHandlerContext context, object message)
        {
            // Lets callers write plain byte[]: it is wrapped in an IByteBuffer without copying,
            // and any other message passes on unchanged.
            return context.WriteAsync(message is byte[] bytes ? Unpooled.WrappedBuffer(bytes) : message);
        }

        public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
        {
            log.InfoFormat("DBRA {0}: {1}", channelId, exception.Message);
            // Closing here ends in Run's CloseCompletion continuation, which reports DbClose with
            // Code true unless Stop was called.
            context.CloseAsync();
        }
    }
}
