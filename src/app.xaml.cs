/*
 * Starts the WPF application, which runs only for a Windows administrator, and hands control to an
 * instance already running in the same mode. ApplicationStartup picks the execution mode from the
 * arguments and then sets up file paths, logging, timers, managers, security and localization, in
 * that order. A valid two-argument command line makes this a primary terminal. Otherwise the user
 * must log in and pass registry and licence checks. The singletons ExecutorApplicationSettings and
 * ExecutorUIController hold the state these steps share, and the main window opens last.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.EXECUTOR.Subsystem.Workspace.PL.LicenseManagement;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Common;
using EVRELIO.SNET.Framework.PL.Controller;
using EVRELIO.SNET.Localization;
using EVRELIO.SNET.Logger;
using EVRELIO.SNET.Platform.Common;
using EVRELIO.SNET.Platform.Common.Entities;
using EVRELIO.SNET.Platform.WPF;
using EVRELIO.SNET.Platform.WPF.Logger;
using EVRELIO.SNETFACE.PLVisualIcons.VisconBase;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    public partial class App
    {
        /// <summary>
        /// Set only by Dispose(true). After that, further Dispose calls do nothing.
        /// </summary>
        private bool _IsDisposed;
        public const string AssemblyName = "ExecutorWorkspace";

        public void Cleanup()
        {
        }

        public void Dispose()
        {
            Dispose(isDisposing: true);
            // Standard dispose pattern: tells the runtime not to run a finalizer for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records disposal; no resources are released here.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!_IsDisposed && isDisposing)
            {
                _IsDisposed = true;
            }
        }

        /// <summary>
        /// When the user is not an administrator, IsUserAdmin has already shown a message and
        /// called Shutdown, so nothing else runs. When an instance from the same executable
        /// location runs in the same mode, that instance is brought forward and this one exits.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                if (IsUserAdmin())
                {
                    if (ExecutorApplication.IsApplicationRunning(Assembly.GetExecutingAssembly().Location))
                    {
                        if (ExecutorApplication.IsOtherRunningApplicationInSameMode(e.Args))
                        {
                            Utilities.ExecutorApplication.SwitchToCurrentInstance();
                            Shutdown();
                            return;
                        }
                    }

                    // Set on every start that passes the instance check, whatever the arguments
                    // are.
                    ExecutorWorkspaceUtility.IsApplicationAutoStart = true;
                    ApplicationStartup(e);
                }
            }
            catch (Exception ex)
            {
                // Any startup exception is logged with its stack trace and shown to the user.
                PlatformDiagnosticLogger.Instance.Logger.Error(AssemblyName, ex.Message, ex.StackTrace);
                MessageBox.Show(ex.Message);
            }
        }

        public void ApplicationStartup(StartupEventArgs e)
        {
            // Stays empty when there are no arguments or "auto" is present, and
            // ExecutorFilePathBuilder.Init then receives the empty name.
            var screenLogicalDeviceName = string.Empty;
            try
            {
                //Indicates this assembly is running in normal view mode only
                VisconParameterBase.IsEditMode = false;
                // "auto" anywhere in the arguments selects Run. Otherwise the first argument is
                // the screen device name and the mode is Simulation. With no arguments the mode
                // stays as it is and the device name stays empty.
                if (e.Args.Length > 0)
                {
                    // Example: {"auto"} gives Run with an empty device name. {"Screen1","cfg"}
                    // gives Simulation, device "Screen1", and later passes "cfg" to the settings
                    // initializer. {"x","auto"} gives Run with an empty device name, and "auto"
                    // becomes the settings argument.
                    if (e.Args.Contains(Constants.AUTO_START))
                    {
                        ExecutorApplicationSettings.Instance.ExecutionMode = "Run";
                    }
                    else
                    {
                        screenLogicalDeviceName = e.Args[0];
                        ExecutorApplicationSettings.Instance.ExecutionMode = "Simulation";
                    }
                }

                // Runs before every ExecutorFilePathBuilder getter in this method, so the logger,
                // help, security and localization paths are built after the device name is set.
                ExecutorFilePathBuilder.Init(screenLogicalDeviceName);
                GenerateProjectUniqueID();
                // Log My Events
                InitializeAndLoadDiagnosticLogger();
                DiagnosticLogger.Info(AssemblyName, "Executor Logger File Created");
                // Uses the primary screen size minus fixed margins. For example, 1080 by 1920
                // becomes 1040 high by 1913 wide.
                ScreenManager.Instance.SetScreenHeightAndWidth(
                    SystemParameters.PrimaryScreenHeight - 40, SystemParameters.PrimaryScreenWidth - 7
                    );
                // All three timers are assigned before SubscribeTimerEvents is called.
                ExecutorUIController.Instance.IfServiceStateSyncTimer = new WPFTimer();
                ExecutorUIController.Instance.IfServiceUpdateCheckingTimer = new WPFTimer();
                ExecutorUIController.Instance.DataLoggingTimer = new WPFTimer();
                ExecutorUIController.Instance.SubscribeTimerEvents();
                // From here on, Error calls in the catch blocks go to this logger instead of the
                // one in place before.
                PlatformDiagnosticLogger.Instance.Logger = new SNETFaceDiagnosticLogger();


                ExecutorUIController.Instance.InitializeManagers();
                //Initialized to open Executor Help Documents
                ExecutorFilePathBuilder.InitializeExecutorHelp();

                //First handle security stuff in order to log users login,log proper
                // security policies being applied to visited user login user
                LoadAndInitializeExecutorSecuritySubsystem();

                // Localization Manager
                InitializeLocalizationManager();

                // On success the login, registry and licence checks are skipped entirely.
                if (LoadCommandLineArgsAndInitApplicationSettings(e.Args))
                {
                    DiagnosticLogger.Info(AssemblyName, " inside isCommandLineValid");
                    ExecutorApplicationSettings.Instance.IsPrimaryTerminal = true;
                    // The only effect of Run mode here is the log entry.
                    if (string.Equals(ExecutorApplicationSettings.Instance.ExecutionMode, "Run"))
                    {
                        DiagnosticLogger.Info(AssemblyName, " StartReportClientIsAliveTimer ");
                    }
                }
                else
                {
                    // A cancelled or failed login ends the application before any main window
                    // exists.
                    if (LoginWindow.Instance.ShowLoginWindow(false, LoginWindowSource.InitialLogin))
                    {
                        LoginWindow.Instance.Hide();
                    }
                    else
                    {
                        Current.Shutdown();
                        return;
                    }

                    DiagnosticLogger.Info(AssemblyName, " inside ExecutionMode = Run");
                    // This path always forces a non-primary terminal in Run mode, replacing any
                    // mode chosen from the arguments.
                    ExecutorApplicationSettings.Instance.IsPrimaryTerminal = false;
                    ExecutorApplicationSettings.Instance.ExecutionMode = "Run";
                    // The licence window result is nullable. Null neither shuts down (only false
                    // does) nor clears IsReadOnlyTerminal (only true does), so startup continues
                    // with that flag unchanged.
                    bool? response = false;
                    // When the registry data fails validation, the application exits without
                    // showing the licence window.
                    if (LicenseManager.Instance.LoadAndValidateRegistryData(ProductName.ScreenViewer))
                    {
                        DiagnosticLogger.Info(AssemblyName, " inside isSetupInstalled = Run");
                        if (!ValidateSetup())
                        {
                            var licenceManagement = new UpgradeProduct();
                            response = licenceManagement.ShowProductLicenseWindow();
                            if (response == false)
                            {
                                Shutdown();
                                return;
                            }
                        }
                        else
                        {
                            response = true;
                        }

                        if (response == true)
                        {
                            ExecutorApplicationSettings.Instance.IsReadOnlyTerminal = false;
                        }
                    }
                    else
                    {
                        Shutdown();
                        return;
                    }
                }

                StartMainApplication();
            }
            catch (Exception ex)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error(AssemblyName, ex.Message, ex.StackTrace);
                MessageBox.Show(ex.Message);
                Shutdown();
            }
        }

        /// <summary>
        /// Setting OnMainWindowClose here makes closing this window end the application, even
        /// though the login window was opened earlier.
        /// </summary>
        private void StartMainApplication()
        {
            try
            {
                var mainWindow = new MainWindow();
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                mainWindow.Show();
                mainWindow.Activate();
            }
            catch (Exception ex)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error(AssemblyName, ex.Message, ex.StackTrace);
                MessageBox.Show(ex.Message);
                Shutdown();
            }
        }

        /// <summary>
        /// Marking the exception handled keeps the dispatcher from ending the process, so the
        /// application keeps running after the message.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(" Contact support team " + e.Exception.Message, "DorneMex Screen Viewer Application", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        /// <summary>
        /// Returns true only for exactly two arguments when the settings initializer accepts the
        /// second one. For any other count it returns false without touching the settings.
        /// </summary>
        private bool LoadCommandLineArgsAndInitApplicationSettings(string[] commandLineArgs)
        {
            var commandLineArgsLength = commandLineArgs.Length;
            var isCommandLineValid = commandLineArgsLength == 2;
            if (isCommandLineValid)
            {
                isCommandLineValid = ExecutorUIController.Instance
                            .InitializeExecutorApplicationSettings(commandLineArgs[1]);
                // Re-reads the resource file because the loaded settings may name a different
                // culture than the one used by InitializeLocalizationManager earlier. This and the
                // save run even when initialization returned false.
                LocalizationManager.ResourceFile = ExecutorFilePathBuilder.GetLocalizationFileFullPath(ExecutorApplicationSettings.Instance.CurrentCulture);
                ExecutorUIController.Instance.SaveExecutorAppSettingsToFile();
            }

            return isCommandLineValid;
        }

        /// <summary>
        /// The security manager is loaded first, then its agent gets the session, configuration and
        /// privilege file paths. This runs before login so the login window works with initialized
        /// security.
        /// </summary>
        private static void LoadAndInitializeExecutorSecuritySubsystem()
        {
            SecurityManager.Instance.Load();
            string userSessionBinaryFilePath = ExecutorFilePathBuilder.GetUserSessionsBinaryFilePath();
            string securityConfigMementoBinaryFilePath =
                ExecutorFilePathBuilder.GetSecurityConfigurationBinaryFilePath();
            string executorSecurityPrivilegesFilePath =
                ExecutorFilePathBuilder.GetExecutorSecurityPrivilegesBinaryFilePath();
            SecurityManager.Instance.SecurityAgent.InitializeExecutorSubsystem(userSessionBinaryFilePath,
                securityConfigMementoBinaryFilePath,
                executorSecurityPrivilegesFilePath);
        }

        private static void InitializeAndLoadDiagnosticLogger()
        {
            var diagnosticLogExecutorSubsystemFolderPath = ExecutorFilePathBuilder.GetDiagnosticLogsExecutorSubsystemFolderPath();
            var executorLoggerConfigurationFilePath = ExecutorFilePathBuilder.GetExecutorLoggerConfigurationFilePath();
            // Creates the log folder if it is missing before loading the configuration that writes
            // into it.
            if (!Directory.Exists(diagnosticLogExecutorSubsystemFolderPath))
            {
                Directory.CreateDirectory(diagnosticLogExecutorSubsystemFolderPath);
            }

            DiagnosticLogger.LoadExecutorConfiguration(executorLoggerConfigurationFilePath, diagnosticLogExecutorSubsystemFolderPath);
        }

        private static void InitializeLocalizationManager()
        {
            LocalizationManager.ResourceFile = ExecutorFilePathBuilder.GetLocalizationFileFullPath(ExecutorApplicationSettings.Instance.CurrentCulture);
        }

        //Gets the project unique ID from mac address of the device. 
        //Stores the encrypted ProjectUniqueID in this method
        private void GenerateProjectUniqueID()
        {
            // Uses the first interface in the order the system returns. With no interfaces, or a
            // null address, EncryptedProjectUniqueID is left unset.
            if (NetworkInterface.GetAllNetworkInterfaces() != null && NetworkInterface.GetAllNetworkInterfaces().Length > 0)
            {
                var macAddress = NetworkInterface.GetAllNetworkInterfaces()[0].GetPhysicalAddress();
                if (macAddress != null)
                {
                    var projectUniqueId = macAddress.ToString();
                    var encryptedProjectUniqueId = LicenceKeyManager.Instance.EncrypyProjectUniqueId(projectUniqueId);
                    // URL-encoded so the encrypted value can be carried in a URL.
                    ExecutorUIController.Instance.EncryptedProjectUniqueID = HttpUtility.UrlEncode(encryptedProjectUniqueId);
                }
            }
        }

        /// <summary>
        /// Besides returning the result, a non-administrator is shown a message and Shutdown is
        /// called. Callers only need to check the return value.
        /// </summary>
        public bool IsUserAdmin()
        {
            var isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            if (!isAdmin)
            {
                MessageBox.Show("User must be an admin to run this application", "DorneMex Screen Viewer Application");
                Shutdown();
            }
            return isAdmin;
        }

        /// <summary>
        /// The setup counts as valid when the registry holds any product version other than None or
        /// the trial is still valid. The result is stored in the settings and also returned.
        /// </summary>
        private bool ValidateSetup()
        {
            if (ExecutorRegistryUtility.GetProductVersion() != ProductVersion.None || TrialManager.IsTrialValid())
            {
                ExecutorApplicationSettings.Instance.IsSetupValid = true;
            }
            else
            {
                ExecutorApplicationSettings.Instance.IsSetupValid = false;
            }

            return ExecutorApplicationSettings.Instance.IsSetupValid;
        }
    }
}
