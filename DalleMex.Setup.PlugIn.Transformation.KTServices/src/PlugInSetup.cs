/*
 * Installs and removes three services and an optional conversion web service. Each path and name
 * it creates is stored as a value under one registry key, so that Uninstall can find them again
 * and undo them. Install extracts two required zips and installs each service with its own log
 * configuration. It then grants the collected service accounts full control on the work and output
 * folders, updates the shared configuration model, adds a tools folder to the machine PATH, and
 * last of all extracts and optionally publishes the web service. Uninstall reads the same registry
 * values back, stops and removes the services, deletes files and folders, strips the PATH entry
 * and finally deletes the key. Both methods log the problem and return false when an exception
 * reaches their outer handler.
 */
using System;

using System.IO;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Security.AccessControl;

using Microsoft.Win32;

using DalleMex.Setup.PlugIn.Utilities;
using HNConfiguration;


namespace DalleMex.Setup.PlugIn.Transformation.KTServices
{
    /// <summary>
    /// Every value this plug-in writes through RegistryUtilities goes under RegistryKeyName.
    /// Uninstall reads the same name back, so values written under an earlier name would no longer
    /// be found.
    /// </summary>
    public class PlugInSetup : PlugInBase
    {
        /// <summary>
        /// Created lazily by the SetupPanel getter. Install checks its runtime type to decide where
        /// the Sharepoint settings come from, so it stays null when the getter was never called or
        /// the panel is turned off.
        /// </summary>
        private SetupPanel setupPanel = null;

        /// <summary>
        /// Registry subkey that holds all install state; Uninstall reads it back and deletes it at
        /// the end.
        /// </summary>
        public override string RegistryKeyName
        {
            get { return "Knowledge Transformation Services"; }
        }

        public override SetupPanel SetupPanel
        {
            get
            {
                // Any value other than exactly "yes" hides the panel. The field is then never
                // filled, which makes Install fall back to the default Sharepoint settings.
                if (configuration.Parameters["showSetupPanel"] != "yes")
                    return null;

                // Created once and reused, so the values typed into the panel survive later getter
                // calls and are still there when Install reads them.
                if (setupPanel == null)
                    setupPanel = new SharepointPublishingPanel();

                return setupPanel;
            }
        }

        public PlugInSetup()
        {

        }

        /// <summary>
        /// Runs every install step in a fixed order inside one try. The first mandatory step to
        /// throw skips everything after it, logs the message and returns false. The mandatory steps
        /// are zip extraction, service install, log config update, configuration save, PATH update
        /// and web service extraction. Finished steps are not rolled back, but their registry
        /// values are written as each one completes, so Uninstall can still undo them.
        /// </summary>
        public override bool Install()
        {

            try
            {
                PlugInLogger.Add("plugin_TransformationKTServices_Install_begin");

                // The version is recorded first, before any step that can fail.
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "Version", this.Version);

                // Set from the first Sharepoint database that has a site URL. If it stays null,
                // the finish page is left unchanged at the end.
                string finishPageUrl = null;

                // ==========================================
                // Prepare KTService(s) for installation
                string baseZipFilePath = Path.Combine(PlugInContext.PlugInsFolder, "_Common\\HN_KTServiceFiles.zip");
                // Each zip is looked for first in the shared _Common plug-in folder. If it is not
                // there, the install-mode folder path is used without checking that the file
                // exists.
                if (!File.Exists(baseZipFilePath))
                    baseZipFilePath = Path.Combine(PlugInContext.InstallModeFolder, "HN_KTServiceFiles.zip");

                // The base zip goes into the DalleMex root and must come first. The service
                // binaries then go into Bin\HN_KTServices.
                if (!ZipUtilities.Extract(baseZipFilePath, PlugInContext.DallemexFolder))
                {
                    // A failure here aborts Install before any service is touched.
                    throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_ZipExtractionFailed", baseZipFilePath, PlugInContext.DallemexFolder));
                }

                // The three service folders sit inside ktServicesFolder, which the next extraction
                // fills; at this point they are only computed as paths.
                string ktServicesFolder = Path.Combine(PlugInContext.DallemexBinFolder, "HN_KTServices");
                string ktInputServiceFolder = Path.Combine(ktServicesFolder, "HN_KTInputService");
                string ktConversionServiceFolder = Path.Combine(ktServicesFolder, "RendaLor");
                string ktOutputServiceFolder = Path.Combine(ktServicesFolder, "HN_KTOutputService");

                // Create core 'service' folder structure
                string zipFilePath = Path.Combine(PlugInContext.PlugInsFolder, "_Common\\HN_KTServices.zip");
                if (!File.Exists(zipFilePath))
                    zipFilePath = Path.Combine(PlugInContext.InstallModeFolder, "HN_KTServices.zip");

                if (!ZipUtilities.Extract(zipFilePath, ktServicesFolder))
                {
                    throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_ZipExtractionFailed", zipFilePath, ktServicesFolder));
                }

                // The folder paths are recorded before any service is installed. Uninstall removes
                // a service only when both its folder and its file value are present, and the file
                // value is written only after that service installed.
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTServicesFolder", ktServicesFolder);

                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTInputServiceFolder", ktInputServiceFolder);
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTConversionServiceFolder", ktConversionServiceFolder);
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTOutputServiceFolder", ktOutputServiceFolder);

                // serviceInfo is reused for each of the three services in turn. userAccounts
                // gathers distinct, non-empty account names for the folder ACL step.
                ServiceInfo serviceInfo = null;
                StringCollection userAccounts = new StringCollection();


                // ==========================================
                // Install KTInputService - KT IS service
                serviceInfo = configuration.Services["HN_KTInputService.exe"];
                // Services are looked up by executable file name in the plug-in configuration. A
                // false result aborts Install with the service's display name.
                if (!ServiceUtilities.Install(ktInputServiceFolder, serviceInfo))
                {
                    throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_ServiceInstallFailed", serviceInfo.DisplayName));
                }

                // File and service name are stored only after a successful install; without them
                // Uninstall skips this service entirely.
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTInputServiceFile", "HN_KTInputService.exe");
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTInputServiceName", serviceInfo.ServiceName);

                // Set log properties
                string svcLogConfigFile = Path.Combine(ktInputServiceFolder, "log4hn.xml");
                // Each service folder carries its own log4hn.xml, which the base class rewrites.
                // Only the bare file name is stored in the registry.
                if (!base.updateLog4Net(svcLogConfigFile))
                {
                    throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_UpdateLog4NetConfigFileFailed", PlugInLogger.Abbreviate(svcLogConfigFile)));
                }
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTInputServiceLog4NetConfigFile", "log4hn.xml");

                // Collect account
                if ((!string.IsNullOrEmpty(serviceInfo.UserName)) && (!userAccounts.Contains(serviceInfo.UserName)))
                    userAccounts.Add(serviceInfo.UserName);



                // ==========================================
                // Install KTConversionService - KT MS service
                serviceInfo = configuration.Services["RendaLor.exe"];
                // Same sequence as the input service: install, record file and name, update the
                // log config, collect the account.
                if (!ServiceUtilities.Install(ktConversionServiceFolder, serviceInfo))
                {
                    throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_ServiceInstallFailed", serviceInfo.DisplayName));
                }

                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTConversionServiceFile", "RendaLor.exe");
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTConversionServiceName", serviceInfo.ServiceName);

                // Set log properties
                svcLogConfigFile = Path.Combine(ktConversionServiceFolder, "log4hn.xml");
                if (!base.updateLog4Net(svcLogConfigFile))
                {
                    throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_UpdateLog4NetConfigFileFailed", PlugInLogger.Abbreviate(svcLogConfigFile)));
                }
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTConversionServiceLog4NetConfigFile", "log4hn.xml");

                // Collect account
                if ((!string.IsNullOrEmpty(serviceInfo.UserName)) && (!userAccounts.Contains(serviceInfo.UserName)))
                    userAccounts.Add(serviceInfo.UserName);

                // Prepare ms office applications for KT MS service
                if (!string.IsNullOrEmpty(serviceInfo.UserName))
                {
                    // Runs only when the conversion service has an explicit account. It
                    // impersonates that account to write per-user settings, and because the method
                    // rethrows on failure, an error here aborts the whole Install.
                    prepareMsOfficeApplications(serviceInfo.UserName, serviceInfo.UserPassword);
                }


                // ==========================================
                // Install KTOutputService - KT OS service
                serviceInfo = configuration.Services["HN_KTOutputService.exe"];
                // The output service follows the same install, record and log config sequence,
                // with no per-user preparation.
                if (!ServiceUtilities.Install(ktOutputServiceFolder, serviceInfo))
                {
                    throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_ServiceInstallFailed", serviceInfo.DisplayName));
                }

                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTOutputServiceFile", "HN_KTOutputService.exe");
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTOutputServiceName", serviceInfo.ServiceName);

                // Set log properties
                svcLogConfigFile = Path.Combine(ktOutputServiceFolder, "log4hn.xml");
                if (!base.updateLog4Net(svcLogConfigFile))
                {
                    throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_UpdateLog4NetConfigFileFailed", PlugInLogger.Abbreviate(svcLogConfigFile)));
                }
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "KTOutputServiceLog4NetConfigFile", "log4hn.xml");

