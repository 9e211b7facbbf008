using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using EVRELIO.EXECUTOR.Subsystem.Workspace.PL;

namespace EVRELIO.EXECUTOR.Utilities
{
    /// <summary>
    /// Finds other running processes of this program and the mode each was started in.
    /// </summary>
    public static class ExecutorApplication
    {
        private const int SW_RESTORE = 9;
        private static Process _RunningInstanceInSameMode;

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr windowHandle, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr windowHandle);

        /// <summary>
        /// True when another process of the program file at this path is running.
        /// </summary>
        public static bool IsApplicationRunning(string assemblyLocation)
        {
            return GetOtherInstances(assemblyLocation).Any();
        }

        /// <summary>
        /// True when another instance was started in the mode that these arguments select. Each
        /// instance's mode is read from its own command line, so no instance has to announce it.
        /// </summary>
        public static bool IsOtherRunningApplicationInSameMode(string[] args)
        {
            string mode = GetExecutionMode(args);
            _RunningInstanceInSameMode = GetOtherInstances(Process.GetCurrentProcess().MainModule.FileName)
                .FirstOrDefault(process => GetExecutionMode(SplitCommandLine(GetCommandLine(process)).Skip(1).ToArray()) == mode);
            return _RunningInstanceInSameMode != null;
        }

        /// <summary>
        /// Brings forward the main window of the instance found by IsOtherRunningApplicationInSameMode.
        /// </summary>
        public static void SwitchToCurrentInstance()
        {
            if (_RunningInstanceInSameMode == null)
            {
                return;
            }
            IntPtr windowHandle = _RunningInstanceInSameMode.MainWindowHandle;
            if (windowHandle != IntPtr.Zero)
            {
                ShowWindowAsync(windowHandle, SW_RESTORE);
                SetForegroundWindow(windowHandle);
            }
        }

        /// <summary>
        /// The execution mode that App.ApplicationStartup ends with for these arguments: only two
        /// arguments without "auto" start the primary terminal in Simulation; every other start
        /// passes the login and runs in Run.
        /// </summary>
        private static string GetExecutionMode(string[] args)
        {
            return args.Length == 2 && !args.Contains(Constants.AUTO_START) ? "Simulation" : "Run";
        }

        /// <summary>
        /// Splits a command line into its arguments: blanks separate them, double quotes group.
        /// </summary>
        private static string[] SplitCommandLine(string commandLine)
        {
            return System.Text.RegularExpressions.Regex.Matches(commandLine ?? string.Empty, "\"([^\"]*)\"|(\\S+)")
                .Cast<System.Text.RegularExpressions.Match>()
                .Select(match => match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value)
                .ToArray();
        }

        private static Process[] GetOtherInstances(string programPath)
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName)
                .Where(process => process.Id != current.Id && string.Equals(GetFileName(process), programPath, StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }

        private static string GetFileName(Process process)
        {
            try
            {
                return process.MainModule.FileName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetCommandLine(Process process)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
            {
                foreach (ManagementBaseObject processObject in searcher.Get())
                {
                    return processObject["CommandLine"] as string;
                }
            }
            return null;
        }
    }
}
