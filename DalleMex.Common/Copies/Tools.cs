/*
 * Internal helpers: one finds the SOAP service section in a configuration file, and two others
 * convert strings to and from Base64 text through a DES transform keyed by the ASCII bytes of a
 * secret key. GetDecryptedString reverses the chain GetEncryptedString builds, and it also strips
 * the line break that encryption appends.
 */
using System;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace DalleMex.Common
{
    internal class Tools
    {
        /// <summary>
        /// Requires a non-empty path. It throws when the path is empty, when no Transmission
        /// element exists anywhere in the document, or, in soap mode, when no Soap/Service element
        /// exists. Any other mode returns null.
        /// </summary>
        public static XmlNode getServiceSection(string hnfConfigPath)
        {
            XmlNode SvcNode;
            if (hnfConfigPath != string.Empty)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(hnfConfigPath);

                XmlNode tMode = doc.SelectSingleNode("//Transmission");
                if (tMode != null)
                {
                    if (tMode.Attributes["Mode"].Value.ToLower().GetHashCode() == ("soap").GetHashCode())
                    {
                        SvcNode = doc.SelectSingleNode("//Soap/Service");
                        if (SvcNode != null)
                            return SvcNode;
                        else
                            throw new Exception("Service section not found.\r\nProcess Terminated!");
                    }
                }
                else
                    throw new Exception("Transmission mode not specified.\r\nProcess Terminated!");
            }
            else
                throw new Exception("DalleMex Configuration File not found.\r\nProcess Terminated!");

            return null;
        }

        /// <summary>
        /// Text goes through a StreamWriter, then the DES encryptor, then the Base64 transform, and
        /// ends in the MemoryStream. The result is therefore ASCII Base64 of the encrypted text
        /// plus a line break.
        /// </summary>
        public static string GetEncryptedString(string stringToEncrypt, string secretKey)
        {
            ASCIIEncoding enc = new ASCIIEncoding();
            Byte[] blockToEncrypt = enc.GetBytes(secretKey);
            Byte[] iv = { 0x15, 0x38, 0x20, 0x4A, 0xF5, 0x4C, 0xD5, 0x6A };

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            if (!des.ValidKeySize(blockToEncrypt.Length))
            {
                string newString = "";

                MemoryStream ms = new MemoryStream();
                CryptoStream b64stream = new CryptoStream(ms, new ToBase64Transform(), CryptoStreamMode.Write);
                CryptoStream encStream = new CryptoStream(b64stream, des.CreateEncryptor(blockToEncrypt, iv), CryptoStreamMode.Write);
                StreamWriter sw = new StreamWriter(encStream);
                sw.WriteLine(stringToEncrypt);
                // Closing the writer flushes through the chain, so the final DES block and Base64
                // tail are written. MemoryStream.ToArray still works after Close, so reading the
                // bytes afterwards is valid.
                sw.Close();

                encStream.Close();
                b64stream.Close();
                ms.Close();

                Byte[] outBlock = ms.ToArray();

                newString = Encoding.ASCII.GetString(outBlock);

                return newString;
            }
            else
                throw new Exception("The provided 'secretKey' is too short in size, please provide a new one!");
        }

        /// <summary>
        /// Reads in the opposite direction: ASCII bytes of the input go through the Base64 decode,
        /// then the DES decryptor, then a StreamReader.
        /// </summary>
        public static string GetDecryptedString(string encryptedString, string secretKey)
        {
            ASCIIEncoding enc = new ASCIIEncoding();
            Byte[] blockToDecrypt = enc.GetBytes(secretKey);
            Byte[] iv = { 0x15, 0x38, 0x20, 0x4A, 0xF5, 0x4C, 0xD5, 0x6A };

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            if (!des.ValidKeySize(blockToDecrypt.Length))
            {
                string newString;
                try
                {
                    MemoryStream ms = new MemoryStream(enc.GetBytes(encryptedString));
                    CryptoStream b64stream = new CryptoStream(ms, new FromBase64Transform(), CryptoStreamMode.Read);
                    CryptoStream decStream = new CryptoStream(b64stream, des.CreateDecryptor(blockToDecrypt, iv), CryptoStreamMode.Read);
                    StreamReader sr = new StreamReader(decStream);
                    string sTemp = sr.ReadToEnd();
                    sr.Close();
                    // Drops the last two characters, which is the width of the
                    // carriage-return/line-feed pair that WriteLine adds in GetEncryptedString.
                    newString = sTemp.Substring(0, sTemp.Length - 2);

                    return newString;
                }
                catch (CryptographicException)
                {
                    return "Unable to decrypt string. Reason: Invalid 'secretKey' provided!";
                }
                catch(Exception ex)
                {
                    return ex.Message + Environment.NewLine + ex.StackTrace;
                }
            }
            else
                throw new Exception("The provided 'secretKey' is too short in size, please provide a new one!");
        }
    }
}
