using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace ZenbeRenIPC.Example
{
    /// <summary>
    /// Reads the running service's Status over IPC (Windows only: under Mono, LinuxCompat, the
    /// service registers no IPC channel). The argument is the service name, "ZenbeRen Client" by default.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string serviceName = args.Length > 0 ? args[0] : "ZenbeRen Client";
            ChannelServices.RegisterChannel(new IpcClientChannel(), true);
            Status status = (Status)Activator.GetObject(typeof(Status), "ipc://" + serviceName + "/status");
            Console.WriteLine("{0} of {1} workers running", status.RunningWorkers, status.TotalWorkers);
        }
    }
}
