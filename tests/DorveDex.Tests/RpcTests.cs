using DorraDor.Packet;
using DorveDex.RPC;
using Xunit;

namespace DorveDex.Tests
{
    public class RpcTests
    {
        /// <summary>
        /// Disposing the session stops the worker after the CmdRes arrives, so each call gets its
        /// own worker. content is null for requests that take no parameters.
        /// </summary>
        static CmdRes Call(string offer, string name, GetDescriptionsParams content = null)
        {
            using (var session = new Session(offer, reset: false).Connected())
            {
                session.Server.SendCmdReq(name, content);
                Assert.True(session.Server.Expect<CmdAck>().Code);
                return session.Server.Expect<CmdRes>();
            }
        }

        [Fact]
        public void GetDescriptionsJoinsTheAskedParts()
        {
            Db.Reset();
            Db.Execute("INSERT INTO vehicle VALUES (1, 'Volvo', 'FH16', 'A123BC', 'Ivan', 'Petrov'), (2, 'MAN', 'TGX', NULL, 'Anna', 'Sidorova')");
            var parts = new GetDescriptionsParams();
            // Only brand, registration plate and driver surname are asked for, so the other
            // vehicle columns must be left out of the text.
            parts.Parts.Add(new[] { GetDescriptionsParams.Types.PartType.Brand, GetDescriptionsParams.Types.PartType.RegistrationPlate, GetDescriptionsParams.Types.PartType.DriverSurname });

            CmdRes res = Call("Imei", "GetDescriptions", parts);

            Assert.True(res.Code);
            var descriptions = GetDescriptionsRes.Parser.ParseFrom(res.Result).Descriptions;
            Assert.Equal(new[] { "100001", "100002" }, new[] { descriptions[0].DeviceId, descriptions[1].DeviceId });
            // The parts are joined by single spaces in the order asked. The second vehicle's NULL
            // plate is skipped, giving two words and no double space.
            Assert.Equal(new[] { "Volvo A123BC Petrov", "MAN Sidorova" }, new[] { descriptions[0].Description_, descriptions[1].Description_ });
        }

        [Fact]
        public void GetGroupsListsGroupsAndTheirDevices()
        {
            Db.Reset();
            Db.Execute("INSERT INTO DeviceGroups VALUES (1, 'North'), (2, 'South')");

            GetGroupsRes groups = GetGroupsRes.Parser.ParseFrom(Call("Imei", "GetGroups").Result);

            Assert.Equal(new[] { "1 North", "2 South" }, new[] { groups.Groups[0].GroupId + " " + groups.Groups[0].Name, groups.Groups[1].GroupId + " " + groups.Groups[1].Name });
            // Each seeded device is listed with the Group_ID that Db.Reset gave its Mobitels row.
            Assert.Equal(new[] { "100001 1", "100002 2" }, new[] { groups.Devices[0].DeviceId + " " + groups.Devices[0].GroupId, groups.Devices[1].DeviceId + " " + groups.Devices[1].GroupId });
        }

        [Fact]
        public void GetZonesFollowsTheGeoZonesExtension()
        {
            Db.Reset();
            // Zone 1 gets two vertices and zone 2 gets one, so the per-zone vertex grouping can be
            // checked.
            Db.Execute("INSERT INTO zonesgroup VALUES (1, 'Depots'), (2, 'Clients');" +
                "INSERT INTO zones VALUES (1, 1, 'Depot A', '#FF0000', 1200.5), (2, 2, 'Client B', '#00FF00', 800);" +
                "INSERT INTO zonepoints (Zone_ID, Latitude, Longitude) VALUES (1, 10, 20), (1, 30, -40), (2, 50, 60)");

            // The same data is fetched twice, with and without the GeoZones extension.
            GetZonesRes precise = GetZonesRes.Parser.ParseFrom(Call("Imei,GeoZones", "GetZones").Result);
            GetZonesRes imprecise = GetZonesRes.Parser.ParseFrom(Call("Imei", "GetZones").Result);

            Assert.Equal(2, precise.Zones.Count);
            Assert.Empty(precise.ImpreciseZones);
            Assert.Equal(new[] { "Depots", "Clients" }, new[] { precise.ZonesGroup[0].Name, precise.ZonesGroup[1].Name });
            GetZonesRes.Types.Zone zone = precise.Zones[0];
            Assert.Equal(new object[] { 1u, 1u, "Depot A", "#FF0000", 1200.5 }, new object[] { zone.ZoneId, zone.ZonesGroupId, zone.Name, zone.Color, zone.Area });
            Assert.Equal(new[] { 10, 20, 30, -40 }, new[] { zone.Vertices[0].Latitude, zone.Vertices[0].Longitude, zone.Vertices[1].Latitude, zone.Vertices[1].Longitude });
            Assert.Equal(2u, precise.Zones[1].ZonesGroupId);
            Assert.Single(precise.Zones[1].Vertices);
            // Without GeoZones the same zones move into ImpreciseZones, and Zones and ZonesGroup
            // stay empty. With it, ImpreciseZones is empty instead.
            Assert.Equal(precise.Zones, imprecise.ImpreciseZones);
            Assert.Empty(imprecise.Zones);
            Assert.Empty(imprecise.ZonesGroup);
        }

        [Fact]
        public void GetSensorsCarriesTheirCalculationTables()
        {
            Db.Reset();
            // Only sensor 1 gets calibration points, so sensor 2 must come back with an empty
            // CalculationTable.
            Db.Execute("INSERT INTO sensors VALUES (1, 1, 'Fuel', 1, 'l', 0, 16, 0.5, 1.0), (2, 2, 'Temp', 2, 'C', 16, 8, 1, -40);" +
                "INSERT INTO sensorcalibration (Sensor_ID, X, Y) VALUES (1, 0, 0), (1, 100, 50)");

            var sensors = GetSensorsRes.Parser.ParseFrom(Call("Imei", "GetSensors").Result).Sensors;

            Assert.Equal(2, sensors.Count);
            var fuel = sensors[0];
            Assert.Equal(new object[] { "100001", "Fuel", 1u, "l", 0u, 16u, 0.5, 1.0 }, new object[] { fuel.DeviceId, fuel.Name, fuel.Type, fuel.Unit, fuel.StartBit, fuel.LengthBit, fuel.Slope, fuel.YIntercept });
            Assert.Equal(new[] { 0.0, 0.0, 100.0, 50.0 }, new[] { fuel.CalculationTable[0].X, fuel.CalculationTable[0].Y, fuel.CalculationTable[1].X, fuel.CalculationTable[1].Y });
            Assert.Equal(new object[] { "100002", "Temp", 16u, -40.0 }, new object[] { sensors[1].DeviceId, sensors[1].Name, sensors[1].StartBit, sensors[1].YIntercept });
            Assert.Empty(sensors[1].CalculationTable);
        }

        [Fact]
        public void UnknownNameGivesCodeFalse()
        {
            Db.Reset();
            CmdRes res = Call("Imei", "GetWeather");

            // An unknown name still gets a CmdRes. It has Code false, a message naming the
            // request, and an empty Result.
            Assert.False(res.Code);
            Assert.Equal("Unknown RPC request 'GetWeather'", res.Message);
            Assert.True(res.Result.IsEmpty);
        }
    }
}
