using System;
using System.Linq;
using log4net;
using log4net.Repository;
using DotNetty.Transport.Channels;
using Google.Protobuf;
using DorraDor;

namespace DorveDex {
    public class Status : ZenbeRenIPC.Status {
        /// <summary>
        /// Counts every worker regardless of phase; throws if Service.workers is still null.
        /// </summary>
        public override int TotalWorkers { get => Service.workers.Length; }
        /// <summary>
        /// Only workers whose phase is exactly Network are counted, so connecting, authenticating
        /// or terminated ones are excluded.
        /// </summary>
        public override int RunningWorkers { get => Service.workers.Count(t => t.phase == Phase.Network); }
    }
}
