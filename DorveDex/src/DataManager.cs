/*
 * Reads devices, groups, zones and sensors from the customer database for RPC replies, and writes
 * received GPS points into BMCTransferBuffer. Every method opens its own connection through
 * Connect, so nothing but the transfer-buffer flag is kept between calls. The Devices query is
 * reused as a derived table wherever a device id is needed. This ties every reply to the same set
 * of devices: those whose latest config has a non-empty devIdShort. SaveData relies on the
 * caller's device-to-Mobitel map from GetMobitels and adds the devices it creates to that map.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using DorraDor.Packet;
using DorveDex.Properties;
using DorveDex.RPC;
using Google.Protobuf;
using log4net;
using MySqlConnector;
using Extension = DorraDor.Extension;

namespace DorveDex
{
    /// <summary>
    /// The customer's database, MySQL or MSSQL (WorkerConfig.DBType): the same SQL for both.
    /// </summary>
    public class DataManager
    {
        // Устройства: последняя конфигурация каждого Mobitels с непустым devIdShort
        private const string Devices =
            "SELECT c.devIdShort AS DeviceId, m.Mobitel_ID AS MobitelId, m.Group_ID AS GroupId " +
            "FROM Mobitels m JOIN internalmobitelconfig c ON c.ID = m.InternalMobitelConfig_ID " +
            "WHERE c.InternalMobitelConfig_ID = (SELECT MAX(i.InternalMobitelConfig_ID) FROM internalmobitelconfig i WHERE i.ID = c.ID) " +
            "AND c.devIdShort <> ''";

        private readonly WorkerConfig workerConfig;
        private readonly ILog log;
        /// <summary>
        /// Set only after the creation script ran without error, so a failed attempt is retried on
        /// the next SaveData. Each new DataManager runs the script again on its first write.
        /// </summary>
        private bool transferBufferCreated;

        public DataManager(WorkerConfig workerConfig, ILog log)
        {
            this.workerConfig = workerConfig;
            this.log = log;
        }

        /// <summary>
        /// The connection is returned closed. Dapper opens and closes a closed connection around
        /// each Query or Execute. SaveData opens it itself, because BeginTransaction needs an open
        /// connection.
        /// </summary>
        private IDbConnection Connect()
        {
            if (workerConfig.DBType == DBType.MSSQL)
            {
                return new SqlConnection(workerConfig.ConnectionString);
            }
            return new MySqlConnection(workerConfig.ConnectionString);
        }

        public Dictionary<string, string> GetPOP3PumpSettings()
        {
            using (IDbConnection connection = Connect())
            {
                // Only the first row is used, and QueryFirst throws when the table has no rows.
                // The dynamic row is read as a dictionary of column name to value.
                var row = (IDictionary<string, object>)connection.QueryFirst("SELECT ServerAddress, Login, Password FROM POP3PumpSettings");
                // Convert.ToString turns a NULL column into an empty string, so every key gets a
                // non-null value.
                return row.ToDictionary(i => i.Key, i => Convert.ToString(i.Value));
            }
        }

        public Dictionary<string, int> GetMobitels()
        {
            Dictionary<string, int> mobitels = new Dictionary<string, int>();
            using (IDbConnection connection = Connect())
            {
                // Assignment through the indexer means a DeviceId returned twice keeps the
                // MobitelId of the last row instead of throwing.
                foreach (var device in connection.Query<(string DeviceId, int MobitelId)>("SELECT DeviceId, MobitelId FROM (" + Devices + ") d"))
                {
                    mobitels[device.DeviceId] = device.MobitelId;
                }
            }
            return mobitels;
        }

        public (bool, string) SaveData(Data data, Dictionary<string, int> mobitels, Extension extension)
        {
            // Raw extra data is stored only when at least one of the two sensor extensions was
            // agreed; otherwise the column gets NULL.
            bool withRawExtraData = (extension & (Extension.SensorBitMask | Extension.AllSensorsBitMask)) != 0;
            List<string> unknownDevices = new List<string>();
            Dictionary<string, int> createdDevices = new Dictionary<string, int>();
            try
            {
                using (IDbConnection connection = Connect())
                {
                    connection.Open();
                    if (!transferBufferCreated)
                    {
                        connection.Execute(workerConfig.DBType == DBType.MSSQL ? Resources.CreateBMCTransferBuffer_MSSQL : Resources.CreateBMCTransferBuffer);
                        transferBufferCreated = true;
                    }
                    // All points of one Data packet go in one transaction. An exception anywhere
                    // leaves it uncommitted, so disposing it rolls back every insert and every
                    // device created for this packet.
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        foreach (Data.Types.GpsData gps in data.GpsData)
                        {
                            // The caller's map is checked first, then the devices created earlier
                            // in this same packet. A new device with several points is therefore
                            // created only once.
                            if (!mobitels.TryGetValue(gps.DeviceId, out int mobitelId) && !createdDevices.TryGetValue(gps.DeviceId, out mobitelId))
                            {
                                if (!workerConfig.AutoCreate)
                                {
                                    if (!unknownDevices.Contains(gps.DeviceId))
                                    {
                                        unknownDevices.Add(gps.DeviceId);
                                    }
                                    // With AutoCreate off, points of an unmapped device are
                                    // skipped, and its id is listed once however many points it
                                    // had.
                                    continue;
                                }
                                mobitelId = CreateMobitel(connection, transaction, gps.DeviceId);
                                createdDevices[gps.DeviceId] = mobitelId;
                            }
                            // An empty ExtraData is stored as NULL rather than an empty blob, and
                            // RawExtraData is NULL unless withRawExtraData is set and the field is
                            // present.
                            connection.Execute(
                                "INSERT INTO BMCTransferBuffer (Mobitel_ID, LogID, UnixTime, Latitude, Longitude, Altitude, Speed, Direction, Acceleration, Satellites, ExtraData, RawExtraData) " +
                                "VALUES (@MobitelId, @LogId, @UnixTime, @Latitude, @Longitude, @Altitude, @Speed, @Direction, @Acceleration, @Satellites, @ExtraData, @RawExtraData)",
                                new
                                {
                                    MobitelId = mobitelId,
                                    LogId = ((ulong)gps.LogId).ClampToInt(),
                                    UnixTime = (long)gps.Date,
                                    gps.Latitude,
                                    gps.Longitude,
                                    Altitude = ((double)gps.Altitude).ClampToShort(),
                                    Speed = ((double)gps.Speed).ClampToShort(),
                                    Direction = ((double)gps.Direction).ClampToShort(),
                                    Acceleration = ((double)gps.Acceleration).ClampToShort(),
                                    Satellites = ((double)gps.SattelitesCnt).ClampToByte(),
                                    ExtraData = gps.ExtraData.IsEmpty ? null : gps.ExtraData.ToByteArray(),
                                    RawExtraData = withRawExtraData && gps.RawExtraData != null ? gps.RawExtraData.ToByteArray() : null
                                },
                                transaction);
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Ошибка записи данных: {0}", e);
                // The error reaches the caller as (false, message). createdDevices is dropped with
                // it, so the caller's map never gains ids that were rolled back.
                return (false, e.Message);
            }
            // Merging into the caller's map only after the commit lets later packets find these
            // devices without creating them again.
            foreach (var device in createdDevices)
            {
                mobitels[device.Key] = device.Value;
            }
            // Skipped points still count as success. The packet is reported as written, with the
            // unknown ids as its message, e.g. "Unknown devices: 123,456".
            if (unknownDevices.Count > 0)
            {
                string message = "Unknown devices: " + string.Join(",", unknownDevices);
                log.Warn(message);
                return (true, message);
            }
            return (true, "");
        }

        /// <summary>
        /// Creates a new device in two tables inside the caller's transaction. The config ID is
        /// MAX(ID) + 1, and COALESCE makes it 1 for an empty table; a largest ID of 41 gives 42.
        /// The Mobitels row points at that config, and the Mobitel_ID the database assigned is read
        /// back through the same link. Since the new config row carries the devIdShort, the Devices
        /// query finds this device from then on.
        /// </summary>
        private int CreateMobitel(IDbConnection connection, IDbTransaction transaction, string deviceId)
        {
            int id = connection.ExecuteScalar<int>("SELECT COALESCE(MAX(ID), 0) + 1 FROM internalmobitelconfig", transaction: transaction);
            connection.Execute("INSERT INTO internalmobitelconfig (ID, devIdShort) VALUES (@id, @deviceId)", new { id, deviceId }, transaction);
            connection.Execute("INSERT INTO Mobitels (InternalMobitelConfig_ID) VALUES (@id)", new { id }, transaction);
            log.InfoFormat("Добавлено устройство {0}", deviceId);
            return connection.ExecuteScalar<int>("SELECT Mobitel_ID FROM Mobitels WHERE InternalMobitelConfig_ID = @id", new { id }, transaction);
        }

        /// <summary>
        /// Each description joins the requested parts in request order with single spaces, skipping
        /// None and any NULL or empty column. A part's enum name is used as the column name, so it
        /// has to match one of the selected vehicle columns. Example: parts Brand,
        /// RegistrationPlate with Brand "Alpha" and a NULL plate give "Alpha". The LEFT JOIN keeps
        /// devices with no vehicle row, and they get an empty description.
        /// </summary>
        public GetDescriptionsRes RPCGetDescriptions(GetDescriptionsParams parameters)
        {
            GetDescriptionsRes result = new GetDescriptionsRes();
            using (IDbConnection connection = Connect())
            {
                var rows = connection.Query(
                    "SELECT d.DeviceId, v.Brand, v.Model, v.RegistrationPlate, v.DriverName, v.DriverSurname " +
                    "FROM (" + Devices + ") d LEFT JOIN vehicle v ON v.Mobitel_ID = d.MobitelId ORDER BY d.DeviceId");
                foreach (IDictionary<string, object> row in rows)
                {
                    result.Descriptions.Add(new GetDescriptionsRes.Types.Description
                    {
                        DeviceId = (string)row["DeviceId"],
                        Description_ = string.Join(" ", parameters.Parts
                            .Where(part => part != GetDescriptionsParams.Types.PartType.None)
                            .Select(part => row[part.ToString()] as string)
                            .Where(text => !string.IsNullOrEmpty(text)))
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Dapper fills the reply types by matching column aliases to property names. Devices with
        /// a NULL GroupId are left out of Devices.
        /// </summary>
        public GetGroupsRes RPCGetGroups()
        {
            GetGroupsRes result = new GetGroupsRes();
            using (IDbConnection connection = Connect())
            {
                result.Groups.Add(connection.Query<GetGroupsRes.Types.Group>("SELECT Group_ID AS GroupId, Name FROM DeviceGroups ORDER BY Group_ID"));
                result.Devices.Add(connection.Query<GetGroupsRes.Types.Device>("SELECT DeviceId, GroupId FROM (" + Devices + ") d WHERE GroupId IS NOT NULL ORDER BY DeviceId"));
            }
            return result;
        }

        /// <summary>
        /// With GeoZones the zones come with their groups, otherwise as imprecise zones alone.
        /// </summary>
        public GetZonesRes RPCGetZones(Extension extension)
        {
            // Zones are keyed by ZoneId so their vertices, read in Point_ID order, can be attached
            // to them. A point whose Zone_ID is not among the zones is dropped. Convert.ToUInt32
            // turns whatever numeric type the driver returns into the dictionary's key type.
            GetZonesRes result = new GetZonesRes();
            using (IDbConnection connection = Connect())
            {
                var zones = connection.Query<GetZonesRes.Types.Zone>("SELECT Zone_ID AS ZoneId, ZonesGroup_ID AS ZonesGroupId, Name, Color, Area FROM zones ORDER BY Zone_ID").ToDictionary(z => z.ZoneId);
                foreach (var point in connection.Query("SELECT Zone_ID, Latitude, Longitude FROM zonepoints ORDER BY Zone_ID, Point_ID"))
                {
                    if (zones.TryGetValue(Convert.ToUInt32(point.Zone_ID), out GetZonesRes.Types.Zone zone))
                    {
                        zone.Vertices.Add(new GetZonesRes.Types.Vertex { Latitude = point.Latitude, Longitude = point.Longitude });
                    }
                }
                // The zonesgroup table is read only in this branch; without the GeoZones bit the
                // reply carries no groups at all.
                if ((extension & Extension.GeoZones) == Extension.GeoZones)
                {
                    result.Zones.Add(zones.Values);
                    result.ZonesGroup.Add(connection.Query<GetZonesRes.Types.ZonesGroup>("SELECT ZonesGroup_ID AS ZonesGroupId, Name FROM zonesgroup ORDER BY ZonesGroup_ID"));
                }
                else
                {
                    result.ImpreciseZones.Add(zones.Values);
                }
            }
            return result;
        }

        public GetSensorsRes RPCGetSensors()
        {
            GetSensorsRes result = new GetSensorsRes();
            // Sensors are keyed by Sensor_ID so the calibration rows read afterwards can be
            // attached. The JOIN with Devices leaves out sensors of devices without a current
            // non-empty devIdShort. Their calibration rows then find no entry and are ignored.
            Dictionary<int, GetSensorsRes.Types.Sensor> sensors = new Dictionary<int, GetSensorsRes.Types.Sensor>();
            using (IDbConnection connection = Connect())
            {
                var rows = connection.Query(
                    "SELECT s.Sensor_ID, d.DeviceId, s.Name, s.Type, s.Unit, s.StartBit, s.LengthBit, s.Slope, s.YIntercept " +
                    "FROM sensors s JOIN (" + Devices + ") d ON d.MobitelId = s.Mobitel_ID ORDER BY s.Sensor_ID");
                foreach (var row in rows)
                {
                    GetSensorsRes.Types.Sensor sensor = new GetSensorsRes.Types.Sensor
                    {
                        DeviceId = row.DeviceId,
                        Name = row.Name,
                        Type = Convert.ToUInt32(row.Type),
                        Unit = row.Unit,
                        StartBit = Convert.ToUInt32(row.StartBit),
                        LengthBit = Convert.ToUInt32(row.LengthBit),
                        Slope = row.Slope,
                        YIntercept = row.YIntercept
                    };
                    sensors[(int)row.Sensor_ID] = sensor;
                    result.Sensors.Add(sensor);
                }
                // Rows are ordered by Sensor_ID and then ID, so each CalculationTable receives its
                // pairs in stored order.
                foreach (var pair in connection.Query("SELECT Sensor_ID, X, Y FROM sensorcalibration ORDER BY Sensor_ID, ID"))
                {
                    if (sensors.TryGetValue((int)pair.Sensor_ID, out GetSensorsRes.Types.Sensor sensor))
                    {
                        sensor.CalculationTable.Add(new GetSensorsRes.Types.CalculationTablePair { X = pair.X, Y = pair.Y });
                    }
                }
            }
            return result;
        }
    }
}
