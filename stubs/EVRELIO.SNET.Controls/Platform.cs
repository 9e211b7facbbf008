// Stand-in for the outside EVRELIO.SNET.Platform.WPF library: the WPF timer and the logger that
// forwards to the executor's log file.
using System;
using System.Windows.Threading;
using EVRELIO.SNET.Logger;
using EVRELIO.SNET.Platform.Common;
using EVRELIO.SNET.Platform.Common.Entities;

namespace EVRELIO.SNET.Platform.WPF
{
    /// <summary>An <see cref="ITimer"/> on the current thread's dispatcher.</summary>
    public class WPFTimer : ITimer
    {
        private readonly DispatcherTimer _Timer = new DispatcherTimer();

        public WPFTimer()
        {
            _Timer.Tick += (sender, e) => Tick?.Invoke(this, e);
        }

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get { return _Timer.Interval; }
            set { _Timer.Interval = value; }
        }

        public void Start()
        {
            _Timer.Start();
        }

        public void Stop()
        {
            _Timer.Stop();
        }
    }
}

namespace EVRELIO.SNET.Platform.WPF.Logger
{
    /// <summary>An <see cref="IDiagnosticLogger"/> writing to <see cref="DiagnosticLogger"/>.</summary>
    public class SNETFaceDiagnosticLogger : IDiagnosticLogger
    {
        public void Info(string source, string message)
        {
            DiagnosticLogger.Info(source, message);
        }

        public void Error(string source, string message, string stackTrace)
        {
            DiagnosticLogger.Error(source, message, stackTrace);
        }

        public void Critical(string source, string message, string stackTrace)
        {
            DiagnosticLogger.Critical(source, message, stackTrace);
        }
    }
}
