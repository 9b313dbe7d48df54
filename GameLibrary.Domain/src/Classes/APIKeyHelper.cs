/*
 * Reads an encrypted API key that is embedded as an assembly resource and returns it as a
 * SecureString. GetKeyFromResource decrypts the resource stream with Rijndael into a fixed 64-byte
 * buffer and decodes it as UTF-8. scrambledKey then swaps each adjacent pair of characters before
 * the text is wrapped through SecureStringHelper.
 */
using SOLRATRA.NetTools.Helpers;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace GameLibrary.Domain.Classes
{
    public static class APIKeyHelper
    {
        public static SecureString GetKeyFromResource(string resourceName)
        {
            // The same array serves as both the Rijndael key and the IV in CreateDecryptor below.
            var passwordBytes = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            var bytes = new byte[64];
            using (var objStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // If the resource name is not found, decryption is skipped and the untouched
                // 64-byte buffer is still decoded and returned.
                if (objStream != null)
                {
                    var myRijndael = new RijndaelManaged();
                    try
                    {
                        using (var objCryptoStream = new CryptoStream(objStream, myRijndael.CreateDecryptor(passwordBytes, passwordBytes), CryptoStreamMode.Read))
                        {
                            int num;
                            var num2 = 0;
                            // Bytes are read one at a time until ReadByte returns -1, and each one
                            // fills the next buffer slot.
                            while ((num = objCryptoStream.ReadByte()) != -1)
                            {
                                bytes[num2] = (byte)num;
                                num2++;
                            }
                        }
                    }
                    finally
                    {
                        // This runs in finally, so the algorithm state is cleared even when
                        // decryption or reading throws.
                        myRijndael.Clear();
                    }
                }
            }
            return scrambledKey(Encoding.UTF8.GetString(bytes, 0, bytes.Length));
        }

        /// <summary>
        /// Swaps each pair of characters and keeps a trailing odd character in place, so "abcde"
        /// becomes "badce".
        /// </summary>
        private static SecureString scrambledKey(string apiKey)
        {
            var stringBuilder = new StringBuilder();
            for (var i = 0; i < apiKey.Length; i++)
            {
                if (i % 2 == 0)
                {
                    if (i + 1 < apiKey.Length)
                    {
                        stringBuilder.Append(apiKey[i + 1]);
                    }
                    stringBuilder.Append(apiKey[i]);
                }
            }
            return SecureStringHelper.ConvertToSecureString(stringBuilder.ToString());
        }
    }
}
