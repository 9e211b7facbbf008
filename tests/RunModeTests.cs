/*
 * Tests the executor UI controller's run mode by replacing its state-sync, update-checking and
 * data-logging timers with manual timers, so a tick happens only when a test raises one. The
 * constructor injects these timers and subscribes the controller to them. It then writes a
 * compiled project 201 "Bottling" with two variables and two screens, and refreshes the project
 * list. Dispose closes and resets the controller, then deletes the project and the log file, so
 * each test starts from the same singleton state. The shared "Executor" collection keeps xUnit
 * from running these tests in parallel with other classes that use the same singletons.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.EXECUTOR.IFService;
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
            // Called after the three assignments, so the subscription is made with the manual
            // timers already in place.
            controller.SubscribeTimerEvents();
            // The folder name "201" matches the id the tests open. Speed=12 and Pressure=3.5 are
            // the values checked in Variables and in the log lines, and the two screen names are
            // what ScreenNames must list.
            ExecutorTestFixture.WriteCompiledProject(Path.Combine(ExecutorFilePathBuilder.GetProjectsFolderPath(), "201"), 201, "Bottling",
                new Dictionary<string, string> { { "Speed", "12" }, { "Pressure", "3.5" } }, "Overview", "Alarms");
            // Refreshed after the project is written, so the list includes project 201.
            controller.UpdateProjectList();
        }

        public void Dispose()
        {
            // Runs after every test, including tests that already closed the project, so the next
            // test finds the singleton controller closed and reset.
            ExecutorUIController.Instance.CloseProject();
            ExecutorUIController.Instance.ResetScrenNVariableBC();
            ProjectManager.Instance.DeleteProject("201");
            // Removing the log file means the data-logging test counts only the lines written by
            // its own ticks.
            File.Delete(ExecutorFilePathBuilder.GetExecutorSiOSDLogDataFilePath());
        }

        [Fact]
        public void OpenedProjectRunsItsTimersUntilClosed()
        {
            ExecutorUIController controller = ExecutorUIController.Instance;
            controller.OpenProject("201", "Bottling");
            controller.InitializeCommunicationForRunMode();

            Assert.Equal(201, ExecutorApplicationSettings.Instance.ProjectId);
            // Alarms sits at index 2 while ScreenNames lists only two names, so the screen
            // collection holds one more entry than the names the controller exposes.
            Assert.Equal("Alarms", ScreenManager.Instance.GetScreenConfiguration().ScreenCollection[2].Name);
            Assert.Equal(new[] { "Overview", "Alarms" }, controller.ScreenNames);
            // Variables are checked only after an update-checking tick, which the test expects to
            // fill them from the project's values.
            _UpdateCheckingTimer.RaiseTick();
            Assert.Contains(new KeyValuePair<string, string>("Speed", "12"), controller.Variables);

            controller.CloseProject();
            controller.ResetScrenNVariableBC();
            // These ticks after closing check that nothing is refilled: no screens, no variables
            // and no log file.
            _UpdateCheckingTimer.RaiseTick();
            _DataLoggingTimer.RaiseTick();
            Assert.Empty(ScreenManager.Instance.GetScreenConfiguration().ScreenCollection);
            Assert.Empty(controller.Variables);
            Assert.False(File.Exists(ExecutorFilePathBuilder.GetExecutorSiOSDLogDataFilePath()));
        }

        [Fact]
        public void StateSyncFollowsTheIfServiceAndConnectFindsItsRunningProject()
        {
            ExecutorUIController controller = ExecutorUIController.Instance;
            var address = new Uri(ConfigurationManager.AppSettings["IfServiceAddress"]);
            controller.OpenProject("201", "Bottling");
            controller.InitializeCommunicationForRunMode();
            // The host listens on the configured service address, so the next state-sync tick
            // reaches it; leaving the using block shuts it down before the following tick.
            using (var host = new IfServiceHost(Path.GetTempPath(), address.Host, address.Port))
            {
                host.Start();
                _StateSyncTimer.RaiseTick();
                Assert.True(controller.IsIfServiceConnected);
                Assert.True(controller.IsIfServiceAcceptingCommands);
            }
            var changes = new List<string>();
            // Subscribed after the connected state is reached, so only the changes caused by the
            // disconnect are recorded.
            controller.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            _StateSyncTimer.RaiseTick();
            Assert.False(controller.IsIfServiceConnected);
            Assert.False(controller.IsIfServiceAcceptingCommands);
            Assert.Contains("IsIfServiceAcceptingCommands", changes);

            // The not-accepting state closes the project; Connect finds the running one only while the service answers.
            controller.CloseProject();
            // With no host listening, the test expects no running project to be found.
            Assert.Null(controller.GetRunningProject());
            using (var host = new IfServiceHost(Path.GetTempPath(), address.Host, address.Port))
            {
                host.Start();
                ProjectIDNameInfo runningProject = controller.GetRunningProject();
                Assert.Equal("201", runningProject.ProjectID);
                Assert.Equal("Bottling", runningProject.ProjectName);
                Assert.True(controller.IsIfServiceAcceptingCommands);
            }
        }

        [Fact]
        public void DataLoggingAppendsTheVariableValues()
        {
            ExecutorUIController controller = ExecutorUIController.Instance;
            controller.OpenProject("201", "Bottling");
            controller.InitializeCommunicationForRunMode();

            // Two ticks are expected to append exactly two lines, each ending with the variables
            // in the order they were written to the project.
            _DataLoggingTimer.RaiseTick();
            _DataLoggingTimer.RaiseTick();

            string[] lines = File.ReadAllLines(ExecutorFilePathBuilder.GetExecutorSiOSDLogDataFilePath());
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" Speed=12; Pressure=3.5", lines[0]);
            Assert.EndsWith(" Speed=12; Pressure=3.5", lines[1]);
        }

        /// <summary>
        /// A timer that ticks when the test says so, and only while it is started.
        /// </summary>
        private class ManualTimer : ITimer
        {
            /// <summary>
            /// False until Start is called, so RaiseTick does nothing before the controller starts
            /// the timer or after it stops it.
            /// </summary>
            private bool _IsStarted;

            /// <summary>
            /// Stored but never read here; ticks come only from RaiseTick, not from elapsed time.
            /// </summary>
            public TimeSpan Interval { get; set; }
            public event EventHandler Tick;

            public void Start()
            {
                _IsStarted = true;
            }

            public void Stop()
            {
                _IsStarted = false;
            }

            public void RaiseTick()
            {
                if (_IsStarted)
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
