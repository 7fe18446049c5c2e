/*
 * Provides Windows account helpers and a symmetric string cipher. CreateIdentity and CheckIdentity
 * both call LogonUser through P/Invoke with the same logon type and provider arguments. The first
 * wraps the token in a WindowsIdentity and throws on failure, while the second only reports
 * whether logon succeeded. Encrypt and Decrypt derive the same TripleDES key from one class-level
 * string, so output of one is read back by the other only while that string stays the same.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace DalleMex.Setup.PlugIn.Utilities
{
    public class SecurityUtilities
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error return the code LogonUser set when it fails.
        /// </summary>
        [DllImport(@"advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain,
            string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport(@"kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);


        /// <summary>
        /// Creates the identity.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="userPassword">The user password.</param>
        /// <returns>WindowsIdentity</returns>
        public static WindowsIdentity CreateIdentity(string domain, string userName, string userPassword)
        {
            IntPtr token = IntPtr.Zero;
            bool logonResult = LogonUser(userName, domain, userPassword,
                3, 0, ref token);
            if (logonResult == false)
            {
                int errorCode = Marshal.GetLastWin32Error();
                // The Win32 error code is the only detail carried in the message.
                throw new Exception(string.Format("LogonUser failed [{0}]",
                    errorCode));
            }

            WindowsIdentity wid = new WindowsIdentity(token);
            // The handle is closed once the identity has been built from it, so the token does not
            // outlive this call.
            CloseHandle(token);

            return (wid);
        }

        /// <summary>
        /// Checks the identity.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="userPassword">The user password.</param>
        /// <returns>true if logon successful</returns>
        public static bool CheckIdentity(string domain, string userName, string userPassword)
        {
            try
            {
                IntPtr token = IntPtr.Zero;
                bool logonResult = LogonUser(userName, domain, userPassword, 3, 0, ref token);
                PlugInLogger.AddDebug(string.Format(@"User '{0}': {1}", userName, logonResult));
                // A failed logon can leave the token at zero, and only a non-zero handle is
                // closed.
                if (token != IntPtr.Zero)
                {
                    CloseHandle(token);
                }
                return (logonResult);
            }
            catch (EntryPointNotFoundException ex)
            {
                throw (ex);
            }
            catch
            {
                PlugInLogger.AddDebug(string.Format(@"User '{0}': false", userName));
                return (false);
            }
        }

        /// <summary>
        /// Hashed on every Encrypt and Decrypt call to form the cipher key; changing it makes
        /// strings encrypted earlier impossible to decrypt back.
        /// </summary>
        static string encryptionKey = @"ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Encrypts the specified plain text.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        /// <returns>base64 of the encrypted bytes</returns>
        public static string Encrypt(string plainText)
        {
            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();
            // MD5 yields 16 bytes, which TripleDES accepts as a two-key key.
            byte[] symmetricKey = hashProvider.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
            hashProvider.Clear();
            TripleDESCryptoServiceProvider tripleDESProvider = new TripleDESCryptoServiceProvider();
            tripleDESProvider.Key = symmetricKey;
            // ECB uses no IV, so Decrypt needs only the key. PKCS7 pads the UTF-8 bytes up to the
            // next multiple of 8, so 5 bytes encrypt to 8 and 8 bytes to 16.
            tripleDESProvider.Mode = CipherMode.ECB;
            tripleDESProvider.Padding = PaddingMode.PKCS7;
            ICryptoTransform encryptor = tripleDESProvider.CreateEncryptor();
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            byte[] encryptedData =
                encryptor.TransformFinalBlock(data, 0, data.Length);
            tripleDESProvider.Clear();
            return (Convert.ToBase64String(encryptedData, 0, encryptedData.Length));
        }

        /// <summary>
        /// Decrypts the specified base64 text.
        /// </summary>
        /// <param name="base64Text">The base64 text.</param>
        /// <returns>plain text</returns>
        public static string Decrypt(string base64Text)
        {
            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();
            byte[] symmetricKey = hashProvider.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
            hashProvider.Clear();
            TripleDESCryptoServiceProvider tripleDESProvider = new TripleDESCryptoServiceProvider();
            tripleDESProvider.Key = symmetricKey;
            tripleDESProvider.Mode = CipherMode.ECB;
            tripleDESProvider.Padding = PaddingMode.PKCS7;
            ICryptoTransform decryptor = tripleDESProvider.CreateDecryptor();
            // Input that is not valid base64 throws FormatException here; the decrypted bytes are
            // read back as UTF-8, matching Encrypt.
            byte[] data = Convert.FromBase64String(base64Text);
            byte[] decryptedData =
                decryptor.TransformFinalBlock(data, 0, data.Length);
            tripleDESProvider.Clear();
            return (Encoding.UTF8.GetString(decryptedData));
        }
    }
}