                // Collect account
                if ((!string.IsNullOrEmpty(serviceInfo.UserName)) && (!userAccounts.Contains(serviceInfo.UserName)))
                    userAccounts.Add(serviceInfo.UserName);


                // ==========================================
                // Assign folder security
                string folderPath = null;
                // Failures while setting folder ACLs are only logged as a warning. A single try
                // covers both folders, so if the work folder fails the output folder is not
                // attempted.
                try
                {
                    // Set security on DalleMex\Work folder
                    folderPath = Path.Combine(PlugInContext.DallemexFolder, "work");
                    // The folder is created when absent so the rules can be applied on a fresh
                    // install.
                    if (!Directory.Exists(folderPath))
                        Directory.CreateDirectory(folderPath);

                    DirectorySecurity folderAcl = Directory.GetAccessControl(folderPath);
                    // Each collected account gets a FullControl allow rule that subfolders and
                    // files inherit. With no service accounts, the ACL is written back unchanged.
                    for (int i = 0, count = userAccounts.Count; i < count; i++)
                    {
                        folderAcl.AddAccessRule(new FileSystemAccessRule(userAccounts[i], FileSystemRights.FullControl, (InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit), PropagationFlags.None, AccessControlType.Allow));
                    }
                    // AddAccessRule only changes the in-memory object; nothing takes effect until
                    // SetAccessControl writes it back.
                    Directory.SetAccessControl(folderPath, folderAcl);


                    // Set security on DalleMex\Output folder
                    folderPath = Path.Combine(PlugInContext.DallemexFolder, "output");
                    // The output folder gets the same treatment: create it if missing, add one
                    // inherited FullControl rule per account, then write the ACL back.
                    if (!Directory.Exists(folderPath))
                        Directory.CreateDirectory(folderPath);

                    folderAcl = Directory.GetAccessControl(folderPath);
                    for (int i = 0, count = userAccounts.Count; i < count; i++)
                    {
                        folderAcl.AddAccessRule(new FileSystemAccessRule(userAccounts[i], FileSystemRights.FullControl, (InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit), PropagationFlags.None, AccessControlType.Allow));
                    }
                    Directory.SetAccessControl(folderPath, folderAcl);
                }
                catch (Exception)
                {
                    // folderPath holds the folder being processed when the exception occurred. It
                    // is null if the very first Path.Combine failed.
                    PlugInLogger.Add("plugin_ProcessManagerService_warn_ApplyingFileSystemSecuritySettingsFailed", folderPath);
                }

