using System;
using System.Linq;
using System.Net.Sockets;
using Dapper;
using DorraDor.Packet;
using MySqlConnector;
using Xunit;

namespace DorveDex.Tests
{
    public class DbraTests
    {
        /// <summary>
        /// Pooling is off so that each Open makes a new tunnel channel, and no pooled connection
        /// keeps an old one open.
        /// </summary>
        static string Tunnel(int port) => "Server=127.0.0.1;Port=" + port + ";User ID=dorvedex;Password=dorvedex;Database=dorvedex_test;Pooling=false;SslMode=None";

        static bool Alive(long connectionId)
        {
            using (var direct = new MySqlConnection(Db.ConnectionString))
            {
                // A row for the id exists only while MariaDB still holds that connection.
                return direct.ExecuteScalar<long>("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE ID = @connectionId", new { connectionId }) > 0;
            }
        }

        [Fact]
        public void QueryThroughTheServerReachesMariaDB()
        {
            using (var session = new Session("Imei,DBRA").Connected())
            using (var connection = new MySqlConnection(Tunnel(session.Server.ListenDbra(0))))
            {
                Assert.Equal(new[] { "100001", "100002" }, connection.Query<string>("SELECT devIdShort FROM internalmobitelconfig ORDER BY devIdShort").ToArray());
                // The first channel opened over the tunnel gets ChannelId 1.
                Assert.Equal(1u, session.Server.Expect<DbData>().ChannelId);
            }
        }

        [Fact]
        public void ClosingEitherSideClosesTheOther()
        {
            using (var session = new Session("Imei,DBRA").Connected())
            {
                // Port 0 lets the server pick a free port, and ListenDbra returns the port it
                // chose.
                int port = session.Server.ListenDbra(0);

                // The server's side closes before logging in: MariaDB's connection goes at once.
                var socket = new TcpClient("127.0.0.1", port);
                byte[] greeting = new byte[128];
                Assert.True(socket.GetStream().Read(greeting, 0, greeting.Length) > 0);
                // The MySQL handshake packet starts with a 4-byte header and a protocol-version
                // byte, so the NUL-terminated server version begins at index 5. The 4-byte
                // connection id follows its terminator.
                int end = Array.IndexOf(greeting, (byte)0, 5);
                long connectionId = BitConverter.ToUInt32(greeting, end + 1);
                Assert.True(Alive(connectionId));
                socket.Close();
                // The raw socket never logs in, so closing it must make the worker drop MariaDB's
                // matching connection within 5 seconds.
                Session.WaitFor(() => !Alive(connectionId), 5);

                // MariaDB closes its side: the server gets DbClose and the client loses the link.
                var connection = new MySqlConnection(Tunnel(port));
                connection.Open();
                connectionId = connection.ServerThread;
                Db.Execute("KILL @connectionId", new { connectionId });
                // This is the second channel of the session, so the DbClose must carry ChannelId
                // 2.
                Assert.Equal(2u, session.Server.Expect<DbClose>().ChannelId);
                Assert.False(connection.Ping());
            }
        }
    }
}
