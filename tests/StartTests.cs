/*
 * Checks executor start-up against process-wide singletons: the settings instance, the UI
 * controller, the licence key manager, the security manager and the licence manager. Values set on
 * the settings instance are the ones the controller loads into and saves from, so the tests read
 * results straight off it. Each test that changes shared state restores it in a finally block. The
 * "Executor" collection keeps these tests from running in parallel with the other tests in that
 * collection.
 */
using System.Collections.Generic;
using System.IO;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Common;
using EVRELIO.SNET.Framework.PL.Controller;
using IASS.EMDP.Cryptography;
using Xunit;

namespace ExecutorWorkspace.Tests
{
    [Collection("Executor")]
    public class StartTests
    {
        [Fact]
        public void SettingsFileLoadsIntoTheSettingsAndSavesBackWhereItCameFromButLeavesTheStartMode()
        {
            ExecutorApplicationSettings settings = ExecutorApplicationSettings.Instance;
            string folderPath = ExecutorTestFixture.NewTemporaryFolder();
            string settingsFilePath = Path.Combine(folderPath, "Settings.xml");
            // The original timeout and mode are kept so the finally block can put them back for
            // later tests.
            int sessionTimeout = settings.SessionTimeoutIntervalInMin;
            string executionMode = settings.ExecutionMode;
            try
            {
                // A missing file and a document whose root element is never closed both make
                // initialisation return false instead of throwing.
                Assert.False(ExecutorUIController.Instance.InitializeExecutorApplicationSettings(Path.Combine(folderPath, "Missing.xml")));
                File.WriteAllText(Path.Combine(folderPath, "Broken.xml"), "<ExecutorApplicationSettings>");
                Assert.False(ExecutorUIController.Instance.InitializeExecutorApplicationSettings(Path.Combine(folderPath, "Broken.xml")));

                settings.SessionTimeoutIntervalInMin = 7;
                settings.ExecutionMode = "Run";
                // The file now holds 7 and "Run"; the later loads read it back.
                settings.Save(settingsFilePath);
                // 9 differs from the saved 7, so a successful load is visible.
                settings.SessionTimeoutIntervalInMin = 9;
                // As ApplicationStartup does: a device name gives Simulation before the settings files load.
                settings.ExecutionMode = "Simulation";
                var changes = new List<string>();
                // Recording property names shows that loading raises PropertyChanged and does not
                // only change the stored value.
                settings.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
                Assert.True(ExecutorUIController.Instance.InitializeExecutorApplicationSettings(settingsFilePath));
                Assert.Equal(7, settings.SessionTimeoutIntervalInMin);
                Assert.Contains("SessionTimeoutIntervalInMin", changes);

                settings.SessionTimeoutIntervalInMin = 11;
                // No path is passed, yet the next load from settingsFilePath returns 11, so saving
                // goes to the file loaded last.
                ExecutorUIController.Instance.SaveExecutorAppSettingsToFile();
                // 3 is never saved, so it must be replaced by the 11 on reload.
                settings.SessionTimeoutIntervalInMin = 3;
                Assert.True(ExecutorUIController.Instance.InitializeExecutorApplicationSettings(settingsFilePath));
                Assert.Equal(11, settings.SessionTimeoutIntervalInMin);
                // The file was first saved with "Run", but loading keeps the mode set before it,
                // "Simulation".
                Assert.Equal("Simulation", settings.ExecutionMode);
            }
            finally
            {
                settings.SessionTimeoutIntervalInMin = sessionTimeout;
                settings.ExecutionMode = executionMode;
                // The folder is deleted recursively, including Broken.xml.
                Directory.Delete(folderPath, true);
            }
        }

        [Fact]
        public void GeneratedKeyHoldsTheAliasAndTheDeviceUniqueId()
        {
            // The start stores the device's id encrypted; the Generate Key window decrypts it into the key.
            string storedUniqueId = LicenceKeyManager.Instance.EncrypyProjectUniqueId("00155D012345");
            // The metadata is built from the alias and the decrypted id, as the Generate Key
            // window does.
            var registrationKeyMetadata = new RegistrationKeyMetadata
            {
                ProjectAliasName = "PlantNorth",
                ProjectUniqueId = LicenceKeyManager.Instance.DecryptProjectUniqueId(storedUniqueId)
            };

            string key = LicenceKeyManager.Instance.EncryptRegistrationKeyData(registrationKeyMetadata);

            // Neither the stored id nor the key shows its plain text.
            Assert.DoesNotContain("00155D012345", storedUniqueId);
            Assert.DoesNotContain("PlantNorth", key);
            // Decrypting with the same three strings gives the alias and the id joined by "|".
            Assert.Equal("PlantNorth|00155D012345", CryptographyHelper.Decrypt(key, "ExecutorWorkspace", "RegistrationKey", "ProjectUniqueId"));
        }

        [Fact]
        public void PrivilegesComeFromThePrivilegesFileAndResetPutsThemBack()
        {
            ExecutorApplicationSettings settings = ExecutorApplicationSettings.Instance;
            string privilegesFilePath = ExecutorFilePathBuilder.GetExecutorSecurityPrivilegesBinaryFilePath();
            try
            {
                // After initialisation the run-mode switch is granted, and ResetAllPrivileges
                // restores it after it is cleared.
                InitializeSecurity();
                Assert.True(settings.SwitchToRunModePrivilege);
                settings.SwitchToRunModePrivilege = false;
                settings.ResetAllPrivileges();
                Assert.True(settings.SwitchToRunModePrivilege);

                // The security folder may not exist yet, so it is created before the file is
                // written.
                Directory.CreateDirectory(Path.GetDirectoryName(privilegesFilePath));
                // One name=value line per privilege; one is turned off while the other stays on.
                File.WriteAllLines(privilegesFilePath, new[] { "SwitchToRunMode=false", "SlavePreparation=true" });
                InitializeSecurity();
                Assert.False(settings.SwitchToRunModePrivilege);
                Assert.True(settings.SlavePreparationPrivilege);
            }
            finally
            {
                File.Delete(privilegesFilePath);
                // Re-initialising after the delete makes the settings drop the values read from
                // the test file.
                InitializeSecurity();
            }
        }

        [Fact]
        public void NothingRegisteredFailsTheInstalledProductCheck()
        {
            // With nothing registered, validation fails and the product version is None.
            Assert.False(LicenseManager.Instance.LoadAndValidateRegistryData(ProductName.ScreenViewer));
            Assert.Equal(ProductVersion.None, ExecutorRegistryUtility.GetProductVersion());
        }

        /// <summary>
        /// Loads the security manager, then gives its agent the sessions, configuration and
        /// privileges file paths; the tests call it again after each privileges-file change so the
        /// settings take it up.
        /// </summary>
        private static void InitializeSecurity()
        {
            SecurityManager.Instance.Load();
            SecurityManager.Instance.SecurityAgent.InitializeExecutorSubsystem(ExecutorFilePathBuilder.GetUserSessionsBinaryFilePath(),
                ExecutorFilePathBuilder.GetSecurityConfigurationBinaryFilePath(),
                ExecutorFilePathBuilder.GetExecutorSecurityPrivilegesBinaryFilePath());
        }
    }
}
