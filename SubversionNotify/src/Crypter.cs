using System;
using System.Security.Cryptography;
using System.Text;

namespace SubversionNotify
{
    /// <summary>
    /// Encrypts the credentials that the settings file holds, for this machine only.
    /// </summary>
    public static class Crypter
    {
        public static string Encrypt(string text)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(data);
        }

        public static string Decrypt(string text)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(data);
        }
    }
}
