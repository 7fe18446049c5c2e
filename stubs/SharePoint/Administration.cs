// Plain stand-in for the SharePoint object model (see SPSite.cs): the farm's web applications and site
// collections, web.config modifications and the trace log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity { None, Verbose, Medium, Monitorable, High, Unexpected }
    public enum EventSeverity { None, Verbose, Information, Warning, Error, ErrorCritical }

    public class SPWebService
    {
        private static readonly SPWebService contentService = new SPWebService();

        private SPWebService()
        {
            WebApplications = new SPWebApplicationCollection();
            WebConfigModifications = new Collection<SPWebConfigModification>();
        }

        public static SPWebService ContentService { get { return contentService; } }
        public SPWebApplicationCollection WebApplications { get; private set; }
        public Collection<SPWebConfigModification> WebConfigModifications { get; private set; }

        // The stand-in keeps its state in memory and has no web.config files to rewrite.
        public void Update() { }
        public void ApplyWebConfigModifications() { }
    }

    public class SPWebApplicationCollection : IEnumerable
    {
        private readonly List<SPWebApplication> applications = new List<SPWebApplication>();

        public IEnumerator GetEnumerator() { return applications.GetEnumerator(); }

        /// <summary>host: a web application answering at an absolute URL such as "http://localhost".</summary>
        public SPWebApplication Add(string url)
        {
            SPWebApplication application = new SPWebApplication(new Uri(url).GetLeftPart(UriPartial.Authority));
            applications.Add(application);
            return application;
        }
    }

    public partial class SPWebApplication
    {
        internal SPWebApplication(string url)
        {
            Url = url;
            Sites = new SPSiteCollection(this);
        }

        /// <summary>host</summary>
        public string Url { get; private set; }
        public SPSiteCollection Sites { get; private set; }
    }

    public partial class SPSiteCollection
    {
        private readonly SPWebApplication application;
        internal readonly List<SiteData> sites = new List<SiteData>();

        internal SPSiteCollection(SPWebApplication application) { this.application = application; }

        public int Count { get { return sites.Count; } }

        /// <summary>The server-relative URLs of the site collections without the leading "/".</summary>
        public string[] Names
        {
            get { return sites.ConvertAll(s => s.ServerRelativeUrl.TrimStart('/')).ToArray(); }
        }

        /// <summary>host: a new site collection at a server-relative URL ("/" or "/sites/a") with its root web.</summary>
        public SPSite Add(string siteUrl, string title)
        {
            SiteData site = new SiteData { Application = application, ServerRelativeUrl = siteUrl.Length > 1 ? siteUrl.TrimEnd('/') : "/" };
            if (sites.Exists(s => string.Equals(s.ServerRelativeUrl, site.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("A site collection already exists at " + siteUrl + ".");
            site.RootWeb = new SPWeb(site, null, "", title, true);
            sites.Add(site);
            return new SPSite(site, site.ServerRelativeUrl);
        }
    }

    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType { EnsureChildNode, EnsureAttribute, EnsureSection }

        public SPWebConfigModification() { }

        public SPWebConfigModification(string name, string xpath)
        {
            Name = name;
            Path = xpath;
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public string Value { get; set; }
        public SPWebConfigModificationType Type { get; set; }
    }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>Writes the trace to System.Diagnostics.Trace.</summary>
    public class SPDiagnosticsService
    {
        private static readonly SPDiagnosticsService local = new SPDiagnosticsService();

        public static SPDiagnosticsService Local { get { return local; } }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            Trace.WriteLine(string.Format("{0} {1}: {2}", category.Name, severity, data == null ? output : string.Format(output, data)));
        }
    }
}
