/*
 * Web methods that let clients view, filter, inspect, mark, delete and reinsert entries of the
 * request queue, mostly by passing calls on to the static QueueManager and LogManager classes. The
 * view methods turn request-type and action strings into enums, get queue rows, and return them as
 * a NewDataSet XML document whose root carries a TotalItemsInView attribute. GetQueueView chooses
 * between database paging and server paging using the QueueViewPaging app setting, and falls back
 * to server paging if anything throws. Server paging loads the full result and cuts out one page
 * with an XPath position range through getPagedQueueView.
 */
using System;
using System.Web;
using System.Xml;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.ComponentModel;

using DalleMex.MasterIndexManager;

namespace DalleMex.Administration.Web
{
	/// <summary>
	/// Web service giving access to the Request Queue.
	/// </summary>
	[WebService(Namespace="http://www.lorriria.com/")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
    public class QueueManagerService : System.Web.Services.WebService
    {

		public QueueManagerService()
		{
		}
       
		/// <summary>
		/// Wraps the text in an ERROR root element. Callers use this as the error reply in place of
		/// a normal result document.
		/// </summary>
		private XmlDocument getUserMessage(string message)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><ERROR>" + message +"</ERROR>");

			return doc;
		}

		/// <summary>
		/// This private method is used to page the result of the GetQueueViewServerPaging method locally after 
		/// executing the search using the QueueManager class
		/// </summary>
		/// <param name="org">The full result set.</param>
		/// <param name="xpath">The XPath selecting the rows of the requested page.</param>
		private XmlDocument getPagedQueueView(XmlDocument org, string xpath)
		{	
			XmlDocument page = new XmlDocument();
			// TotalItemsInView records the size of the full set before paging, so a client can
			// work out the page count from any single page.
			page.LoadXml(String.Format("<NewDataSet TotalItemsInView=\"{0}\"/>", org.DocumentElement.ChildNodes.Count));

			// Only nodes matched by the XPath are copied. ImportNode with deep=true brings each
			// row across with all of its column elements.
			XmlNodeList nodes = org.SelectNodes(xpath);
     		foreach(XmlNode curNode in nodes)
			{
				XmlNode importedNode = page.ImportNode(curNode, true);
				page.DocumentElement.AppendChild(importedNode);
			}

			return page;
		}

		#region GetQueueView y GetFilteredQueueView

		/// <summary>
		/// Returns the Request Queue view, paged either by SQL or on the server depending on the
		/// 'QueueViewPaging' application setting.
		/// </summary>
		[WebMethod(CacheDuration=0, Description="Returns a full view of the DalleMex Request Queue." +
			"<br>" +
			"<b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index, that means that to query " +
			"for the first page you will pass 1 instead of 0 as used mostly on C# or JavaScript languages." )]
        public XmlDocument GetQueueView(string requestType, string requestActionType, string sortColumn, int currPage, int pageSize)
        {
			try
			{
				// Only the exact value "Sql" selects database paging. A missing setting or any
				// other value uses server paging.
				if (System.Configuration.ConfigurationManager.AppSettings["QueueViewPaging"] == "Sql")
				{
					return GetQueueViewSqlPaging(requestType, requestActionType, sortColumn, currPage, pageSize); 
				}
				else
				{
					return GetQueueViewServerPaging(requestType, requestActionType, sortColumn, currPage, pageSize);
				}
			}
			catch
			{
				// Any exception in the try block, such as a missing TOTAL_COUNT row during SQL
				// paging, is answered with a server-paged view of the same request.
				return GetQueueViewServerPaging(requestType, requestActionType, sortColumn, currPage, pageSize);
			}
		}

		/// <summary>
		/// Returns the Request Queue view paged by the database.
		/// </summary>
        public XmlDocument GetQueueViewSqlPaging(string requestType, string requestActionType, string sortColumn, int currPage, int pageSize)
        {
            // These defaults remain when a string matches no case, including null. An unknown
            // request type therefore gives the widest view rather than an error.
            RequestQueueType rt = RequestQueueType.AllRequests; 
            RequestQueueActionType requestAction = RequestQueueActionType.All;

            #region Switch to get the correct enums

			switch (requestType)
			{
				case "AllRequests":
				{
					rt = RequestQueueType.AllRequests;
					break;
				}
				case "PendingCurrent":
				{
					rt = RequestQueueType.PendingCurrent;
					break;
				}
				case "PendingFuture":
				{
					rt = RequestQueueType.PendingFuture;
					break;
				}
				case "Completed":
				{
					rt = RequestQueueType.Completed;
					break;
				}
				case "PublicationErrors":
				{
					rt = RequestQueueType.PublicationErrors;
					break;
				}
				case "Canceled":
				{
					rt = RequestQueueType.Canceled;
					break;
				}
				case "PendingOrInProgress":
				{
					rt = RequestQueueType.PendingOrInProgress;
					break;
				}
			}

			switch (requestActionType)
			{
				case "All":
				{
					requestAction = RequestQueueActionType.All;
					break;
				}
				case "Delete":
				{
					requestAction = RequestQueueActionType.Delete;
					break;
				}
				case "Publish":
				{
					requestAction = RequestQueueActionType.Publish;
					break;
				}
			}

			#endregion

			// The empty SearchDefinition applies no filter. currPage is passed still 1-based, so
			// the database side pages from page 1.
			System.Data.DataSet objPage = QueueManager.GetQueueViewSqlPaging(rt, requestAction, new SearchDefinition(), sortColumn, currPage, pageSize);

			XmlDocument xmlReturn = new XmlDocument();
			// GetXml serialises the whole DataSet, so the document also holds the TOTAL_COUNT
			// table, which is removed below.
			xmlReturn.LoadXml(objPage.Tables["MI_QUEUE_VIEW"].DataSet.GetXml());
	
			// The total comes from the first TOTAL_COUNT row. If that table has no rows, Rows[0]
			// throws, and GetQueueView falls back to server paging.
			xmlReturn.DocumentElement.SetAttribute("TotalItemsInView", objPage.Tables["TOTAL_COUNT"].Rows[0]["TotalCount"].ToString());

			// Only the first TOTAL_COUNT element is taken out, which leaves only queue rows under
			// the root.
			XmlNode nodeReturn = xmlReturn.DocumentElement.SelectSingleNode("//TOTAL_COUNT");
			xmlReturn.DocumentElement.RemoveChild(nodeReturn);

			return xmlReturn;
		}

		public XmlDocument GetQueueViewServerPaging(string requestType, string requestActionType, string sortColumn, int currPage, int pageSize)
        {
			// Converts to a 0-based page index; a caller's page 1 becomes 0. If the caller passes
			// 0 or less, the index goes negative and none of the paging branches below applies.
			currPage--;

			RequestQueueType rt = RequestQueueType.AllRequests; 
            RequestQueueActionType requestAction = RequestQueueActionType.All;

			#region Switch to get the correct enums

            switch (requestType)
			{
				case "AllRequests":
				{
					rt = RequestQueueType.AllRequests;
					break;
				}
				case "PendingCurrent":
				{
					rt = RequestQueueType.PendingCurrent;
					break;
				}
				case "PendingFuture":
				{
					rt = RequestQueueType.PendingFuture;
					break;
				}
				case "Completed":
				{
					rt = RequestQueueType.Completed;
					break;
				}
				case "PublicationErrors":
				{
					rt = RequestQueueType.PublicationErrors;
					break;
				}
				case "Canceled":
				{
					rt = RequestQueueType.Canceled;
					break;
				}
				case "PendingOrInProgress":
				{
					rt = RequestQueueType.PendingOrInProgress;
					break;
				}
			}

			switch (requestActionType)
			{
				case "All":
				{
					requestAction = RequestQueueActionType.All;
					break;
				}
				case "Delete":
				{
					requestAction = RequestQueueActionType.Delete;
					break;
				}
				case "Publish":
				{
					requestAction = RequestQueueActionType.Publish;
					break;
				}
			}

			#endregion

			// This overload returns every matching row already sorted, and the paging below cuts
			// out the requested page.
			System.Data.DataView objPage = QueueManager.GetQueueView(rt, requestAction, new SearchDefinition(), sortColumn);
			XmlDocument xmlReturn = new XmlDocument();
			xmlReturn.LoadXml(objPage.Table.DataSet.GetXml());
	
			// At this point the count is taken over every child of the root, so it is the total
			// before paging.
			xmlReturn.DocumentElement.SetAttribute("TotalItemsInView", xmlReturn.DocumentElement.ChildNodes.Count.ToString());

			// First page, and only when pageSize is smaller than the row count. With pageSize 10
			// and 25 rows, positions 1 to 10 are returned.
			if (xmlReturn.DocumentElement.ChildNodes.Count > 0 && currPage == 0 && pageSize > 0 && pageSize < xmlReturn.DocumentElement.ChildNodes.Count)
			{
				return getPagedQueueView(xmlReturn, String.Format("/NewDataSet/MI_QUEUE_VIEW[position() > 0 and position() <= {0}]", pageSize));
			}
			else if (xmlReturn.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize < xmlReturn.DocumentElement.ChildNodes.Count)
			{
				// Later pages cover positions after currPage*pageSize, up to that value plus
				// pageSize. Page 3 (index 2) with size 10 selects positions 21 to 30, so the last
				// page may be short, and a page past the end is returned empty but still carries
				// the total.
				return getPagedQueueView(xmlReturn, String.Format("/NewDataSet/MI_QUEUE_VIEW[position() > {0} and position() <= {1}]", currPage * pageSize, (currPage * pageSize) + pageSize));
			}
			else if (xmlReturn.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize > xmlReturn.DocumentElement.ChildNodes.Count)
			{
				// A later page whose size exceeds the row count gets the full, unpaged document.
				return xmlReturn;
			}

			// Every other case returns the full result: an empty result, pageSize of 0 or less,
			// pageSize at least the row count, or a negative page index.
			return xmlReturn;
		}

		/// <summary>
		/// Returns the filtered Request Queue view paged by the database.
		/// </summary>
		[WebMethod(CacheDuration=0, Description="Returns a filtered, SQL paged view of the DalleMex Request Queue." +
				"<br>" +
				"<b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index, that means that to query " +
				"for the first page you will pass 1 instead of 0 as used mostly on C# or JavaScript languages." )]
		public XmlDocument GetFilteredQueueView(string requestType, string requestActionType, string filter, string sortColumn, int currPage, int pageSize)
		{
			RequestQueueType rt = RequestQueueType.AllRequests; 
			RequestQueueActionType requestAction = RequestQueueActionType.All;

			// The filter string goes into the SearchDefinition, and QueueManager does both
			// filtering and paging, returning the XmlDocument directly.
			SearchDefinition sd = new SearchDefinition(filter);

			#region Switch to get the correct enums

			switch (requestType)
			{
				case "AllRequests":
				{
					rt = RequestQueueType.AllRequests;
					break;
				}
				case "PendingCurrent":
				{
					rt = RequestQueueType.PendingCurrent;
					break;
				}
				case "PendingFuture":
				{
					rt = RequestQueueType.PendingFuture;
					break;
				}
				case "Completed":
				{
					rt = RequestQueueType.Completed;
					break;
				}
				case "PublicationErrors":
				{
					rt = RequestQueueType.PublicationErrors;
					break;
				}
				case "Canceled":
				{
					rt = RequestQueueType.Canceled;
					break;
				}
				case "PendingOrInProgress":
				{
					rt = RequestQueueType.PendingOrInProgress;
					break;
				}
			}

			switch (requestActionType)
			{
				case "All":
				{
					requestAction = RequestQueueActionType.All;
					break;
				}
				case "Delete":
				{
					requestAction = RequestQueueActionType.Delete;
					break;
				}
				case "Publish":
				{
					requestAction = RequestQueueActionType.Publish;
					break;
				}
			}

			#endregion

			return QueueManager.GetQueueView(rt, requestAction, sd, sortColumn, currPage, pageSize);
		}

		#endregion

        /// <summary>
        /// With CacheDuration=60, ASP.NET caches the response for each docID for 60 seconds, so
        /// changes to an entry can show up to a minute late.
        /// </summary>
        [WebMethod(CacheDuration=60, Description="Returns the queue information of the given entry.")]
		public XmlDocument GetQueueEntryInformation(string docID)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(QueueManager.GetQueueEntryInformation(docID).Table.DataSet.GetXml());

			return doc;
		}