                // Try to get the language of office installation
                // and set it in HN configuration
                try
                {
                    // language stays null unless a UI language marked On is found. In that case
                    // the conversion entries keep their empty CultureName values.
                    string language = null;
                    // Any exception in the lookup, for example a value name that int.Parse
                    // rejects, is swallowed and language keeps whatever it had. An exception
                    // during the 12.0 scan also skips the 14.0 scan.
                    try
                    {
                        // Always true at this point: the 12.0 key is scanned first, and the 14.0
                        // key is scanned only when the first scan finds nothing.
                        if (string.IsNullOrEmpty(language))
                        {
                            // Value names under InstalledUIs are read as decimal LCIDs, and the
                            // first one whose value is the string On wins. For example, a name
                            // 1033 with value On gives CultureInfo(1033).Name, which is en-US.
                            string[] allLCIDS = RegistryUtilities.GetLocalMachineValueNames(@"\SOFTWARE\Microsoft\Office\12.0\Common\LanguageResources\InstalledUIs");
                            for (int i = 0; i < allLCIDS.Length; i++)
                            {
                                if (RegistryUtilities.GetLocalMachineValue(@"\SOFTWARE\Microsoft\Office\12.0\Common\LanguageResources\InstalledUIs", allLCIDS[i]) == "On")
                                {
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(int.Parse(allLCIDS[i]));
                                    language = culture.Name;
                                    break;
                                }
                            }
                        }

                        // Only reached when the 12.0 scan produced no language.
                        if (string.IsNullOrEmpty(language))
                        {
                            string[] allLCIDS = RegistryUtilities.GetLocalMachineValueNames(@"\SOFTWARE\Microsoft\Office\14.0\Common\LanguageResources\InstalledUIs");
                            for (int i = 0; i < allLCIDS.Length; i++)
                            {
                                if (RegistryUtilities.GetLocalMachineValue(@"\SOFTWARE\Microsoft\Office\14.0\Common\LanguageResources\InstalledUIs", allLCIDS[i]) == "On")
                                {
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(int.Parse(allLCIDS[i]));
                                    language = culture.Name;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }


                    // Each configuration section below follows one pattern: use the active
                    // element, or build one from the element at the given configuration path and
                    // add it, so the edits that follow have an element to work on.
                    DalleMexConfiguration configModel = PlugInContext.DallemexConfiguration;
                    HNConfiguration.Model.HNPublishingServer pubModel = configModel.HnConfigAdmin.GetActivePublishingServerElement();
                    if (pubModel == null)
                    {
                        pubModel = new HNConfiguration.Model.HNPublishingServer(PlugInContext.DallemexConfiguration.GetElement("/DallemexConfiguration/PublishingServer"));
                        configModel.HnConfigAdmin.Add(pubModel);
                    }

                    // The KnowledgeTransformation and Smtp elements are only made to exist; none
                    // of their values are changed here.
                    HNConfiguration.Model.PublishingServer.HNKnowledgeTransformation kt_model = pubModel.GetActiveKnowledgeTransformationElement();
                    if (kt_model == null)
                    {
                        kt_model = new HNConfiguration.Model.PublishingServer.HNKnowledgeTransformation(configModel.GetElement("/DallemexConfiguration/PublishingServer/KnowledgeTransformation"));
                        pubModel.Add(kt_model);
                    }


                    HNConfiguration.Model.PublishingServer.HNSmtp smtpModel = pubModel.GetActiveSmtpElement();
                    if (smtpModel == null)
                    {
                        smtpModel = new HNConfiguration.Model.PublishingServer.HNSmtp(configModel.GetElement("/DallemexConfiguration/PublishingServer/Smtp"));
                        pubModel.Add(smtpModel);
                    }


                    // The master index gets a connection string for the context's HNMI database
                    // name and a URL built from the web server name and port.
                    HNConfiguration.Model.PublishingServer.HNMasterIndex masterIndexModel = pubModel.GetActiveMasterIndexElement();
                    if (masterIndexModel == null)
                    {
                        masterIndexModel = new HNConfiguration.Model.PublishingServer.HNMasterIndex(configModel.GetElement("/DallemexConfiguration/PublishingServer/MasterIndex"));
                        pubModel.Add(masterIndexModel);
                    }
                    masterIndexModel.Connection = PlugInContext.SqlServer.GetConnectionString(PlugInContext.HnmiDatabaseName);
                    // Port 80 adds nothing to the host part, while any other port is appended
                    // after a colon; port 8080, for example, inserts :8080 right after the server
                    // name.
                    masterIndexModel.HttpUrl = string.Format("http://{0}{1}/hnadminwebservices/pages/masterindex.aspx", IISUtilities.WebServerName, IISUtilities.DalleMexWebServerPort == 80 ? "" : ":" + IISUtilities.DalleMexWebServerPort);

                    HNConfiguration.Model.PublishingServer.HNPublishers publishersModel = pubModel.GetActivePublishersElement();
                    if (publishersModel == null)
                    {
                        publishersModel = new HNConfiguration.Model.PublishingServer.HNPublishers(configModel.GetElement("/DallemexConfiguration/PublishingServer/Publishers"));
                        pubModel.Add(publishersModel);
                    }

                    // This is the same folder as ktServicesFolder, computed again. Each known
                    // publisher class gets its assembly path under Publisher, and unknown class
                    // names are left as they are.
                    string publishersFolder = Path.Combine(PlugInContext.DallemexBinFolder, "HN_KTServices");
                    for (int i = 0, count = publishersModel.AllPublisherElements.Length; i < count; i++)
                    {
                        HNConfiguration.Model.PublishingServer.Publishers.HNPublisher publisher = publishersModel.AllPublisherElements[i];

                        switch (publisher.ClassName)
                        {
                            case "DalleMex.KnowledgeTransformation.Publisher.HNPublisherMsSql":
                                publisher.AssemblyFile = Path.Combine(publishersFolder, @"Publisher\MsSql\HN_PublisherMsSql.dll");

                                // The MsSql publisher's Connection attribute, when present, is
                                // pointed at the HNHDS database on the context's SQL server.
                                if (publisher.Attributes["Connection"] != null)
                                    publisher.Attributes["Connection"].Value = PlugInContext.SqlServer.GetConnectionString("HNHDS");
                                break;

                            case "DalleMex.KnowledgeTransformation.Publisher.HNPublisherDomino":
                                publisher.AssemblyFile = Path.Combine(publishersFolder, @"Publisher\Domino\HN_PublisherDomino.dll");
                                break;

                            case "DalleMex.KnowledgeTransformation.Publisher.HNPublisherDB2":
                                publisher.AssemblyFile = Path.Combine(publishersFolder, @"Publisher\DB2\HN_PublisherDB2.dll");
                                break;

                            case "DalleMex.KnowledgeTransformation.Publisher.HNPublisherSharePoint":
                                publisher.AssemblyFile = Path.Combine(publishersFolder, @"Publisher\Sharepoint\HN_PublisherSharePoint.dll");
                                break;
                        }
                    }

                    // The Transformers element is only made to exist and is not edited.
                    HNConfiguration.Model.PublishingServer.HNTransformers transformersModel = pubModel.GetActiveTransformersElement();
                    if (transformersModel == null)
                    {
                        transformersModel = new HNConfiguration.Model.PublishingServer.HNTransformers(configModel.GetElement("/DallemexConfiguration/PublishingServer/Transformers"));
                        pubModel.Add(transformersModel);
                    }

                    HNConfiguration.Model.PublishingServer.HNDatabases databasesModel = pubModel.GetActiveDatabasesElement();
                    if (databasesModel == null)
                    {
                        databasesModel = new HNConfiguration.Model.PublishingServer.HNDatabases(configModel.GetElement("/DallemexConfiguration/PublishingServer/Databases"));
                        pubModel.Add(databasesModel);
                    }

                    // Sharepoint settings come from the setup panel when one was created.
                    // Otherwise only site, web and folder get defaults and the credentials stay
                    // null, so credential attributes already in the configuration are kept.
                    string sharepointUsername = null;
                    string sharepointPassword = null;
                    string sharePointDomain = null;
                    string sharepointSiteUrl = null;
                    string sharepointWebUrl = null;
                    string sharepointFolderUrl = null;
                    // False when setupPanel is null, which happens whenever the SetupPanel getter
                    // was never called or returned null.
                    if (setupPanel is SharepointPublishingPanel)
                    {
                        SharepointPublishingPanel panel = (SharepointPublishingPanel)setupPanel;
                        sharepointUsername = panel.Username;
                        sharepointPassword = panel.Password;
                        sharePointDomain = panel.Domain;
                        sharepointSiteUrl = panel.SiteUrl;
                        sharepointWebUrl = panel.SiteRelativeWebUrl;
                        sharepointFolderUrl = panel.WebRelativeListUrl;
                    }
                    else
                    {
                        // Default web and folder are fixed names. The site URL comes from the
                        // context and may be empty, in which case every Sharepoint database is
                        // skipped below.
                        sharepointSiteUrl = PlugInContext.SPAuthoringSiteUrl;
                        sharepointWebUrl = "Intranet6";
                        sharepointFolderUrl = "Publications";
                    }
                    // Each database is first adjusted by its Type. Then every C:\DalleMex in its
                    // attribute values is replaced by the real install folder.
                    for (int i = 0, count = databasesModel.AllDatabaseElements.Length; i < count; i++)
                    {
                        HNConfiguration.Model.PublishingServer.Databases.HNDatabase database = databasesModel.AllDatabaseElements[i];

                        switch (database.Type)
                        {
                            case "MsSql":
                                // Only the MsSql database named HNHDS is repointed, to the HNHDS
                                // database on the context's SQL server; other MsSql entries are
                                // left alone.
                                if (database.Name == "HNHDS")
                                {
                                    database.Attributes["Connection"].Value = PlugInContext.SqlServer.GetConnectionString("HNHDS");
                                }
                                break;

                            case "SharepointOM":
                            case "SharepointWS":
                            case "SharepointShadow":
                                // This continue belongs to the enclosing for loop, not the switch.
                                // A Sharepoint database with no site URL is left entirely
                                // untouched and also skips the C:\DalleMex path rewrite further
                                // down.
                                if (string.IsNullOrEmpty(sharepointSiteUrl))
                                {
                                    continue;
                                }

                                // Credentials are written only when non-empty and only into
                                // attributes that already exist, so empty panel fields leave the
                                // configured values alone.
                                if (!string.IsNullOrEmpty(sharepointUsername))
                                {
                                    if (database.Attributes["Username"] != null)
                                        database.Attributes["Username"].Value = sharepointUsername;
                                }
                                if (!string.IsNullOrEmpty(sharepointPassword))
                                {
                                    if (database.Attributes["Password"] != null)
                                        database.Attributes["Password"].Value = sharepointPassword;
                                }

                                if (!string.IsNullOrEmpty(sharePointDomain))
                                {
                                    if (database.Attributes["Domain"] != null)
                                        database.Attributes["Domain"].Value = sharePointDomain;
                                }

                                // sharepointSiteUrl is always non-empty by now, so its conditional
                                // always takes the URL. Web and folder become empty strings when
                                // unset.
                                if (database.Attributes["SiteUrl"] != null)
                                    database.Attributes["SiteUrl"].Value = string.IsNullOrEmpty(sharepointSiteUrl) ? "" : sharepointSiteUrl;
                                if (database.Attributes["WebUrl"] != null)
                                    database.Attributes["WebUrl"].Value = string.IsNullOrEmpty(sharepointWebUrl) ? "" : sharepointWebUrl;
                                if (database.Attributes["FolderPath"] != null)
                                    database.Attributes["FolderPath"].Value = string.IsNullOrEmpty(sharepointFolderUrl) ? "" : sharepointFolderUrl;

                                // The page contact is the Administrator account on the context's
                                // server name, for example SRV01\Administrator.
                                if (database.Attributes["PageContactAccount"] != null)
                                    database.Attributes["PageContactAccount"].Value = string.Format("{0}\\Administrator", PlugInContext.ServerName);

                                // Always true after the continue above. Page layouts are built
                                // from the site URL, and both the approval and production URLs
                                // point at its Pages/Default.aspx.
                                if (!string.IsNullOrEmpty(sharepointSiteUrl))
                                {
                                    if (database.Attributes["PageLayoutTopicStructured"] != null)
                                        database.Attributes["PageLayoutTopicStructured"].Value = string.Format("{0}/_catalogs/masterpage/TopicStructured.aspx, Topic Structured", sharepointSiteUrl);
                                    if (database.Attributes["PageLayoutTopicUnstructured"] != null)
                                        database.Attributes["PageLayoutTopicUnstructured"].Value = string.Format("{0}/_catalogs/masterpage/TopicUnstructured.aspx, Topic Unstructured", sharepointSiteUrl);
                                    if (database.Attributes["PageLayoutTopicRendition"] != null)
                                        database.Attributes["PageLayoutTopicRendition"].Value = string.Format("{0}/_catalogs/masterpage/TopicBinary.aspx, Topic Binary", sharepointSiteUrl);

                                    database.HttpUrlApproval = string.Format("{0}/Pages/Default.aspx", sharepointSiteUrl);
                                    database.HttpUrlProduction = string.Format("{0}/Pages/Default.aspx", sharepointSiteUrl);
                                }

                                // Only the first Sharepoint database with a site URL sets the
                                // finish URL; later ones keep the value already computed.
                                if (string.IsNullOrEmpty(finishPageUrl))
                                {
                                    if (!string.IsNullOrEmpty(sharepointSiteUrl))
                                    {
                                        try
                                        {
                                            // Joins site, web and folder with single slashes by
                                            // trimming both sides of each part. For example, a
                                            // site ending in a slash, web /Intranet6/ and folder
                                            // Publications give site/Intranet6/Publications. An
                                            // empty web or folder adds a slash that the following
                                            // TrimEnd removes again.
                                            finishPageUrl = sharepointSiteUrl;
                                            finishPageUrl = finishPageUrl.TrimEnd('/');
                                            finishPageUrl += "/" + (sharepointWebUrl ?? "").TrimStart('/');
                                            finishPageUrl = finishPageUrl.TrimEnd('/');
                                            finishPageUrl += "/" + (sharepointFolderUrl ?? "").TrimStart('/');
                                            finishPageUrl = finishPageUrl.TrimEnd('/');
                                        }
                                        catch
                                        {
                                            finishPageUrl = null;
                                        }
                                    }
                                }
                                break;
                        }

                        // Update variable names
                        try
                        {
                            for (int j = 0, jcount = database.Attributes.Count; j < jcount; j++)
                            {
                                // String.Replace is ordinal and case-sensitive, so only the exact
                                // casing C:\DalleMex is rewritten. If an attribute Value is null
                                // this throws, the empty catch swallows it, and the remaining
                                // attributes of that database stay unrewritten.
                                database.Attributes[j].Value = database.Attributes[j].Value.Replace(@"C:\DalleMex", PlugInContext.DallemexFolder);
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Conversions sits under the configuration root, not under the publishing
                    // server element.
                    HNConfiguration.Model.HNConversions convModel = configModel.HnConfigAdmin.GetActiveConversionsElement();
                    if (convModel == null)
                    {
                        convModel = new HNConfiguration.Model.HNConversions(PlugInContext.DallemexConfiguration.GetElement("/DallemexConfiguration/Conversions"));
                        configModel.HnConfigAdmin.Add(convModel);
                    }

                    try
                    {
                        // When a language was found, each conversion element is asked to replace
                        // the text CultureName" Value="" with the same text carrying the language,
                        // such as Value="en-US". Any failure is swallowed.
                        if (!string.IsNullOrEmpty(language))
                        {
                            for (int i = 0, count = convModel.AllConversionElements.Length; i < count; i++)
                            {
                                convModel.AllConversionElements[i].Replace("CultureName\" Value=\"\"", "CultureName\" Value=\"" + language + "\"");
                            }
                        }
                    }
                    catch
                    {
                    }


                    // Nothing above is persisted until this Save. Any exception that reaches the
                    // catch below, including one from Save, is rethrown with the configuration
                    // failure message and aborts Install.
                    configModel.Save();
                }
                catch (Exception ex)
                {
                    throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_UpdateHNConfigFileFailed", ex.Message));
                }


                // ==========================================
                // Update System PATH
                updateSystemPath(true, Path.Combine(ktServicesFolder, @"ConversionTasks\Hnxml\RalnezoTools"));
                // updateSystemPath throws when adding fails, so this flag is written only after
                // the entry was added or was already present. Uninstall removes the entry only
                // when the flag is set.
                RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "IsSystemPathConfigured", "yes");



                // ==========================================
                // Create "Desktop" folders
                if (FSUtilities.OperatingSystem == FSUtilities.OSType.x64)
                {
                    // On 64-bit systems, the system profile Desktop folder is created where
                    // missing, under both the system directory and its SysWOW64 counterpart.
                    string system32Path = System.Environment.SystemDirectory;
                    // The SysWOW64 path is derived by lower-casing the system directory and
                    // replacing system32. If that text is absent, the lower-cased path itself is
                    // used and both checks target the same folder.
                    string syswow64Path = system32Path.ToLower();
                    if (syswow64Path.IndexOf("system32") > -1)
                        syswow64Path = syswow64Path.Replace("system32", "SysWOW64");

                    if (!Directory.Exists(Path.Combine(system32Path, @"config\systemprofile\Desktop")))
                    {
                        PlugInLogger.AddDebug(string.Format("Creating directory '{0}'", Path.Combine(system32Path, @"config\systemprofile\Desktop")));
                        Directory.CreateDirectory(Path.Combine(system32Path, @"config\systemprofile\Desktop"));
                    }

                    if (!Directory.Exists(Path.Combine(syswow64Path, @"config\systemprofile\Desktop")))
                    {
                        PlugInLogger.AddDebug(string.Format("Creating directory '{0}'", Path.Combine(syswow64Path, @"config\systemprofile\Desktop")));
                        Directory.CreateDirectory(Path.Combine(syswow64Path, @"config\systemprofile\Desktop"));
                    }
                }


                // ==========================================
                // Install Conversion Webservices
                string hnConversionWebservicesFolder = Path.Combine(PlugInContext.DallemexWebFolder, "HNConversionWebServices");
                // Unlike the service zips, this zip is optional: when neither location has it, the
                // whole web service step is skipped without error.
                string webServicesZipFilePath = Path.Combine(PlugInContext.PlugInsFolder, "_Common\\HNConversionWebServices.zip");
                if (!File.Exists(webServicesZipFilePath))
                    webServicesZipFilePath = Path.Combine(PlugInContext.InstallModeFolder, "HNConversionWebServices.zip");

                if (File.Exists(webServicesZipFilePath))
                {
                    if (!ZipUtilities.Extract(webServicesZipFilePath, hnConversionWebservicesFolder))
                    {
                        throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_ZipExtractionFailed", webServicesZipFilePath, PlugInContext.DallemexWebFolder));
                    }

                    RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "ConversionWebServicesFolder", hnConversionWebservicesFolder);

                    // The path is replaced with the casing C:\Dallemex, and the file is rewritten
                    // as ASCII.
                    FSUtilities.ReplaceInFile(Path.Combine(hnConversionWebservicesFolder, "Web.config"), @"C:\Dallemex", PlugInContext.DallemexFolder, System.Text.Encoding.ASCII);

                    // The folder and its Web.config are prepared whenever the zip exists. Only the
                    // virtual directory depends on installWebService being exactly "yes", and only
                    // then is its name recorded for Uninstall.
                    if (configuration.Parameters["installWebService"] != "yes")
                    {
                        PlugInLogger.AddDebug("WebService Installation was not selected.");
                    }
                    else
                    {
                        // getProperties supplies the virtual directory settings, rooted at the
                        // extracted folder with Transform.asmx as the default page.
                        IISUtilities.CreateVirtualDirectory(IISUtilities.DalleMexWebSiteName, PlugInContext.DallemexWebFolder, IISUtilities.DalleMexWebServerPort, "HNConversionWebServices", getProperties(hnConversionWebservicesFolder, "Transform.asmx"), false);
                        RegistryUtilities.SetDalleMexValue(this.RegistryKeyName, "ConversionWebServicesVirtualDirectoryName", "HNConversionWebServices");
                    }
                }


                // Update entry url for finish page
                if (!string.IsNullOrEmpty(finishPageUrl) && configuration.Parameters["applyFinishUrl"] != "no")
                {
                    // Set only when a Sharepoint database produced a URL and applyFinishUrl is not
                    // exactly "no".
                    PlugInContext.FinishPageUrl = finishPageUrl;
                }

                PlugInLogger.Add("plugin_TransformationKTServices_Install_success");
                return true;
            }
            catch (Exception exp)
            {
                // Any exception from a mandatory step ends up here. The message is logged and
                // Install returns false, leaving completed steps and their registry values in
                // place.
                PlugInLogger.Add("plugin_TransformationKTServices_Install_failure_Exception", exp.Message);
            }

            return false;
        }

        /// <summary>
        /// Undoes Install using only the values recorded in the registry, so it also works after a
        /// partial install; each step whose value is missing is skipped. A failed service removal
        /// ends the method with false, while failed file and folder deletions are only logged.
        /// </summary>
        public override bool Uninstall()
        {

            try
            {
                PlugInLogger.Add("plugin_TransformationKTServices_Uninstall_begin");


                string svcLogConfigFile = null;
                string serviceName = null;
                string serviceFilename = null;
                string serviceFolderPath = null;

                // Stop and Un-Install Services if any
                svcLogConfigFile = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTInputServiceLog4NetConfigFile");
                serviceName = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTInputServiceName");
                serviceFilename = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTInputServiceFile");
                serviceFolderPath = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTInputServiceFolder");
                // A service is handled only when both its folder and its file were recorded. If
                // the service is no longer installed, its name and file values are still cleared.
                if ((!string.IsNullOrEmpty(serviceFolderPath)) && (!string.IsNullOrEmpty(serviceFilename)))
                {
                    if (ServiceUtilities.IsInstalled(serviceName))
                    {
                        // The service is stopped first. A failed uninstall throws and ends
                        // Uninstall with false, leaving later services, files and registry values
                        // in place.
                        ServiceUtilities.Stop(serviceName);
                        if (!ServiceUtilities.Uninstall(serviceFolderPath, serviceFilename, serviceName))
                        {
                            throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_ServiceUninstallFailed", serviceName));
                        }
                    }

                    RegistryUtilities.RemoveDalleMexValue(this.RegistryKeyName, "KTInputServiceName");
                    RegistryUtilities.RemoveDalleMexValue(this.RegistryKeyName, "KTInputServiceFile");
                }


                // Same steps for the conversion service, using its own registry values.
                svcLogConfigFile = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTConversionServiceLog4NetConfigFile");
                serviceName = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTConversionServiceName");
                serviceFilename = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTConversionServiceFile");
                serviceFolderPath = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTConversionServiceFolder");
                if ((!string.IsNullOrEmpty(serviceFolderPath)) && (!string.IsNullOrEmpty(serviceFilename)))
                {
                    if (ServiceUtilities.IsInstalled(serviceName))
                    {
                        ServiceUtilities.Stop(serviceName);
                        if (!ServiceUtilities.Uninstall(serviceFolderPath, serviceFilename, serviceName))
                        {
                            throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_ServiceUninstallFailed", serviceName));
                        }
                    }

                    RegistryUtilities.RemoveDalleMexValue(this.RegistryKeyName, "KTConversionServiceName");
                    RegistryUtilities.RemoveDalleMexValue(this.RegistryKeyName, "KTConversionServiceFile");
                }


                // Same steps for the output service, using its own registry values.
                svcLogConfigFile = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTOutputServiceLog4NetConfigFile");
                serviceName = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTOutputServiceName");
                serviceFilename = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTOutputServiceFile");
                serviceFolderPath = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTOutputServiceFolder");
                if ((!string.IsNullOrEmpty(serviceFolderPath)) && (!string.IsNullOrEmpty(serviceFilename)))
                {
                    if (ServiceUtilities.IsInstalled(serviceName))
                    {
                        ServiceUtilities.Stop(serviceName);
                        if (!ServiceUtilities.Uninstall(serviceFolderPath, serviceFilename, serviceName))
                        {
                            throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_ServiceUninstallFailed", serviceName));
                        }
                    }

                    RegistryUtilities.RemoveDalleMexValue(this.RegistryKeyName, "KTOutputServiceName");
                    RegistryUtilities.RemoveDalleMexValue(this.RegistryKeyName, "KTOutputServiceFile");
                }


                // Delete DalleMex\Bin\HN_KTServices folder
                string ktServicesFolder = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "KTServicesFolder");
                // The folder value is removed only when deletion succeeded. Otherwise a warning is
                // logged and the value remains until the key itself is removed below.
                if (!string.IsNullOrEmpty(ktServicesFolder))
                {
                    if (FSUtilities.DeleteFolder(ktServicesFolder))
                    {
                        RegistryUtilities.RemoveDalleMexValue(this.RegistryKeyName, "KTServicesFolder");
                    }
                    else
                    {
                        PlugInLogger.Add("plugin_TransformationKTServices_warn_DeleteFolderFailed", ktServicesFolder);
                    }
                }


                // These files in the DalleMex root are removed one by one, and each failure only
                // logs a warning before moving on to the next.
                string filePath = Path.Combine(PlugInContext.DallemexFolder, "HNApprovalMail.xml");
                if (!FSUtilities.DeleteFile(filePath))
                {
                    PlugInLogger.Add("plugin_TransformationKTServices_warn_DeleteFileFailed", filePath);
                }

                filePath = Path.Combine(PlugInContext.DallemexFolder, "HNBrokenLinkMail.xml");
                if (!FSUtilities.DeleteFile(filePath))
                {
                    PlugInLogger.Add("plugin_TransformationKTServices_warn_DeleteFileFailed", filePath);
                }

                filePath = Path.Combine(PlugInContext.DallemexFolder, "HNProductionMail.xml");
                if (!FSUtilities.DeleteFile(filePath))
                {
                    PlugInLogger.Add("plugin_TransformationKTServices_warn_DeleteFileFailed", filePath);
                }

                filePath = Path.Combine(PlugInContext.DallemexFolder, "HNProductionMailDomino.xml");
                if (!FSUtilities.DeleteFile(filePath))
                {
                    PlugInLogger.Add("plugin_TransformationKTServices_warn_DeleteFileFailed", filePath);
                }

                filePath = Path.Combine(PlugInContext.DallemexFolder, "HNPublicationErrorMail.xml");
                if (!FSUtilities.DeleteFile(filePath))
                {
                    PlugInLogger.Add("plugin_TransformationKTServices_warn_DeleteFileFailed", filePath);
                }

                filePath = Path.Combine(PlugInContext.DallemexFolder, "Restart and Clean.bat");
                if (!FSUtilities.DeleteFile(filePath))
                {
                    PlugInLogger.Add("plugin_TransformationKTServices_warn_DeleteFileFailed", filePath);
                }

                filePath = Path.Combine(PlugInContext.DallemexFolder, "Stop and Clean.bat");
                if (!FSUtilities.DeleteFile(filePath))
                {
                    PlugInLogger.Add("plugin_TransformationKTServices_warn_DeleteFileFailed", filePath);
                }

                filePath = Path.Combine(PlugInContext.DallemexFolder, "Start.bat");
                if (!FSUtilities.DeleteFile(filePath))
                {
                    PlugInLogger.Add("plugin_TransformationKTServices_warn_DeleteFileFailed", filePath);
                }



                // Update System PATH
                if (!string.IsNullOrEmpty(RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "IsSystemPathConfigured")))
                {
                    // ktServicesFolder comes from the registry and is null if it was never
                    // recorded. Path.Combine then throws, and that is only logged as a warning.
                    try
                    {
                        updateSystemPath(false, Path.Combine(ktServicesFolder, @"ConversionTasks\Hnxml\RalnezoTools"));
                    }
                    catch (Exception exp)
                    {
                        PlugInLogger.Add("plugin_TransformationKTConversionServices_warn_RemoveRalnezoToolsSystemPathFailed", exp.Message);
                    }
                }


                // Remove DalleMex Conversion Webservices
                string virtualDirectoryName = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "ConversionWebServicesVirtualDirectoryName");
                // The virtual directory is removed only if Install recorded its name, which
                // happens only when the web service was published.
                if (!string.IsNullOrEmpty(virtualDirectoryName))
                {
                    IISUtilities.RemoveVirtualDirectory(virtualDirectoryName, IISUtilities.DalleMexWebSiteName, true, null);
                    RegistryUtilities.RemoveDalleMexValue(this.RegistryKeyName, "ConversionWebServicesVirtualDirectoryName");
                }

                // Folder deletion runs whether or not the value exists, and its result is not
                // checked.
                string hnConversionWebservicesFolder = RegistryUtilities.GetDalleMexValue(this.RegistryKeyName, "ConversionWebServicesFolder");
                FSUtilities.DeleteFolder(hnConversionWebservicesFolder);
                RegistryUtilities.RemoveDalleMexValue(this.RegistryKeyName, "ConversionWebServicesFolder");


                // Remove registry folder
                RegistryUtilities.RemoveDalleMexKey(this.RegistryKeyName);

                PlugInLogger.Add("plugin_TransformationKTServices_Uninstall_success");
                return true;
            }
            catch (Exception exp)
            {
                PlugInLogger.Add("plugin_TransformationKTServices_Uninstall_failure_Exception", exp.Message);
            }


