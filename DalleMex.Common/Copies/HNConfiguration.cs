/*
 * Loads the XML configuration document shared by the derived configuration classes. The
 * constructor first makes sure an event log source exists in the Application log on the local
 * machine. It then looks up the file path in the app setting HNConfigurationFile and parses that
 * file into ConfigurationXmlDocument. Failures are written to the event log when one was opened,
 * and are never thrown. A derived constructor, which runs after this one, can therefore find
 * ConfigurationXmlDocument still null.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Text;
using DalleMex.Common;


namespace DalleMex.Common {
    /// <summary>
    /// Configfile Kommandozeilenoptionen
    /// </summary>
    public class HNConfiguration {
        /// <summary>
        /// XmlDocument Instanz des Konfigurationsdokuments
        /// </summary>
        protected XmlDocument ConfigurationXmlDocument;


        /// <summary>
        /// Systemeventlog Instanz
        /// </summary>
        protected EventLog SystemLog;
        
        
        /// <summary>
        /// Konstruktur
        /// </summary>
        public HNConfiguration() {
            // Starts empty so the check below can stop before any file read. A missing app setting
            // yields null, not empty, so that case reaches Read, fails there and is logged as an
            // invalid file.
            string ConfigFile = "";

            try {
                // try to create event log source
                try {
                    string EventLogName = "Application";
                    
                    string EventLogSourceName = "DalleMex";
                    
                    string MachineName = System.Environment.MachineName;

                    EventSourceCreationData sourceCreationData = new EventSourceCreationData(EventLogSourceName, EventLogName);

                    // Creates the source when it is absent. If it exists but is registered to
                    // another log, it is deleted and recreated so that entries land in the
                    // Application log.
                    if (EventLog.SourceExists(EventLogSourceName, MachineName) == false) {
                        // local source not found, create new source
                        EventLog.CreateEventSource(sourceCreationData);
                    }
                    else if (EventLogName != EventLog.LogNameFromSourceName(EventLogSourceName, MachineName)) {
                        // delete and recreate local source
                        EventLog.DeleteEventSource(EventLogSourceName, MachineName);
                        EventLog.CreateEventSource(sourceCreationData);
                    }
                    
                    // A failure anywhere in this block, for example missing rights to create a
                    // source, is swallowed by the empty catch and leaves SystemLog null; both
                    // later log writes check for that.
                    this.SystemLog = new EventLog(EventLogName, MachineName, EventLogSourceName);
                    this.SystemLog.Source = EventLogSourceName;
                }
                catch { }

                ConfigFile = System.Configuration.ConfigurationManager.AppSettings["HNConfigurationFile"];
            }
            catch {
                // Only the settings lookup can reach this catch, because the event log block has
                // its own catch.
                if (this.SystemLog != null) {
                    this.SystemLog.WriteEntry("Missing AppSetting 'HNConfigurationFile'.", EventLogEntryType.Error);
                }

                return;
            }
            
            if (ConfigFile == "") {
                return;
            }
            
            // A read or parse failure is logged and swallowed, which leaves
            // ConfigurationXmlDocument null.
            try {
                this.ConfigurationXmlDocument = Read(ConfigFile);
            }
            catch (Exception e) {
                if (this.SystemLog != null) {
                    this.SystemLog.WriteEntry("Invalid configuration file '" + ConfigFile + "'." + System.Environment.NewLine + e.Message, EventLogEntryType.Error);
                }

                return;
            }
        }


        /// <summary>
        /// Standardfunktion zum Lesen von Konfigurationsdateien
        /// </summary>
        /// <param name="configfile">Name und Pfad der Konfigurationsdatei</param>
        /// <returns>XmlDocument Instanz der Konfiguration</returns>
        private static XmlDocument Read(string configfile) {
            // Opens the file read-only while allowing other readers, decodes it as UTF-8 and
            // parses it into a new XmlDocument. Exceptions from opening or parsing propagate to
            // the caller after the streams are closed.
            XmlDocument xd = null;

            FileStream fs = null;

            TextReader tr = null;

            try {
                fs = new FileStream(
                    configfile,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read);

                tr = new StreamReader(
                    fs,
                    Encoding.UTF8,
                    false,
                    8192);

                XmlDocument xmldoc = new XmlDocument();

                // With no resolver, external DTDs and entities named in the file are not fetched.
                xmldoc.XmlResolver = null;

                xmldoc.Load(tr);

                // xd is set only after Load succeeds, so no partly loaded document is returned.
                xd = xmldoc;
            }
            finally {
                // alle Streams schliessen

                if (fs != null) {
                    fs.Close();
                }

                if (tr != null) {
                    tr.Close();
                }
            }

            return xd;
        }
    }
}
