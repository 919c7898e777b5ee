using System;
using System.Diagnostics;
using System.IO;

namespace LogDebug
{
    /// <summary>
    /// The log every part writes to: one timestamped line per call, with its level, appended to
    /// %ProgramData%\alririo\CareCenter\Log\&lt;process name&gt;.log. Calls below Level are dropped, and a
    /// log that cannot be written is skipped.
    /// </summary>
    public static class Log
    {
        public enum LogLevel
        {
            TRACE,
            DEBUG,
            INFO,
            WARNING,
            ERROR
        }

        public static LogLevel Level = LogLevel.TRACE;

        private static readonly object _lock = new object();

        private static readonly string _path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "alririo", "CareCenter", "Log", Process.GetCurrentProcess().ProcessName + ".log");

        public static void t(string message, Exception ex = null)
        {
            Write(LogLevel.TRACE, message, ex);
        }

        public static void d(string message, Exception ex = null)
        {
            Write(LogLevel.DEBUG, message, ex);
        }

        public static void i(string message, Exception ex = null)
        {
            Write(LogLevel.INFO, message, ex);
        }

        public static void w(string message, Exception ex = null)
        {
            Write(LogLevel.WARNING, message, ex);
        }

        public static void e(string message, Exception ex = null)
        {
            Write(LogLevel.ERROR, message, ex);
        }

        private static void Write(LogLevel level, string message, Exception ex)
        {
            if (level < Level)
            {
                return;
            }
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message
                + (ex == null ? "" : " " + ex) + Environment.NewLine;
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    File.AppendAllText(_path, line);
                }
                catch (Exception)
                {
                    // A log that cannot be written must not stop the caller.
                }
            }
        }
    }
}
