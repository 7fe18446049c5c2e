/*
 * SOAP service over ProfileManager for document type profiles. It lists schemas, lists profiles
 * page by page, and fetches, exports, deletes, inserts and updates profiles given as
 * comma-separated names or XML. It also lists XSLT file names from the configured folder. The
 * methods that change profiles return ProfileManager.LastExecutionMessage rather than a result
 * document.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Xml;
using DalleMex.MasterIndexManager;

[WebService(Namespace = "http://www.lorriria.com/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class DocumentTypeProfileService : System.Web.Services.WebService
{
    public DocumentTypeProfileService() {
    }
    /// <summary>
    /// Wraps the message text in a root ERROR element and parses it as a document.
    /// </summary>
    private XmlDocument getUserMessage(string message)
    {
        XmlDocument retval = new XmlDocument();
        retval.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><ERROR>" + message + "</ERROR>");
        return retval;
    }
    [WebMethod(CacheDuration = 60, Description = "Returns all the available schemas registered on DalleMex")]
    public XmlDocument GetSchemas()
    {
        XmlDocument retval = new XmlDocument();
        retval.LoadXml("<DalleMexSchemas/>");
        // Each schema is written from the list item's Value, not its display text.
        foreach (System.Web.UI.WebControls.ListItem item in ProfileManager.GetSchemas())
        {
            System.Xml.XmlElement newItemNode = retval.CreateElement("Schema");
            newItemNode.InnerText = item.Value;
            retval.DocumentElement.AppendChild(newItemNode);
        }
        return retval;
    }
    /// <summary>
    /// Copies the nodes matched by xpath into a new NewDataSet document. TotalItemsInView is the
    /// count of all child nodes of the original root, so callers see the full total while receiving
    /// one page.
    /// </summary>
    private XmlDocument getPagedView(XmlDocument org, string xpath)
    {
        XmlDocument retval = new XmlDocument();
        System.Xml.XmlNodeList nl = org.SelectNodes(xpath);
        retval.LoadXml(string.Format("<NewDataSet TotalItemsInView=\"{0}\"/>",
            org.DocumentElement.ChildNodes.Count));
        foreach (XmlNode node in nl)
        {
            XmlNode _import = retval.ImportNode(node, true);
            retval.DocumentElement.AppendChild(_import);
        }
        return retval;
    }
    [WebMethod(CacheDuration = 60, Description = "Returns all the available registered profiles on DalleMex"+
        "<br><b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index,"+
        " that means that to query for the first page you will pass 1 instead of 0 as used mostly on C# or"+
        " JavaScript languages.")]
    public XmlDocument GetProfilesView(int currPage,int pageSize)
    {
        // currPage arrives 1-based and is made 0-based here.
        currPage--;
        XmlDocument retval = new XmlDocument();
        retval.LoadXml(ProfileManager.GetProfileView().Table.DataSet.GetXml());
        retval.DocumentElement.SetAttribute("TotalItemsInView", retval.DocumentElement.ChildNodes.Count.ToString());
        // Paging applies only when pageSize is above 0 and below the item count; otherwise, and
        // also when currPage was below 1, the whole list is returned.
        if (retval.DocumentElement.ChildNodes.Count>0 && currPage == 0 && pageSize > 0 &&
            pageSize < retval.DocumentElement.ChildNodes.Count)
        {
            return this.getPagedView(retval, string.Format("/NewDataSet/MI_DTPROFILES[position() > 0 and position() <= {0}]", pageSize));
        }
        else if (retval.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 &&
            pageSize < retval.DocumentElement.ChildNodes.Count)
        {
            // Bounds are exclusive below and inclusive above, e.g. currPage 3 with pageSize 10
            // becomes 2 after the decrement and selects positions 21 to 30.
            return this.getPagedView(retval, string.Format("/NewDataSet/MI_DTPROFILES[position() > {0} and position() <= {1}]", currPage*pageSize, (currPage*pageSize)+pageSize));
        }
        else if (retval.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 &&
            pageSize > retval.DocumentElement.ChildNodes.Count)
        {
            return retval;
        }
        else return retval;
    }

    [WebMethod(CacheDuration = 60, Description = "Returns a Document Type Profile by a given profile name.")]
    public XmlDocument GetProfile(string profileName)
    {
        // Names are split on commas without trimming, so "a,b" fetches two profiles while "a, b"
        // asks for " b".
        return ProfileManager.GetProfiles(profileName.Split(','));
    }
    [WebMethod(CacheDuration = 0, Description = "Returns a string with the url to the downloadable exported profile(s)")]
    public string ExportProfiles(string profileNames)
    {
        XmlDocument profiles = ProfileManager.GetProfiles(profileNames.Split(','));
        // The file name is the hex hash of the current time of day as text, so exports within the
        // same second in one process get the same name and overwrite each other.
        string filename = string.Format(@"profile_{0}.xml", DateTime.Now.ToLongTimeString().GetHashCode().ToString("x"));
        // The file is saved in the physical folder that holds the executing service file, and the
        // returned URL points to the same folder.
        string physicalPath = Server.MapPath(System.IO.Path.GetDirectoryName(this.Context.Request.CurrentExecutionFilePath));
        physicalPath = System.IO.Path.Combine(physicalPath, filename);
        profiles.Save(physicalPath);
        string virtualPath = System.IO.Path.GetDirectoryName(this.Context.Request.CurrentExecutionFilePath).Replace("\\", "/") + "/" + filename;
        // The URL always uses http and always includes the port, followed by the virtual path.
        return string.Format("http://{0}:{1}{2}", this.Context.Request.Url.Host, this.Context.Request.Url.Port, virtualPath);
    }
    [WebMethod(CacheDuration = 0, Description = "Deletes a profile by a given profile name.")]
    public string DeleteProfile(string profileNames)
    {
        foreach (string profileName in profileNames.Split(','))
            ProfileManager.DeleteProfile(profileName);
        // Read once after all deletions, so it reflects whatever ProfileManager left after the
        // last call.
        return ProfileManager.LastExecutionMessage;
    }

    /// <summary>
    /// Gets registered XSLT
    /// </summary>
    [WebMethod(CacheDuration = 60, Description = "Returns all registered XSLT.")]
    public XmlDocument GetRegisteredXslt()
    {
        XmlDocument retval = new XmlDocument();
        retval.LoadXml("<DalleMexXslt/>");
        try
        {
            string xsltDir = System.Configuration.ConfigurationManager.AppSettings["Xslt"];
            if (System.IO.Directory.Exists(xsltDir))
            {
                string[] subdirs = System.IO.Directory.GetDirectories(xsltDir);
                // As in the schema service, only the configured folder itself is scanned.
                foreach (string subdir in new string[] { xsltDir })
                {
                    string lastSubDir = subdir;
                    string[] files = System.IO.Directory.GetFiles(lastSubDir, "*.xsl*");
                    //get each file
                    foreach (string file in files)
                    {
                        System.Xml.XmlElement item = retval.CreateElement("Xslt");
                        if (lastSubDir.GetHashCode() == "xml".GetHashCode())
                            item.InnerText = System.IO.Path.GetFileName(file);
                        else
                            item.InnerText = System.IO.Path.GetFileName(file);
                        retval.DocumentElement.AppendChild(item);
                    }
                }
            }
            else
            {
                return this.getUserMessage("Couldn't Find XSLT-Directory");
            }
        }
        catch(Exception ex)
        {
            return this.getUserMessage(ex.ToString());
        }
        return retval;
    }
    [WebMethod(CacheDuration = 0, Description = "Inserts a new profile by the given name")]
    public string InsertProfile(string profile)
    {
        XmlDocument _in = new XmlDocument();
        // With no resolver, external references such as a DTD are not fetched while parsing.
        _in.XmlResolver = null;
        _in.LoadXml(profile);
        MIProfiles profiles = new MIProfiles();
        // Each child node of the root becomes one MIProfile; the count is taken once before the
        // loop, and all profiles are passed to ProfileManager in one call.
        for (int i = 0, j = _in.DocumentElement.ChildNodes.Count; i < j; i++)
            profiles.Add(new MIProfile(_in.DocumentElement.ChildNodes[i]));
        ProfileManager.InsertProfiles(profiles);
        return ProfileManager.LastExecutionMessage;
    }
    [WebMethod(CacheDuration = 0, Description = "Updates a new profile by the given name")]
    public string UpdateProfile(string profile)
    {
        XmlDocument _in = new XmlDocument();
        _in.XmlResolver = null;
        _in.LoadXml(profile);
        MIProfiles profiles = new MIProfiles();
        // Built the same way as for insert, but passed to UpdateProfiles.
        for (int i = 0, j = _in.DocumentElement.ChildNodes.Count; i < j; i++)
            profiles.Add(new MIProfile(_in.DocumentElement.ChildNodes[i]));
        ProfileManager.UpdateProfiles(profiles);
        return ProfileManager.LastExecutionMessage;
    }
}
