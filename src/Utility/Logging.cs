/*
 * Writes timestamped log lines to per-key text files in the temp folder, with one shared logger
 * per key. GetInstance creates a key's logger on first use under a lock on the instance table, and
 * each logger gets a new file named after the key and a fresh GUID. The level methods all feed
 * Log, which drops Debug lines unless IsDebugging is set. LogException always writes at Error
 * level and adds the exception details.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DrateTra.Utility
{
    public  class Logging
    {
        /// <summary>
        /// Loggers by key. The table is locked in GetInstance so that two threads asking for the
        /// same key get one logger.
        /// </summary>
        private static readonly Dictionary<string,Logging> _instances = new Dictionary<string, Logging>();
        public enum LogLevel { Info, Warning, Error, API, Debug }
        public string Filename { get; private set; }
        public bool IsDebugging { get; set; }

        public static Logging GetDefaultInstance()
        {
            return GetInstance("GENERAL");
        }

        /// <summary>
        /// Serializes appends to this logger's file across threads.
        /// </summary>
        private readonly object _lockObj = new object();

        private Logging(string key)
        {
            // The GUID makes each logger's file name unique, so each logger starts a new file
            // rather than appending to an old one.
            Filename = Path.Combine(Path.GetTempPath(), string.Format("{0}_{1}.log", key, Guid.NewGuid()));
            Log("Logger", "Initialization", "Logger Initialized", LogLevel.Info);

        }

        public static Logging GetInstance(string key)
        {
            lock (_instances)
            {
                if (!_instances.ContainsKey(key))
                {
                    _instances[key] = new Logging(key);
                }
                return _instances[key];
            }
        }

        public void Log(string className, string method, string message, LogLevel level)
        {
            if (level == LogLevel.Debug && !IsDebugging) return;
            string logEntry = FormatLogEntry(level, className, method, message, null);
            WriteToFile(logEntry);
        }

        /// <summary>
        /// Not filtered by IsDebugging, and always written at Error level.
        /// </summary>
        public void LogException(string className, string method, string message, Exception ex)
        {
            string logEntry = FormatLogEntry(LogLevel.Error, className, method, message, ex);
            WriteToFile(logEntry);
        }

        public void Info(string className, string method, string message)
        {
            Log(className, method, message, LogLevel.Info);
        }

        public void Warning(string className, string method, string message)
        {
            Log(className, method, message, LogLevel.Warning);
        }

        public void Api(string className, string method, string message)
        {
            Log(className, method, message, LogLevel.API);
        }

        public void Debug(string className, string method, string message)
        {
            Log(className, method, message, LogLevel.Debug);
        }

        public void Error(string className, string method, string message)
        {
            Log(className, method, message, LogLevel.Error);
        }

        private string FormatLogEntry(LogLevel level, string className, string method, string message, Exception ex)
        {
            // Local time, to the second.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string logEntry = $"{timestamp}\t{level}\t{className}.{method} - {message}";

            if (ex != null)
            {
                // Only the inner exception's message is added, not its type or stack trace.
                string exceptionInfo = $"\nException Type: {ex.GetType().FullName}\nMessage: {ex.Message}\n{ex.StackTrace}";
                if (ex.InnerException != null)
                {
                    exceptionInfo += $"\nInnerException:\n{ex.InnerException.Message}";
                }
                return logEntry + exceptionInfo;
            }

            return logEntry;
        }


        /// <summary>
        /// Any failure to write is swallowed, so logging never throws to the caller.
        /// </summary>
        private void WriteToFile(string logEntry)
        {
            try
            {
                lock (_lockObj)
                {
                    File.AppendAllText(Filename, logEntry + Environment.NewLine);
                }
            }
            catch
            {

            }
            
        }

    }
}
