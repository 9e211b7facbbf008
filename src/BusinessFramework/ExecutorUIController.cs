using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.EXECUTOR.Subsystem.Workspace.PL.LicenseManagement;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Common;
using EVRELIO.SNET.EXECUTOR.Communication;
using EVRELIO.SNET.Localization;
using EVRELIO.SNET.Platform.Common;
using EVRELIO.SNET.Platform.Common.Entities;

namespace EVRELIO.EXECUTOR.Subsystem.BusinessFramework
{
    /// <summary>
    /// The state behind the executor's windows: the installed projects, the open project with its
    /// screens and variables, the IF-service timers and the settings file. Username and
    /// CurrentCulture stand in the settings; their changes are raised here too.
    /// </summary>
    public class ExecutorUIController : NotifyPropertyChangedBase
    {
        private static readonly ExecutorUIController _Instance = new ExecutorUIController();
        private string _SettingsFilePath;
        private Dictionary<string, string> _ProjectList = new Dictionary<string, string>();
        private List<string> _ScreenNames = new List<string>();
        private List<KeyValuePair<string, string>> _Variables = new List<KeyValuePair<string, string>>();
        private int _VisibleScreenTabIndex;
        private bool _IsIfServiceConnected;
        private bool _IsIfServiceAcceptingCommands;
        private int _RunningTaskCount;

