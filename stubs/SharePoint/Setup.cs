// Plain stand-in for the SharePoint object model (see SPSite.cs): the members the setup's SharePoint helpers
// (DalleMex.Setup.PlugIn WSSUtilities) call on sites, webs, lists, folders and files. Templates, check-out and approval are not
// kept by the stand-in: a site has only the templates added to it, and files are always checked in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Sites, lists, files and the farm's solution store are held only in memory, so the Update
    /// methods here save nothing and deploying a solution only sets a flag, whereas SharePoint
    /// writes such changes to its databases and servers.
    /// </summary>
    public enum SPCheckinType { MinorCheckIn, MajorCheckIn, OverwriteCheckIn }

    public partial class SPSite
    {
        internal readonly List<SPListTemplate> customListTemplates = new List<SPListTemplate>();
        internal readonly List<SPWebTemplate> webTemplates = new List<SPWebTemplate>();

        public SPWebApplication WebApplication { get { return data.Application; } }

        /// <summary>The gallery of the given kind in the root web, made the first time it is asked for.</summary>
        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            string title = "_catalogs/" + typeCatalog;
            foreach (SPList list in data.RootWeb.lists)
                if (list.Title == title) return list;
            SPList catalog = new SPDocumentLibrary(data.RootWeb, title);
            data.RootWeb.lists.Add(catalog);
            return catalog;
        }

        /// <summary>The list templates (.stp) uploaded to the list template gallery.</summary>
        public SPListTemplateCollection GetCustomListTemplates(SPWeb web)
        {
            List<SPListTemplate> templates = new List<SPListTemplate>();
            foreach (SPFile file in GetCatalog(SPListTemplateType.ListTemplateCatalog).RootFolder.files)
                templates.Add(new SPListTemplate(Path.GetFileNameWithoutExtension(file.Name), SPListTemplateType.GenericList));
            return new SPListTemplateCollection(templates);
        }

        public SPWebTemplateCollection GetWebTemplates(uint lcid)
        {
            // The lcid is ignored and the result is always these two templates, whereas SharePoint
            // returns every web template installed for that language.
            return new SPWebTemplateCollection(new List<SPWebTemplate> { new SPWebTemplate("STS#0"), new SPWebTemplate("STS#1") });
        }

        public SPWebTemplateCollection GetCustomWebTemplates(uint lcid)
        {
            return new SPWebTemplateCollection(webTemplates);
        }
    }

    public partial class SPWeb
    {
        public SPFolder RootFolder { get { check(); return rootFolder; } }
        public string WebTemplate { get; private set; }

        public SPListTemplateCollection ListTemplates
        {
            // Always the same two templates, whereas SharePoint returns all list templates
            // available to the web.
            get { return new SPListTemplateCollection(new List<SPListTemplate> { new SPListTemplate("Custom List", SPListTemplateType.GenericList), new SPListTemplate("Document Library", SPListTemplateType.DocumentLibrary) }); }
        }

        public void ApplyWebTemplate(string strWebTemplate)
        {
            check();
            if (!string.IsNullOrEmpty(WebTemplate)) throw new SPException("The web " + path + " already has the template " + WebTemplate + ".");
            WebTemplate = strWebTemplate;
        }
    }

    public partial class SPWebCollection
    {
        public SPWeb this[Guid id]
        {
            get
            {
                foreach (SPWeb web in all)
                    if (web.ID == id) return web;
                throw new FileNotFoundException("The web with the id " + id + " could not be found.");
            }
        }
    }

    public partial class SPFolder
    {
        public string ServerRelativeUrl { get { return SPUrl.Combine(web.ServerRelativeUrl, Url); } }
        public string WelcomePage { get; set; }
        public SPFolder ParentFolder { get { return parent; } }

        /// <summary>
        /// Empty here, whereas in SharePoint Update saves changed folder properties such as
        /// WelcomePage.
        /// </summary>
        public void Update() { }

        /// <summary>Deletes the folder with all it holds; in a list, with its item.</summary>
        public void Delete()
        {
            if (parent == null) throw new SPException("The root folder of a web cannot be deleted.");
            if (Item != null) Item.Delete();
            else Remove();
        }
    }

    public partial class SPFile
    {
        public SPFolder ParentFolder { get { return folder; } }

        // Files stay checked in and approved in the stand-in: these change nothing.
        public void CheckOut() { }
        public void CheckIn(string comment) { }
        public void CheckIn(string comment, SPCheckinType checkinType) { }
        public void Approve(string comment) { }
        public void Update() { }

        /// <summary>Moves the file to a web-relative URL in the same web.</summary>
        public void MoveTo(string newUrl)
        {
            SPFile target = folder.Web.GetFile(newUrl);
            if (target.Exists) throw new SPException("A file already exists at " + newUrl + ".");
            byte[] file = checkedContent;
            Delete();
            target.folder.Files.Add(target.Name, file);
        }
    }

    public partial class SPFileCollection
    {
        public SPFile this[string urlOfFile]
        {
            get
            {
                SPFile file = folder.files.Find(f => string.Equals(f.Name, urlOfFile, StringComparison.OrdinalIgnoreCase));
                if (file == null) throw new ArgumentException("There is no file " + urlOfFile + " in " + folder.Url + ".");
                return file;
            }
        }

        public SPFile Add(string urlOfFile, Stream file, bool overwrite)
        {
            MemoryStream content = new MemoryStream();
            file.CopyTo(content);
            return Add(urlOfFile, content.ToArray(), overwrite);
        }
    }

    public partial class SPList
    {
        internal readonly List<SPContentType> contentTypes = new List<SPContentType>();

        public bool OnQuickLaunch { get; set; }
        public bool ContentTypesEnabled { get; set; }
        public int ItemCount { get { return items.Count; } }
        public SPContentTypeCollection ContentTypes { get { return new SPContentTypeCollection(contentTypes); } }

        /// <summary>
        /// Empty here, whereas SharePoint needs Update to save changes to properties such as
        /// OnQuickLaunch or ContentTypesEnabled.
        /// </summary>
        public void Update() { }

        public void Delete()
        {
            web.lists.Remove(this);
            RootFolder.Remove();
        }
    }

    public partial class SPListCollection
    {
        public SPList this[int index] { get { return web.lists[index]; } }

        public Guid Add(string title, string description, SPListTemplate template)
        {
            return Add(title, description, template.Type);
        }
    }

    public partial class SPListItem
    {
        public void UpdateOverwriteVersion()
        {
            versions--;
            Update();
        }
    }

    public partial class SPListItemCollection
    {
        public void DeleteItemById(int id)
        {
            list.GetItemById(id).Delete();
        }
    }

    public partial class SPFieldCollection
    {
        public bool ContainsField(string fieldName)
        {
            return fields.Exists(f => f.Title == fieldName || f.InternalName == fieldName);
        }
    }

    public struct SPContentTypeId
    {
        private readonly string id;

        public SPContentTypeId(string id) { this.id = id.ToUpperInvariant(); }

        public override string ToString() { return id; }
    }

    public partial class SPContentType
    {
        /// <summary>host: a content type with its id, as added to a list.</summary>
        public SPContentType(string name, SPContentTypeId id) : this(name) { Id = id; }

        public SPContentTypeId Id { get; private set; }
    }

    public class SPContentTypeCollection : IEnumerable
    {
        private readonly List<SPContentType> contentTypes;

        internal SPContentTypeCollection(List<SPContentType> contentTypes) { this.contentTypes = contentTypes; }

        /// <summary>The content type with the id, or null.</summary>
        public SPContentType this[SPContentTypeId id]
        {
            get { return contentTypes.Find(c => c.Id.ToString() == id.ToString()); }
        }

        /// <summary>host</summary>
        public SPContentType Add(SPContentType contentType)
        {
            contentTypes.Add(contentType);
            return contentType;
        }

        public IEnumerator GetEnumerator() { return contentTypes.GetEnumerator(); }
    }

    public class SPListTemplate
    {
        internal SPListTemplate(string name, SPListTemplateType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public SPListTemplateType Type { get; private set; }
    }

    public class SPListTemplateCollection
    {
        private readonly List<SPListTemplate> templates;

        internal SPListTemplateCollection(List<SPListTemplate> templates) { this.templates = templates; }

        public int Count { get { return templates.Count; } }

        /// <summary>The template with the name, or null.</summary>
        public SPListTemplate this[string name]
        {
            get { return templates.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class SPWebTemplate
    {
        /// <summary>host: a web template uploaded to the site collection, such as "HNSPE#0".</summary>
        public SPWebTemplate(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class SPWebTemplateCollection
    {
        private readonly List<SPWebTemplate> templates;

        internal SPWebTemplateCollection(List<SPWebTemplate> templates) { this.templates = templates; }

        public int Count { get { return templates.Count; } }
        public SPWebTemplate this[int index] { get { return templates[index]; } }
    }

    public partial class SPFeatureDefinition
    {
        public Guid Id { get; set; }
    }

    public partial class SPFeatureCollection
    {
        /// <summary>The activated feature with the id, or null.</summary>
        public SPFeature this[Guid featureId]
        {
            get
            {
                SPFeatureDefinition definition = active.Find(d => d.Id == featureId);
                return definition == null ? null : new SPFeature(parent, definition);
            }
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone { Default, Intranet, Internet, Custom, Extranet }

    public class SPIisSettings
    {
        public SPIisSettings(string serverComment, string path)
        {
            ServerComment = serverComment;
            Path = new DirectoryInfo(path);
        }

        public string ServerComment { get; private set; }
        public DirectoryInfo Path { get; private set; }
    }

    public class SPOutboundMailServiceInstance
    {
        public string Name { get; set; }
    }

    public partial class SPWebApplication
    {
        private readonly Guid id = Guid.NewGuid();
        private readonly Dictionary<SPUrlZone, SPIisSettings> iisSettings = new Dictionary<SPUrlZone, SPIisSettings>();

        public Guid Id { get { return id; } }
        public SPWebService WebService { get { return SPWebService.ContentService; } }
        public string OutboundMailSenderAddress { get; set; }
        public string OutboundMailReplyToAddress { get; set; }
        public SPOutboundMailServiceInstance OutboundMailServiceInstance { get; set; }

        /// <summary>The IIS site of each zone; host: the default zone's is set by IisSettings[zone] = ...</summary>
        public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get { return iisSettings; } }

        public static SPWebApplication Lookup(Uri requestUri)
        {
            foreach (SPWebApplication application in SPWebService.ContentService.WebApplications)
                if (string.Equals(application.Url, requestUri.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase)) return application;
            throw new FileNotFoundException("The Web application at " + requestUri + " could not be found.");
        }

        // Nothing is cached in the stand-in.
        public void Uncache() { }
    }

    /// <summary>The central administration web application; it answers no URL of the stand-in.</summary>
    public class SPAdministrationWebApplication : SPWebApplication
    {
        private static readonly SPAdministrationWebApplication local = new SPAdministrationWebApplication();

        private SPAdministrationWebApplication() : base("http://localhost:0") { }

        public static SPAdministrationWebApplication Local { get { return local; } }
    }

    public partial class SPSiteCollection
    {
        public SPSite this[int index] { get { return new SPSite(sites[index], sites[index].ServerRelativeUrl); } }
    }

    /// <summary>The solution store of the farm: the .wsp packages added and whether each is deployed.</summary>
    public class SPFarm
    {
        private static readonly SPFarm local = new SPFarm();

        private SPFarm() { Solutions = new SPSolutionCollection(); }

        public static SPFarm Local { get { return local; } }
        public SPSolutionCollection Solutions { get; private set; }
    }

    public class SPSolution
    {
        internal SPSolution(string name) { Name = name; }

        public string Name { get; private set; }
        public bool Deployed { get; private set; }

        /// <summary>
        /// Only a flag is set and globalInstallWPPackDlls is ignored, whereas SharePoint deploys
        /// the package's files to the local server.
        /// </summary>
        public void DeployLocal(bool globalInstallWPPackDlls, bool force)
        {
            if (Deployed && !force) throw new SPException("The solution " + Name + " is already deployed.");
            Deployed = true;
        }

        public void RetractLocal()
        {
            // Only clears the flag, whereas SharePoint removes the deployed files from the server.
            Deployed = false;
        }
    }

    public class SPSolutionCollection
    {
        private readonly List<SPSolution> solutions = new List<SPSolution>();

        public SPSolution this[string name]
        {
            get
            {
                SPSolution solution = solutions.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                if (solution == null) throw new ArgumentException("The solution " + name + " is not in the solution store.");
                return solution;
            }
        }

        /// <summary>Adds the package file to the store under its file name.</summary>
        public SPSolution Add(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("The solution file " + path + " does not exist.");
            string name = Path.GetFileName(path);
            if (solutions.Exists(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("A solution named " + name + " is already in the solution store.");
            SPSolution solution = new SPSolution(name);
            solutions.Add(solution);
            return solution;
        }

        public void Remove(string name)
        {
            solutions.Remove(this[name]);
        }
    }
}

namespace Microsoft.SharePoint.Navigation
{
    public partial class SPNavigationNode
    {
        private readonly Hashtable properties = new Hashtable();

        public Hashtable Properties { get { return properties; } }

        /// <summary>
        /// Empty here, whereas SharePoint saves the node and its Properties only on Update.
        /// </summary>
        public void Update() { }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUrlUtility
    {
        public static string CombineUrl(string baseUrlPath, string additionalNodes)
        {
            return baseUrlPath.TrimEnd('/') + "/" + additionalNodes.TrimStart('/');
        }
    }
}
