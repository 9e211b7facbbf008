using System.Windows;
using EVRELIO.SNET.Framework.PL.Controller.Managers.Application;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    /// <summary>
    /// Opens the settings window, owned by the main window. The main window's inactivity count
    /// pauses while it is open; the settings window counts its own.
    /// </summary>
    public class SettingsContainer
    {
        private static readonly SettingsContainer _Instance = new SettingsContainer();

        public static SettingsContainer Instance
        {
            get { return _Instance; }
        }

        public void ShowSettingsWindow()
        {
            var settingsWindow = new SettingsWindow { Owner = Application.Current.MainWindow };
            ApplicationInactivity.AutoLogOffHelper.StopInactivityTimer();
            settingsWindow.ShowDialog();
        }
    }
}
