/*
 * Tests the trial record, which is kept twice: as a registry value under the local machine key and
 * as a SecurityContext.dat file in the security folder. The constructor saves both copies and
 * removes them, so every test starts as a first run, and Dispose puts the saved copies back. The
 * first validity check writes the same text to both places. A record that is altered, or found in
 * only one place, makes the check fail instead of starting a new trial.
 */
using System;
using System.IO;
using EVRELIO.EXECUTOR.Subsystem.Workspace.PL.LicenseManagement;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Common;
using Microsoft.Win32;
using Xunit;

namespace ExecutorWorkspace.Tests
{
    [Collection("Executor")]
    public class TrialManagerTests : IDisposable
    {
        private const string REGISTRY_VALUE = "SecurityContext";
        private readonly string _RegistryPath = ExecutorRegistryUtility.GetSNETFaceExecutorTrialDataRegistryPath();
        private readonly string _FilePath = Path.Combine(ExecutorFilePathBuilder.SecurityFolderFullPath, "SecurityContext.dat");
        private readonly RegistryValueSnapshot _RegistrySnapshot;
        private readonly byte[] _FileSnapshot;

        public TrialManagerTests()
        {
            _RegistrySnapshot = new RegistryValueSnapshot(_RegistryPath, REGISTRY_VALUE);
            // null means no file existed, so Dispose only deletes.
            _FileSnapshot = File.Exists(_FilePath) ? File.ReadAllBytes(_FilePath) : null;
            DeleteRegistryRecord();
            File.Delete(_FilePath);
        }

        public void Dispose()
        {
            _RegistrySnapshot.Dispose();
            // The test's file is deleted first, so none is left when none existed before.
            File.Delete(_FilePath);
            if (_FileSnapshot != null)
            {
                File.WriteAllBytes(_FilePath, _FileSnapshot);
            }
        }

        [Fact]
        public void FirstRunStartsATrialThatHasNoDaysWithoutAdminSettings()
        {
            Assert.False(TrialManager.IsInTrialPeriod());
            // This first call creates the record in both places.
            Assert.True(TrialManager.IsTrialValid());
            Assert.True(File.Exists(_FilePath));
            Assert.Equal(File.ReadAllText(_FilePath), ReadRegistryRecord());

            // A second check already fails, so this trial ends at once.
            Assert.False(TrialManager.IsTrialValid());
            Assert.False(TrialManager.IsInTrialPeriod());
        }

        [Fact]
        public void RecordAlteredOrHeldInOnlyOnePlaceIsRefusedInsteadOfStartingAgain()
        {
            TrialManager.IsTrialValid();
            string record = File.ReadAllText(_FilePath);

            // Replacing the last four characters alters the record, and the check refuses it.
            File.WriteAllText(_FilePath, record.Substring(0, record.Length - 4) + "AAA=");
            Assert.False(TrialManager.IsTrialValid());

            File.WriteAllText(_FilePath, record);
            // The file is intact but the registry copy is missing; this is refused too.
            DeleteRegistryRecord();
            Assert.False(TrialManager.IsTrialValid());

            File.Delete(_FilePath);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_RegistryPath))
            {
                key.SetValue(REGISTRY_VALUE, record);
            }
            Assert.False(TrialManager.IsTrialValid());
            // With only the registry copy present, the check neither passes nor writes the file
            // back.
            Assert.False(File.Exists(_FilePath));
        }

        private string ReadRegistryRecord()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_RegistryPath))
            {
                return key?.GetValue(REGISTRY_VALUE) as string;
            }
        }

        private void DeleteRegistryRecord()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_RegistryPath))
            {
                // false lets the delete go ahead without error when the value is absent.
                key.DeleteValue(REGISTRY_VALUE, false);
            }
        }
    }
}
