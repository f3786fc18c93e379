/*
 * Appends timestamped lines to a per-day log file under the machine-wide application data folder,
 * keeping only entries whose type passes a shared flag filter. Every Log overload funnels into the
 * four-argument one, and fileLock serialises the writes. Failed writes are dropped silently.
 */
using System;
using System.IO;

namespace BLSoft
{
    /// <summary>
    /// Kinds of log entry; the log filter is a set of these flags, stored in the settings as a number.
    /// </summary>
    [Flags]
    public enum ErrorLogType : long
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Info = 4,
        Debug = 8,
        Performance = 16,
        Exception = 32,
        Verbose = 64,
        BUFFER = 128,
        MESSAGE = 256,
        Catch = 512,
        ExtraDebugging = 1024,
        Critical = 2048,
        NetworkNotice = 4096,
        Read = 8192,
        Log = 16384,
    }

    /// <summary>
    /// Writes log lines to a daily file in LogFolder, keeping only the types that the filter lets through.
    /// </summary>
    public static class ErrorLog
    {
        private static readonly object fileLock = new object();
        /// <summary>
        /// ~None sets every bit, so all types pass until SetLogFilter is called.
        /// </summary>
        private static ErrorLogType filter = ~ErrorLogType.None;

        public static string LogFolder => Utilities.BaseCommonAppPath(Path.Combine(Utilities.ProductName, "Logs"));

        /// <summary>
        /// The date is read on each call, so writes roll over to a new file at midnight.
        /// </summary>
        public static string CurrentLogFileName => $"{Utilities.ProductName}_{DateTime.Now:yyyy-MM-dd}.log";

        public static void SetLogFilter(ErrorLogType logFilter)
        {
            filter = logFilter;
        }

        public static void Log(string message)
        {
            Log(ErrorLogType.Log, message);
        }

        public static void Log(ErrorLogType type, string message)
        {
            Log(type, null, message);
        }

        public static void Log(string where, Exception ex)
        {
            Log(ErrorLogType.Exception, where, ex?.ToString());
        }

        public static void Log(ErrorLogType type, string where, string message)
        {
            // An entry passes when any of its bits is in the filter: a filter of Error|Warning (3)
            // with Info (4) gives 0, so the entry is dropped. None (0) is always dropped.
            if ((filter & type) == 0)
                return;
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {(where == null ? "" : where + ": ")}{message}";
            lock (fileLock)
            {
                try
                {
                    // The folder is created before each write, so deleting it between writes does
                    // no harm.
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(Path.Combine(LogFolder, CurrentLogFileName), line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
