using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography;

namespace DalleMex.Common
{
    class Tools
    {
		/// <summary>
		/// Method to obtain a DES encrypted message.
		/// </summary>
		/// <param name="StringToEncrypt">The data to encrypt using secretKey</param>
		/// <param name="SecretKey">Represents the key to be used for encryting the StringToEncrypt data</param>
		/// <returns>Encrypted StringToEncrypt data</returns>
		public static string GetEncryptedString(string stringToEncrypt, string secretKey)
		{
		    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
		    byte[] key = asciiEncoding.GetBytes(secretKey);
		    byte[] iv = {0x15, 0x38, 0x20, 0x4A, 0xF5, 0x4C, 0xD5, 0x6A};
		    DESCryptoServiceProvider cryptProvider = new DESCryptoServiceProvider();
		    if (cryptProvider.ValidKeySize(key.Length * 8))
		    {
		        MemoryStream memoryStream = new MemoryStream();
		        CryptoStream base64Stream = new CryptoStream(memoryStream, new ToBase64Transform(), CryptoStreamMode.Write);
		        CryptoStream cryptStream = new CryptoStream(base64Stream, cryptProvider.CreateEncryptor(key, iv), CryptoStreamMode.Write);
		        StreamWriter streamWriter = new StreamWriter(cryptStream);
		        streamWriter.WriteLine(stringToEncrypt);
		        streamWriter.Close();
		        cryptStream.Close();
		        base64Stream.Close();
		        memoryStream.Close();
		        return System.Text.Encoding.ASCII.GetString(memoryStream.ToArray());
		    }
		    else
		    {
		        throw new Exception("The provided 'secretKey' is too short in size, please provide a new one!");
		    }
		}

		/// <summary>
		/// Method to obtain a DES decrypted message.
		/// </summary>
		/// <param name="EncryptedString">The data to decrypt using secretKey</param>
		/// <param name="SecretKey">Represents the key to be used for decryting the EncryptedString data, it must be the same as the key used for encrypting the data.</param>
		/// <returns>Decrypted EncryptedString data</returns>
		public static string GetDecryptedString(string encryptedString, string secretKey)
		{
		    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
		    byte[] key = asciiEncoding.GetBytes(secretKey);
		    byte[] iv = {0x15, 0x38, 0x20, 0x4A, 0xF5, 0x4C, 0xD5, 0x6A};
		    DESCryptoServiceProvider cryptProvider = new DESCryptoServiceProvider();
		    if (cryptProvider.ValidKeySize(key.Length * 8))
		    {
		        try
		        {
		            MemoryStream memoryStream = new MemoryStream(asciiEncoding.GetBytes(encryptedString));
		            CryptoStream base64Stream = new CryptoStream(memoryStream, new FromBase64Transform(), CryptoStreamMode.Read);
		            CryptoStream cryptStream = new CryptoStream(base64Stream, cryptProvider.CreateDecryptor(key, iv), CryptoStreamMode.Read);
		            StreamReader streamReader = new StreamReader(cryptStream);
		            string decryptedString = streamReader.ReadToEnd();
		            streamReader.Close();
		            return decryptedString.Substring(0, decryptedString.Length - 2);
		        }
		        catch (CryptographicException)
		        {
		            return "Unable to decrypt string. Reason: Invalid 'secretKey' provided!";
		        }
		        catch (Exception exc)
		        {
		            return exc.Message + Environment.NewLine + exc.StackTrace;
		        }
		    }
		    else
		    {
		        throw new Exception("The provided 'secretKey' is too short in size, please provide a new one!");
		    }
		}

      
		/// <summary>
		/// Gets the service section of the Xml Configuration File when the transmission mode is SOAP.
		/// </summary>
		/// <param name="hnfConfigPath">The complete path of the DalleMex Configuration File stored locally.</param>
		/// <returns>The requested configuration section into an Xml Node</returns>
		/// <exception cref="System.Exception">When the path is empty, or the transmission or service section is not found.</exception>
		public static XmlNode getServiceSection(string hnfConfigPath)
		{
			XmlNode rtn = null;

			if (hnfConfigPath != string.Empty)
			{
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.Load(hnfConfigPath);

				XmlNode trNode = xmldoc.SelectSingleNode("//Transmission");
				if (trNode != null)
				{
					if (trNode.Attributes["Mode"].Value.ToLower().GetHashCode() == "soap".GetHashCode())
					{
						XmlNode serviceNode = xmldoc.SelectSingleNode("//Soap/Service");
						if (serviceNode != null)
						{
							rtn = serviceNode;
						}
						else
						{
							throw new Exception("Service section not found.\r\nProcess Terminated!");
						}
					}
				}
				else
				{
					throw new Exception("Transmission mode not specified.\r\nProcess Terminated!");
				}
			}
			else
			{
				throw new Exception("DalleMex Configuration File not found.\r\nProcess Terminated!");				
			}
			return rtn;
		}
    }
}
