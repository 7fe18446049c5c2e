using System;
using System.Collections.Generic;
using System.Collections;
using System.DirectoryServices;
using System.Net;
using System.Net.NetworkInformation;
using IISExt;

namespace DalleMex.Setup.PlugIn.Utilities
{
    /// <summary>
    /// Has only static members, so an instance carries no state; everything cached lives in the
    /// static fields below and lasts for the life of the process.
    /// </summary>
    public struct IISUtilities
    {
        public static string DalleMexAppPoolName
        {
            get
            {
                return hnAppPoolName;
            }
        }
        public static string WebServerName
        {
            get
            {
                return webServerName;
            }
        }
        /// <summary>
        /// Resolved lazily and cached, with -1 meaning "not yet known". It first uses the port of
        /// an existing DalleMex site. Otherwise it takes a free port, which GetFirstFreePort then
        /// reserves for the rest of the process.
        /// </summary>
        public static int DalleMexWebServerPort
        {
            get
            {
                // Only -1 triggers a lookup, so once a port is known later reads never scan again.
                // Example: if the DalleMex site binds ':8081:', GetWebSitePort gives 8081 and that
                // value is cached.
                if (hnWebServerPort < 0)
                    hnWebServerPort = GetWebSitePort(hnWebSiteName);
                // GetWebSitePort gives -1 when no site matches or its binding cannot be parsed.
                // GetFirstFreePort never returns a negative number, so after this line the cache
                // always holds a real port.
                if (hnWebServerPort < 0)
                    hnWebServerPort = GetFirstFreePort();
                return hnWebServerPort;
            }
        }
        public static string DalleMexWebSiteName
        {
            get
            {
                return hnWebSiteName;
            }
        }
        /// <summary>
        /// Reports the state of the default web site (W3SVC/1), not of the DalleMex site.
        /// </summary>
        public static IISStatus Status
        {
            get
            {
                try
                {
                    // webServer builds a new DirectoryEntry on every access, so each read of
                    // Status binds afresh instead of reusing an earlier entry.
                    DirectoryEntry de = webServer;
                    IISExtServer iis = (IISExtServer)de.NativeObject;

                    // Each state from 1 to 7 other than stopping and stopped maps to itself.
                    // Stopping (3), stopped (4) and any number outside the enum fall through to
                    // the final return. Example: a raw Status of 3 yields IISStatus.stopped.
                    switch ((IISStatus)iis.Status)
                    {
                        case IISStatus.continuing: return IISStatus.continuing;
                        case IISStatus.paused: return IISStatus.paused;
                        case IISStatus.pausing: return IISStatus.pausing;
                        case IISStatus.started: return IISStatus.started;
                        case IISStatus.starting: return IISStatus.starting;
                    }
                }
                catch { return IISStatus.started; } // server fail, ok ... go for worst
                return IISStatus.stopped;
            }
        }
        /// <summary>
        /// These numbers are compared directly with IISExtServer.Status, and started is written as
        /// a new site's ServerState, so they must keep these exact values.
        /// </summary>
        public enum IISStatus
        {
            starting = 1,
            started = 2,
            stopping = 3,
            stopped = 4,
            pausing = 5,
            paused = 6,
            continuing= 7
        }

        private enum iisAppStatusValues
        {
            APPSTATUS_NOTDEFINED = 0,
            APPSTATUS_RUNNING = 1,
            APPSTATUS_STOPPED = 2,
        }

        /// <summary>
        /// Schema class names, compared against DirectoryEntry.SchemaClassName and passed as the
        /// class argument to Children.Add and Invoke("Create").
        /// </summary>
        private struct iisSchemaValues
        {
            public const string iisComputer			= "IIsComputer";
            public const string iisWebServer		= "IIsWebServer";
            public const string iisWebService		= "IIsWebService";
            public const string iisFtpService		= "IsFtpService";
            public const string iisWebVirtualDir	= "IIsWebVirtualDir";
            public const string iisWebDirectory		= "IIsWebDirectory";
            public const string iisWebFile			= "IIsWebFile";
        }

        /// <summary>
        /// The pool that CreateVirtualDirectory without a pool name creates and uses. The
        /// four-argument CreateWebSite points new sites at it, and RemoveVirtualDirectory falls
        /// back to it when no pool name is given.
        /// </summary>
        private static string hnAppPoolName = "DalleMex Application Pool";
        /// <summary>
        /// Read once, when the type is initialised. It is only exposed through WebServerName; every
        /// metabase URI in this type targets localhost instead.
        /// </summary>
        private static string webServerName = PlugInContext.ServerName;
        private static int hnWebServerPort = -1;
        private static string hnWebSiteName = "DalleMex";
        /// <summary>
        /// Maps a site name to the numeric id that CreateWebSite assigned in this process. Sites
        /// that already existed are never added, so the W3SVC/&lt;id&gt;/Root paths built from this
        /// map only cover sites this process created.
        /// </summary>
        private static Dictionary<string, int> siteIds = new Dictionary<string,int>();

        /// <summary>
        /// Cache behind WebRootPath. Null or empty means not yet read, so a failed read is retried
        /// on the next access.
        /// </summary>
        private static string webRootPath = null;

        public static string WebRootPath
        {
            get
            {
                if (String.IsNullOrEmpty(webRootPath))
                {
                    try
                    {
                        DirectoryEntry de = webRoot;
                        PropertyValueCollection pvc = de.Properties["Path"];
                        // When Path is missing or null, webRootPath stays null and null is
                        // returned. Any metabase exception is swallowed with the same result, so
                        // callers must be ready for null.
                        if (pvc.Count > 0 && pvc[0] != null)
                            webRootPath = (string)pvc[0];
                    }
                    catch (Exception) { }
                }
                return webRootPath;
            }
        }

        /// <summary>
        /// Parent of every site node. CreateWebSite enumerates its children to find the next id and
        /// asks it to Create new sites.
        /// </summary>
        private const string webServiceUri = "IIS://localhost/W3SVC";
        private const string defaultWebServerUri = "IIS://localhost/W3SVC/1";
        private const string defaultWebRootUri = "IIS://localhost/W3SVC/1/Root";
        private const string appPoolsUri = "IIS://localhost/W3SVC/AppPools";

        /// <summary>
        /// Each of these three properties returns a new DirectoryEntry on every access and never
        /// returns null. Repeated uses in one method therefore bind separate objects, and closing
        /// one does not affect the next.
        /// </summary>
        private static DirectoryEntry webServer
        {
            get
            {
                return new System.DirectoryServices.DirectoryEntry(IISUtilities.defaultWebServerUri, null, null, System.DirectoryServices.AuthenticationTypes.Secure);
            }
        }
        private static DirectoryEntry webRoot
        {
            get
            {
                return new System.DirectoryServices.DirectoryEntry(IISUtilities.defaultWebRootUri, null, null, System.DirectoryServices.AuthenticationTypes.Secure);
            }
        }
        private static DirectoryEntry webService
        {
            get
            {
                return new System.DirectoryServices.DirectoryEntry(IISUtilities.webServiceUri, null, null, System.DirectoryServices.AuthenticationTypes.Secure);
            }
        }

