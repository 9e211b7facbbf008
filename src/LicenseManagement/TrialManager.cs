/*
 * Decides whether a time-limited trial may run, keeping the trial state as one encrypted record
 * written both to a file and to a machine-wide registry value. IsTrialValid and IsInTrialPeriod
 * first read the allowed day count from an XML settings file into the shared _TrialDays field.
 * LoadTrialData then compares the two stored copies, decrypts the record and checks its SHA-256
 * checksum. When neither copy exists a new trial starts, while a mismatch, a decryption failure or
 * a checksum difference is reported as tampered. Only IsTrialValid writes state back, moving
 * LastRunTime forward on each successful check.
 */
using IASS.EMDP.Cryptography;
using Microsoft.Win32;
using Newtonsoft.Json;
using EVRELIO.SNET.Common;
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL.LicenseManagement
{
   public class EVRELIOAdminSettings
   {
      /// <summary>
      /// The day count is stored as letters under element x, and DecryptTrialDays turns it into a
      /// number.
      /// </summary>
      [XmlElement("x")]
      public string trialDays;
   }
   public class TrialData
   {
      public DateTime InstallTime { get; set; }
      public DateTime LastRunTime { get; set; }
      public DateTime ExpiryTime { get; set; }
      /// <summary>
      /// Holds the hex SHA-256 string that ComputeChecksum builds from the three times; it is set
      /// just before saving and compared again on load.
      /// </summary>
      public string Integrety { get; set; }
   }

   public class TrialDataLoadResult
   {
      public TrialDataLoadStatus LoadStatus;
      public TrialData TrialData;
   }
   public static class TrialManager
   {
      private static readonly string _EVRELIOAdminSettingsFilePath = Utilities.ExecutorFilePathBuilder.GetEVRELIOAdminConfigFilePath();
      private static readonly string _FolderPath = Utilities.ExecutorFilePathBuilder.SecurityFolderFullPath;
      private static readonly string _FilePath = Path.Combine(_FolderPath, "SecurityContext.dat");
      private static readonly string _RegistryPath = ExecutorRegistryUtility.GetSNETFaceExecutorTrialDataRegistryPath();
      private const string _RegistryValue = "SecurityContext";

      /// <summary>
      /// Set from the settings file at the start of each public check and read by CreateNewTrial,
      /// so a new trial uses the count read in the same IsTrialValid call.
      /// </summary>
      private static int _TrialDays;

      /// <summary>
      /// Returns true on a first run after creating and saving a new trial, and for a stored trial
      /// only when the clock lies between the last recorded run and the expiry.
      /// </summary>
      public static bool IsTrialValid()
      {
         _TrialDays = GetTrialDays();
         var res = LoadTrialData();

         switch (res.LoadStatus)
         {
            case TrialDataLoadStatus.FIRST_RUN:
               return CreateNewTrial();
            case TrialDataLoadStatus.TAMPERED:
               return false;
            case TrialDataLoadStatus.VALID:
               var now = DateTime.UtcNow;
               // A current time earlier than the last saved run means the clock went backward, so
               // the trial is rejected.
               if (now < res.TrialData.LastRunTime) return false;
               if (now > res.TrialData.ExpiryTime) return false;
               // Saving the moved LastRunTime recomputes the checksum, so later checks compare
               // against this run.
               res.TrialData.LastRunTime = now;
               SaveTrialData(res.TrialData);
               return true;
            default:
               return false;
         }
      }

      /// <summary>
      /// Read-only variant that never creates or updates a trial; a first run or any non-valid load
      /// returns false, and the GROUP product version is never treated as in trial.
      /// </summary>
      public static bool IsInTrialPeriod()
      {
         _TrialDays = GetTrialDays();
         if (ExecutorRegistryUtility.GetProductVersion() == ProductVersion.GROUP)
         {
            return false;
         }
         var res = LoadTrialData();
         if (res.LoadStatus != TrialDataLoadStatus.VALID) return false;
         var trial = res.TrialData;
         var now = DateTime.UtcNow;

         if (now > trial.ExpiryTime || now < trial.LastRunTime)
            return false;

         return true;
      }

      /// <summary>
      /// Maps the ten listed letters to the digits 0 through 9; any other character counts as 0.
      /// </summary>
      private static int ConvertLetterToInt(char letter)
      {
         switch (letter)
         {
            case 'V':
               return 0;

            case 'A':
               return 1;

            case 'I':
               return 2;

            case 'B':
               return 3;

            case 'H':
               return 4;

            case 'G':
               return 5;

            case 'K':
               return 6;

            case 'W':
               return 7;

            case 'D':
               return 8;

            case 'S':
               return 9;

            default:
               return 0;
         }
      }

      /// <summary>
      /// Reads the string least significant digit first, multiplying character i by 10 to the power
      /// i; for example "AB" gives 1 + 3 * 10 = 31.
      /// </summary>
      private static int DecryptTrialDays(string trialDaysStr)
      {
         int retVal = 0;
         for (int i = 0; i < trialDaysStr.Length; i++)
         {
            int value = ConvertLetterToInt(trialDaysStr[i]);
            value = value * (int)Math.Pow(10, i);
            retVal = retVal + value;
         }
         return retVal;
      }

      /// <summary>
      /// Returns 0 when the settings file is absent or deserializes to null, so a trial created
      /// then gets an expiry equal to its creation time.
      /// </summary>
      private static int GetTrialDays()
      {
         if(!File.Exists(_EVRELIOAdminSettingsFilePath))
         {
            return 0;
         }

         XmlSerializer serializer = new XmlSerializer(typeof(EVRELIOAdminSettings));
         using (TextReader reader = new StreamReader(_EVRELIOAdminSettingsFilePath))
         {
            EVRELIOAdminSettings settings = serializer.Deserialize(reader) as EVRELIOAdminSettings;
            if (settings != null)
            {
               return DecryptTrialDays(settings.trialDays);
            }
         }
         return 0;
      }

      private static bool CreateNewTrial()
      {
         var now = DateTime.UtcNow;
         // One UtcNow value is used for all three times, so install, last run and expiry are
         // consistent.
         var trialData = new TrialData
         {
            InstallTime = now,
            LastRunTime = now,
            ExpiryTime = now.AddDays(_TrialDays)
         };
         SaveTrialData(trialData);
         return true;
      }

      /// <summary>
      /// The checksum is computed before serialization so Integrety is part of the encrypted JSON,
      /// and the same encrypted text goes to both the file and the registry, which LoadTrialData
      /// requires to match exactly.
      /// </summary>
      private static void SaveTrialData(TrialData trialData)
      {
         trialData.Integrety = ComputeChecksum(trialData);

         if (!Directory.Exists(_FolderPath))
            Directory.CreateDirectory(_FolderPath);

         string json = Newtonsoft.Json.JsonConvert.SerializeObject(trialData);
         // The key arguments are the product edition plus two fixed enum names, and Decrypt in
         // LoadTrialData is given the same three values.
         var encryptedText = CryptographyHelper.Encrypt(json, ExecutorRegistryUtility.GetProductEdition().ToString(), ProductVersion.CORPORATE.ToString(), ProductName.EXECUTOR_NET.ToString());

         File.WriteAllText(_FilePath, encryptedText);

         using (var key = Registry.LocalMachine.CreateSubKey(_RegistryPath))
         {
            key.SetValue(_RegistryValue, encryptedText, RegistryValueKind.String);
         }
      }

      /// <summary>
      /// Neither copy present is a first run; only one copy, differing copies, a null result or a
      /// checksum mismatch is tampered, and any exception, including a decryption failure, is also
      /// reported as tampered.
      /// </summary>
      private static TrialDataLoadResult LoadTrialData()
      {
         try
         {
            bool existsFile = File.Exists(_FilePath);

            using (var key = Registry.LocalMachine.OpenSubKey(_RegistryPath))
            {
               string registryValue = key?.GetValue(_RegistryValue) as string;

               if (!existsFile && registryValue == null)
                  return new TrialDataLoadResult { LoadStatus = TrialDataLoadStatus.FIRST_RUN, TrialData = null };

               // Reached only when at least one copy exists, so this catches one copy being
               // removed alone.
               if (!existsFile || registryValue == null)
                  return new TrialDataLoadResult { LoadStatus = TrialDataLoadStatus.TAMPERED, TrialData = null };

               string fileContent = File.ReadAllText(_FilePath);
               if (!string.Equals(fileContent, registryValue, StringComparison.Ordinal))
                  return new TrialDataLoadResult { LoadStatus = TrialDataLoadStatus.TAMPERED, TrialData = null };

               string json = CryptographyHelper.Decrypt(fileContent, ExecutorRegistryUtility.GetProductEdition().ToString(), ProductVersion.CORPORATE.ToString(), ProductName.EXECUTOR_NET.ToString());


               var td = Newtonsoft.Json.JsonConvert.DeserializeObject<TrialData>(json);

               if (td == null)
                  return new TrialDataLoadResult { LoadStatus = TrialDataLoadStatus.TAMPERED, TrialData = null };

               string expected = ComputeChecksum(td);
               if (!string.Equals(td.Integrety, expected, StringComparison.Ordinal))
                  return new TrialDataLoadResult { LoadStatus = TrialDataLoadStatus.TAMPERED, TrialData = null };

               return new TrialDataLoadResult { LoadStatus = TrialDataLoadStatus.VALID, TrialData = td };
            }
         }
         catch
         {
            return new TrialDataLoadResult { LoadStatus = TrialDataLoadStatus.TAMPERED, TrialData = null };
         }
      }
      /// <summary>
      /// Joins the three times at second precision with the edition and two fixed enum names,
      /// hashes the UTF-8 bytes with SHA-256 and returns uppercase hex without dashes. Times that
      /// differ only below one second give the same checksum.
      /// </summary>
      private static string ComputeChecksum(TrialData trialData)
      {
         // A fixed culture keeps the formatted times independent of the machine's regional
         // settings.
         var invariant = new CultureInfo("en-GB");
         string toHash = trialData.InstallTime.ToString("yyyy-MM-dd HH:mm:ss", invariant) +
                         trialData.LastRunTime.ToString("yyyy-MM-dd HH:mm:ss", invariant) +
                         trialData.ExpiryTime.ToString("yyyy-MM-dd HH:mm:ss", invariant) +
                         ExecutorRegistryUtility.GetProductEdition().ToString() + 
                         ProductVersion.CORPORATE.ToString() +
                         ProductName.EXECUTOR_NET.ToString();
         using (var sha = SHA256.Create())
         {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(toHash));
            return BitConverter.ToString(hash).Replace("-", "");
         }
      }
   }
}