        private ExecutorUIController()
        {
            ExecutorApplicationSettings.Instance.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Username) || e.PropertyName == nameof(CurrentCulture))
                {
                    OnPropertyChanged(e.PropertyName);
                }
            };
        }

        public static ExecutorUIController Instance
        {
            get { return _Instance; }
        }

        public ITimer IfServiceStateSyncTimer { get; set; }
        public ITimer IfServiceUpdateCheckingTimer { get; set; }
        public ITimer DataLoggingTimer { get; set; }
        public WindowInactivityHelper GraphScreenWindowInactivityHelper { get; } = new WindowInactivityHelper();
        public WindowInactivityHelper SettingWindowInactivityHelper { get; } = new WindowInactivityHelper();
        public string EncryptedProjectUniqueID { get; set; }
        public bool IsProjectAvailable { get; private set; }

        /// <summary>
        /// The folder of each screen's snapshot, by screen id.
        /// </summary>
        public Dictionary<long, string> ScreenshotPath { get; } = new Dictionary<long, string>();

        public string Username
        {
            get { return ExecutorApplicationSettings.Instance.Username; }
        }

        /// <summary>
        /// Switches the strings file first, so that every listener of the change reads the new
        /// language.
        /// </summary>
        public string CurrentCulture
        {
            get { return ExecutorApplicationSettings.Instance.CurrentCulture; }
            set
            {
                LocalizationManager.ResourceFile = ExecutorFilePathBuilder.GetLocalizationFileFullPath(value);
                ExecutorApplicationSettings.Instance.CurrentCulture = value;
            }
        }

        public bool IsPrimaryTerminal
        {
            get { return ExecutorApplicationSettings.Instance.IsPrimaryTerminal; }
        }

        public bool IsSwitchToRunModePrivilege
        {
            get { return ExecutorApplicationSettings.Instance.SwitchToRunModePrivilege; }
        }

        /// <summary>
        /// The installed projects, id to name.
        /// </summary>
        public Dictionary<string, string> ProjectList
        {
            get { return _ProjectList; }
            private set { SetField(ref _ProjectList, value); }
        }

        public List<string> ScreenNames
        {
            get { return _ScreenNames; }
            private set { SetField(ref _ScreenNames, value); }
        }

        /// <summary>
        /// The open project's variables, name and current value.
        /// </summary>
        public List<KeyValuePair<string, string>> Variables
        {
            get { return _Variables; }
            private set { SetField(ref _Variables, value); }
        }

        public int VisibleScreenTabIndex
        {
            get { return _VisibleScreenTabIndex; }
            set { SetField(ref _VisibleScreenTabIndex, value); }
        }

        public bool IsIfServiceConnected
        {
            get { return _IsIfServiceConnected; }
            private set { SetField(ref _IsIfServiceConnected, value); }
        }

        public bool IsIfServiceAcceptingCommands
        {
            get { return _IsIfServiceAcceptingCommands; }
            private set { SetField(ref _IsIfServiceAcceptingCommands, value); }
        }

        public int RunningTaskCount
        {
            get { return _RunningTaskCount; }
            private set { SetField(ref _RunningTaskCount, value); }
        }

        public void SubscribeTimerEvents()
        {
            IfServiceStateSyncTimer.Interval = TimeSpan.FromSeconds(1);
            IfServiceStateSyncTimer.Tick += (sender, e) => SynchronizeIfServiceState();
            IfServiceUpdateCheckingTimer.Interval = TimeSpan.FromSeconds(1);
            IfServiceUpdateCheckingTimer.Tick += (sender, e) => CheckVariableUpdates();
            DataLoggingTimer.Interval = TimeSpan.FromSeconds(5);
            DataLoggingTimer.Tick += (sender, e) => LogVariableData();
        }

        /// <summary>
        /// Loads the saved settings from the default settings file when there is one, and the
        /// installed project list.
        /// </summary>
        public void InitializeManagers()
        {
            string defaultSettingsFilePath = ExecutorFilePathBuilder.GetDefaultSettingsFilePath();
            if (File.Exists(defaultSettingsFilePath))
            {
                InitializeExecutorApplicationSettings(defaultSettingsFilePath);
            }
            UpdateProjectList();
        }

        /// <summary>
        /// Loads the settings file that later saves write back to. False when it is missing or
        /// unreadable.
        /// </summary>
        public bool InitializeExecutorApplicationSettings(string settingsFilePath)
        {
            try
            {
                ExecutorApplicationSettings.Instance.Load(settingsFilePath);
                _SettingsFilePath = settingsFilePath;
                return true;
            }
            catch (Exception ex)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", ex.Message, ex.StackTrace);
                return false;
            }
        }

        public void SaveExecutorAppSettingsToFile()
        {
            ExecutorApplicationSettings.Instance.Save(_SettingsFilePath ?? ExecutorFilePathBuilder.GetDefaultSettingsFilePath());
        }

        public void UpdateProjectList()
        {
            ProjectList = ProjectManager.Instance.GetAvailableProjectsInfo().ToDictionary(project => project.ProjectID, project => project.ProjectName);
        }

        /// <summary>
        /// Loads the project's compiled screens. A trial install opens nothing once the trial has
        /// ended.
        /// </summary>
        public void OpenProject(string projectId, string projectName)
        {
            if (ExecutorRegistryUtility.GetProductVersion() == ProductVersion.Trial && !TrialManager.IsTrialValid())
            {
                return;
            }
            ExecutorApplicationSettings.Instance.ProjectId = long.Parse(projectId);
            ExecutorApplicationSettings.Instance.ProjectName = projectName;
            LoadScreens(projectId);
            IsProjectAvailable = true;
        }

        /// <summary>
        /// Asks the IF service for its state. While it accepts commands, returns the project that it
        /// runs; otherwise null.
        /// </summary>
        public ProjectIDNameInfo GetRunningProject()
        {
            SynchronizeIfServiceState();
            if (!IsIfServiceAcceptingCommands)
            {
                return null;
            }
            string projectId = IfServiceLink.Instance.RunningProjectId.ToString();
            return new ProjectIDNameInfo { ProjectID = projectId, ProjectName = ProjectList[projectId] };
        }

        /// <summary>
        /// Hands the open project's variables to the IF-service link and starts the three timers.
        /// </summary>
        public void InitializeCommunicationForRunMode()
        {
            if (!IsProjectAvailable)
            {
                return;
            }
            long projectId = ExecutorApplicationSettings.Instance.ProjectId;
            IfServiceLink.Instance.Connect(projectId, ProjectManager.Instance.GetProjectVariables(projectId.ToString()));
            IfServiceStateSyncTimer.Start();
            IfServiceUpdateCheckingTimer.Start();
            DataLoggingTimer.Start();
        }

        public void StartVariableMonitoring()
        {
            IfServiceUpdateCheckingTimer.Start();
        }

        public void CloseProject()
        {
            IfServiceStateSyncTimer.Stop();
            IfServiceUpdateCheckingTimer.Stop();
            DataLoggingTimer.Stop();
            IsProjectAvailable = false;
        }

        public void ResetScrenNVariableBC()
        {
            ScreenManager.Instance.ClearScreenConfig();
            ScreenNames = new List<string>();
            Variables = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// The IF-service state sync: connection state, whether it accepts commands, running tasks.
        /// </summary>
        public void SynchronizeIfServiceState()
        {
            IfServiceLink.Instance.RefreshState();
            IsIfServiceConnected = IfServiceLink.Instance.IsConnected;
            IsIfServiceAcceptingCommands = IfServiceLink.Instance.IsAcceptingCommands;
            RunningTaskCount = IfServiceLink.Instance.RunningTaskCount;
            ExecutorApplicationSettings.Instance.RunningTasksCount = RunningTaskCount;
        }

        /// <summary>
        /// The update check: the current variable values for the variables panel.
        /// </summary>
        public void CheckVariableUpdates()
        {
            Variables = IfServiceLink.Instance.ReadVariables().ToList();
        }

        /// <summary>
        /// Data logging: appends one time-stamped line of the variable values to the SiOSD log.
        /// </summary>
        public void LogVariableData()
        {
            string logFilePath = ExecutorFilePathBuilder.GetExecutorSiOSDLogDataFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
            string values = string.Join("; ", IfServiceLink.Instance.ReadVariables().Select(variable => variable.Key + "=" + variable.Value));
            File.AppendAllText(logFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + values + Environment.NewLine);
        }

        public void CreateDirectoryForScreenShot(long screenId)
        {
            ScreenshotPath[screenId] = ExecutorFilePathBuilder.GetScreenshotFolderPath(screenId);
            Directory.CreateDirectory(ScreenshotPath[screenId]);
        }

        /// <summary>
        /// Ends the auto-start user's session before another user logs in.
        /// </summary>
        public void LogoutPrimaryTerminalUser()
        {
            ExecutorApplicationSettings.Instance.PreviousLoggedInUser = ExecutorApplicationSettings.Instance.Username;
            ExecutorApplicationSettings.Instance.ResetAllPrivileges();
        }

        public void CloseExecutor()
        {
            SaveExecutorAppSettingsToFile();
            CloseProject();
        }

        /// <summary>
        /// Closes the executor, then shuts the machine down.
        /// </summary>
        public void ShutDownComputer()
        {
            CloseExecutor();
            Process.Start(new ProcessStartInfo("shutdown", "/s /t 0") { CreateNoWindow = true, UseShellExecute = false });
        }

        private void LoadScreens(string projectId)
        {
            ScreenManager.Instance.LoadScreenConfig(ProjectManager.Instance.GetCompiledScreensFolderPath(projectId));
            ScreenNames = ScreenManager.Instance.GetScreenConfiguration().ScreenCollection.Values.Select(screen => screen.Name).ToList();
        }
    }
}
