/*
 * Encrypts and decrypts strings with DES, turning UTF-16 text into Base64 ciphertext and back. The
 * key string comes from the embedded format.txt resource, which the Formatter property reads once
 * into s_formatter, unless a caller passes its own key to the two-argument overloads. Both
 * directions first call CanFormat, which inspects the entry assembly's attributes and throws
 * ArgumentException when the check fails. Ciphertext from FormatString decodes only with
 * UnFormatString under the same key string.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using Quest.Toad.SqlServer;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.Decrypt
{
    internal sealed class CryptoHelper
    {
        /// <summary>
        /// Cached key string. It stays null until the Formatter getter first runs, then holds the
        /// ASCII text of format.txt for the rest of the process.
        /// </summary>
        private static string s_formatter; 

        /// <summary>
        /// Throws ArgumentException unless the entry assembly carries an AssemblyCompanyAttribute.
        /// Both two-argument methods call it before any cryptographic work.
        /// </summary>
        private static void CanFormat()
        {
            Assembly asm = Assembly.GetEntryAssembly();
            object[] obj = asm.GetCustomAttributes(true);
            bool canCompany = false;
            bool canKey = true;
            foreach (object attr in obj)
            {
                if (attr is AssemblyCompanyAttribute)
                {
                    canCompany = true;
                    DefineFormatter2(); 
                }
                if (attr is AssemblyKeyFileAttribute)
                {
                    canKey = true; 
                }

            }

            if (!canCompany || !canKey)
                throw new ArgumentException();

        }

        private static string DefineFormatter2()
        {
            
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Quest.Toad.SqlServer.ImportRegisteredServersWizard.Decrypt.format2.txt");
            byte[] arr = new byte[stream.Length];
            stream.Read(arr, 0, (int)stream.Length);
            stream.Close();
            return System.Text.Encoding.ASCII.GetString(arr);
        }

        private static void DefineFormatter()
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Quest.Toad.SqlServer.ImportRegisteredServersWizard.Decrypt.format.txt");

            byte[] arr = new byte[stream.Length];
            
            stream.Read(arr, 0, (int)stream.Length);
            stream.Close();

            s_formatter = System.Text.Encoding.ASCII.GetString(arr);
        }


        /// <summary>
        /// Loads the key on first access. Later reads return the cached string without opening the
        /// resource again.
        /// </summary>
        internal static string Formatter
        {
            get
            {
                if (s_formatter == null)
                    DefineFormatter();
                return s_formatter;
            }
            
        }

        /// <summary>
        /// Null or empty input returns an empty string at once, so neither encryption nor the
        /// CanFormat check runs for it.
        /// </summary>
        public static string FormatString(string strString)
        {
            if (string.IsNullOrEmpty(strString))
                return string.Empty;

            return CryptoHelper.FormatString(Formatter, strString);
        }

        /// <summary>
        /// DES takes an 8-byte key, so strFormatter must be exactly 8 ASCII characters, and its
        /// bytes serve as both key and IV. The text is encoded as UTF-16, padded and encrypted,
        /// then returned as Base64. Example: "ab" gives 4 bytes, padding fills one 8-byte block,
        /// and those 8 bytes become 12 Base64 characters.
        /// </summary>
        public static string FormatString(string strFormatter, string strString)
        {
            CanFormat();
            
            string result = string.Empty;
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            provider.Key = System.Text.Encoding.ASCII.GetBytes(strFormatter);
            provider.IV = System.Text.Encoding.ASCII.GetBytes(strFormatter);
            ICryptoTransform cryptoTransform = provider.CreateEncryptor();

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);

            byte[] byteString = System.Text.Encoding.Unicode.GetBytes(strString);
            try
            {
                cryptoStream.Write(byteString, 0, byteString.Length);
            }
            catch (Exception ex)
            {
                // A write failure reaches the caller as a plain Exception that carries only the
                // original message.
                throw new Exception(ex.Message);
            }
            // Writes the final padded block. Without this call the memory stream would lack its
            // last block, and the Base64 output would be cut short.
            cryptoStream.FlushFinalBlock();
            if (memoryStream.Length == 0)
            {
                result = "";
            }
            else
            {
                byte[] resultBytes = memoryStream.ToArray();
                result = Convert.ToBase64String(resultBytes, 0, resultBytes.Length);
            }
            try
            {
                cryptoStream.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return result;
        }

        public static string UnFormatString(string strString)
        {
            if (string.IsNullOrEmpty(strString))
                return string.Empty;

            return CryptoHelper.UnFormatString(Formatter, strString);
            
        }

        /// <summary>
        /// Reverses FormatString: the Base64 text is decoded to bytes, decrypted with the same
        /// key-and-IV bytes, and read back as UTF-16. Malformed Base64 raises FormatException from
        /// Convert before the try block. A wrong key typically raises CryptographicException from
        /// FlushFinalBlock. Neither of these is wrapped.
        /// </summary>
        public static string UnFormatString(string strFormatter, string strString)
        {

            CanFormat();
            
            string result;
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            provider.Key = System.Text.Encoding.ASCII.GetBytes(strFormatter);
            provider.IV = System.Text.Encoding.ASCII.GetBytes(strFormatter);
            ICryptoTransform cryptoTransform = provider.CreateDecryptor();

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);

            char[] charString = strString.ToCharArray();
            byte[] byteString = Convert.FromBase64CharArray(charString, 0, charString.Length);

            try
            {
                cryptoStream.Write(byteString, 0, byteString.Length);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            // Decrypts the last block and strips its padding, so the memory stream holds exactly
            // the UTF-16 bytes of the original text before it is read.
            cryptoStream.FlushFinalBlock();
            System.Text.UnicodeEncoding unicode = new System.Text.UnicodeEncoding();
            result = unicode.GetString(memoryStream.ToArray());
            try
            {
                cryptoStream.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return result;
        }
    }
}
