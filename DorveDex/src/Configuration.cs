using System;
using System.Configuration;

namespace DorveDex
{
    /// <summary>
    /// Each getter reads AppSettings on every access, so edits to the loaded config apply without
    /// restarting, and the static field is only the fallback when the key is absent.
    /// </summary>
    public class Configuration {
        // Configuration Variables
        private static string _ServiceName = "ZenbeRen Client";
        private static string _LogDirectory = "Logs";
        private static int _LogRotate = 10;
        private static bool _Quiet = false;
        private static bool _DBRALogging = false;
        private static bool _LinuxCompat = false;

        // Configuration Getters
        public static string ServiceName {
            get {
                if (ConfigurationManager.AppSettings["ServiceName"] != null) { return ConfigurationManager.AppSettings["ServiceName"].ToString(); }
                return _ServiceName;
            }
        }
        public static string LogDirectory {
            get {
                if (ConfigurationManager.AppSettings["LogDirectory"] != null) { return ConfigurationManager.AppSettings["LogDirectory"].ToString(); }
                return _LogDirectory;
            }
        }
        public static int LogRotate {
            get {
                // A present but non-numeric value throws FormatException here rather than falling
                // back to the default; an empty value returns 0.
                if (ConfigurationManager.AppSettings["LogRotate"] != null) {return Convert.ToInt32(ConfigurationManager.AppSettings["LogRotate"]); }
                return _LogRotate;
            }
        }
        public static bool Quiet {
            get {
                // Convert.ToBoolean accepts only "True" or "False" ignoring case; any other text
                // throws instead of using the default.
                if (ConfigurationManager.AppSettings["Quiet"] != null) { return Convert.ToBoolean(ConfigurationManager.AppSettings["Quiet"]); }
                return _Quiet;
            }
        }
        public static bool DBRALogging {
            get {
                if (ConfigurationManager.AppSettings["DBRALogging"] != null) { return Convert.ToBoolean(ConfigurationManager.AppSettings["DBRALogging"]); }
                return _DBRALogging;
            }
        }
        public static bool LinuxCompat {
            get {
                if (ConfigurationManager.AppSettings["LinuxCompat"] != null) { return Convert.ToBoolean(ConfigurationManager.AppSettings["LinuxCompat"]); }
                return _LinuxCompat;
            }
        }
    }
}
