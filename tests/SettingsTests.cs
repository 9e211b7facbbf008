/*
 * Checks two settings paths against the shared executor singletons. Switching the controller
 * culture to de-DE should load the German resource file and raise CurrentCulture notifications on
 * both the controller and ExecutorApplicationSettings. The inactivity helper should still start
 * its timer at the largest hide time the settings window allows. The culture test restores the
 * previous culture in finally, so later tests in the Executor collection see the original strings.
 */
using System;
using System.Collections.Generic;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Localization;
using Xunit;

namespace ExecutorWorkspace.Tests
{
    [Collection("Executor")]
    public class SettingsTests
    {
        [Fact]
        public void CultureChangeSwitchesTheStringsAndIsRaisedOnBoth()
        {
            ExecutorUIController controller = ExecutorUIController.Instance;
            string culture = controller.CurrentCulture;
            var settingsChanges = new List<string>();
            var controllerChanges = new List<string>();
            ExecutorApplicationSettings.Instance.PropertyChanged += (sender, e) => settingsChanges.Add(e.PropertyName);
            controller.PropertyChanged += (sender, e) => controllerChanges.Add(e.PropertyName);
            try
            {
                controller.CurrentCulture = "de-DE";

                Assert.Equal(ExecutorFilePathBuilder.GetLocalizationFileFullPath("de-DE"), LocalizationManager.ResourceFile);
                Assert.Equal("Benutzername", LocalizationManager.GetString("Username"));
                Assert.Equal("de-DE", ExecutorApplicationSettings.Instance.CurrentCulture);
                Assert.Contains("CurrentCulture", settingsChanges);
                Assert.Contains("CurrentCulture", controllerChanges);
            }
            finally
            {
                controller.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TheLongestTimeoutTheSettingsWindowAcceptsStartsTheInactivityTimer()
        {
            // The constant is in minutes, so FromMinutes turns it into the TimeSpan, and the test
            // checks that this upper bound is not rejected.
            var helper = new WindowInactivityHelper { HideWinTime = TimeSpan.FromMinutes(WindowInactivityHelper.MAX_HIDE_WIN_TIME_IN_MIN) };

            helper.StartInactivityTimer();

            Assert.True(helper.IsTimerStarted);
            // Stopped so the started timer does not outlive the test.
            helper.StopInactivityTimer();
        }
    }
}
