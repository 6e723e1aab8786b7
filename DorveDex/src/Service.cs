/*
 * Runs all configured workers from one background thread and keeps them alive. OnStart configures
 * logging, reads WorkersSection and creates and starts one Worker per entry. It then loops every
 * five seconds, restarting stopped workers that have been idle, sending pings, stopping workers
 * whose ping went unanswered or that have been quiet too long, and refreshing each active worker's
 * device list every five minutes. All of these timings are measured from worker.LastActivity.
 * OnStart also exposes a Status object over IPC remoting, and OnStop unregisters the channel,
 * aborts the loop thread and stops every worker.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace DorveDex
{
    public class Service : ServiceBase
    {
        private static readonly ILog log = LogManager.GetLogger("Main");

        //Параметры работы службы
        private WorkersConfigurationSection workersConfigurationSection;
        /// <summary>
        /// Static, and assigned on the service thread once the config is loaded; null until then.
        /// </summary>
        public static Worker[] workers;

        //Поток службы
        Thread workersThread;

        //Stuff for remoting
        private IpcServerChannel serverChannel;

        // перезапускать воркеры только после такого количества минут простоя
        private readonly int workerRestartInterval = 2;
        // через такое количество минут отправлять Ping
        private readonly int pingInterval = 5;
        // если нет ответа на Ping до истечения времени, стопаем воркер (в минутах)
        private readonly int pingTimeout = 2;
        // через сколько времени (в минутах) считать отсутствие обновлений для воркера как таймаут
        private readonly int workerInactivityInterval = 30;

        public Service()
        {
            this.ServiceName = Configuration.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            if (!Configuration.LinuxCompat)
            {
                // Asks the service control manager for 30 more seconds of start time; skipped in
                // Linux compatibility mode.
                RequestAdditionalTime(30000);
            }

            // Создаем поток службы
            workersThread = new Thread(() =>
            {
                // Конфигурацмя log4net
                RollingFileAppender rollingLogAppender = new RollingFileAppender
                {
                    File = Configuration.LogDirectory + Path.DirectorySeparatorChar + "DorveDex",
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Date,
                    DatePattern = "-yyyyMMdd.lo\\g",
                    StaticLogFileName = false,
                    Encoding = Encoding.UTF8,
                    Layout = new PatternLayout("%date{yyyy-MM-dd HH:mm:ss} [%logger] %level %message%newline"),
                    Threshold = Configuration.Quiet ? Level.Info : Level.Debug
                };
                // ActivateOptions must run after the properties are set and before the appender is
                // attached; in DatePattern the backslash keeps g literal, so each day's file name
                // is DorveDex followed by a day stamp and .log.
                rollingLogAppender.ActivateOptions();
                BasicConfigurator.Configure(rollingLogAppender);

                // Загружаем конфиг
                workersConfigurationSection = (WorkersConfigurationSection) ConfigurationManager.GetSection("WorkersSection");
                // With no worker entries the whole process exits with code 0.
                if (workersConfigurationSection.Workers.Count == 0)
                {
                    log.Fatal("Не найдено ни одной конфигурации.");
                    Environment.Exit(0);
                }

                // Запускаем воркеры
                log.Info("Сервис запущен");
                log.InfoFormat(Program.UserAgent);
                // Starts the device-list clock now, so the first refresh comes about 300 seconds
                // after start.
                DateTime lastMobitelsFetch = DateTime.UtcNow;
                workers = new Worker[workersConfigurationSection.Workers.Count];
                // Инициализируем
                for (int i = 0; i < workersConfigurationSection.Workers.Count; i++)
                {
                    // All workers are created before any of them is started.
                    workers[i] = new Worker(workersConfigurationSection.Workers[i]);
                }
                // Запускаем потоки
                for (int i = 0; i < workers.Length; i++)
                {
                    try
                    {
                        // A worker whose Run throws is only logged; the main loop retries it once
                        // it has been inactive for longer than workerRestartInterval.
                        workers[i].Run();
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("Непредвиденное завершение потока: {0}", e);
                        log.InfoFormat("Попробуем перезапустить через {0} минут", workerRestartInterval);
                    }
                }

                // Главный цикл службы
                while (true)
                {
                    // The checks run in this order on each pass, and each compares the time since
                    // worker.LastActivity with a limit given in minutes and converted to seconds.
                    foreach (Worker worker in workers)
                    {
                        // Перезапускаем воркер, если он не активен
                        if (!worker.IsActive)
                        {
                            // Example: with a restart interval of 2, an inactive worker is
                            // restarted once LastActivity is more than 120 seconds old.
                            if ((DateTime.UtcNow - worker.LastActivity).TotalSeconds > 60 * this.workerRestartInterval)
                            {
                                try
                                {
                                    worker.Run();
                                }
                                catch (Exception e)
                                {
                                    log.ErrorFormat("Непредвиденное завершение потока: {0}", e);
                                    log.InfoFormat("Попробуем перезапустить через {0} минут", workerRestartInterval);
                                }
                            }
                        }

                        // Отправка пинга
                        if (worker.IsActive)
                        {
                            // An active worker whose LastActivity is more than 300 seconds old is
                            // pinged.
                            if ((DateTime.UtcNow - worker.LastActivity).TotalSeconds > 60 * this.pingInterval)
                            {
                                worker.Ping();
                            }
                        }
                        // Останавливаем воркер, если не получили ответа на пинг
                        if (worker.IsActive && worker.waitingPingReply)
                        {
                            // The ping timeout is measured against the same LastActivity, with a
                            // limit of 120 seconds, while waitingPingReply is set.
                            if ((DateTime.UtcNow - worker.LastActivity).TotalSeconds > 60 * this.pingTimeout)
                            {
                                worker.StopByPingTimeout(this.pingTimeout);
                            }
                        }

                        // Останавливаем воркер, если долгое время не обновляли через touch
                        if (worker.IsActive)
                        {
                            // Any active worker that has been quiet for more than 1800 seconds is
                            // stopped, whatever its ping state.
                            if ((DateTime.UtcNow - worker.LastActivity).TotalSeconds > 60 * this.workerInactivityInterval)
                            {
                                worker.StopByTimeout(this.workerInactivityInterval);
                            }
                        }
                    }

                    // Периодическое обновление списка машин
                    if ((DateTime.UtcNow - lastMobitelsFetch).TotalSeconds > 300)
                    {
                        foreach (Worker worker in workers)
                        {
                            // Refresh failures are caught per worker, so one failure does not skip
                            // the remaining workers.
                            try
                            {
                                if (worker.IsActive)
                                {
                                    worker.MobitelsFetcher(true);
                                }
                            }
                            catch (Exception e)
                            {
                                log.ErrorFormat("Проблема с обновлением списка устройств: {0}", e);
                            }
                        }
                        lastMobitelsFetch = DateTime.UtcNow;
                    }

                    // Every check above has a resolution of about five seconds.
                    Thread.Sleep(5000);
                }
            });

            // Запускаем поток службы
            workersThread.Start();
            // Set after Start; from then on the loop thread does not keep the process alive on its
            // own.
            workersThread.IsBackground = true;

            // Конфигурация ремоутинга
            if (!Configuration.LinuxCompat)
            {
                // Resolves the world well-known SID to its account name and uses it as the
                // authorized group of the IPC port named after the service.
                IdentityReference account = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount));
                IDictionary properties = new Hashtable();
                properties["portName"] = Configuration.ServiceName;
                properties["authorizedGroup"] = account.Value;
                this.serverChannel = new IpcServerChannel(properties, null);
                // The true argument requires a secure, authenticated IPC channel.
                ChannelServices.RegisterChannel(this.serverChannel, true);
            }

            //  Конфигурация компонента ремоутинга "Состояние"
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(Status), "status", WellKnownObjectMode.Singleton);
        }

        protected override void OnStop()
        {
            log.Info("Сервис останавливается...");
            if (!Configuration.LinuxCompat)
            {
                RequestAdditionalTime(30000);
            }
            // serverChannel is null in Linux compatibility mode, where no IPC channel was
            // registered.
            if (this.serverChannel != null)
            {
                ChannelServices.UnregisterChannel(this.serverChannel);
            }
            // The loop thread is aborted before the workers are stopped, so it cannot restart them
            // partway through shutdown.
            this.workersThread.Abort();
            foreach (Worker worker in workers)
            {
                worker.Stop();
            }
            log.Info("Сервис остановлен");
            this.ExitCode = 0;
        }
    }
}
