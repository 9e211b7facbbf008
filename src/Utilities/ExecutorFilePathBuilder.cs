using System;
using System.Diagnostics;
using System.IO;

namespace EVRELIO.EXECUTOR.Utilities
{
    /// <summary>
    /// Every path of the executor. The data root is fixed by Init: one folder per device name under
    /// the common application data; the strings files and help ship beside the program.
    /// </summary>
    public static class ExecutorFilePathBuilder
    {
        private static string _HelpFolderPath;

        public static string DataRootPath { get; private set; }

        public static string SecurityFolderFullPath
        {
            get { return Path.Combine(DataRootPath, "Security"); }
        }

        public static void Init(string deviceName)
        {
            DataRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "EVRELIO", "Executor", string.IsNullOrEmpty(deviceName) ? "Default" : deviceName);
            Directory.CreateDirectory(DataRootPath);
        }

        public static string GetEVRELIOAdminConfigFilePath()
        {
            return Path.Combine(SecurityFolderFullPath, "EVRELIOAdminSettings.xml");
        }

        public static string GetUserSessionsBinaryFilePath()
        {
            return Path.Combine(SecurityFolderFullPath, "UserSessions.dat");
        }

        public static string GetSecurityConfigurationBinaryFilePath()
        {
            return Path.Combine(SecurityFolderFullPath, "SecurityConfiguration.dat");
        }

        public static string GetExecutorSecurityPrivilegesBinaryFilePath()
        {
            return Path.Combine(SecurityFolderFullPath, "ExecutorPrivileges.dat");
        }

        public static string GetDiagnosticLogsExecutorSubsystemFolderPath()
        {
            return Path.Combine(DataRootPath, "DiagnosticLogs", "Executor");
        }

        public static string GetExecutorLoggerConfigurationFilePath()
        {
            return Path.Combine(DataRootPath, "Configuration", "ExecutorLogger.config");
        }

        public static string GetDefaultSettingsFilePath()
        {
            return Path.Combine(DataRootPath, "Configuration", "ExecutorApplicationSettings.xml");
        }

        public static string GetExecutorSiOSDLogDataFilePath()
        {
            return Path.Combine(DataRootPath, "Logs", "SiOSDLogData.log");
        }

        public static string GetProjectsFolderPath()
        {
            return Path.Combine(DataRootPath, "Projects");
        }

        public static string GetAutoStartProjectFilePath()
        {
            return Path.Combine(DataRootPath, "Configuration", "AutoStartProject.txt");
        }

        public static string GetScreenshotFolderPath(long screenId)
        {
            return Path.Combine(DataRootPath, "Screenshots", screenId.ToString());
        }

        public static string GetLocalizationFileFullPath(string culture)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization", "Strings." + culture + ".txt");
        }

        public static void InitializeExecutorHelp()
        {
            _HelpFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help");
        }

        /// <summary>
        /// Opens the help page of a topic in the default browser.
        /// </summary>
        public static void ShowExecutorHelpTopic(string topic)
        {
            Process.Start(Path.Combine(_HelpFolderPath, topic + ".html"));
        }
    }
}
