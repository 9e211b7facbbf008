using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.EXECUTOR.Utilities;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    /// <summary>
    /// The main window's content: the home tab, one tab per screen of the open project, the log
    /// and variables panels and the tool panel with the connection indicator.
    /// </summary>
    public partial class SNETFaceExecutorContainer : UserControl
    {
        private static SNETFaceExecutorContainer _Instance;
        private readonly DispatcherTimer _SiOSDLogDataAutoRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        private Point _DragStartPoint;

        /// <summary>
        /// The tool panel can be dragged only while this is true.
        /// </summary>
        public bool _CanUserDragButtonPanel;

        private SNETFaceExecutorContainer()
        {
            InitializeComponent();
            DataContext = ExecutorUIController.Instance;
            tiHomeTab.Content = new HomeScreenContainer();
            _SiOSDLogDataAutoRefreshTimer.Tick += (sender, e) =>
                LogTextBlock.Text = ReadLogFile(ExecutorFilePathBuilder.GetExecutorSiOSDLogDataFilePath());
            ExecutorUIController.Instance.PropertyChanged += ExecutorUIController_PropertyChanged;
        }

        public static SNETFaceExecutorContainer Instance
        {
            get { return _Instance ?? (_Instance = new SNETFaceExecutorContainer()); }
        }

        private void ExecutorUIController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ExecutorUIController.IsIfServiceConnected):
                    ConnectionIndicator.Fill = ExecutorUIController.Instance.IsIfServiceConnected ? Brushes.LimeGreen : Brushes.Red;
                    break;
                case nameof(ExecutorUIController.Variables):
                    if (dgVariables.ItemsSource != null)
                    {
                        LoadSNETVariableAndShowOnPanel();
                    }
                    break;
            }
        }

        public void InitUIForRunMode()
        {
            LoadScreensUI();
        }

        /// <summary>
        /// One tab per loaded screen, after the home tab.
        /// </summary>
        public void LoadScreensUI()
        {
            RemoveScreens();
            foreach (var screen in ScreenManager.Instance.GetScreenConfiguration().ScreenCollection.Values)
            {
                tbCtrlScreenTabs.Items.Add(new ScreenTabItem(screen));
            }
        }

        public void RemoveScreens()
        {
            while (tbCtrlScreenTabs.Items.Count > 1)
            {
                tbCtrlScreenTabs.Items.RemoveAt(1);
            }
        }

        public bool CheckIfScreensAreAvailableForRemoteTerminal()
        {
            return ScreenManager.Instance.GetScreenConfiguration().ScreenCollection.Count > 0;
        }

        /// <summary>
        /// Logs the user out after the session timeout.
        /// </summary>
        public void CommonActionOnWindowInactivity()
        {
            ExecutorApplicationSettings.Instance.PreviousLoggedInUser = ExecutorApplicationSettings.Instance.Username;
            ExecutorApplicationSettings.Instance.ResetAllPrivileges();
            ExecutorApplicationSettings.Instance.Username = null;
        }

        public void InitializeSiOSDLogDataAutoRefreshTimer()
        {
            _SiOSDLogDataAutoRefreshTimer.Start();
        }

        public void StopSiOSDLogDataAutoRefreshTimer()
        {
            _SiOSDLogDataAutoRefreshTimer.Stop();
        }

        /// <summary>
        /// The log file's text, empty when there is no file yet. The file stays open for its writer.
        /// </summary>
        public string ReadLogFile(string logFilePath)
        {
            if (!File.Exists(logFilePath))
            {
                return string.Empty;
            }
            using (var reader = new StreamReader(new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public void LoadSNETVariableAndShowOnPanel()
        {
            dgVariables.ItemsSource = ExecutorUIController.Instance.Variables;
        }

        public void UnloadGlobalVariablesPanel()
        {
            dgVariables.ItemsSource = null;
        }

        public void MoveToolPanelToTopRight()
        {
            ToolPanelTransform.X = 0;
            ToolPanelTransform.Y = 0;
        }

        private void btnLogs_Click(object sender, RoutedEventArgs e)
        {
            LogPanelGrid.Visibility = LogPanelGrid.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }

        private void btnGlobalVariablesTable_Click(object sender, RoutedEventArgs e)
        {
            if (VariableTableGrid.Visibility == Visibility.Visible)
            {
                VariableTableGrid.Visibility = Visibility.Hidden;
                UnloadGlobalVariablesPanel();
            }
            else
            {
                LoadSNETVariableAndShowOnPanel();
                VariableTableGrid.Visibility = Visibility.Visible;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            HomeScreenContainer.CloseExecutorApplication();
        }

        private void ToolPanelGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_CanUserDragButtonPanel)
            {
                _DragStartPoint = e.GetPosition(this);
                ToolPanelGrid.CaptureMouse();
            }
        }

        private void ToolPanelGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (_CanUserDragButtonPanel && ToolPanelGrid.IsMouseCaptured)
            {
                Point position = e.GetPosition(this);
                ToolPanelTransform.X += position.X - _DragStartPoint.X;
                ToolPanelTransform.Y += position.Y - _DragStartPoint.Y;
                _DragStartPoint = position;
            }
        }

        private void ToolPanelGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ToolPanelGrid.ReleaseMouseCapture();
        }
    }
}
