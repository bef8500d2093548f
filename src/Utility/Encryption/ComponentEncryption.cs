using System;
using System.Security.Cryptography;
using System.Text;

namespace TrackIt.Utility.Encryption
{
    public static class ComponentEncryption
    {
        /// <summary>
        /// A one-way hash of the component name, so the password is never stored.
        /// </summary>
        public static string CreateComponentPassword(string componentName)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(componentName)));
            }
        }
    }
}
