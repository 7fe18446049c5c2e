/*
 * ASMX web service that exposes content index operations, mostly as thin pass-throughs to
 * MainManager. GetMasterIndexView is the exception: for the details view it loads the whole result
 * DataSet as XML and slices out one page with XPath through getPagedView, and for every other view
 * it delegates paging to MainManager. The batch methods split comma-separated id lists.
 * GetCurrentStatus turns a status dictionary into one XML element per entry.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Collections;

using DalleMex.MasterIndexManager;

[WebService(Namespace = "http://contentindex.example/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class ContentIndexService : System.Web.Services.WebService {

	private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	
	public ContentIndexService () { }

	/// <summary>
	/// TotalItemsInView is taken from the unfiltered source, so callers see the full item count
	/// even though only the selected page is returned. ImportNode with deep=true is required
	/// because the nodes belong to a different XmlDocument and cannot be appended to ret directly.
	/// </summary>
	private XmlDocument getPagedView ( XmlDocument org, string xpath )	{

		// Generate the Filtered datasets
		XmlDocument ret = new XmlDocument();
		ret.LoadXml(string.Format("<NewDataSet TotalItemsInView=\"{0}\"/>", org.DocumentElement.ChildNodes.Count));

		XmlNodeList nodeList = org.SelectNodes(xpath);
		foreach ( XmlNode node in nodeList ) {
			XmlNode tempNode = ret.ImportNode(node, true) ;
			ret.DocumentElement.AppendChild(tempNode);
		}

		return ret;

	}

	[WebMethod(CacheDuration = 0, Description = "Gets the full or filtered view of the current Content Index Catalog." + 
		"<br><b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index, that means that to query for the first page you will pass 1 instead of 0 as used mostly on C# or JavaScript languages." )]
	public XmlDocument GetMasterIndexView(string searchDefinition, string sortField, string targetView, int currPage, int pageSize) {

		if (log.IsDebugEnabled)
			log.DebugFormat("GetMasterIndexView('{0}', '{1}', '{2}', {3}, {4})", searchDefinition, sortField, targetView, currPage, pageSize);

		if ( targetView == "MI_MAIN_DETAILS_VIEW" ) {

			// The caller's page number is 1-based; it is converted to 0-based here. For example,
			// currPage=3 and pageSize=10 becomes 2, which selects positions 21 through 30.
			currPage--;
			
			XmlDocument tempOrg = new XmlDocument ();
			tempOrg.LoadXml(MainManager.GetMasterIndexView(new SearchDefinition(searchDefinition), sortField, MasterIndexView.MI_MAIN_DETAILS_VIEW).Table.DataSet.GetXml());
			// The attribute is set on the full document so that it is present when the whole set
			// is returned unpaged by the third branch.
			tempOrg.DocumentElement.SetAttribute("TotalItemsInView", tempOrg.DocumentElement.ChildNodes.Count.ToString());
					
			// When the page size covers every row, the full document is returned. If there are no
			// rows, or pageSize is not positive, no branch matches and the request falls through
			// to the main view.
			if ( tempOrg.DocumentElement.ChildNodes.Count > 0 && currPage == 0 && pageSize > 0 && pageSize < tempOrg.DocumentElement.ChildNodes.Count ) {
				// Generate the Filtered datasets
				return getPagedView (tempOrg, string.Format("/NewDataSet/MI_MAIN[position() > 0 and position() <= {0}]", pageSize));
			} else if ( tempOrg.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize < tempOrg.DocumentElement.ChildNodes.Count ) {
				// Generate the Filtered datasets
				return getPagedView (tempOrg, string.Format("/NewDataSet/MI_MAIN[position() > {0} and position() <= {1}]", currPage * pageSize, currPage * pageSize + pageSize));
			} else if ( tempOrg.DocumentElement.ChildNodes.Count > 0 && currPage >= 0 && pageSize > 0 && pageSize >= tempOrg.DocumentElement.ChildNodes.Count ) {
				return tempOrg;
			}
		}

		return MainManager.GetMasterIndexView(new SearchDefinition(searchDefinition), sortField, MasterIndexView.MI_MAIN_VIEW, currPage, pageSize);

	}

	[WebMethod(CacheDuration = 0, Description = "Creates a Delete request on the Queue for the given document.")]
	public Boolean DeleteSource(string docID) {

		return MainManager.DeleteSource (docID);

	}

	[WebMethod(CacheDuration = 60, Description = "Returns the current status of the document in a hashtable")]
	public XmlDocument GetCurrentStatus(string docID) {

		XmlDocument output = new XmlDocument();
		output.LoadXml("<ContentIndexDocumentStatus/>");
		// Each key becomes an element name, so a key that is not a valid XML name makes
		// CreateElement throw. With CacheDuration=60, ASP.NET serves the same response for 60
		// seconds per docID.
		IDictionaryEnumerator dict = MainManager.GetCurrentStatus(docID).GetEnumerator();
		while ( dict.MoveNext() ) {
			XmlElement el = output.CreateElement(dict.Key.ToString());
			el.InnerText = dict.Value.ToString();
			output.DocumentElement.AppendChild(el);
		}

		return output;
	}

	[WebMethod(CacheDuration = 0, Description = "Marks the given document as Deleted on the Content Index View")]
	public Boolean MarkDocumentAsDeleted (string docID) {

		return MainManager.MarkDocumentAsDeleted (docID);

	}

	[WebMethod(CacheDuration = 0, Description = "Creates a new publication request to a given priority and target audience (Production, Approval, ProductionAndApproval)")]
	public Boolean RepublishVersionWithOptions (string docID, string pubID, string docType, string priority, string target) {

		RepublishTarget targetAudience;
		// Any unrecognized value, including null, maps to Production.
		switch ( target ) {
			case "Approval": 
				targetAudience = RepublishTarget.Approval;
				break;
			case "ProductionAndApproval": 
				targetAudience = RepublishTarget.ProductionAndApproval;
				break;
			default: 
				targetAudience = RepublishTarget.Production;
				break;
		}

		return MainManager.RepublishVersion (docID, pubID, docType, priority, targetAudience);

	}

	[WebMethod(CacheDuration = 0, Description = "Creates a new publication request indicating wither to delete all pending related documents.")]
	public Boolean RepublishVersion(string docIDs) {

		// A null docIDs or any failing id is caught and reported as false. Ids processed before
		// the failure stay processed. An empty string yields one empty id.
		try {
			
			foreach ( string docID in docIDs.Split(',') ) {
				MainManager.RepublishVersion (docID, false);
			}

			return true;

		} catch {
			return false;
		}


	}

	[WebMethod(CacheDuration = 0, Description = "Removes the current version of the given document from the production database.")]
	public Boolean RemoveVersion(string docIDs) {

		// Same batch handling as RepublishVersion: the first exception stops the loop and returns
		// false, and earlier removals are not undone.
		try {
			
			foreach ( string docID in docIDs.Split(',') )
				MainManager.RemoveVersion (docID);

			return true;

		} catch {
			return false;
		}

	}

	[WebMethod(CacheDuration = 0, Description = "Removes all the versions of the given document from the production database.")]
	public Boolean RemoveAllVersions(string pubID) {

		return MainManager.RemoveAllVersions (pubID);

	}
}
