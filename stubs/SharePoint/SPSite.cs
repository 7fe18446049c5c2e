// Plain stand-in for the SharePoint object model, a host program that can't be had here. It is not SharePoint:
// site collections, webs, lists, items, files and fields live in memory, with the members the SharePoint parts
// (DalleMex.Custom.Web, DalleMex.SharePoint.Publishing.Fsm, DalleMex.SharePoint.SiteCreation, DalleMex.Wcms.ListView.Core,
// DalleMex.Wcms.Wss.CustomHTMLFields, DalleMex.WSS.WCMS) call, and the few marked "host" that the program loading those parts uses to
// build a site, add content and raise the events SharePoint would raise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    public class SPUser
    {
        internal SPUser(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public sealed class SPSecurity
    {
        public delegate void CodeToRunElevated();

        // The stand-in has no identities to switch: the code runs as the caller.
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    /// <summary>What a site collection holds; every SPSite opened on it shares this.</summary>
    internal class SiteData
    {
        internal Guid ID = Guid.NewGuid();
        internal SPWebApplication Application;
        internal string ServerRelativeUrl;
        internal SPWeb RootWeb;
        internal List<SPFeatureDefinition> Features = new List<SPFeatureDefinition>();
    }

    public partial class SPSite : IDisposable
    {
        internal readonly SiteData data;
        private readonly string openedPath;

        internal SPSite(SiteData data, string openedPath)
        {
            this.data = data;
            this.openedPath = openedPath;
        }

        public SPSite(Guid id)
        {
            foreach (SPWebApplication application in SPWebService.ContentService.WebApplications)
                foreach (SiteData site in application.Sites.sites)
                    if (site.ID == id) { data = site; openedPath = site.ServerRelativeUrl; return; }
            throw new FileNotFoundException("The site with the id " + id + " could not be found.");
        }

        /// <summary>Opens the site collection holding an absolute URL; OpenWeb() then gives the web at that URL.</summary>
        public SPSite(string requestUrl)
        {
            Uri uri = new Uri(requestUrl);
            openedPath = SPUrl.Path(uri);
            foreach (SPWebApplication application in SPWebService.ContentService.WebApplications)
            {
                if (!string.Equals(application.Url, uri.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase)) continue;
                foreach (SiteData site in application.Sites.sites)
                    if (SPUrl.IsUnder(openedPath, site.ServerRelativeUrl) && (data == null || site.ServerRelativeUrl.Length > data.ServerRelativeUrl.Length))
                        data = site;
            }
            if (data == null) throw new FileNotFoundException("The Web application at " + requestUrl + " could not be found.");
        }

        public Guid ID { get { return data.ID; } }
        public string ServerRelativeUrl { get { return data.ServerRelativeUrl; } }
        public string Url { get { return data.Application.Url + (data.ServerRelativeUrl == "/" ? "" : data.ServerRelativeUrl); } }
        public SPWebCollection AllWebs { get { return new SPWebCollection(this); } }
        /// <summary>host: the features activated on this site collection.</summary>
        public SPFeatureCollection Features { get { return new SPFeatureCollection(this, data.Features); } }

        /// <summary>The deepest existing web under the URL the site was opened with.</summary>
        public SPWeb OpenWeb()
        {
            SPWeb web = data.RootWeb;
            for (SPWeb child = web; child != null; )
            {
                web = child;
                child = null;
                foreach (SPWeb sub in web.webs)
                    if (SPUrl.IsUnder(openedPath, sub.ServerRelativeUrl)) child = sub;
            }
            return web;
        }

        /// <summary>A server-relative ("/a/b") or site-relative ("a/b") URL; a missing web has Exists false.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            string path = strUrl.TrimEnd('/');
            if (!path.StartsWith("/")) path = SPUrl.Combine(data.ServerRelativeUrl, path);
            if (path == "") path = "/";
            if (!SPUrl.IsUnder(path, data.ServerRelativeUrl)) throw new ArgumentException("The URL " + strUrl + " is not in the site collection " + Url + ".");
            SPWeb web = data.RootWeb;
            string rest = path.Length > data.ServerRelativeUrl.Length ? path.Substring(data.ServerRelativeUrl.Length).Trim('/') : "";
            foreach (string name in rest.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                web = web.Child(name);
            return web;
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            foreach (SPWeb web in AllWebs)
                if (web.ID == gWebId) return web;
            throw new FileNotFoundException("The web with the id " + gWebId + " could not be found.");
        }

        public void Dispose() { }
    }

    public partial class SPWeb : IDisposable
    {
        internal readonly SiteData site;
        internal readonly SPWeb parent;
        internal readonly string name;
        internal bool exists;
        internal readonly List<SPWeb> webs = new List<SPWeb>();
        internal readonly List<SPList> lists = new List<SPList>();
        internal readonly List<SPFeatureDefinition> features = new List<SPFeatureDefinition>();
        internal readonly SPFolder rootFolder;
        private readonly string title;
        private readonly SPNavigation navigation;

        internal SPWeb(SiteData site, SPWeb parent, string name, string title, bool exists)
        {
            this.site = site;
            this.parent = parent;
            this.name = name;
            this.title = title;
            this.exists = exists;
            ID = Guid.NewGuid();
            rootFolder = new SPFolder(this, null, "", null);
            navigation = new SPNavigation();
        }

        /// <summary>A web that does not exist can only say so; anything else about it throws.</summary>
        private void check()
        {
            if (!exists) throw new FileNotFoundException("There is no Web named \"" + path + "\".");
        }

        private string path { get { return parent == null ? site.ServerRelativeUrl : SPUrl.Combine(parent.path, name); } }

        internal SPWeb Child(string childName)
        {
            check();
            foreach (SPWeb web in webs)
                if (string.Equals(web.name, childName, StringComparison.OrdinalIgnoreCase)) return web;
            return new SPWeb(site, this, childName, null, false);
        }

        public Guid ID { get; private set; }
        public bool Exists { get { return exists; } }
        public string Name { get { return name; } }
        public string Title { get { check(); return title; } }
        public uint Language { get { check(); return 1033; } }
        public string ServerRelativeUrl { get { check(); return path; } }
        public string Url { get { check(); return site.Application.Url + (path == "/" ? "" : path); } }
        public SPWeb ParentWeb { get { return parent; } }
        public SPSite Site { get { return new SPSite(site, site.ServerRelativeUrl); } }
        public bool AllowUnsafeUpdates { get; set; }
        public SPNavigation Navigation { get { check(); return navigation; } }
        public SPWebCollection Webs { get { check(); return new SPWebCollection(this); } }
        public SPListCollection Lists { get { check(); return new SPListCollection(this); } }
        public SPFileCollection Files { get { check(); return rootFolder.Files; } }
        /// <summary>host: the features activated on this web.</summary>
        public SPFeatureCollection Features { get { check(); return new SPFeatureCollection(this, features); } }

        /// <summary>An absolute, server-relative or web-relative URL as a path inside this web ("Docs/a.doc").</summary>
        internal string WebRelative(string url)
        {
            if (url.Contains("://")) url = SPUrl.Path(new Uri(url));
            if (url.StartsWith("/"))
            {
                if (!SPUrl.IsUnder(url, ServerRelativeUrl)) throw new ArgumentException("The URL " + url + " is not in the web " + Url + ".");
                url = url.Substring(ServerRelativeUrl.Length);
            }
            return url.Trim('/');
        }

        public SPFolder GetFolder(string strUrl)
        {
            check();
            SPFolder folder = rootFolder;
            foreach (string part in WebRelative(strUrl).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                folder = folder.Sub(part);
            return folder;
        }

        public SPFile GetFile(string strUrl)
        {
            string relative = WebRelative(strUrl);
            int slash = relative.LastIndexOf('/');
            SPFolder folder = GetFolder(slash < 0 ? "" : relative.Substring(0, slash));
            string fileName = relative.Substring(slash + 1);
            foreach (SPFile file in folder.files)
                if (string.Equals(file.Name, fileName, StringComparison.OrdinalIgnoreCase)) return file;
            return new SPFile(folder, fileName, null, null);
        }

        public string GetFileAsString(string strUrl)
        {
            SPFile file = GetFile(strUrl);
            using (StreamReader reader = new StreamReader(file.OpenBinaryStream()))
                return reader.ReadToEnd();
        }

        /// <summary>The list whose root folder holds the server-relative URL.</summary>
        public SPList GetList(string strUrl)
        {
            check();
            foreach (SPList list in lists)
                if (SPUrl.IsUnder(strUrl.TrimEnd('/'), SPUrl.Combine(path, list.RootFolder.Url))) return list;
            throw new FileNotFoundException("There is no list at " + strUrl + ".");
        }

        public SPView GetViewFromUrl(string listViewUrl)
        {
            string relative = WebRelative(listViewUrl);
            foreach (SPList list in lists)
                foreach (SPView view in list.Views)
                    if (string.Equals(view.Url, relative, StringComparison.OrdinalIgnoreCase)) return view;
            throw new ArgumentException("There is no view at " + listViewUrl + ".");
        }

        // Changes take effect at once in memory: nothing is left to save or release.
        public void Update() { check(); }
        public void Close() { }
        public void Dispose() { }

        public void Delete()
        {
            check();
            if (parent == null) throw new SPException("The root web of a site collection cannot be deleted.");
            if (webs.Count > 0) throw new SPException("The web " + path + " cannot be deleted because it has subwebs.");
            parent.webs.Remove(this);
            exists = false;
        }
    }

    public partial class SPWebCollection : IEnumerable
    {
        private readonly SPWeb parent;
        private readonly SPSite site;

        internal SPWebCollection(SPWeb parent) { this.parent = parent; }
        internal SPWebCollection(SPSite site) { this.site = site; }

        private List<SPWeb> all
        {
            get
            {
                if (parent != null) return parent.webs;
                List<SPWeb> result = new List<SPWeb>();
                List<SPWeb> open = new List<SPWeb> { site.data.RootWeb };
                while (open.Count > 0)
                {
                    result.Add(open[0]);
                    open.InsertRange(1, open[0].webs);
                    open.RemoveAt(0);
                }
                return result;
            }
        }

        public int Count { get { return all.Count; } }
        public SPWeb this[int index] { get { return all[index]; } }

        /// <summary>A subweb by name, or (AllWebs) a web by its site-relative URL; a missing web has Exists false.</summary>
        public SPWeb this[string strName]
        {
            get { return parent != null ? parent.Child(strName) : site.OpenWeb(strName.Trim('/')); }
        }

        public IEnumerator GetEnumerator() { return all.GetEnumerator(); }

        /// <summary>Adds the subweb named strWebUrl; the template, permissions and conversion flags change nothing here.</summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            if (parent.Child(strWebUrl).Exists) throw new SPException("A web named " + strWebUrl + " already exists.");
            SPWeb web = new SPWeb(parent.site, parent, strWebUrl, strTitle, true);
            parent.webs.Add(web);
            return web;
        }

        /// <summary>Deletes a subweb given by an absolute, server-relative or relative URL.</summary>
        public void Delete(string strWebUrl)
        {
            string url = strWebUrl.Contains("://") ? SPUrl.Path(new Uri(strWebUrl)) : strWebUrl;
            if (!url.StartsWith("/")) url = SPUrl.Combine(parent.ServerRelativeUrl, url);
            SPWeb web = parent.Site.OpenWeb(url);
            if (web.parent != parent) throw new ArgumentException(strWebUrl + " is not a subweb of " + parent.Url + ".");
            web.Delete();
        }
    }

    /// <summary>The site and web of the current request, or the ones a form page sets for an item.</summary>
    public class SPContext
    {
        private const string itemsKey = "SPContext";

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public SPList List { get; private set; }
        public SPListItem ListItem { get; private set; }

        public static SPContext Current
        {
            get { return HttpContext.Current == null ? null : GetContext(HttpContext.Current); }
        }

        public static SPContext GetContext(HttpContext context)
        {
            SPContext current = (SPContext)context.Items[itemsKey];
            if (current == null)
            {
                SPSite site = new SPSite(context.Request.Url.ToString());
                current = new SPContext { Site = site, Web = site.OpenWeb() };
                context.Items[itemsKey] = current;
            }
            return current;
        }

        /// <summary>host: makes an item of a list the context of the request, as a list form page does.</summary>
        public static SPContext GetContext(HttpContext context, int itemId, Guid listId, SPWeb web)
        {
            SPList list = web.Lists[listId];
            SPContext current = new SPContext { Site = web.Site, Web = web, List = list, ListItem = itemId > 0 ? list.GetItemById(itemId) : null };
            context.Items[itemsKey] = current;
            return current;
        }
    }

    internal static class SPUrl
    {
        internal static string Path(Uri uri)
        {
            string path = Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/');
            return path == "" ? "/" : path;
        }

        internal static string Combine(string path, string name)
        {
            return name == "" ? path : path.TrimEnd('/') + "/" + name;
        }

        internal static bool IsUnder(string path, string prefix)
        {
            return prefix == "/" || string.Equals(path, prefix, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);
        }
    }
}