            return false;
        }


        // =================================================================
        // Update Path system variables
        private bool updateSystemPath(bool install, string ralnezoToolsPath)
        {
            // Adds or removes one entry in the machine PATH value stored in the registry. Entries
            // are compared as whole strings using case-sensitive equality.
            RegistryKey keySystemPath = null;

            try
            {
                if (install)
                {
                    PlugInLogger.Add("plugin_TransformationKTConversionServices_info_InsertRalnezoToolsSystemPath");
                }
                else
                {
                    PlugInLogger.Add("plugin_TransformationKTConversionServices_info_RemoveRalnezoToolsSystemPath");
                }

                // Opened writable under HKLM. When the key is missing, OpenSubKey returns null,
                // and the next line then throws into the catch below.
                keySystemPath = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Session Manager\Environment", true);
                string path = (string)keySystemPath.GetValue("Path", "");
                // Splitting keeps empty entries, so a trailing semicolon survives a round trip.
                // Adding c to a;b gives a;b;c, and adding c to an empty PATH gives ;c.
                System.Collections.ArrayList parsedValues = new System.Collections.ArrayList(path.Split(';'));
                // The value is written only when the count changed, so an entry that is already
                // present, or already absent, causes no write. Remove drops only the first match.
                int orgCount = parsedValues.Count;

                // Add new path
                if (install && !parsedValues.Contains(ralnezoToolsPath))
                    parsedValues.Add(ralnezoToolsPath);

                // Remove new path
                if (!install && parsedValues.Contains(ralnezoToolsPath))
                    parsedValues.Remove(ralnezoToolsPath);

                // Update values in registry
                if (orgCount != parsedValues.Count)
                {
                    keySystemPath.SetValue("Path", string.Join(";", (string[])parsedValues.ToArray(typeof(string))));
                }

                return true;
            }
            catch (Exception exp)
            {
                // Failures while adding are wrapped with a log message; failures while removing
                // are rethrown for the caller to log.
                if (install)
                {
                    throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTConversionServices_exception_InsertRalnezoToolsSystemPathFailed", exp.Message));
                }
                else
                {
                    throw exp;
                }
            }
            finally
            {
                // The key handle is closed on every path, including after an exception.
                if (keySystemPath != null)
                    keySystemPath.Close();
            }
        }


