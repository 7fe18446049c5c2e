/*
 * Keeps setup values entered by the user in one process-wide name/value store and persists it to
 * cachedInput.xml in the setup folder. Load merges the file's fields into the store and Save
 * writes the whole store back. Secured values are held encrypted both in the store and on disk,
 * and are decrypted only when read through GetSecuredFieldValue. Load and Save swallow every
 * exception, so a missing or unreadable file leaves the store as it was.
 */
using System.Collections.Specialized;

using System.Xml;
using System.IO;
using System.Management;

namespace DalleMex.Setup.PlugIn
{
    static public class CachedUserInput
    {
        /// <summary>
        /// Shared by every caller in the process. Set replaces an existing value for a name instead
        /// of adding a second one.
        /// </summary>
        static NameValueCollection cachedUserInputList = new NameValueCollection();
        static public string GetFieldValue(string fieldName)
        {
            // Returns null when the name has never been set or loaded.
            return cachedUserInputList[fieldName];
        }

        static public void SetFieldValue(string fieldName, string fieldValue)
        {
            cachedUserInputList.Set(fieldName, fieldValue);
        }

        static public string GetSecuredFieldValue(string fieldName)
        {
            string encryptedValue = cachedUserInputList[fieldName];
            // Null or empty values are returned as they are, so Decrypt is never called on them.
            if(string.IsNullOrEmpty(encryptedValue))
            {
                return encryptedValue;
            }
            return Utilities.SecurityUtilities.Decrypt(encryptedValue);
        }

        static public void SetSecuredFieldValue(string fieldName, string fieldValue)
        {
            string encryptedValue = Utilities.SecurityUtilities.Encrypt(fieldValue);
            cachedUserInputList.Set(fieldName, encryptedValue);
        }

        static public void Load()
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                // With no resolver, the cache file cannot pull in external DTDs or entities.
                xml.XmlResolver = null;
                string cachedFile = Path.Combine(PlugInContext.SetupFolder, "cachedInput.xml");
                if(!File.Exists(cachedFile))
                {
                    return;
                }
                using (StreamReader reader = new StreamReader(new FileStream(cachedFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                {
                    xml.LoadXml(reader.ReadToEnd());
                }
                XmlNodeList xnl = xml.SelectNodes(@"/fields/field");
                for (int i = 0, j = xnl.Count; i < j; i++)
                {
                    // A field without a name or value attribute throws here and ends the loop, but
                    // fields set before it stay in the store.
                    cachedUserInputList.Set(xnl[i].Attributes["name"].Value, xnl[i].Attributes["value"].Value);
                }

            }
            catch
            {
            }            
        }
        static public void Save()
        {
            try
            {
                string cachedFile = Path.Combine(PlugInContext.SetupFolder, "cachedInput.xml");
                // FileMode.Create truncates any existing file, so the file holds only what the
                // store holds now.
                using (StreamWriter sw = new StreamWriter(new FileStream(cachedFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)))
                {
                    sw.WriteLine("<?xml version='1.0' encoding='utf-8' ?>");
                    sw.WriteLine("<fields>");
                    for(int i = 0, j = cachedUserInputList.Count; i < j; i++)
                    {
                        // Attributes are written in single quotes, so Escape is needed: a value
                        // such as O'Brien is written as O&apos;Brien and reads back as O'Brien in
                        // Load.
                        sw.WriteLine(" <field name='{0}' value='{1}' />", System.Security.SecurityElement.Escape(cachedUserInputList.GetKey(i)), System.Security.SecurityElement.Escape(cachedUserInputList[i]));
                    }
                    sw.WriteLine("</fields>");
                 }
            }
            catch { }                    
        }
    }




}
