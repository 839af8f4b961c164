using System;
using System.IO;

namespace Installer.Helpers
{
    /// <summary>
    /// Appends to one log file, Installer.log in the application's AppData folder. Never throws.
    /// </summary>
    public static class LogHelper
    {
        private const string LogFileName = "Installer.log";

        private static readonly object _sync = new object();

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message, Exception exception = null)
        {
            Write("ERROR", exception == null ? message : ExceptionMessage(exception, message));
        }

        public static void Error(Exception exception)
        {
            Error(null, exception);
        }

        /// <summary>
        /// The message (when given) and the exception with its inner exceptions and stack.
        /// </summary>
        public static string ExceptionMessage(Exception exception, string message = null)
        {
            var text = exception?.ToString() ?? string.Empty;

            return string.IsNullOrEmpty(message) ? text : message + Environment.NewLine + text;
        }

        private static void Write(string level, string message)
        {
            try
            {
                var path = Path.Combine(ApplicationHelper.Data.AppDataFolderPath, LogFileName);

                lock (_sync)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
                }
            }
            catch (Exception)
            {
                // Logging must not break the installer.
            }
        }
    }
}
