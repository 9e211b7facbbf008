using System;
using System.Collections.Generic;
using System.IO;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.EXECUTOR.Communication;
using EVRELIO.SNET.Platform.Common;
using Xunit;

namespace ExecutorWorkspace.Tests
{
    [Collection("Executor")]
    public class RunModeTests : IDisposable
    {
        private readonly ManualTimer _StateSyncTimer = new ManualTimer();
        private readonly ManualTimer _UpdateCheckingTimer = new ManualTimer();
        private readonly ManualTimer _DataLoggingTimer = new ManualTimer();

        public RunModeTests()
        {
            ExecutorUIController controller = ExecutorUIController.Instance;
            controller.IfServiceStateSyncTimer = _StateSyncTimer;
            controller.IfServiceUpdateCheckingTimer = _UpdateCheckingTimer;
            controller.DataLoggingTimer = _DataLoggingTimer;
            controller.SubscribeTimerEvents();
            ExecutorTestFixture.WriteCompiledProject(Path.Combine(ExecutorFilePathBuilder.GetProjectsFolderPath(), "201"), 201, "Bottling",
                new Dictionary<string, string> { { "Speed", "12" }, { "Pressure", "3.5" } }, "Overview", "Alarms");
        }

        public void Dispose()
        {
            ExecutorUIController.Instance.CloseProject();
            ExecutorUIController.Instance.ResetScrenNVariableBC();
            IfServiceLink.Instance.Disconnect();
            ProjectManager.Instance.DeleteProject("201");
            File.Delete(ExecutorFilePathBuilder.GetExecutorSiOSDLogDataFilePath());
        }

        [Fact]
        public void OpenedProjectRunsItsTimersUntilClosed()
        {
            ExecutorUIController controller = ExecutorUIController.Instance;
            controller.OpenProject("201", "Bottling");
            controller.InitializeCommunicationForRunMode();

            Assert.Equal(201, ExecutorApplicationSettings.Instance.ProjectId);
            Assert.Equal("Alarms", ScreenManager.Instance.GetScreenConfiguration().ScreenCollection[2].Name);
            Assert.Equal(new[] { "Overview", "Alarms" }, controller.ScreenNames);
            Assert.True(_StateSyncTimer.IsEnabled && _UpdateCheckingTimer.IsEnabled && _DataLoggingTimer.IsEnabled);

            _UpdateCheckingTimer.RaiseTick();
            Assert.Contains(new KeyValuePair<string, string>("Speed", "12"), controller.Variables);

            controller.CloseProject();
            controller.ResetScrenNVariableBC();
            Assert.False(_StateSyncTimer.IsEnabled || _UpdateCheckingTimer.IsEnabled || _DataLoggingTimer.IsEnabled);
            Assert.Empty(ScreenManager.Instance.GetScreenConfiguration().ScreenCollection);
            Assert.Empty(controller.Variables);
        }

        [Fact]
        public void StateSyncSeesTheLinkStopAcceptingCommands()
        {
            ExecutorUIController controller = ExecutorUIController.Instance;
            controller.OpenProject("201", "Bottling");
            controller.InitializeCommunicationForRunMode();
            _StateSyncTimer.RaiseTick();
            Assert.True(controller.IsIfServiceConnected);
            Assert.True(controller.IsIfServiceAcceptingCommands);
            var changes = new List<string>();
            controller.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            IfServiceLink.Instance.IsAcceptingCommands = false;
            IfServiceLink.Instance.RunningTaskCount = 2;
            _StateSyncTimer.RaiseTick();

            Assert.False(controller.IsIfServiceAcceptingCommands);
            Assert.Contains("IsIfServiceAcceptingCommands", changes);
            Assert.Equal(2, ExecutorApplicationSettings.Instance.RunningTasksCount);
        }

        [Fact]
        public void DataLoggingAppendsTheVariableValues()
        {
            ExecutorUIController controller = ExecutorUIController.Instance;
            controller.OpenProject("201", "Bottling");
            controller.InitializeCommunicationForRunMode();

            _DataLoggingTimer.RaiseTick();
            IfServiceLink.Instance.WriteVariable("Speed", "14");
            _DataLoggingTimer.RaiseTick();

            string[] lines = File.ReadAllLines(ExecutorFilePathBuilder.GetExecutorSiOSDLogDataFilePath());
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" Speed=12; Pressure=3.5", lines[0]);
            Assert.EndsWith(" Speed=14; Pressure=3.5", lines[1]);
        }

        /// <summary>
        /// A timer that ticks when the test says so.
        /// </summary>
        private class ManualTimer : ITimer
        {
            public TimeSpan Interval { get; set; }
            public bool IsEnabled { get; private set; }
            public event EventHandler Tick;

            public void Start()
            {
                IsEnabled = true;
            }

            public void Stop()
            {
                IsEnabled = false;
            }

            public void RaiseTick()
            {
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
