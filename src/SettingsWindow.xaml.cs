using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using EVRELIO.EXECUTOR.PL.Controls;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Localization;
using MessageBoxImage = EVRELIO.EXECUTOR.PL.Controls.MessageBoxImage;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    /// <summary>
    /// The language, the session and login window timeouts and the start-up project. After the
    /// session timeout with no input here, the window hides itself.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private readonly WindowInactivityHelper _InactivityHelper = ExecutorUIController.Instance.SettingWindowInactivityHelper;
        private readonly Action _HideAction;

        public SettingsWindow()
        {
            InitializeComponent();
            _HideAction = Hide;
            Title = LocalizationManager.GetString("Settings");
            tblkLanguage.Text = LocalizationManager.GetString("Settings_Language");
            tblkSessionTimeout.Text = LocalizationManager.GetString("Settings_Session_Timeout");
            tblkLoginTimeout.Text = LocalizationManager.GetString("Settings_Login_Window_Timeout");
            tblkStartupProject.Text = LocalizationManager.GetString("Settings_Startup_Project");

            ExecutorApplicationSettings settings = ExecutorApplicationSettings.Instance;
            string localizationFolderPath = Path.GetDirectoryName(ExecutorFilePathBuilder.GetLocalizationFileFullPath(settings.CurrentCulture));
            cbCulture.ItemsSource = Directory.GetFiles(localizationFolderPath, "Strings.*.txt")
                .Select(filePath => Path.GetFileNameWithoutExtension(filePath).Substring("Strings.".Length)).ToList();
            cbCulture.SelectedItem = settings.CurrentCulture;
            txtSessionTimeout.Text = settings.SessionTimeoutIntervalInMin.ToString();
            txtLoginTimeout.Text = settings.LoginWindowTimeoutIntervalInMin.ToString();
            var startupProjects = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(string.Empty, LocalizationManager.GetString("None")) };
            startupProjects.AddRange(ExecutorUIController.Instance.ProjectList);
            cbStartupProject.ItemsSource = startupProjects;
            cbStartupProject.SelectedValue = ProjectManager.Instance.GetSavedAutoStartProjectId() ?? string.Empty;

            _InactivityHelper.HideWinTime = TimeSpan.FromMinutes(settings.SessionTimeoutIntervalInMin);
            _InactivityHelper.AutoLogOffEvent += SettingsWindow_Inactive;
            _InactivityHelper.StartInactivityTimer();
        }

        private void SettingsWindow_Inactive()
        {
            Dispatcher.Invoke(_HideAction);
        }

        private void SettingsWindow_Input(object sender, EventArgs e)
        {
            _InactivityHelper.ResetInactivityTimer();
        }

        private void SettingsWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                _InactivityHelper.AutoLogOffEvent -= SettingsWindow_Inactive;
                _InactivityHelper.StopInactivityTimer();
                _InactivityHelper.NotifyOnWindowHide();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(txtSessionTimeout.Text, out int sessionTimeout) || sessionTimeout <= 0
                || sessionTimeout > WindowInactivityHelper.MAX_HIDE_WIN_TIME_IN_MIN
                || !int.TryParse(txtLoginTimeout.Text, out int loginTimeout) || loginTimeout <= 0
                || loginTimeout > WindowInactivityHelper.MAX_HIDE_WIN_TIME_IN_MIN)
            {
                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Msg_Invalid_Timeout"), Title,
                    MessageBoxButtons.OK, MessageBoxImage.Error, this);
                return;
            }
            if (cbCulture.SelectedItem is string culture)
            {
                ExecutorUIController.Instance.CurrentCulture = culture;
            }
            ExecutorApplicationSettings.Instance.SessionTimeoutIntervalInMin = sessionTimeout;
            ExecutorApplicationSettings.Instance.LoginWindowTimeoutIntervalInMin = loginTimeout;
            string startupProjectId = cbStartupProject.SelectedValue as string;
            ProjectManager.Instance.SaveAutoStartProjectId(string.IsNullOrEmpty(startupProjectId) ? null : startupProjectId);
            ExecutorUIController.Instance.SaveExecutorAppSettingsToFile();
            Hide();
        }
    }
}
