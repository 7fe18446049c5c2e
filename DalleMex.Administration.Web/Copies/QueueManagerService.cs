/*
 * Exposes the request queue as SOAP web methods that turn string arguments into QueueManager enum
 * values and return XML, booleans or status text. GetQueueView chooses a paging path from the
 * QueueViewPaging app setting. The SQL path lets QueueManager page the data and report a total
 * count. The server path loads the whole view and cuts the page out with XPath through
 * getPagedQueueView. Both paths add a TotalItemsInView attribute to the root. Failures reported
 * through the managers' LastExecutionMessage values come back either as plain text or wrapped by
 * getUserMessage.
 */
using System;
using System.Data;
using System.Xml;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Configuration;
using DalleMex.MasterIndexManager;

[WebService(Namespace = "http://www.vendor.example/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class QueueManagerService : System.Web.Services.WebService
{
	public QueueManagerService()
	{
		
	}
	
	/// <summary>
	/// Puts the message as the text of a single ERROR root element, and a null message gives an
	/// empty element. InnerText escapes any markup in the message.
	/// </summary>
	private XmlDocument getUserMessage(string message)
	{
		XmlDocument ms = new XmlDocument();
		ms.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><ERROR/>");
		ms.DocumentElement.InnerText = message ?? String.Empty;
		return ms;
	}
	
	#region Local GetQueueView(s) methods
	
	private XmlDocument getPagedQueueView(XmlDocument org, string xpath)
	{
		XmlDocument tmp = new XmlDocument();
		// TotalItemsInView is taken from the unpaged source root, so a page of 10 out of 25 rows
		// still reports 25.
		tmp.LoadXml(String.Format("<NewDataSet TotalItemsInView=\"{0}\"/>", org.DocumentElement.ChildNodes.Count)); 
		XmlNodeList nds = org.SelectNodes(xpath);
		foreach(XmlNode nd in nds)
		{
			// Nodes must be imported before they can be appended to a different document.
			XmlNode newnd = tmp.ImportNode(nd, true);
			tmp.DocumentElement.AppendChild(newnd);
		}
		return tmp;
	}
	
	[WebMethod(CacheDuration=0, 
		Description="Returns a full view of the DalleMex Request Queue.<br>" +
		"<b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index, that means that " +
		"to query for the first page you will pass 1 instead of 0 as used mostly on C# or JavaScript languages.")]
	public XmlDocument GetQueueView(string requestType, string requestActionType, string sortColumn, int currPage, int pageSize)
	{
		try
		{
			// Only the exact value "Sql" selects SQL paging. A missing setting is null and falls
			// to server paging.
			if (ConfigurationManager.AppSettings["QueueViewPaging"] == "Sql") 
				return GetQueueViewSqlPaging(requestType, requestActionType, sortColumn, currPage, pageSize);
			else
				return GetQueueViewServerPaging(requestType, requestActionType, sortColumn, currPage, pageSize);
		} catch {
			// Any exception, including one from server paging itself, leads to one more
			// server-paging attempt. An exception in that second attempt propagates to the caller.
			return GetQueueViewServerPaging(requestType, requestActionType, sortColumn, currPage, pageSize);
		}
	}
		
	public XmlDocument GetQueueViewSqlPaging(string requestType, string requestActionType, string sortColumn, int currPage, int pageSize)
	{
		RequestQueueType rqt = RequestQueueType.AllRequests;
		RequestQueueActionType rqa = RequestQueueActionType.All;
		SearchDefinition sd = new SearchDefinition();

		// Matching is case-sensitive, and unrecognised values keep the AllRequests and All
		// defaults. The SearchDefinition is created without a filter.
		switch(requestType)
		{
			case "AllRequests":
				rqt = RequestQueueType.AllRequests;
				break;
			case "PendingCurrent":
				rqt = RequestQueueType.PendingCurrent;
				break;
			case "PendingFuture":
				rqt = RequestQueueType.PendingFuture;
				break;
			case "Completed":
				rqt = RequestQueueType.Completed;
				break;
			case "PublicationErrors":
				rqt = RequestQueueType.PublicationErrors;
				break;
			case "Canceled":
				rqt = RequestQueueType.Canceled;
				break;
			case "PendingOrInProgress":
				rqt = RequestQueueType.PendingOrInProgress;
				break;
		}
		switch(requestActionType)
		{
			case "All":
				rqa = RequestQueueActionType.All;
				break;
			case "Delete":
				rqa = RequestQueueActionType.Delete;
				break;
			case "Publish":
				rqa = RequestQueueActionType.Publish;
				break;
		}

		DataSet ds = QueueManager.GetQueueViewSqlPaging(rqt, rqa, sd, sortColumn, currPage, pageSize);

		XmlDocument queueEntries = new XmlDocument();
		// GetXml serialises every table of the DataSet, including TOTAL_COUNT, under one root.
		queueEntries.LoadXml(ds.Tables["MI_QUEUE_VIEW"].DataSet.GetXml()); 
		// Copies the first TotalCount row value onto the root before the TOTAL_COUNT element is
		// removed, so the count travels only as an attribute.
		queueEntries.DocumentElement.SetAttribute("TotalItemsInView", ds.Tables["TOTAL_COUNT"].Rows[0]["TotalCount"].ToString());
		XmlNode count = queueEntries.DocumentElement.SelectSingleNode("//TOTAL_COUNT");
		queueEntries.DocumentElement.RemoveChild(count);
		return queueEntries;
	}
	
	public XmlDocument GetQueueViewServerPaging(string requestType, string requestActionType, string sortColumn, int currPage, int pageSize)
	{
		// Converts the 1-based page from callers to 0-based, so a caller's page 1 becomes 0.
		currPage = currPage - 1;
		RequestQueueType rqt = RequestQueueType.AllRequests;
		RequestQueueActionType rqa = RequestQueueActionType.All;
		SearchDefinition sd = new SearchDefinition();

		switch(requestType)
		{
			case "AllRequests":
				rqt = RequestQueueType.AllRequests;
				break;
			case "PendingCurrent":
				rqt = RequestQueueType.PendingCurrent;
				break;
			case "PendingFuture":
				rqt = RequestQueueType.PendingFuture;
				break;
			case "Completed":
				rqt = RequestQueueType.Completed;
				break;
			case "PublicationErrors":
				rqt = RequestQueueType.PublicationErrors;
				break;
			case "Canceled":
				rqt = RequestQueueType.Canceled;
				break;
			case "PendingOrInProgress":
				rqt = RequestQueueType.PendingOrInProgress;
				break;
		}
		switch(requestActionType)
		{
			case "All":
				rqa = RequestQueueActionType.All;
				break;
			case "Delete":
				rqa = RequestQueueActionType.Delete;
				break;
			case "Publish":
				rqa = RequestQueueActionType.Publish;
				break;
		}

		DataView dv = QueueManager.GetQueueView(rqt, rqa, sd, sortColumn);
		XmlDocument queueEntries = new XmlDocument();
		queueEntries.LoadXml(dv.Table.DataSet.GetXml()); 
		// Counts all root children before any paging. getPagedQueueView later reads the same root,
		// so the total stays unpaged.
		queueEntries.DocumentElement.SetAttribute("TotalItemsInView", queueEntries.DocumentElement.ChildNodes.Count.ToString());

		// First page: positions 1 to pageSize. With pageSize 10 and 25 rows, this returns rows
		// 1–10.
		if(queueEntries.DocumentElement.ChildNodes.Count > 0 && currPage == 0 && pageSize > 0 && pageSize < queueEntries.DocumentElement.ChildNodes.Count)
			return getPagedQueueView(queueEntries, String.Format("/NewDataSet/MI_QUEUE_VIEW[position() > 0 and position() <= {0}]", pageSize));
		
		// A caller's page 3 becomes 2 here, giving positions greater than 20 and up to 30. With 25
		// rows, this returns rows 21–25.
		if(queueEntries.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize < queueEntries.DocumentElement.ChildNodes.Count)
			return getPagedQueueView(queueEntries, 
				String.Format("/NewDataSet/MI_QUEUE_VIEW[position() > {0} and position() <= {1}]", currPage * pageSize, (currPage * pageSize) + pageSize));
		
		// its odd actually that if the pagesize is bigger then the current row count so we just return the whole thing.
		if(queueEntries.DocumentElement.ChildNodes.Count > 0 && currPage > 0 && pageSize > 0 && pageSize > queueEntries.DocumentElement.ChildNodes.Count)
			return queueEntries;

		// Reached for empty views, a pageSize of zero or less, a pageSize at or above the row
		// count, and a caller page below 1. In each of these cases the whole unpaged document is
		// returned.
		return queueEntries;
	}
	
	
	#endregion
	
	[WebMethod(CacheDuration=0, 
	     Description="Returns a filtered, SQL paged view of the DalleMex Request Queue.<br>" +
	     "<b>Remarks:</b> The 'currPage' parameter refering to the current page is an 1 based index, that means that " +
	     "to query for the first page you will pass 1 instead of 0 as used mostly on C# or JavaScript languages.")]
	public XmlDocument GetFilteredQueueView(string requestType, string requestActionType, string filter, string sortColumn, int currPage, int pageSize)
	{
		RequestQueueType rqt = RequestQueueType.AllRequests;
		RequestQueueActionType rqa = RequestQueueActionType.All;
		// The filter text goes into the SearchDefinition. Paging and the XML result are left
		// entirely to this QueueManager.GetQueueView overload.
		SearchDefinition sd = new SearchDefinition(filter);

		switch(requestType)
		{
			case "AllRequests":
				rqt = RequestQueueType.AllRequests;
				break;
			case "PendingCurrent":
				rqt = RequestQueueType.PendingCurrent;
				break;
			case "PendingFuture":
				rqt = RequestQueueType.PendingFuture;
				break;
			case "Completed":
				rqt = RequestQueueType.Completed;
				break;
			case "PublicationErrors":
				rqt = RequestQueueType.PublicationErrors;
				break;
			case "Canceled":
				rqt = RequestQueueType.Canceled;
				break;
			case "PendingOrInProgress":
				rqt = RequestQueueType.PendingOrInProgress;
				break;
		}
		switch(requestActionType)
		{
			case "All":
				rqa = RequestQueueActionType.All;
				break;
			case "Delete":
				rqa = RequestQueueActionType.Delete;
				break;
			case "Publish":
				rqa = RequestQueueActionType.Publish;
				break;
		}
		
		return QueueManager.GetQueueView(rqt, rqa, sd, sortColumn, currPage, pageSize);
	}
	
	/// <summary>
	/// A 60-second cache duration means repeated calls with the same docID can return a response up
	/// to a minute old.
	/// </summary>
	[WebMethod(CacheDuration = 60,
	  Description="Returns the queue information of the given entry.")]
	public XmlDocument GetQueueEntryInformation(string docID)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(QueueManager.GetQueueEntryInformation(docID).Table.DataSet.GetXml());
		return doc;
	}

	[WebMethod(CacheDuration = 60,
	  Description="Returns the Log information of the given entry.")]
	public XmlDocument GetLogInfo(string docID)
	{
		// An empty docID skips the lookup and returns an ERROR document instead.
		if(docID.Length > 0)
		{
			Logs logInfo = LogManager.GetQueueEntryLog(docID);
			// LastExecutionMessage must be read straight after GetQueueEntryLog. An empty message
			// means the lookup succeeded.
			if(LogManager.LastExecutionMessage.Length == 0)
				return logInfo.Xml;
			else		// there was an error getting the log for the current queue entry
				return this.getUserMessage(LogManager.LastExecutionMessage);
		} else {
			return this.getUserMessage("Please provide a valid Document ID.");
		}
	}
	
	[WebMethod(CacheDuration = 0, 
     Description="Deletes physically a row by the given entry document id, used to clean up the Request Queue table in the database.")]
	public bool DeleteQueueEntry(string docID)
	{
		return QueueManager.DeleteQueueEntry(docID);
	}
	
	[WebMethod(CacheDuration = 0,
	 Description="Marks a given entry(s) semicolon separated either as Cancel, Delete or Pending in order for KT to process it accordingly.")]
	public string MarkQueueEntryAs(string keys, string markEntryAs)
	{
		// Values other than Cancel and Delete, including unknown ones, mark entries as Pending.
		RequestQueueMarkEntryAs cde = RequestQueueMarkEntryAs.Pending;
		switch(markEntryAs)
		{
			case "Cancel":
				cde = RequestQueueMarkEntryAs.Cancel;
				break;
			case "Delete":
				cde = RequestQueueMarkEntryAs.Delete;
				break;
			case "Pending":
				cde = RequestQueueMarkEntryAs.Pending;
				break;
		}
		
		// Each semicolon-separated key is marked separately. A trailing semicolon adds an empty
		// key that is passed on as well.
		string[] keyvalues = keys.Split(';');

		foreach(string key in keyvalues)
		{
			QueueManager.MarkQueueEntryAs(key, cde);
		}
		
		// Only the message left after the last MarkQueueEntryAs call is returned.
		return QueueManager.LastExecutionMessage;
	}
	
	[WebMethod(CacheDuration = 0, 
	   Description="Inserts an given QueueEntry again for republishing, this is mainly used when called from within the ContentIndexService web service.")]
	public bool InsertQueueEntry(string docID, bool priority, DateTime pubDate, string pubAction, string audience, bool effective)
	{
		return QueueManager.InsertQueueEntry(docID, priority, pubDate, pubAction, audience, effective);
	}
}
