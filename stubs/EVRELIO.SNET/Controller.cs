// Stand-in for the outside EVRELIO.SNET.Framework.PL.Controller library: the licence data, the
// single-instance check and the inactivity log-off timer.
using System;
using System.ComponentModel;
using System.Diagnostics;
using EVRELIO.SNET.Common;
using EVRELIO.SNET.Platform.Common.Entities;
using Timer = System.Timers.Timer;

namespace EVRELIO.SNET.Framework.PL.Controller
{
    /// <summary>Holds the licence data read from the registry.</summary>
    public class LicenseManager
    {
        private LicenseManager()
        {
        }

        /// <summary>The single instance.</summary>
        public static LicenseManager Instance { get; } = new LicenseManager();

        public ProductVersion? ProductVersion { get; set; }

        public ProductName? ProductName { get; set; }

        public string ProductKey { get; set; }

        public string LicenseKey { get; set; }

        public string BuildNo { get; set; }

        public string UniqueID { get; set; }

        /// <summary>
        /// Reads the licence values from the registry into the properties; false when version, name,
        /// product key, build number or unique id is absent, or version/name is not parseable. Checks no key.
        /// </summary>
        public bool LoadAndValidateRegistryData(ProductName productName)
        {
            ProductVersion version;
            ProductName name;
            bool versionOk = ExecutorRegistryUtility.TryParseName(ExecutorRegistryUtility.GetValue("ProductVersion"), out version);
            bool nameOk = ExecutorRegistryUtility.TryParseName(ExecutorRegistryUtility.GetValue("ProductName"), out name);

            ProductVersion = versionOk ? version : (ProductVersion?)null;
            ProductName = nameOk ? name : (ProductName?)null;
            ProductKey = ExecutorRegistryUtility.GetValue("ProductKey");
            LicenseKey = ExecutorRegistryUtility.GetValue("LicenseKey");
            BuildNo = ExecutorRegistryUtility.GetValue("BuildNo");
            UniqueID = ExecutorRegistryUtility.GetValue("UniqueID");

            bool valid = versionOk && nameOk
                && !string.IsNullOrEmpty(ProductKey)
                && !string.IsNullOrEmpty(BuildNo)
                && !string.IsNullOrEmpty(UniqueID);
            PlatformDiagnosticLogger.Instance.Logger.Info(
                nameof(LicenseManager),
                "Registry data for " + productName + (valid ? " loaded." : " is missing or invalid."));
            return valid;
        }

        /// <summary>
        /// Licence-server stand-in: there is no licence server here, so this ALWAYS returns false.
        /// </summary>
        public bool ValidateRegistrationKey(string productKey, ProductVersion? version, ProductName? name, string registrationKey)
        {
            return false;
        }

        /// <summary>Writes the ProductKey registry value.</summary>
        public void UpdateProductKey(string productKey)
        {
            ExecutorRegistryUtility.SetValue("ProductKey", productKey);
        }

        /// <summary>Writes the ProductName registry value.</summary>
        public void UpdateProductName(string productName)
        {
            ExecutorRegistryUtility.SetValue("ProductName", productName);
        }

        /// <summary>Writes the ProductVersion registry value.</summary>
        public void UpdateProductVersion(string productVersion)
        {
            ExecutorRegistryUtility.SetValue("ProductVersion", productVersion);
        }

        /// <summary>Writes the LicenseKey registry value.</summary>
        public void UpdateLicenseKey(string licenseKey)
        {
            ExecutorRegistryUtility.SetValue("LicenseKey", licenseKey);
        }
    }
}

namespace EVRELIO.SNET.Framework.PL.Controller.Managers
{
    /// <summary>Application-wide checks.</summary>
    public class ApplicationManager
    {
        private ApplicationManager()
        {
        }

        /// <summary>The single instance.</summary>
        public static ApplicationManager Instance { get; } = new ApplicationManager();

        /// <summary>True when another process runs the same executable file as this one.</summary>
        public bool IsAnotherInstanceRunning
        {
            get
            {
                using (Process current = Process.GetCurrentProcess())
                {
                    string currentPath;
                    try
                    {
                        currentPath = current.MainModule.FileName;
                    }
                    catch (Win32Exception)
                    {
                        return false;
                    }

                    bool found = false;
                    foreach (Process other in Process.GetProcessesByName(current.ProcessName))
                    {
                        using (other)
                        {
                            if (found || other.Id == current.Id)
                            {
                                continue;
                            }

                            try
                            {
                                found = string.Equals(other.MainModule.FileName, currentPath, StringComparison.OrdinalIgnoreCase);
                            }
                            catch (Win32Exception)
                            {
                                // No access to that process: ignore it.
                            }
                            catch (InvalidOperationException)
                            {
                                // The process has exited: ignore it.
                            }
                            catch (NotSupportedException)
                            {
                                // Remote or otherwise unreadable process: ignore it.
                            }
                        }
                    }

                    return found;
                }
            }
        }
    }
}

namespace EVRELIO.SNET.Framework.PL.Controller.Managers.Application
{
    /// <summary>Inactivity handling of the application.</summary>
    public static class ApplicationInactivity
    {
        /// <summary>Logs the user off after a period without activity.</summary>
        public static class AutoLogOffHelper
        {
            private static readonly object _Sync = new object();
            private static Timer _Timer;

            /// <summary>Raised (on the timer thread) when the log-off time elapsed without a reset.</summary>
            public static event Action AutoLogOffEvent;

            /// <summary>The inactivity time after which the user is logged off.</summary>
            public static TimeSpan LogOffTime { get; set; }

            /// <summary>True while the countdown runs.</summary>
            public static bool IsTimerStarted { get; private set; }

            /// <summary>Starts the countdown of <see cref="LogOffTime"/>; a zero or negative time does not start.</summary>
            public static void StartInactivityTimer()
            {
                lock (_Sync)
                {
                    Restart();
                }
            }

            /// <summary>Restarts the countdown from <see cref="LogOffTime"/> if it runs.</summary>
            public static void ResetInactivityTimer()
            {
                lock (_Sync)
                {
                    if (IsTimerStarted)
                    {
                        Restart();
                    }
                }
            }

            /// <summary>Stops the countdown.</summary>
            public static void StopInactivityTimer()
            {
                lock (_Sync)
                {
                    DropTimer();
                    IsTimerStarted = false;
                }
            }

            // A new timer object each time, so that an elapse already queued from an old one is recognised and ignored.
            private static void Restart()
            {
                DropTimer();
                TimeSpan time = LogOffTime;
                if (time <= TimeSpan.Zero)
                {
                    IsTimerStarted = false;
                    return;
                }

                var newTimer = new Timer(Math.Min(time.TotalMilliseconds, int.MaxValue)) { AutoReset = false };
                newTimer.Elapsed += (sender, e) => OnElapsed(newTimer);
                _Timer = newTimer;
                IsTimerStarted = true;
                newTimer.Start();
            }

            private static void DropTimer()
            {
                if (_Timer != null)
                {
                    _Timer.Stop();
                    _Timer.Dispose();
                    _Timer = null;
                }
            }

            private static void OnElapsed(Timer elapsed)
            {
                lock (_Sync)
                {
                    if (!ReferenceEquals(elapsed, _Timer))
                    {
                        return;
                    }

                    DropTimer();
                    IsTimerStarted = false;
                }

                AutoLogOffEvent?.Invoke();
            }
        }
    }
}