        public static int GetWebSitePort(string siteName)
        {
            try
            {
                // SearchWebSite matches by substring of ServerComment, so the first site whose
                // comment contains siteName supplies the port. When none matches it returns null
                // and the next line throws; the catch turns that into -1, as it does for errors
                // rethrown by SearchWebSite.
                DirectoryEntry ws = SearchWebSite(IISUtilities.webService, siteName);
                PropertyValueCollection bindings = ws.Properties["ServerBindings"];
                if (bindings.Count > 0 && bindings[0] != null)
                {
                    // Only the first binding counts. A binding has the shape IP:port:host, and the
                    // two Substring steps keep the text between the first and second colon.
                    // Example: ':8081:' becomes '8081:' and then '8081', giving 8081.
                    string binding = (string)bindings[0];
                    binding = binding.Substring(binding.IndexOf(":")+1);
                    binding = binding.Substring(0, binding.IndexOf(":"));
                    // A binding without a second colon, or with a port that is not a number,
                    // throws on the line above or here, and the method returns -1.
                    return Int32.Parse(binding);
                }
            }
            catch (Exception) { }
            return -1;
        }

        /// <summary>
        /// Ports already handed out by GetFirstFreePort in this process. Each probe listener is
        /// closed right after its test, so this list is what keeps successive calls from returning
        /// the same port.
        /// </summary>
        private static List<int> usedPorts = new List<int>();
        public static int GetFirstFreePort()
        {
            try
            {
                int port = -1;

                // Probes bind to the first address DNS gives for the machine name. A failed lookup
                // or an empty address list throws, is logged below, and leads to the fallback port
                // 81.
                System.Net.IPHostEntry localhost = System.Net.Dns.GetHostEntry(Environment.MachineName);
                System.Net.IPAddress localaddr = localhost.AddressList[0];
                System.Net.Sockets.TcpListener tcpListener = null;

                #region ...

                // Tries 81, 82 and 83 first, and only then the range 8080 to 8999.
                int candidatePort = 81;
                while (candidatePort < 84)
                {
                    try
                    {
                        // A port counts as free when a listener can Start on it. The listener is
                        // stopped at once, so the port is only known to have been free at that
                        // moment.
                        tcpListener = new System.Net.Sockets.TcpListener(localaddr, candidatePort);
                        tcpListener.Start();
                        port = candidatePort;
                        tcpListener.Stop();
                    }
                    catch { }

                    // port keeps the last candidate that bound. When a later candidate fails to
                    // bind, port still holds that earlier value, which has already been returned
                    // or is in usedPorts, so the loop moves on. Example: with 81 busy and 82 free,
                    // the first call returns 82; the next call sees 82 in usedPorts and, if 83
                    // binds, returns 83.
                    if (port > -1 && !usedPorts.Contains(port))
                    {                        
                        // current port is not used ... go on with it
                        usedPorts.Add(port);
                        return port;
                    }
                    candidatePort = candidatePort + 1;
                }
                #endregion
                
                #region ...

                // Reached when 81 to 83 are busy or already handed out. The bound is exclusive, so
                // 9000 itself is never tried.
                candidatePort = 8080;
                while (candidatePort < 9000)
                {
                    try
                    {
                        tcpListener = new System.Net.Sockets.TcpListener(localaddr, candidatePort);
                        tcpListener.Start();
                        port = candidatePort;
                        tcpListener.Stop();
                    }
                    catch { }

                    if (port > -1 && !usedPorts.Contains(port))
                    {
                        // current port is not used ... go on with it
                        usedPorts.Add(port);
                        return port;
                    }
                    candidatePort = candidatePort + 1;
                }
                #endregion
            }
            catch (Exception ex)
            {
                PlugInLogger.AddDebug(String.Format("Free ports cannot be scanned [{0}]. Using port 81.", ex.Message));
            }
            // Also returned when no candidate up to 8999 is free. This fallback is not added to
            // usedPorts, so several calls can all get 81.
            return 81;
        }
        
