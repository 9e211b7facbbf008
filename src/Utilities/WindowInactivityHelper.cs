using System;
using System.Timers;

namespace EVRELIO.EXECUTOR.Utilities
{
    /// <summary>
    /// Counts one window's inactivity: AutoLogOffEvent is raised when HideWinTime passes with no
    /// reset. NotifyOnWindowHideEvent tells others that the window has hidden.
    /// </summary>
    public class WindowInactivityHelper
    {
        /// <summary>
        /// The longest HideWinTime in whole minutes: the timer holds at most int.MaxValue milliseconds.
        /// </summary>
        public const int MAX_HIDE_WIN_TIME_IN_MIN = int.MaxValue / 60000;
        private readonly Timer _Timer = new Timer { AutoReset = false };

        public WindowInactivityHelper()
        {
            _Timer.Elapsed += (sender, e) =>
            {
                IsTimerStarted = false;
                AutoLogOffEvent?.Invoke();
            };
        }

        public event Action AutoLogOffEvent;
        public event Action NotifyOnWindowHideEvent;

        public TimeSpan HideWinTime { get; set; }
        public bool IsTimerStarted { get; private set; }

        public void StartInactivityTimer()
        {
            if (HideWinTime <= TimeSpan.Zero)
            {
                return;
            }
            _Timer.Interval = HideWinTime.TotalMilliseconds;
            _Timer.Start();
            IsTimerStarted = true;
        }

        public void ResetInactivityTimer()
        {
            if (IsTimerStarted)
            {
                _Timer.Stop();
                _Timer.Start();
            }
        }

        public void StopInactivityTimer()
        {
            _Timer.Stop();
            IsTimerStarted = false;
        }

        public void NotifyOnWindowHide()
        {
            NotifyOnWindowHideEvent?.Invoke();
        }
    }
}
