/*
 * Lists projects, opens the chosen one in run mode, and returns to the list, mostly by switching
 * the visibility of its own controls and of controls on the shared SNETFaceExecutorContainer
 * singleton. It takes ExecutorUIController.Instance as its data context and listens to that
 * controller's PropertyChanged events to react to a new user, a culture change, and the interface
 * service starting or stopping to accept commands. Opening a project runs the controller's
 * OpenProject, then the run-mode UI setup, communication setup and log-refresh timer, in that
 * order. CloseProjectActivities undoes this and restores the list view. A busy window from
 * SNETBusyMessageProcessor is shown while a project opens and is closed on success or failure.
 */
using EVRELIO.EXECUTOR.PL.Controls;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.EXECUTOR.Subsystem.Workspace.PL.LicenseManagement;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Common;
using EVRELIO.SNET.Localization;
using EVRELIO.SNET.Logger;
using EVRELIO.SNET.Platform.Common.Entities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MessageBoxImage = EVRELIO.EXECUTOR.PL.Controls.MessageBoxImage;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    /// <summary>
    /// Interaction logic for HomeScreenContainer.xaml
    /// </summary>
    public partial class HomeScreenContainer : UserControl
    {

        /// <summary>
        /// Set to false in Init and read when the user name changes, as the first condition for the
        /// slave-preparation prompt.
        /// </summary>
        private bool _IsProjectOpenView;
        /// <summary>
        /// Set to false in Init and returned by SetupRunMode.
        /// </summary>
        private bool _IsSetupRunSuccess;
        private bool goBackToProjectList;

        /// <summary>
        /// InitializeComponent must come before Init, because Init and auto start use the named
        /// XAML controls. Auto start runs last, after the data context and event handlers are in
        /// place.
        /// </summary>
        public HomeScreenContainer()
        {
            DiagnosticLogger.Info("HomeScreenContainer", "HomeScreenContainer()");
            InitializeComponent();
            Init();
            // Only set for an automatic start; auto start then opens the saved project with no
            // user action.
            if (ExecutorWorkspaceUtility.IsApplicationAutoStart)
            {
                AutostartApplication();
            }
        }

        private void Init()
        {
            _IsProjectOpenView = false;
            // XAML bindings resolve against the controller singleton, so the home screen shows its
            // live state.
            DataContext = ExecutorUIController.Instance;
            _IsSetupRunSuccess = false;
            InitHomeScreenUIControls();
            // Queued, because the container that holds this control is still being built.
            Dispatcher.BeginInvoke((System.Action)LocalizeUIControls);
            // Both sources are process-wide singletons, so their changes reach this control
            // wherever they are raised.
            ExecutorApplicationSettings.Instance.PropertyChanged += ExecutorAppSettings_PropertyChanged;
            ExecutorUIController.Instance.PropertyChanged += ExecutorUIController_PropertyChanged;
        }

        private void ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Cases match on the property name string, so a name must equal exactly what the
        /// controller raises or the change is ignored.
        /// </summary>
        private void ExecutorUIController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Username":
                    // Any user change first returns the screen tabs to index 0, before the checks
                    // below.
                    ExecutorUIController.Instance.VisibleScreenTabIndex = 0;
                    //for Login with username and password
                    if (ExecutorApplicationSettings.Instance.Username != null || !string.IsNullOrEmpty(ExecutorApplicationSettings.Instance.Username))
                    {
                        // Continues only when the new user differs from the one saved at logout,
                        // which LogoutBtnHandler stores in PreviousLoggedInUser. For example, the
                        // same user logging back in skips the prompt.
                        if (!string.Equals(ExecutorApplicationSettings.Instance.PreviousLoggedInUser, ExecutorApplicationSettings.Instance.Username))
                        {
                            if (ExecutorUIController.Instance.IsSwitchToRunModePrivilege
                                && ExecutorApplicationSettings.Instance.ProjectId != 0 &&
                                ExecutorUIController.Instance.IsPrimaryTerminal)
                            {
                            }

                            // The && chain short-circuits, so the Yes/No prompt appears only when
                            // all earlier conditions hold. Those are: the open-view flag is set,
                            // the terminal is not primary, the container reports no screens for
                            // the remote terminal, and the user has slave-preparation rights. Only
                            // a Yes answer leads to the master-unavailable notice.
                            if (_IsProjectOpenView
                                && !ExecutorApplicationSettings.Instance.IsPrimaryTerminal
                                && !SNETFaceExecutorContainer.Instance.CheckIfScreensAreAvailableForRemoteTerminal()
                                && ExecutorApplicationSettings.Instance.SlavePreparationPrivilege
                                && ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("YOU_ONLY_ACCESS_OF_SLAVE") + "\n" +
                                                        LocalizationManager.GetString("DO_YOU_WANT_TO_CONTINUE_FOR_SLAVE"),
                                                        LocalizationManager.GetString("SLAVE_PREP_PERMISSION"),
                                                        MessageBoxButtons.YesNo,
                                                        MessageBoxImage.Question,
                                                        Application.Current.MainWindow,
                                                        DefaultMessageBoxButton.Button2)
                                == ExecutorMessageBoxResult.Yes)
                            {
                                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("CURRENTLY_MASTER_IS_NOT_AVAILABLE_FOR_SLAVE"),
                                    LocalizationManager.GetString("MASTER_UNAVAILABLE"),
                                    MessageBoxButtons.Ok,
                                    MessageBoxImage.Information,
                                    Application.Current.MainWindow, DefaultMessageBoxButton.Button2);
                                break;
                            }
                        }
                    }
                    break;
                // Sets every label again from the new culture, so text changes without reloading
                // the control.
                case "CurrentCulture":
                    //for On the fly language change
                    LocalizeUIControls();
                    break;
                // When the service stops accepting commands, any open project is closed and the
                // connect panel replaces the project list. When it accepts commands again, the
                // list comes back.
                case "IsIfServiceAcceptingCommands":
                    if (!ExecutorUIController.Instance.IsIfServiceAcceptingCommands)
                    {
                        UpdateUIToNotAcceptingCommandState();
                    }
                    else
                    {
                        grdConnectIfService.Visibility = Visibility.Hidden;
                        projectListStackPanel.Visibility = Visibility.Visible;
                    }
                    break;
                default:
                    break;
            }
        }

        private void ExecutorAppSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #region Init UI Methods


        /// <summary>
        /// On a primary terminal this returns right after hiding the connect panel, so the trial
        /// controls and back button keep their XAML state. Other terminals show the project list
        /// only when the setup is valid, then set the trial controls and hide the back button.
        /// </summary>
        private void InitHomeScreenUIControls()
        {
            if (ExecutorApplicationSettings.Instance.IsPrimaryTerminal)
            {
                grdConnectIfService.Visibility = Visibility.Hidden;
                return;
            }
            else
            {
                if (ExecutorApplicationSettings.Instance.IsSetupValid)
                {
                    grdConnectIfService.Visibility = Visibility.Hidden;
                    projectListStackPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    grdConnectIfService.Visibility = Visibility.Hidden;
                }
            }

            // Collapsed, unlike Hidden, takes no layout space, so outside the trial the upgrade
            // button and trial label leave no gap.
            if (TrialManager.IsInTrialPeriod())
            {
                btnUpgradeProduct.Visibility = Visibility.Visible;
                txtBlkTrialVersion.Visibility = Visibility.Visible;
            }
            else
            {
                btnUpgradeProduct.Visibility = Visibility.Collapsed;
                txtBlkTrialVersion.Visibility = Visibility.Collapsed;
            }

            // The back button appears only once a project is open; OpenProject and ShowProjectUI
            // make it visible.
            btnBackToProjectList.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The computer shuts down only when the user answers Yes; any other result leaves it
        /// running.
        /// </summary>
        private void ShutDownMachine(object sender, System.EventArgs e)
        {
            if (ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Shutdown_Message"),
                                                LocalizationManager.GetString("Shutdown_Message_Title"),
                                                MessageBoxButtons.YesNo,
                                                MessageBoxImage.Question,
                                                Application.Current.MainWindow,
                                                DefaultMessageBoxButton.Button3)
                == ExecutorMessageBoxResult.Yes)
            {
                ExecutorUIController.Instance.ShutDownComputer();
            }
        }

        /// <summary>
        /// A trial product opens the project only while TrialManager says the trial is valid. Other
        /// product versions open it directly.
        /// </summary>
        private void ProjectListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ExecutorRegistryUtility.GetProductVersion() == ProductVersion.Trial)
            {
                if (TrialManager.IsTrialValid())
                {
                    OpenProject();
                }
                else
                {
                    // The expiry notice passes a null owner, then the executor is closed and the
                    // application shut down, in that order.
                    ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Trial_Expired_Message"),
                                                    LocalizationManager.GetString("Trial_Expired_Title"),
                                                    MessageBoxButtons.Ok,
                                                    MessageBoxImage.Information,
                                                    null,
                                                    DefaultMessageBoxButton.Button2);

                    ExecutorUIController.Instance.CloseExecutor();
                    Application.Current.Shutdown();
                }
            }
            else
            {
                OpenProject();
            }
        }

        /// <summary>
        /// Finds the selected name's id by scanning ProjectList, whose keys are ids and values are
        /// names. The first match wins, so if two projects share a name, the first key found is
        /// opened.
        /// </summary>
        private void OpenProject()
        {
            try
            {
                // With no selection nothing runs and the busy window is never shown.
                if (projectListBox.SelectedItem != null)
                {
                    SNET.Controls.SNETBusyMessageProcessor.Instance.ShowWindow(true);
                    string projectName = projectListBox.SelectedItem as string;
                    string projectId = string.Empty;

                    foreach (KeyValuePair<string, string> project in ExecutorUIController.Instance.ProjectList)
                    {
                        if (project.Value == projectName)
                        {
                            projectId = project.Key;
                            break;
                        }
                    }

                    // If no entry matches, projectId stays empty and the open steps are skipped.
                    // Only the delete-button collapse and the busy-window close below still run.
                    if (string.Empty != projectId)
                    {
                        // Same order as ShowProjectUI: open in the controller, build the run-mode
                        // UI, start communication, then start the log-refresh timer that
                        // CloseProjectActivities stops.
                        ExecutorUIController.Instance.OpenProject(projectId, projectName);
                        SNETFaceExecutorContainer.Instance.InitUIForRunMode();
                        ExecutorUIController.Instance.InitializeCommunicationForRunMode();
                        SNETFaceExecutorContainer.Instance.InitializeSiOSDLogDataAutoRefreshTimer();
                        btnBackToProjectList.Visibility = Visibility.Visible;
                        txtBlkProjects.Visibility = Visibility.Hidden;
                        projectListBox.Visibility = Visibility.Hidden;
                        btnSettings.Visibility = Visibility.Collapsed;
                        btnDownloadProject.Visibility = Visibility.Collapsed;
                        btnDeleteProject.Visibility = Visibility.Collapsed;

                        SNETFaceExecutorContainer.Instance.btnLogs.Visibility = Visibility.Visible;
                        SNETFaceExecutorContainer.Instance.btnLogs.IsEnabled = true;
                        SNETFaceExecutorContainer.Instance.btnGlobalVariablesTable.Visibility = Visibility.Visible;
                        SNETFaceExecutorContainer.Instance.btnGlobalVariablesTable.IsEnabled = true;
                        // The connection indicator moves to grid column 2 while a project is open;
                        // BackToProjectList moves it back to column 6.
                        Grid.SetColumn(SNETFaceExecutorContainer.Instance.ConnectionIndicator, 2);
                        // Fills the log panel from the log file once at open time; later refreshes
                        // come from the timer started above.
                        string sLogFileName = ExecutorFilePathBuilder.GetExecutorSiOSDLogDataFilePath();
                        SNETFaceExecutorContainer.Instance.LogTextBlock.Text = SNETFaceExecutorContainer.Instance.ReadLogFile(sLogFileName);
                        SNETFaceExecutorContainer.Instance._CanUserDragButtonPanel = true;
                        // The upgrade button is dimmed to half opacity and disabled while a
                        // project is open; UpdateUIOnCloseProject restores opacity 1 and enables
                        // it.
                        btnUpgradeProduct.Opacity = 0.5;
                        btnUpgradeProduct.IsEnabled = false;

                    }

                    btnDeleteProject.Visibility = Visibility.Collapsed;
                    SNET.Controls.SNETBusyMessageProcessor.Instance.CloseWindow();
                }
            }
            catch (System.Exception ex)
            {
                // Closing the busy window here keeps it from staying on screen after a failed
                // open. The error is then logged and shown to the user.
                SNET.Controls.SNETBusyMessageProcessor.Instance.CloseWindow();
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", ex.Message, ex.StackTrace);
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The context menu opens the selected project through OpenProject directly, so it does not
        /// pass the trial check that the double-click handler applies.
        /// </summary>
        private void OpenProjectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenProject();
        }

        // Add StartVariableMonitoring when open project
        private void StartVariableMonitoring(long projectId)
        {
            string sAppFilePath = string.Empty;

            // Monitoring starts first. A primary terminal then loads screens and variables; any
            // other terminal shows the project that is already running.
            ExecutorUIController.Instance.StartVariableMonitoring();
            if (ExecutorApplicationSettings.Instance.IsPrimaryTerminal)
            {
                UpdateUIForOpenProject();
            }
            //if its not primary, update UI for state change synchronization.
            else if (!(ExecutorApplicationSettings.Instance.IsPrimaryTerminal))
            {
                UpdateUIForStateChangeSynchronization();
            }
        }
        /// <summary>
        /// Screens load before the variable panel, and the screen tabs become focusable last,
        /// through SetProjectScreenFocus(true).
        /// </summary>
        private void UpdateUIForOpenProject()
        {
            SNETFaceExecutorContainer.Instance.LoadScreensUI();
            SNETFaceExecutorContainer.Instance.LoadSNETVariableAndShowOnPanel();
            SetProjectScreenFocus(true);
        }

        /// <summary>
        /// Closes the project first, which also restores the list controls, then hides the
        /// container's log and variable panels, clears the log text and moves the indicator back to
        /// column 6.
        /// </summary>
        private void BackToProjectList(object sender, System.EventArgs e)
        {
            CloseProjectActivities();
            SNETFaceExecutorContainer.Instance.UnloadGlobalVariablesPanel();
            SNETFaceExecutorContainer.Instance.btnLogs.Visibility = Visibility.Hidden;
            SNETFaceExecutorContainer.Instance.btnGlobalVariablesTable.Visibility = Visibility.Hidden;
            Grid.SetColumn(SNETFaceExecutorContainer.Instance.ConnectionIndicator, 6);
            SNETFaceExecutorContainer.Instance.LogPanelGrid.Visibility = Visibility.Hidden;
            SNETFaceExecutorContainer.Instance.VariableTableGrid.Visibility = Visibility.Hidden;
            SNETFaceExecutorContainer.Instance.LogTextBlock.Text = "";

            btnDeleteProject.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// ShowDialog blocks this handler until the download dialog, owned by the main window, is
        /// closed.
        /// </summary>
        public void DownloadProjectButtonClicked(object sender, System.EventArgs e)
        {
            ProjectDownload window = new ProjectDownload()
            {
                Owner = Application.Current.MainWindow
            };
            window.ShowDialog();
        }

        /// <summary>
        /// Modal in the same way as the download dialog, also owned by the main window.
        /// </summary>
        public void DeleteProjectButtonClicked(object sender, System.EventArgs e)
        {
            DeleteProject window = new DeleteProject()
            {
                Owner = Application.Current.MainWindow
            };
            window.ShowDialog();
        }

        public void CloseExecutorButtonClicked(object sender, System.EventArgs e)
        {
            // Its return value, whether the executor keeps running, is not used here.
            CloseExecutorApplication();
        }

        #endregion

        #region Public Static Methods


        /// <summary>
        /// Returns true when the executor keeps running. Simulation mode shuts down with no prompt
        /// and without calling CloseExecutor. Otherwise a Yes answer closes the executor and then
        /// shuts down. Any other answer returns true and changes nothing.
        /// </summary>
        public static bool CloseExecutorApplication()
        {
            bool isExecutorStillRunning = true;
            if (string.Equals(ExecutorApplicationSettings.Instance.ExecutionMode, "Simulation"))
            {
                isExecutorStillRunning = false;
                Application.Current.Shutdown();
            }
            else if (ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Executor_Close_Message"),
                                            LocalizationManager.GetString("ExecutorClose_Message_Title"),
                                            MessageBoxButtons.YesNo,
                                            MessageBoxImage.Question,
                                            Application.Current.MainWindow,
                                            DefaultMessageBoxButton.Button2)
                                            == ExecutorMessageBoxResult.Yes)
            {
                isExecutorStillRunning = false;
                ExecutorUIController.Instance.CloseExecutor();
                // Application.Shutdown does not end this call stack, so the method still reaches
                // its return and gives false.
                Application.Current.Shutdown();
                CannotCloseExecutorMessages();
            }

            return isExecutorStillRunning;
        }

        private static void CannotCloseExecutorMessages()
        {
        }

        #endregion

        /// <summary>
        /// Acts only when the run-mode privilege is set. Every tab from index 1 onward gets the
        /// requested focusability and a matching cursor, No when blocked and Arrow when allowed;
        /// index 0 is left as it is. Any exception, including an item that is not a TabItem, is
        /// logged and shown in a message box.
        /// </summary>
        public static void SetProjectScreenFocus(bool shouldFocusable)
        {
            try
            {
                if (ExecutorApplicationSettings.Instance.SwitchToRunModePrivilege)
                {
                    if (SNETFaceExecutorContainer.Instance.tbCtrlScreenTabs.Items.Count > 1)
                    {
                        bool Focusbale = (SNETFaceExecutorContainer.Instance.tbCtrlScreenTabs.Items[1] as TabItem).Focusable;
                    }
                    for (int i = 1; i < SNETFaceExecutorContainer.Instance.tbCtrlScreenTabs.Items.Count; i++)
                    {
                        TabItem stabItem = (TabItem)SNETFaceExecutorContainer.Instance.tbCtrlScreenTabs.Items[i];

                        stabItem.Focusable = shouldFocusable;

                        if (!shouldFocusable)
                        {
                            stabItem.Cursor = Cursors.No;
                        }
                        else
                        {
                            stabItem.Cursor = Cursors.Arrow;
                        }
                    }

                    // Primary terminal example: with shouldFocusable true and 2 running tasks it
                    // shows tab 1, and with 0 running tasks it shows tab 0. With shouldFocusable
                    // false and 3 tasks, neither branch matches and the visible tab stays as it
                    // is.
                    if (ExecutorApplicationSettings.Instance.IsPrimaryTerminal)
                    {
                        if (shouldFocusable && ExecutorApplicationSettings.Instance.RunningTasksCount > 0)
                        {
                            ExecutorUIController.Instance.VisibleScreenTabIndex = 1;
                        }
                        else if (ExecutorApplicationSettings.Instance.RunningTasksCount == 0)
                        {
                            ExecutorUIController.Instance.VisibleScreenTabIndex = 0;

                        }
                    }
                    else
                    {
                        // Other terminals read the controller's RunningTaskCount instead of the
                        // settings value, and return to tab 0 only when no task is running.
                        if (ExecutorUIController.Instance.RunningTaskCount > 0)
                        {
                            for (int i = 1; i < SNETFaceExecutorContainer.Instance.tbCtrlScreenTabs.Items.Count; i++)
                            {
                                TabItem stabItem = (TabItem)SNETFaceExecutorContainer.Instance.tbCtrlScreenTabs.Items[i];
                                object screenFacelessExpression = stabItem.Tag;
                            }
                        }
                        else
                        {
                            ExecutorUIController.Instance.VisibleScreenTabIndex = 0;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", e.Message, e.StackTrace);
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// The license dialog is owned by the window holding this control. Failures are logged as
        /// critical and are not shown to the user.
        /// </summary>
        private void ExecutorLicenseManagmentMenuHandler(object sender, System.EventArgs e)

        {
            try
            {
                UpgradeProduct window = new UpgradeProduct()
                {
                    Owner = Window.GetWindow(this)
                };
                window.ShowDialog();
            }
            catch (System.Exception exp)
            {
                PlatformDiagnosticLogger.Instance.Logger.Critical("ExecutorWorkspace",exp.Message, exp.StackTrace);
            }
        }

        private void OpenSettingsMenuHandler(object sender, System.EventArgs e)
        {
            SettingsContainer.Instance.ShowSettingsWindow(); //set the windows owner in the settings container class
        }

        /// <summary>
        /// If ShowProductLicenseWindow returns false, the trial controls stay as they are.
        /// Otherwise the upgrade button and trial label are collapsed.
        /// </summary>
        private void OpenUpgradeProductHandler(object sender, System.EventArgs e)
        {
            UpgradeProduct window = new UpgradeProduct();
            if (false == window.ShowProductLicenseWindow())
            { return; }

            btnUpgradeProduct.Visibility = Visibility.Collapsed;
            txtBlkTrialVersion.Visibility = Visibility.Collapsed;
        }

        private void HomeScreen_Loaded(object sender, RoutedEventArgs e)
        {
            if (false == ExecutorApplicationSettings.Instance.IsPrimaryTerminal)
            {
            }
        }

        /// <summary>
        /// A null saved id means no auto-start project. The saved id must also match one of the
        /// available projects, or nothing opens.
        /// </summary>
        public void AutostartApplication()
        {
            string autoStartId = ProjectManager.Instance.GetSavedAutoStartProjectId();
            if (autoStartId != null)
            {
                var projectsInfo = ProjectManager.Instance.GetAvailableProjectsInfo();
                // Matches by exact ProjectID; the first project with that id is used.
                var autoStartProjectDetails = projectsInfo.FirstOrDefault(d => d.ProjectID == autoStartId);
                if (autoStartProjectDetails == null) { return; }
                var projectId = autoStartProjectDetails.ProjectID;
                var projectName = autoStartProjectDetails.ProjectName;
                // Queued at ApplicationIdle, so the open runs after the constructor returns and
                // pending layout and loading work finishes.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (System.Action)(() =>
                {
                    // A failed open closes the busy window; the application's handler shows the error.
                    try
                    {
                        ShowProjectUI(projectId, projectName);
                    }
                    finally
                    {
                        SNET.Controls.SNETBusyMessageProcessor.Instance.CloseWindow();
                    }
                }));
            }
        }

        /// <summary>
        /// Asks the controller for the running project. If there is one, it shows its UI and loads
        /// its screens and variables. Without one, only the busy window is closed. The busy window
        /// is closed after the try/catch, so it closes after both success and a caught failure.
        /// </summary>
        private void UpdateUIForStateChangeSynchronization()
        {
            try
            {
                ProjectIDNameInfo runningProject = ExecutorUIController.Instance.GetRunningProject();
                if (runningProject != null)
                {
                    ShowProjectUI(runningProject.ProjectID, runningProject.ProjectName);
                    UpdateUIForOpenProject();
                    SNETFaceExecutorContainer.Instance.CheckIfScreensAreAvailableForRemoteTerminal();
                }
            }
            catch (System.Exception ex)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", ex.Message, ex.StackTrace);
                System.Windows.MessageBox.Show(ex.Message);
            }
            SNET.Controls.SNETBusyMessageProcessor.Instance.CloseWindow();
        }

        /// <summary>
        /// Closes the project only if one is open. The id is then read again, and if it is still
        /// nonzero it is reset to 0 with an empty name, which marks that no project is open.
        /// </summary>
        private void UpdateUIToNotAcceptingCommandState()
        {
            if (ExecutorApplicationSettings.Instance.ProjectId != 0)
                CloseProjectActivities();
            if (ExecutorApplicationSettings.Instance.ProjectId != 0)
            {
                ExecutorApplicationSettings.Instance.ProjectId = 0;
                ExecutorApplicationSettings.Instance.ProjectName = string.Empty;
            }
            // The connect panel replaces the project list, and keyboard focus moves to the
            // container's home tab.
            grdConnectIfService.Visibility = Visibility.Visible;
            projectListStackPanel.Visibility = Visibility.Collapsed;
            projectListStackPanel.Visibility = Visibility.Collapsed;
            //setting focus to home tab for Master CS No connection cases.
            SNETFaceExecutorContainer.Instance.tiHomeTab.Focus();
        }

        /// <summary>
        /// Uses the state-sync path: if the controller reports a running project, its UI is shown.
        /// </summary>
        private void ConnectIfServiceBtnClick(object sender, RoutedEventArgs e)
        {
            UpdateUIForStateChangeSynchronization();
        }

        /// <summary>
        /// The log-refresh timer stops before the controller closes the project. The list view is
        /// restored next, and the controller's screen and variable bindings are reset last.
        /// </summary>
        public void CloseProjectActivities()
        {

            SNETFaceExecutorContainer.Instance.StopSiOSDLogDataAutoRefreshTimer();
            ExecutorUIController.Instance.CloseProject();
            UpdateUIOnCloseProject();
            ExecutorUIController.Instance.ResetScrenNVariableBC();
        }

        /// <summary>
        /// Reverses the open-time changes: each list control hidden or collapsed on open is shown
        /// again, the upgrade button is restored, the container's screens are removed and its tool
        /// panel is moved and can no longer be dragged.
        /// </summary>
        private void UpdateUIOnCloseProject()
        {
            btnBackToProjectList.Visibility = Visibility.Hidden;
            txtBlkProjects.Visibility = Visibility.Visible;
            projectListBox.Visibility = Visibility.Visible;
            btnSettings.Visibility = Visibility.Visible;
            btnDownloadProject.Visibility = Visibility.Visible;
            btnDeleteProject.Visibility = Visibility.Visible;
            btnUpgradeProduct.Opacity = 1;
            btnUpgradeProduct.IsEnabled = true;
            SNETFaceExecutorContainer.Instance.RemoveScreens();
            SNETFaceExecutorContainer.Instance.MoveToolPanelToTopRight();
            SNETFaceExecutorContainer.Instance._CanUserDragButtonPanel = false;

        }
        private void LogoutBtnHandler(object sender, System.EventArgs e)
        {
            // The current user is saved before the name is cleared, so the Username handler can
            // tell a new user from a repeat login.
            ExecutorApplicationSettings.Instance.PreviousLoggedInUser = ExecutorApplicationSettings.Instance.Username;
            ExecutorApplicationSettings.Instance.ResetAllPrivileges();
            ExecutorApplicationSettings.Instance.Username = null;
            LoginWindow.Instance.Hide();

            // The login window is hidden first and then shown again as the after-logout login.
            if (LoginWindow.Instance.ShowLoginWindow(false, LoginWindowSource.AfterLogout))
            {
                LoginWindow.Instance.Hide(); //since we have set topmost to true
            }

        }

        /// <summary>
        /// Does nothing in Simulation mode. A tab is switched only while the drop-down is open, so
        /// a selection set in code, such as the one in ComboBox_Loaded, does not change the visible
        /// tab.
        /// </summary>
        private void ScreenListComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                if (!string.Equals(ExecutorApplicationSettings.Instance.ExecutionMode, "Simulation"))
                {
                    string selectedScreenName = ScreenListComboBox.SelectedItem as string;
                    if (!string.IsNullOrEmpty(selectedScreenName) && ScreenListComboBox.IsDropDownOpen)
                    {
                        // A tab matches when its header's text equals the chosen name: the Text of
                        // a TextBlock header, otherwise the header's ToString. For example, a
                        // TextBlock header "Pump" matches the choice "Pump".
                        TabItem targetTabItem = SNETFaceExecutorContainer.Instance.tbCtrlScreenTabs.Items
                                                        .Cast<TabItem>()?
                                                        .FirstOrDefault(x => ((x.Header as TextBlock)?.Text ?? x.Header.ToString()) == selectedScreenName);
                        if (targetTabItem != null)
                        {
                            // The matched tab's position in the tab control becomes the visible
                            // tab index; an unmatched name leaves the index as it is.
                            int menuItemIndex = SNETFaceExecutorContainer.Instance.tbCtrlScreenTabs.Items.IndexOf(targetTabItem);
                            ExecutorUIController.Instance.VisibleScreenTabIndex = menuItemIndex;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", ex.Message, ex.StackTrace);
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Selects the first entry when the combo box loads; the drop-down is closed then, so no
        /// tab switch follows.
        /// </summary>
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).SelectedIndex = 0;
            e.Handled = true;
        }

        /// <summary>
        /// Copies the connect panel's visibility into settings: true only when Visible, false for
        /// both Hidden and Collapsed.
        /// </summary>
        private void btnConnectIfService_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility.Visible == grdConnectIfService.Visibility)
            {
                ExecutorApplicationSettings.Instance.BtnConnectToIFServiceVisibility = true;
                return;
            }
            else
            {
                ExecutorApplicationSettings.Instance.BtnConnectToIFServiceVisibility = false;
            }
        }

        /// <summary>
        /// Sets every label and tooltip from LocalizationManager by key, including tooltips on the
        /// shared container's buttons. That is why Init queues it until the container exists. It
        /// runs again on each culture change.
        /// </summary>
        private void LocalizeUIControls()
        {
            btnConnectToIFService.Content = LocalizationManager.GetString("Executor_ConnectToIfService");
            txtBlkMasterMCStatus.Text = LocalizationManager.GetString("Master_Machine_Status");
            txtBlkHMIConnStatus.Text = LocalizationManager.GetString("HMI_Connection_Status");
            txtBlkUsername.Text = LocalizationManager.GetString("Username");
            txtBlkProjects.Text = LocalizationManager.GetString("Executor_ProjectsLabel");
            txtBlkProjects.Text = LocalizationManager.GetString("Executor_ProjectsLabel");
            btnSettings.ToolTip = LocalizationManager.GetString("Settings");
            btnShutDownMachine.ToolTip = LocalizationManager.GetString("Shut_Down_Machine");
            btnScreenViewerInfo.ToolTip = LocalizationManager.GetString("About_Button_Tooltip");
            btnUpgradeProduct.ToolTip = LocalizationManager.GetString("Upgrade_Product_Button_Tooltip");
            SNETFaceExecutorContainer.Instance.btnLogs.ToolTip = LocalizationManager.GetString("Tooltip_Logs");
            SNETFaceExecutorContainer.Instance.ConnectionIndicator.ToolTip = LocalizationManager.GetString("Tooltip_Connection_Indicator");
            btnDownloadProject.ToolTip = LocalizationManager.GetString("Tooltip_Add_Project");
            btnDeleteProject.ToolTip = LocalizationManager.GetString("Tooltip_Delete_Project");
            SNETFaceExecutorContainer.Instance.btnClose.ToolTip = LocalizationManager.GetString("Tooltip_Close");
            txtBlkExecutionMode.Text = LocalizationManager.GetString("Executor_CurrentExecutionMode_Label");
            txtBlkTrialVersion.Text = LocalizationManager.GetString("Trial_Version");
            txtBlkCurrentUser.Text = LocalizationManager.GetString("Executor_CurrentUser_Label");
            lbContextMenuHeader.Header = LocalizationManager.GetString("Open_project");
        }

        /// <summary>
        /// Returns the stored flag, which Init sets to false.
        /// </summary>
        private bool SetupRunMode(long projectId)
        {
            string faultMessage = string.Empty;

            return _IsSetupRunSuccess;
        }

        private void btnFaultReset_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens a project by id and name without looking it up in the list, and is used by auto
        /// start and state sync. It has no exception handling of its own, so on failure the busy
        /// window is left for the caller to close. AutostartApplication closes it in its finally
        /// block, and the sync method closes it after its catch.
        /// </summary>
        public void ShowProjectUI(string projectId, string projectName)
        {
            SNET.Controls.SNETBusyMessageProcessor.Instance.ShowWindow(true);
            ExecutorUIController.Instance.OpenProject(projectId, projectName);
            SNETFaceExecutorContainer.Instance.InitUIForRunMode();
            ExecutorUIController.Instance.InitializeCommunicationForRunMode();
            SNETFaceExecutorContainer.Instance.InitializeSiOSDLogDataAutoRefreshTimer();
            btnBackToProjectList.Visibility = Visibility.Visible;
            txtBlkProjects.Visibility = Visibility.Hidden;
            projectListBox.Visibility = Visibility.Hidden;
            btnSettings.Visibility = Visibility.Collapsed;
            btnDownloadProject.Visibility = Visibility.Collapsed;
            btnDeleteProject.Visibility = Visibility.Collapsed;
            btnUpgradeProduct.Opacity = 0.5;
            btnUpgradeProduct.IsEnabled = false;
            SNETFaceExecutorContainer.Instance.btnLogs.Visibility = Visibility.Visible;
            SNETFaceExecutorContainer.Instance.btnGlobalVariablesTable.Visibility = Visibility.Visible;
            // Mirrors OpenProject: the indicator goes to column 2 and the tool panel becomes
            // draggable until the project closes.
            Grid.SetColumn(SNETFaceExecutorContainer.Instance.ConnectionIndicator, 2);
            SNETFaceExecutorContainer.Instance._CanUserDragButtonPanel = true;
            SNETFaceExecutorContainer.Instance.btnLogs.IsEnabled = true;
            SNETFaceExecutorContainer.Instance.btnGlobalVariablesTable.IsEnabled = true;
            string sLogFileName = ExecutorFilePathBuilder.GetExecutorSiOSDLogDataFilePath();
            SNETFaceExecutorContainer.Instance.LogTextBlock.Text = SNETFaceExecutorContainer.Instance.ReadLogFile(sLogFileName);
            SNET.Controls.SNETBusyMessageProcessor.Instance.CloseWindow();
        }

        /// <summary>
        /// Shows the About window modally, owned by the main window.
        /// </summary>
        private void ShowScreenViewerInfo(object sender, RoutedEventArgs e)
        {
            Window window = new About();
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }
    }
}
