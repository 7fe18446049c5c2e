using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Navigation;

using Microsoft.Win32;
using DalleMex.Setup.PlugIn;


namespace DalleMex.Setup.PlugIn.Utilities
{
  #region WSS / MOSS helper
  /// <summary>
  /// Every member is static, so a value of this struct carries no state. Shared state lives only in
  /// the static cache fields spRootSiteInfoList, wssVersion and sharedWebServerExtensionsPath.
  /// </summary>
  public struct WSSUtilities
  {
    #region SharePoint access methods

    /// <summary>
    /// Backing cache for SPRootSiteInfoList. Null means the farm has not been scanned yet. Once the
    /// list is assigned it is never rebuilt for the life of the process, even if the scan failed
    /// partway.
    /// </summary>
    private static List<SPSiteInfo> spRootSiteInfoList = null;
    public static List<SPSiteInfo> SPRootSiteInfoList
    {
        get
        {
            // The farm scan runs only on the first read. Later reads return the cached tree
            // unchanged, so sites or lists created afterwards by this class's own methods do not
            // appear in it.
            if (spRootSiteInfoList == null)
            {
                try
                {
                    // The list is assigned before the scan starts. If an exception escapes to the
                    // outer catch, the partly filled list stays cached and every later read
                    // returns it as is.
                    spRootSiteInfoList = new List<SPSiteInfo>();
                    using (SPSite spSite = new SPSite("http://localhost"))
                    {
                        SPSiteInfo rootSiteInfo = null;
                        // The web applications are reached through the farm web service of the
                        // localhost site collection. Central Administration is skipped by
                        // comparing its Id with SPAdministrationWebApplication.Local, so only
                        // content web applications end up in the tree.
                        SPWebApplicationCollection webApplications = spSite.WebApplication.WebService.WebApplications;
                        Guid publishingFeatureId = new Guid("94C94CA6-B32F-4da9-A9E3-1F3D343D7ECB");
                        SPAdministrationWebApplication adminWebApplication = SPAdministrationWebApplication.Local;
                        foreach (SPWebApplication webApplication in webApplications)
                        {
                            if (webApplication.Id == adminWebApplication.Id)
                                continue;
                            // The site collection count is read once before the loop. Each site
                            // collection is disposed by the using block as soon as its webs have
                            // been scanned.
                            for (int j = 0, j2 = webApplication.Sites.Count; j < j2; j++)
                            {
                                using (SPSite site = webApplication.Sites[j])
                                {
                                    SPWebCollection allWebs = site.AllWebs;
                                    for (int w = 0, w2 = allWebs.Count; w < w2; w++)
                                    {
                                      // Each web has its own try block. A web that throws anywhere
                                      // in its scan is left out of the tree, along with its lists,
                                      // and the loop moves on to the next web.
                                      try
                                      {
                                          SPWeb web = site.AllWebs[w];
                                          SPSiteInfo siteInfo = new SPSiteInfo();
                                          siteInfo.Id = web.ID;
                                          // ParentId stays Guid.Empty for the root web of a site
                                          // collection. That empty value is how the placement step
                                          // below recognises roots, and it is what AddSubSiteInfo
                                          // compares against when it looks for a parent.
                                          if (web.ParentWeb != null)
                                              siteInfo.ParentId = web.ParentWeb.ID;
                                          siteInfo.Title = web.Title;
                                          siteInfo.Url = web.Url;

                                          try
                                          {
                                              // IsPublishingWeb ends up true only when three
                                              // checks pass in turn:
                                              // PublishingWeb.IsPublishingWeb, the presence of the
                                              // publishingFeatureId feature in web.Features, and a
                                              // non-null PagesList. If any of these calls throws,
                                              // the flag is forced back to false.
                                              if (PublishingWeb.IsPublishingWeb(web))
                                              {
                                                  SPFeature spFeature = web.Features[publishingFeatureId];
                                                  siteInfo.IsPublishingWeb = (spFeature != null);
                                                  if (siteInfo.IsPublishingWeb)
                                                  {
                                                      PublishingWeb publishingWeb = PublishingWeb.GetPublishingWeb(web);
                                                      SPList list = publishingWeb.PagesList;
                                                      siteInfo.IsPublishingWeb = (list != null);
                                                  }
                                              }
                                          }
                                          catch
                                          {
                                              siteInfo.IsPublishingWeb = false;
                                          }

                                          // Each list has its own try block, so a list that throws
                                          // is skipped and the web keeps the lists read so far.
                                          for (int l = 0, l2 = web.Lists.Count; l < l2; l++)
                                          {
                                              try
                                              {
                                                  SPList spList = web.Lists[l];
                                                  SPListInfo listInfo = new SPListInfo();
                                                  listInfo.Id = spList.ID;
                                                  listInfo.Url = spList.RootFolder.Url;
                                                  listInfo.ServerRelativeUrl = spList.RootFolder.ServerRelativeUrl;
                                                  listInfo.Title = spList.Title;
                                                  listInfo.IsLibrary = (spList is SPDocumentLibrary);
                                                  listInfo.WebId = web.ID;
                                                  listInfo.SiteId = site.ID;
                                                  listInfo.IsContentTypeEnabled = spList.ContentTypesEnabled;
                                                  // Each content type id is added with a leading space
                                                  // and uppercased. For example, ids 0x0101 and 0x0120
                                                  // give " 0X0101 0X0120". When content types are
                                                  // disabled the string stays empty, never null.
                                                  StringBuilder sb = new StringBuilder();
                                                  if (listInfo.IsContentTypeEnabled)
                                                  {
                                                      foreach (SPContentType ct in spList.ContentTypes)
                                                      {
                                                          sb.Append(" ").Append(ct.Id.ToString().ToUpper());
                                                      }
                                                  }
                                                  listInfo.ContentTypeIds = sb.ToString();
                                                  siteInfo.ListsInfo.Add(listInfo);
                                              }
                                              catch { }
                                          }
                                          // A web without a parent becomes a new root and is
                                          // remembered as rootSiteInfo. Any other web is handed to
                                          // the most recently seen root, whose AddSubSiteInfo
                                          // searches down for the parent. If that search returns
                                          // false, or no root has been seen yet, the web is
                                          // dropped from the tree.
                                          if (web.ParentWeb == null)
                                          {
                                              spRootSiteInfoList.Add(siteInfo);
                                              rootSiteInfo = siteInfo;
                                          }
                                          else if (rootSiteInfo != null)
                                              rootSiteInfo.AddSubSiteInfo(siteInfo);
                                      }
                                      catch { }
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
            }
            return spRootSiteInfoList;
        }
    }
    /// <summary>
    /// Holds SharePoint site information
    /// </summary>
    public class SPSiteInfo
    {
      #region Site information
      /// <summary>
      /// Guid.Empty in ParentId marks a site collection root. SPRootSiteInfoList leaves it empty
      /// exactly when web.ParentWeb is null.
      /// </summary>
      public Guid Id = Guid.Empty;
      public Guid ParentId = Guid.Empty;
      public string Title;
      public string Url;
      public bool IsPublishingWeb;
      /// <summary>
      /// Depth-first placement. The new node is attached here when this node is its parent.
      /// Otherwise each child is tried in order until one accepts it. For example, with root R and
      /// child A, a web whose ParentId is A's Id fails R's own check, is accepted by A, and true
      /// bubbles back up. False means no node in this subtree has that Id.
      /// </summary>
      public bool AddSubSiteInfo(SPSiteInfo subSiteInfo)
      {
        if (this.Id == subSiteInfo.ParentId)
        {
          this.SubSitesInfo.Add(subSiteInfo);
          return true;
        }
        for (int i = 0, j = this.SubSitesInfo.Count; i < j; i++)
        {
          if (this.SubSitesInfo[i].AddSubSiteInfo(subSiteInfo))
            return true;
        }
        return false;
      }
      /// <summary>
      /// Child webs in the order SPRootSiteInfoList encountered them. Each child's ParentId equals
      /// this node's Id.
      /// </summary>
      public List<SPSiteInfo> SubSitesInfo = new List<SPSiteInfo>();
      public List<SPListInfo> ListsInfo = new List<SPListInfo>();
      #endregion
    }
    /// <summary>
    /// Flat record of the IDs and URLs needed to reopen a list later. InvokeEventReceiver and
    /// ListHasContentTypes use SiteId, WebId and Id to do that through SPSite(SiteId),
    /// AllWebs[WebId] and Lists[Id]. It holds no live SharePoint objects.
    /// </summary>
    public class SPListInfo
    {
      public Guid Id;
      public string Title;
      public string Url;
      public string ServerRelativeUrl;
      public bool IsLibrary;
      public Guid WebId;
      public Guid SiteId;
      public bool IsContentTypeEnabled;
      /// <summary>
      /// Space-separated, uppercased content type ids with a leading space, filled only by
      /// SPRootSiteInfoList. CreateList and GetListInfo leave it null.
      /// </summary>
      public string ContentTypeIds;
    }

    /// <summary>
    /// Asks the web application behind siteUrl to drop its cached object so the next lookup reloads
    /// it. Any failure, including a URL that opens no site, is silently ignored.
    /// </summary>
    public static void Uncache(string siteUrl)
    {
      try
      {
        using (SPSite spSite = new SPSite(siteUrl))
          spSite.WebApplication.Uncache();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Undefined doubles as the "not yet detected" marker for the wssVersion cache, so a machine
    /// without WSS is probed again on every read.
    /// </summary>
    public enum WSSVersions
    {
      WSS2,
      WSS3,
      Undefined
    }


    /// <summary>
    /// Cached detection result. It only moves away from Undefined when one of the registry keys is
    /// found.
    /// </summary>
    private static WSSVersions wssVersion = WSSVersions.Undefined;
    /// <summary>
    /// Gets the WSS version: WSS2, WSS3 or Undefined
    /// </summary>
    public static WSSVersions WSSVersion
    {
        get
        {
            try
            {
                // Detection looks for Windows SharePoint Services event log source keys under HKLM
                // rather than for program files.
                if (wssVersion == WSSVersions.Undefined)
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\EventLog\Application");
                    if (key != null)
                    {
                        RegistryKey subkey = null;
                        try
                        {
                            // The version 3 key is probed before the 2.0 key, so a machine with
                            // both keys reports WSS3.
                            subkey = key.OpenSubKey("Windows SharePoint Services 3");
                            if (subkey != null)
                            {
                                wssVersion = WSSVersions.WSS3;
                                return wssVersion;
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            subkey = key.OpenSubKey("Windows SharePoint Services 2.0");
                            if (subkey != null)
                            {
                                wssVersion = WSSVersions.WSS2;
                                return wssVersion;
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Reached when neither key is found or the event log key is missing. The value
                    // stays Undefined, so each later read repeats the probe and logs this message
                    // again.
                    PlugInLogger.Add("wss_VWSSVersion_WssNotFound");
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("wss_VWSSVersion_Exception", ex.Message);
            }
            return wssVersion;
        }
    }
    /// <summary>
    /// Cached 12 hive path. An empty or null value means it has not been found yet, so the registry
    /// is read again on the next access.
    /// </summary>
    private static string sharedWebServerExtensionsPath = "";
    public static bool IsWSSInstalled
    {
      get
      {
        // Reading this property runs the registry probe in WSSVersion the first time, with its
        // logging.
        return (WSSVersion != WSSVersions.Undefined);
      }
    }

    /// <summary>
    /// Gets the path of the 12 hives (if installed)
    /// </summary>
    public static string SharedWebServerExtensionsPath
    {
        get
        {
            // The value is cached only once the registry yields a non-empty Location value. A
            // missing key or value leaves the field empty (or null, from the cast) and is retried
            // on every access.
            if (string.IsNullOrEmpty(sharedWebServerExtensionsPath))
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0");
                    if (key != null)
                        sharedWebServerExtensionsPath = (string)key.GetValue("Location");
                }
                catch (Exception ex)
                {
                    PlugInLogger.Add("wss_SharedWebServerExtensionsPath_Exception", ex.Message);
                }
            }
            return sharedWebServerExtensionsPath;
        }
    }

    public static string FeaturesPath
    {
        get
        {
            // An empty result propagates as "", never a relative path. For example, a Location of
            // X:\hive gives X:\hive\TEMPLATE\FEATURES. Callers such as InstallFeature pass "" to
            // Path.Combine, which then yields just the feature folder name, relative to the
            // current directory.
            string shared12Path = SharedWebServerExtensionsPath;
            if (string.IsNullOrEmpty(shared12Path))
                return "";
            return Path.Combine(shared12Path, "TEMPLATE\\FEATURES");
        }
    }

    public static string LayoutsPath
    {
        get
        {
            // Same rule as FeaturesPath, with TEMPLATE\LAYOUTS appended to the 12 hive path.
            string shared12Path = SharedWebServerExtensionsPath;
            if (string.IsNullOrEmpty(shared12Path))
                return "";
            return Path.Combine(shared12Path, "TEMPLATE\\LAYOUTS");
        }
    }

    /// <summary>
    /// The path of the web site where SharePoint is installed.
    /// </summary>
    public static string SPWebsitePath
    {
      get
      {
        // the complete SharePoint infrastructure shall be installed in the root site
        SPWebApplication spWebApp = SPWebApplication.Lookup(new Uri("http://localhost"));
        // There is no try block here: a failed Lookup or a missing Default zone throws to the
        // caller. The result is the physical folder of the IIS site that serves the Default zone.
        return spWebApp.IisSettings[SPUrlZone.Default].Path.FullName;
      }
    }

    /// <summary>
    /// The path of the web site where SharePoint is installed for specified URL
    /// </summary>
    public static string GetSpWebsitePathByUrl(string url)
    {
      try
      {
        // Unlike SPWebsitePath, this variant logs the error at debug level and returns null
        // instead of throwing.
        SPWebApplication spWebApp = SPWebApplication.Lookup(new Uri(url));
        return spWebApp.IisSettings[SPUrlZone.Default].Path.FullName;
      }
      catch (Exception ex)
      {
        PlugInLogger.AddDebug(ex.Message);
      }
      return null;
    }

    /// <summary>
    /// The name of the web site where SharePoint is installed.
    /// </summary>
    public static string SPWebsiteName
    {
      get
      {
        // the complete SharePoint infrastructure shall be installed in the root site
        SPWebApplication spWebApp = SPWebApplication.Lookup(new Uri("http://localhost"));
        // ServerComment is the IIS site description, the name shown in IIS Manager. Exceptions
        // propagate, as in SPWebsitePath.
        return spWebApp.IisSettings[SPUrlZone.Default].ServerComment;
      }
    }

    /// <summary>
    /// The name of the web site where SharePoint is installed for specified URL
    /// </summary>
    public static string GetSpWebsiteNameByUrl(string url)
    {
      try
      {
        SPWebApplication spWebApp = SPWebApplication.Lookup(new Uri(url));
        return spWebApp.IisSettings[SPUrlZone.Default].ServerComment;
      }
      catch (Exception ex)
      {
        PlugInLogger.AddDebug(ex.Message);
      }
      return null;
    }
	
   	/// <summary>
    /// The port of the web site where SharePoint is installed.
    /// </summary>
    public static int GetSpWebsitePortByUrl(string url)
    {
      try
      {
        Uri spWebAppUrl = new Uri(url);
        PlugInLogger.AddDebug(string.Format("SharePoint web application port = '{0}'", spWebAppUrl.Port));
        return spWebAppUrl.Port;
      }
      catch (Exception ex)
      {
        PlugInLogger.AddDebug(ex.Message);
      }
      // 80 is returned only when the URL cannot be parsed, for example when it is null or
      // malformed. It is not a sign that port 80 was found.
      return 80;
    }
	
    /// <summary>
    /// Gets the root site URL
    /// </summary>
    public static string SPRootSiteUrl
    {
        get
        {
            try
            {
                // SPSite.Url is the site collection URL as SharePoint reports it, which may differ
                // from the literal localhost URL that was opened.
                using (SPSite site = new SPSite("http://localhost"))
                {
                    return site.Url;
                }
            }
            catch
            {
            }
            return "http://" + Environment.MachineName;
        }
    }

    /// <summary>
    /// Gets the SMTP send to address
    /// </summary>
    public static string SPSendToMailAddress
    {
        get
        {
            try
            {
                // Sender address from the outgoing e-mail settings of the localhost web
                // application. Any failure yields "" rather than null.
                using (SPSite site = new SPSite("http://localhost"))
                {
                    return site.WebApplication.OutboundMailSenderAddress;
                }
            }
            catch
            {
            }
            return "";
        }
    }

    /// <summary>
    /// Gets the SMTP reply to address
    /// </summary>
    public static string SPReplyToMailAddress
    {
        get
        {
            try
            {
                using (SPSite site = new SPSite("http://localhost"))
                {
                    return site.WebApplication.OutboundMailReplyToAddress;
                }
            }
            catch
            {
            }
            return "";
        }
    }

    /// <summary>
    /// Gets the SMTP server
    /// </summary>
    public static string SPSmtpServer
    {
        get
        {
            try
            {
                // The outbound mail service instance name is used as the SMTP server. If no
                // outgoing mail is configured, the null reference throws and is swallowed, so the
                // result is "".
                using (SPSite site = new SPSite("http://localhost"))
                {
                    return site.WebApplication.OutboundMailServiceInstance.Name;
                }
            }
            catch
            {
            }
            return "";
        }
    }

    /// <summary>
    /// Gets the filepath of the stsadm.exe (12 hive)
    /// </summary>
    private static string stsAdmFile
    {
        get
        {
            // Built from the same 12.0 Location registry value as SharedWebServerExtensionsPath
            // but read through RegistryUtilities, and never cached. Null means not found. A
            // Process started with that null FileName throws, and the caller's catch logs it as a
            // failure.
            string path = null;
            try
            {
                String sppath = RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0", "Location");
                if (!string.IsNullOrEmpty(sppath))
                {
                    path = System.IO.Path.Combine(sppath, "bin\\stsadm.exe");
                }
            }
            catch
            {
            }
            return path;
        }
    }

    /// <summary>
    /// Escapes a value for use inside a quoted command line argument
    /// </summary>
    private static string escapeArgument(string value)
    {
      // Follows the Windows command-line quoting rules so a value stays one argument inside
      // surrounding quotes. Null and "" are returned unchanged.
      if (string.IsNullOrEmpty(value))
        return value;
      // Each double quote is escaped with a backslash, and the backslashes directly before it are
      // doubled. For example, a\"b becomes a\\\"b, which the child process parses back to a\"b.
      value = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
      // Trailing backslashes are doubled so they cannot escape the closing quote the caller
      // appends. For example, C:\dir\ becomes C:\dir\\, which still arrives as C:\dir\.
      return Regex.Replace(value, @"(\\+)$", "$1$1");
    }

    /// <summary>
    /// Reads both redirected streams of a running process until they end
    /// </summary>
    internal static void readProcessOutput(Process process, out string output, out string error)
    {
      // Both redirected pipes are drained at the same time. Stderr is read on a helper thread
      // while stdout is read on the caller's thread. Reading one stream to its end first could
      // block if the child filled the other pipe's buffer and waited.
      string errorText = null;
      Thread errorReader = new Thread(new ThreadStart(delegate() { errorText = process.StandardError.ReadToEnd(); }));
      errorReader.Start();
      output = process.StandardOutput.ReadToEnd();
      // Join ensures the helper thread has finished and its errorText write is visible before it
      // is copied to the out parameter. It also means this method returns only after the child has
      // closed both streams.
      errorReader.Join();
      error = errorText;
    }


    /// <summary>
    /// Gets the URL of the site collection
    /// </summary>
    /// <param name="siteUrl"></param>
    /// <returns></returns>
    public static string SiteCollectionUrl(string siteUrl)
    {
        try
        {
            // Returns the URL of the site collection that contains siteUrl, which may be shorter
            // than siteUrl. Failure is logged under the LCID message key and yields null.
            using (SPSite site = new SPSite(siteUrl))
            {
                return site.Url;
            }
        }
        catch (Exception ex)
        {
            PlugInLogger.Add("wss_GetSharePointLcid_failure_Exception", siteUrl, ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Gets the web URL
    /// </summary>
    /// <param name="siteUrl"></param>
    /// <returns></returns>
    public static string WebUrl(string siteUrl)
    {
      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            string siteCollectionUrl = site.Url;
            string webUrl = web.Url;
            if (siteCollectionUrl.Length < webUrl.Length)
              webUrl = webUrl.Substring(siteCollectionUrl.Length + 1);
            else
              webUrl = "";
            return webUrl;
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_GetSharePointLcid_failure_Exception", siteUrl, ex.Message);
      }
      return null;
    }

    /// <summary>
    /// Gets the name of the pages list
    /// </summary>
    public static string PagesListName(string siteUrl)
    {
      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            // Returns the pages library name of a publishing web. Any failure, such as the web not
            // being a publishing web, gives "" and is not logged.
            return PublishingWeb.GetPagesListName(web);
          }
        }
      }
      catch (Exception)
      {
      }
      return "";
    }

    /// <summary>
    /// Installs a site template provided by .stp-file
    /// </summary>
    /// <param name="stpFilePath">path of site template file (.stp)</param>
    /// <param name="title">Title (for installed template list)</param>
    /// <param name="description">description (for installed template list)</param>
    /// <returns>success: true; failure: false</returns>
    public static bool InstallSiteTemplate(string stpFilePath, string title, string description)
    {
        PlugInLogger.Add("wss_InstallSiteTemplate_begin", title, stpFilePath);

        // The .stp file must exist locally. Otherwise the call is logged and false is returned
        // before stsadm runs.
        if (string.IsNullOrEmpty(stpFilePath) || !File.Exists(stpFilePath))
        {
            PlugInLogger.Add("wss_InstallSiteTemplate_TemplateNotFound", title, stpFilePath);
            return false;
        }

        bool success = false;
        Process process = null;
        try
        {
            process = new Process();
            process.StartInfo.FileName = stsAdmFile;
            // Runs stsadm addtemplate. Title and description pass through escapeArgument before
            // they are put between the quotes.
            process.StartInfo.Arguments = string.Format(" -o addtemplate -filename \"{0}\" -title \"{1}\" -description \"{2}\"", stpFilePath, escapeArgument(title), escapeArgument(description));
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;

            // Output is read while the process runs, and ExitCode 0 is the only success
            // signal.
            if (process.Start())
            {
                string output, error;
                readProcessOutput(process, out output, out error);
                process.WaitForExit();

                PlugInLogger.Add("wss_InstallSiteTemplate_processOutput", output);
                PlugInLogger.Add("wss_InstallSiteTemplate_processError", error);
                success = (process.ExitCode == 0);
            }

            if (success)
                PlugInLogger.Add("wss_InstallSiteTemplate_success", title, stpFilePath);
            else
                PlugInLogger.Add("wss_InstallSiteTemplate_failure", title, stpFilePath);
        }
        catch (Exception ex)
        {
            PlugInLogger.Add("wss_InstallSiteTemplate_failure_Exception", title, stpFilePath, ex.Message);
        }
        finally
        {
            // If an exception left stsadm running, it is killed so the installer does not leave an
            // orphan process. HasExited throws for a process that never started, and the empty
            // catch absorbs that.
            try
            {
                if ((process != null) && (!process.HasExited))
                    process.Kill();
            }
            catch
            {
            }
        }
        return success;
    }

    /// <summary>
    /// Uninstalls a previously installed site template
    /// </summary>
    /// <param name="title">Title (for installed template list)</param>
    /// <returns>success: true; failure: false</returns>
    public static bool UninstallSiteTemplate(string title)
    {
      PlugInLogger.Add("wss_UninstallSiteTemplate_begin", title);

      bool success = false;
      Process process = null;
      try
      {
        process = new Process();
        process.StartInfo.FileName = stsAdmFile;
        // Runs stsadm deletetemplate with the escaped title. The title must match the one given to
        // InstallSiteTemplate.
        process.StartInfo.Arguments = string.Format(@" -o deletetemplate -title ""{0}""", escapeArgument(title));
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;

        // Output is drained before WaitForExit. Waiting first could block forever if stsadm filled
        // a redirected pipe. Exit code 0 is the only success signal.
        if (process.Start())
        {
          string output, error;
          readProcessOutput(process, out output, out error);
          process.WaitForExit();

          PlugInLogger.Add("wss_UninstallSiteTemplate_processOutput", output);
          PlugInLogger.Add("wss_UninstallSiteTemplate_processError", error);
          success = (process.ExitCode == 0);
        }

        if (success)
          PlugInLogger.Add("wss_UninstallSiteTemplate_success", title);
        else
          PlugInLogger.Add("wss_UninstallSiteTemplate_failure", title);
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_UninstallSiteTemplate_failure_Exception", title, ex.Message);
      }
      finally
      {
        try 
        { 
          if ((process != null) && (!process.HasExited)) 
            process.Kill(); 
        } 
        catch 
        {
        }
      }
      return success;
    }

    /// <summary>
    /// Deploys and installs a WSP solution. 
    /// </summary>
    /// <param name="solutionFile"></param>
    /// <returns></returns>
    public static bool DeploySolution(string solutionFile)
    {

        PlugInLogger.Add("wss_ActivateFeature_begin", solutionFile);

        bool success = false;
        Process process = null;
        try
        {
            // The directory and file name are split apart because stsadm is started in the
            // solution's directory and given only the bare file name.
            string sourcePath = Path.GetDirectoryName(solutionFile);
            string sourceFile = Path.GetFileName(solutionFile);
            if (!File.Exists(solutionFile))
            {
                PlugInLogger.Add("wss_ActivateFeature_failure_FeatureNotFound", sourceFile);
                return false;
            }

            // One Process object is reused for three sequential stsadm runs. Only the Arguments
            // change between them, and each Start begins a new process after the previous one has
            // exited.
            process = new Process();
            process.StartInfo.FileName = stsAdmFile;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.WorkingDirectory = sourcePath;
            // Step 1: addsolution adds the .wsp file to the farm solution store.
            process.StartInfo.Arguments = string.Format(@"-o addsolution -filename ""{0}""", sourceFile);
            if (process.Start())
            {
                string output, error;
                readProcessOutput(process, out output, out error);
                process.WaitForExit();
                PlugInLogger.Add("wss_ActivateFeature_processOutput", output);
                PlugInLogger.Add("wss_ActivateFeature_processError", error);
            }

            // Step 2: deploysolution addresses the solution by its file name, which is the name
            // addsolution registered it under. The -immediate flag schedules the deployment job
            // for now.
            process.StartInfo.Arguments = string.Format(@"-o deploysolution -name ""{0}"" -immediate", sourceFile);
            if (process.Start())
            {
                string output, error;
                readProcessOutput(process, out output, out error);
                process.WaitForExit();
                PlugInLogger.Add("wss_ActivateFeature_processOutput", output);
                PlugInLogger.Add("wss_ActivateFeature_processError", error);
            }

            // Step 3: execadmsvcjobs runs the pending administrative timer jobs, so the deployment
            // scheduled in step 2 completes before this method returns.
            process.StartInfo.Arguments = string.Format(@"-o execadmsvcjobs");
            if (process.Start())
            {
                string output, error;
                readProcessOutput(process, out output, out error);
                process.WaitForExit();
                PlugInLogger.Add("wss_ActivateFeature_processOutput", output);
                PlugInLogger.Add("wss_ActivateFeature_processError", error);
            }
            // Success here means the three runs completed without an exception. Their exit codes
            // are only logged through the output and error text, not tested.
            success = true;
        }
        catch (Exception ex)
        {
            PlugInLogger.Add("wss_ActivateFeature_failure_Exception", solutionFile, ex.Message);
        }
        finally
        {
            try
            {
                if ((process != null) && (!process.HasExited))
                    process.Kill();
            }
            catch
            {
            }
        }

        return success;
    }

    /// <summary>
    /// Installs a WSS/MOSS Feature
    /// </summary>
    /// <param name="featureFolderName">relative path of feature folder (located in \TEMPLATE\FEATURES</param>
    /// <returns>success: true; failure: false</returns>
    public static bool InstallFeature(string featureFolderName)
    {
      PlugInLogger.Add("wss_InstallFeature", featureFolderName);

      bool success = false;
      Process process = null;
      try
      {
        // The feature must already be on disk at FEATURES\<folder>\Feature.xml. The check uses the
        // full path, while stsadm is given the folder-relative form.
        string sourcePath = Path.Combine(FeaturesPath, featureFolderName);
        string sourceFile = Path.Combine(sourcePath, "Feature.xml");
        if (!File.Exists(sourceFile))
        {
          PlugInLogger.Add("wss_InstallFeature_failure_FeatureNotFound", featureFolderName);
          return false;
        }

        process = new Process();
        process.StartInfo.FileName = stsAdmFile;
        // installfeature takes the path relative to the FEATURES directory, for example
        // MyFeature\Feature.xml. The -force flag lets it proceed when the feature is already
        // installed.
        process.StartInfo.Arguments = string.Format(@" -o installfeature -filename ""{0}\Feature.xml"" -force", featureFolderName);
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        process.StartInfo.WorkingDirectory = sourcePath;

        if (process.Start())
        {
          string output, error;
          readProcessOutput(process, out output, out error);
          process.WaitForExit();

          PlugInLogger.Add("wss_InstallFeature_processOutput", output);
          PlugInLogger.Add("wss_InstallFeature_processError", error);
          // An exit code of 0 is the only success signal, and it is logged as success or failure
          // with the folder name.
          success = (process.ExitCode == 0);
        }

        if (success)
          PlugInLogger.Add("wss_InstallFeature_success", featureFolderName);
        else
          PlugInLogger.Add("wss_InstallFeature_failure", featureFolderName);
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_InstallFeature_failure_Exception", featureFolderName, ex.Message);
      }
      finally
      {
        try 
        { 
          if ((process != null) && (!process.HasExited)) 
            process.Kill(); 
        } 
        catch 
        {
        }
      }
      return success;
    }

    /// <summary>
    /// Uninstalls a WSS/MOSS Feature
    /// </summary>
    /// <param name="featureFolderName">relative path of feature folder (located in \TEMPLATE\FEATURES</param>
    /// <returns>success: true; failure: false</returns>
    public static bool UninstallFeature(string featureFolderName)
    {
      PlugInLogger.Add("wss_UninstallFeature_begin", featureFolderName);

      bool success = false;
      Process process = null;
      try
      {
        // The same on-disk check as InstallFeature. A missing Feature.xml makes uninstalling fail,
        // whereas DeactivateFeature treats it as success.
        string sourcePath = Path.Combine(FeaturesPath, featureFolderName);
        string sourceFile = Path.Combine(sourcePath, "Feature.xml");
        if (!File.Exists(sourceFile))
        {
          PlugInLogger.Add("wss_UninstallFeature_failure_FeatureNotFound", featureFolderName);
          return false;
        }

        process = new Process();

        process.StartInfo.FileName = stsAdmFile;
        process.StartInfo.Arguments = string.Format(@" -o uninstallfeature -filename ""{0}\Feature.xml"" -force", featureFolderName);
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        process.StartInfo.WorkingDirectory = sourcePath;

        if (process.Start())
        {
          string output, error;
          readProcessOutput(process, out output, out error);
          process.WaitForExit();

          PlugInLogger.Add("wss_UninstallFeature_processOutput", output);
          PlugInLogger.Add("wss_UninstallFeature_processError", error);
          success = (process.ExitCode == 0);
        }

        if (success)
          PlugInLogger.Add("wss_UninstallFeature_success", featureFolderName);
        else
          PlugInLogger.Add("wss_UninstallFeature_failure", featureFolderName);
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_UninstallFeature_failure_Exception", featureFolderName, ex.Message);
      }
      finally
      {
        try 
        { 
          if ((process != null) && (!process.HasExited)) 
            process.Kill(); 
        } 
        catch 
        {
        }
      }
      return success;
    }

    /// <summary>
    /// Activates a WSS/MOSS Feature
    /// </summary>
    /// <param name="featureFolderName">relative path of feature folder (located in \TEMPLATE\FEATURES</param>
    /// <returns>success: true; failure: false</returns>
    public static bool ActivateFeature(string featureFolderName, string url)
    {
      PlugInLogger.Add("wss_ActivateFeature_begin", featureFolderName, url);

      bool success = false;
      Process process = null;
      try
      {
        string sourcePath = Path.Combine(FeaturesPath, featureFolderName);
        string sourceFile = Path.Combine(sourcePath, "Feature.xml");
        if (!File.Exists(sourceFile))
        {
          PlugInLogger.Add("wss_ActivateFeature_failure_FeatureNotFound", featureFolderName);
          return false;
        }

        process = new Process();
        process.StartInfo.FileName = stsAdmFile;
        // The URL is escaped and quoted. -force asks stsadm to activate even if the feature is
        // already active at that scope.
        process.StartInfo.Arguments = string.Format(@" -o activatefeature -filename ""{0}\Feature.xml"" -url ""{1}""  -force", featureFolderName, escapeArgument(url));
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        process.StartInfo.WorkingDirectory = sourcePath;

        if (process.Start())
        {
          string output, error;
          readProcessOutput(process, out output, out error);
          process.WaitForExit();

          PlugInLogger.Add("wss_ActivateFeature_processOutput", output);
          PlugInLogger.Add("wss_ActivateFeature_processError", error);
          success = (process.ExitCode == 0);
        }

        if (success)
          PlugInLogger.Add("wss_ActivateFeature_success", featureFolderName);
        else
          PlugInLogger.Add("wss_ActivateFeature_failure", featureFolderName);
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_ActivateFeature_failure_Exception", featureFolderName, ex.Message);
      }
      finally
      {
        try 
        { 
          if ((process != null) && (!process.HasExited)) 
            process.Kill(); 
        } 
        catch 
        {
        }
      }

      return success;
    }

    /// <summary>
    /// Deactivates a WSS/MOSS Feature
    /// </summary>
    /// <param name="featureFolderName">relative path of feature folder (located in \TEMPLATE\FEATURES</param>
    /// <returns>success: true; failure: false</returns>
    public static bool DeactivateFeature(string featureFolderName, string url)
    {
      PlugInLogger.Add("wss_DeactivateFeature_begin", featureFolderName, url);

      bool success = false;
      Process process = null;
      try
      {
        string sourcePath = Path.Combine(FeaturesPath, featureFolderName);
        string sourceFile = Path.Combine(sourcePath, "Feature.xml");
        // A missing Feature.xml counts as success, so uninstall sequences can continue when the
        // feature files are already gone.
        if (!File.Exists(sourceFile))
        {
          // assume feature is not installed
          return true;
        }

        process = new Process();

        process.StartInfo.FileName = stsAdmFile;
        // deactivatefeature mirrors ActivateFeature's arguments. The URL picks the scope the
        // feature was activated at.
        process.StartInfo.Arguments = string.Format(@" -o deactivatefeature -filename ""{0}\Feature.xml"" -url ""{1}"" -force", featureFolderName, escapeArgument(url));
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        process.StartInfo.WorkingDirectory = sourcePath;

        if (process.Start())
        {
          string output, error;
          readProcessOutput(process, out output, out error);
          process.WaitForExit();

          PlugInLogger.Add("wss_DeactivateFeature_processOutput", output);
          PlugInLogger.Add("wss_DeactivateFeature_processError", error);
          success = (process.ExitCode == 0);
        }

        if (success)
          PlugInLogger.Add("wss_DeactivateFeature_success", featureFolderName);
        else
          PlugInLogger.Add("wss_DeactivateFeature_failure", featureFolderName);
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_DeactivateFeature_failure_Exception", featureFolderName, ex.Message);
      }
      finally
      {
        try 
        { 
          if ((process != null) && (!process.HasExited)) 
            process.Kill(); 
        } 
        catch 
        {
        }
      }

      return success;
    }

    /// <summary>
    /// Gets the LCID of the site collection
    /// </summary>
    /// <param name="siteUrl"></param>
    /// <returns>the LCID</returns>
    public static string DetectSharePointLcid(string siteUrl)
    {
      PlugInLogger.Add("wss_GetSharePointLcid_begin", siteUrl);
      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            // web.Language is the numeric locale id, for example 1033, returned as the string
            // "1033". Null means the site could not be opened.
            string lcid = web.Language.ToString();
            PlugInLogger.Add("wss_GetSharePointLcid_success", siteUrl, lcid);
            return lcid;
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_GetSharePointLcid_failure_Exception", siteUrl, ex.Message);
      }
      return null;
    }

    public static void CreateSiteNavigationEntry(string siteUrl, string entryText, string entryLink)
    {
      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            // Setting UseShared to false stops the web from inheriting its parent's top
            // navigation, so the entry is added to this web's own bar.
            if (web.Navigation.UseShared)
              web.Navigation.UseShared = false;

            SPNavigationNodeCollection topNavigationBar = web.Navigation.TopNavigationBar;
            SPNavigationNode node = null;
            // The first node whose Title matches exactly, case-sensitive, is reused, so calling
            // again with the same text updates that node instead of adding a duplicate.
            for (int i = 0, j = topNavigationBar.Count; i < j; i++)
            {
              if (topNavigationBar[i].Title == entryText)
              {
                node = topNavigationBar[i];
                break;
              }
            }
            if (node == null)
            {
              // A link starting with "http" (which also covers "https") is added as external.
              // Server-relative links such as "/sites/a/page.aspx" are not.
              bool isExternal = (entryLink.StartsWith("http"));
              node = new SPNavigationNode(entryText, entryLink, isExternal);
              topNavigationBar.AddAsLast(node);
              // The node is added to the collection before its NodeType property is set, because
              // Update persists the property on a node that already belongs to the bar.
              node.Properties["NodeType"] = NodeTypes.AuthoredLinkPlain.ToString();
              node.Update();
            }
            else
            {
              // For an existing node only its Url is reassigned. Its title and position stay as
              // they were.
              node.Url = entryLink;
            }

            web.Update();
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.AddDebug(string.Format("Failed to create navigation entry '{0}' [{1}]", entryText, ex.Message));
      }
    }


    public static void RemoveSiteNavigationEntry(string siteUrl, string entryText)
    {
      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            SPNavigationNodeCollection topNavigationBar = web.Navigation.TopNavigationBar;
            bool madeChanges = false;
            // Only the first node with a matching title is deleted. Inheritance is switched off
            // only when a match exists, so a web with no such entry is left untouched.
            for (int i = 0, j = topNavigationBar.Count; i < j; i++)
            {
              if (topNavigationBar[i].Title == entryText)
              {
                if (web.Navigation.UseShared)
                  web.Navigation.UseShared = false;
                topNavigationBar.Delete(topNavigationBar[i]);
                madeChanges = true;
                break;
              }
            }
            if (madeChanges)
              web.Update();
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.AddDebug(string.Format("Failed to remove navigation entry '{0}' [{1}]", entryText, ex.Message));
      }
    }

    /// <summary>
    /// Copies a file  from source filepath to a destination document library
    /// </summary>
    /// <param name="siteId">siteid</param>
    /// <param name="webId">webid</param>
    /// <param name="listId">listid</param>
    /// <param name="srcPath">the source filepath</param>
    /// <param name="checkIn"></param>
    /// <param name="approve"></param>
    public static void UploadFileToSharePoint(Guid siteId, Guid webId, Guid listId, string srcPath, bool checkIn, bool approve)
    {
      string spFileName = Path.GetFileName(srcPath);
      PlugInLogger.Add("wss_UploadFileToSharePoint_begin", spFileName, srcPath);

      try
      {
        if (!File.Exists(srcPath))
        {
          PlugInLogger.Add("wss_UploadFileToSharePoint_failure_SourceFileNotFound", spFileName, srcPath);
          return;
        }

        // The target is the list's root folder, reached by IDs as stored in SPListInfo, for
        // example entries from SPRootSiteInfoList.
        using (SPSite site = new SPSite(siteId))
        {
          using (SPWeb web = site.AllWebs[webId])
          {
            SPList list = web.Lists[listId];
            SPFolder folder = list.RootFolder;

            string spFolderUrl = folder.ServerRelativeUrl;
            // The upload overwrites any file with the same name and follows uploadFile's
            // check-out, title, check-in and approval rules.
            uploadFile(new FileInfo(srcPath), folder, checkIn, approve);
            folder.Update();

            PlugInLogger.Add("wss_UploadFileToSharePoint_success", spFileName, srcPath, spFolderUrl);
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_UploadFileToSharePoint_failure_Exception", spFileName, srcPath, ex.Message);
      }
    }

    /// <summary>
    /// Copies a file from source filepath to a destination library by site and folder url
    /// </summary>
    /// <param name="siteUrl">site url</param>
    /// <param name="folderUrl">library url</param>
    /// <param name="srcPath">source filepath</param>
    /// <param name="checkIn"></param>
    /// <param name="approve"></param>
    public static void UploadFileToSharePoint(string siteUrl, string folderUrl, string srcPath, bool checkIn, bool approve)
    {
      string spFileName = Path.GetFileName(srcPath);
      PlugInLogger.Add("wss_UploadFileToSharePoint_begin", spFileName, srcPath);

      try
      {
        if (!File.Exists(srcPath))
        {
          PlugInLogger.Add("wss_UploadFileToSharePoint_failure_SourceFileNotFound", spFileName, srcPath);
          return;
        }

        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            // folderUrl is resolved against the opened web. It is then replaced by the
            // server-relative URL only so the success log shows the full location.
            SPFolder folder = web.GetFolder(folderUrl);
            folderUrl = folder.ServerRelativeUrl;
            uploadFile(new FileInfo(srcPath), folder, checkIn, approve);
            folder.Update();

            PlugInLogger.Add("wss_UploadFileToSharePoint_success", folderUrl, spFileName, srcPath);
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_UploadFileToSharePoint_failure_Exception", spFileName, srcPath, ex.Message);
      }
    }

    /// <summary>
    /// Copies folder content from source directory to a destination document library
    /// </summary>
    /// <param name="siteUrl">site url</param>
    /// <param name="folderUrl">folder url</param>
    /// <param name="srcPath">the source directory path</param>
    /// <param name="checkIn"></param>
    /// <param name="approve"></param>
    public static void UploadFolderToSharePoint(string siteUrl, string folderUrl, string srcPath, bool checkIn, bool approve)
    {
      string folderName = Path.GetFileName(srcPath);
      PlugInLogger.Add("wss_UploadFolderToSharePoint_begin", siteUrl, folderUrl, folderName, srcPath);

      try
      {
        if (!Directory.Exists(srcPath))
        {
          PlugInLogger.Add("wss_UploadFolderToSharePoint_failure_SourceFolderNotFound", siteUrl, folderUrl, folderName, srcPath);
          return;
        }

        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            // The whole local directory tree is copied into this folder. Failures for single files
            // are logged inside uploadFolder, while a failure creating a subfolder aborts the rest
            // and is logged here.
            SPFolder folder = web.GetFolder(folderUrl);
            uploadFolder(new DirectoryInfo(srcPath), folder, checkIn, approve);
            folder.Update();
            PlugInLogger.Add("wss_UploadFolderToSharePoint_success", siteUrl, folderUrl, folderName, srcPath);
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_UploadFolderToSharePoint_failure_Exception", siteUrl, folderUrl, folderName, srcPath, ex.Message);
      }
    }

    /// <summary>
    /// Assigns the default welcome page for the site
    /// </summary>
    /// <param name="siteUrl">the site url</param>
    /// <param name="newWelcomePageUrl">the url of the new welcome page</param>
    /// <returns>url of the old welcome page, empty if failure</returns>
    public static string ReAssignWelcomePage(string siteUrl, string newWelcomePageUrl)
    {
        PlugInLogger.Add("wss_ReAssignWelcomePage_begin", siteUrl, newWelcomePageUrl);
        try
        {
            using (SPSite site = new SPSite(siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // The welcome page is a property of the web's root folder and only takes
                    // effect once rootFolder.Update runs.
                    SPFolder rootFolder = web.RootFolder;

                    string oldWelcomePageUrl = rootFolder.WelcomePage;

                    rootFolder.WelcomePage = newWelcomePageUrl;

                    rootFolder.Update();
                    web.Dispose();

                    PlugInLogger.Add("wss_ReAssignWelcomePage_success", siteUrl, newWelcomePageUrl);
                    // The previous welcome page is returned so the caller can restore it later.
                    // Failure returns "", which cannot be told apart from a previously empty
                    // welcome page.
                    return oldWelcomePageUrl;
                }
            }
        }
        catch (Exception ex)
        {
            PlugInLogger.Add("wss_ReAssignWelcomePage_failure_Exception", siteUrl, newWelcomePageUrl, ex.Message);
        }

        return "";
    }

    /// <summary>
    /// Files of the directory are uploaded first, then each subdirectory gets a matching SharePoint
    /// subfolder and is processed recursively. Hidden and system files are included, since GetFiles
    /// applies no filter.
    /// </summary>
    private static void uploadFolder(DirectoryInfo srcFolder, SPFolder spFolder, bool checkIn, bool approve)
    {
      FileInfo[] srcFiles = srcFolder.GetFiles();
      for (int i = 0, i2 = srcFiles.Length; i < i2; i++)
      {
        // Each file failure is logged and skipped so one bad file does not stop the rest of the
        // folder.
        try
        {
          uploadFile(srcFiles[i], spFolder, checkIn, approve);
        }
        catch (Exception ex)
        {
          PlugInLogger.Add("wss_UploadFolderToSharePoint_uploadFile_failure_Exception", spFolder.Url, srcFiles[i].Name, srcFiles[i].FullName, ex.Message);
        }
      }
      DirectoryInfo[] srcDirectories = srcFolder.GetDirectories();
      for (int i = 0, i2 = srcDirectories.Length; i < i2; i++)
      {
        // The subfolder is added without a try block. An exception here, for example a name
        // SharePoint rejects, ends this level and propagates to UploadFolderToSharePoint's catch.
        SPFolder subSPFolder = spFolder.SubFolders.Add(srcDirectories[i].Name);
        uploadFolder(srcDirectories[i], subSPFolder, checkIn, approve);
      }
    }

    private static void uploadFile(FileInfo srcFile, SPFolder spFolder, bool checkIn, bool approve)
    {
      SPFile spFile;

      byte[] spFileBinary = null;
      // The whole source file is loaded into memory before SharePoint is touched. The array length
      // comes from the stream length.
      using (FileStream srcFileStream = srcFile.OpenRead())
      {
        spFileBinary = new byte[srcFileStream.Length];
        srcFileStream.Read(spFileBinary, 0, spFileBinary.Length);
      }
           
      // If a file with this name already exists and is not checked out, it is checked out first so
      // the overwrite below lands in a checked-out version. When the file does not exist, the
      // indexer throws and the catch ignores it.
      try
      {

        spFile = spFolder.Files[srcFile.Name];
        if (spFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
        {
          spFile.CheckOut();
        }
      }
      catch
      {
      }

      // Add with overwrite true replaces the content of an existing file of that name, or creates
      // a new one.
      spFile = spFolder.Files.Add(srcFile.Name, spFileBinary, true);

      SPListItem spFileItem = spFile.Item;
      if (spFileItem != null)
      {
        // The comparison is case-insensitive. Three page names get fixed titles, and any other
        // file is titled with its name without extension, for example "Welcome.aspx" becomes
        // "Welcome".
        switch(srcFile.Name.ToLower())
        {
          case "topicstructured.aspx":
            spFileItem["Title"] = "Topic Structured";
            break;
          case "topicunstructured.aspx":
            spFileItem["Title"] = "Topic UnStructured";
            break;
          case "topicbinary.aspx":
            spFileItem["Title"] = "Topic Binary";
            break;
          default:
            spFileItem["Title"] = Path.GetFileNameWithoutExtension(srcFile.Name);
            break;
        }
        try
        {
          // The Group column is filled only when the library defines it. Any error setting it is
          // ignored so the upload still goes on.
          if (spFileItem.Fields.ContainsField("Group"))
          {
            spFileItem["Group"] = "!HNSPE";
          }
        }
        catch
        {
        }
        spFileItem.Update();
      }

      // A major check-in happens only when requested and the file is still checked out, for
      // example after the check-out above or in a library that requires it. Approval is attempted
      // only after a check-in and only when the parent list has content approval enabled.
      if (checkIn && (spFile.CheckOutStatus != SPFile.SPCheckOutStatus.None))
      {
        spFile.CheckIn("", SPCheckinType.MajorCheckIn);
        try
        {
          if (approve && spFile.Item.ParentList.EnableModeration)
            spFile.Approve("");
        }
        catch { }
      }

      spFile.Update();
    }

    /// <summary>
    /// Creates a text file with the specified content
    /// </summary>
    public static void UploadTextContentToSharePoint(string siteUrl, string folderUrl, string fileName, string text, bool checkIn, bool approve)
    {
      // The full text content is written to the log, both at the start and on success or failure.
      PlugInLogger.Add("wss_UploadTextContentToSharePoint_begin", siteUrl, folderUrl, fileName, text);

      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            SPFolder folder = web.GetFolder(folderUrl);
            using (MemoryStream stream = new MemoryStream())
            {
              // The StreamWriter uses its default encoding (UTF-8 without a byte order mark),
              // which matches the UTF8 reader in DownloadTextContentFromSharePoint. The writer is
              // not disposed, because that would close the MemoryStream before it is uploaded.
              StreamWriter sw = new StreamWriter(stream);
              sw.Write(text);
              sw.Flush();
              // The stream is rewound after Flush because Files.Add reads from the current
              // position. Without it an empty file would be stored.
              stream.Position = 0;
              SPFile file;
              // Same existing-file check-out and later check-in and approval rules as uploadFile,
              // but no Title or Group metadata is set.
              try
              {

                file = folder.Files[fileName];
                if (file.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                  file.CheckOut();
              }
              catch
              {
              }
              file = folder.Files.Add(fileName, stream, true);

              if (checkIn && (file.CheckOutStatus != SPFile.SPCheckOutStatus.None))
              {
                file.CheckIn("", SPCheckinType.MajorCheckIn);
                try
                {
                  if (approve && file.Item.ParentList.EnableModeration)
                    file.Approve("");
                }
                catch{}
              }

              file.Update();
            }
            PlugInLogger.Add("wss_UploadTextContentToSharePoint_success", siteUrl, folderUrl, fileName, text);
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_UploadTextContentToSharePoint_failure_Exception", siteUrl, folderUrl, fileName, text, ex.Message);
      }
    }
    /// <summary>
    /// Reads a text file with the absolute url
    /// </summary>
    public static string DownloadTextContentFromSharePoint(string siteUrl, string folderUrl, string fileName)
    {
      PlugInLogger.Add("wss_DownloadTextContentFromSharePoint_begin", siteUrl, folderUrl, fileName);

      string text = null;
      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            SPFolder folder = web.GetFolder(folderUrl);
            SPFile file = folder.Files[fileName];
            // The file is decoded as UTF-8. A missing file makes the indexer throw, which is
            // logged, and null is returned.
            using (StreamReader reader = new StreamReader(file.OpenBinaryStream(), Encoding.UTF8))
            {
              text = reader.ReadToEnd();
              PlugInLogger.Add("wss_DownloadTextContentToSharePoint_success", siteUrl, folderUrl, fileName, text);
            }
          }
        }
      }
      catch(Exception ex)
      {
        PlugInLogger.Add("wss_DownloadTextContentToSharePoint_failure_Exception", siteUrl, folderUrl, fileName, ex.Message);
      }

      return text;
    }

    /// <summary>
    /// The first item whose Name equals itemName is saved with UpdateOverwriteVersion. That raises
    /// the list's update events without creating a new version. Any failure, or no matching item,
    /// does nothing.
    /// </summary>
    public static void InvokeEventReceiver(SPListInfo listInfo, string itemName)
    {
      try
      {
        using (SPSite site = new SPSite(listInfo.SiteId))
        {
          using (SPWeb web = site.AllWebs[listInfo.WebId])
          {
            SPList list = web.Lists[listInfo.Id];
            for (int i = 0, j = list.Items.Count; i < j; i++)
            {
              SPListItem spFileItem = list.Items[i];
              if (spFileItem.Name == itemName)
              {
                spFileItem.UpdateOverwriteVersion();
                break;
              }
            }
          }
        }
      }
      catch
      {
      }
    }

    public static void DeleteFolderFromSharePoint(string siteUrl, string folderUrl)
    {
      PlugInLogger.Add("wss_DeleteFolderFromSharePoint_begin", siteUrl, folderUrl);

      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            // The folder and everything in it is deleted. Failures are logged, not rethrown.
            SPFolder folder = web.GetFolder(folderUrl);
            folder.Delete();
            PlugInLogger.Add("wss_DeleteFolderFromSharePoint_success", siteUrl, folderUrl);
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_DeleteFolderFromSharePoint_failure_Exception", siteUrl, folderUrl, ex.Message);
      }
    }

    public static void DeleteFileFromSharePoint(string siteUrl, string folderUrl, string fileName)
    {
        PlugInLogger.Add("wss_DeleteFileFromSharePoint_begin", siteUrl, folderUrl, fileName);
        try
        {
            using (SPSite site = new SPSite(siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // An empty folderUrl targets the web's root folder. A missing or non-existent
                    // file is skipped silently, without a log entry.
                    SPFolder folder = string.IsNullOrEmpty(folderUrl) ? web.RootFolder : web.GetFolder(folderUrl);
                    SPFile file = folder.Files[fileName];
                    if ((file != null) && file.Exists)
                    {
                        try
                        {
                            file.Delete();
                            PlugInLogger.Add("wss_DeleteFileFromSharePoint_success", siteUrl, folderUrl, fileName);
                        }
                        catch
                        {
                            // Fallback when a direct delete throws: the file is moved into a new
                            // temporary subfolder and that folder is deleted, which removes the
                            // file with it.
                            SPFolder tempFolder = null;
                            try
                            {
                                PlugInLogger.Add("wss_DeleteFileFromSharePoint_extendedDeletion_begin", siteUrl, folderUrl, fileName);

                                // A throwaway folder name of up to eight hex digits, taken from a
                                // new Guid's hash code.
                                string tempFolderDeleteName = Guid.NewGuid().GetHashCode().ToString("x");
                                PlugInLogger.Add("wss_DeleteFileFromSharePoint_extendedDeletion_CreateTempFolder", siteUrl, folderUrl, tempFolderDeleteName);
                                tempFolder = file.ParentFolder.SubFolders.Add(tempFolderDeleteName);

                                PlugInLogger.Add("wss_DeleteFileFromSharePoint_extendedDeletion_MoveFile", siteUrl, folderUrl, tempFolderDeleteName, fileName);
                                file.MoveTo(SPUrlUtility.CombineUrl(tempFolder.Url, file.Name));

                                PlugInLogger.Add("wss_DeleteFileFromSharePoint_extendedDeletion_DeleteTempFolder", siteUrl, folderUrl, tempFolderDeleteName);
                               
                                // On this path success is logged and the method returns. The
                                // finally block still runs but finds the folder already gone.
                                tempFolder.Delete();

                                PlugInLogger.Add("wss_DeleteFileFromSharePoint_success", siteUrl, folderUrl, fileName);
                                return;
                            }
                            catch (Exception ex)
                            {
                                PlugInLogger.Add("wss_DeleteFileFromSharePoint_failure_Exception", siteUrl, folderUrl, fileName, ex.Message);
                            }
                            finally
                            {
                                // If the move or the folder delete failed, the temporary folder
                                // may remain. It is removed here, and any error in that cleanup is
                                // ignored.
                                try
                                {
                                    if ((tempFolder != null) && tempFolder.Exists)
                                    {
                                        tempFolder.Delete();
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    } 
                }
            }
        }
        catch (Exception ex)
        {
            PlugInLogger.Add("wss_DeleteFileFromSharePoint_failure_Exception", siteUrl, folderUrl, fileName, ex.Message);
        }
    }

    /// <summary>
    /// Adds a list template for custom lists
    /// </summary>
    /// <param name="siteUrl">the web site url</param>
    /// <param name="template">the abolute path of the list template file (.stp)</param>
    /// <returns>true if success</returns>
    public static bool AddListTemplate(string siteUrl, string template)
    {
      PlugInLogger.Add("wss_AddListTemplate_begin", template, siteUrl);

      FileStream stream = null;
      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            // AllowUnsafeUpdates is set before the catalog write.
            web.AllowUnsafeUpdates = true;

            // The .stp file is read fully into memory by path. A missing file throws
            // FileNotFoundException, which is logged, and false is returned.
            stream = new FileStream(template, FileMode.Open);
            byte[] contents = new byte[(int)stream.Length];
            stream.Read(contents, 0, (int)stream.Length);
            stream.Close();

            PlugInLogger.Add("wss_AddListTemplate_AccessListTemplateCatalog");
            // The list template gallery belongs to the site collection, so the template becomes
            // available to every web in it, not only the web opened here.
            SPList catalogList = site.GetCatalog(SPListTemplateType.ListTemplateCatalog);
            SPFolder catalogFolder = catalogList.RootFolder;

            PlugInLogger.Add("wss_AddListTemplate_UploadListTemplate");
            // The template is stored under its file name, overwriting an existing template file of
            // the same name.
            catalogFolder.Files.Add(Path.GetFileName(template), contents, true);
            catalogList.Update();

            PlugInLogger.Add("wss_AddListTemplate_success", template, siteUrl);
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_AddListTemplate_failure_Exception", template, siteUrl, ex.Message);
      }
      finally
      {
        // Closes the stream when an exception left it open. Closing an already closed FileStream
        // again is harmless.
        if (stream != null)
          stream.Close();
      }
      return false;
    }

    /// <summary>
    /// Deletes a list template
    /// </summary>
    /// <param name="siteUrl">the web site url</param>
    /// <param name="templateName">the file name of the list template file (.stp)</param>
    /// <returns>true if success</returns>
    public static bool DeleteListTemplate(string siteUrl, string templateName)
    {
      PlugInLogger.Add("wss_DeleteListTemplate_begin", siteUrl, templateName);

      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            PlugInLogger.Add("wss_DeleteListTemplate_AccessListTemplateCatalog");
            SPList catalogList = site.GetCatalog(SPListTemplateType.ListTemplateCatalog);

            PlugInLogger.Add("wss_DeleteListTemplate_AccessListTemplate");
            SPFile templateFile = catalogList.RootFolder.Files[templateName];
            // A missing template is logged but still counts as success, so the method returns true
            // either way. False means the site or catalog could not be reached.
            if ((templateFile != null) && templateFile.Exists)
            {
              PlugInLogger.Add("wss_DeleteListTemplate_DeleteListTemplate");
              templateFile.Delete();

              PlugInLogger.Add("wss_DeleteListTemplate_UpdateListTemplateCatalog");
              catalogList.Update();
            }
            else
            {
              PlugInLogger.Add("wss_DeleteListTemplate_ListTemplateDoesNotExist");
            }

            PlugInLogger.Add("wss_DeleteListTemplate_success", siteUrl, templateName);
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_DeleteListTemplate_failure_Exception", siteUrl, templateName, ex.Message);
      }
      return false;
    }

    /// <summary>
    /// Creates a new list from SharePoint template
    /// </summary>
    /// <param name="siteUrl">the web site url</param>
    /// <param name="listName">the list name</param>
    /// <param name="templateName">the template (list) name (in case of empty string the generic list template will be used)</param>
    /// <param name="listDescription">the list description</param>
    /// <param name="displayInQuickLaunch">true if list displayed in quick launch</param>
    /// <returns>info of the new list if success, otherwise null</returns>
    public static SPListInfo CreateList(string siteUrl, string listName, string templateName, string listDescription, bool displayInQuickLaunch)
    {
      PlugInLogger.Add("wss_CreateList_begin", listName, siteUrl, templateName);

      // The site URL and list name are required. The template may be empty, in which case a
      // generic custom list is created.
      if (string.IsNullOrEmpty(siteUrl) || string.IsNullOrEmpty(listName))
      {
        PlugInLogger.Add("wss_CreateList_failure_InvalidOrEmptyArguments", listName, siteUrl, templateName);
        return null;
      }
      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            if (siteUrl.Equals(web.Url, StringComparison.CurrentCultureIgnoreCase))
            {
              Guid guid = Guid.Empty;

              if (string.IsNullOrEmpty(templateName))
              {
                web.AllowUnsafeUpdates = true;
                PlugInLogger.Add("wss_CreateList_AddList");
                guid = web.Lists.Add(listName, listDescription, SPListTemplateType.GenericList);
              }
              else
              {
                PlugInLogger.Add("wss_CreateList_AccessCustomListTemplates");
                SPListTemplateCollection customTemplates = site.GetCustomListTemplates(web);
                PlugInLogger.Add("wss_CreateList_AccessListTemplate");

                // Custom templates from the site collection gallery are tried first, then the
                // web's built-in templates by the same name.
                SPListTemplate template = customTemplates[templateName];

                if (template == null)
                  template = web.ListTemplates[templateName];

                web.AllowUnsafeUpdates = true;
                PlugInLogger.Add("wss_CreateList_AddList");
                guid = web.Lists.Add(listName, listDescription, template);

              }
              PlugInLogger.Add("wss_CreateList_AccessList");
              // The new list is reopened by the Guid that Lists.Add returned. The quick launch
              // setting is saved only when it differs from the default.
              SPList spList = web.Lists[guid];
              if (spList.OnQuickLaunch != displayInQuickLaunch)
              {
                spList.OnQuickLaunch = displayInQuickLaunch;
                spList.Update();
              }

              SPListInfo info = new SPListInfo();
              info.Id = spList.ID;
              info.Title = spList.Title;
              info.Url = spList.RootFolder.Url;
              info.ServerRelativeUrl = spList.RootFolder.ServerRelativeUrl;
              // IsLibrary is set to true here without inspecting the list type, and ContentTypeIds
              // stays null.
              info.IsLibrary = true;
              info.WebId = web.ID;
              info.SiteId = site.ID;

              PlugInLogger.Add("wss_CreateList_success", listName, siteUrl, templateName, info.Url);
              return info;
            }
            PlugInLogger.Add("wss_CreateList_failure_SiteDoesNotExist", listName, siteUrl, templateName);
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_CreateList_failure_Exception", listName, siteUrl, templateName, ex.Message);
      }
      return null;
    }

    /// <summary>
    /// Checks if the list exists
    /// </summary>
    /// <param name="siteUrl"></param>
    /// <param name="listName"></param>
    /// <returns></returns>
    public static bool ListExists(string siteUrl, string listName)
    {
      if (string.IsNullOrEmpty(siteUrl))
        return false;

      siteUrl = siteUrl.TrimEnd(new char[] { '/' });

      try
      {
          using (SPSite  site = new SPSite(siteUrl))
          {
              using (SPWeb web = site.OpenWeb())
              {
                  if (siteUrl.Equals(web.Url, StringComparison.CurrentCultureIgnoreCase))
                  {
                      // The Lists indexer by title throws when the list is missing. The outer
                      // catch turns that into false, so the return below is reached only for an
                      // existing list.
                      SPList retrieveList = web.Lists[listName];
                      return (retrieveList != null);
                  }
              }
          }
      }
      catch
      {
      }
      return false;
    }
    public static SPListInfo GetListInfo(string siteUrl, string listName)
    {
      if (string.IsNullOrEmpty(siteUrl))
        return null;

      siteUrl = siteUrl.TrimEnd(new char[] { '/' });

      try
      {
          using (SPSite site = new SPSite(siteUrl))
          {
              using (SPWeb web = site.OpenWeb())
              {
                  if (siteUrl.Equals(web.Url, StringComparison.CurrentCultureIgnoreCase))
                  {
                      SPList list = null;
                      try 
                      {
                        // The indexer's exception is swallowed so a failed lookup falls through to
                        // the title scan below.
                        list = web.Lists[listName];
                      } 
                      catch {}

                      if (list == null)
                      {
                        // Exact, case-sensitive title scan of every list in the web. The first
                        // match wins.
                        for (int l = 0, l2 = web.Lists.Count; l < l2; l++)
                            {
                            if (web.Lists[l].Title == listName)
                                {
                                list = web.Lists[l];
                                break;
                            }
                        }
                      }
                      if (list != null)
                      {
                          SPListInfo info = new SPListInfo();
                          info.Id = list.ID;
                          info.Title = list.Title;
                          info.Url = list.RootFolder.Url;
                          info.ServerRelativeUrl = list.RootFolder.ServerRelativeUrl;
                          // IsLibrary is set to true without inspecting the list, and
                          // ContentTypeIds is not filled.
                          info.IsLibrary = true;
                          info.WebId = web.ID;
                          info.SiteId = site.ID;
                          return info;
                      }
                  }
              }
          }
      }
      catch
      {
      }
      return null;
    }

    /// <summary>
    /// Checks if the list has all the content types enabled
    /// </summary>
    /// <param name="info">the list info</param>
    /// <param name="contentTypeIds">string collection of content type ids that have to be enabled</param>
    /// <returns>true if list has all the content types for the given name</returns>
    public static bool ListHasContentTypes(SPListInfo info, StringCollection contentTypeIds)
    {
      try
      {
        using (SPSite site = new SPSite(info.SiteId))
        {
          using (SPWeb web = site.AllWebs[info.WebId])
          {
            SPList list = web.Lists[info.Id];
            // A list with content types disabled fails straight away, even when contentTypeIds is
            // empty.
            if (!list.ContentTypesEnabled)
              return false;

            // Each id string is parsed into an SPContentTypeId and looked up on the list. An
            // unparsable id throws and yields false. An empty collection on an enabled list yields
            // true.
            for(int i=0, i2=contentTypeIds.Count; i<i2;i++)
            {
              SPContentTypeId ctId = new SPContentTypeId(contentTypeIds[i]);
              if (list.ContentTypes[ctId] == null)
                return false;
            }
          }
        }
        return true;
      }
      catch
      {
      }
      return false;
    }

    /// <summary>
    /// Deletes a list. If deleteContent parameter is false the empty list can be deleted.
    /// </summary>
    /// <param name="siteUrl">the web site url</param>
    /// <param name="listName">the list name</param>
    /// <param name="deleteContent">deletes all list content</param>
    /// <returns>success: true; failure: false</returns>
    public static bool DeleteList(Guid siteId, Guid webId, Guid listId, string siteUrl, string listName, bool deleteContent)
    {
      PlugInLogger.Add("wss_DeleteList_begin", listName, siteUrl);

      // All three IDs must be non-empty, because the list is reopened purely by IDs. siteUrl and
      // listName are used only in log messages.
      if (siteId == Guid.Empty)
      {
        PlugInLogger.Add("wss_DeleteList_failure_InvalidOrEmptyArguments", listName, siteUrl);
        return false;
      }
      if (webId == Guid.Empty)
      {
        PlugInLogger.Add("wss_DeleteList_failure_InvalidOrEmptyArguments", listName, siteUrl);
        return false;
      }
      if (listId == Guid.Empty)
      {
        PlugInLogger.Add("wss_DeleteList_failure_InvalidOrEmptyArguments", listName, siteUrl);
        return false;
      }
      
      try
      {
        using (SPSite site = new SPSite(siteId))
        {
          using (SPWeb web = site.AllWebs[webId])
          {
            web.AllowUnsafeUpdates = true;
            SPList list = web.Lists[listId];
            // When the list is not found, or it still holds content, nothing is deleted and the
            // method ends with false.
            if (list != null)
            {
              if (deleteContent && (list.ItemCount > 0))
              {
                // delete items;
                List<int> itemIds = new List<int>();
                // Item IDs are collected first and deleted afterwards, so the Items collection is
                // not being enumerated while it changes. Each delete appends a dot to the log as
                // progress.
                foreach (SPListItem item in list.Items)
                  itemIds.Add(item.ID);
                foreach (int deleteId in itemIds)
                {
                  list.Items.DeleteItemById(deleteId);
                  PlugInLogger.AddToPreviousLine(".");
                }
                // delete folders
                if (list.Folders.Count > 0)
                {
                  // Folders are keyed by URL in a SortedList, so a parent sorts before its
                  // children, for example "L/A" before "L/A/B". Deleting in reverse order removes
                  // children before their parents.
                  SortedList<string, Guid> folderIds = new SortedList<string, Guid>();
                  foreach (SPListItem folder in list.Folders)
                    folderIds.Add(folder.Url, folder.UniqueId);
                  IList<Guid> folderList = folderIds.Values;
                  for(int i=(folderList.Count - 1); i>=0; i--)
                  {
                    SPListItem folder = list.Folders[folderList[i]];
                    folder.Delete();
                    PlugInLogger.AddToPreviousLine(".");
                  }
                }
              }
              // Counts are re-read after the clean-up, and the list is deleted only when it has no
              // items and no folders left. With deleteContent false, that means only an empty list
              // can be deleted.
              if ((list.Items.Count == 0) && (list.Folders.Count == 0))
              {
                list.Delete();
                  return true;
              }
              else
              {
                PlugInLogger.Add("wss_DeleteList_failure_ListNotEmpty", listName, siteUrl);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_DeleteList_failure_Exception", listName, siteUrl, ex.Message);
      }
      return false;
    }

    /// <summary>
    /// Deletes a list with force
    /// </summary>
    /// <param name="siteUrl">the web site url</param>
    /// <param name="listName">the list name</param>
    /// <param name="deleteContent">deletes all list content</param>
    /// <returns>success: true; failure: false</returns>
    public static bool DeleteListWithForce(Guid siteId, Guid webId, Guid listId, string siteUrl, string listName, string listUrl, bool deleteContent)
    {
      PlugInLogger.Add("wss_DeleteList_begin", listName, siteUrl);

      if (siteId == Guid.Empty)
      {
        PlugInLogger.Add("wss_DeleteList_failure_InvalidOrEmptyArguments", listName, siteUrl);
        return false;
      }
      if (webId == Guid.Empty)
      {
        PlugInLogger.Add("wss_DeleteList_failure_InvalidOrEmptyArguments", listName, siteUrl);
        return false;
      }
      if (listId == Guid.Empty)
      {
        PlugInLogger.Add("wss_DeleteList_failure_InvalidOrEmptyArguments", listName, siteUrl);
        return false;
      }

      bool success = false;
      Process process = null;
      try
      {
        // The three IDs are only checked for being non-empty. stsadm identifies the list solely by
        // listUrl, and runs from the setup folder.
        string sourcePath = PlugInContext.SetupFolder;

        process = new Process();
        process.StartInfo.FileName = stsAdmFile;
        // forcedeletelist removes the list at that URL through stsadm, whatever it contains.
        // deleteContent is not consulted.
        process.StartInfo.Arguments = string.Format(@" -o forcedeletelist -url ""{0}"" ", escapeArgument(listUrl));
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        process.StartInfo.WorkingDirectory = sourcePath;

        if (process.Start())
        {
          string output, error;
          readProcessOutput(process, out output, out error);
          process.WaitForExit();

          PlugInLogger.Add("wss_DeleteList_processOutput", output);
          PlugInLogger.Add("wss_DeleteList_processError", error);
          // An exit code of 0 is the only success signal. Any other outcome is logged under the
          // DeleteList failure key with an empty message.
          success = (process.ExitCode == 0);
        }

        if (!success)
        {
          PlugInLogger.Add("wss_DeleteList_failure_Exception", listName, siteUrl, "");
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_DeleteList_failure_Exception", listName, siteUrl, ex.Message);
      }
      finally
      {
        try
        {
          if ((process != null) && (!process.HasExited))
            process.Kill();
        }
        catch
        {
        }
      }

      return success;
    }

    /// <summary>
    /// Deletes a list. If deleteContent parameter is false the empty list can be deleted.
    /// </summary>
    /// <param name="siteUrl">the web site url</param>
    /// <param name="listName">the list name</param>
    /// <param name="deleteContent">deletes all list content</param>
    /// <returns>success: true; failure: false</returns>
    public static bool DeleteListByTitle(string siteUrl, string listName, bool deleteContent)
    {
      PlugInLogger.Add("wss_DeleteList_begin", listName, siteUrl);

      if (string.IsNullOrEmpty(siteUrl) || string.IsNullOrEmpty(listName))
      {
        PlugInLogger.Add("wss_DeleteList_failure_InvalidOrEmptyArguments", listName, siteUrl);
        return false;
      }

      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            web.AllowUnsafeUpdates = true;
            // Lookup by the Lists title indexer, then by an exact title scan when the indexer
            // yields null. The content removal and empty-list rule that follow match DeleteList.
            SPList list = web.Lists[listName];
            if (list == null)
            {
              for (int i = 0, j = web.Lists.Count; i < j; i++)
              {
                if (web.Lists[i].Title == listName)
                {
                  list = web.Lists[i];
                  break;
                }
              }
            }
            if (list != null)
            {
              if (deleteContent && (list.ItemCount > 0))
              {
                // delete items;
                List<int> itemIds = new List<int>();
                foreach (SPListItem item in list.Items)
                  itemIds.Add(item.ID);
                foreach (int deleteId in itemIds)
                {
                  list.Items.DeleteItemById(deleteId);
                  PlugInLogger.AddToPreviousLine(".");
                }
                // delete folders
                if (list.Folders.Count > 0)
                {
                  SortedList<string, Guid> folderIds = new SortedList<string, Guid>();
                  foreach (SPListItem folder in list.Folders)
                    folderIds.Add(folder.Url, folder.UniqueId);
                  IList<Guid> folderList = folderIds.Values;
                  // Reverse order of the URL-sorted keys deletes nested folders before their
                  // parents, as in DeleteList.
                  for (int i = (folderList.Count - 1); i >= 0; i--)
                  {
                    SPListItem folder = list.Folders[folderList[i]];
                    folder.Delete();
                    PlugInLogger.AddToPreviousLine(".");
                  }
                }
              }
              if ((list.Items.Count == 0) && (list.Folders.Count == 0))
              {
                list.Delete();
                  return true;
              }
              else
              {
                PlugInLogger.Add("wss_DeleteList_failure_ListNotEmpty", listName, siteUrl);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_DeleteList_failure_Exception", listName, siteUrl, ex.Message);
      }
      return false;
    }

    /// <summary>
    /// Waits until the site is available
    /// </summary>
    /// <param name="siteUrl">the web site url</param>
    public static void WaitForWss(string siteUrl)
    {
      if (string.IsNullOrEmpty(siteUrl))
        return;
      siteUrl = siteUrl.TrimEnd(new char[] { '/' });

      PlugInLogger.Add("wss_WaitForWss_begin", siteUrl);
      try
      {
        bool success = false;
        // Polls SiteExists up to 10 times, sleeping one second after each miss, so it gives up
        // after roughly ten seconds. The method only logs the outcome and returns nothing.
        for(int failCount=10; failCount>0; failCount--)
        {
            try
            {
                success = SiteExists(siteUrl);
                if (success)
                {
                    // Setting the counter to 0 ends the loop right after the first success, and
                    // success stays true for the final log.
                    failCount = 0;
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
            catch
            {
                Thread.Sleep(1000);
            }
        }
        if (success)
            PlugInLogger.Add("wss_WaitForWss_success", siteUrl);
        else
            PlugInLogger.Add("wss_WaitForWss_failure_TimeOut", siteUrl);
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_WaitForWss_failure_Exception", siteUrl, ex.Message);
      }

    }
    

    /// <summary>
    /// Waits until the site template is available
    /// </summary>
    /// <param name="siteUrl">the web site url</param>
    /// <param name="templateName">the web site template name</param>
    /// <returns>true if the template is available</returns>
    public static bool WaitForWssSiteTemplate(string siteUrl, string templateName)
    {
        if (string.IsNullOrEmpty(siteUrl))
            return false;
        if (string.IsNullOrEmpty(templateName))
            return false;
        try
        {
            templateName = templateName.ToLower();
            // Up to 10 rounds. In each round the standard and then the custom web templates for
            // the web's language are searched. Names are compared in lower case.
            for (int failCount = 10; failCount > 0; failCount--)
            {
                try
                {

                    using (SPSite site = new SPSite(siteUrl))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            SPWebTemplateCollection templates = null;
                            string checkTemplateName;

                            templates = site.GetWebTemplates(web.Language);
                            for (int i = 0, i2 = templates.Count; i < i2; i++)
                            {
                                checkTemplateName = templates[i].Name.ToLower();
                                if (templateName == checkTemplateName)
                                    return true;
                                // A name also matches as the prefix of a configuration suffix. For
                                // example, "sts" matches "STS#0" because "sts#" occurs in it.
                                // IndexOf accepts the match anywhere in the name, not only at the
                                // start.
                                if (checkTemplateName.IndexOf(templateName + "#") > -1)
                                    return true;
                            }

                            templates = site.GetCustomWebTemplates(web.Language);
                            for (int i = 0, i2 = templates.Count; i < i2; i++)
                            {
                                checkTemplateName = templates[i].Name.ToLower();
                                if (templateName == checkTemplateName)
                                    return true;
                                if (checkTemplateName.IndexOf(templateName + "#") > -1)
                                    return true;
                            }
                        }
                        // When no template matched, the web application cache is dropped so the
                        // next round reloads the template lists.
                        site.WebApplication.Uncache();
                    }
                    // Every unsuccessful round restarts IIS and sleeps one second, so up to ten
                    // IIS restarts can happen before false is returned.
                    IISUtilities.Restart();
                    Thread.Sleep(1000);
                }
                catch
                {
                    Thread.Sleep(1000);
                }
            }
        }
        catch (Exception ex)
        {
            PlugInLogger.Add("wss_WaitForWss_failure_Exception", siteUrl, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Creates a sub site by template and site name
    /// </summary>
    /// <param name="parentSiteUrl">the parent web url</param>
    /// <param name="templateName">the site template name (in case of empty string, the STS template will be applied)</param>
    /// <param name="siteName">the site name</param>
    /// <param name="siteTitle">the site title</param>
    /// <param name="siteDescription">the site description</param>
    /// <returns>the url of the new site</returns>
    public static string CreateSite(string parentSiteUrl, string templateName, string siteName, string siteTitle, string siteDescription)
    {
      PlugInLogger.Add("wss_CreateSite_begin", parentSiteUrl, siteTitle, siteName, templateName);

      if (string.IsNullOrEmpty(parentSiteUrl) || string.IsNullOrEmpty(siteName))
      {
        PlugInLogger.Add("wss_CreateSite_InvalidOrEmptyArguments", parentSiteUrl, siteTitle, siteName, templateName);
        return "";
      }

      try
      {

        using (SPSite site = new SPSite(parentSiteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            web.AllowUnsafeUpdates = true;
            SPWeb newSite = null;
            if (string.IsNullOrEmpty(templateName))
            {
              // An empty template name creates the site from "STS". The last two arguments request
              // unique permissions and refuse to convert an existing folder at that URL.
              newSite = web.Webs.Add(siteName, siteTitle, siteDescription, web.Language, "STS", true, false);
            }
            else
            {
              newSite = web.Webs.Add(siteName, siteTitle, siteDescription, web.Language, templateName, true, false);
              // When Webs.Add leaves the new web without a template, it is applied afterwards by
              // name.
              if (string.IsNullOrEmpty(newSite.WebTemplate))
                newSite.ApplyWebTemplate(templateName);
            }

            // The new site inherits its parent's top navigation bar. Returns the new web's
            // absolute URL, or "" on invalid arguments or failure.
            newSite.Navigation.UseShared = true;

            String url = newSite.Url;
            PlugInLogger.Add("wss_CreateSite_success", parentSiteUrl, siteTitle, siteName, templateName, url);
            return url;
          }
        }
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_CreateSite_failure_Exception", parentSiteUrl, siteTitle, siteName, templateName, ex.Message);
      }
      return "";
    }

    /// <summary>
    /// Checks if a sub site by name already exists
    /// </summary>
    /// <param name="siteUrl">the site url</param>
    /// <returns>true if site already exists</returns>
    public static bool SiteExists(string siteUrl)
    {
      if (string.IsNullOrEmpty(siteUrl))
        return false;

      siteUrl = siteUrl.TrimEnd(new char[] { '/' });

      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            // Trailing slashes are trimmed on both sides. A URL whose path goes past the deepest
            // existing web opens that ancestor, so the comparison is false.
            return (siteUrl.Equals(web.Url.TrimEnd(new char[] { '/' }), StringComparison.CurrentCultureIgnoreCase));
          }
        }
      }
      catch
      {
      }
      return false;
    }

    /// <summary>
    /// Deletes a sub site by name
    /// </summary>
    /// <param name="siteUrl">the url of the site which will be deleted</param>
    /// <returns>success: true; failure: false</returns>
    public static bool DeleteSite(string siteUrl)
    {
      PlugInLogger.Add("wss_DeleteSite_begin", siteUrl);

      if (string.IsNullOrEmpty(siteUrl))
      {
        PlugInLogger.Add("wss_DeleteSite_InvalidOrEmptyArguments", siteUrl);
        return false;
      }

      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            SPWeb parentWeb = web.ParentWeb;
            // Only a web with a parent is deleted, so a site collection's root web is never
            // removed here. The parent and child IDs are compared as strings.
            if (parentWeb != null)
            {
              if (parentWeb.ID.ToString() != web.ID.ToString())
              {
                web.Delete();
              }
            }
          }
        }
        PlugInLogger.Add("wss_DeleteSite_success", siteUrl);
        // True is also returned when nothing was deleted because the URL opened a root web.
        return true;
      }
      catch (Exception ex)
      {
        PlugInLogger.Add("wss_DeleteSite_failure_Exception", siteUrl, ex.Message);
      }
      return false;
    }

    #endregion
  
    #region Publishing Page methods
    
    public static bool CreatePage(string siteUrl, string pageContentTypeId, string pageName, string pageTitle, string pageDescription, string pageContentFieldValue)
    {

      try
      {
        using (SPSite site = new SPSite(siteUrl))
        {
          using (SPWeb web = site.OpenWeb())
          {
            // Throws, and so returns false, when the web is not a publishing web. Existing pages
            // are matched by exact, case-sensitive file name.
            PublishingWeb pubWeb = PublishingWeb.GetPublishingWeb(web);
            PublishingPageCollection pages = pubWeb.GetPublishingPages();
            PublishingPage newPage = null;
            for (int i = 0, j = pages.Count; i < j; i++)
            {
              if (pages[i].Name == pageName)
              {
                newPage = pages[i];
                break;
              }
            }

            if (newPage == null)
            {
              if (string.IsNullOrEmpty(pageContentTypeId))
                // default: Article Page
                pageContentTypeId = "0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF3900242457EFB8B24247815D688C526CD44D";

              SPContentTypeId contentTypeId = new SPContentTypeId(pageContentTypeId);
              PageLayout[] availablePageLayouts = pubWeb.GetAvailablePageLayouts(contentTypeId);
              // The first page layout available for the content type is used. If none is
              // available, indexing throws, and the method returns false.
              PageLayout pageLayout = availablePageLayouts[0];
              newPage = pubWeb.GetPublishingPages().Add(pageName, pageLayout);
            }
            else
            {
              // An existing page is checked out so the field updates below go into a new draft,
              // which CheckIn then commits.
              newPage.CheckOut();
            }
            newPage.Title = pageTitle;
            newPage.Description = pageDescription;
            // The body is written to the field with the internal name PublishingPageContent. Pages
            // whose content type lacks it fail with false.
            SPField pageContentField = newPage.Fields.GetFieldByInternalName("PublishingPageContent");
            if (pageContentField == null)
              throw new Exception("Publishing page content field not found.");
            SPListItem newPageListItem = newPage.ListItem;
            newPageListItem[pageContentField.Id] = pageContentFieldValue;

            newPageListItem.Update();
            // The check-in uses an empty comment. Any exception in the method, including from this
            // call, gives false and is not logged.
            newPage.CheckIn("");

            return true;
          }
        }
      }
      catch
      {
      }
      return false;
    }
    #endregion
  }

  #endregion

}
