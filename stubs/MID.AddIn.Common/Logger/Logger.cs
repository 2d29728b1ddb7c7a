// Stand-in for MID.AddIn.Common.Logger.Logger (MID.AddIn.Common library): appends timestamped lines to a log file
// in the folder given to InitializeLogsFolder; before that call nothing is written to disk.
using System.Diagnostics;

namespace MID.AddIn.Common.Logger
{
    public static class Logger
    {
        private static readonly object sync = new object();
        private static string logFilePath;

        public static void InitializeLogsFolder(string logsFolder)
        {
            Directory.CreateDirectory(logsFolder);
            lock (sync)
            {
                logFilePath = Path.Combine(logsFolder, $"MIDAddin_{DateTime.Now:yyyyMMdd}.log");
            }
        }

        public static void Info(string message) => Log(message, LogLevel.Info);

        public static void Warn(string message) => Log(message, LogLevel.Warn);

        public static void Error(string message) => Log(message, LogLevel.Error);

        public static void Error(Exception exception) => Log(exception?.ToString(), LogLevel.Error);

        public static void Error(string message, Exception exception) =>
            Log(exception == null ? message : message + Environment.NewLine + exception, LogLevel.Error);

        public static void Log(string message, LogLevel logLevel)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel.ToString().ToUpperInvariant()}] {message}";
            Debug.WriteLine(line);
            lock (sync)
            {
                try
                {
                    if (logFilePath != null)
                    {
                        File.AppendAllText(logFilePath, line + Environment.NewLine);
                    }
                }
                catch (IOException)
                {
                    // logging never breaks the caller
                }
            }
        }
    }
}
