/*
 * Provisions and removes an intranet area in a SharePoint site collection when the feature is
 * activated, deactivated or uninstalled. Each handler first resolves the target site collection,
 * taking it from a feature property named sitecollectionurl (matched case-insensitively) or else
 * from the feature's parent. It then normalizes the collection's server-relative URL so that the
 * root collection gives an empty prefix. FeatureActivated creates an Intranet6 web under the root
 * web if it is absent, adds a DocumentLibraries child web, and sets up top navigation nodes.
 * FeatureDeactivating and FeatureUninstalling look up those webs and nodes by name and URL and
 * delete them, child web before parent. The URL fields are instance state written during each
 * handler, and most exceptions are caught and swallowed or logged rather than propagated.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using System.Diagnostics;
using Microsoft.SharePoint.Workflow;
using System.Resources;
using DalleMex.Common;

namespace DalleMex.SharePoint.SiteCreation
{
    /// <summary>
    /// SharePoint calls the overridden handlers at feature lifecycle events; the fields below carry
    /// URLs between steps inside a handler.
    /// </summary>
    public class HNFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Used as the category for every HnLogger.Monitor call and passed to the HNSystemLog
        /// constructor.
        /// </summary>
        private const string traceCategory = "HnSiteCreationFeatureReceiver";
        /// <summary>
        /// Starts as the raw property value, then is replaced by the collection's server-relative
        /// URL, with "/" turned into "" so prefixes concatenate cleanly: a root collection gives ""
        /// + "/Intranet6" = "/Intranet6", and "/sites/hr" gives "/sites/hr/Intranet6". The foreach
        /// only overwrites it when a matching property exists, so a value already set on this
        /// instance by an earlier call is kept otherwise.
        /// </summary>
        public string siteCollectionUrl = "";
        /// <summary>
        /// Server-relative URL of the Intranet6 web, used as the prefix for the Intranet, admin and
        /// help navigation URLs.
        /// </summary>
        private string publishingSiteUrl = "";
        private string hnAdminUrl = "";
        /// <summary>
        /// Set by FeatureActivated to the absolute URL of the DocumentLibraries web; it stays
        /// unchanged if creating that web throws.
        /// </summary>
        private string authoringSiteUrl = "";
        private SPFeatureReceiverProperties spFeatureReceiverProperties;
        private HNSystemLog systemLog;
        /// <summary>
        /// Lazily creates the log on first read, so handlers that never log an error never
        /// construct an HNSystemLog.
        /// </summary>
        public HNSystemLog SystemLog
        {
            get
            {
                if (systemLog == null)
                {
                    systemLog = new HNSystemLog("LogDalleMex", HNFeatureReceiver.traceCategory);
                }
                return systemLog;
            }
        }

        /// <param name="properties"></param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Wraps the whole activation so an exception from resolving the site collection (for
            // example a failed cast) is traced instead of escaping; the finally writes the exit
            // marker in every case.
            try
            {
                SPSite siteCollection = null;

                try
                {
                    // If several properties match, the last one wins; an exception while reading
                    // properties is swallowed and leaves siteCollectionUrl as it was.
                    foreach (SPFeatureProperty p in properties.Feature.Properties)
                    {
                        if (!String.IsNullOrEmpty(p.Name) && p.Name.ToLower() == "sitecollectionurl")
                        {
                            siteCollectionUrl = p.Value;
                        }
                    }
                }
                catch
                {
                }

                if (siteCollectionUrl != "")
                {
                    // The property value is used to open the collection, and the field is then
                    // replaced by that collection's server-relative URL so later string building
                    // uses one form.
                    siteCollection = new SPSite(siteCollectionUrl);
                    siteCollectionUrl = siteCollection.ServerRelativeUrl;
                }
                else
                {
                    // Without the property, the feature's parent must be a site collection; any
                    // other scope makes this cast throw, which the outer catch traces.
                    siteCollection = (SPSite)properties.Feature.Parent;
                    siteCollectionUrl = siteCollection.ServerRelativeUrl;
                }
                HnLogger.Monitor(HNFeatureReceiver.traceCategory, string.Format("SiteCollection Url: '{0}'", siteCollectionUrl));

                if (siteCollectionUrl == "/")
                {
                    siteCollectionUrl = "";
                }

                try
                {
                    // For the root collection the normalized URL is "" at this point. Any failure
                    // opening the root web lands in an empty catch with no log at all.
                    using (var siteCollectionRootWeb = siteCollection.OpenWeb(siteCollectionUrl))
                    {
                        // Allows changes to the web to be saved without a request form digest,
                        // which the web and navigation updates below would otherwise need when run
                        // from a GET request or outside a page.
                        siteCollectionRootWeb.AllowUnsafeUpdates = true;
                        SPWebCollection webCollection = siteCollectionRootWeb.Webs;

                        try
                        {
                            SPWeb intranetWeb = webCollection["Intranet6"];

                            string newWeb = siteCollectionUrl + "/Intranet6";

                            // The check covers both a null result and a web object whose Exists is
                            // false, so an existing Intranet6 is reused rather than created again.
                            if (intranetWeb == null || !intranetWeb.Exists)
                            {
                                // Created with the team site template STS#0, unique permissions
                                // (true) and no conversion of an existing folder (false).
                                // UseShared = false gives it its own top navigation bar instead of
                                // inheriting the root web's.
                                intranetWeb = siteCollectionRootWeb.Webs.Add("Intranet6", "Intranet", "Intranet from Dallemex", siteCollectionRootWeb.Language, "STS#0", true, false);
                                intranetWeb.Navigation.UseShared = false;
                            }

                            // Replaces the guessed URL with the real server-relative URL of the
                            // web, which also becomes publishingSiteUrl, e.g.
                            // "/sites/hr/Intranet6".
                            newWeb = intranetWeb.ServerRelativeUrl;
                            publishingSiteUrl = newWeb;

                            var newSite = new SPSite(intranetWeb.Url);
                            // The web is reopened through a new SPSite built from its absolute
                            // URL, and intranetWeb now points at this instance. All navigation
                            // changes below go to it, and the using disposes it.
                            using (var newOpenWeb = intranetWeb = newSite.OpenWeb(newWeb))
                            {
                                intranetWeb.AllowUnsafeUpdates = true;

                                SPNavigation navigation = intranetWeb.Navigation;
                                SPNavigationNodeCollection topNavigationBar = intranetWeb.Navigation.TopNavigationBar;
                                // Only the first existing top node is removed, and only when the
                                // bar is not empty; any further nodes stay and follow the new
                                // Intranet node.
                                if (topNavigationBar.Count > 0)
                                {
                                    topNavigationBar[0].Delete();
                                }

                                // Add Intranet root web
                                String homePageUrlIntranet = String.Format("{0}/{1}", publishingSiteUrl, "Publications/pages/start.aspx");
                                // The third argument marks the URL as external, so SharePoint does
                                // not check that Publications/pages/start.aspx exists when the
                                // node is added.
                                SPNavigationNode iconHomepage = new SPNavigationNode("Intranet", homePageUrlIntranet, true);
                                navigation.TopNavigationBar.AddAsFirst(iconHomepage);
                                // Re-read after AddAsFirst; from here index 0 is the Intranet
                                // node.
                                topNavigationBar = navigation.TopNavigationBar;

                                try
                                {
                                    // The child web inherits permissions (false) and, through
                                    // UseShared = true, the Intranet6 top bar. If it already
                                    // exists or cannot be created, the exception is swallowed and
                                    // authoringSiteUrl keeps its old value.
                                    SPWeb documentLibrariesWeb = intranetWeb.Webs.Add("DocumentLibraries", "Document Libraries", "Document Libraries", siteCollectionRootWeb.Language, "STS#0", false, false);
                                    documentLibrariesWeb.Navigation.UseShared = true;
                                    authoringSiteUrl = documentLibrariesWeb.Url;
                                }
                                catch
                                {
                                }
                                // Saves the Intranet6 web state before the remaining navigation
                                // nodes are added.
                                intranetWeb.Update();

                                try
                                {
                                    // This node uses the two-argument constructor, so the URL is
                                    // treated as internal. Any exception from adding it is
                                    // swallowed and the other nodes are still attempted.
                                    SPNavigationNode iconDocLibs = new SPNavigationNode("Document Libraries", siteCollectionUrl + "/Intranet6/DocumentLibraries/default.aspx");
                                    topNavigationBar.AddAsLast(iconDocLibs);
                                }
                                catch
                                {
                                }

                                try
                                {
                                    // created static structure for Menu
                                    SPNavigationNode iconDalleMexAdmin = new SPNavigationNode("DalleMex Administration", String.Format("{0}/{1}", publishingSiteUrl, "_layouts/dallemex/HNAdminWebServices/pages/masterindex.aspx"), true);
                                    {
                                        // The guard tests Count > 0 but index 1 is used as the
                                        // parent: after the Intranet and Document Libraries nodes
                                        // that is Document Libraries, unless other nodes survived
                                        // the earlier delete. With a single node the access throws
                                        // and the empty catch skips the admin entry.
                                        if (topNavigationBar.Count > 0)
                                        {
                                            topNavigationBar[1].Children.AddAsLast(iconDalleMexAdmin);
                                        }
                                    }
                                }
                                catch
                                {
                                }

                                try
                                {
                                    // created static structure for Menu
                                    string helpPage = string.Format("{0}/{1}/help.aspx", publishingSiteUrl, "pages");
                                    SPNavigationNode helpPageNode = new SPNavigationNode("DalleMex Info", helpPage, true);
                                    {
                                        if (topNavigationBar.Count > 0)
                                        {
                                            // Same parent and guard as the admin entry, so the
                                            // info entry is added after it under the same node.
                                            topNavigationBar[1].Children.AddAsLast(helpPageNode);
                                        }
                                    }
                                }
                                catch
                                {
                                }

                                // Saves the navigation changes; Close releases the web before the
                                // using disposes it again.
                                intranetWeb.Update();

                                intranetWeb.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors from creating or configuring Intranet6 go to both the system
                            // log (which this read creates) and the trace, and activation
                            // continues to the finally.
                            SystemLog.CreateError("ex in creating the Intranet6 : " + ex.Message + ex.StackTrace);
                            HnLogger.Monitor(HNFeatureReceiver.traceCategory, "Error: " + ex.Message + ex.StackTrace);
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                // FeatureActivated reads SystemLog only when building the intranet fails, so the
                // field here is set only then or if this instance used it earlier. Otherwise the
                // error goes only to the HnLogger trace.
                if (systemLog != null)
                {
                    // When the log object exists, the error is written to it as well as to the
                    // trace.
                    systemLog.CreateError("Error: " + ex.Message + ex.StackTrace);
                    HnLogger.Monitor(HNFeatureReceiver.traceCategory, "Error: " + ex.Message + ex.StackTrace);
                }
                else
                {
                    HnLogger.Monitor(HNFeatureReceiver.traceCategory, "Error: " + ex.Message + ex.StackTrace);
                }
            }
            finally
            {
                try
                {
                    // Traces the exit marker; its own failure is ignored so the finally never
                    // throws.
                    HnLogger.Monitor(HNFeatureReceiver.traceCategory, "<ContextEvent()");
                }
                catch { }
            }
        }

        /// <param name="properties"></param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <param name="properties"></param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            // Each step below is guarded by the one before: a failing property read is logged, and
            // null checks let it fall back from the feature parent to the current request's site.
            SPSite siteCollection = null;

            try
            {
                foreach (SPFeatureProperty p in properties.Feature.Properties)
                {
                    if (!String.IsNullOrEmpty(p.Name) && p.Name.ToLower() == "sitecollectionurl")
                    {
                        siteCollectionUrl = p.Value;
                    }
                }
            }
            catch(Exception ex1)
            {
                SystemLog.CreateError(ex1.Message);
            }


            if (siteCollectionUrl != "")
            {
                siteCollection = new SPSite(siteCollectionUrl);
                siteCollectionUrl = siteCollection.ServerRelativeUrl;
            }
            else
            {
                // Unlike activation, a null Feature is tolerated here, leaving siteCollection null
                // and the URL empty for the next fallback.
                siteCollection = properties.Feature != null ? (SPSite)properties.Feature.Parent : null;
                siteCollectionUrl = siteCollection != null ? siteCollection.ServerRelativeUrl : "";
            }

            // SPContext.Current is only available inside a web request, so outside one
            // siteCollection can remain null. OpenWeb then throws and the outermost catch logs
            // "failed in feature uninstall".
            if (siteCollection == null && SPContext.Current != null)
            {
                siteCollection = SPContext.Current.Site;
                siteCollectionUrl = siteCollection.ServerRelativeUrl;
            }

            if (siteCollectionUrl == "/")
            {
                siteCollectionUrl = "";
            }

            try
            {
                // Opens by the collection's own ServerRelativeUrl rather than the normalized
                // field, so a root collection is opened with "/".
                using (var siteCollectionRootWeb = siteCollection.OpenWeb(siteCollection.ServerRelativeUrl))
                {
                    siteCollectionRootWeb.AllowUnsafeUpdates = true;
                    SPWebCollection webCollection = siteCollectionRootWeb.Webs;

                    try
                    {
                        SPWeb intranetWeb = webCollection["Intranet6"];

                        // Rebuilt from the normalized prefix rather than read from the web, so it
                        // matches what activation stored only while Intranet6 sits directly under
                        // the root web.
                        string newWeb = siteCollectionUrl + "/Intranet6";

                        publishingSiteUrl = newWeb;

                        if (intranetWeb != null)
                        {
                            // intranetWeb is reassigned to the instance opened here, which the
                            // using disposes.
                            using (var newOpenWeb = intranetWeb = siteCollection.OpenWeb(newWeb))
                            {
                                intranetWeb.AllowUnsafeUpdates = true;

                                SPNavigation navigation = intranetWeb.Navigation;
                                SPNavigationNodeCollection topNavigationBar = intranetWeb.Navigation.TopNavigationBar;

                                try
                                {
                                    // Remove Document Libraries Node
                                    SPNavigationNode docLibNode = new SPNavigationNode("Document Libraries", siteCollectionUrl + "/Intranet6/DocumentLibraries/default.aspx", false);
                                    {
                                        if (docLibNode.Navigation != null)
                                        {
                                            docLibNode.Navigation.UseShared = true;
                                        }
                                        topNavigationBar.Delete(docLibNode); 
                                    }
                                }
                                catch
                                {
                                }

                                try
                                {
                                    // DocumentLibraries is deleted before Intranet6 because
                                    // SharePoint refuses to delete a web that still has subwebs.
                                    // Failure is logged and the remaining steps still run.
                                    intranetWeb.Webs["DocumentLibraries"].Delete();
                                }
                                catch (Exception ex)
                                {
                                    SystemLog.CreateError("ex in deleting the DocumentLibraries site : " + ex.Message);
                                }

                                try
                                {
                                    // Remove Dallemex Admin Node
                                    SPNavigationNode adminNode = new SPNavigationNode("DalleMex Administration", String.Format("{0}/{1}", publishingSiteUrl, "_layouts/dallemex/HNAdminWebServices/pages/masterindex.aspx"), true);
                                    {
                                        // The admin and info entries are removed from the children
                                        // of the second top node, mirroring where activation put
                                        // them.
                                        topNavigationBar[1].Children.Delete(adminNode);
                                    }
                                }
                                catch
                                {
                                }

                                try
                                {
                                    // Remove Dallemex Info Node
                                    string helpPage = string.Format("{0}/{1}/help.aspx", publishingSiteUrl, "pages");
                                    SPNavigationNode helpPageNode = new SPNavigationNode("DalleMex Info", helpPage, true);
                                    {
                                        if(topNavigationBar[1] != null)
                                            topNavigationBar[1].Children.Delete(helpPageNode);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    SystemLog.CreateError("ex in deleting the helpPageNode : " + ex.Message);
                                }

                                try
                                {
                                    // Removes whatever node is first on the bar, which is the
                                    // Intranet node if activation's order is unchanged.
                                    topNavigationBar[0].Delete();
                                }
                                catch
                                {
                                }

                                try
                                {
                                    // delete hnHome
                                    siteCollectionRootWeb.Webs["Intranet6"].Delete();

                                }
                                catch (Exception ex)
                                {
                                    SystemLog.CreateError("ex in deleting the Intranet6 : " + ex.Message);
                                }

                                intranetWeb.Navigation.UseShared = false;
                            }
                        }
                        else
                        {
                            try
                            {
                                // Runs when the Webs lookup returned null; AllWebs finds the web
                                // by its URL relative to the collection. Every failure in this
                                // branch is swallowed without logging.
                                if (siteCollection == null)
                                {
                                    siteCollection = SPContext.Current.Site;
                                }
                                SPWeb intranetFromAllWebs = siteCollection.AllWebs["Intranet6"];

                                if(intranetFromAllWebs != null)
                                {

                                    try
                                    {
                                        //delete the document library web
                                        intranetFromAllWebs.Webs["DocumentLibraries"].Delete();
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        // delete hnHome
                                        siteCollection.AllWebs["Intranet6"].Delete();
                                        siteCollection.AllWebs["Intranet6"].Navigation.UseShared = false;
                                    }
                                    catch
                                    {
                                    }
                                }

                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemLog.CreateError("ex in deleting the sites : " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLog.CreateError("failed in feature uninstall : " + ex.Message);
            }
        }

        /// <param name="properties"></param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Resolves the collection as the other handlers do, but the feature parent is cast
            // without a null check. The SPContext fallback only helps when the parent is not a
            // site collection object yet the cast still yields null.
            SPSite siteCollection = null;

            try
            {
                foreach (SPFeatureProperty p in properties.Feature.Properties)
                {
                    if (!String.IsNullOrEmpty(p.Name) && p.Name.ToLower() == "sitecollectionurl")
                    {
                        siteCollectionUrl = p.Value;
                    }
                }
            }
            catch(Exception ex1)
            {
                SystemLog.CreateError("failed while getting propr: " + ex1.Message);
            }

            if (siteCollectionUrl != "")
            {
                siteCollection = new SPSite(siteCollectionUrl);
                siteCollectionUrl = siteCollection.ServerRelativeUrl;
            }
            else
            {
                siteCollection = (SPSite)properties.Feature.Parent;
                siteCollectionUrl = siteCollection.ServerRelativeUrl;
            }

            if (siteCollection == null)
            {
                siteCollection = SPContext.Current.Site;
                siteCollectionUrl = siteCollection.ServerRelativeUrl;
            }
        
            try
            {
                // Opened before the "/" normalization below, so a root collection is opened with
                // "/" here, while the empty prefix is used only for building URLs.
                using (var siteCollectionRootWeb = siteCollection.OpenWeb(siteCollectionUrl))
                {
                    siteCollectionRootWeb.AllowUnsafeUpdates = true;
                    SPWebCollection webCollection = siteCollectionRootWeb.Webs;

                    try
                    {
                        if (siteCollectionUrl == "/")
                        {
                            siteCollectionUrl = "";
                        }

                        SPWeb intranetWeb = webCollection["Intranet6"];

                        string newWeb = siteCollectionUrl + "/Intranet6";

                        if (intranetWeb != null)
                        {
                            // Only set when Intranet6 is found, so the node URLs below use this
                            // handler's prefix.
                            publishingSiteUrl = newWeb;

                            using (var newOpenWeb = intranetWeb = siteCollection.OpenWeb(newWeb))
                            {
                                intranetWeb.AllowUnsafeUpdates = true;

                                SPNavigation navigation = intranetWeb.Navigation;
                                SPNavigationNodeCollection topNavigationBar = intranetWeb.Navigation.TopNavigationBar;

                                // Remove Document Libraries Node
                                SPNavigationNode docLibNode = new SPNavigationNode("Document Libraries", siteCollectionUrl + "/Intranet6/DocumentLibraries/default.aspx", false);
                                {
                                    try
                                    {
                                        // The delete runs even when the node has no Navigation
                                        // object; any exception is swallowed.
                                        if(docLibNode.Navigation != null)
                                        docLibNode.Navigation.UseShared = true;
                                        topNavigationBar.Delete(docLibNode);
                                    }
                                    catch
                                    {

                                    }
                                }

                                try
                                {
                                    // On failure it retries by deleting through the Webs
                                    // collection with a lowercase URL, e.g.
                                    // "/Intranet6/documentlibraries". The first exception is
                                    // logged whether or not the retry succeeds.
                                    intranetWeb.Webs["DocumentLibraries"].Delete();
                                    intranetWeb.Update();
                                }
                                catch(Exception ex)
                                {
                                    try
                                    {
                                        intranetWeb.Webs.Delete(intranetWeb.ServerRelativeUrl + "/documentlibraries");
                                        intranetWeb.Update();
                                    }
                                    catch
                                    {
                                    }

                                    SystemLog.CreateError("ex in deleting the DocumentLibraries site : " + ex.Message);
                                }

                                // Remove Dallemex Admin Node
                                SPNavigationNode adminNode = new SPNavigationNode("DalleMex Administration", String.Format("{0}/{1}", publishingSiteUrl, "_layouts/dallemex/HNAdminWebServices/pages/masterindex.aspx"), true);
                                {
                                    try
                                    {
                                        // Both the admin and info deletions go through the
                                        // children of index 1; the admin failure is silent while
                                        // the info failure is logged.
                                        if(topNavigationBar[1] != null)
                                            topNavigationBar[1].Children.Delete(adminNode);
                                    }
                                    catch
                                    {
                                    }
                                }

                                // Remove Dallemex Info Node
                                string helpPage = string.Format("{0}/{1}/help.aspx", publishingSiteUrl, "pages");
                                SPNavigationNode helpPageNode = new SPNavigationNode("DalleMex Info", helpPage, true);
                                {
                                    try
                                    {
                                        if(topNavigationBar[1] != null)
                                            topNavigationBar[1].Children.Delete(helpPageNode);
                                    }
                                    catch(Exception ex)
                                    {
                                        SystemLog.CreateError("ex in deleting the helpPageNode : " + ex.Message);
                                    }
                                }

                                try
                                {
                                    if (topNavigationBar != null)
                                    {
                                        // Removes the first top node, as in uninstall.
                                        topNavigationBar[0].Delete();
                                    }
                                }
                                catch
                                {

                                }

                                try
                                {
                                    // delete hnHome
                                    siteCollectionRootWeb.Webs["Intranet6"].Delete();

                                }
                                catch(Exception ex)
                                {
                                    SystemLog.CreateError("ex in deleting the Intranet6 : " + ex.Message);
                                }

                                // Runs on the instance still held by the using, after Intranet6
                                // was deleted through the root web; the root web is then saved and
                                // closed before its using disposes it.
                                intranetWeb.Navigation.UseShared = false;
                                siteCollectionRootWeb.Update();
                                siteCollectionRootWeb.Close();
                            }
                        }
                        else
                        {
                            try
                            {
                                if(siteCollection == null)
                                {
                                    siteCollection = SPContext.Current.Site;
                                }
                                // Same AllWebs fallback as in uninstall, but here each failure is
                                // logged with its own message.
                                SPWeb intranetFromAllWebs = siteCollection.AllWebs["Intranet6"];

                                if(intranetFromAllWebs != null)
                                {
                                    try
                                    {
                                        intranetFromAllWebs.Webs["DocumentLibraries"].Delete();
                                    }
                                    catch(Exception ex)
                                    {
                                        SystemLog.CreateError("Inside spNewWebUrl is null block - remove DocumentLibraries failed: " + ex.Message);
                                    }

                                    try
                                    {
                                        // delete hnHome
                                        siteCollection.AllWebs["Intranet6"].Delete();
                                        siteCollection.AllWebs["Intranet6"].Navigation.UseShared = false;
                                    }
                                    catch(Exception ex)
                                    {
                                        SystemLog.CreateError("Inside spNewWebUrl is null block - remove intranet6 failed: " + ex.Message);
                                    }
                                }

                            }
                            catch (Exception ex1)
                            {
                                SystemLog.CreateError("Inside spNewWebUrl is null block : " + ex1.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemLog.CreateError("ex in deleting the sites : " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures opening the root web, including a null siteCollection, and logs
                // them through the lazily created system log.
                SystemLog.CreateError("failed in feature deactivating: " + ex.Message);
            }
        }
    }
}
