using System;
using System.IO;

namespace SelsaRen.Common.Logging
{
    /// <summary>
    /// Levels of log entries, from the most detailed.
    /// </summary>
    public enum LoggingLevel
    {
        DEBUG,
        Info,
        Error,
        Fatal
    }

    /// <summary>
    /// Writes log entries to the file LogFileName in LogFolder. Nothing is written until both are
    /// set, nor below Level.
    /// </summary>
    public static class Logger
    {
        private static readonly object m_lock = new object();

        public static string LogFolder { get; set; }

        public static string LogFileName { get; set; }

        public static LoggingLevel Level { get; set; }

        /// <summary>
        /// Size in bytes at which the log file is started anew; 0 for no limit.
        /// </summary>
        public static long MaxLogSize { get; set; }

        public static void Info(string format, params object[] args)
        {
            Write(LoggingLevel.Info, string.Format(format, args));
        }

        public static void Error(string message)
        {
            Write(LoggingLevel.Error, message);
        }

        public static void Fatal(string message)
        {
            Write(LoggingLevel.Fatal, message);
        }

        public static void Exception(Exception exception)
        {
            Write(LoggingLevel.Error, exception.ToString());
        }

        private static void Write(LoggingLevel level, string message)
        {
            if (level < Level || string.IsNullOrEmpty(LogFolder) || string.IsNullOrEmpty(LogFileName))
                return;

            lock (m_lock)
            {
                Directory.CreateDirectory(LogFolder);
                string path = Path.Combine(LogFolder, LogFileName);
                if (MaxLogSize > 0 && File.Exists(path) && new FileInfo(path).Length >= MaxLogSize)
                    File.Delete(path);

                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
