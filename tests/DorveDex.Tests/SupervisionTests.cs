/*
 * Checks the supervision around workers: ping handling and the two stop timeouts, forced refresh
 * of the device map, worker status counts, the installer's service name, and log rotation. The
 * last two tests run the built service under mono-service in a temp folder with its own copy of
 * the config, then read its log files to follow its workers and its start and stop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using DorraDor;
using DorraDor.Packet;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Xunit;

namespace DorveDex.Tests
{
    public class SupervisionTests
    {
        static string TempDir()
        {
            // A fresh GUID-named folder under the temp path keeps runs apart.
            string dir = Path.Combine(Path.GetTempPath(), "dorvedex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void PingIsAnsweredAndTimeoutsStopTheWorkerUntilItRunsAgain()
        {
            // A memory appender catches the log events, so the stop messages can be checked after
            // the session ends.
            var memory = new MemoryAppender();
            BasicConfigurator.Configure(memory);
            using (var session = new Session().Connected())
            {
                // The Service checks the ping timeout right after Ping(): it counts from the ping.
                Thread.Sleep(1500);
                // The sleep makes LastActivity at least 1.5 s old, so the check below proves
                // Ping() itself reset it.
                session.Worker.Ping();
                Assert.True((DateTime.UtcNow - session.Worker.LastActivity).TotalSeconds < 1);
                session.Server.Expect<Ping>();
                // waitingPingReply stays set until the server's reply comes back.
                Session.WaitFor(() => !session.Worker.waitingPingReply);

                session.Worker.StopByPingTimeout(2);
                Assert.False(session.Worker.IsActive);
                // The same Worker object can run and reconnect again after a timeout stop.
                session.Worker.Run();
                session.Connected();
                session.Worker.StopByTimeout(30);
                Assert.False(session.Worker.IsActive);
            }
            string[] lines = memory.GetEvents().Select(e => e.RenderedMessage).ToArray();
            // Each stop logs a message with the number of minutes that was passed in: 2 for the
            // ping timeout and 30 for inactivity.
            Assert.Contains("Нет ответа на Ping в течение 2 минут, останавливаем", lines);
            Assert.Contains("Нет активности в течение 30 минут, останавливаем", lines);
        }

        [Fact]
        public void MobitelsFetcherPicksUpANewDeviceWhenForced()
        {
            using (var session = new Session().Connected())
            {
                // The new device is added after the worker has loaded its map, so only a forced
                // fetch can see it.
                Db.Execute("INSERT INTO internalmobitelconfig (ID, devIdShort) VALUES (3, '100003'); INSERT INTO Mobitels (InternalMobitelConfig_ID) VALUES (3)");
                session.Worker.MobitelsFetcher(false);
                Assert.False(session.Worker.mobitels.ContainsKey("100003"));
                session.Worker.MobitelsFetcher(true);
                Assert.Equal(3, session.Worker.mobitels["100003"]);
            }
        }

        [Fact]
        public void StatusCountsWorkersInNetworkPhase()
        {
            using (var running = new Session().Connected())
            using (var refused = new Session(password: "wrong", reset: false))
            {
                // The worker with the wrong password ends in Phase.Terminate, not Network, so it
                // counts as a worker but not as a running one.
                Session.WaitFor(() => refused.Worker.phase == Phase.Terminate);
                // Status reads the static Service.workers list, so the test fills it directly.
                Service.workers = new[] { running.Worker, refused.Worker };
                var status = new Status();
                Assert.Equal(2, status.TotalWorkers);
                Assert.Equal(1, status.RunningWorkers);
            }
        }

        [Fact]
        public void InstallerTakesTheServiceNameFromTheServiceConfig()
        {
            string saved = Environment.CurrentDirectory;
            // The installer reads DorveDex.exe.config from the current directory. The finally
            // block restores that directory because it is process-wide and later tests depend on
            // it.
            Environment.CurrentDirectory = TempDir();
            try
            {
                string Name() => new WindowsServiceInstaller().Installers.OfType<ServiceInstaller>().Single().ServiceName;
                // With no config file present, the installer falls back to its built-in default
                // service name.
                Assert.Equal("ZenbeRen Client", Name());
                File.WriteAllText("DorveDex.exe.config", "<configuration><appSettings><add key=\"ServiceName\" value=\"Fleet Client\" /></appSettings></configuration>");
                Assert.Equal("Fleet Client", Name());
            }
            finally
            {
                Environment.CurrentDirectory = saved;
            }
        }

        [Fact]
        public void LogRotationDeletesOnlyOldLogFiles()
        {
            string dir = TempDir();
            foreach (string name in new[] { "old.log", "recent.log", "old.txt" })
            {
                File.WriteAllText(Path.Combine(dir, name), "");
            }
            // Mono takes a file's creation time from its last write.
            void Age(string name, int days)
            {
                // Both times are set because Mono reads a file's creation time from its last write
                // time.
                File.SetCreationTime(Path.Combine(dir, name), DateTime.Now.AddDays(-days));
                File.SetLastWriteTime(Path.Combine(dir, name), DateTime.Now.AddDays(-days));
            }
            Age("old.log", 11);
            Age("old.txt", 11);
            Age("recent.log", 9);

            var appender = new RollingFileAppender
            {
                File = Path.Combine(dir, "DorveDex"),
                RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Date,
                DatePattern = "-yyyyMMdd.lo\\g",
                StaticLogFileName = false,
                Layout = new PatternLayout("%message%newline")
            };
            // Activating the appender creates today's file and runs the cleanup, so Close() is all
            // the test needs afterwards.
            appender.ActivateOptions();
            appender.Close();

            // The 11-day-old .log is deleted, while the 9-day-old .log and the .txt of any age are
            // kept. An ordinal sort puts the uppercase "DorveDex-" name first.
            Assert.Equal(new[] { "DorveDex-" + DateTime.Now.ToString("yyyyMMdd") + ".log", "old.txt", "recent.log" },
                Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
        }

        /// <summary>
        /// Runs DorveDex.exe under mono-service in a folder of its own, with the given worker entries.
        /// </summary>
        static Process StartService(string dir, params XElement[] workers)
        {
            // Copies the built binaries and config into the folder, so the service runs with a
            // config the test can rewrite without touching the build output.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith("DorveDex.exe.config")))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            string config = Path.Combine(dir, "DorveDex.exe.config");
            XDocument document = XDocument.Load(config);
            // Replaces every worker entry in WorkersSection. With no arguments this leaves the
            // service with no workers.
            document.Root.Element("WorkersSection").Element("Workers").ReplaceNodes(workers);
            document.Save(config);
            // --no-daemon keeps the service in the foreground so the test holds its process. The
            // lock file is kept inside the test folder.
            return Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:service.lock DorveDex.exe") { WorkingDirectory = dir, UseShellExecute = false });
        }

        static string Log(string dir) => string.Join("\n", Directory.GetFiles(Path.Combine(dir, "Logs"), "*.log").Select(File.ReadAllText));

        [Fact]
        public void ServiceStartsOneWorkerPerEntryAndStops()
        {
            Db.Reset();
            var servers = new[] { new DorraDorServer.Server(0, "Imei", "user", "secret") { Print = _ => { } }, new DorraDorServer.Server(0, "Imei", "user", "secret") { Print = _ => { } } };
            string dir = TempDir();
            Process service = StartService(dir, servers.Select((s, i) => new XElement("add",
                new XAttribute("id", "w" + i), new XAttribute("ConnectionString", Db.ConnectionString), new XAttribute("UsePOP3PumpSettings", "false"),
                new XAttribute("ServerAddress", "127.0.0.1"), new XAttribute("ServerPort", s.Port), new XAttribute("Login", "user"), new XAttribute("Password", "secret"))).ToArray());
            try
            {
                Assert.Equal("user", servers[0].Expect<Auth>(30).Login);
                Assert.Equal("user", servers[1].Expect<Auth>(30).Login);
                Session.WaitFor(() => Log(dir).Contains("[w0] DEBUG Phase: NETWORK") && Log(dir).Contains("[w1] DEBUG Phase: NETWORK"));
            }
            finally
            {
                // kill with no signal option sends SIGTERM, which makes the service stop its
                // workers and log that it has stopped.
                Process.Start("kill", service.Id.ToString()).WaitForExit();
            }
            Assert.True(service.WaitForExit(30000));
            Assert.Contains("[Main] INFO Сервис запущен", Log(dir));
            Assert.Contains("[Main] INFO Сервис остановлен", Log(dir));
        }

        [Fact]
        public void ServiceWithoutWorkersLogsFatalAndExits()
        {
            string dir = TempDir();
            Process service = StartService(dir);
            // With no worker entries the service logs a fatal message and exits on its own,
            // without being killed.
            Assert.True(service.WaitForExit(30000));
            Assert.Contains("[Main] FATAL Не найдено ни одной конфигурации.", Log(dir));
        }
    }
}