        /// <summary>
        /// Impersonates the given account and writes UserInfo and per-application Security values
        /// through RegistryUtilities.SetCurrentUserValue, then reverts. It returns true or throws;
        /// it never returns false.
        /// </summary>
        private bool prepareMsOfficeApplications(string impersonatedUserName, string impersonatedUserPassword)
        {
            WindowsImpersonationContext winContext = null;

            try
            {
                PlugInLogger.Add("plugin_TransformationKTServices_info_PrepareMsOfficeApplications", impersonatedUserName);

                string domainName = "";
                if (impersonatedUserName.IndexOf('\\') > -1)
                {
                    domainName = impersonatedUserName.Substring(0, impersonatedUserName.IndexOf('\\'));
                    impersonatedUserName = impersonatedUserName.Substring(impersonatedUserName.IndexOf('\\') + 1);
                }

                WindowsIdentity winIdentity = DalleMex.Setup.PlugIn.Utilities.SecurityUtilities.CreateIdentity(domainName, impersonatedUserName, impersonatedUserPassword);

                winContext = winIdentity.Impersonate();

                // The stored user name comes from the resolved identity, with everything up to its
                // last backslash dropped.
                string userName = winIdentity.Name;
                if (userName.IndexOf("\\") > -1)
                    userName = userName.Substring(userName.LastIndexOf("\\") + 1);

                RegistryUtilities.SetCurrentUserValue(@"Software\Microsoft\Office\Common\UserInfo", "UserName", userName, RegistryValueKind.String);

                // Initials are the upper-cased first letters of each space-separated word, so "kt
                // admin" gives KA. They are empty only when the name is empty or all spaces, and
                // then up to three of its characters are used.
                string initials = "";
                string[] parsedName = userName.Split(' ');
                for (int i = 0; i < parsedName.Length; i++)
                {
                    if (!string.IsNullOrEmpty(parsedName[i]))
                    {
                        initials += parsedName[i].Substring(0, 1).ToUpper();
                    }
                }
                if (string.IsNullOrEmpty(initials))
                {
                    initials = (userName.Length < 3 ? userName : userName.Substring(0, 3));
                }
                RegistryUtilities.SetCurrentUserValue(@"Software\Microsoft\Office\Common\UserInfo", "UserInitials", initials, RegistryValueKind.String);

                // Fixed DWORD values are written under each listed 12.0 application Security key;
                // no other version paths are written.
                RegistryUtilities.SetCurrentUserValue(@"Software\Microsoft\Office\12.0\Excel\Security", "VBAWarnings", 4, RegistryValueKind.DWord);
                RegistryUtilities.SetCurrentUserValue(@"Software\Microsoft\Office\12.0\Excel\Security", "DataConnectionWarnings", 2, RegistryValueKind.DWord);
                RegistryUtilities.SetCurrentUserValue(@"Software\Microsoft\Office\12.0\Excel\Security", "WorkbookLinkWarnings", 2, RegistryValueKind.DWord);
                RegistryUtilities.SetCurrentUserValue(@"Software\Microsoft\Office\12.0\Excel\Security", "AccessVBOM", 1, RegistryValueKind.DWord);

                RegistryUtilities.SetCurrentUserValue(@"Software\Microsoft\Office\12.0\PowerPoint\Security", "VBAWarnings", 4, RegistryValueKind.DWord);

                RegistryUtilities.SetCurrentUserValue(@"Software\Microsoft\Office\12.0\Word\Security", "VBAWarnings", 4, RegistryValueKind.DWord);
                RegistryUtilities.SetCurrentUserValue(@"Software\Microsoft\Office\12.0\Word\Security", "AccessVBOM", 1, RegistryValueKind.DWord);

                RegistryUtilities.SetCurrentUserValue(@"Software\Microsoft\Office\12.0\Visio\Security", "VBAWarnings", 4, RegistryValueKind.DWord);

                return true;
            }
            catch (Exception exp)
            {
                // Any failure is rethrown with the user name, which no longer has its domain if
                // the split already happened. Install has no catch around this call, so the
                // failure makes Install fail.
                throw new Exception(PlugInLogger.GetLogMessage("plugin_TransformationKTServices_exception_PrepareMsOfficeApplicationsFailed", impersonatedUserName, exp.Message));
            }
            finally
            {
                // Undo runs on both success and failure, so setup continues under its own identity
                // afterwards.
                if (winContext != null)
                {
                    winContext.Undo();
                }
            }
        }


