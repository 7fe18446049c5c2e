/*
 * Abstract base for setup plug-ins: subclasses supply the registry key name, setup panel and
 * install and uninstall steps, while the base decides installed state by comparing the configured
 * version with the version stored in the registry under that key. A protected helper rewrites a
 * log4net config file in place, so file appenders write into the logs folder and database
 * appenders use the chosen database.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using DalleMex.Setup.PlugIn.Utilities;

namespace DalleMex.Setup.PlugIn
{
    /// <summary>
    /// Base class for setup plug ins.
    /// </summary>
    public abstract class PlugInBase
    {
        /// <summary>
        /// Version, and so IsInstalled, read this field directly, so it must be set through the
        /// constructor or the Configuration property before either is used.
        /// </summary>
        protected PlugInConfiguration configuration;

        #region abstract members
        public abstract string RegistryKeyName { get; }
        public abstract SetupPanel SetupPanel { get; }
        public abstract bool Install();
        public abstract bool Uninstall();
        #endregion


        #region public Members
        public PlugInConfiguration Configuration
        {
            get
            {
                return this.configuration;
            }
            set
            {
                this.configuration = value;
            }
        }


        public string Version
        {
            get
            {
                return this.configuration.Version;
            }
        }


        public string InstalledVersion
        {
            get
            {
                string installedVersion = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "Version");
                if (installedVersion != null)
                {
                    return installedVersion;
                }
                // A missing registry value becomes an empty string, so callers can test it with
                // IsNullOrEmpty.
                return "";
            }
        }


        public virtual bool IsInstalled
        {
            get
            {
                // Versions are compared as exact strings: a configured "1.2" against a stored
                // "1.2.0" counts as not installed, while IsInstalledIgnoreVersion still returns
                // true.
                return !string.IsNullOrEmpty(this.InstalledVersion) && (Version == this.InstalledVersion);
            }
        }
        public virtual bool IsInstalledIgnoreVersion
        {
            get
            {
                return (!string.IsNullOrEmpty(this.InstalledVersion));
            }
        }
        #endregion public Members


        #region public/protected virtual members
        /// <summary>
        /// Leaves configuration null until the Configuration property is assigned.
        /// </summary>
        public PlugInBase()
        {
        }


        public PlugInBase(PlugInConfiguration configuration)
        {
            this.configuration = configuration;
        }


        /// <summary>
        /// Hook that runs nothing by default; subclasses override it to add steps.
        /// </summary>
        public virtual void PostInstall()
        {
        }
        #endregion public/protected virtual members


        #region protected members
        protected bool updateLog4Net(string logConfigFile)
        {
            try
            {
                if (!File.Exists(logConfigFile))
                {
                    // A missing config file counts as success, since there is nothing to rewrite.
                    return true;
                }
                XmlDocument logConfigXml = new XmlDocument();
                // With no resolver, loading does not fetch external resources such as referenced
                // DTDs.
                logConfigXml.XmlResolver = null;
                logConfigXml.Load(logConfigFile);

                // substitute log4net rolling logfiles
                XmlNodeList files = logConfigXml.SelectNodes("/log4net/appender/file/@value");
                string filename;
                // Keeps only the file name and moves it into the logs folder. For example,
                // "D:\old\app.log" becomes DallemexLogsFolder\app.log.
                for (int i = 0, j = files.Count; i < j; i++)
                {
                    filename = Path.GetFileName(files[i].Value);
                    files[i].Value = Path.Combine(PlugInContext.DallemexLogsFolder, filename);
                }

                // substitute log4net connection string
                XmlNodeList connectionStrings = logConfigXml.SelectNodes("/log4net/appender/connectionString/@value");
                // Every matching connectionString attribute gets the same string, built for the
                // entered database name.
                for (int i = 0, j = connectionStrings.Count; i < j; i++)
                {
                    // Replace the connectionstring with one for the entered database name
                    connectionStrings[i].Value = PlugInContext.SqlServer.GetConnectionString(PlugInContext.HnmiDatabaseName);
                }
                // The file is saved only after all substitutions succeed; any exception is logged
                // with the file name and message, returns false and leaves the file unsaved.
                logConfigXml.Save(logConfigFile);
                return true;
            }
            catch (Exception e)
            {
                PlugInLogger.Add("plugInBase_updateLog4Net_failure_Exception", logConfigFile,e.Message);
            }
            return false;
        }
        #endregion protected members
    }
}
