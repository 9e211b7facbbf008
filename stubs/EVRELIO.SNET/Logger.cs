// Stand-in for the outside EVRELIO.SNET.Logger library: the diagnostic log file of the executor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using EVRELIO.SNET.Localization;

namespace EVRELIO.SNET.Logger
{
    /// <summary>Appends diagnostic lines to the executor's log file.</summary>
    public static class DiagnosticLogger
    {
        private static readonly object _Sync = new object();
        private static readonly Encoding _Utf8NoBom = new UTF8Encoding(false);
        private static string _LogFilePath;

        /// <summary>
        /// Sets the log folder (created if missing); the file is Executor.log there, unless the config file
        /// holds a LogFileName=&lt;name&gt; line.
        /// </summary>
        public static void LoadExecutorConfiguration(string configFile, string folder)
        {
            Directory.CreateDirectory(folder);

            string fileName = "Executor.log";
            string configured;
            Dictionary<string, string> config = KeyValueFile.Read(configFile);
            if (config.TryGetValue("LogFileName", out configured) && !string.IsNullOrWhiteSpace(configured))
            {
                fileName = configured.Trim();
            }

            lock (_Sync)
            {
                _LogFilePath = Path.Combine(folder, fileName);
            }
        }

        /// <summary>Logs an information line.</summary>
        public static void Info(string source, string message)
        {
            Write("INFO", source, message, null);
        }

        /// <summary>Logs an error line, with the stack trace on the next line when there is one.</summary>
        public static void Error(string source, string message, string stackTrace)
        {
            Write("ERROR", source, message, stackTrace);
        }

        /// <summary>Logs a critical line, with the stack trace on the next line when there is one.</summary>
        public static void Critical(string source, string message, string stackTrace)
        {
            Write("CRITICAL", source, message, stackTrace);
        }

        /// <summary>Formats one log entry: "yyyy-MM-dd HH:mm:ss.fff LEVEL source: message" (+ stack trace line).</summary>
        internal static string FormatLine(string level, string source, string message, string stackTrace)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                + " " + level + " " + source + ": " + message;
            if (!string.IsNullOrEmpty(stackTrace))
            {
                line += Environment.NewLine + stackTrace;
            }

            return line;
        }

        private static void Write(string level, string source, string message, string stackTrace)
        {
            try
            {
                lock (_Sync)
                {
                    if (_LogFilePath == null)
                    {
                        return;
                    }

                    File.AppendAllText(_LogFilePath, FormatLine(level, source, message, stackTrace) + Environment.NewLine, _Utf8NoBom);
                }
            }
            catch (Exception)
            {
                // Logging must never break the caller.
            }
        }
    }
}
