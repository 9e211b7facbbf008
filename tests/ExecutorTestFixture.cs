using System;
using System.Collections.Generic;
using System.IO;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.EXECUTOR.Utilities;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExecutorWorkspace.Tests
{
    /// <summary>
    /// Every test runs on the data root of one test device, which is removed after the run.
    /// </summary>
    public class ExecutorTestFixture : IDisposable
    {
        public const string DEVICE_NAME = "ExecutorWorkspaceTestDevice";

        public ExecutorTestFixture()
        {
            ExecutorFilePathBuilder.Init(DEVICE_NAME);
        }

        public void Dispose()
        {
            Directory.Delete(ExecutorFilePathBuilder.DataRootPath, true);
            string executorFolderPath = Path.GetDirectoryName(ExecutorFilePathBuilder.DataRootPath);
            foreach (string folderPath in new[] { executorFolderPath, Path.GetDirectoryName(executorFolderPath) })
            {
                if (Directory.GetFileSystemEntries(folderPath).Length == 0)
                {
                    Directory.Delete(folderPath);
                }
            }
        }

        /// <summary>
        /// Writes a compiled project laid out as DESIGN.md says: Compiled Screens with
        /// ProjectInfo.json, Variables.json and one folder per screen (without elements).
        /// </summary>
        public static string WriteCompiledProject(string projectFolderPath, long projectId, string projectName,
            IDictionary<string, string> variables = null, params string[] screenNames)
        {
            string compiledScreensPath = Path.Combine(projectFolderPath, ProjectManager.COMPILED_SCREENS_FOLDER_NAME);
            Directory.CreateDirectory(compiledScreensPath);
            File.WriteAllText(Path.Combine(compiledScreensPath, ProjectManager.PROJECT_INFO_FILE_NAME),
                JsonConvert.SerializeObject(new { ProjectId = projectId, ProjectName = projectName }));
            File.WriteAllText(Path.Combine(compiledScreensPath, ProjectManager.VARIABLES_FILE_NAME),
                JsonConvert.SerializeObject(variables ?? new Dictionary<string, string>()));
            for (int i = 0; i < Math.Max(1, screenNames.Length); i++)
            {
                string screenFolderPath = Path.Combine(compiledScreensPath, "Screen" + (i + 1));
                Directory.CreateDirectory(screenFolderPath);
                File.WriteAllText(Path.Combine(screenFolderPath, ScreenManager.SCREEN_FILE_NAME), JsonConvert.SerializeObject(
                    new { ScreenId = i + 1, Name = screenNames.Length > i ? screenNames[i] : "Main", Elements = new object[0] }));
            }
            return compiledScreensPath;
        }

        public static string NewTemporaryFolder()
        {
            string folderPath = Path.Combine(Path.GetTempPath(), "ExecutorWorkspaceTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folderPath);
            return folderPath;
        }
    }

    [CollectionDefinition("Executor")]
    public class ExecutorCollection : ICollectionFixture<ExecutorTestFixture>
    {
    }

    /// <summary>
    /// Keeps one registry value of HKLM and puts it back as it was when disposed; keys that did not
    /// exist are removed again.
    /// </summary>
    public sealed class RegistryValueSnapshot : IDisposable
    {
        private readonly string _KeyPath;
        private readonly string _ValueName;
        private readonly object _Value;
        private readonly string _MissingKeyPath;

        public RegistryValueSnapshot(string keyPath, string valueName)
        {
            _KeyPath = keyPath;
            _ValueName = valueName;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                _Value = key?.GetValue(valueName);
            }
            string[] parts = keyPath.Split('\\');
            for (int i = 1; i <= parts.Length && _MissingKeyPath == null; i++)
            {
                string path = string.Join("\\", parts, 0, i);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    _MissingKeyPath = key == null ? path : null;
                }
            }
        }

        public void Dispose()
        {
            if (_MissingKeyPath != null)
            {
                Registry.LocalMachine.DeleteSubKeyTree(_MissingKeyPath, false);
                return;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_KeyPath))
            {
                if (_Value == null)
                {
                    key.DeleteValue(_ValueName, false);
                }
                else
                {
                    key.SetValue(_ValueName, _Value);
                }
            }
        }
    }
}
