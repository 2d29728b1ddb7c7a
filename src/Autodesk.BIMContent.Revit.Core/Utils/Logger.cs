/*
 * Process-wide logger that writes each message to the console and appends it to one log file. The
 * single instance is built lazily on first access to Instance. Its constructor picks a folder
 * under local application data, falls back to the temp folder, and names the file after the local
 * start time. Each call formats a line with a UTC timestamp, a fixed prefix and a padded level
 * tag, then appends it under a lock. Write failures are ignored.
 */
using System;
using System.IO;

namespace Autodesk.BIMContent.Revit.Core.Utils
{
    public class Logger
    {
        private const string LogFileExtension = ".log";
        private const string LogsFolderName = "BCD2RFA";
        private const string MessagePrefix = "[IC_ProcessingLog]";
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory once, even when several threads read
        /// Instance at the same moment.
        /// </summary>
        private static readonly Lazy<Logger> LazyLogger =
               new Lazy<Logger>(() =>
               {
                   return new Logger();
               });

        /// <summary>
        /// Serializes appends, so lines from concurrent threads are written to the file one at a
        /// time.
        /// </summary>
        private readonly object fileLock = new object();

        private Logger()
        {
            LogsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            LogsFolderPath = Path.Combine(LogsFolderPath, "Autodesk", "MID", "Revit");

            // A fixed path segment used as given, followed by the BCD2RFA folder.
            LogsFolderPath = Path.Combine(LogsFolderPath, "2027");
            LogsFolderPath = Path.Combine(LogsFolderPath, LogsFolderName);

            if (!Directory.Exists(LogsFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(LogsFolderPath);
                }
                catch (UnauthorizedAccessException)
                {
                    LogsFolderPath = Path.Combine(Path.GetTempPath(), LogsFolderName);
                    if (!Directory.Exists(LogsFolderPath))
                    {
                        Directory.CreateDirectory(LogsFolderPath);
                    }
                }
            }

            // Local-time pattern yyyyMMddHHmmssfff gives a 17-digit name with no dot, so
            // ChangeExtension simply appends ".log".
            LogFileName = Path.ChangeExtension(DateTime.Now.ToString("yyyyMMddHHmmssfff"), LogFileExtension);
            LogFilePath = Path.Combine(LogsFolderPath, LogFileName);

            // Goes to the console only, before any line has been written to the file.
            System.Console.WriteLine(FormatMessage(LogLevel.INFO,"Log file path: " + LogFilePath));
        }

        public static Logger Instance => LazyLogger.Value;

        public LogLevel LogLevel { get; set; }

        public string LogFileName { get; private set; }

        public string LogFilePath { get; private set; }

        public string LogsFolderPath { get; private set; }

        public void Debug(string text)
        {
            WriteFormattedLog(LogLevel.DEBUG, text);
        }

        public void Info(string text)
        {
            WriteFormattedLog(LogLevel.INFO, text);
        }

        public void Warning(string text)
        {
            WriteFormattedLog(LogLevel.WARNING, text);
        }

        public void Error(string text)
        {
            WriteFormattedLog(LogLevel.ERROR, text);
        }

        public void Fatal(string text)
        {
            WriteFormattedLog(LogLevel.FATAL, text);
        }

        /// <summary>
        /// Write a formatted log message to the file
        /// including prefix and log level.
        /// </summary>
        private void WriteFormattedLog(LogLevel level, string message)
        {
            var formattedMessage = FormatMessage(level, message);
            WriteInternal(formattedMessage);
        }

        /// <summary>
        /// format the string to be written
        /// to include the prefix and log level
        /// </summary>
        private static string FormatMessage(LogLevel level, string message)
        {
            // Uses UTC, unlike the local time in the file name. Every level tag below is ten
            // characters long, trailing spaces included, so messages line up.
            var formattedString = DateTime.UtcNow.ToString(DateTimeFormat) + " " + MessagePrefix + " ";

            switch (level)
            {
                case LogLevel.INFO:
                    formattedString += "[INFO]    ";
                    break;
                case LogLevel.WARNING:
                    formattedString += "[WARNING] ";
                    break;
                case LogLevel.ERROR:
                    formattedString += "[ERROR]   ";
                    break;
                case LogLevel.FATAL:
                    formattedString += "[FATAL]   ";
                    break;
                // DEBUG and any undefined level value both receive the DEBUG tag.
                default:
                    formattedString += "[DEBUG]   ";
                    break;
            }

            return formattedString + message;
        }

        /// <summary>
        /// Write message to the console and to the log file.
        /// </summary>
        /// <param name="message"></param>
        private void WriteInternal(string message)
        {
            // Any exception, including an unwritable log file, is swallowed so that logging never
            // fails the caller.
            try
            {
                if (string.IsNullOrEmpty(message))
                    return;

                // Console output happens before and outside the lock, so console order can differ
                // from file order across threads.
                Console.WriteLine(message);

                lock (fileLock)
                {
                    // Opens the file in append mode and closes it for every message, so nothing is
                    // held in a buffer between calls.
                    using (StreamWriter writer = new StreamWriter(LogFilePath, true, System.Text.Encoding.UTF8))
                        writer.WriteLine(message);
                }
            }
            catch { }
        }
    }
}
