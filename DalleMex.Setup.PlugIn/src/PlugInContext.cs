/*
 * Holds the setup plug-in's shared state as static fields: install folders, server and company
 * names, SMTP settings, service and SQL credentials, SharePoint URLs, help texts and plan options,
 * plus small helpers for sizes and embedded resources. Load reads the plugins.xml plan from
 * InstallModeFolder and then restores earlier choices. Those choices come from the product's
 * registry values when an InitialInstallDate is recorded, and from application settings otherwise;
 * LoadRegistryOnly does only this second part. Save writes the values back through
 * RegistryUtilities, encrypting passwords with SecurityUtilities and storing InstallModeFolder
 * relative to SetupFolder so a later load can rebuild it. Several URL getters and the SQL server
 * list fill themselves lazily from the registry or a scan on first read. Load, LoadRegistryOnly
 * and Save swallow every exception, so a failure keeps whatever was assigned before it.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Management;
using System.Management.Instrumentation;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Xml.Serialization;
using System.Configuration;
using System.DirectoryServices;
using System.Drawing;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using System.Security.Cryptography;
using DalleMex.Setup.PlugIn.Utilities;

namespace DalleMex.Setup.PlugIn
{
    /// <summary>
    /// Static, so every page and plug-in in the setup process reads and writes the same values.
    /// InstallModeFolder has to be set before Load is called, and SetupFolder too if the plan
    /// folder is stored relative to a folder other than the startup path.
    /// </summary>
    public static class PlugInContext
    {
        private static string rollBackInfo = null;

        public static string RollBackInfo
        {
            get { return PlugInContext.rollBackInfo; }
        }

        /// <summary>
        /// Names from the plan's globalRequirements element. Load appends to this collection
        /// without clearing it, so calling Load twice lists each name twice.
        /// </summary>
        private static StringCollection globalRequirements = new StringCollection();
        /// <summary>
        /// Defaults used when plugins.xml has no finishStartServicesVisible or
        /// finishStartServicesEnabled attribute, or when Load has not run.
        /// </summary>
        private static bool finishStartServicesVisible = true;
        private static bool finishStartServicesEnabled = false;

        /// <summary>
        /// Snapshot taken once when the class is initialized, so it keeps the state from before
        /// this run even after later registry writes. IsDalleMexInstalled below asks
        /// RegistryUtilities again on every read.
        /// </summary>
        public static bool WasDalleMexInstalled = RegistryUtilities.IsDalleMexInstalled;
        public static bool IsRemoveAllRequested = false;

        /// <summary>
        /// Each help text stays null unless Load finds an attribute of the same name on the plan's
        /// installation element, so callers must handle null.
        /// </summary>
        private static string helpRequirements = null;
        private static string helpIntroClean = null;
        private static string helpIntroDirty = null;
        private static string helpSelection = null;
        private static string helpLocation = null;
        private static string helpUserInfo = null;
        private static string helpSql = null;
        private static string helpServices = null;
        private static string helpServicesIS = null;
        private static string helpProgress = null;
        private static string helpFinishInstallSuccess = null;
        private static string helpFinishInstallFailed = null;
        private static string helpFinishModifySuccess = null;
        private static string helpFinishModifyFailed = null;
        private static string helpFinishRemoveSuccess = null;
        private static string helpFinishRemoveFailed = null;

        /// <summary>
        /// Restores earlier choices without touching plugins.xml. When the registry holds an
        /// InitialInstallDate, each non-empty registry value overwrites the current field, so
        /// defaults and anything set before the call survive for missing values. Otherwise a fixed
        /// set of application settings is copied in the same way. Unlike the restore inside Load,
        /// it does not read the ServicesSql user name and password. Any exception ends the method
        /// silently, keeping the values assigned up to that point.
        /// </summary>
        public static void LoadRegistryOnly()
        {
            try
            {
                // Save writes this value only on the first save, so its presence marks that there
                // are earlier choices to restore.
                string initalInstallDate = RegistryUtilities.GetDalleMexValue("", "InitialInstallDate");

                if (!String.IsNullOrEmpty(initalInstallDate))
                {
                    #region InstallFolder

                    string folder = RegistryUtilities.GetDalleMexValue("", "InstallFolder");

                    if (!String.IsNullOrEmpty(folder))
                    {
                        // Goes through the DallemexFolder setter so the bin, web and logs folders
                        // are recomputed from the stored root.
                        PlugInContext.DallemexFolder = folder;
                    }

                    #endregion

                    #region InstallModeFolder

                    folder = RegistryUtilities.GetDalleMexValue("", "InstallModeFolder");

                    if (!String.IsNullOrEmpty(folder))
                    {
                        PlugInContext.InstallModeFolder = folder;
                        // Save stores this folder relative to SetupFolder, so a relative value is
                        // rebuilt here. For example, "Modes\Full" with SetupFolder "C:\Setup"
                        // becomes "C:\Setup\Modes\Full"; a rooted value is used as stored.
                        if (!Path.IsPathRooted(PlugInContext.InstallModeFolder))
                        {
                            PlugInContext.InstallModeFolder = Path.Combine(PlugInContext.SetupFolder, PlugInContext.InstallModeFolder);
                        }
                    }

                    #endregion

                    #region Server name

                    String registryValue = RegistryUtilities.GetDalleMexValue("", "ServerName");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        // Assigned to the field because ServerName has no setter. Without a
                        // registry value it keeps the machine name it was initialized with.
                        PlugInContext.serverName = registryValue;
                    }

                    #endregion

                    #region Company Name

                    registryValue = RegistryUtilities.GetDalleMexValue("", "CompanyName");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.CompanyName = registryValue;
                    }

                    // Checks the current value, so a company name set before this call, or read
                    // just above, wins. Only when both are empty is the organization registered
                    // with Windows used.
                    if (String.IsNullOrEmpty(PlugInContext.CompanyName))
                    {
                        PlugInContext.CompanyName = RegistryUtilities.GetLocalMachineValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", @"RegisteredOrganization");
                    }

                    #endregion

                    #region SMTP Server Name

                    registryValue = RegistryUtilities.GetDalleMexValue("", "SmtpServerName");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.SmtpServerName = registryValue;
                    }

                    #endregion

                    #region SMTP EmailSendtoAddress

                    registryValue = RegistryUtilities.GetDalleMexValue("", "SmtpEmailSendtoAddress");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.SmtpEmailSendtoAddress = registryValue;
                    }

                    #endregion

                    #region SQL

                    registryValue = RegistryUtilities.GetDalleMexValue("", "SQLInstance");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        // Scans local instances only once; a list already filled by SqlServers or
                        // an earlier load is reused.
                        if (PlugInContext.sqlServers == null)
                        {
                            PlugInContext.sqlServers = SqlServerUtilities.ScanLocal(SqlServerUtilities.ScanModes.All);
                        }

                        for (int i = 0, n = PlugInContext.sqlServers.Count; i < n; i++)
                        {
                            // Matching is an exact, case-sensitive comparison of instance names,
                            // and the first match wins.
                            if (PlugInContext.sqlServers[i].InstanceName == registryValue)
                            {
                                PlugInContext.sqlServer = PlugInContext.sqlServers[i];
                                break;
                            }
                        }

                        // When no scanned instance matches, a server chosen earlier is kept. Only
                        // when none has been chosen is an entry built from the stored name alone,
                        // using it as both server and instance name and leaving the version empty.
                        if (PlugInContext.sqlServer == null)
                        {
                            PlugInContext.sqlServer = new SqlServerUtilities.SqlServer();
                            PlugInContext.sqlServer.ServerName = registryValue;
                            PlugInContext.sqlServer.InstanceName = registryValue;
                            PlugInContext.sqlServer.Version = "";
                        }

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SQLIntegratedSecurity");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            // Save writes "yes" or an empty string, and an empty value is skipped
                            // here. A stored empty value therefore leaves the flag as it already
                            // is instead of setting it to false.
                            PlugInContext.sqlServer.UseIntegratedSecurity = (registryValue == "yes");
                        }

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SQLUserName");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            // The user name and password are restored independently; an empty
                            // stored value leaves the server's current one in place.
                            PlugInContext.sqlServer.UserName = registryValue;
                        }

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SQLUserPassword");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            // The stored value is the ciphertext Save produced with
                            // SecurityUtilities.Encrypt, so it is decrypted before use.
                            PlugInContext.sqlServer.UserPassword = SecurityUtilities.Decrypt(registryValue);
                        }
                    }

                    #endregion

                    #region Services

                    registryValue = RegistryUtilities.GetDalleMexValue("", "ServicesDefaultUserName");

                    // The password is only read when a user name is stored with it.
                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.servicesDefaultUserName = registryValue;

                        registryValue = RegistryUtilities.GetDalleMexValue("", "ServicesDefaultUserPassword");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.servicesDefaultUserPassword = SecurityUtilities.Decrypt(registryValue);
                        }
                    }

                    if (String.IsNullOrEmpty(PlugInContext.servicesDefaultUserName))
                    {
                        try
                        {
                            PlugInContext.servicesDefaultUserName = WindowsIdentity.GetCurrent().Name;
                        }
                        catch
                        {

                        }
                    }

                    // Drops a leading "MACHINE\" so local accounts are kept as bare names. With
                    // machine name SRV01, "SRV01\svc" becomes "svc" while "CORP\svc" stays
                    // unchanged. The prefix test is case-sensitive.
                    if (PlugInContext.servicesDefaultUserName.StartsWith(String.Concat(System.Environment.MachineName, "\\")))
                    {
                        PlugInContext.servicesDefaultUserName = PlugInContext.servicesDefaultUserName.Substring(String.Concat(System.Environment.MachineName, "\\").Length);
                    }

                    #endregion

                    #region SharePoint

                    // SharePoint and page URLs are set on the fields directly. When a field is
                    // empty, the matching getter would otherwise read the same registry value
                    // lazily.
                    registryValue = RegistryUtilities.GetDalleMexValue("", "SPWSPSiteUrl");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.spWSPSiteUrl = registryValue;
                    }

                    registryValue = RegistryUtilities.GetDalleMexValue("", "SPAuthoringSiteUrl");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.spAuthoringSiteUrl = registryValue;
                    }

                    registryValue = RegistryUtilities.GetDalleMexValue("", "SPAuthoringSiteLibraryUrl");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.spAuthoringSiteLibraryUrl = registryValue;
                    }

                    registryValue = RegistryUtilities.GetDalleMexValue("", "SPPublishingSiteUrl");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.spPublishingSiteUrl = registryValue;
                    }

                    registryValue = RegistryUtilities.GetDalleMexValue("", "SPPublishingSiteLibraryUrl");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.spPublishingSiteLibraryUrl = registryValue;
                    }


                    registryValue = RegistryUtilities.GetDalleMexValue("", "FinishPageUrl");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.finishPageUrl = registryValue;
                    }
                    registryValue = RegistryUtilities.GetDalleMexValue("", "HelpPageUrl");

                    if (!String.IsNullOrEmpty(registryValue))
                    {
                        PlugInContext.helpPageUrl = registryValue;
                    }



                    #endregion
                }
                else
                {
                    #region Application settings

                    // Without an InitialInstallDate, the defaults come from the application
                    // configuration file. Each value is copied only when non-empty, and passwords
                    // are taken as written, with no decryption.
                    string setting = ConfigurationManager.AppSettings["InstallFolder"];

                    if (!String.IsNullOrEmpty(setting))
                    {
                        PlugInContext.DallemexFolder = setting;
                    }

                    setting = ConfigurationManager.AppSettings["CompanyName"];

                    if (!String.IsNullOrEmpty(setting))
                    {
                        PlugInContext.CompanyName = setting;
                    }

                    setting = ConfigurationManager.AppSettings["SmtpServerName"];

                    if (!String.IsNullOrEmpty(setting))
                    {
                        PlugInContext.SmtpServerName = setting;
                    }

                    setting = ConfigurationManager.AppSettings["SmtpEmailSendtoAddress"];

                    if (!String.IsNullOrEmpty(setting))
                    {
                        PlugInContext.SmtpEmailSendtoAddress = setting;
                    }

                    setting = ConfigurationManager.AppSettings["ServicesDefaultUserName"];

                    if (!String.IsNullOrEmpty(setting))
                    {
                        PlugInContext.ServicesDefaultUserName = setting;
                    }

                    setting = ConfigurationManager.AppSettings["ServicesDefaultUserPassword"];

                    if (!String.IsNullOrEmpty(setting))
                    {
                        PlugInContext.ServicesDefaultUserPassword = setting;
                    }

                    #endregion
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the plan file, then restores stored choices. The plan's installation element
        /// supplies help texts, the start-services flags, the two database names, the manual SQL
        /// server option and the global requirement names. Afterwards the same registry or
        /// application-settings restore as LoadRegistryOnly runs, with the ServicesSql user name
        /// and password added. None of the restore steps reads the plan values. Any exception ends
        /// the method silently.
        /// </summary>
        public static void Load()
        {
            try
            {
                XmlDocument planDocument = new XmlDocument();
                // InstallModeFolder must be set first: Path.Combine throws on a null folder, and
                // the outer catch then ends Load with nothing read.
                string planFilePath = Path.Combine(PlugInContext.installModeFolder, "plugins.xml");

                if (!File.Exists(planFilePath))
                {
                    // Returning here also skips the registry restore below, so without a plan file
                    // only LoadRegistryOnly brings back stored values.
                    return;
                }

                // Sharing Read, Write and Delete lets the open succeed while another process holds
                // the file for writing or deletion. The whole text is read, the stream is closed,
                // and only then is the text parsed.
                using (StreamReader planReader = new StreamReader(new FileStream(planFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)))
                {
                    planDocument.LoadXml(planReader.ReadToEnd());
                }

                // The root element must be named installation. Otherwise the node is null, the
                // first attribute access throws, and the outer catch ends Load before any plan or
                // registry value is read.
                XmlNode installationNode = planDocument.SelectSingleNode("/installation");

                // Each attribute is copied only when present, so a missing one keeps its earlier
                // value, which for help texts is null.
                if (installationNode.Attributes["helpRequirements"] != null)
                {
                    PlugInContext.helpRequirements = installationNode.Attributes["helpRequirements"].Value;
                }
                if (installationNode.Attributes["helpIntroClean"] != null)
                {
                    PlugInContext.helpIntroClean = installationNode.Attributes["helpIntroClean"].Value;
                }
                if (installationNode.Attributes["helpIntroDirty"] != null)
                {
                    PlugInContext.helpIntroDirty = installationNode.Attributes["helpIntroDirty"].Value;
                }
                if (installationNode.Attributes["helpSelection"] != null)
                {
                    PlugInContext.helpSelection = installationNode.Attributes["helpSelection"].Value;
                }
                if (installationNode.Attributes["helpLocation"] != null)
                {
                    PlugInContext.helpLocation = installationNode.Attributes["helpLocation"].Value;
                }
                if (installationNode.Attributes["helpUserInfo"] != null)
                {
                    PlugInContext.helpUserInfo = installationNode.Attributes["helpUserInfo"].Value;
                }
                if (installationNode.Attributes["helpSql"] != null)
                {
                    PlugInContext.helpSql = installationNode.Attributes["helpSql"].Value;
                }
                if (installationNode.Attributes["helpServices"] != null)
                {
                    PlugInContext.helpServices = installationNode.Attributes["helpServices"].Value;
                }
                if (installationNode.Attributes["helpServicesIS"] != null)
                {
                    PlugInContext.helpServicesIS = installationNode.Attributes["helpServicesIS"].Value;
                }
                if (installationNode.Attributes["helpProgress"] != null)
                {
                    PlugInContext.helpProgress = installationNode.Attributes["helpProgress"].Value;
                }
                if (installationNode.Attributes["helpFinishInstallSuccess"] != null)
                {
                    PlugInContext.helpFinishInstallSuccess = installationNode.Attributes["helpFinishInstallSuccess"].Value;
                }
                if (installationNode.Attributes["helpFinishInstallFailed"] != null)
                {
                    PlugInContext.helpFinishInstallFailed = installationNode.Attributes["helpFinishInstallFailed"].Value;
                }
                if (installationNode.Attributes["helpFinishModifySuccess"] != null)
                {
                    PlugInContext.helpFinishModifySuccess = installationNode.Attributes["helpFinishModifySuccess"].Value;
                }
                if (installationNode.Attributes["helpFinishModifyFailed"] != null)
                {
                    PlugInContext.helpFinishModifyFailed = installationNode.Attributes["helpFinishModifyFailed"].Value;
                }
                if (installationNode.Attributes["helpFinishRemoveSuccess"] != null)
                {
                    PlugInContext.helpFinishRemoveSuccess = installationNode.Attributes["helpFinishRemoveSuccess"].Value;
                }
                if (installationNode.Attributes["helpFinishRemoveFailed"] != null)
                {
                    PlugInContext.helpFinishRemoveFailed = installationNode.Attributes["helpFinishRemoveFailed"].Value;
                }

                if (installationNode.Attributes["finishStartServicesVisible"] != null)
                {
                    // Only the exact text "no" hides the option; any other value, including "No",
                    // leaves it visible.
                    PlugInContext.finishStartServicesVisible = (installationNode.Attributes["finishStartServicesVisible"].Value != "no");
                }
                if (installationNode.Attributes["finishStartServicesEnabled"] != null)
                {
                    // Only the exact text "yes" enables it; "Yes", "true" or anything else sets it
                    // to false.
                    PlugInContext.finishStartServicesEnabled = (installationNode.Attributes["finishStartServicesEnabled"].Value == "yes");
                }
                if (installationNode.Attributes["hnmiDatabaseName"] != null)
                {
                    // An empty attribute is accepted here, but the HnmiDatabaseName getter then
                    // restores "HNMI". The same holds for the HNHDS name below.
                    PlugInContext.hnmiDatabaseName = installationNode.Attributes["hnmiDatabaseName"].Value;
                }
                if (installationNode.Attributes["hnhdsDatabaseName"] != null)
                {
                    PlugInContext.hnhdsDatabaseName = installationNode.Attributes["hnhdsDatabaseName"].Value;
                }

                if (installationNode.Attributes["allowManuallyEnteredSqlServer"] != null)
                {
                    // Follows the same exact-"yes" rule as finishStartServicesEnabled.
                    PlugInContext.allowManuallyEnteredSqlServer = (installationNode.Attributes["allowManuallyEnteredSqlServer"].Value == "yes");
                }

                // The XPath selects the name attribute nodes themselves, so Value is each
                // requirement's name, in document order.
                XmlNodeList listRequirements = planDocument.SelectNodes("/installation/globalRequirements/requirement/@name");
                for (int i = 0, n = listRequirements.Count; i < n; i++)
                {
                    PlugInContext.globalRequirements.Add(listRequirements[i].Value);
                }


                #region Registry values
                {
                    // From here on the steps match LoadRegistryOnly, with the ServicesSql
                    // credentials and their application settings added.
                    string initalInstallDate = RegistryUtilities.GetDalleMexValue("", "InitialInstallDate");

                    if (!String.IsNullOrEmpty(initalInstallDate))
                    {
                        #region InstallFolder

                        string folder = RegistryUtilities.GetDalleMexValue("", "InstallFolder");

                        if (!String.IsNullOrEmpty(folder))
                        {
                            PlugInContext.DallemexFolder = folder;
                        }

                        #endregion

                        #region InstallModeFolder

                        folder = RegistryUtilities.GetDalleMexValue("", "InstallModeFolder");

                        if (!String.IsNullOrEmpty(folder))
                        {
                            PlugInContext.InstallModeFolder = folder;
                            if (!Path.IsPathRooted(PlugInContext.InstallModeFolder))
                            {
                                PlugInContext.InstallModeFolder = Path.Combine(PlugInContext.SetupFolder, PlugInContext.InstallModeFolder);
                            }
                        }

                        #endregion

                        #region Server name

                        String registryValue = RegistryUtilities.GetDalleMexValue("", "ServerName");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.serverName = registryValue;
                        }

                        #endregion

                        #region Company Name

                        registryValue = RegistryUtilities.GetDalleMexValue("", "CompanyName");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.CompanyName = registryValue;
                        }

                        if (String.IsNullOrEmpty(PlugInContext.CompanyName))
                        {
                            PlugInContext.CompanyName = RegistryUtilities.GetLocalMachineValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", @"RegisteredOrganization");
                        }

                        #endregion


                        #region SMTP Server Name

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SmtpServerName");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.SmtpServerName = registryValue;
                        }

                        #endregion

                        #region SMTP EmailSendtoAddress

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SmtpEmailSendtoAddress");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.SmtpEmailSendtoAddress = registryValue;
                        }

                        #endregion

                        #region SQL

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SQLInstance");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            if (PlugInContext.sqlServers == null)
                            {
                                PlugInContext.sqlServers = SqlServerUtilities.ScanLocal(SqlServerUtilities.ScanModes.All);
                            }

                            for (int i = 0, n = PlugInContext.sqlServers.Count; i < n; i++)
                            {
                                if (PlugInContext.sqlServers[i].InstanceName == registryValue)
                                {
                                    PlugInContext.sqlServer = PlugInContext.sqlServers[i];
                                    break;
                                }
                            }

                            if (PlugInContext.sqlServer == null)
                            {
                                PlugInContext.sqlServer = new SqlServerUtilities.SqlServer();
                                PlugInContext.sqlServer.ServerName = registryValue;
                                PlugInContext.sqlServer.InstanceName = registryValue;
                                PlugInContext.sqlServer.Version = "";
                            }

                            registryValue = RegistryUtilities.GetDalleMexValue("", "SQLIntegratedSecurity");

                            if (!String.IsNullOrEmpty(registryValue))
                            {
                                PlugInContext.sqlServer.UseIntegratedSecurity = (registryValue == "yes");
                            }

                            registryValue = RegistryUtilities.GetDalleMexValue("", "SQLUserName");

                            if (!String.IsNullOrEmpty(registryValue))
                            {
                                PlugInContext.sqlServer.UserName = registryValue;
                            }

                            registryValue = RegistryUtilities.GetDalleMexValue("", "SQLUserPassword");

                            if (!String.IsNullOrEmpty(registryValue))
                            {
                                PlugInContext.sqlServer.UserPassword = SecurityUtilities.Decrypt(registryValue);
                            }
                        }

                        #endregion

                        #region Services

                        registryValue = RegistryUtilities.GetDalleMexValue("", "ServicesDefaultUserName");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.servicesDefaultUserName = registryValue;

                            registryValue = RegistryUtilities.GetDalleMexValue("", "ServicesDefaultUserPassword");

                            if (!String.IsNullOrEmpty(registryValue))
                            {
                                PlugInContext.servicesDefaultUserPassword = SecurityUtilities.Decrypt(registryValue);
                            }
                        }

                        if (String.IsNullOrEmpty(PlugInContext.servicesDefaultUserName))
                        {
                            try
                            {
                                PlugInContext.servicesDefaultUserName = WindowsIdentity.GetCurrent().Name;
                            }
                            catch
                            {

                            }
                        }

                        if (PlugInContext.servicesDefaultUserName.StartsWith(String.Concat(System.Environment.MachineName, "\\")))
                        {
                            PlugInContext.servicesDefaultUserName = PlugInContext.servicesDefaultUserName.Substring(String.Concat(System.Environment.MachineName, "\\").Length);
                        }


                        // Service SQL credentials follow the same pattern as the default service
                        // account: the password is read only when a user name is stored, and it is
                        // decrypted.
                        registryValue = RegistryUtilities.GetDalleMexValue("", "ServicesSqlUserName");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.servicesSqlUserName = registryValue;

                            registryValue = RegistryUtilities.GetDalleMexValue("", "ServicesSqlUserPassword");

                            if (!String.IsNullOrEmpty(registryValue))
                            {
                                PlugInContext.servicesSqlUserPassword = SecurityUtilities.Decrypt(registryValue);
                            }
                        }

                        #endregion


                        #region SharePoint

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SPWSPSiteUrl");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.spWSPSiteUrl = registryValue;
                        }

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SPAuthoringSiteUrl");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.spAuthoringSiteUrl = registryValue;
                        }

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SPAuthoringSiteLibraryUrl");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.spAuthoringSiteLibraryUrl = registryValue;
                        }

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SPPublishingSiteUrl");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.spPublishingSiteUrl = registryValue;
                        }

                        registryValue = RegistryUtilities.GetDalleMexValue("", "SPPublishingSiteLibraryUrl");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.spPublishingSiteLibraryUrl = registryValue;
                        }


                        registryValue = RegistryUtilities.GetDalleMexValue("", "FinishPageUrl");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.finishPageUrl = registryValue;
                        }
                        registryValue = RegistryUtilities.GetDalleMexValue("", "HelpPageUrl");

                        if (!String.IsNullOrEmpty(registryValue))
                        {
                            PlugInContext.helpPageUrl = registryValue;
                        }



                        #endregion


                    }
                    else
                    {
                        #region Application settings

                        // Application-settings fallback, used when nothing has been saved in the
                        // registry yet. Values are copied only when non-empty.
                        string setting = ConfigurationManager.AppSettings["InstallFolder"];

                        if (!String.IsNullOrEmpty(setting))
                        {
                            PlugInContext.DallemexFolder = setting;
                        }

                        setting = ConfigurationManager.AppSettings["CompanyName"];

                        if (!String.IsNullOrEmpty(setting))
                        {
                            PlugInContext.CompanyName = setting;
                        }

                        setting = ConfigurationManager.AppSettings["SmtpServerName"];

                        if (!String.IsNullOrEmpty(setting))
                        {
                            PlugInContext.SmtpServerName = setting;
                        }

                        setting = ConfigurationManager.AppSettings["SmtpEmailSendtoAddress"];

                        if (!String.IsNullOrEmpty(setting))
                        {
                            PlugInContext.SmtpEmailSendtoAddress = setting;
                        }

                        setting = ConfigurationManager.AppSettings["ServicesDefaultUserName"];

                        if (!String.IsNullOrEmpty(setting))
                        {
                            PlugInContext.ServicesDefaultUserName = setting;
                        }

                        setting = ConfigurationManager.AppSettings["ServicesDefaultUserPassword"];

                        if (!String.IsNullOrEmpty(setting))
                        {
                            PlugInContext.ServicesDefaultUserPassword = setting;
                        }

                        // These two settings are read only here, not by LoadRegistryOnly, and the
                        // passwords are used as written.
                        setting = ConfigurationManager.AppSettings["ServicesSqlUserName"];

                        if (!String.IsNullOrEmpty(setting))
                        {
                            PlugInContext.ServicesSqlUserName = setting;
                        }

                        setting = ConfigurationManager.AppSettings["ServicesSqlUserPassword"];

                        if (!String.IsNullOrEmpty(setting))
                        {
                            PlugInContext.ServicesSqlUserPassword = setting;
                        }

                        #endregion
                    }
                }
                #endregion
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the current values to the product's registry key so a later Load or
        /// LoadRegistryOnly can restore them. Values are written on each call, including empty
        /// strings, and passwords go through SecurityUtilities.Encrypt. Any exception ends the
        /// method silently, leaving the values already written in place.
        /// </summary>
        public static void Save()
        {
            try
            {
                string initalInstallDate = RegistryUtilities.GetDalleMexValue("", "InitialInstallDate");

                // The first save records the date in the current culture's short date format.
                // Later saves keep it, and its presence is what switches both load methods to
                // reading the registry.
                if (String.IsNullOrEmpty(initalInstallDate))
                {
                    RegistryUtilities.SetDalleMexValue("", "InitialInstallDate", DateTime.Now.ToShortDateString());
                }

                RegistryUtilities.SetDalleMexValue("", "InstallFolder", PlugInContext.DallemexFolder);

                string modeFolder = PlugInContext.InstallModeFolder;
                if (!String.IsNullOrEmpty(modeFolder))
                {
                    // Stores the path relative to SetupFolder by cutting off SetupFolder's length
                    // and the separator after it. With SetupFolder "C:\Setup",
                    // "C:\Setup\Modes\Full" is written as "Modes\Full". The folder is expected to
                    // lie under SetupFolder, and the load methods rely on this when combining the
                    // path back.
                    modeFolder = modeFolder.Substring(PlugInContext.SetupFolder.Length).TrimStart(Path.DirectorySeparatorChar);
                }
                RegistryUtilities.SetDalleMexValue("", "InstallModeFolder", modeFolder);

                RegistryUtilities.SetDalleMexValue("", "ServerName", PlugInContext.ServerName);
                RegistryUtilities.SetDalleMexValue("", "CompanyName", PlugInContext.CompanyName);
                RegistryUtilities.SetDalleMexValue("", "SmtpServerName", PlugInContext.SmtpServerName);
                RegistryUtilities.SetDalleMexValue("", "SmtpEmailSendtoAddress", PlugInContext.SmtpEmailSendtoAddress);

                // Uses the field rather than the SqlServer property, so saving never starts a
                // server scan. With no server chosen, the SQL values already in the registry are
                // left as they are.
                if (sqlServer != null)
                {
                    RegistryUtilities.SetDalleMexValue("", "SQLInstance", sqlServer.InstanceName);
                    // Written as "yes" or an empty string, which the load methods read back as
                    // true or as "leave unchanged".
                    RegistryUtilities.SetDalleMexValue("", "SQLIntegratedSecurity", (sqlServer.UseIntegratedSecurity) ? "yes" : "");
                    RegistryUtilities.SetDalleMexValue("", "SQLUserName", sqlServer.UserName);
                    RegistryUtilities.SetDalleMexValue("", "SQLUserPassword", SecurityUtilities.Encrypt(sqlServer.UserPassword));

                }

                // The name may have had its "MACHINE\" prefix removed during load and is saved in
                // that form.
                RegistryUtilities.SetDalleMexValue("", "ServicesDefaultUserName", PlugInContext.servicesDefaultUserName);
                RegistryUtilities.SetDalleMexValue("", "ServicesDefaultUserPassword", SecurityUtilities.Encrypt(PlugInContext.servicesDefaultUserPassword));

                RegistryUtilities.SetDalleMexValue("", "ServicesSqlUserName", PlugInContext.servicesSqlUserName);
                RegistryUtilities.SetDalleMexValue("", "ServicesSqlUserPassword", SecurityUtilities.Encrypt(PlugInContext.servicesSqlUserPassword));


              


                // These URLs are saved from the fields directly, except the last. That one goes
                // through its getter, so when the field is empty it writes back the value already
                // in the registry.
                RegistryUtilities.SetDalleMexValue("", "SPWSPSiteUrl", spWSPSiteUrl);
                RegistryUtilities.SetDalleMexValue("", "SPAuthoringSiteUrl", spAuthoringSiteUrl);
                RegistryUtilities.SetDalleMexValue("", "SPAuthoringSiteLibraryUrl", spAuthoringSiteLibraryUrl);
                RegistryUtilities.SetDalleMexValue("", "SPPublishingSiteUrl", spPublishingSiteUrl);
                RegistryUtilities.SetDalleMexValue("", "SPPublishingSiteLibraryUrl", PlugInContext.SPPublishingSiteLibraryUrl);

                RegistryUtilities.SetDalleMexValue("", "FinishPageUrl", finishPageUrl);
                RegistryUtilities.SetDalleMexValue("", "HelpPageUrl", helpPageUrl);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the live collection, so additions by callers or by a second Load are visible to
        /// everyone.
        /// </summary>
        public static StringCollection GlobalRequirements
        {
            get { return PlugInContext.globalRequirements; }
        }

        public static bool FinishStartServicesVisible
        {
            get { return PlugInContext.finishStartServicesVisible; }
        }

        public static bool FinishStartServicesEnabled
        {
            get { return PlugInContext.finishStartServicesEnabled; }
        }

        /// <summary>
        /// Determines whether setup is starting from the context of an DalleMex-installed environment.
        /// </summary>
        public static bool IsDalleMexInstalled
        {
            get { return DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.IsDalleMexInstalled; }
        }

        /// <summary>
        /// Determines whether DalleMex has a sql server configured.
        /// </summary>
        public static bool IsDalleMexSqlConfigured
        {
            // Reads the registry on each call and ignores the in-memory server choice, so it
            // reports only what has been saved.
            get { return !String.IsNullOrEmpty((DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SQLInstance"))); }
        }

        /// <summary>
        /// These getters return null when plugins.xml had no matching attribute or Load has not
        /// run.
        /// </summary>
        public static String HelpRequirements
        {
            get { return helpRequirements; }
        }
        public static String HelpIntroClean
        {
            get { return helpIntroClean; }
        }
        public static String HelpIntroDirty
        {
            get { return helpIntroDirty; }
        }
        public static String HelpSelection
        {
            get { return helpSelection; }
        }
        public static String HelpLocation
        {
            get { return helpLocation; }
        }
        public static String HelpUserInfo
        {
            get { return helpUserInfo; }
        }
        public static String HelpSql
        {
            get { return helpSql; }
        }
        public static String HelpServices
        {
            get { return helpServices; }
        }
        public static String HelpServicesIS
        {
            get { return helpServicesIS; }
        }
        public static String HelpProgress
        {
            get { return helpProgress; }
        }
        public static String HelpFinishInstallSuccess
        {
            get { return helpFinishInstallSuccess; }
        }
        public static String HelpFinishInstallFailed
        {
            get { return helpFinishInstallFailed; }
        }
        public static String HelpFinishModifySuccess
        {
            get { return helpFinishModifySuccess; }
        }
        public static String HelpFinishModifyFailed
        {
            get { return helpFinishModifyFailed; }
        }
        public static String HelpFinishRemoveSuccess
        {
            get { return helpFinishRemoveSuccess; }
        }
        public static String HelpFinishRemoveFailed
        {
            get { return helpFinishRemoveFailed; }
        }
        /// <summary>
        /// Created lazily as an empty collection on first read; setting it to null makes the next
        /// read create a fresh one.
        /// </summary>
        static PlugInConfigurationCollection plugIns = null;

        public static PlugInConfigurationCollection PlugIns
        {
            get
            {
                if (PlugInContext.plugIns == null)
                {
                    PlugInContext.plugIns = new PlugInConfigurationCollection(false);
                }
                return PlugInContext.plugIns;
            }
            set { PlugInContext.plugIns = value; }
        }

        /// <summary>
        /// The two-letter, lower-case language code of the installed UI culture, for example "en",
        /// unless a caller sets another.
        /// </summary>
        static string lcid = System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.ToLower();

        public static String Lcid
        {
            get { return PlugInContext.lcid; }
            set { PlugInContext.lcid = value; }
        }

        /// <summary>
        /// Folder of the running executable. The load methods and Save use it to turn
        /// InstallModeFolder into a relative path and back.
        /// </summary>
        static string setupFolder = Application.StartupPath;

        public static String SetupFolder
        {
            get { return PlugInContext.setupFolder; }
            set { PlugInContext.setupFolder = value; }
        }
        /// <summary>
        /// Computed once from the startup path, so changing SetupFolder later does not move it.
        /// </summary>
        static string plugInsFolder = Path.Combine(Application.StartupPath, "PlugIns");

        public static String PlugInsFolder
        {
            get { return PlugInContext.plugInsFolder; }
            set { PlugInContext.plugInsFolder = value; }
        }

        /// <summary>
        /// Null until a caller sets it or a registry load restores it; Load reads plugins.xml from
        /// this folder.
        /// </summary>
        static string installModeFolder = null;

        public static String InstallModeFolder
        {
            get { return PlugInContext.installModeFolder; }
            set { PlugInContext.installModeFolder = value; }
        }
        /// <summary>
        /// Default root under Program Files, replaced when a registry or application setting
        /// provides one.
        /// </summary>
        static string dallemexFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "DalleMex");

        public static String DallemexFolder
        {
            get { return PlugInContext.dallemexFolder; }
            // Setting the root also derives the bin, web and logs folders: "D:\Apps\DalleMex"
            // gives "D:\Apps\DalleMex\bin", "D:\Apps\DalleMex\web" and "D:\Apps\DalleMex\logs".
            set
            {
                PlugInContext.dallemexFolder = value;
                PlugInContext.dallemexBinFolder = Path.Combine(value, "bin");
                PlugInContext.dallemexWebFolder = Path.Combine(value, "web");
                PlugInContext.dallemexLogsFolder = Path.Combine(value, "logs");
            }
        }

        /// <summary>
        /// This default must match the default root above. Only the DallemexFolder setter keeps the
        /// two in step later.
        /// </summary>
        static string dallemexBinFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"DalleMex\bin");

        public static String DallemexBinFolder
        {
            get { return PlugInContext.dallemexBinFolder; }
        }

        static string dallemexWebFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"DalleMex\web");

        public static String DallemexWebFolder
        {
            get { return PlugInContext.dallemexWebFolder; }
        }

        static string dallemexLogsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"DalleMex\logs");

        public static String DallemexLogsFolder
        {
            get { return PlugInContext.dallemexLogsFolder; }
        }

        /// <summary>
        /// Created on first read, then shared for the life of the process.
        /// </summary>
        static DalleMexConfiguration dallemexConfiguration = null;

        public static DalleMexConfiguration DallemexConfiguration
        {
            get
            {
                if (PlugInContext.dallemexConfiguration == null)
                {
                    PlugInContext.dallemexConfiguration = new DalleMexConfiguration();
                }
                return PlugInContext.dallemexConfiguration;
            }
        }

        /// <summary>
        /// Bytes free on the drive that holds the install root, queried afresh on each read. The
        /// result can be passed to FormatSize for display.
        /// </summary>
        public static Int64 AvailableFreeSpace
        {
            get
            {
                DriveInfo driveInfo = new DriveInfo(PlugInContext.dallemexFolder);

                return driveInfo.AvailableFreeSpace;
            }
        }

        #region Property serverName

        /// <summary>
        /// Defaults to this machine's name; only the load methods can change it.
        /// </summary>
        static string serverName = System.Environment.MachineName;

        public static String ServerName
        {
            get { return PlugInContext.serverName; }
        }

        #endregion


        /// <summary>
        /// Empty defaults; the load methods overwrite them only with non-empty stored values, and
        /// Save writes them back as they are.
        /// </summary>
        static string companyName = "";

        public static String CompanyName
        {
            get { return PlugInContext.companyName; }
            set { PlugInContext.companyName = value; }
        }

        static string smtpServerName = "";

        public static String SmtpServerName
        {
            get { return PlugInContext.smtpServerName; }
            set { PlugInContext.smtpServerName = value; }
        }

        static string smtpEmailSendtoAddress = "";

        public static String SmtpEmailSendtoAddress
        {
            get { return PlugInContext.smtpEmailSendtoAddress; }
            set { PlugInContext.smtpEmailSendtoAddress = value; }
        }

        /// <summary>
        /// Holds a bare name when a local account's machine prefix was removed during load. Save
        /// stores the password encrypted.
        /// </summary>
        static string servicesDefaultUserName = "";

        public static string ServicesDefaultUserName
        {
            get { return PlugInContext.servicesDefaultUserName; }
            set { PlugInContext.servicesDefaultUserName = value; }
        }

        static string servicesDefaultUserPassword = "";

        public static String ServicesDefaultUserPassword
        {
            get { return PlugInContext.servicesDefaultUserPassword; }
            set { PlugInContext.servicesDefaultUserPassword = value; }
        }

        /// <summary>
        /// Restored only by Load, not by LoadRegistryOnly. Save writes both values, encrypting the
        /// password.
        /// </summary>
        static string servicesSqlUserName = "";

        public static string ServicesSqlUserName
        {
            get { return servicesSqlUserName; }
            set { servicesSqlUserName = value; }
        }

        static string servicesSqlUserPassword = "";

        public static string ServicesSqlUserPassword
        {
            get { return servicesSqlUserPassword; }
            set { servicesSqlUserPassword = value; }
        }
        /// <summary>
        /// The SharePointWsDB values live only in memory; none of Load, LoadRegistryOnly or Save
        /// reads or writes them.
        /// </summary>
        static string sharePointWsDBuserPassword = "";

        public static string SharePointWsDBuserPassword
        {
            get { return PlugInContext.sharePointWsDBuserPassword; }
            set { PlugInContext.sharePointWsDBuserPassword = value; }
        }


        static string sharePointWsDBuser = "";

        public static string SharePointWsDBuser
        {
            get { return PlugInContext.sharePointWsDBuser; }
            set { PlugInContext.sharePointWsDBuser = value; }
        }

        static string sharePointWsDBuserDomain = "";

        public static string SharePointWsDBuserDomain
        {
            get { return PlugInContext.sharePointWsDBuserDomain; }
            set { PlugInContext.sharePointWsDBuserDomain = value; }
        }
        static string sharePointWsDBSiteUrl = "";

        public static string SharePointWsDBSiteUrl
        {
            get { return PlugInContext.sharePointWsDBSiteUrl; }
            set { PlugInContext.sharePointWsDBSiteUrl = value; }
        }

        static string sharePointWsDBWebUrl = "";

        public static string SharePointWsDBWebUrl
        {
            get { return PlugInContext.sharePointWsDBWebUrl; }
            set { PlugInContext.sharePointWsDBWebUrl = value; }
        }
        static string sharePointWsDBFolderPath = "";

        public static string SharePointWsDBFolderPath
        {
            get { return PlugInContext.sharePointWsDBFolderPath; }
            set { PlugInContext.sharePointWsDBFolderPath = value; }
        }

        /// <summary>
        /// The URL getters below share one pattern: an empty field is filled on read from the
        /// registry value of the same kind, and only a non-empty value is cached. Setting an empty
        /// string therefore does not clear a URL stored in the registry, because the next read
        /// brings it back.
        /// </summary>
        static string spWSPSiteUrl = "";

        public static String SPWSPSiteUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.spWSPSiteUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SPWSPSiteUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.spWSPSiteUrl = val;
                    }
                }

                return PlugInContext.spWSPSiteUrl;
            }
            set { PlugInContext.spWSPSiteUrl = value; }
        }

        static string spSiteCollectionUrl = "";

        /// <summary>
        /// Reads the registry value SiteCollectionUrl, without the SP prefix the other names use.
        /// Save does not write it.
        /// </summary>
        public static string SPSiteCollectionUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.spSiteCollectionUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SiteCollectionUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.spSiteCollectionUrl = val;
                    }
                }

                return PlugInContext.spSiteCollectionUrl;
            }
            set { PlugInContext.spSiteCollectionUrl = value; }
        }

        static string spAuthoringSiteUrl = "";

        /// <summary>
        /// Restored by both load methods and written by Save, so it survives between setup runs.
        /// </summary>
        public static string SPAuthoringSiteUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.spAuthoringSiteUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SPAuthoringSiteUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.spAuthoringSiteUrl = val;
                    }
                }

                return PlugInContext.spAuthoringSiteUrl;
            }
            set { PlugInContext.spAuthoringSiteUrl = value; }
        }

        static string spAuthoringSiteLibraryUrl = "";

        public static string SPAuthoringSiteLibraryUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.spAuthoringSiteLibraryUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SPAuthoringSiteLibraryUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.spAuthoringSiteLibraryUrl = val;
                    }
                }

                return PlugInContext.spAuthoringSiteLibraryUrl;
            }
            set { PlugInContext.spAuthoringSiteLibraryUrl = value; }
        }

        static string spEnteredAuthoringLibraryUrl = "";

        /// <summary>
        /// Reads the registry name SPEnteredAuthoringSiteLibraryUrl. This value, the two shadow
        /// publishing URLs and SPHnAdminSiteUrl are read here but not written by Save.
        /// </summary>
        public static string SPEnteredAuthoringLibraryUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.spEnteredAuthoringLibraryUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SPEnteredAuthoringSiteLibraryUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.spEnteredAuthoringLibraryUrl = val;
                    }
                }

                return PlugInContext.spEnteredAuthoringLibraryUrl;
            }
            set { PlugInContext.spEnteredAuthoringLibraryUrl = value; }
        }

        static string spShadowPublishingSiteUrl = "";

        public static string SPShadowPublishingSiteUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.spShadowPublishingSiteUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SPShadowPublishingSiteUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.spShadowPublishingSiteUrl = val;
                    }
                }

                return PlugInContext.spShadowPublishingSiteUrl;
            }
            set { PlugInContext.spShadowPublishingSiteUrl = value; }
        }

        static string spShadowPublishingSiteLibraryUrl = "";

        public static string SPShadowPublishingSiteLibraryUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.spShadowPublishingSiteLibraryUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SPShadowPublishingSiteLibraryUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.spShadowPublishingSiteLibraryUrl = val;
                    }
                }

                return PlugInContext.spShadowPublishingSiteLibraryUrl;
            }
            set { PlugInContext.spShadowPublishingSiteLibraryUrl = value; }
        }

        static string spPublishingSiteUrl = "";

        public static string SPPublishingSiteUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.spPublishingSiteUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SPPublishingSiteUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.spPublishingSiteUrl = val;
                    }
                }

                return PlugInContext.spPublishingSiteUrl;
            }
            set { PlugInContext.spPublishingSiteUrl = value; }
        }
        /// <summary>
        /// Save reads this one through its getter rather than the field, so an empty field is saved
        /// as the stored registry value.
        /// </summary>
        static string spPublishingSiteLibraryUrl = "";

        public static string SPPublishingSiteLibraryUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.spPublishingSiteLibraryUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SPPublishingSiteLibraryUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.spPublishingSiteLibraryUrl = val;
                    }
                }

                return PlugInContext.spPublishingSiteLibraryUrl;
            }
            set { PlugInContext.spPublishingSiteLibraryUrl = value; }
        }

        static string spHnAdminSiteUrl = "";

        public static string SPHnAdminSiteUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.spHnAdminSiteUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "SPHnAdminSiteUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.spHnAdminSiteUrl = val;
                    }
                }

                return PlugInContext.spHnAdminSiteUrl;
            }
            set { PlugInContext.spHnAdminSiteUrl = value; }
        }

        /// <summary>
        /// Restored by both load methods and written by Save; the getter also falls back to the
        /// registry when the field is empty.
        /// </summary>
        static string finishPageUrl = "";

        public static String FinishPageUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.finishPageUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "FinishPageUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.finishPageUrl = val;
                    }
                }

                return PlugInContext.finishPageUrl;
            }
            set { PlugInContext.finishPageUrl = value; }
        }

        static string helpPageUrl = "";

        public static String HelpPageUrl
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.helpPageUrl))
                {
                    string val = DalleMex.Setup.PlugIn.Utilities.RegistryUtilities.GetDalleMexValue("", "HelpPageUrl");

                    if (!String.IsNullOrEmpty(val))
                    {
                        PlugInContext.helpPageUrl = val;
                    }
                }

                return PlugInContext.helpPageUrl;
            }
            set { PlugInContext.helpPageUrl = value; }
        }

        /// <summary>
        /// The getter restores the default when the name was set to null or empty, so it never
        /// returns an empty name.
        /// </summary>
        static string hnmiDatabaseName = "HNMI";

        public static String HnmiDatabaseName
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.hnmiDatabaseName))
                {
                    PlugInContext.hnmiDatabaseName = "HNMI";
                }
                return PlugInContext.hnmiDatabaseName;
            }
            set { PlugInContext.hnmiDatabaseName = value; }
        }

        static string hnhdsDatabaseName = "HNHDS";

        /// <summary>
        /// Same rule as the HNMI name: a null or empty value is replaced by "HNHDS" on the next
        /// read.
        /// </summary>
        public static String HnhdsDatabaseName
        {
            get
            {
                if (string.IsNullOrEmpty(PlugInContext.hnhdsDatabaseName))
                {
                    PlugInContext.hnhdsDatabaseName = "HNHDS";
                }
                return PlugInContext.hnhdsDatabaseName;
            }
            set { PlugInContext.hnhdsDatabaseName = value; }
        }

        /// <summary>
        /// Set only by Load from the plan's allowManuallyEnteredSqlServer attribute; false
        /// otherwise.
        /// </summary>
        static bool allowManuallyEnteredSqlServer = false;

        public static Boolean AllowManuallyEnteredSqlServer
        {
            get { return PlugInContext.allowManuallyEnteredSqlServer; }
        }

        /// <summary>
        /// Shared by SqlServers, SqlServer, AppendNetworkSqlServers and the load methods; null
        /// until a scan runs.
        /// </summary>
        static List<SqlServerUtilities.SqlServer> sqlServers = null;

        /// <summary>
        /// Scans local instances when the list is null or empty, then the network when the local
        /// scan also finds none. An empty result is not remembered, so each read while the list is
        /// empty repeats both scans. Exceptions are swallowed, so the result can be null or empty.
        /// </summary>
        public static List<SqlServerUtilities.SqlServer> SqlServers
        {
            get
            {
                try
                {
                    if (PlugInContext.sqlServers == null || PlugInContext.sqlServers.Count == 0)
                    {
                        PlugInContext.sqlServers = SqlServerUtilities.ScanLocal(SqlServerUtilities.ScanModes.All);
                    }
                    if (PlugInContext.sqlServers == null || PlugInContext.sqlServers.Count == 0)
                    {
                        PlugInContext.sqlServers = SqlServerUtilities.ScanNetwork(SqlServerUtilities.ScanModes.All);
                    }
                }
                catch
                {

                }

                return PlugInContext.sqlServers;
            }
        }

        static SqlServerUtilities.SqlServer sqlServer = null;

        /// <summary>
        /// Lazily chooses a default server, preferring one whose server name matches this machine,
        /// case-insensitively, and otherwise the first in the list. With a null or empty list,
        /// no server is chosen and null is returned.
        /// </summary>
        public static SqlServerUtilities.SqlServer SqlServer
        {
            get
            {
                if (PlugInContext.sqlServer == null)
                {
                    List<SqlServerUtilities.SqlServer> list = PlugInContext.SqlServers;
                    if (PlugInContext.SqlServers != null && PlugInContext.SqlServers.Count > 0)
                    {
                        String machineName = System.Environment.MachineName.ToLower();

                        for (int i = 0, n = list.Count; i < n; i++)
                        {
                            // Both names are lower-cased, so a server listed as "SQL01" matches
                            // machine name "sql01".
                            if (list[i].ServerName.ToLower() == machineName)
                            {
                                PlugInContext.sqlServer = list[i];
                                break;
                            }
                        }
                    }

                    if (PlugInContext.sqlServer == null && list != null && list.Count > 0)
                    {
                        PlugInContext.sqlServer = list[0];
                    }
                }

                return PlugInContext.sqlServer;
            }
            // Setting null lets the next read choose a default again.
            set { PlugInContext.sqlServer = value; }
        }

        /// <summary>
        /// Free-form name/value pairs kept in memory only; the load and save methods do not touch
        /// them.
        /// </summary>
        static NameValueCollection extendedSettings = new NameValueCollection();

        public static NameValueCollection ExtendedSettings
        {
            get { return PlugInContext.extendedSettings; }
            set { PlugInContext.extendedSettings = value; }
        }

        /// <summary>
        /// Set once the network scan has been merged, so later calls return at once.
        /// </summary>
        static bool networkSqlServersAppended = false;

        /// <summary>
        /// Merges network instances into SqlServers once per process, skipping entries that
        /// List.Contains, and so the SqlServer type's equality, reports as already present. There
        /// is no catch here: if the scan throws, the exception reaches the caller and the flag
        /// stays false, so a later call tries again.
        /// </summary>
        public static void AppendNetworkSqlServers()
        {
            if (PlugInContext.networkSqlServersAppended)
            {
                return;
            }

            List<DalleMex.Setup.PlugIn.Utilities.SqlServerUtilities.SqlServer> networkSqlServers = SqlServerUtilities.ScanNetwork(SqlServerUtilities.ScanModes.All);

            for (int i = 0, n = networkSqlServers.Count; i < n; i++)
            {
                // Reading SqlServers may itself start a scan while the list is empty.
                if (!SqlServers.Contains(networkSqlServers[i]))
                {
                    SqlServers.Add(networkSqlServers[i]);
                }
            }

            networkSqlServersAppended = true;
        }

        /// <summary>
        /// Turns a byte count into text with two decimals by dividing by 1024 and stopping at the
        /// first unit below 1024. For example, 1,572,864 bytes gives 1536 KB, then 1.50 MB, shown
        /// as "1.50 MB"; 512 bytes gives "0.50 KB". GB is the largest unit, so 2 TB shows as
        /// "2048.00 GB". The decimal separator follows the current culture.
        /// </summary>
        public static String FormatSize(Int64 size)
        {
            double result = size;

            result = result / 1024;

            if (result < 1024)
            {
                return String.Format("{0} KB", result.ToString("f2"));
            }

            result = result / 1024;

            if (result < 1024)
            {
                return String.Format("{0} MB", result.ToString("f2"));
            }

            result = result / 1024;

            return String.Format("{0} GB", result.ToString("f2"));
        }

        public static Icon EmbeddedIconResource(String resourceName)
        {
            try
            {
                // The name is matched by suffix through getFullResourceName. When nothing matches,
                // it returns an empty string, GetManifestResourceStream then throws, and the catch
                // turns that into a null result.
                Stream iconStream = Assembly.GetEntryAssembly().GetManifestResourceStream(getFullResourceName(resourceName));

                if (iconStream != null)
                {
                    return new Icon(iconStream);
                }
            }
            catch
            {

            }
            return null;
        }


        /// <summary>
        /// Uses the same lookup as EmbeddedIconResource and returns null when the resource is
        /// missing or cannot be read as an image.
        /// </summary>
        public static Image EmbeddedImageResource(String resourceName)
        {
            try
            {
                Stream imageStream = Assembly.GetEntryAssembly().GetManifestResourceStream(getFullResourceName(resourceName));

                if (imageStream != null)
                {
                    return Image.FromStream(imageStream);
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Returns the first manifest resource name of the entry assembly that ends with the given
        /// text, compared case-sensitively, or an empty string. "logo.png" matches
        /// "DalleMex.Setup.Resources.logo.png", as would any other name with the same ending, so
        /// the order of the names decides.
        /// </summary>
        private static String getFullResourceName(String resourceName)
        {
            String[] names = Assembly.GetEntryAssembly().GetManifestResourceNames();

            foreach (String item in names)
            {
                if (item.EndsWith(resourceName))
                {
                    return item;
                }
            }

            return "";
        }


    }
}
