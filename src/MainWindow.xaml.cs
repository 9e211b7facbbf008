/*
 * Hosts the main container and logs the user off after a configurable idle period. The constructor
 * builds a half-transparent overlay canvas, installs an inactivity timer, loads the shared
 * container into the main grid and asks Windows to keep the system awake. A window message hook
 * resets the timer on mouse and keyboard input. When the timer fires, the logout action runs on
 * the dispatcher and the timer is then registered again. Changes to the shared settings' Username
 * add or remove the overlay, so input after logout reopens the login window.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Framework.PL.Controller.Managers;
using EVRELIO.SNET.Framework.PL.Controller.Managers.Application;
using EVRELIO.SNET.Platform.Common.Entities;
using EVRELIO.SNET.Logger;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
   public partial class MainWindow : Window
   {
      #region Fields
      /// <summary>
      /// Built once in the constructor so Application_Inactive can hand the same delegate to the
      /// dispatcher.
      /// </summary>
      private Action _LogoutAction;
      /// <summary>
      /// Overlay placed over the main grid on logout on the primary terminal; clicking it or
      /// pressing Tab on it brings up the login window.
      /// </summary>
      Canvas _DisablingSelection;

      #endregion
      #region Variables
      /// <summary>
      /// Counts logouts handled in RunAutoStart mode; only the value 0 passes the check, so that
      /// handling runs at most once per window.
      /// </summary>
      private int _CountOfLoginInAutostart;
      //To prevent the system from going to sleep
      #region KeepScreenWake
      uint fPreviousExecutionState;
      public const int SW_RESTORE = 9;
      public const int SW_SHOWMAXIMIZED = 3;
      public const int SW_SHOW = 5;

      /// <summary>
      /// Win32 imports used by SetWindowSleepSetting to maximize the window and bring it to the
      /// front.
      /// </summary>
      [DllImport("User32")]
      public static extern bool ShowWindowAsync(HandleRef hWnd, int nCmdShow);
      [DllImport("user32.dll")]
      public static extern bool SetForegroundWindow(IntPtr WindowHandle);
      #endregion
      #endregion
      #region Constructors
      /// <summary>
      /// The overlay and logout action are created before RegisterApplicationInactivity subscribes
      /// Application_Inactive, and LoadMainScreen places the container in the grid before the
      /// overlay can be added on top of it.
      /// </summary>
      public MainWindow()
      {
         InitializeComponent();
         Application.Current.MainWindow = this;
         _LogoutAction = null;
         _CountOfLoginInAutostart = 0;

         this.PreviewKeyDown += new KeyEventHandler(MainWindow_PreviewKeyDown);

         // Sized to the primary screen minus 40 pixels in height and aligned to the bottom, so a
         // strip at the top stays uncovered.
         _DisablingSelection = new Canvas
         {
            Opacity = .5,
            Background = System.Windows.Media.Brushes.AntiqueWhite,
            Height = SystemParameters.PrimaryScreenHeight - 40,
            Width = SystemParameters.PrimaryScreenWidth,
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Left,
            Focusable = true
         };
         _DisablingSelection.MouseLeftButtonDown += new MouseButtonEventHandler(disablingSelection_MouseLeftButtonDown);
         _DisablingSelection.KeyDown += _DisablingSelection_KeyDown;


         _LogoutAction = new Action(AutomaticLogout);

         RegisterApplicationInactivity();
         LoadMainScreen();
         SetWindowSleepSetting();
         ExecutorApplicationSettings.Instance.PropertyChanged += new PropertyChangedEventHandler(Instance_PropertyChanged);
         // Hiding the graph or settings window restarts this window's inactivity timer.
         ExecutorUIController.Instance.GraphScreenWindowInactivityHelper.NotifyOnWindowHideEvent += OtherWindowInactivityHelper_NotifyOnWindowHideEvent;
         ExecutorUIController.Instance.SettingWindowInactivityHelper.NotifyOnWindowHideEvent += OtherWindowInactivityHelper_NotifyOnWindowHideEvent;
      }
      private void OtherWindowInactivityHelper_NotifyOnWindowHideEvent()
      {
         ApplicationInactivity.AutoLogOffHelper.StartInactivityTimer();
      }
      /// <summary>
      /// Any key press while nobody is logged in reopens the login window; the event is left
      /// unhandled so normal key processing continues.
      /// </summary>
      void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         if (ExecutorApplicationSettings.Instance.Username == null)
         {
            LoginWindow.Instance.Hide();
            LoginWindow.Instance.ShowLoginWindow(false, LoginWindowSource.AfterLogout);
         }

         base.OnKeyDown(e);
         e.Handled = false;
      }
      private void MainWindow_PreKeyDown(object sender, KeyEventArgs e)
      {
      }
      /// <summary>
      /// Finalizer that stops the logoff timer and restores the execution state saved by
      /// SetWindowSleepSetting.
      /// </summary>
      ~MainWindow()
      {
         UnRegisterAutoLock();
         NativeMethods.SetThreadExecutionState(fPreviousExecutionState);
      }
      /// <summary>
      /// Restores the saved execution state so the system may sleep again once the window closes.
      /// </summary>
      protected override void OnClosing(CancelEventArgs e)
      {
         base.OnClosing(e);
         NativeMethods.SetThreadExecutionState(fPreviousExecutionState);
      }

      private void _DisablingSelection_KeyDown(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Tab)
         {
            LoginWindow.Instance.Hide();
            LoginWindow.Instance.ShowLoginWindow(false, LoginWindowSource.AfterLogout);
         }
      }

      /// <summary>
      /// ES_CONTINUOUS with ES_SYSTEM_REQUIRED keeps the system from sleeping until the state is
      /// changed again, and the returned previous state is kept for restoring. A zero return means
      /// the call failed, and the window then closes.
      /// </summary>
      private void SetWindowSleepSetting()
      {
         try
         {
            fPreviousExecutionState = NativeMethods.SetThreadExecutionState(NativeMethods.ES_CONTINUOUS | NativeMethods.ES_SYSTEM_REQUIRED);
            // EnsureHandle creates the native handle if needed, because this runs from the
            // constructor before the window is shown.
            var winHandle = new WindowInteropHelper(mainWindow).EnsureHandle();

            ShowWindowAsync(new HandleRef(null, winHandle), SW_SHOWMAXIMIZED);
            SetForegroundWindow(winHandle);

            if (fPreviousExecutionState == 0)
            {
               Console.WriteLine("SetThreadExecutionState failed. Do something here...");
               this.Close();
            }
         }
         catch (Exception ex)
         {
            PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", ex.Message, ex.StackTrace);
         }
        
      }

      private void disablingSelection_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         LoginWindow.Instance.Hide();
         LoginWindow.Instance.ShowLoginWindow(false, LoginWindowSource.AfterLogout);
      }

      private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         try
         {
            switch (e.PropertyName)
            {
               case "Username":
               {
                  // Username becoming null is a logout, and the overlay then blocks the grid on
                  // the primary terminal.
                  if (ExecutorApplicationSettings.Instance.Username == null)
                  {
                     if (ExecutorApplicationSettings.Instance.IsPrimaryTerminal)
                     {
                        grdExecutorApplicationMain.Children.Add(_DisablingSelection);
                     }
                     // On the first logout in RunAutoStart mode the logoff handler is removed, the
                     // login window is shown off the taskbar, and the timer is stopped and
                     // registered again with a fresh subscription.
                     if (String.Equals("RunAutoStart", ExecutorApplicationSettings.Instance.ExecutionMode) && _CountOfLoginInAutostart == 0)
                     {
                        _CountOfLoginInAutostart++;

                        ApplicationInactivity.AutoLogOffHelper.AutoLogOffEvent -= Application_Inactive;

                        // PreviousLoggedInUser was stored by the logout that cleared Username.
                        LoginWindow.Instance.ShowInTaskbar = false;
                        LoginWindow.Instance.Hide();
                        LoginWindow.Instance.ShowLoginWindow(false, LoginWindowSource.AfterLogout);
                        UnRegisterAutoLock();
                        RegisterApplicationInactivity();
                     }
                  }
                  else if (ExecutorApplicationSettings.Instance.Username != null)
                  {
                     // On login the overlay is removed, then a pending autostart task is started.
                     if (grdExecutorApplicationMain.Children.Contains(_DisablingSelection))
                        grdExecutorApplicationMain.Children.Remove(_DisablingSelection);
                     // The task is started only when a project is set, a project is available and
                     // the task id parses to a positive number; once a project is available, the
                     // project id is cleared whether or not the task started, so the request is
                     // used once.
                     if ((ExecutorApplicationSettings.Instance.AutoStartProjectID != 0) && (ExecutorApplicationSettings.Instance.AutoStartTaskId != null))
                     {
                        if (ExecutorUIController.Instance.IsProjectAvailable)
                        {
                           long taskIdAStart = 0;
                           if (Int64.TryParse(ExecutorApplicationSettings.Instance.AutoStartTaskId, out taskIdAStart))
                           {
                              if (taskIdAStart > 0)
                              {
                                 ExecutorApplicationSettings.Instance.NotifyAutoStartTaskIDProperty();
                              }
                           }
                           ExecutorApplicationSettings.Instance.AutoStartProjectID = 0;
                        }
                     }
                  }
                  break;
               }
               // A new timeout takes effect only after the timer is stopped, because
               // RegisterApplicationInactivity skips its setup while the timer is running.
               case "SessionTimeoutIntervalInMin":
               {
                  UnRegisterAutoLock();
                  RegisterApplicationInactivity(); // Register it only when user login                      
                  break;
               }
               case "AutoStartProjectID":
               {
                  // Any positive autostart project id resets privileges.
                  if (ExecutorApplicationSettings.Instance.AutoStartProjectID > 0)
                  {
                     ExecutorApplicationSettings.Instance.ResetAllPrivileges();
                  }
                  break;
               }
            }
         }
         catch (Exception ex)
         {
            PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", ex.Message, ex.StackTrace);
         }
      }
      /// <summary>
      /// Returns the grid's first child as a user control, or null when the grid is empty or that
      /// child is not one.
      /// </summary>
      private UserControl GetMainGridContent()
      {
         UserControl uc = null;
         try
         {
            if (grdExecutorApplicationMain.Children.Count > 0)
            {
               uc = grdExecutorApplicationMain.Children[0] as UserControl;
            }
         }
         catch (Exception ex)
         {
            PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", ex.Message, ex.StackTrace);
         }
         return uc;
      }
      private void LoadMainGridContent(UserControl userControl)
      {
         if (userControl != null)
         {
            grdExecutorApplicationMain.Children.Add(userControl);
         }
      }
      /// <summary>
      /// Adds the shared container only when the grid's first child is not already a container, so
      /// repeated calls do not add it twice.
      /// </summary>
      private void LoadMainScreen()
      {
         try
         {
            DiagnosticLogger.Info("MainWindow", "LoadMainScreen");
            // Container Loaded
            SNETFaceExecutorContainer executorContainer = GetMainGridContent() as SNETFaceExecutorContainer;
            if (executorContainer == null)
            {
               executorContainer = SNETFaceExecutorContainer.Instance;
               LoadMainGridContent(executorContainer);
               DiagnosticLogger.Info("MainWindow", " after LoadMainGridContent");
            }
         }
         catch (Exception ex)
         {
            PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", ex.Message, ex.StackTrace);
         }
      }
      #endregion

      #region Auto Logoff
      /// <summary>
      /// Does nothing while the timer is running. Each call that passes the guard replaces the
      /// message hook, so the window has one.
      /// </summary>
      private void RegisterApplicationInactivity()
      {
         var winHandle = new WindowInteropHelper(mainWindow).EnsureHandle();
         if (!ApplicationInactivity.AutoLogOffHelper.IsTimerStarted)
         {
            System.Windows.Interop.HwndSource.FromHwnd(winHandle).RemoveHook(new System.Windows.Interop.HwndSourceHook(CallBackMethod));
            System.Windows.Interop.HwndSource.FromHwnd(winHandle).AddHook(new System.Windows.Interop.HwndSourceHook(CallBackMethod));
            // Minutes from settings become seconds; for example 15 minutes gives a TimeSpan of 900
            // seconds.
            int timeoutInSeconds = ExecutorApplicationSettings.Instance.SessionTimeoutIntervalInMin;
            timeoutInSeconds *= 60;//to convert it to seconds
            ApplicationInactivity.AutoLogOffHelper.LogOffTime = new TimeSpan(0, 0, timeoutInSeconds);
            // Subscribed inside the guard so a running timer does not collect duplicate handlers.
            ApplicationInactivity.AutoLogOffHelper.AutoLogOffEvent += Application_Inactive;
            ApplicationInactivity.AutoLogOffHelper.StartInactivityTimer();
         }
      }
      /// <summary>
      /// triggered when the session timeout has passed without any mouse click or key selection
      /// </summary>
      private void Application_Inactive()
      {
         // Only Run and RunAutoStart modes log out, and other modes ignore the timeout; Invoke
         // runs the logout on the UI thread and waits for it to finish.
         if ((String.Equals("Run", ExecutorApplicationSettings.Instance.ExecutionMode))
             || (String.Equals("RunAutoStart", ExecutorApplicationSettings.Instance.ExecutionMode)))
         {
            Application.Current.Dispatcher.Invoke(_LogoutAction);
         }
      }
      /// <summary>
      /// Unsubscribes first so RegisterApplicationInactivity can subscribe again without a
      /// duplicate handler, then lets the container act on inactivity and restarts the timer.
      /// </summary>
      public void AutomaticLogout()
      {
         ApplicationInactivity.AutoLogOffHelper.AutoLogOffEvent -= Application_Inactive;

         SNETFaceExecutorContainer.Instance.CommonActionOnWindowInactivity();
         RegisterApplicationInactivity();
      }
      /// <summary>
      /// Mouse messages, non-client mouse and keyboard messages, mouse activation and close
      /// requests count as activity; handled is never set and zero is returned, so normal message
      /// processing continues.
      /// </summary>
      private IntPtr CallBackMethod(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
      {
         if ((msg >= 0x200 && msg <= 0x20a /* WM_MOUSEFIRST-WM_MOUSELAST */) || //Left click , mouse wheel, etc
            (msg >= 0xa0 && msg <= 0x106 /* WM_NCMOUSEMOVE-WM_KEYLAST */) ||   //non-client mouse and keyboard
            (msg == 0x21 /* WM_MOUSEACTIVATE */) ||    //mouse activate window
            (msg == 0x10 /* WM_CLOSE */))
         {
            ApplicationInactivity.AutoLogOffHelper.ResetInactivityTimer();
         }
         return IntPtr.Zero;
      }

      /// <summary>
      /// Stops the timer and removes the handler, so the next RegisterApplicationInactivity call
      /// passes its guard and starts fresh.
      /// </summary>
      public void UnRegisterAutoLock()
      {
         ApplicationInactivity.AutoLogOffHelper.AutoLogOffEvent -= Application_Inactive;
         ApplicationInactivity.AutoLogOffHelper.StopInactivityTimer();
      }
      #endregion

      /// <summary>
      /// When another instance is running, closing goes ahead without the shortcut handling.
      /// </summary>
      private void Window_Closing(object sender, CancelEventArgs e)
      {
         if (!ApplicationManager.Instance.IsAnotherInstanceRunning)
         {
            e.Cancel = ExecuteApplicationMainWindowClosingOperation();
         }
      }

      /// <summary>
      /// Always returns false, so closing is not cancelled; in Run mode it creates the shortcut
      /// when an autostart project id is saved and deletes it otherwise.
      /// </summary>
      public bool ExecuteApplicationMainWindowClosingOperation()
      {
         bool isCancel = false;
         string projectId = ProjectManager.Instance.GetSavedAutoStartProjectId();

         if (ExecutorApplicationSettings.Instance.ExecutionMode == "Run")
         {
            if (projectId != null)
            {
               ExecutorWorkspaceUtility.CreateShortcut();
               return isCancel;
            }
            else
            {
               ExecutorWorkspaceUtility.DeleteShortcut();
            }
         }
         return isCancel;
      }

      /// <summary>
      /// SetThreadExecutionState returns the previous state, or 0 on failure.
      /// </summary>
      internal static class NativeMethods
      {
         // Import SetThreadExecutionState Win32 API and necessary flags
         [DllImport("kernel32.dll")]
         public static extern uint SetThreadExecutionState(uint esFlags);
         public const uint ES_CONTINUOUS = 0x80000000;
         public const uint ES_SYSTEM_REQUIRED = 0x00000001;
      }
   }
}
