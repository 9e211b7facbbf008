// Stand-in for the outside EVRELIO.SNET.Platform libraries: the logger and timer abstractions.
using System;
using System.Diagnostics;
using EVRELIO.SNET.Logger;

namespace EVRELIO.SNET.Platform.Common.Entities
{
    /// <summary>A sink for diagnostic messages.</summary>
    public interface IDiagnosticLogger
    {
        void Info(string source, string message);

        void Error(string source, string message, string stackTrace);

        void Critical(string source, string message, string stackTrace);
    }

    /// <summary>Holds the logger the platform code writes to.</summary>
    public class PlatformDiagnosticLogger
    {
        private IDiagnosticLogger _Logger = new TraceDiagnosticLogger();

        private PlatformDiagnosticLogger()
        {
        }

        /// <summary>The single instance.</summary>
        public static PlatformDiagnosticLogger Instance { get; } = new PlatformDiagnosticLogger();

        /// <summary>The current logger; never null (setting null puts back the default Trace logger).</summary>
        public IDiagnosticLogger Logger
        {
            get
            {
                return _Logger;
            }

            set
            {
                _Logger = value ?? new TraceDiagnosticLogger();
            }
        }

        /// <summary>The default logger: writes the lines to System.Diagnostics.Trace.</summary>
        private sealed class TraceDiagnosticLogger : IDiagnosticLogger
        {
            public void Info(string source, string message)
            {
                Trace.WriteLine(DiagnosticLogger.FormatLine("INFO", source, message, null));
            }

            public void Error(string source, string message, string stackTrace)
            {
                Trace.WriteLine(DiagnosticLogger.FormatLine("ERROR", source, message, stackTrace));
            }

            public void Critical(string source, string message, string stackTrace)
            {
                Trace.WriteLine(DiagnosticLogger.FormatLine("CRITICAL", source, message, stackTrace));
            }
        }
    }
}

namespace EVRELIO.SNET.Platform.Common
{
    /// <summary>A repeating timer.</summary>
    public interface ITimer
    {
        TimeSpan Interval { get; set; }

        event EventHandler Tick;

        void Start();

        void Stop();
    }
}
