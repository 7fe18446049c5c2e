using System;
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using System.Globalization;

namespace DalleMex.Setup.PlugIn
{
    /// <summary>
    /// This class represents localization strings.
    /// This class is read only.
    /// Properties and Methods in this class are all static.
    /// </summary>    
    public class Locales
	{
        #region Private Variables
        /// <summary>
        /// Folder for the application's locales
        /// </summary>
        static private string localesFolder = PlugInContext.SetupFolder;
        /// <summary>
        /// This variable returns all collection of localized texts.
        /// </summary>
        static private NameValueCollection locales = null;
        #endregion

        #region Public static void SwitchLocales(string installModeFolderName)
        /// <summary>
        /// Switch to point to plugins for a particular installation scenario
        /// </summary>
        /// <param name="installModeFolderName">Plugin folder name where locales.xml is located.</param>
        public static void SwitchLocales(string installModeFolderName) 
        {
            // For example, "Custom" makes texts load from SetupFolder\PlugIns\Custom. This folder
            // stays in use until the next switch.
            localesFolder = Path.Combine(PlugInContext.SetupFolder, string.Format(@"PlugIns\{0}", installModeFolderName));
            loadLocales();
        }
        #endregion

        #region Public static string GetText(string key)
        /// <summary>
        /// Gets the localization text associated with the specified key.
        /// </summary>
        /// <param name="key">The key whose value to get.</param>
        /// <returns>The value associated with the specified key.</returns>
        public static string GetText(string key)
        {
            if (locales == null)
            {
				loadLocales();
			}
			// Returns null when the key is not present.
			return locales[key];
        }
        /// <summary>
        /// Gets the localization text associated with the specified key.
        /// </summary>
        /// <param name="key">The key whose value to get.</param>
        /// <param name="defaultText">If the key is not found, the text will be returned default text provided.</param>
        /// <returns>The value associated with the specified key.</returns>
        public static string GetText(string key, string defaultText)
        {
            if (locales == null)
            {
                loadLocales();
            }
            string text = locales[key];
            // An empty text falls back to defaultText as well, not only a missing key.
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            return defaultText;
        }
        #endregion

        #region private static void loadLocales()
        /// <summary>
        /// Files are tried in this order: the two-letter language name (locales.de.xml), then the
        /// full culture name (locales.de-DE.xml), then locales.xml. The first file that reads
        /// completely wins. Entries set by a file that fails partway are kept, and the next file is
        /// read over them. Errors are swallowed.
        /// </summary>
        private static void loadLocales()
        {
            // The collection is replaced before any file is read. A failed load therefore leaves
            // it empty rather than null, and GetText does not retry.
            locales = new NameValueCollection();

            string localeFile = null;
            XmlDocument xml = new XmlDocument();
            // No external DTDs or entities are fetched while parsing.
            xml.XmlResolver = null;
            XmlNodeList xnl;
            string key;
            string value;

            try 
            {
                localeFile = Path.Combine(localesFolder, string.Format("locales.{0}.xml", CultureInfo.CurrentCulture.TwoLetterISOLanguageName));
                if (File.Exists(localeFile))
                {
                    #region Load using two letter ISO language name.
                    // The share flags let the file be read while other processes have it open for
                    // writing or deletion.
                    using ( StreamReader reader = new StreamReader(new FileStream(localeFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    {
                        xml.LoadXml(reader.ReadToEnd());
                    }
                    // Entries are found at any depth below the root locales element.
                    xnl = xml.SelectNodes(@"/locales//entry");
                    for (int i = 0, j = xnl.Count; i < j; i++)
                    {
                        // An entry without a key attribute throws and ends reading this file.
                        key = xnl[i].Attributes["key"].Value;
                        // InnerXml keeps markup and escapes, so nested tags and sequences such as
                        // &amp; stay in the text as written.
                        value = xnl[i].InnerXml;
                        if (value == null)
                        {
                            value =  "";
                        }
                        value = trimNewLineWhiteSpaces(value);
                        // Set overwrites the value, so a later entry with the same key wins over
                        // an earlier one.
                        locales.Set(key, value);
                    }
                    return;
                    #endregion
                }
            }
            catch {}

            try 
            {
                localeFile = Path.Combine(localesFolder, string.Format("locales.{0}.xml", CultureInfo.CurrentCulture.Name));
                if (File.Exists(localeFile))
                {
                    #region Load using culture name.
                    using (StreamReader reader = new StreamReader(new FileStream(localeFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    {
                        xml.LoadXml(reader.ReadToEnd());
                    }
                    xnl = xml.SelectNodes(@"/locales//entry");
                    for (int i = 0, j = xnl.Count; i < j; i++)
                    {
                        key = xnl[i].Attributes["key"].Value;
                        value = xnl[i].InnerXml;
                        if (value == null)
                        {
                            value = "";
                        }
                        value = trimNewLineWhiteSpaces(value);
                        locales.Set(key, value);
                    }
                    return;
                    #endregion
                }
            }
            catch { }

            try 
			{
                localeFile = Path.Combine(localesFolder, "locales.xml");
                if (File.Exists(localeFile))
                {
                    #region Load default locales.
                    using (StreamReader reader = new StreamReader(new FileStream(localeFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    {
                        xml.LoadXml(reader.ReadToEnd());
                    }
                    xnl = xml.SelectNodes(@"/locales//entry");
                    for (int i = 0, j = xnl.Count; i < j; i++)
                    {
                        key = xnl[i].Attributes["key"].Value;
                        value = xnl[i].InnerXml;
                        if (value == null)
                        {
                            value = "";
                        }
                        value = trimNewLineWhiteSpaces(value);
                        locales.Set(key, value);
                    }
                    return;
                    #endregion
                }
            }
            catch { }

        }
        #endregion

        #region private static string trimNewLineWhiteSpaces(string text)
        /// <summary>
        /// Trims the text, turns the two characters backslash and n into line breaks, and strips
        /// spaces and tabs at the start of each line. For example, "  a\n   b" becomes "a", a line
        /// break, then "b".
        /// </summary>
        private static string trimNewLineWhiteSpaces(string text)
        {
            text = text.Trim();
            text = text.Replace("\\n", Environment.NewLine);
            // Each pass removes one leading character per line, so the loop repeats until none are
            // left. Spaces are stripped before tabs, so in an indent of a tab followed by a space,
            // the space remains.
            while (text.IndexOf(Environment.NewLine + " ") > -1)
            {
                text = text.Replace(Environment.NewLine + " ", Environment.NewLine);
            }
            while (text.IndexOf(Environment.NewLine + "\t") > -1)
            {
                text = text.Replace(Environment.NewLine + "\t", Environment.NewLine);
            }
            return text;
        }
        #endregion                   
    }
}
