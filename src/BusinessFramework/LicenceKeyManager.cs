using IASS.EMDP.Cryptography;

namespace EVRELIO.EXECUTOR.Subsystem.BusinessFramework
{
    /// <summary>
    /// What a registration key is made from: the IF-service alias and this device's unique id.
    /// </summary>
    public class RegistrationKeyMetadata
    {
        public string ProjectAliasName { get; set; }
        public string ProjectUniqueId { get; set; }
    }

    /// <summary>
    /// Encrypts this device's unique id and the registration-key data.
    /// </summary>
    public class LicenceKeyManager
    {
        private const string KEY_PART_1 = "ExecutorWorkspace";
        private const string KEY_PART_2 = "ProjectUniqueId";
        private const string KEY_PART_3 = "RegistrationKey";
        private static readonly LicenceKeyManager _Instance = new LicenceKeyManager();

        public static LicenceKeyManager Instance
        {
            get { return _Instance; }
        }

        public string EncrypyProjectUniqueId(string projectUniqueId)
        {
            return CryptographyHelper.Encrypt(projectUniqueId, KEY_PART_1, KEY_PART_2, KEY_PART_1);
        }

        public string DecryptProjectUniqueId(string encryptedProjectUniqueId)
        {
            return CryptographyHelper.Decrypt(encryptedProjectUniqueId, KEY_PART_1, KEY_PART_2, KEY_PART_1);
        }

        /// <summary>
        /// The key holds the alias and the unique id, encrypted together.
        /// </summary>
        public string EncryptRegistrationKeyData(RegistrationKeyMetadata registrationKeyMetadata)
        {
            string keyData = registrationKeyMetadata.ProjectAliasName + "|" + registrationKeyMetadata.ProjectUniqueId;
            return CryptographyHelper.Encrypt(keyData, KEY_PART_1, KEY_PART_3, KEY_PART_2);
        }
    }
}
