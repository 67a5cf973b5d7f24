/*
 * Appends timestamped lines to one log file per day under the program folder. Info and the two
 * Error overloads differ only in the kind tag and the default level. All three pass through one
 * private writer guarded by a shared lock.
 */
using System;
using System.IO;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     日志等级
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Information,
        Medium,
        High,
        Error,
        Fatal,
        TotalAbort,
    }

    /// <summary>
    ///     日志：按日写入程序目录下的Log文件夹
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Serializes directory creation and appends across threads of this process so lines do not
        /// interleave.
        /// </summary>
        private static readonly object locker = new object();

        public static void Info(string message, LogLevel level = LogLevel.Information)
        {
            Write("INFO", message, level);
        }

        public static void Error(string message, LogLevel level = LogLevel.Error)
        {
            Write("ERROR", message, level);
        }

        public static void Error(string title, string message, LogLevel level = LogLevel.Error)
        {
            // For example, title "Load" and message "timeout" are logged as "Load: timeout".
            Write("ERROR", $"{title}: {message}", level);
        }

        private static void Write(string kind, string message, LogLevel level)
        {
            // Only IO and access failures are swallowed, so a full disk or locked file never
            // breaks the caller. Any other exception still propagates.
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                lock (locker)
                {
                    Directory.CreateDirectory(folder);
                    // A line has the form "time [KIND/Level] message", for example
                    // "[ERROR/Error]".
                    File.AppendAllText(Path.Combine(folder, $"{DateTime.Now:yyyy-MM-dd}.log"), $"{DateTime.Now:HH:mm:ss.fff} [{kind}/{level}] {message}{Environment.NewLine}");
                }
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
