/*
 * Provisions a SharePoint intranet branch when a feature is activated and tries to remove it when
 * the feature is deactivated. Activation finds the site collection from a "sitecollectionurl"
 * feature property, or else from the feature's parent. Under that site collection's root web it
 * creates or reuses an "Intranet6" web with child webs "DocumentLibraries" and "hnadmin", then
 * rebuilds Intranet6's top navigation bar with Intranet, Document Libraries and DalleMex menu
 * nodes. Deactivation resolves the site collection the same way and removes these nodes and webs
 * step by step, ignoring each failure. The URL fields are instance state written during
 * activation, and most errors are logged or swallowed rather than rethrown.
 */
namespace DalleMex.SharePoint.SiteCreation
{
    using System;
    using DalleMex.Common;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Navigation;

    public class HNFeatureReceiver_withMenu : SPFeatureReceiver
    {
        /// <summary>
        /// Overwritten from the feature property and then, during activation, by the resolved site
        /// collection's URL. If the property is absent, a value left by an earlier call on the same
        /// instance is reused, because the field is only reset when a matching property exists.
        /// </summary>
        public string siteCollectionUrl = "";

        public HNFeatureReceiver_withMenu()
        {
        }

        private const string traceCategory = "HnSiteCreationFeatureReceiver";

        private string publishingSiteUrl = "";

        private string hnAdminUrl = "";

        private string authoringSiteUrl = "";

        private SPFeatureReceiverProperties spFeatureReceiverProperties;

        private HNSystemLog systemLog;

