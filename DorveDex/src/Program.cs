/*
 * Entry point that runs the process as a service, plus the UserAgent string that is sent as the
 * client name in Hello.
 */
using DorveDex.Properties;
using DorraDor;
using DorraDor.Packet;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Google.Protobuf;
using System;
using System.ServiceProcess;
using System.Reflection;
using DorveDex.RPC;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;

namespace DorveDex
{
    static class Program
    {
        public static string UserAgent
        {
            get
            {
                // Gives the assembly name and version, the OS version, "x86_64" or "i386"
                // depending on whether the operating system (not the process) is 64-bit, and the
                // runtime version.
                return string.Format(
                    "{0} {1} ({2}; {3}; .NET {4})",
                    Assembly.GetExecutingAssembly().GetName().Name,
                    Assembly.GetExecutingAssembly().GetName().Version,
                    Environment.OSVersion,
                    Environment.Is64BitOperatingSystem ? "x86_64" : "i386",
                    RuntimeEnvironment.GetSystemVersion()
                );
            }
        }

        static void Main(string[] args)
        {
            ServiceBase.Run(new Service());
        }
    }
}
