using System;

namespace EVRELIO.EXECUTOR.Utilities
{
    /// <summary>
    /// The login window's inactivity timer: AutoLogOffEvent is raised when HideWinTime passes with
    /// no input.
    /// </summary>
    public static class AutoHideLoginWinHelper
    {
        private static readonly WindowInactivityHelper _Helper = new WindowInactivityHelper();

        public static event Action AutoLogOffEvent
        {
            add { _Helper.AutoLogOffEvent += value; }
            remove { _Helper.AutoLogOffEvent -= value; }
        }

        public static TimeSpan HideWinTime
        {
            get { return _Helper.HideWinTime; }
            set { _Helper.HideWinTime = value; }
        }

        public static bool IsTimerStarted
        {
            get { return _Helper.IsTimerStarted; }
        }

        public static void StartInactivityTimer()
        {
            _Helper.StartInactivityTimer();
        }

        public static void ResetInactivityTimer()
        {
            _Helper.ResetInactivityTimer();
        }

        public static void StopInactivityTimer()
        {
            _Helper.StopInactivityTimer();
        }
    }
}