        /// <summary>
        /// Creates the log lazily on first read, so any use of this property also sets the
        /// systemLog field that the activation error handler checks.
        /// </summary>
        public HNSystemLog SystemLog
        {
            get
            {
                if (systemLog == null)
                {
                    systemLog = new HNSystemLog("LogDalleMex", traceCategory);
                }

                return systemLog;
            }
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                try
                {
                    SPSite siteCollection = null;
                    // Property names are compared in lower case, so "SiteCollectionUrl" also
                    // matches. If several match, the last one wins. Errors while reading
                    // properties are discarded and the code falls back to the feature's parent.
                    try
                    {
                        if (properties.Feature.Properties != null)
                        {
                            foreach (SPFeatureProperty prop in properties.Feature.Properties)
                            {
                                if (!string.IsNullOrEmpty(prop.Name))
                                {
                                    if (prop.Name.ToLower() == "sitecollectionurl")
                                    {
                                        siteCollectionUrl = prop.Value;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    if (siteCollectionUrl != "")
                    {
                        siteCollection = new SPSite(siteCollectionUrl);
                    }
                    else
                    {
                        // The cast assumes a site-collection-scoped feature. A failing cast is
                        // caught by the outer handler below and only logged.
                        siteCollection = (SPSite)properties.Feature.Parent;
                    }

                    // Normalises the field to the site collection's own URL, which the log line
                    // below reports.
                    siteCollectionUrl = siteCollection.Url;
                    HnLogger.Monitor(traceCategory, string.Format("SiteCollection Url: '{0}'", siteCollectionUrl));

                    // Exceptions outside the inner try, such as from OpenWeb, reach only the empty
                    // catch after it, so they are neither logged nor rethrown.
                    try
                    {
                        using (SPWeb rootWeb = siteCollection.OpenWeb())
                        {
                            // Allows writes to the web during a GET request context, which the
                            // Webs.Add and navigation changes below need.
                            rootWeb.AllowUnsafeUpdates = true;
                            var rootWebs = rootWeb.Webs;
                            try
                            {
                                // The code treats both a null result and a non-existent web as
                                // missing, so Intranet6 is created only then. It is created from
                                // the STS#0 template in the root web's language with unique
                                // permissions.
                                var spNewWeb = rootWebs["Intranet6"];
                                string spNewURL = siteCollectionUrl + "/Intranet6";
                                if (spNewWeb == null || (spNewWeb.Exists == false))
                                {
                                    // MODIFY:  This is where to change the site name
                                    spNewWeb = rootWeb.Webs.Add("Intranet6", "Intranet", "Intranet from Dallemex", rootWeb.Language, "STS#0", true, false);
                                    // Gives a newly created Intranet6 its own top navigation
                                    // instead of inheriting the parent's. A reused web keeps its
                                    // existing setting.
                                    spNewWeb.Navigation.UseShared = false;
                                }

                                // Takes the real URL of the new or reused web. Every absolute link
                                // built below derives from it through publishingSiteUrl.
                                spNewURL = spNewWeb.Url;
                                this.publishingSiteUrl = spNewURL;

                                // now re-open the web to start up Publishing
                                SPSite newSite = new SPSite(spNewURL);
                                // Reassigns spNewWeb to a freshly opened instance that the using
                                // block disposes. The object returned by Webs.Add is not used
                                // after this.
                                using (spNewWeb = newSite.OpenWeb())
                                {
                                    spNewWeb.AllowUnsafeUpdates = true;
                                    SPNavigation spwebNavigation = spNewWeb.Navigation;

                                    // menu nodenav bar is in topnavigationbar
                                    SPNavigationNodeCollection top = spNewWeb.Navigation.TopNavigationBar;

                                    // remove the Site key
                                    if (top.Count > 0)
                                        top[0].Delete();

                                    // Add the root node cateogry
                                    // replace sites text with the publishingSiteUrl
                                    string newNode = string.Format(
                                        "{0}/{1}", publishingSiteUrl, "Publications/pages/start.aspx");
                                    // With isExternal true, the node keeps the absolute URL, e.g.
                                    // "{site}/Intranet6/Publications/pages/start.aspx". AddAsFirst
                                    // places it at index 0, where the deleted first node was.
                                    SPNavigationNode pubsNode = new SPNavigationNode("Intranet", newNode, true);
                                    spwebNavigation.TopNavigationBar.AddAsFirst(pubsNode);

                                    top = spwebNavigation.TopNavigationBar;

                                    // now add dallemex specific areas
                                    // add the document library webs.
                                    SPWeb documentLibrariesWeb = spNewWeb.Webs["DocumentLibraries"].Exists ? spNewWeb.Webs["DocumentLibraries"] : spNewWeb.Webs.Add("DocumentLibraries", "Document Libraries", "Document Libraries", rootWeb.Language, "STS#0", false, false);

                                    // Reuses DocumentLibraries or creates it with inherited
                                    // permissions. UseShared true makes it display Intranet6's top
                                    // bar.
                                    documentLibrariesWeb.Navigation.UseShared = true;

                                    // Records the DocumentLibraries URL in instance state.
                                    authoringSiteUrl = documentLibrariesWeb.Url;

                                    // Both branches end with hnadmin sharing Intranet6's
                                    // navigation, whether the web was created here or already
                                    // existed.
                                    SPWeb hnAdminWeb = null;
                                    if (!spNewWeb.Webs["hnadmin"].Exists)
                                    {
                                        hnAdminWeb = spNewWeb.Webs.Add("hnadmin", "DalleMex", "DalleMex", rootWeb.Language, "STS#0", false, false);

                                        hnAdminWeb.Navigation.UseShared = true;
                                    }
                                    else
                                    {
                                        hnAdminWeb = spNewWeb.Webs["hnadmin"];
                                        hnAdminWeb.Navigation.UseShared = true;
                                    }

                                    // Persists the child-web and navigation settings before the
                                    // nodes are added.
                                    spNewWeb.Update();

                                    // put the Document Libraries tab into topnav
                                    SPNavigationNode docLibNode = new SPNavigationNode("Document Libraries", spNewWeb.ServerRelativeUrl + "/DocumentLibraries/default.aspx");

                                    // This server-relative link is built from the Intranet6
                                    // web's own server-relative path.
                                    top.AddAsLast(docLibNode);

                                    // insert after Document Libraries
                                    SPNavigationNode hyperNode = new SPNavigationNode("DalleMex", string.Empty);
                                    // Index 1 is Document Libraries only if the bar held at most
                                    // one node before activation. With a starting bar of [A, B],
                                    // the bar becomes [Intranet, B, Document Libraries], and
                                    // DalleMex goes under B. The empty URL makes DalleMex a
                                    // heading node.
                                    top[1].Children.AddAsLast(hyperNode);

                                    // Example:
                                    // "{site}/Intranet6/_layouts/dallemex/HNAdminWebServices/pages/masterindex.aspx".
                                    string hnAdminWebServerUrl = string.Format("{0}/{1}", this.publishingSiteUrl, @"_layouts/dallemex/HNAdminWebServices/pages/masterindex.aspx");
                                    SPNavigationNode adminNode = new SPNavigationNode("DalleMex Administration", hnAdminWebServerUrl, true);
                                    // Keeps the admin link's URL in the instance field.
                                    hnAdminUrl = adminNode.Url;
                                    // Children are attached only after hyperNode itself has been
                                    // added to the bar. The admin link goes first and the info
                                    // link last.
                                    hyperNode.Children.AddAsFirst(adminNode);

                                    // For example, "{site}/Intranet6/pages/help.aspx".
                                    string helpUrl = string.Format("{0}/{1}/help.aspx", this.publishingSiteUrl, "pages");
                                    SPNavigationNode helpPageNode = new SPNavigationNode("DalleMex Info", helpUrl, true);
                                    hyperNode.Children.AddAsLast(helpPageNode);

                                    // Persists the web after the navigation edits. The Close call
                                    // and the end of the using block both release it.
                                    spNewWeb.Update();

                                    spNewWeb.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reading SystemLog here creates the log, which lets the outer
                                // handler tell whether it exists.
                                SystemLog.CreateError("ex in creating the Intranet6 : " + ex.Message + ex.StackTrace);
                                HnLogger.Monitor(traceCategory, "Error: " + ex.Message + ex.StackTrace);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch (Exception ex)
                {
                    // Reads the field, not the SystemLog property. Activation creates the log only when
                    // building the webs fails, so the field is set only then or if this instance used it
                    // earlier.
                    if (systemLog != null)
                    {
                        systemLog.CreateError("Error: " + ex.Message + ex.StackTrace);
                        HnLogger.Monitor(traceCategory, "Error: " + ex.Message + ex.StackTrace);
                    }
                    else
                    {
                        // Without a log instance, the error goes only to the monitor trace.
                        HnLogger.Monitor(traceCategory, "Error: " + ex.Message + ex.StackTrace);
                    }
                }
            }
            finally
            {
                try
                {
                    // Runs on every path and marks the exit in the trace. A failure of the trace
                    // itself is ignored so that the finally block cannot throw.
                    HnLogger.Monitor(traceCategory, "<ContextEvent()");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Installing and uninstalling do no work. All provisioning is tied to activation and
        /// deactivation.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Unlike activation, a property-reading error here is logged through SystemLog. The SPSite
        /// construction or cast that follows is outside any try, so a failure there leaves the
        /// method.
        /// </summary>
        public override void FeatureDeactivating(
            SPFeatureReceiverProperties properties)
        {
            SPSite siteCollection = null;

            try
            {
                if (properties.Feature.Properties != null)
                {
                    foreach (SPFeatureProperty prop in properties.Feature.Properties)
                    {
                        if (!string.IsNullOrEmpty(prop.Name))
                        {
                            if (prop.Name.ToLower() == "sitecollectionurl")
                            {
                                this.siteCollectionUrl = prop.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLog.CreateError(ex.Message);
            }

            if (siteCollectionUrl != "")
            {
                siteCollection = new SPSite(siteCollectionUrl);
            }
            else
            {
                siteCollection = (SPSite)properties.Feature.Parent;
            }

            try
            {
                using (SPWeb rootWeb = siteCollection.OpenWeb())
                {
                    // Permits the deletions below during a GET request context.
                    rootWeb.AllowUnsafeUpdates = true;
                    var webs = rootWeb.Webs;

                    var newWeb = webs["Intranet6"];

                    SystemLog.CreateInformation("spNewWeb SubSites count : " + newWeb.Webs.Count);

                    SystemLog.CreateInformation("spNewWeb SubSites[0] : " + newWeb.Webs[0].Url + " spNewWeb SubSites[1] : " + newWeb.Webs[1].Url);

                    // Each cleanup step has its own try, so one failed removal does not stop the
                    // later ones.
                    if (newWeb != null)
                    {
                        var spwebNavigation = newWeb.Navigation;

                        // menu nodenav bar is in topnavigationbar
                        var top = spwebNavigation.TopNavigationBar;

                        // Add the root node cateogry
                        // replace sites text with the publishingSiteUrl
                        var docLibNode = new SPNavigationNode("Document Libraries", "/Intranet6/DocumentLibraries/default.aspx", false);
                        // Passes a newly built node that matches the activation one to Delete. Any
                        // exception is ignored.
                        try
                        {
                            docLibNode.Navigation.UseShared = true;
                            top.Delete(docLibNode);
                        }
                        catch
                        {
                        }

                        try
                        {
                            // Removes the DocumentLibraries child web. A missing web or another
                            // failure is ignored.
                            newWeb.Webs.Delete(newWeb.Url + "/DocumentLibraries");
                        }
                        catch (Exception)
                        {
                        }

                        // insert after Document Libraries
                        var hyperNode = new SPNavigationNode("DalleMex", string.Empty, false);
                        // Rebuilds the link URLs from the current Intranet6 URL rather than from
                        // publishingSiteUrl, which only activation sets.
                        var publicsite = newWeb.Url;

                        string hnAdminWebServerUrl = string.Format("{0}/{1}", publicsite, @"_layouts/dallemex/HNAdminWebServices/pages/masterindex.aspx");
                        var adminNode = new SPNavigationNode("DalleMex Administration", hnAdminWebServerUrl, true);
                        try
                        {
                            // Stores the admin node's URL in the field before the removal attempt.
                            hnAdminUrl = adminNode.Url;

                            hyperNode.Children.Delete(adminNode);
                        }
                        catch
                        {
                        }

                        string helpUrl = string.Format("{0}/{1}/help.aspx", publicsite, "pages");
                        var helpPageNode = new SPNavigationNode("DalleMex Info", helpUrl, true);
                        try
                        {
                            hyperNode.Children.Delete(helpPageNode);
                        }
                        catch
                        {
                        }

                        // Tries the menu position that activation used, then falls back to the top
                        // level of the bar.
                        try
                        {
                            top[1].Children.Delete(hyperNode);
                        }
                        catch
                        {
                            try
                            {
                                top.Delete(hyperNode);
                            }
                            catch
                            {
                            }
                        }

                        try
                        {
                            if (publicsite.Trim() != "")
                            {
                                // Deletes the hnadmin child web. Errors are ignored.
                                newWeb.Webs.Delete(string.Format("{0}/{1}", publicsite, "hnadmin"));
                            }
                            else
                            {
                                newWeb.Webs.Delete(string.Format("{0}", newWeb.Url + "/hnadmin"));
                            }
                        }
                        catch
                        {
                        }

                        // remove the Site key
                        try
                        {
                            // Removes whatever node is first in the bar now, which is Intranet if
                            // the bar is unchanged since activation.
                            top[0].Delete();
                        }
                        catch
                        {
                            // Suppress
                        }

                        // Turns off shared navigation on Intranet6 before that web is deleted.
                        newWeb.Navigation.UseShared = false;

                        try
                        {
                            SystemLog.CreateInformation("web : " + rootWeb.Url);
                            // Intranet6 is deleted last because SharePoint does not delete a web
                            // that still has child webs, so its children must go first.
                            rootWeb.Webs.Delete(rootWeb.Url + "/Intranet6");
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
