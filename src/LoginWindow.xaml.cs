/*
 * Presents one shared login dialog that checks the typed username and password against the
 * administrator values in the application configuration, and tells the caller of ShowLoginWindow
 * whether login succeeded. The window binds to ExecutorApplicationSettings. It re-localizes its
 * labels when the culture changes and rebuilds its idle timeout when the timeout setting changes.
 * A window-message hook resets AutoHideLoginWinHelper's inactivity timer on input; when that timer
 * fires, the window fades out, hides through the dispatcher and then re-arms itself.
 * ShowLoginWindow sets up close behaviour for the calling context, blocks in ShowDialog until the
 * window hides, and returns the flag that only a successful login sets.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.Workspace.PL.NetworkManagement;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Localization;
using EVRELIO.EXECUTOR.PL.Controls;
using PlatformDiagnosticLogger = EVRELIO.SNET.Platform.Common.Entities.PlatformDiagnosticLogger;
using MessageBoxButtons = EVRELIO.EXECUTOR.PL.Controls.MessageBoxButtons;
using MessageBoxImage = EVRELIO.EXECUTOR.PL.Controls.MessageBoxImage;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    /// <summary>
    /// Login Window to show UserName, Password
    /// </summary>
    public partial class LoginWindow : Window
    {
        private const bool IPV6_IP_VALID_FLAG = true;
        private const string IPV4_IP_ADDERSS_PATTERN = "^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$";
        /// <summary>
        /// Created on first use of Instance; the handlers add and remove LoginWindow_Closing
        /// through Instance, so they act on this shared window.
        /// </summary>
        private static LoginWindow _Instance = null;
        /// <summary>
        /// Holds HideLogin so that LoginWindow_Inactive can pass it to Dispatcher.Invoke without
        /// allocating a new delegate each time.
        /// </summary>
        private Action _HideLoginWindow;
        /// <summary>
        /// Reset to false by every ShowLoginWindow call and set to true only on the
        /// successful-login path; ShowLoginWindow returns it once ShowDialog ends.
        /// </summary>
        private bool _IsUserLoggedIn;
        public static LoginWindow Instance
        {
            get
            {
                if (_Instance == null)
                {
                    // Builds a WPF window, so the first access to Instance has to happen on the UI
                    // thread.
                    _Instance = new LoginWindow();
                }
                return _Instance;
            }
        }
        /// <summary>
        /// Network related information such as NetworkInterfaceType.
        /// </summary>
        private NetworkInfo _NetworkInfo = new NetworkInfo();

        /// <summary>
        /// Constructor for Login Window used to initialize button, text fields and combo boxes
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();
            Init();
            _HideLoginWindow = HideLogin;
            // Runs after InitializeComponent so the named loginWindow element exists; its Win32
            // handle can then be created and hooked before the window is ever shown.
            RegisterLoginWindowInactivity();
            DataContext = ExecutorApplicationSettings.Instance;
            // The settings singleton raises PropertyChanged by property name;
            // Instance_PropertyChanged reacts to only two of those names.
            ExecutorApplicationSettings.Instance.PropertyChanged += Instance_PropertyChanged;
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "LoginWindowTimeoutIntervalInMin":
                    // Unregistering stops the timer first; RegisterLoginWindowInactivity only
                    // applies a new HideWinTime while IsTimerStarted is false, so this order is
                    // what lets a changed timeout take effect.
                    UnRegisterLoginWindowAutoLock();
                    RegisterLoginWindowInactivity();
                    break;
                case "CurrentCulture":
                    LocalizeUIControls();
                    break;
                default:
                    break;
            }
        }

        private void Init()
        {
            // Sets the caps-lock hint for the state at construction; PreviewKeyDown refreshes it
            // after that.
            CheckCapsLockStatus();
            PreviewKeyDown += LoginWindow_PreviewKeyDown;
            LocalizeUIControls();
        }

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        private void LoginWindow_Closing(object sender, CancelEventArgs e)
        {
            // Attached only for LoginWindowSource.AfterLogout; cancelling every close request
            // keeps the window open until a login succeeds or it is hidden.
            e.Cancel = true;
        }

        /// <summary>
        /// Shows the Login Window
        /// </summary>
        /// <param name="isAutoLogin">true - if user has enabled AutoLogin</param>
        /// <returns>true - if a user has logged in</returns>
        public bool ShowLoginWindow(bool isAutoLogin, LoginWindowSource loginWindowSource)
        {
            Topmost = true;
            _IsUserLoggedIn = false;
            // Must run before ShowDialog because it decides whether the cancel button is visible
            // and whether closing is blocked.
            ActionToBeTakenOnLoginSource(loginWindowSource);

            // Fades opacity up to 1 over one second, replacing the held value of 0 that
            // HideLogin's fade-out leaves behind.
            DoubleAnimation opacityAnimation = new DoubleAnimation(1, TimeSpan.FromSeconds(1));
            BeginAnimation(OpacityProperty, opacityAnimation);
            // Blocks until the window is hidden by a successful login, the close button or the
            // idle fade-out.
            ShowDialog();
            // Removing the idle handler here stops a later timeout from hiding the window again;
            // removing a handler that is not attached has no effect.
            AutoHideLoginWinHelper.AutoLogOffEvent -= LoginWindow_Inactive;
            return _IsUserLoggedIn;
        }

        /// <summary>
        /// Event handler for Login Button Click
        /// </summary>
        /// <param name="sender">Login Button</param>
        /// <param name="e">Mouseclick event handler</param>
        private void LoginButtonClickedHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                // The username is trimmed, but the password is used exactly as typed.
                String userName = txtUserName.Text.Trim();
                String password = pbPassword.Password;

                // Validate rereads both controls, shows a message and moves focus when either
                // field is empty.
                if (Validate(userName, password))
                {
                    // Settings are saved before the credential check, so they are written even
                    // when the login then fails.
                    ExecutorUIController.Instance.SaveExecutorAppSettingsToFile();
                    string comment;

                    // On failure, comment receives one of three fixed strings that the switch
                    // below matches exactly.
                    if (ValidateUserAndPassword(userName, password, out comment))
                    {
                        // In "RunAutoStart" mode the primary terminal user is logged out before
                        // the privilege check, so this logout also happens when the login is then
                        // refused.
                        if (string.Equals("RunAutoStart", ExecutorApplicationSettings.Instance.ExecutionMode))
                        {
                            ExecutorUIController.Instance.LogoutPrimaryTerminalUser();
                            PlatformDiagnosticLogger.Instance.Logger.Info("EVRELIO.EXECUTOR.Subsystem.Workspace.PL", "Auto Start User Logged Out");
                        }
                        // Correct credentials are still refused when SwitchToRunModePrivilege is
                        // false; this early return also leaves the password box filled.
                        if (!ExecutorApplicationSettings.Instance.SwitchToRunModePrivilege)
                        {
                            ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Can_Not_Login_User"), LocalizationManager.GetString("No_Run_Mode_Privilege_For_User"),
                                LocalizationManager.GetString("Title_Executor_Application"), MessageBoxButtons.OK, MessageBoxImage.Error, this);
                            return;
                        }

                        // The idle handler and the close-cancelling handler are detached before
                        // Hide, so no pending timeout hides the window again and a later close is
                        // not blocked; the result flag is set before Hide as well.
                        AutoHideLoginWinHelper.AutoLogOffEvent -= LoginWindow_Inactive;
                        Instance.Closing -= LoginWindow_Closing;
                        _IsUserLoggedIn = true;
                        Instance.Hide();
                        ExecutorApplicationSettings.Instance.Username = userName;
                    }
                    else
                    {
                        // All three failure strings show the same message, so the dialog never
                        // says which field was wrong.
                        switch (comment)
                        {
                            case "Invalid User":
                                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Invalid_UserCredentials_Solution"), LocalizationManager.GetString("Invalid_User_Credentials"),
                                    LocalizationManager.GetString("Title_Executor_Application"), MessageBoxButtons.OK, MessageBoxImage.Error, this);
                                break;
                            case "Invalid password":
                                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Invalid_UserCredentials_Solution"), LocalizationManager.GetString("Invalid_User_Credentials"),
                                    LocalizationManager.GetString("Title_Executor_Application"), MessageBoxButtons.OK, MessageBoxImage.Error, this);
                                break;
                            case "Invalid User and Password":
                                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Invalid_UserCredentials_Solution"), LocalizationManager.GetString("Invalid_User_Credentials"),
                                    LocalizationManager.GetString("Title_Executor_Application"), MessageBoxButtons.OK, MessageBoxImage.Error, this);
                                break;
                        }
                    }
                }

                // Clears the password after an empty-field failure and after a credential failure
                // alike.
                pbPassword.Password = null;
            }
            catch (Exception ex)
            {
                // Any exception from validation, saving settings or logout is logged as critical
                // and shown as a generic login error; the password box keeps its contents on this
                // path.
                PlatformDiagnosticLogger.Instance.Logger.Critical("ExecutorWorkspace", ex.Message, ex.StackTrace);
                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Login_Error"), LocalizationManager.GetString("Invalid_Login_Credentials"),
                    LocalizationManager.GetString("Title_Executor_Application"), MessageBoxButtons.OK, MessageBoxImage.Error, this);
            }
        }

        /// <summary>
        /// To Validate Username and Password
        /// </summary>
        /// <param name="username">string</param>
        /// <param name="password">string</param>
        /// <param name="comment">out parameter</param>
        /// <returns></returns>
        private bool ValidateUserAndPassword(string username, string password, out string comment)
        {
            // Uses ordinal, case-sensitive string equality against AppSettings; a missing key
            // yields null, which the non-empty values that get past Validate never equal.
            comment = null;
            bool isValidUserName = false;
            bool isValidPassword = false;
            if (username == ConfigurationManager.AppSettings["AdministratorUsername"])
            {
                isValidUserName = true;
            }
            if (password == ConfigurationManager.AppSettings["AdministratorPassword"])
            {
                isValidPassword = true;
            }
            // The case where both are wrong is checked first so it gets its own text; for example,
            // a right username with a wrong password yields "Invalid password".
            if (!isValidUserName && !isValidPassword)
            {
                comment = "Invalid User and Password";
                return false;
            }
            if (!isValidUserName)
            {
                comment = "Invalid User";
                return false;
            }
            if (!isValidPassword)
            {
                comment = "Invalid password";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates Username and Password
        /// </summary>
        /// <param name="userName">string</param>
        /// <param name="password">string</param>
        /// <returns>true - valid username and password; Otherwise false</returns>
        private bool Validate(string userName, string password)
        {
            // Reads the controls directly, so the arguments are replaced by the current text in
            // the boxes.
            userName = txtUserName.Text.Trim();
            password = pbPassword.Password;

            if (userName != string.Empty && password != string.Empty)
            {
                return ValidateUsernamePasswordStrings(userName, password);
            }

            return ValidateUsernamePasswordStrings(userName, password);
        }

        /// <summary>
        /// Validates for Empty UserName and Password
        /// </summary>
        /// <param name="userName">string</param>
        /// <param name="password">string</param>
        /// <returns>true - Valid UserName and Password</returns>
        private bool ValidateUsernamePasswordStrings(string userName, string password)
        {
            // The username is checked first; when both fields are empty, only the username message
            // appears.
            if (string.IsNullOrEmpty(userName))
            {
                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("UserName_Empty"), LocalizationManager.GetString("UserName_Empty_Solution"),
                    LocalizationManager.GetString("Title_Executor_Application"), MessageBoxButtons.OK, MessageBoxImage.Information,
                    this);
                txtUserName.Focus();
                return false;
            }
            if (string.IsNullOrEmpty(password))
            {
                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Password_Empty"), LocalizationManager.GetString("Password_Empty_Solution"),
                    LocalizationManager.GetString("Title_Executor_Application"), MessageBoxButtons.OK, MessageBoxImage.Information,
                    this);
                // Clears the box and focuses it so the user can retype at once.
                pbPassword.Password = string.Empty;
                pbPassword.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks Caps Lock Status
        /// </summary>
        private void CheckCapsLockStatus()
        {
            // Uses Windows Forms' Control.IsKeyLocked, which reports the toggle state of Caps
            // Lock.
            if (System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.CapsLock))
            {
                tbCapsLockStatus.Visibility = Visibility.Visible;
                tbCapsLockStatus.Text = LocalizationManager.GetString("Msg_Login_CapsLockOn");
            }
            else
            {
                // Hidden rather than Collapsed, so the hint keeps its layout space and the form
                // does not shift when it appears.
                tbCapsLockStatus.Visibility = Visibility.Hidden;
            }
        }

        private void CloseButtonClickedHandler(object sender, RoutedEventArgs e)
        {
            // Ends ShowDialog with _IsUserLoggedIn still false; Hide does not raise Closing, so
            // the close-cancelling handler does not stop it.
            Hide();
        }

        private void RibbonWindowBase_GotFocus(object sender, RoutedEventArgs e)
        {
            // Activating on focus brings the window to the front, which matters because other
            // windows may sit over it even with Topmost set.
            Activate();
            BringIntoView();
        }
        private void LoginWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Rechecked on every key press anywhere in the window, so the hint follows Caps Lock
            // toggles.
            CheckCapsLockStatus();
        }

        /// <summary>
        /// To Check for Numeric Entry
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumericKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Lets through Tab, and digit keys from the top row or numpad only when no modifier is
            // held; for example, Shift+D1 is marked handled and blocked.
            if ((e.Key == Key.Tab) || ((e.KeyboardDevice.Modifiers == ModifierKeys.None) && ((((e.Key >= Key.D0) && (e.Key <= Key.D9)) || ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9))))))
            {
                e.Handled = false;
                return;
            }

            e.Handled = true;
        }

        #region Get NIC Mac Address with IPV4 and IPV6 based on Boolean(ipv6_ip_valid_flag)
        /// <summary>
        /// method to get all Network Interface Card Information 
        /// </summary>
        /// <param name="ipv6_ip_valid_flag">boolean flag</param>
        private void GetNICInfoDictonary(bool ipv6_ip_valid_flag)
        {
            try
            {
                // Builds a fresh map and assigns it to _NetworkInfo only after the whole scan;
                // entries are keyed by physical-address string, so a later interface with the same
                // address overwrites an earlier one.
                NetworkInfo networkInterfaceInfo = new NetworkInfo();
                if (NetworkInterface.GetAllNetworkInterfaces() != null && NetworkInterface.GetAllNetworkInterfaces().Length>0)
                {
                    foreach (NetworkInterface NIC in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        // Only interfaces that are up and not loopback are recorded.
                        if (NIC.OperationalStatus == OperationalStatus.Up && NIC.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            NetworkInfoDetails networkInfoDetails = new NetworkInfoDetails();
                            networkInfoDetails.NetworkName = NIC.Name;
                            networkInfoDetails.NetworkDescription = NIC.Description;
                            // With the flag true, every such interface is stored; otherwise an
                            // interface is stored only when its address passes the IPv4 pattern.
                            if (ipv6_ip_valid_flag)
                            {
                                //To Get All NIC info
                                networkInterfaceInfo.networkInfo[NIC.GetPhysicalAddress().ToString()] = networkInfoDetails;
                            }
                            else
                            {
                                IPInterfaceProperties properties = NIC.GetIPProperties();
                                    string ipAddrString = null;
                                    if (properties.UnicastAddresses != null && properties.UnicastAddresses.Count > 0)
                                    {
                                        // Only the first unicast address is examined; if that one
                                        // is IPv6, the interface is skipped even when it also has
                                        // an IPv4 address.
                                        ipAddrString = (properties.UnicastAddresses[0].Address).ToString().Trim();
                                    }
                                    if (!string.IsNullOrEmpty(ipAddrString))
                                    {
                                        if (Regex.IsMatch(ipAddrString, IPV4_IP_ADDERSS_PATTERN))
                                        {
                                            //To Get All NIC info
                                        networkInterfaceInfo.networkInfo[NIC.GetPhysicalAddress().ToString()] = networkInfoDetails;
                                    }

                                    }
                            }

                        }

                    }

                            

                }
                _NetworkInfo = networkInterfaceInfo;

            
            }
            catch (Exception ex)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", ex.Message, ex.StackTrace);
                // Errors are logged and then shown raw, leaving _NetworkInfo unchanged.
                MessageBox.Show(ex.Message);
            }

        }

        #endregion GetMacAddress with IPV4 and IPV 6 based on Boolean(ipv6_ip_valid_flag)


        /// <summary>
        /// Network Expander method to expand the Network Combo box with Networks 
        /// </summary>
        private void NetworkSelectionExpander_Expanded(object sender, RoutedEventArgs e)
        {
        }



        private void btnRescan_Click(object sender, RoutedEventArgs e)
        {
        }




        /// <summary>
        /// This method is used to show login based onlogin windowsource, to enable/disable close button of
        /// login window 
        /// </summary>
        /// <param name="loginWindowSource"></param>
        public void ActionToBeTakenOnLoginSource(LoginWindowSource loginWindowSource)
        {
            // Clears the password every time the window is prepared for display.
            pbPassword.Password = string.Empty;
            // After logout the window cannot be cancelled or closed, and the idle timer is started
            // so the window fades out if left unused.
            if (loginWindowSource == LoginWindowSource.AfterLogout)
            {
                btnLoginCancel.Visibility = Visibility.Collapsed;
                Instance.Closing += LoginWindow_Closing;
                AutoHideLoginWinHelper.AutoLogOffEvent += LoginWindow_Inactive;
                AutoHideLoginWinHelper.StartInactivityTimer();
            }
            else if (loginWindowSource == LoginWindowSource.InitialLogin)
            {
                // On initial login the window can be cancelled and closed, and no idle timer is
                // started here.
                btnLoginCancel.Visibility = Visibility.Visible;
                Instance.Closing -= LoginWindow_Closing;
            }
            else if (loginWindowSource == LoginWindowSource.NO_PRIMARY_TERMINAL_CONNECTED)
            {
                // Closable like the initial login, but the idle timer is also started; no
                // AutoLogOffEvent handler is added in this branch.
                btnLoginCancel.Visibility = Visibility.Visible;
                Instance.Closing -= LoginWindow_Closing;
                AutoHideLoginWinHelper.StartInactivityTimer();
            }
        }

        #region LoginWindow_Inactivity
        private void RegisterLoginWindowInactivity()
        {
            // EnsureHandle creates the Win32 handle even before the window is shown, so
            // HwndSource.FromHwnd has a source to hook.
            IntPtr windowsHandle = new WindowInteropHelper(this.loginWindow).EnsureHandle();
            // Skipped while the timer runs, so re-registering from HideLogin or from a settings
            // change only takes effect after the timer has been stopped.
            if (!AutoHideLoginWinHelper.IsTimerStarted)
            {
                HwndSource source = HwndSource.FromHwnd(windowsHandle);
                // Removing the hook before adding it keeps a single hook when this method runs
                // again.
                source.RemoveHook(CallBackMethod);
                source.AddHook(CallBackMethod);
                int timeoutInSeconds = ExecutorApplicationSettings.Instance.LoginWindowTimeoutIntervalInMin;
                // Converts minutes to seconds; for example, 5 becomes 300, giving a HideWinTime of
                // 00:05:00.
                timeoutInSeconds = timeoutInSeconds * 60;
                AutoHideLoginWinHelper.HideWinTime = new TimeSpan(0, 0, timeoutInSeconds);
                AutoHideLoginWinHelper.AutoLogOffEvent += LoginWindow_Inactive;
            }
        }
        /// <summary>
        /// Called when Login window is inactive / idle.
        /// </summary>
        private void LoginWindow_Inactive()
        {
            // Dispatcher.Invoke runs HideLogin on the application's UI thread and waits for it,
            // whichever thread raises the event.
            Application.Current.Dispatcher.Invoke(_HideLoginWindow);
            return;
        }
        private void HideLogin()
        {
            // Detaching first keeps a second timeout from starting another fade while this one
            // runs.
            AutoHideLoginWinHelper.AutoLogOffEvent -= LoginWindow_Inactive;
            DoubleAnimation opacityAnimation = new DoubleAnimation(0, TimeSpan.FromSeconds(1));
            // The window hides only when the fade to zero finishes, which ends ShowDialog with
            // _IsUserLoggedIn false.
            opacityAnimation.Completed += delegate (object s, EventArgs _)
            {
                Hide();
            };
            BeginAnimation(OpacityProperty, opacityAnimation);
            // Re-arms the timeout for the next display, subject to the IsTimerStarted check.
            RegisterLoginWindowInactivity();
        }
        private IntPtr CallBackMethod(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Any message in these ranges counts as user activity and restarts the countdown.
            if (((msg >= 0x200 && msg <= 0x20A) //Input events
                || msg >= 0xA0 && msg <= 0x106 //Non client area touchs
                || msg == 0x21 //Any mouse clicks
                ))
            {
                AutoHideLoginWinHelper.ResetInactivityTimer();
            }
            // Returns zero and leaves handled unchanged, so WPF still processes every message
            // normally.
            return IntPtr.Zero;
        }

        public void UnRegisterLoginWindowAutoLock()
        {
            // Undoes RegisterLoginWindowInactivity's subscription and stops the timer so a new
            // timeout can be registered.
            AutoHideLoginWinHelper.AutoLogOffEvent -= LoginWindow_Inactive;
            AutoHideLoginWinHelper.StopInactivityTimer();
        }
        #endregion

        private void loginWindow_Closing_1(object sender, CancelEventArgs e)
        {
        }

        private void LocalizeUIControls()
        {
            // Runs at construction and whenever CurrentCulture changes, so these labels follow the
            // active language.
            loginWindow.Title = LocalizationManager.GetString("Executor_LoginWindow_Name");
            tblkUserName.Text = LocalizationManager.GetString("Username");
            tblkPassword.Text = LocalizationManager.GetString("Password");
        }

        private void btnGenerateKey_Click(object sender, RoutedEventArgs e)
        {
            // Setting Owner keeps the key window above the login window, and ShowDialog blocks
            // input to the login window until it closes.
            var generateKeyWindow = new GenerateKeyWindow
            {
                Owner = this
            };
            generateKeyWindow.ShowDialog();
        }
    }
}
