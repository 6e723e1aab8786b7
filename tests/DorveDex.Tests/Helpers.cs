using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Dapper;
using DorraDor;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorveDex.Tests
{
    /// <summary>A worker entry as DorveDex.exe.config would give it.</summary>
    class TestConfig : WorkerConfig
    {
        /// <summary>
        /// Returns this so settings can be chained, and so a configure callback can change the base
        /// config and hand it back.
        /// </summary>
        public TestConfig Set(string name, object value)
        {
            this[name] = value;
            return this;
        }
    }

    /// <summary>
    /// The test database on the local MariaDB (see .ci/run), made anew from the schema file.
    /// </summary>
    static class Db
    {
        public const string Server = "Server=127.0.0.1;Port=3306;User ID=dorvedex;Password=dorvedex;";
        public const string ConnectionString = Server + "Database=dorvedex_test";

        /// <summary>
        /// Drops and rebuilds dorvedex_test in one batch, using sql/schema.sql from the test output
        /// folder. It then seeds devices "100001" and "100002" (config IDs 1 and 2), each with a
        /// Mobitels row in group 1 or 2, which the other tests rely on.
        /// </summary>
        public static void Reset()
        {
            using (var connection = new MySqlConnection(Server))
            {
                connection.Execute("DROP DATABASE IF EXISTS dorvedex_test; CREATE DATABASE dorvedex_test; USE dorvedex_test;" +
                    File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "schema.sql")) +
                    "INSERT INTO internalmobitelconfig (ID, devIdShort) VALUES (1, '100001'), (2, '100002');" +
                    "INSERT INTO Mobitels (InternalMobitelConfig_ID, Group_ID) VALUES (1, 1), (2, 2);");
            }
        }

        /// <summary>
        /// Each call opens and disposes its own connection on the test database, so the statement
        /// commits before the worker reads the data.
        /// </summary>
        public static void Execute(string sql, object param = null)
        {
            using (var connection = new MySqlConnection(ConnectionString))
            {
                connection.Execute(sql, param);
            }
        }
    }

    /// <summary>A stand-in server and a worker connected to it, as the Service runs one.</summary>
    class Session : IDisposable
    {
        public readonly DorraDorServer.Server Server;
        public readonly Worker Worker;

        /// <summary>
        /// offer is the extension list the server offers, and the server accepts only "user" with
        /// "secret". Pass reset: false to keep rows inserted before the session starts. configure
        /// receives the base config and returns the one to use.
        /// </summary>
        public Session(string offer = "Imei,DeflateCompression,DBRA,GeoZones", string password = "secret", Func<TestConfig, TestConfig> configure = null, bool reset = true)
        {
            if (reset)
            {
                Db.Reset();
            }
            // Port 0 picks a free port, which is read back through Server.Port. Print is silenced
            // to keep test output quiet.
            Server = new DorraDorServer.Server(0, offer, "user", "secret") { Print = _ => { } };
            TestConfig config = new TestConfig()
                .Set("ConnectionString", Db.ConnectionString)
                .Set("UsePOP3PumpSettings", false)
                .Set("ServerAddress", "127.0.0.1")
                .Set("ServerPort", Server.Port)
                .Set("Login", "user")
                .Set("Password", password);
            // A configure callback can override any base setting, because it runs after all of
            // them are set.
            Worker = new Worker(configure == null ? config : configure(config));
            Worker.Run();
        }

        public Session Connected()
        {
            WaitFor(() => Worker.phase == Phase.Network);
            return this;
        }

        /// <summary>
        /// Polls every 20 ms and fails the test with an assertion once the limit (10 seconds by
        /// default) has passed.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "condition not met in time");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Worker.Stop();
        }
    }
}