        /// <summary>
        /// Ensures the DalleMex pool and the site exist, then adds the virtual directory as an
        /// application under the site root. Returns true when the directory already exists, and
        /// false on an exception or when no root can be reached.
        /// </summary>
        public static bool CreateVirtualDirectory(string websiteName, string sitePath, int port, string virtualDirectoryName, Hashtable properties, bool anonymousAccess)
        {
            // Order matters here. The pool is ensured before CreateWebSite, whose new Root names
            // that pool in AppPoolId, and the site's Root is found before the virtual directory is
            // added under it. Any exception, including those rethrown by CreateWebSite or
            // SearchWebSite, ends in the catch with false, and leaves anything already committed
            // in place.
            try
            {
                PlugInLogger.Add("iis_CreateVirtualDirectory_begin", virtualDirectoryName, websiteName);

                DirectoryEntry hnAppPool = null;
                DirectoryEntry root = new DirectoryEntry(IISUtilities.appPoolsUri, null, null, AuthenticationTypes.Secure);
                // Pool names are compared case-insensitively by lower-casing both sides.
                foreach (DirectoryEntry de in root.Children)
                {
                    if (de.Name.ToLower() == hnAppPoolName.ToLower())
                    {
                        hnAppPool = de;
                        break;
                    }
                }
                if (hnAppPool == null)
                {
                    // Children.Add only stages the new pool; it exists in the metabase only after
                    // the CommitChanges below.
                    hnAppPool = root.Children.Add(hnAppPoolName, "IIsApplicationPool");
                    #region set to SQL user
                    try
                    {
                        string userName = PlugInContext.ServicesSqlUserName;
                        // The identity is switched only when integrated security is on and a user
                        // name is set; otherwise the pool keeps its default identity. Any failure
                        // here, such as a decryption error, is swallowed so that the pool is still
                        // committed.
                        if (PlugInContext.SqlServer.UseIntegratedSecurity && !String.IsNullOrEmpty(userName))
                        {
                            IISExt.IISApplicationPool iisAppPool = (IISExt.IISApplicationPool)hnAppPool.NativeObject;
                            iisAppPool.Put("AppPoolIdentityType", 3); // 3...ApplicationPoolIdentity.SpecificUser
                            iisAppPool.Put("WAMUserName", userName);
                            iisAppPool.Put("WAMUserPass", SecurityUtilities.Decrypt(PlugInContext.ServicesSqlUserPassword));
                        }
                    }
                    catch { }
                    #endregion
                    hnAppPool.CommitChanges();
                }

                DirectoryEntry sitePointer = null;
                // On older builds no site is created, and the virtual directory goes under the
                // default site's root instead.
                if (Environment.OSVersion.Version.Build >= 3790)
                { // Windows >= 2k3 >= x64
                    // Returns the matching site if one exists, otherwise creates one. Failures are
                    // thrown rather than returned as null.
                    DirectoryEntry siteRoot = CreateWebSite(websiteName, sitePath, port, anonymousAccess);
                    if (siteRoot != null)
                    {
                        DirectoryEntries madeSites = siteRoot.Children;
                        foreach (DirectoryEntry deSite in madeSites)
                        {
                            // A site's application root node is named Root; upper-casing makes the
                            // match ignore case.
                            if (deSite.Name.ToUpper() == "ROOT")
                            {
                                sitePointer = deSite;
                                break;
                            }
                        }
                        // siteIds has an entry only when CreateWebSite made the site in this
                        // process, so a site that already existed is not registered again.
                        if (siteIds.ContainsKey(websiteName))
                            RegisterAsAspNet2("W3SVC/" + siteIds[websiteName] + "/Root");
                    }
                }
                // Falls back to the default site's root when no Root child was found or when the
                // build check skipped site creation.
                if (sitePointer == null)
                    sitePointer = webRoot;

                #region protection for missing access
                if (sitePointer == null)
                {
                    PlugInLogger.Add("iis_CreateVirtualDirectory_failure_WebSiteAccessDenied", virtualDirectoryName);
                    return false;
                }
                #endregion

                // The lookup is case-sensitive and accepts a slash-separated path, so 'a/b' means
                // a child b under a child a.
                DirectoryEntry vDir = webVirtualDir_Search(sitePointer, virtualDirectoryName);
                if (vDir == null)
                {
                    vDir = sitePointer.Children.Add(virtualDirectoryName, iisSchemaValues.iisWebVirtualDir);

                    IISExt.IISApp iisWeb = (IISExt.IISApp)vDir.NativeObject;
                    iisWeb.Put("AppFriendlyName", virtualDirectoryName);
                    // Caller properties are written after AppFriendlyName, so they can override
                    // it. AppPoolId is written after them, so the site root's pool always wins. A
                    // null properties table throws here, and the method returns false after the
                    // pool and site have already been made.
                    foreach (DictionaryEntry de in properties)
                        iisWeb.Put((string)de.Key, de.Value);
                    iisWeb.Put("AppPoolId", sitePointer.Properties["AppPoolId"].Value);
                    // The node is committed before AppCreate so that it exists in the metabase. It
                    // is committed again afterwards so that the application settings AppCreate
                    // adds are saved.
                    vDir.CommitChanges();
                    sitePointer.CommitChanges();

                    iisWeb.AppCreate(true);
                    vDir.CommitChanges();
                    sitePointer.CommitChanges();
                    vDir.Close();

                    // If reading the spWeb name throws, spWeb stays null, and only the siteIds
                    // check decides.
                    string spWeb = null;
                    try
                    {
                        spWeb = WSSUtilities.SPWebsiteName;
                    }
                    catch { spWeb = null; }

                    // Registration runs only for sites created in this process (present in
                    // siteIds) whose name differs from spWeb, and it targets the new directory's
                    // own metabase path.
                    if (websiteName != spWeb && siteIds.ContainsKey(websiteName)) // approve ASP.NET registration only for DALLEMEX WebSites
                        RegisterAsAspNet2("W3SVC/" + siteIds[websiteName] + "/Root/" + virtualDirectoryName);

                    PlugInLogger.Add("iis_CreateVirtualDirectory_success", virtualDirectoryName, websiteName);
                }
                else
                {
                    PlugInLogger.Add("iis_CreateVirtualDirectory_failure_DirectoryAlreadyExists", virtualDirectoryName, websiteName);
                }
                // Reached both after creating the directory and when it already existed, so true
                // does not tell the two cases apart; only the log entry does.
                return true;
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_CreateVirtualDirectory_failure_Exception", virtualDirectoryName, websiteName, ex.Message);
            }
            return false;
        }

        public static bool CreateVirtualDirectory(string websiteName, string sitePath, int port, string virtualDirectoryName, Hashtable properties, bool anonymousAccess, string appPoolName)
        {
            // Follows the same flow as the overload without appPoolName, except that appPoolName
            // is the pool ensured here and is handed to CreateWebSite for a new site's root. A
            // null appPoolName throws at the ToLower below, and the method returns false.
            try
            {
                PlugInLogger.Add("iis_CreateVirtualDirectory_begin", virtualDirectoryName, websiteName);

                DirectoryEntry appPool = null;
                DirectoryEntry root = new DirectoryEntry(IISUtilities.appPoolsUri, null, null, AuthenticationTypes.Secure);
                foreach (DirectoryEntry de in root.Children)
                {
                    if (de.Name.ToLower() == appPoolName.ToLower())
                    {
                        appPool = de;
                        break;
                    }
                }


                // A pool made here gets the same SQL user identity as in the other overload. The
                // pool overload of CreateWebSite then finds it already present and leaves it as
                // is.
                if (appPool == null)
                {
                    appPool = root.Children.Add(appPoolName, "IIsApplicationPool");

                    try
                    {
                        string userName = PlugInContext.ServicesSqlUserName;
                        if (PlugInContext.SqlServer.UseIntegratedSecurity && !String.IsNullOrEmpty(userName))
                        {
                            IISExt.IISApplicationPool iisAppPool = (IISExt.IISApplicationPool)appPool.NativeObject;
                            iisAppPool.Put("AppPoolIdentityType", 3); // 3...ApplicationPoolIdentity.SpecificUser
                            iisAppPool.Put("WAMUserName", userName);
                            iisAppPool.Put("WAMUserPass", SecurityUtilities.Decrypt(PlugInContext.ServicesSqlUserPassword));
                        }
                    }
                    catch { }

                    appPool.CommitChanges();
                }

                DirectoryEntry sitePointer = null;
                if (Environment.OSVersion.Version.Build >= 3790)
                { // Windows >= 2k3 >= x64
                    // For a site that already exists, its own AppPoolId is kept; appPoolName only
                    // applies to a site created by this call.
                    DirectoryEntry siteRoot = CreateWebSite(websiteName, sitePath, port, anonymousAccess, appPoolName);
                    if (siteRoot != null)
                    {
                        DirectoryEntries madeSites = siteRoot.Children;
                        foreach (DirectoryEntry deSite in madeSites)
                        {
                            if (deSite.Name.ToUpper() == "ROOT")
                            {
                                sitePointer = deSite;
                                break;
                            }
                        }
                        if (siteIds.ContainsKey(websiteName))
                            RegisterAsAspNet2("W3SVC/" + siteIds[websiteName] + "/Root");
                    }
                }
                if (sitePointer == null)
                    sitePointer = webRoot;

                #region protection for missing access
                if (sitePointer == null)
                {
                    PlugInLogger.Add("iis_CreateVirtualDirectory_failure_WebSiteAccessDenied", virtualDirectoryName);
                    return false;
                }
                #endregion

                DirectoryEntry vDir = webVirtualDir_Search(sitePointer, virtualDirectoryName);
                if (vDir == null)
                {
                    vDir = sitePointer.Children.Add(virtualDirectoryName, iisSchemaValues.iisWebVirtualDir);

                    IISExt.IISApp iisWeb = (IISExt.IISApp)vDir.NativeObject;
                    iisWeb.Put("AppFriendlyName", virtualDirectoryName);
                    foreach (DictionaryEntry de in properties)
                        iisWeb.Put((string)de.Key, de.Value);
                    // The new directory takes its pool from the site root's AppPoolId, not from
                    // appPoolName, so on an existing site it joins whatever pool that site uses.
                    iisWeb.Put("AppPoolId", sitePointer.Properties["AppPoolId"].Value);
                    vDir.CommitChanges();
                    sitePointer.CommitChanges();

                    iisWeb.AppCreate(true);
                    vDir.CommitChanges();
                    sitePointer.CommitChanges();
                    vDir.Close();

                    string spWeb = null;
                    try
                    {
                        spWeb = WSSUtilities.SPWebsiteName;
                    }
                    catch { spWeb = null; }

                    if (websiteName != spWeb && siteIds.ContainsKey(websiteName)) // approve ASP.NET registration only for DALLEMEX WebSites
                        RegisterAsAspNet2("W3SVC/" + siteIds[websiteName] + "/Root/" + virtualDirectoryName);

                    PlugInLogger.Add("iis_CreateVirtualDirectory_success", virtualDirectoryName, websiteName);
                }
                else
                {
                    PlugInLogger.Add("iis_CreateVirtualDirectory_failure_DirectoryAlreadyExists", virtualDirectoryName, websiteName);
                }
                return true;
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_CreateVirtualDirectory_failure_Exception", virtualDirectoryName, websiteName, ex.Message);
            }
            return false;
        }

