// Stand-in for the outside EVRELIO.SNET.Common library: the product enums, the registry access,
// the product key maker and the enum-to-text helper.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using EVRELIO.SNET.Localization;
using Microsoft.Win32;

namespace EVRELIO.SNET.Common
{
    /// <summary>The product editions.</summary>
    public enum ProductEdition
    {
        SCADAEDITION
    }

    /// <summary>The licence levels of the product.</summary>
    public enum ProductVersion
    {
        None,
        Trial,
        DEMO,
        PROFESSIONAL,
        CORPORATE,
        GROUP
    }

    /// <summary>The products of the family.</summary>
    public enum ProductName
    {
        ScreenViewer,
        EXECUTOR_NET,
        SiOVIEW
    }

    /// <summary>Reads and writes the installed product's values under HKLM\SOFTWARE\EVRELIO\ScreenViewer.</summary>
    public static class ExecutorRegistryUtility
    {
        /// <summary>The registry key (under HKEY_LOCAL_MACHINE) that holds the product's values.</summary>
        public const string RegistryPath = @"SOFTWARE\EVRELIO\ScreenViewer";

        /// <summary>Returns the named string value, or null when the key or the value is absent.</summary>
        public static string GetValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath))
            {
                object value = key?.GetValue(name);
                return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Writes the named string value, creating the key if needed.</summary>
        public static void SetValue(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryPath))
            {
                key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
            }
        }

        /// <summary>Returns the stored product version; <see cref="ProductVersion.None"/> when absent or not parseable.</summary>
        public static ProductVersion? GetProductVersion()
        {
            ProductVersion version;
            return TryParseName(GetValue("ProductVersion"), out version) ? version : ProductVersion.None;
        }

        /// <summary>Returns the stored product edition, or null when absent or not parseable.</summary>
        public static ProductEdition? GetProductEdition()
        {
            ProductEdition edition;
            return TryParseName(GetValue("ProductEdition"), out edition) ? edition : (ProductEdition?)null;
        }

        /// <summary>Returns the registry path of the trial data.</summary>
        public static string GetSNETFaceExecutorTrialDataRegistryPath()
        {
            return RegistryPath + @"\TrialData";
        }

        /// <summary>Parses an enum member name (exact, case-sensitive); numbers and unknown names fail.</summary>
        internal static bool TryParseName<T>(string text, out T value) where T : struct
        {
            value = default(T);
            if (text == null)
            {
                return false;
            }

            string name = text.Trim();
            if (!Enum.GetNames(typeof(T)).Contains(name))
            {
                return false;
            }

            value = (T)Enum.Parse(typeof(T), name);
            return true;
        }
    }

    /// <summary>Makes product keys.</summary>
    public static class LicenseUtility
    {
        /// <summary>
        /// Returns a deterministic key for the five inputs: SHA-256 of them joined with '|', first 20 bytes
        /// as 5 groups of 8 upper-case hex digits joined with '-'.
        /// </summary>
        public static string EncryptProductKey(string uniqueId, string productEdition, string currentVersion, string upgradeName, string upgradeVersion)
        {
            string joined = string.Join("|", uniqueId, productEdition, currentVersion, upgradeName, upgradeVersion);
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(joined));
            }

            var groups = new string[5];
            for (int i = 0; i < groups.Length; i++)
            {
                var group = new StringBuilder(8);
                for (int j = 0; j < 4; j++)
                {
                    group.Append(hash[i * 4 + j].ToString("X2", CultureInfo.InvariantCulture));
                }

                groups[i] = group.ToString();
            }

            return string.Join("-", groups);
        }
    }

    /// <summary>Small general helpers.</summary>
    public static class Utility
    {
        /// <summary>
        /// Maps each non-null value's enum name to its localized text, looked up as keyPrefix + name.
        /// </summary>
        public static Dictionary<string, string> GetEnumDictionary<T>(IEnumerable<T> values, string keyPrefix)
        {
            var result = new Dictionary<string, string>();
            if (values == null)
            {
                return result;
            }

            foreach (T value in values)
            {
                if (value == null)
                {
                    continue;
                }

                string name = value.ToString();
                result[name] = LocalizationManager.GetString((keyPrefix ?? string.Empty) + name);
            }

            return result;
        }
    }
}
