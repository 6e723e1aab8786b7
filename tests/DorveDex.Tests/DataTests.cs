using System.Linq;
using Dapper;
using DorraDor;
using DorraDor.Packet;
using Google.Protobuf;
using MySqlConnector;
using Xunit;
using Extension = DorraDor.Extension;
using GpsData = DorraDor.Packet.Data.Types.GpsData;

namespace DorveDex.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Builds a point with LogId as the only varying field, so Date is 1797242400 + logId
        /// (1797242401 for logId 1). Altitude 40000 and SattelitesCnt 300 lie outside the short and
        /// byte column ranges, so the first test can check how they are stored.
        /// </summary>
        static GpsData Point(string device, uint logId) =>
            new GpsData { DeviceId = device, LogId = logId, Date = 1797242400 + logId, Latitude = 55751244, Longitude = -37618423, Altitude = 40000, Speed = 61, Direction = 270, Acceleration = -3, SattelitesCnt = 300 };

        /// <summary>
        /// Opens its own connection, apart from the worker's, and orders rows by ID so rows[0] is
        /// the first point written.
        /// </summary>
        static dynamic[] Rows() =>
            new MySqlConnection(Db.ConnectionString).Query("SELECT * FROM BMCTransferBuffer ORDER BY ID").ToArray();

        [Fact]
        public void PointsOfTwoDevicesAreStoredAndAcknowledged()
        {
            // SensorBitMask is offered but not asked for. RawExtraData is switched on so the
            // worker also stores the serialized RawExtraData.
            using (var session = new Session("Imei,DeflateCompression,SensorBitMask", configure: c => c.Set("RawExtraData", true)).Connected())
            {
                Assert.True(session.Worker.extension.HasFlag(Extension.DeflateCompression));
                GpsData first = Point("100001", 1);
                first.ExtraData = ByteString.CopyFrom(10, 11);
                first.RawExtraData = new GpsData.Types.RawExtraData();
                first.RawExtraData.BoolType.Add(new GpsData.Types.RawExtraData.Types.DictionaryBool { Key = "ignition", Value = true });
                session.Server.SendData(new[] { first, Point("100002", 2) });

                DataAck ack = session.Server.Expect<DataAck>();
                Assert.True(ack.Code);
                Assert.Equal("", ack.Message);
                dynamic[] rows = Rows();
                Assert.Equal(2, rows.Length);
                // Altitude 40000 comes back as 32767 and 300 satellites as 255, the largest short
                // and byte values, so the stored values are clamped rather than wrapped.
                // Mobitel_ID 1 is the id seeded for device "100001" by Db.Reset.
                Assert.Equal(new object[] { 1, 1, 1797242401L, 55751244, -37618423, (short)32767, (short)61, (short)270, (short)-3, (byte)255 },
                    new object[] { rows[0].Mobitel_ID, rows[0].LogID, rows[0].UnixTime, rows[0].Latitude, rows[0].Longitude, rows[0].Altitude, rows[0].Speed, rows[0].Direction, rows[0].Acceleration, rows[0].Satellites });
                Assert.Equal(new byte[] { 10, 11 }, (byte[])rows[0].ExtraData);
                // The column holds the protobuf bytes of RawExtraData, so parsing them must give
                // back a message equal to the one sent.
                Assert.Equal(first.RawExtraData, GpsData.Types.RawExtraData.Parser.ParseFrom((byte[])rows[0].RawExtraData));
                Assert.Equal(2, rows[1].Mobitel_ID);
                // The second point has no ExtraData set, and it is expected to be stored as NULL,
                // not as an empty blob.
                Assert.Null(rows[1].ExtraData);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UnknownDeviceIsLeftOutOrCreated(bool autoCreate)
        {
            // Device "555" is not in internalmobitelconfig, so AutoCreate alone decides what
            // happens to its point.
            using (var session = new Session(configure: c => c.Set("AutoCreate", autoCreate)).Connected())
            {
                session.Server.SendData(new[] { Point("100001", 1), Point("555", 2) });

                DataAck ack = session.Server.Expect<DataAck>();
                // The ack is successful in both cases. Leaving an unknown device out is not
                // treated as a failed write.
                Assert.True(ack.Code);
                dynamic[] rows = Rows();
                if (autoCreate)
                {
                    Assert.Equal("", ack.Message);
                    Assert.Equal(2, rows.Length);
                    Assert.Equal(session.Worker.mobitels["555"], (int)rows[1].Mobitel_ID);
                    // The new id must appear both in the worker's in-memory mobitels map and in a
                    // fresh read through its db, so the cache and the table agree.
                    Assert.Equal(session.Worker.mobitels["555"], session.Worker.db.GetMobitels()["555"]);
                }
                else
                {
                    // Without AutoCreate the point is dropped, the ack message names the device,
                    // and the worker's map is left without it.
                    Assert.Contains("555", ack.Message);
                    Assert.Single(rows);
                    Assert.False(session.Worker.mobitels.ContainsKey("555"));
                }
            }
        }

        [Fact]
        public void FailedWriteIsAcknowledgedWithCodeFalse()
        {
            using (var session = new Session().Connected())
            {
                // Gives the table only an ID column, so the worker's insert, which names
                // Mobitel_ID, fails. The database's error text is then expected in the ack
                // message.
                Db.Execute("CREATE TABLE BMCTransferBuffer (ID INT)");
                session.Server.SendData(new[] { Point("100001", 1) });

                DataAck ack = session.Server.Expect<DataAck>();
                Assert.False(ack.Code);
                Assert.Contains("Mobitel_ID", ack.Message);
            }
        }
    }
}
