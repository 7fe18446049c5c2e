using System;
using System.Web;
using System.Xml;
using System.Data;
using System.Web.Services;
using System.Collections;

using DalleMex.MasterIndexManager;

using log4net;
using System.Reflection;

namespace DalleMex.Administration.Web
{
	/// <summary>
	/// Web service giving access to the Content Index Catalog.
	/// </summary>
	[WebService(Namespace="http://www.lorriria.com/")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
	public class ContentIndexService : System.Web.Services.WebService
	{
		private static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public ContentIndexService()
		{
		}

		/// <summary>
		/// This private method is used to page the result of the GetMasterIndexView method locally after 
		/// executing the search using the MainManager class
		/// </summary>
		/// <param name="org">The full result set.</param>
		/// <param name="xpath">The XPath selecting the rows of the requested page.</param>
		private XmlDocument getPagedView(XmlDocument org, string xpath)
		{	
			XmlDocument page = new XmlDocument();
			page.LoadXml(String.Format("<NewDataSet TotalItemsInView=\"{0}\"/>", org.DocumentElement.ChildNodes.Count));

			XmlNodeList nodes = org.SelectNodes(xpath);
			foreach(XmlNode curNode in nodes)
			{
				XmlNode importedNode = page.ImportNode(curNode, true);
				page.DocumentElement.AppendChild(importedNode);
			}

			return page;
		}

		#region GetMasterIndexView

		/// <summary>
		/// A page size of 0 disables paging, otherwise it returs the specified page in currPage, pageSize is considered only when bigger than 0 and smaller than the total result
		/// Remarks: the currPage parameter refering to the current page is an 1 based index, that means that to query the first page you will pass
		/// currPage = 1 instead of the typical 0 for C#.
		/// </summary>
		[WebMethod(CacheDuration=0, Description="Gets the full or filtered view of the current Content Index Catalog." +
			"<br>" +
			"<b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index, that means that to query " +
			"for the first page you will pass 1 instead of 0 as used mostly on C# or JavaScript languages." )]
		public XmlDocument GetMasterIndexView(string searchDefinition, string sortField, string targetView, int currPage, int pageSize)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("GetMasterIndexView('{0}', '{1}', '{2}', {3}, {4})", searchDefinition, sortField, targetView, currPage, pageSize);
			}

			if (targetView == "MI_MAIN_DETAILS_VIEW")
			{
				currPage--;

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(MainManager.GetMasterIndexView(new SearchDefinition(searchDefinition), sortField, MasterIndexView.MI_MAIN_DETAILS_VIEW).Table.DataSet.GetXml());
				
				// If there is a Page Size defined and a valid current page
				// we return a subset of the original result set (doc)
				// modifying the TotalItemsInView attribute properly
				// to let know the client how the ResultSet was splitted

				doc.DocumentElement.SetAttribute("TotalItemsInView", doc.DocumentElement.ChildNodes.Count.ToString());

				if (doc.DocumentElement.ChildNodes.Count > 0 && currPage == 0 && pageSize > 0 && pageSize < doc.DocumentElement.ChildNodes.Count)
				{
					return getPagedView(doc, String.Format("/NewDataSet/MI_MAIN[position() > 0 and position() <= {0}]", pageSize));
				}
				else if (doc.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize < doc.DocumentElement.ChildNodes.Count)
				{
					return getPagedView(doc, String.Format("/NewDataSet/MI_MAIN[position() > {0} and position() <= {1}]", currPage * pageSize, (currPage * pageSize) + pageSize));
				}
				else if (doc.DocumentElement.ChildNodes.Count > 0 && currPage >= 0 && pageSize > 0 && pageSize >= doc.DocumentElement.ChildNodes.Count)
				{
					return doc;
				}
			}
			
			return MainManager.GetMasterIndexView(new SearchDefinition(searchDefinition), sortField, MasterIndexView.MI_MAIN_VIEW, currPage, pageSize);
		}

		#endregion

		[WebMethod(CacheDuration=0, Description="Creates a Delete request on the Queue for the given document.")]
		public bool DeleteSource(string docID)
		{
			return MainManager.DeleteSource(docID);
		}

		[WebMethod(CacheDuration=60, Description="Returns the current status of the document in a hashtable")]
		public XmlDocument GetCurrentStatus(string docID)
		{
			XmlDocument objReturn = new XmlDocument();
			objReturn.LoadXml("<ContentIndexDocumentStatus/>");

			Hashtable objHash = MainManager.GetCurrentStatus(docID);
			IDictionaryEnumerator objHashEnumerator = objHash.GetEnumerator();

			while (objHashEnumerator.MoveNext())
			{
				XmlElement node = objReturn.CreateElement(objHashEnumerator.Key.ToString());
				node.InnerText = objHashEnumerator.Value.ToString();

				objReturn.DocumentElement.AppendChild(node);
			}

			return objReturn;
		}

		[WebMethod(CacheDuration=0, Description="Marks the given document as Deleted on the Content Index View")]
		public bool MarkDocumentAsDeleted(string docID)
		{
			return MainManager.MarkDocumentAsDeleted(docID);
		}

		[WebMethod(CacheDuration=0, Description="Creates a new publication request to a given priority and target audience (Production, Approval, ProductionAndApproval)")]
		public bool RepublishVersionWithOptions(string docID, string pubID, string docType, string priority, string target)
		{
			RepublishTarget objTarget = RepublishTarget.Production;
			
			switch (target)
			{
				case "Approval":
				{
					objTarget = RepublishTarget.Approval;
					break;
				}
				case "ProductionAndApproval":
				{
					objTarget = RepublishTarget.ProductionAndApproval;
					break;
				}
			}

			return MainManager.RepublishVersion(docID, pubID, docType, priority, objTarget);
		}

		[WebMethod(CacheDuration=0, Description="Creates a new publication request indicating wither to delete all pending related documents.")]
		public bool RepublishVersion(string docIDs)
		{
			try
			{
				string[] keysArray = docIDs.Split(',');

				foreach (string currKey in keysArray)
				{
					MainManager.RepublishVersion(currKey, false);
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		[WebMethod(CacheDuration=0, Description="Removes the current version of the given document from the production database.")]
		public bool RemoveVersion(string docIDs)
		{
			try
			{
				string[] keysArray = docIDs.Split(',');
			
				foreach (string currKey in keysArray)
				{
					MainManager.RemoveVersion(currKey);
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		[WebMethod(CacheDuration=0, Description="Removes all the versions of the given document from the production database.")]
		public bool RemoveAllVersions(string pubID)
		{
			return MainManager.RemoveAllVersions(pubID);
		}
    }
}
