using DorraDor;
using DorraDor.Packet;
using Xunit;

namespace DorveDex.Tests
{
    public class WorkerTests
    {
        [Theory]
        [InlineData("", Extension.Imei | Extension.DeflateCompression | Extension.DBRA | Extension.GeoZones | Extension.Odometer)]
        [InlineData("Imei, GeoZones, Unknown", Extension.Imei | Extension.GeoZones)]
        public void WorkerReachesNetworkWithAgreedExtensions(string setting, Extension agreed)
        {
            using (var session = new Session("Imei,DeflateCompression,DBRA,GeoZones,Odometer,SensorBitMask,PL", configure: c => c.Set("Extensions", setting)).Connected())
            {
                Assert.Equal(agreed, session.Worker.extension);
                Assert.Equal(agreed, session.Server.Agreed);
                Auth auth = session.Server.Expect<Auth>();
                Assert.Equal("user", auth.Login);
                // Database credentials are sent only when DBRA is agreed. They are the database
                // name, user and password from the worker's connection string, with type MySql.
                if (agreed.HasFlag(Extension.DBRA))
                {
                    Assert.Equal(new[] { "dorvedex_test", "dorvedex", "dorvedex" }, new[] { auth.Db.Name, auth.Db.User, auth.Db.Password });
                    Assert.Equal(Auth.Types.DB.Types.Type.MySql, auth.Db.Type);
                }
                else
                {
                    Assert.Null(auth.Db);
                }
            }
        }

        [Fact]
        public void POP3PumpSettingsComeFromTheDatabase()
        {
            Db.Reset();
            Db.Execute("INSERT INTO POP3PumpSettings (ServerAddress, Login, Password) VALUES ('127.0.0.1', 'user', 'secret')");
            // The config's address has no server and its login is wrong: only the database's work.
            using (var session = new Session(reset: false, configure: c => c.Set("UsePOP3PumpSettings", true).Set("ServerAddress", "127.0.0.2").Set("Login", "nobody")).Connected())
            {
                Assert.Equal("127.0.0.1", session.Worker.POP3PumpSettings["ServerAddress"]);
                Assert.Equal("user", session.Server.Expect<Auth>().Login);
            }
        }

        [Fact]
        public void WrongPasswordEndsInTerminateAndClosedConnection()
        {
            using (var session = new Session(password: "wrong"))
            {
                // The server receives the wrong password as sent and refuses it.
                Assert.False(session.Server.Expect<Auth>().Password == "secret");
                Session.WaitFor(() => !session.Worker.IsActive);
                Assert.Equal(Phase.Terminate, session.Worker.phase);
            }
        }

        [Fact]
        public void UnexpectedPacketInNetworkPhaseEndsTheConnection()
        {
            using (var session = new Session().Connected())
            {
                // A Hello is only expected during the handshake, so receiving one in Phase.Network
                // must end the connection.
                session.Server.Send(new Hello { Extensions = "Imei" });
                Session.WaitFor(() => !session.Worker.IsActive);
                Assert.Equal(Phase.Terminate, session.Worker.phase);
            }
        }
    }
}
