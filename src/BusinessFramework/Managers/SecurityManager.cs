using System;
using System.Collections.Generic;
using System.IO;

namespace EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers
{
    /// <summary>
    /// Holds the security agent of the executor subsystem.
    /// </summary>
    public class SecurityManager
    {
        private static readonly SecurityManager _Instance = new SecurityManager();

        public static SecurityManager Instance
        {
            get { return _Instance; }
        }

        public SecurityAgent SecurityAgent { get; private set; } = new SecurityAgent();

        /// <summary>
        /// Starts from a new agent, so a later InitializeExecutorSubsystem reads the files again.
        /// </summary>
        public void Load()
        {
            SecurityAgent = new SecurityAgent();
        }
    }

    /// <summary>
    /// Knows which privileges the executor's security configuration grants. The privileges file
    /// holds one "Name=true|false" per line; without the file the run-mode privilege is granted.
    /// </summary>
    public class SecurityAgent
    {
        public const string SWITCH_TO_RUN_MODE = "SwitchToRunMode";
        public const string SLAVE_PREPARATION = "SlavePreparation";
        private readonly Dictionary<string, bool> _Privileges = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase)
        {
            { SWITCH_TO_RUN_MODE, true }
        };

        /// <summary>
        /// Reads the privileges file; the user-session and configuration files are not kept by
        /// this executor.
        /// </summary>
        public void InitializeExecutorSubsystem(string userSessionBinaryFilePath, string securityConfigMementoBinaryFilePath,
            string executorSecurityPrivilegesFilePath)
        {
            if (File.Exists(executorSecurityPrivilegesFilePath))
            {
                _Privileges.Clear();
                foreach (string line in File.ReadAllLines(executorSecurityPrivilegesFilePath))
                {
                    string[] parts = line.Split(new[] { '=' }, 2);
                    if (parts.Length == 2 && bool.TryParse(parts[1].Trim(), out bool isGranted))
                    {
                        _Privileges[parts[0].Trim()] = isGranted;
                    }
                }
            }
            ExecutorApplicationSettings.Instance.ResetAllPrivileges();
        }

        public bool IsPrivilegeGranted(string privilegeName)
        {
            return _Privileges.TryGetValue(privilegeName, out bool isGranted) && isGranted;
        }
    }
}