        /// <summary>
        /// Gets the virtual directory "default" properties.
        /// </summary>
        /// <param name="installPath">The install path.</param>
        /// <param name="defaultPageName">Default name of the page.</param>
        /// <returns>System.Collections.Hashtable.</returns>
        private System.Collections.Hashtable getProperties(string installPath, string defaultPageName)
        {
            // Keys compare case-insensitively, so looking up path finds Path. The capacity of 16
            // covers the fourteen entries added below.
            System.Collections.Hashtable resultHash = new System.Collections.Hashtable(16, StringComparer.InvariantCultureIgnoreCase);

            resultHash.Add("Path", installPath);
            resultHash.Add("DefaultDoc", defaultPageName);
            resultHash.Add("AppIsolated", 2);
            // Execute, read and script access are on, while source and write access are off.
            // Directory browsing is off, the default document is on, and both NTLM and anonymous
            // authentication are enabled.
            resultHash.Add("AccessExecute", true);
            resultHash.Add("AccessRead", true);
            resultHash.Add("AccessSource", false);
            resultHash.Add("AccessScript", true);
            resultHash.Add("AccessWrite", false);
            resultHash.Add("DontLog", false);
            resultHash.Add("EnableDirBrowsing", false);
            resultHash.Add("HttpExpires", "");
            resultHash.Add("AuthNTLM", true);
            resultHash.Add("AuthAnonymous", true);
            resultHash.Add("EnableDefaultDoc", true);

            return resultHash;
        }

    }
}
