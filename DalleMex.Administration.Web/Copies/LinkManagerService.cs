using System;
using System.Web;
using System.Data;
using System.Xml;
using System.Web.Services;
using System.Web.Caching;
using System.Reflection;

using DalleMex.MasterIndexManager;

// This Web Service provides the services such as list of links referencing topics and publications,...
[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
[WebService(Namespace="http://www.lorriria.com/")]
public class LinkManagerService : System.Web.Services.WebService
{
	#region Private LinkManagerService Members

	// Logger
	private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	#endregion

	#region Public LinkManagerService Methods

	public LinkManagerService()
	{
	}

    private XmlDocument getPagedQueueView(XmlDocument org, string xpath)
    {
        XmlDocument retVal = new XmlDocument();
        // The total is the child count of the whole source document, so callers get the full row
        // count and not the size of the page.
        retVal.LoadXml(String.Format("<NewDataSet TotalItemsInView=\"{0}\"/>", org.DocumentElement.ChildNodes.Count));
        XmlNodeList views = org.SelectNodes(xpath);
        foreach (XmlNode v in views)
        {
            // Nodes from another XmlDocument must be imported, deep, before they can be appended
            // here.
            XmlNode nn = retVal.ImportNode(v, true);
            retVal.DocumentElement.AppendChild(nn);
        }
        return retVal;
    }

    #region Service methods

    /// <summary>
	/// Topics Links Service Methods
	/// </summary>
	/// <returns>Dataset containing a list of links that is referencing to a given documentID or to the current document if docID is empty.<br>
	/// For links Outside the Integrated Information Set docID parameter will be ignored.
	/// </returns>
    [WebMethod(CacheDuration = 60, Description = "Returns the full or filtered view of the links linking elsewhere.<br><b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index, that means that to query for the first page you will pass 1 instead of 0 as used mostly on C# or JavaScript languages.")]
    public XmlDocument GetLinksInTopicView(string linkType, string linkResult, string sortfield, string docID, int effective, string searchDefinition, int currPage, int pageSize)
    {
        // To accommodate the 1 based index we need to substract one to the passed value
        currPage -= 1;

        // linkType and linkResult must not be null, because ToLower is called on them directly.
        LinkType _linkType;
        LinkResult _linkResult;
        SearchDefinition _searchDefinition = new SearchDefinition(searchDefinition);
        
        // Stripping of whitespace and converting to lower case.
        switch (linkType.ToLower().Replace(" ", ""))
        {
            // Spaces are stripped before matching, so "External" and " external " both match. Any
            // unknown value falls back to Internal.
            case "external":
                _linkType = LinkType.External;
                break;
            case "outside":
                _linkType = LinkType.Outside;
                break;
            case "internal":
            default:
                _linkType = LinkType.Internal;
                break;
        }

        // Stripping of whitespace and converting to lower case.
        switch (linkResult.ToLower().Replace(" ", "").Replace("_", ""))
        {
            // Spaces and underscores are removed, so "Not Checked", "NOT_CHECKED" and "notchecked"
            // all match. Any unknown value means All.
            case "error":
                _linkResult = LinkResult.Error;
                break;
            case "ok":
                _linkResult = LinkResult.Ok;
                break;
            case "notcheckable":
                _linkResult = LinkResult.NotCheckable;
                break;
            case "notchecked":
                _linkResult = LinkResult.NotChecked;
                break;
            default:
                _linkResult = LinkResult.All;
                break;
        }

        // currPage is logged after the decrement, so this shows the 0-based page.
        if (log.IsDebugEnabled) log.DebugFormat("GetLinksInTopicView('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}')"
            , linkType
            , linkResult
            , sortfield
            , docID
            , effective
            , searchDefinition
            , currPage
            , pageSize);

        XmlDocument retVal = new XmlDocument();
        // The paging XPath expects the DataSet XML to have a NewDataSet root with VIEW rows. A
        // different table or DataSet name would make every page come back empty.
        retVal.LoadXml(LinkManager.GetLinksInTopicView(_linkType, _linkResult, sortfield, docID, true, "", effective, _searchDefinition).Table.DataSet.GetXml());
        // Paging below uses this count. XPath position() is 1-based and currPage is already
        // 0-based, so input page 3 with pageSize 10 selects VIEW positions 21 to 30. A page past
        // the last row returns an empty root that still carries TotalItemsInView. An input page of
        // 0 or less, a pageSize of 0 or less, or a pageSize equal to or larger than the row count
        // returns the whole set.
        retVal.DocumentElement.SetAttribute("TotalItemsInView", retVal.DocumentElement.ChildNodes.Count.ToString());

        // Should we page our view? If true we need to return a new view otherwise we return the complete recordset
        if (retVal.DocumentElement.ChildNodes.Count > 0 && currPage == 0 && pageSize > 0 && pageSize < retVal.DocumentElement.ChildNodes.Count)
        {
            // Returns the first page
            return getPagedQueueView(retVal, String.Format("/NewDataSet/VIEW[position() > 0 and position() <= {0}]", pageSize));
        }
        else if (retVal.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize < retVal.DocumentElement.ChildNodes.Count)
        {
            // Returns the requested page
            return getPagedQueueView(retVal, String.Format("/NewDataSet/VIEW[position() > {0} and position() <= {1}]", currPage * pageSize, currPage * pageSize + pageSize));
        }
        else if (retVal.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize > retVal.DocumentElement.ChildNodes.Count)
        {
            // Returns the requested page
            return retVal;
        }
        else
        {
            // Returns the whole set
            return retVal;
        }
    }

    /// <summary>
    /// CacheDuration makes ASP.NET reuse a response for 60 seconds for identical parameter values,
    /// so changes show up with that delay.
    /// </summary>
    [WebMethod(CacheDuration = 60, Description = "Returns Link Detail information for a given topic id.")]
    public XmlDocument GetTopicLinkDetailInfo(string topicID, int seqNum)
    {
        XmlDocument retVal = new XmlDocument();
        retVal.LoadXml(LinkManager.GetTopicLinkDetailInfo(topicID, seqNum).Table.DataSet.GetXml());

        return retVal;
    }

    /// <summary>
	/// Publication Links Service Methods
	/// </summary>
	/// <returns>Dataset containing a list of links from publications for the given documentID and publication.
	/// </returns>
    [WebMethod(CacheDuration = 60, Description = "Returns the full or filtered view of the publications linking elesewhere.<br><b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index, that means that to query for the first page you will pass 1 instead of 0 as used mostly on C# or JavaScript languages.")]
    public XmlDocument GetLinksToPublicationView(string linkAudience, string sortfield, string docID, string pubID, int effective, string searchDefinition, int currPage, int pageSize)
    {
        // To accommodate the 1 based index we need to substract one to the passed value
        currPage -= 1;

        LinkAudience _linkAudience;
        SearchDefinition _searchDefinition = new SearchDefinition(searchDefinition);
        // Converting to lower case.
        switch (linkAudience.ToLower())
        {
            // Only case is normalised here, so "Approval " with a trailing space falls through to
            // Both.
            case "approval":
                _linkAudience = LinkAudience.Approval;
                break;
            case "production":
                _linkAudience = LinkAudience.Production;
                break;
            default:
                _linkAudience = LinkAudience.Both;
                break;
        }

        XmlDocument retVal = new XmlDocument();
        retVal.LoadXml(LinkManager.GetLinksToPublicationView(_linkAudience, sortfield, docID, pubID, true, "", effective, _searchDefinition).Table.DataSet.GetXml());
        // Same paging rules as GetLinksInTopicView: input page 3 with pageSize 10 gives positions
        // 21 to 30, and a pageSize of at least the row count returns everything.
        retVal.DocumentElement.SetAttribute("TotalItemsInView", retVal.DocumentElement.ChildNodes.Count.ToString());

        // Should we page our view? If true we need to return a new view otherwise we return the complete recordset
        if (retVal.DocumentElement.ChildNodes.Count > 0 && currPage == 0 && pageSize > 0 && pageSize < retVal.DocumentElement.ChildNodes.Count)
        {
            // Returns the first page
            return getPagedQueueView(retVal, String.Format("/NewDataSet/VIEW[position() > 0 and position() <= {0}]", pageSize));
        }
        else if (retVal.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize < retVal.DocumentElement.ChildNodes.Count)
        {
            // Returns the requested page
            return getPagedQueueView(retVal, String.Format("/NewDataSet/VIEW[position() > {0} and position() <= {1}]", currPage * pageSize, currPage * pageSize + pageSize));
        }
        else if (retVal.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize > retVal.DocumentElement.ChildNodes.Count)
        {
            // Returns the requested page
            return retVal;
        }
        else
        {
            // Returns the whole set
            return retVal;
        }
    }

    [WebMethod(CacheDuration = 60, Description = "Returns Link Detail information for a given publication")]
    public XmlDocument GetPublicationLinkDetailInfo(string docID, string audience, string effective)
    {
        XmlDocument retVal = new XmlDocument();
        retVal.LoadXml(LinkManager.GetPublicationLinkDetailInfo(docID, audience, effective).Table.DataSet.GetXml());

        return retVal;
    }

    [WebMethod(CacheDuration = 60, Description = "Returns Link Target Detail information for a given publication")]
    public string GetPublicationLinkDetailTargetInfo(string docID, string audience, string effective)
    {
        return LinkManager.GetPublicationLinkDetailTargetInfo(docID, audience, effective);
    }

    [WebMethod(CacheDuration = 60, Description = "Returns Link Detail Target information for a given topic id.<br>Possible values for result are: Not Checked, Not Checkable, Error or OK")]
    public XmlDocument GetTopicLinkDetailTargetInfo(string topicID, string publisher, int seqNum)
    {
        // An empty publisher falls back to "StandardMsSql.MsSql". A null one throws on Length.
        publisher = (publisher.Length == 0) ? "StandardMsSql.MsSql" : publisher;
        XmlDocument retVal = new XmlDocument();
        retVal.LoadXml("<TopicLinkDetailTargetInfo/>");

        // The link type is always passed as "outside" here, whatever the topic's links are.
        LinkManager.TopicLinkDetailTargetInfo info = LinkManager.GetTopicLinkDetailTargetInfo(topicID, publisher, seqNum, "outside", "");

        XmlElement ifx = retVal.CreateElement("InformationFor");
        // InnerText escapes markup, so the text is stored as text and is not parsed as XML.
        ifx.InnerText = info.InformationFor;
        XmlElement ci = retVal.CreateElement("ContentInfo");
        ci.InnerText = info.ContentInfo;

        retVal.DocumentElement.AppendChild(ifx);
        retVal.DocumentElement.AppendChild(ci);

        return retVal;
    }

	#endregion

	#endregion
}
