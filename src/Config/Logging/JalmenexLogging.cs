/*
 * Writes one line per call to a log file in the folder that ReconfigLoggers names (a relative one
 * lies in the program's folder, whatever the current directory): time, level,
 * type, method, the message parts and the exception, if any. A failed write is dropped so that
 * logging never breaks its caller.
 */
using System;
using System.IO;
using System.Linq;

namespace CalibrationUtilityTool.Config.Logging
{
    public static class JalmenexLogging
    {
        private static readonly object Sync = new object();
        private static string _path = Default.LoggingPath;

        public static void ReconfigLoggers(string path)
        {
            lock (Sync)
                _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        public static void LogInfoMessage(Type type, string method, string message, string details) =>
            Write("INFO", type, method, null, message, details);

        public static void LogWarnMessage(Type type, string method, string message, string details, string extra) =>
            Write("WARN", type, method, null, message, details, extra);

        public static void LogErrorException(Type type, string method, string message, Exception exception, string extra = "") =>
            Write("ERROR", type, method, exception, message, extra);

        public static void LogErrorException(Type type, string method, string message, string details, Exception exception, string extra) =>
            Write("ERROR", type, method, exception, message, details, extra);

        private static void Write(string level, Type type, string method, Exception exception, params string[] parts)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {type?.FullName}.{method}: " +
                       string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p))) +
                       (exception == null ? "" : " " + exception);
            try
            {
                lock (Sync)
                {
                    Directory.CreateDirectory(_path);
                    File.AppendAllText(Path.Combine(_path, "CalibrationUtilityTool.log"), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
