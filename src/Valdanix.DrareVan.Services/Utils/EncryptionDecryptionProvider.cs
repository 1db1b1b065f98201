using System;
using System.Text;

namespace Valdanix.DrareVan.Services.Utils
{
    public static class EncryptionDecryptionProvider
    {
        /// <summary>
        /// Decodes a key the licence server sends (Base64 text).
        /// </summary>
        public static string DecryptString(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
