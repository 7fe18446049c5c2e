/*
 * Tracks the per-file progress of a compound EPUB request in the queue info XML and mirrors it to
 * the queue. The constructors make sure /queueInfo has Files and formats children. AddFile appends
 * a File element per input, and OnFileStart, OnFileEnd and ChangeFileStatus find one by its Index
 * attribute and update its status and timing. After each change the whole Files element is sent to
 * the queue with ChangeRequestInnerXml, and QueueInnerXml returns the same element. Reading the
 * status back from the queue only feeds the debug log, and its errors never reach the caller.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using DalleMex.Common.Transformation;
using log4net;

namespace DalleMex.Conversion.Hypertext
{
	/// <summary>
	///  HNCompoundEPubQueueInfo
	/// </summary>
	public class HNCompoundEPubQueueInfo : HNConversionQueueInfo
	{
		#region " privates "

		private static readonly ILog log =
			LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Queue that receives the Files XML after every change.
		/// </summary>
		private HNQueue queue;
		/// <summary>
		/// Last segment of the request folder path, used as the request key in the queue.
		/// </summary>
		private string folderName;

		#endregion

		#region " constructors "

		/// <summary>
		/// constructor
		/// </summary>
		public HNCompoundEPubQueueInfo(HNQueue queue, string folder) :
			base(folder, "tasks")
		{
			this.queue = queue;
			this.folderName = Path.GetFileName(folder);

			// Creates the Files and formats containers when the loaded document lacks them, so
			// later XPath lookups and appends find a parent.
			XmlNode node = xmlDocument.SelectSingleNode("/queueInfo/Files");
			if (node == null)
			{
				node = xmlDocument.CreateElement("Files");
				xmlDocument.DocumentElement.AppendChild(node);
			}
			node = xmlDocument.SelectSingleNode("/queueInfo/formats");
			if (node == null)
			{
				node = xmlDocument.CreateElement("formats");
				xmlDocument.DocumentElement.AppendChild(node);
			}
		}

		/// <summary>
		/// constructor
		/// </summary>
		public HNCompoundEPubQueueInfo(HNQueue queue, string folder, bool loadIfExists) :
			base(folder, "tasks", loadIfExists)
		{
			this.queue = queue;
			this.folderName = Path.GetFileName(folder);

			// Same setup as the other constructor; loadIfExists is only passed on to the base.
			XmlNode node = xmlDocument.SelectSingleNode("/queueInfo/Files");
			if (node == null)
			{
				node = xmlDocument.CreateElement("Files");
				xmlDocument.DocumentElement.AppendChild(node);
			}
			node = xmlDocument.SelectSingleNode("/queueInfo/formats");
			if (node == null)
			{
				node = xmlDocument.CreateElement("formats");
				xmlDocument.DocumentElement.AppendChild(node);
			}
		}

		#endregion

		#region " publics "

		/// <summary>
		/// AddFile
		/// </summary>
		/// <param name="fileName">Name of the file</param>
		/// <param name="index">index</param>
		public void AddFile(string fileName, int index)
		{
			// Builds a File element with Name and Index, empty timing fields, status "pending" and
			// an empty message. These attributes must exist because the update methods assign to
			// them directly.
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Adding file node '{0}'", fileName);
			}

			XmlNode nodeFile = xmlDocument.CreateElement("File");

			nodeFile.Attributes.Append(xmlDocument.CreateAttribute("Name"));
			nodeFile.Attributes["Name"].Value = fileName;

			nodeFile.Attributes.Append(xmlDocument.CreateAttribute("Index"));
			nodeFile.Attributes["Index"].Value = index.ToString();

			nodeFile.Attributes.Append(xmlDocument.CreateAttribute("startTicks"));
			nodeFile.Attributes["startTicks"].Value = "";

			nodeFile.Attributes.Append(xmlDocument.CreateAttribute("endTicks"));
			nodeFile.Attributes["endTicks"].Value = "";

			nodeFile.Attributes.Append(xmlDocument.CreateAttribute("ticks"));
			nodeFile.Attributes["ticks"].Value = "";

			nodeFile.Attributes.Append(xmlDocument.CreateAttribute("status"));
			nodeFile.Attributes["status"].Value = "pending";

			nodeFile.Attributes.Append(xmlDocument.CreateAttribute("message"));
			nodeFile.Attributes["message"].Value = "";

			// The Files node is there because both constructors create it when missing.
			XmlNode nodeFiles = xmlDocument.SelectSingleNode("/queueInfo/Files");
			nodeFiles.AppendChild(nodeFile);

			log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, nodeFiles.OuterXml);
			// The full Files element, not just the new entry, replaces the request's inner XML in
			// the queue.
			queue.ChangeRequestInnerXml(folderName, nodeFiles.OuterXml);
			// The status is read back only for the debug log; a failure there is logged and
			// ignored.
			try
			{
				log.DebugFormat("Queue inner xml of '{0}': [{1}]", folderName, queue.GetRequestStatus(folderName).InnerXml);
			}
			catch (Exception ex)
			{
				log.DebugFormat("Oops '{0}': [{1}]", folderName, ex.Message);
			}
		}

		/// <summary>
		/// OnFileStart
		/// </summary>
		/// <param name="index">index</param>
		public void OnFileStart(int index)
		{
			// The index is matched as text, so index 3 finds File[@Index='3'] as written by
			// AddFile; an unknown index does nothing.
			XmlNode nodeSource = xmlDocument.SelectSingleNode(String.Format(
				"/queueInfo/Files/File[@Index='{0}']", index));
			if (nodeSource == null)
			{
				return;
			}

			// The start time is the raw Environment.TickCount in milliseconds, stored as text for
			// OnFileEnd.
			nodeSource.Attributes["startTicks"].Value = Environment.TickCount.ToString();
			nodeSource.Attributes["status"].Value = "inprogress";

			log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, nodeSource.ParentNode.OuterXml);
			queue.ChangeRequestInnerXml(folderName, nodeSource.ParentNode.OuterXml);
			try
			{
				log.DebugFormat("Queue inner xml of '{0}': [{1}]", folderName, queue.GetRequestStatus(folderName).InnerXml);
			}
			catch (Exception ex)
			{
				log.DebugFormat("Oops '{0}': [{1}]", folderName, ex.Message);
			}
		}

		/// <summary>
		/// OnFileEnd
		/// </summary>
		/// <param name="index">index</param>
		/// <param name="status">conversion status</param>
		public void OnFileEnd(int index, string status, string message)
		{
			XmlNode nodeSource = xmlDocument.SelectSingleNode(String.Format(
				"/queueInfo/Files/File[@Index='{0}']", index));
			if (nodeSource == null)
			{
				return;
			}

			// Only a file marked "inprogress" by OnFileStart is closed, so an OnFileEnd without a
			// start leaves the entry unchanged.
			if (nodeSource.Attributes["status"].Value != "inprogress")
			{	// 이미 처리가 끝났음
				return;
			}

			// Duration is end ticks minus start ticks, e.g. a start at 1000 and an end at 4500
			// give ticks 3500; an unreadable startTicks falls back to now, giving 0.
			int ticks = Environment.TickCount;
			int startTicks = 0;
			try
			{
				startTicks = int.Parse(nodeSource.Attributes["startTicks"].Value);
			}
			catch
			{
				startTicks = ticks;
			}

			nodeSource.Attributes["endTicks"].Value = ticks.ToString();
			nodeSource.Attributes["ticks"].Value = (ticks - startTicks).ToString();
			nodeSource.Attributes["status"].Value = status;
			// An empty or null message keeps whatever message was stored before.
			if (!String.IsNullOrEmpty(message))
			{
				nodeSource.Attributes["message"].Value = message;
			}

			log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, nodeSource.ParentNode.OuterXml);
			queue.ChangeRequestInnerXml(folderName, nodeSource.ParentNode.OuterXml);
			try
			{
				log.DebugFormat("Queue inner xml of '{0}': [{1}]", folderName, queue.GetRequestStatus(folderName).InnerXml);
			}
			catch (Exception ex)
			{
				log.DebugFormat("Oops '{0}': [{1}]", folderName, ex.Message);
			}
		}

		/// <summary>
		/// ChangeFileStatus
		/// </summary>
		/// <param name="index">index</param>
		/// <param name="status">conversion status</param>
		public void ChangeFileStatus(int index, string status)
		{
			XmlNode nodeSource = xmlDocument.SelectSingleNode(String.Format(
				"/queueInfo/Files/File[@Index='{0}']", index));
			if (nodeSource == null)
			{
				return;
			}

			// Sets the status directly, without the inprogress check or timing that OnFileEnd
			// applies.
			nodeSource.Attributes["status"].Value = status;

			log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, nodeSource.ParentNode.OuterXml);
			queue.ChangeRequestInnerXml(folderName, nodeSource.ParentNode.OuterXml);
			try
			{
				log.DebugFormat("Queue inner xml of '{0}': [{1}]", folderName, queue.GetRequestStatus(folderName).InnerXml);
			}
			catch (Exception ex)
			{
				log.DebugFormat("Oops '{0}': [{1}]", folderName, ex.Message);
			}
		}

		#endregion

		#region " overridings "

		/// <summary>
		/// Outer XML of the Files element, the same text pushed to the queue, or an empty string
		/// when the element is absent.
		/// </summary>
		public override string QueueInnerXml
		{
			get
			{
				XmlNode node = xmlDocument.SelectSingleNode("/queueInfo/Files");
				if (node == null)
				{
					return "";
				}

				return node.OuterXml;
			}
		}

		#endregion
	}
}
