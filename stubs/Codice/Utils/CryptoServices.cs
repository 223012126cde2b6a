// Stand-in for Codice.Utils crypto: reversible encryption of passwords kept in configuration files.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Codice.Utils
{
    public static class CryptoServices
    {
        public static string GetEncryptedPassword(string password)
        {
            using (Aes aes = CreateAes())
            {
                byte[] plain = Encoding.UTF8.GetBytes(password);
                byte[] encrypted = aes.EncryptCbc(plain, aes.IV);
                return Convert.ToBase64String(encrypted);
            }
        }

        public static string GetDecryptedPassword(string encryptedPassword)
        {
            using (Aes aes = CreateAes())
            {
                byte[] encrypted = Convert.FromBase64String(encryptedPassword);
                return Encoding.UTF8.GetString(aes.DecryptCbc(encrypted, aes.IV));
            }
        }

        static Aes CreateAes()
        {
            Aes result = Aes.Create();
            result.Key = SHA256.HashData(Encoding.UTF8.GetBytes(KEY_SEED));
            result.IV = MD5.HashData(Encoding.UTF8.GetBytes(KEY_SEED));
            return result;
        }

        const string KEY_SEED = "gluon-client-configuration";
    }
}