		[WebMethod(CacheDuration=60, Description="Returns the Log information of the given entry.")]
		public XmlDocument GetLogInfo(string docID)
		{
			// A null docID throws here when Length is read, because only an empty string gets the
			// friendly message.
			if (docID.Length > 0)
			{
				Logs objLogs = LogManager.GetQueueEntryLog(docID);

				// An empty LastExecutionMessage after the log call means success. Any text there
				// is sent back inside an ERROR document in place of the logs.
				if (LogManager.LastExecutionMessage.Length == 0)
				{
					return objLogs.Xml;
				}
				else
				{
					return getUserMessage(LogManager.LastExecutionMessage);
				}
			}
			else
			{
				return getUserMessage("Please provide a valid Document ID.");
			}
		}

		[WebMethod(CacheDuration=0, Description="Deletes physically a row by the given entry document id, used to clean up the Request Queue table in the database.")]
		public bool DeleteQueueEntry(string docID)
		{
			return QueueManager.DeleteQueueEntry(docID);
		}

		[WebMethod(CacheDuration=0, Description="Marks a given entry(s) semicolon separated either as Cancel, Delete or Pending in order for KT to process it accordingly.")]
		public string MarkQueueEntryAs(string keys, string markEntryAs)
		{
			// Pending is also the result for any unrecognised markEntryAs value, so a misspelt
			// action marks the entries Pending.
			RequestQueueMarkEntryAs rq = RequestQueueMarkEntryAs.Pending;

			#region switch markEntryAs

			switch (markEntryAs)
			{
				case "Cancel":
				{
					rq = RequestQueueMarkEntryAs.Cancel;
					break;
				}
				case "Delete":
				{
					rq = RequestQueueMarkEntryAs.Delete;
					break;
				}
				case "Pending":
				{
					rq = RequestQueueMarkEntryAs.Pending;
					break;
				}
			}

			#endregion

			// Every piece of the split is passed on, including empty ones: "a;b;" yields "a", "b"
			// and "".
			string[] keysArray = keys.Split(';');
			
			foreach (string currKey in keysArray)
			{
				QueueManager.MarkQueueEntryAs(currKey, rq);
			}

			// The reply is whatever message QueueManager holds after the last key is processed; no
			// result is gathered here for each key.
			return QueueManager.LastExecutionMessage;
		}

		[WebMethod(CacheDuration=0, Description="Inserts an given QueueEntry again for republishing, this is mainly used when called from within the ContentIndexService web service.")]
		public bool InsertQueueEntry(string docID, bool priority, DateTime pubDate, string pubAction, string audience, bool effective)
		{
			// Arguments are passed through as they are, so any checking of pubAction or audience
			// happens inside QueueManager.
			return QueueManager.InsertQueueEntry(docID, priority, pubDate, pubAction, audience, effective);
		}
    }
}
