using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Xml;
using DalleMex.MasterIndexManager;

namespace MI_Main
{
	[WebService(Namespace="http://www.masterindex.example/MasterIndexWebService/")]
	public class StatusChecker : System.Web.Services.WebService
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		public StatusChecker()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}
		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private XmlDocument getUserMessage(string message)
		{
			XmlDocument xml = new XmlDocument();
			// The message is concatenated unescaped, so text containing markup characters makes
			// LoadXml throw.
			xml.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?>"
						+ "<ERROR>" + message + "</ERROR>");
			return xml;
		}

		/// <summary>
		/// Retrieves the current log information about an document id, which 
		/// contains information about the current queue status and also the 
		/// history. This is detailed and should be used primarily for debugging.
		/// </summary>
		/// <param name="docID">The document ID to check on.</param>
		/// <returns>An XML resultset of the Queue ID log information.</returns>
		[WebMethod(Description="Gets the current log information about an entry in " +
			 "the DalleMex MasterIndex Queue.")]
		public XmlDocument GetLogInfo(string docID)
		{
			// A null docID throws here rather than producing the user message; only the empty
			// string is handled.
			if (docID.Length > 0)
			{
				Logs logs = LogManager.GetQueueEntryLog(docID);

				// LogManager reports failure through LastExecutionMessage instead of an exception,
				// so it must be read straight after the call it describes; an empty string means
				// success.
				if (LogManager.LastExecutionMessage.Length == 0)
				{
					return logs.Xml;
				}
				else
					return getUserMessage(LogManager.LastExecutionMessage);
			} 
			else
				return getUserMessage("Please provide a valid Document ID.");
		}

		/// <param name="docID">The document ID to check on.</param>
		/// <returns>An XML resultset of the Queue ID information.</returns>
		[WebMethod(Description="Get all the relevant information about an entry in " +
			 "the DalleMex MasterIndex Queue, including the current status.")]
		public XmlDocument GetQueueInfo(string docID)
		{
			if (docID.Length > 0)
			{
				SearchDefinition searchParams = new SearchDefinition();
				SearchItem search = new SearchItem("DOC_ID", "=", docID, 
					"VARCHAR", "");
				searchParams.Add(search);
				
				DataView view = QueueManager.GetQueueView(
					RequestQueueType.REQUESTQUEUE, 
					RequestQueueActionType.ALL, searchParams, "");

				if (LogManager.LastExecutionMessage.Length == 0)
				{
					XmlDocument xml = new XmlDocument();
					// These names become the root and row element names in the returned XML, so
					// callers that select on QueueInfo/Info depend on them.
					view.Table.TableName = "Info";
					view.Table.DataSet.DataSetName = "QueueInfo";
					xml.LoadXml(view.Table.DataSet.GetXml());
					return xml;
				}
				else
					return getUserMessage(LogManager.LastExecutionMessage);
			} 
			else
				return getUserMessage("Please provide a valid Document ID.");
		}

		/// <param name="referenceDms">The reference folder path to check on.</param>
		/// <returns>The current status of the most recent matching queue entry.</returns>
		[WebMethod(Description="Get all the relevant information about an entry in " +
			 "the DalleMex MasterIndex Queue, including the current status.")]
		public string GetQueueInfoByReferenceDms(string referenceDms)
		{
			if (referenceDms.Length > 0)
			{
				SearchDefinition searchParams = new SearchDefinition();
				// Both sides are upper-cased so the folder path matches regardless of letter case.
				SearchItem search = new SearchItem("UPPER(REFERENCE_DMS)", "=", referenceDms.ToUpper(), 
					"VARCHAR", "");
				searchParams.Add(search);
				
				DataView view = QueueManager.GetQueueView(
					RequestQueueType.REQUESTQUEUE, 
					RequestQueueActionType.ALL, searchParams, "DISPLAY_PUB_DATE DESC");

				if (LogManager.LastExecutionMessage.Length == 0)
				{
					XmlDocument xml = new XmlDocument();
					xml.LoadXml(view.Table.DataSet.GetXml());
					// An empty result set still yields a root element with no children; that case
					// reports "unknown".
					if (xml.DocumentElement.HasChildNodes)
					{
						// Only the first row is read; any older matching entries are ignored.
						XmlNode statusNode = xml.DocumentElement.FirstChild.SelectSingleNode("STATUS");
						if (statusNode != null)
							return statusNode.InnerText;
						else
							return "unknown";
					}
					else
						return "unknown";
				}
				else
					return LogManager.LastExecutionMessage;
			} 
			else
				return "Please provide a valid Folder Path";
		}

		/// <param name="referenceDms">The reference folder path to check on.</param>
		/// <param name="datetime">The publication date to match.</param>
		/// <returns>The current status of the most recent matching queue entry.</returns>
		[WebMethod(Description="Get all the relevant information about an entry in " +
			 "the DalleMex MasterIndex Queue, including the current status.")]
		public string GetQueueInfoByReferenceDmsAndDateTime(string referenceDms,
			string datetime)
		{
			// Only the folder path is checked for emptiness; an empty date still reaches the
			// query.
			if (referenceDms.Length > 0)
			{
				SearchDefinition searchParams = new SearchDefinition();
				SearchItem search1 = new SearchItem("UPPER(REFERENCE_DMS)", "=", referenceDms.ToUpper(), 
					"VARCHAR", "AND");
				// The date string is passed through unparsed and typed as DATETIME, so its format
				// must be one the query layer accepts.
				SearchItem search2 = new SearchItem("PUB_DATE", "=", datetime, 
					"DATETIME", "");
				searchParams.Add(search1);
				searchParams.Add(search2);
				
				DataView view = QueueManager.GetQueueView(
					RequestQueueType.REQUESTQUEUE, 
					RequestQueueActionType.ALL, searchParams, "DISPLAY_PUB_DATE DESC");

				if (LogManager.LastExecutionMessage.Length == 0)
				{
					XmlDocument xml = new XmlDocument();
					xml.LoadXml(view.Table.DataSet.GetXml());
					if (xml.DocumentElement.HasChildNodes)
					{
						XmlNode statusNode = xml.DocumentElement.FirstChild.SelectSingleNode("STATUS");
						if (statusNode != null)
							return statusNode.InnerText;
						else
							return "unknown";
					}
					else
						return "unknown";
				}
				else
					return LogManager.LastExecutionMessage;
			} 
			else
				return "Please provide a valid Folder Path";
		}

		/// <summary>
		/// Gets the current status of the given document id.
		/// </summary>
		/// <param name="docID">The document ID of interest.</param>
		/// <returns>A string that represents the current status.</returns>
		[WebMethod(Description="Gets the current status of the given document id.")]
		public string GetStatus(string docID)
		{
			XmlDocument xml = GetQueueInfo(docID);

			// GetQueueInfo never returns null in the shown code, so the null check has no effect
			// on the result.
			if (xml != null && xml.DocumentElement.HasChildNodes)
			{
				// The error document from getUserMessage is an ERROR element whose only child is a
				// text node, so FirstChild finds no STATUS child and an empty docID or a lookup
				// failure comes back as "unknown", not as the message.
				XmlNode statusNode = xml.DocumentElement.FirstChild.SelectSingleNode("child::STATUS");
				if (statusNode != null)
					return statusNode.InnerText;
				else
					return "unknown";
			}

			return "unknown";
		}
	}
}
