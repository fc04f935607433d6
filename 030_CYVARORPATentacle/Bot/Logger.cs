// Tentacle's log: one line per call, appended to Logs\Tentacle.log beside the program.
using System;
using System.IO;

namespace CYVARO.RPA.Bot.Common.Logging
{
    public static class Logger
    {
        /// <summary>
        /// Serializes writers inside this process only; other processes appending to the same file
        /// are not covered.
        /// </summary>
        private static readonly object _lock = new object();

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string level, string message)
        {
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            lock (_lock)
            {
                Directory.CreateDirectory(dir);
                // Opens and closes the file on every call; the folder is recreated first if it was
                // removed.
                File.AppendAllText(Path.Combine(dir, "Tentacle.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
