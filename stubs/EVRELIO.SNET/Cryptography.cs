// Stand-in for the outside IASS.EMDP.Cryptography library: text encryption with three key parts.
using System;
using System.Security.Cryptography;
using System.Text;

namespace IASS.EMDP.Cryptography
{
    /// <summary>AES-256-CBC text encryption; the key is SHA-256 of k1|k2|k3, the random IV is prepended.</summary>
    public static class CryptographyHelper
    {
        private const int IvLength = 16;

        /// <summary>Encrypts the text; returns Base64 of IV + cipher bytes.</summary>
        public static string Encrypt(string text, string k1, string k2, string k3)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            using (Aes aes = CreateAes(k1, k2, k3))
            {
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[IvLength + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, IvLength);
                    Buffer.BlockCopy(cipher, 0, result, IvLength, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>Decrypts what <see cref="Encrypt"/> made; throws on bad input or wrong keys.</summary>
        public static string Decrypt(string cipherText, string k1, string k2, string k3)
        {
            if (cipherText == null)
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            byte[] data = Convert.FromBase64String(cipherText);
            if (data.Length < IvLength * 2)
            {
                throw new CryptographicException("The cipher text is too short.");
            }

            using (Aes aes = CreateAes(k1, k2, k3))
            {
                byte[] iv = new byte[IvLength];
                Buffer.BlockCopy(data, 0, iv, 0, IvLength);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, IvLength, data.Length - IvLength);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(string k1, string k2, string k3)
        {
            Aes aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(k1 + "|" + k2 + "|" + k3));
            }

            return aes;
        }
    }
}