        public static void RemoveVirtualDirectory(string virtualDirectoryName, string websiteName, bool removeEmptyWebSite, string appPoolName)
        {
            // Resolves the directory under the named site, then unloads and deletes its
            // application and removes the node and its physical folder. When removeEmptyWebSite is
            // set, it also removes the site and the pool once no directories remain. Every failure
            // is logged and swallowed, so the caller gets no signal.
            try
            {
                PlugInLogger.Add("iis_RemoveVirtualDirectory_begin", virtualDirectoryName, websiteName);
                // The site is found through SearchWebSite, so websiteName matches by substring.
                // virtualDirectoryName may be a slash-separated path.
                DirectoryEntry vDir = webVirtualDir_Search(virtualDirectoryName, websiteName);
                if (vDir != null)
                {
                    // The application is unloaded and then deleted through the node while the node
                    // still exists; only after that is the node taken out of its parent.
                    IISExt.IISApp iisWeb = (IISExt.IISApp)vDir.NativeObject;
                    // unload
                    iisWeb.AppUnLoad();
                    // delete
                    iisWeb.AppDelete();
                    vDir.CommitChanges();
                    // RefreshCache loads the node's properties into the cache before the removal,
                    // so that Path can be read from the cache below.
                    vDir.RefreshCache();
                    DirectoryEntry vDirParent = vDir.Parent;
                    vDirParent.Children.Remove(vDir);
                    vDirParent.CommitChanges();
                    try
                    {
                        // delete IIS directory itself
                        string sPath = vDir.Properties["Path"].Value.ToString();
                        // Deletes the folder recursively with everything in it. Any failure,
                        // including a missing Path value, is ignored.
                        System.IO.Directory.Delete(sPath, true);
                    }
                    catch { }
                    PlugInLogger.Add("iis_RemoveVirtualDirectory_success", virtualDirectoryName);

                    if (removeEmptyWebSite)
                    {
                        // hasChildren ends true only when vDirParent has no children left, because
                        // the loop sets it false on the first child it meets. So the site is
                        // removed only after its last directory is gone.
                        bool hasChildren = true;
                        DirectoryEntries vDirEntries = vDirParent.Children;
                        foreach (DirectoryEntry vdeChild in vDirEntries)
                        {
                            hasChildren = false;
                            break;
                        }
                        if (hasChildren)
                        {
                            bool done = false;
                            try
                            {
                                // When the directory sat directly under the site root, vDirParent
                                // is the Root node, webSite is the IIsWebServer node and ws is the
                                // W3SVC service.
                                DirectoryEntry webSite = vDirParent.Parent;
                                DirectoryEntry ws = webSite.Parent;
                                PlugInLogger.Add("iis_CreateVirtualDirectory_removeEmptyWebSite_begin", websiteName);

                                // DELETE IIsWebServer
                                webSite.Children.Remove(vDirParent);
                                webSite.CommitChanges();

                                // DELETE IIsWebService
                                ws.Children.Remove(webSite);
                                ws.CommitChanges();

                                done = true;
                                PlugInLogger.Add("iis_CreateVirtualDirectory_removeEmptyWebSite_success", websiteName);
                            }
                            catch (Exception ex)
                            {
                                PlugInLogger.Add("iis_CreateVirtualDirectory_removeEmptyWebSite_failure_Exception", websiteName, ex.Message);
                            }

                            // The pool is removed only if the site removal succeeded, so a pool
                            // that a site failing to go still names is left in place.
                            if (done)
                            {
                                try
                                {
                                    // With no pool name given, the DalleMex pool is the one
                                    // removed.
                                    if (String.IsNullOrEmpty(appPoolName))
                                        appPoolName = hnAppPoolName;

                                    DirectoryEntry hnPool = null;
                                    DirectoryEntry root = new DirectoryEntry(IISUtilities.appPoolsUri, null, null, AuthenticationTypes.Secure);
                                    foreach (DirectoryEntry de in root.Children)
                                    {
                                        // Compares case-insensitively under the current culture,
                                        // whereas the other pool lookups here lower-case both
                                        // names.
                                        if (String.Equals(de.Name, appPoolName, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            hnPool = de;
                                            break;
                                        }
                                    }

                                    if (hnPool != null)
                                    {
                                        PlugInLogger.Add("iis_CreateVirtualDirectory_removeApplicationPool_begin", appPoolName);

                                        // The removal is committed on the AppPools container, not
                                        // on the pool entry.
                                        root.Children.Remove(hnPool);
                                        root.CommitChanges();

                                        PlugInLogger.Add("iis_CreateVirtualDirectory_removeApplicationPool_success", appPoolName);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    PlugInLogger.Add("iis_CreateVirtualDirectory_removeApplicationPool_failure_Exception", appPoolName, ex.Message);
                                }
                            }
                        }
                    }
                }
                else
                {
                    PlugInLogger.Add("iis_RemoveVirtualDirectory_failure_DirectoryDoesNotExist", virtualDirectoryName);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_RemoveVirtualDirectory_failure_Exception", virtualDirectoryName, ex.Message);
            }
        }

        public static DirectoryEntry CreateWebSite(string siteName, string sitePath, int port, bool anonymousAccess)
        {
            // Returns the existing site when SearchWebSite finds one. Otherwise it creates a new
            // IIsWebServer under the next free numeric id, sets its bindings and a Root
            // application, and records the id in siteIds. It never returns null: a failed Create
            // throws, and every exception is logged and rethrown.
            DirectoryEntry de = null;
            try
            {
                PlugInLogger.Add("iis_CreateWebSite_begin", siteName);
                // The match is by substring of ServerComment: asking for 'Dalle' returns a site
                // named 'DalleMex'. An existing site is returned unchanged, whatever sitePath,
                // port or anonymousAccess say.
                de = SearchWebSite(IISUtilities.webService, siteName);
                if (de != null)
                {
                    PlugInLogger.Add("iis_CreateWebSite_success_WebsiteAlreadyExists", siteName);
                    return de;
                }

                // The new id is one more than the largest numeric site id. Example: sites 1 and 3
                // give maxID 4; with no sites it stays 1. A child of that class whose name is not
                // a number makes Convert throw, and creation fails.
                int maxID = 1;
                foreach (DirectoryEntry child in IISUtilities.webService.Children)
                {
                    if (child.SchemaClassName == iisSchemaValues.iisWebServer)
                    {
                        int id = Convert.ToInt32(child.Name);
                        if (id >= maxID)
                            maxID = id + 1;
                    }
                }

                // webService is a fresh entry here, separate from the one enumerated above and
                // from the one closed further down.
                de = (DirectoryEntry)IISUtilities.webService.Invoke("Create", new object[2] { iisSchemaValues.iisWebServer, maxID });
                if (de != null)
                {
                    #region site
                    IISExt.IISExtServer iis = (IISExt.IISExtServer)de.NativeObject;
                    // Keys ignore case, so adding the same property name twice with different
                    // casing throws.
                    Hashtable vdp = new Hashtable(16, StringComparer.InvariantCultureIgnoreCase);
                    vdp.Add("ServerComment", siteName);
                    vdp.Add("KeyType", iisSchemaValues.iisWebServer);
                    // Binds all addresses with no host header, in the ':port:' shape that
                    // GetWebSitePort parses back. Example: port 81 gives ':81:'.
                    vdp.Add("ServerBindings", String.Format(":{0}:", port));
                    // Writes IISStatus.started, which is 2, as the new site's initial state.
                    vdp.Add("ServerState", (int)IISStatus.started);
                    vdp.Add("FrontPageWeb", 1);
                    vdp.Add("ServerAutoStart", 1);
                    vdp.Add("ServerSize", 1);
                    vdp.Add("DefaultDoc", "default.aspx");
                    foreach (DictionaryEntry de_ in vdp)
                        iis.Put((string)de_.Key, de_.Value);
                    #endregion
                    #region root
                    DirectoryEntry vDir = de.Children.Add("Root", iisSchemaValues.iisWebVirtualDir);
                    IISExt.IISApp iisWeb = (IISExt.IISApp)vDir.NativeObject;
                    vdp = new Hashtable(16, StringComparer.InvariantCultureIgnoreCase);
                    vdp.Add("Path", sitePath);
                    vdp.Add("AppIsolated", 2);
                    // AppRoot must name this site's own metabase path, so it is built from the
                    // same maxID used for Create.
                    vdp.Add("AppRoot", "LM/W3SVC/" + maxID + "/Root");
                    vdp.Add("FrontPageWeb", 1);

                    vdp.Add("AccessExecute", false);
                    vdp.Add("AccessRead", true);
                    vdp.Add("AccessSource", false);
                    vdp.Add("AccessScript", true);
                    vdp.Add("AccessWrite", false);

                    // New sites always use the DalleMex pool in this overload.
                    vdp.Add("AppPoolId", hnAppPoolName);
                    vdp.Add("DontLog", false);
                    // directory browsing...
                    vdp.Add("EnableDirBrowsing", false);

                    vdp.Add("HttpExpires", "D, 0");
                    vdp.Add("EnableDefaultDoc", true);
                    // Set on the Root node, this list takes precedence there over the single
                    // document set on the site node above.
                    vdp.Add("DefaultDoc", "default.aspx,default.asp,default.htm,iisstart.asp");

                    // AuthFlags moves by one between the two cases, in step with AuthAnonymous,
                    // while NTLM stays on either way.
                    vdp.Add("AuthFlags", anonymousAccess ? 5 : 4);
                    vdp.Add("AuthNTLM", true);
                    vdp.Add("AuthAnonymous", anonymousAccess);
                    foreach (DictionaryEntry de_ in vdp)
                        iisWeb.Put((string)de_.Key, de_.Value);
                    iisWeb.Put("AppFriendlyName", siteName);
                    vDir.CommitChanges();
                    #endregion

                    de.CommitChanges(); // used only once for better performance
                    IISUtilities.webService.Close();
                    // Only a newly created site reaches this point, so siteIds holds ids of sites
                    // made in this process. A name already present keeps its first id.
                    if (!siteIds.ContainsKey(siteName))
                        siteIds.Add(siteName, maxID);
                    PlugInLogger.Add("iis_CreateWebSite_success", siteName);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_CreateWebSite_failure_Exception", siteName, ex.Message);
                throw ex;
            }

            // Reached when Invoke returned null. That outcome is turned into an exception, so
            // callers never receive null.
            if (de == null)
            {
                PlugInLogger.Add("iis_CreateWebSite_failure_IISWebServiceInvokeFailed", siteName);
                throw new Exception("IISWebService cannot be invoked");
            }
            return de;
        }

        public static DirectoryEntry CreateWebSite(string siteName, string sitePath, int port, bool anonymousAccess, string appPoolName)
        {
            // Works like the four-argument overload, except that it first ensures appPoolName
            // exists and points a new site's Root at that pool. The pool is created even when the
            // site already exists and is returned unchanged.
            DirectoryEntry de = null;
            try
            {
                PlugInLogger.Add("iis_CreateWebSite_begin", siteName);

                DirectoryEntry appPool = null;
                DirectoryEntry root = new DirectoryEntry(IISUtilities.appPoolsUri, null, null, AuthenticationTypes.Secure);
                foreach (DirectoryEntry de1 in root.Children)
                {
                    // A null appPoolName throws here; the error is logged and rethrown.
                    if (de1.Name.ToLower() == appPoolName.ToLower())
                    {
                        appPool = de1;
                        break;
                    }
                }


                if (appPool == null)
                {
                    appPool = root.Children.Add(appPoolName, "IIsApplicationPool");

                    try
                    {
                        string userName = PlugInContext.ServicesSqlUserName;
                        // Unlike CreateVirtualDirectory, a pool made here gets identity type 2
                        // with no user name or password set, behind the same integrated-security
                        // and user-name check. If CreateVirtualDirectory already made the pool,
                        // this branch is skipped.
                        if (PlugInContext.SqlServer.UseIntegratedSecurity && !String.IsNullOrEmpty(userName))
                        {
                            IISExt.IISApplicationPool iisAppPool = (IISExt.IISApplicationPool)appPool.NativeObject;
                            iisAppPool.Put("AppPoolIdentityType", 2);
                        }
                    }
                    catch { }

                    appPool.CommitChanges();
                }

                de = SearchWebSite(IISUtilities.webService, siteName);
                if (de != null)
                {
                    PlugInLogger.Add("iis_CreateWebSite_success_WebsiteAlreadyExists", siteName);
                    return de;
                }

                int maxID = 1;
                foreach (DirectoryEntry child in IISUtilities.webService.Children)
                {
                    if (child.SchemaClassName == iisSchemaValues.iisWebServer)
                    {
                        int id = Convert.ToInt32(child.Name);
                        if (id >= maxID)
                            maxID = id + 1;
                    }
                }

                de = (DirectoryEntry)IISUtilities.webService.Invoke("Create", new object[2] { iisSchemaValues.iisWebServer, maxID });
                if (de != null)
                {
                    #region site
                    IISExt.IISExtServer iis = (IISExt.IISExtServer)de.NativeObject;
                    Hashtable vdp = new Hashtable(16, StringComparer.InvariantCultureIgnoreCase);
                    vdp.Add("ServerComment", siteName);
                    vdp.Add("KeyType", iisSchemaValues.iisWebServer);
                    vdp.Add("ServerBindings", String.Format(":{0}:", port));
                    vdp.Add("ServerState", (int)IISStatus.started);
                    vdp.Add("FrontPageWeb", 1);
                    vdp.Add("ServerAutoStart", 1);
                    vdp.Add("ServerSize", 1);
                    vdp.Add("DefaultDoc", "default.aspx");
                    foreach (DictionaryEntry de_ in vdp)
                        iis.Put((string)de_.Key, de_.Value);
                    #endregion
                    #region root
                    DirectoryEntry vDir = de.Children.Add("Root", iisSchemaValues.iisWebVirtualDir);
                    IISExt.IISApp iisWeb = (IISExt.IISApp)vDir.NativeObject;
                    vdp = new Hashtable(16, StringComparer.InvariantCultureIgnoreCase);
                    vdp.Add("Path", sitePath);
                    vdp.Add("AppIsolated", 2);
                    vdp.Add("AppRoot", "LM/W3SVC/" + maxID + "/Root");
                    vdp.Add("FrontPageWeb", 1);

                    vdp.Add("AccessExecute", false);
                    vdp.Add("AccessRead", true);
                    vdp.Add("AccessSource", false);
                    vdp.Add("AccessScript", true);
                    vdp.Add("AccessWrite", false);

                    // Uses the caller's pool, where the four-argument overload always uses the
                    // DalleMex pool.
                    vdp.Add("AppPoolId", appPoolName);
                    vdp.Add("DontLog", false);
                    // directory browsing...
                    vdp.Add("EnableDirBrowsing", false);

                    vdp.Add("HttpExpires", "D, 0");
                    vdp.Add("EnableDefaultDoc", true);
                    vdp.Add("DefaultDoc", "default.aspx,default.asp,default.htm,iisstart.asp");

                    vdp.Add("AuthFlags", anonymousAccess ? 5 : 4);
                    vdp.Add("AuthNTLM", true);
                    vdp.Add("AuthAnonymous", anonymousAccess);
                    foreach (DictionaryEntry de_ in vdp)
                        iisWeb.Put((string)de_.Key, de_.Value);
                    iisWeb.Put("AppFriendlyName", siteName);
                    vDir.CommitChanges();
                    #endregion

                    de.CommitChanges(); // used only once for better performance
                    IISUtilities.webService.Close();
                    if (!siteIds.ContainsKey(siteName))
                        siteIds.Add(siteName, maxID);
                    PlugInLogger.Add("iis_CreateWebSite_success", siteName);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_CreateWebSite_failure_Exception", siteName, ex.Message);
                throw ex;
            }

            if (de == null)
            {
                PlugInLogger.Add("iis_CreateWebSite_failure_IISWebServiceInvokeFailed", siteName);
                throw new Exception("IISWebService cannot be invoked");
            }
            return de;
        }

        public static void RemoveWebSite(string siteName)
        {
            // Removes the first site whose ServerComment contains siteName, ignoring case, so a
            // short name can match a different site. Failures are logged, not thrown.
            try
            {
                PlugInLogger.Add("iis_RemoveWebSite_begin", siteName);
                DirectoryEntry ws = new DirectoryEntry(IISUtilities.webServiceUri, null, null, AuthenticationTypes.Secure);
                DirectoryEntry de = SearchWebSite(ws, siteName);
                if (de != null)
                {
                    DirectoryEntry deParent = de.Parent;
                    deParent.Children.Remove(de);
                    PlugInLogger.Add("iis_RemoveWebSite_success", siteName);                    
                    return;
                }
                PlugInLogger.Add("iis_RemoveWebSite_success_WebsiteDoesNotExist", siteName);
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_RemoveWebSite_failure_Exception", siteName, ex.Message);
            }
        }

        public static void RemoveWebSite(string siteName, string appPoolName, bool removeAppPool)
        {
            // Removes the site like the single-argument overload. Then, when removeAppPool is set,
            // it removes the pool whether or not the site was found. Errors in the pool step are
            // logged on their own and do not change the site result.
            try
            {
                PlugInLogger.Add("iis_RemoveWebSite_begin", siteName);
                DirectoryEntry ws = new DirectoryEntry(IISUtilities.webServiceUri, null, null, AuthenticationTypes.Secure);
                DirectoryEntry de = SearchWebSite(ws, siteName);
                if (de != null)
                {
                    DirectoryEntry deParent = de.Parent;
                    deParent.Children.Remove(de);
                    PlugInLogger.Add("iis_RemoveWebSite_success", siteName);
                }
                else
                {
                    PlugInLogger.Add("iis_RemoveWebSite_success_WebsiteDoesNotExist", siteName);
                }

                // remove removeAppPool
                PlugInLogger.AddDebug(String.Format("removeAppPool: {0} appPoolName {1}", removeAppPool, appPoolName));
                if (removeAppPool)
                {
                    try
                    {
                        DirectoryEntry hnPool = null;
                        DirectoryEntry root = new DirectoryEntry(IISUtilities.appPoolsUri, null, null, AuthenticationTypes.Secure);
                        foreach (DirectoryEntry de1 in root.Children)
                        {
                            // A null appPoolName throws here and lands in the inner catch, which
                            // logs it.
                            if (de1.Name.ToLower() == appPoolName.ToLower())
                            {
                                PlugInLogger.AddDebug(String.Format("de.Name {0}", de1.Name));
                                hnPool = de1;
                                break;
                            }
                        }
                        if (hnPool != null)
                        {
                            // Takes the pool's stored name, so the log shows its actual casing.
                            appPoolName = hnPool.Name;
                            PlugInLogger.AddDebug(String.Format("hnPool is not null : hnPool.name {0}", hnPool.Name));
                            PlugInLogger.Add("iis_RemoveVirtualDirectory_removeApplicationPool_begin", appPoolName);
                            // The removal is committed on the AppPools container, as in
                            // RemoveVirtualDirectory.
                            root.Children.Remove(hnPool);
                            root.CommitChanges();
                            PlugInLogger.Add("iis_RemoveVirtualDirectory_removeApplicationPool_success", appPoolName);
                        }
                    }
                    catch (Exception ex)
                    {
                        PlugInLogger.AddDebug(String.Format("hnPool iex : {0}", ex.Message));
                        PlugInLogger.Add("iis_RemoveVirtualDirectory_removeApplicationPool_failure_Exception", appPoolName, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_RemoveWebSite_failure_Exception", siteName, ex.Message);
            }
        }

        /// <summary>
        /// Returns the first IIsWebServer whose ServerComment contains siteName, ignoring case, or
        /// null if none matches. For example, "Solla" matches "DalleMex". Exceptions are logged and
        /// rethrown.
        /// </summary>
        public static DirectoryEntry SearchWebSite(DirectoryEntry root, string siteName)
        {
            // Only children of class IIsWebServer are tested, so root is expected to be the W3SVC
            // service entry. An empty siteName matches the first site, because IndexOf of an empty
            // string is 0; a null siteName throws.
            DirectoryEntry deSite = null;
            try
            {
                PlugInLogger.Add("iis_SearchWebSite_begin", siteName);
                DirectoryEntries des = root.Children;
                foreach (DirectoryEntry de in des)
                {
                    if (de.SchemaClassName == iisSchemaValues.iisWebServer)
                    {
                        // ServerComment is read through Invoke("Get") and both sides are
                        // lower-cased, so the test is a case-insensitive substring test. Example:
                        // 'Dalle' finds a comment 'DalleMex'.
                        if (de.Invoke("Get", new object[1] { "ServerComment" }).ToString().ToLower().IndexOf(siteName.ToLower()) > -1)
                        {
                            deSite = de;
                            break;
                        }
                    }
                    // Entries that do not match are closed as the loop goes. A match leaves the
                    // loop before this line, so the returned entry stays open.
                    de.Close();
                }
                if (deSite == null)
                {
                    PlugInLogger.Add("iis_SearchWebSite_success_NotFound", siteName);
                }
                else
                {
                    PlugInLogger.Add("iis_SearchWebSite_success_Found", siteName);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_SearchWebSite_failure_Exception", siteName, ex.Message);
                throw ex;
            }
            return deSite;
        }

        public static void SetDirectoryProperties(string parentDirectory, string virtualDirectory, Hashtable properties, string webSite)
        {
            // parentDirectory is resolved under the site's Root as a slash path. Each of its
            // children whose name equals virtualDirectory, ignoring case, then gets the properties
            // and is committed. Nothing is thrown; the outcome is only logged.
            try
            {
                PlugInLogger.Add("iis_SetDirectoryProperties_begin", webSite, parentDirectory, virtualDirectory);
                // Matching of the parent path is case-sensitive, while the child match below
                // ignores case.
                DirectoryEntry deVD = webVirtualDir_Search(parentDirectory, webSite);
                bool properCommit = false;
                if (deVD != null)
                {
                    DirectoryEntries childs = deVD.Children;
                    foreach (DirectoryEntry de in childs)
                    {
                        // Both names are lower-cased, so this Compare ignores case even though its
                        // flag says otherwise. Every matching child is updated, not only the
                        // first.
                        if (String.Compare(de.Name.ToLower(), virtualDirectory.ToLower(), false) == 0)
                        {
                            IISExt.IISApp vDir = (IISExt.IISApp)de.NativeObject;
                            foreach (DictionaryEntry vdp in properties)
                                vDir.Put((string)vdp.Key, vdp.Value);
                            de.CommitChanges();
                            de.Close();
                            deVD.CommitChanges();
                            properCommit = true;
                        }
                    }
                }
                else
                {
                    PlugInLogger.Add("iis_SetDirectoryProperties_failure_VirtualDirectoryParentNotFound", webSite, parentDirectory, virtualDirectory);
                }

                // properCommit stays false when no child matched. When the parent itself was not
                // found, this failure is logged in addition to the not-found entry.
                if (properCommit)
                {
                    PlugInLogger.Add("iis_SetDirectoryProperties_success", webSite, parentDirectory, virtualDirectory);
                }
                else
                {
                    PlugInLogger.Add("iis_SetDirectoryProperties_failure_CannotCommitChanges", webSite, parentDirectory, virtualDirectory);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_SetDirectoryProperties_failure_Exception", webSite, parentDirectory, virtualDirectory, ex.Message);
            }
        }

        public static string RegisterAsAspNet2(string Virtual)
        {
            // Builds the aspnet_regiis path under windir and runs it with -sn and the quoted
            // metabase path, for example W3SVC/4/Root. Quotes are stripped from the path so it
            // cannot end the quoted argument early, and a null path becomes an empty one.
            string windir = Environment.GetEnvironmentVariable("windir");
            string path = windir + @"\Microsoft.NET\Framework\v2.0.50727\aspnet_regiis.exe ";
            string param = " -sn \"" + (Virtual ?? String.Empty).Replace("\"", String.Empty) + "\"";

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.FileName = path;
            p.StartInfo.Arguments = param;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized;
            // The call does not wait for the tool to finish or read its output; the returned text
            // only names the command that was launched.
            p.Start();

            return "Executing: " + path + param;
        }

        private static DirectoryEntry webVirtualDir_Search(string directory, string websiteName)
        {
            // Chooses the node under which the directory is looked up, then hands off to the
            // recursive search.
            DirectoryEntry deVRoot = null; // root directory
            if (Environment.OSVersion.Version.Build >= 3790)
            { // Windows >= 2k3 >= x64
                // On newer builds the W3SVC entry is searched for the site; when the site is
                // found, deVRoot moves to its Root child.
                deVRoot = new DirectoryEntry(webServiceUri, null, null, AuthenticationTypes.Secure);
                DirectoryEntry de = SearchWebSite(deVRoot, websiteName);
                if (de != null)
                {
                    DirectoryEntries childs = de.Children;
                    foreach (DirectoryEntry child in childs)
                    {
                        if (child.Name.ToUpper() == "ROOT")
                        {
                            deVRoot = child;
                            break;
                        }
                    }
                }
            }
            // Null only when the build check skipped the block above. If the site or its Root was
            // not found, deVRoot still points at the W3SVC entry, and the search runs among that
            // entry's children.
            if (deVRoot == null)
                deVRoot = webRoot;
            // Exceptions from SearchWebSite are not caught here and reach the caller.
            return webVirtualDir_Search(deVRoot, directory);
        }

        private static DirectoryEntry webVirtualDir_Search(DirectoryEntry root, string name)
        {
            // Walks one path segment per call. Example: '/Reports/Admin/' trims to
            // 'Reports/Admin', matches a child named 'Reports' and recurses with 'Admin'. A name
            // without a slash returns the matching child itself.
            DirectoryEntry de = null;
            try
            {
                PlugInLogger.Add("iis_webVirtualDir_Search", name, root.Name);
                name = name.Trim('/');
                string firstLevel = name.IndexOf("/") > -1 ? name.Substring(0, name.IndexOf("/")) : name;
                string deeperLevel = name.IndexOf("/") > -1 ? name.Substring(name.IndexOf("/") + 1) : null;
                DirectoryEntries children = root.Children;
                foreach (DirectoryEntry child in children)
                {
                    // Names must match exactly, including case.
                    if (String.Compare(child.Name, firstLevel, false) == 0)
                    {
                        de = child;
                        child.Close();
                        return (String.IsNullOrEmpty(deeperLevel) ? de : webVirtualDir_Search(de, deeperLevel));
                    }
                }
            }
            catch (System.IO.DirectoryNotFoundException) { }
            // Null means no child matched or the metabase raised DirectoryNotFoundException; any
            // other exception propagates to the caller.
            return null;
        }

        public static void Start()
        {
            PlugInLogger.Add("iis_Start_begin");
            System.Diagnostics.Process process = null;
            // Runs iisreset /start, logs its output and error text, then polls the default site's
            // state. Success is logged when the exit code was 0 or the state reaches started
            // during the poll. Nothing is returned or thrown.
            try
            {
                process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "iisreset";
                process.StartInfo.Arguments = " /start";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                if (process.Start())
                {
                    // Both streams are drained while iisreset runs, so a full pipe buffer cannot
                    // keep this wait from returning.
                    string output, error;
                    WSSUtilities.readProcessOutput(process, out output, out error);
                    process.WaitForExit();
                    PlugInLogger.Add("iis_Start_processOutput", output);
                    PlugInLogger.Add("iis_Start_processError", error);
                    // goOn starts from the exit code, and the loop can only turn it true. Example:
                    // exit code 0 with the state never reaching started still logs success, after
                    // about ten seconds of polling. A nonzero exit code with started seen on the
                    // third check succeeds after about two seconds.
                    bool goOn = process.ExitCode == 0;
                    for (int i = 10; i > 0; i--) // poll at most 10 seconds, or go when ready
                    {
                        try
                        {
                            // A fresh entry is bound on each try. A failed bind while the service
                            // comes up counts as not ready and waits a second.
                            DirectoryEntry de = IISUtilities.webServer;
                            IISExtServer iis = (IISExtServer)de.NativeObject;
                            if (iis.Status == (int)IISStatus.started)
                            {
                                goOn = true;
                                break;
                            }
                            System.Threading.Thread.Sleep(1000);
                        }
                        catch { System.Threading.Thread.Sleep(1000); }
                    }
                    if (goOn)
                    {
                        PlugInLogger.Add("iis_Start_success");
                    }
                    else
                    {
                        PlugInLogger.Add("iis_Start_failure");
                    }
                }
                else
                {
                    PlugInLogger.Add("iis_Start_failure_CannotStartProcess");
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_Start_failure_Exception", ex.Message);
            }
            finally
            {
                try
                {
                    // After WaitForExit the process has already exited, so the kill only applies
                    // when an exception cut the run short before or during the wait.
                    if (process != null && !process.HasExited)
                        process.Kill();
                }
                catch {}
            }
        }

        public static void Stop()
        {
            PlugInLogger.Add("iis_Stop_begin");
            System.Diagnostics.Process process = null;
            // Same as Start, but runs iisreset /stop and polls until the default site reports
            // stopped (4). Success needs exit code 0 or that state within about ten seconds.
            try
            {
                process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "iisreset";
                process.StartInfo.Arguments = " /stop";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                if (process.Start())
                {
                    string output, error;
                    WSSUtilities.readProcessOutput(process, out output, out error);
                    process.WaitForExit();
                    PlugInLogger.Add("iis_Stop_processOutput", output);
                    PlugInLogger.Add("iis_Stop_processError", error);
                    bool goOn = process.ExitCode == 0;
                    for (int i = 10; i > 0; i--) // poll at most 10 seconds, or go when ready
                    {
                        try
                        {
                            DirectoryEntry de = IISUtilities.webServer;
                            IISExtServer iis = (IISExtServer)de.NativeObject;
                            if (iis.Status == (int)IISStatus.stopped)
                            {
                                goOn = true;
                                break;
                            }
                            System.Threading.Thread.Sleep(1000);
                        }
                        catch { System.Threading.Thread.Sleep(1000); }
                    }
                    if (goOn)
                    {
                        PlugInLogger.Add("iis_Stop_success");
                    }
                    else
                    {
                        PlugInLogger.Add("iis_Stop_failure");
                    }
                }
                else
                {
                    PlugInLogger.Add("iis_Stop_failure_CannotStartProcess");
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_Stop_failure_Exception", ex.Message);
            }
            finally
            {
                try
                {
                    if (process != null && !process.HasExited)
                        process.Kill();
                }
                catch { }
            }
        }

        public static void Restart()
        {
            PlugInLogger.Add("iis_Restart_begin");
            System.Diagnostics.Process process = null;
            // Runs iisreset with no arguments and, like Start, polls for the started state; the
            // stop phase in between is not checked.
            try
            {
                process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "iisreset";
                process.StartInfo.Arguments = "";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                if (process.Start())
                {
                    string output, error;
                    WSSUtilities.readProcessOutput(process, out output, out error);
                    process.WaitForExit();
                    PlugInLogger.Add("iis_Restart_processOutput", output);
                    PlugInLogger.Add("iis_Restart_processError", error);
                    bool goOn = process.ExitCode == 0;
                    for (int i = 10; i > 0; i--) // poll at most 10 seconds, or go when ready
                    {
                        try
                        {
                            DirectoryEntry de = IISUtilities.webServer;
                            IISExtServer iis = (IISExtServer)de.NativeObject;
                            if (iis.Status == (int)IISStatus.started)
                            {
                                goOn = true;
                                break;
                            }
                            System.Threading.Thread.Sleep(1000);
                        }
                        catch { System.Threading.Thread.Sleep(1000); }
                    }
                    if (goOn)
                    {
                        PlugInLogger.Add("iis_Restart_success");
                    }
                    else
                    {
                        PlugInLogger.Add("iis_Restart_failure");
                    }
                }
                else
                {
                    PlugInLogger.Add("iis_Restart_failure_CannotStartProcess");
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("iis_Restart_failure_Exception", ex.Message);
            }
            finally
            {
                try
                {
                    if (process != null && !process.HasExited)
                        process.Kill();
                }
                catch { }
            }
        }
    }
}
