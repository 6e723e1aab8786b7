/*
 * Checks that the protobuf Data and Auth messages keep every field through serialize and parse,
 * and that AsShortText gives the expected summaries. The RawExtraData entries cover each typed
 * dictionary, with values near the edges of their ranges.
 */
using DorraDor.Packet;
using Google.Protobuf;
using Xunit;

namespace DorveDex.Tests
{
    public class PacketTests
    {
        [Fact]
        public void DataAndAuthSurviveTheCommittedDescriptor()
        {
            var raw = new Data.Types.GpsData.Types.RawExtraData();
            raw.Int32Type.Add(new Data.Types.GpsData.Types.RawExtraData.Types.DictionaryInt32 { Key = "i32", Value = -5 });
            // -1 << 40 needs more than 32 bits. With 4000000000 (above int.MaxValue) and
            // ulong.MaxValue below, it checks the full width of each field type.
            raw.Int64Type.Add(new Data.Types.GpsData.Types.RawExtraData.Types.DictionaryInt64 { Key = "i64", Value = -1L << 40 });
            raw.Uint32Type.Add(new Data.Types.GpsData.Types.RawExtraData.Types.DictionaryUInt32 { Key = "u32", Value = 4000000000 });
            raw.Uint64Type.Add(new Data.Types.GpsData.Types.RawExtraData.Types.DictionaryUInt64 { Key = "u64", Value = ulong.MaxValue });
            raw.BoolType.Add(new Data.Types.GpsData.Types.RawExtraData.Types.DictionaryBool { Key = "b", Value = true });
            raw.DoubleType.Add(new Data.Types.GpsData.Types.RawExtraData.Types.DictionaryDouble { Key = "d", Value = 1.5 });
            raw.StringType.Add(new Data.Types.GpsData.Types.RawExtraData.Types.DictionaryString { Key = "s", Value = "text" });
            raw.BytesType.Add(new Data.Types.GpsData.Types.RawExtraData.Types.DictionaryBytes { Key = "y", Value = ByteString.CopyFrom(1, 2, 3) });
            raw.FloatType.Add(new Data.Types.GpsData.Types.RawExtraData.Types.DictionaryFloat { Key = "f", Value = 2.25f });
            var data = new Data { PacketId = 7 };
            data.GpsData.Add(new Data.Types.GpsData
            {
                DeviceId = "100001", LogId = 11, Date = 1700000000, Latitude = 55751244, Longitude = 37618423,
                Altitude = 150, Speed = 60, Direction = 270, Acceleration = -3, SattelitesCnt = 9,
                ExtraData = ByteString.CopyFrom(9, 8), RawExtraData = raw
            });
            // This point sets no RawExtraData, so after parsing the field stays null.
            data.GpsData.Add(new Data.Types.GpsData { DeviceId = "100002", LogId = 12, Date = 1700000060, Latitude = -1, Longitude = -2 });

            Data parsed = Data.Parser.ParseFrom(data.ToByteArray());

            Assert.Equal(data, parsed);
            Data.Types.GpsData first = parsed.GpsData[0];
            Assert.Equal(new object[] { "100001", 11u, 1700000000ul, 55751244, 37618423, 150, 60u, 270, -3, 9u },
                new object[] { first.DeviceId, first.LogId, first.Date, first.Latitude, first.Longitude, first.Altitude, first.Speed, first.Direction, first.Acceleration, first.SattelitesCnt });
            Assert.Equal(new byte[] { 9, 8 }, first.ExtraData.ToByteArray());
            Assert.Equal(ulong.MaxValue, first.RawExtraData.Uint64Type[0].Value);
            Assert.Equal("text", first.RawExtraData.StringType[0].Value);
            Assert.Null(parsed.GpsData[1].RawExtraData);
            // The summary lists the packet id and the count and LogIds of its points, for example
            // "gpsData[2]='11,12'".
            Assert.Equal("Data packetId='7' gpsData[2]='11,12'", parsed.AsShortText());

            var auth = new Auth
            {
                Login = "user", Password = "secret",
                Db = new Auth.Types.DB { Type = Auth.Types.DB.Types.Type.Mssql, Name = "gps", User = "dbuser", Password = "dbpass" }
            };
            Auth parsedAuth = Auth.Parser.ParseFrom(auth.ToByteArray());

            Assert.Equal(auth, parsedAuth);
            Assert.Equal(new[] { "user", "secret", "gps", "dbuser", "dbpass" },
                new[] { parsedAuth.Login, parsedAuth.Password, parsedAuth.Db.Name, parsedAuth.Db.User, parsedAuth.Db.Password });
            Assert.Equal(Auth.Types.DB.Types.Type.Mssql, parsedAuth.Db.Type);
            // The password is masked as *** in the summary but kept in the parsed message.
            Assert.Equal("Auth login='user' password='***'", parsedAuth.AsShortText());
        }
    }
}
