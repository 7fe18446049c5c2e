/*
 * Keeps per-file progress of a compound-PDF request in an XML queue-info document and mirrors it
 * into the shared queue. The constructors make sure /queueInfo has Files and formats child
 * elements. AddFile appends a pending File entry and OnFileStart marks it inprogress with a start
 * tick. OnFileEnd records end and elapsed ticks, the final status and the message, while
 * ChangeFileStatus overwrites only the status. After each change the whole Files element is sent
 * to the queue under the folder name and read back for debug logging. Entries are found by Index,
 * so with duplicate indexes only the first match is updated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

using log4net;

namespace DalleMex.Conversion.Pdf
{
	public class HNCompoundPdfQueueInfo : DalleMex.Common.Transformation.HNConversionQueueInfo
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private DalleMex.Common.Transformation.HNQueue queue;
		/// <summary>
		/// The last segment of the request folder path, used as the request key in every queue
		/// call.
		/// </summary>
		private string folderName;

		/// <summary>
		/// Returns the Files element including its own tag, or an empty string when it is absent.
		/// </summary>
		public override string QueueInnerXml
		{
			get
			{
				XmlNode filesNode = xmlDocument.SelectSingleNode("/queueInfo/Files");

				if (filesNode == null)
				{
					return "";
				}
				else
				{
					return filesNode.OuterXml;
				}
			}
		}

		/// <summary>
		/// The base constructor builds xmlDocument; the missing child elements are added here so
		/// later /queueInfo/Files lookups find a node.
		/// </summary>
		public HNCompoundPdfQueueInfo(DalleMex.Common.Transformation.HNQueue queue, string folder)
			: base(folder, "tasks")
		{
			this.queue = queue;
			folderName = Path.GetFileName(folder);

			// Create inner nodes and set params
			XmlNode filesNode = xmlDocument.SelectSingleNode("/queueInfo/Files");

			if (filesNode == null)
			{
				filesNode = xmlDocument.CreateElement("Files");
				xmlDocument.DocumentElement.AppendChild(filesNode);
			}

			// Create inner nodes and set params
			XmlNode formatsNode = xmlDocument.SelectSingleNode("/queueInfo/formats");

			if (formatsNode == null)
			{
				formatsNode = xmlDocument.CreateElement("formats");
				xmlDocument.DocumentElement.AppendChild(formatsNode);
			}
		}

		/// <summary>
		/// Same setup as the other constructor, with loadIfExists passed on to the base.
		/// </summary>
		public HNCompoundPdfQueueInfo(DalleMex.Common.Transformation.HNQueue queue, string folder, bool loadIfExists)
			: base(folder, "tasks", loadIfExists)
		{
			this.queue = queue;
			folderName = Path.GetFileName(folder);

			// Create inner nodes and set params
			XmlNode filesNode = xmlDocument.SelectSingleNode("/queueInfo/Files");

			if (filesNode == null)
			{
				filesNode = xmlDocument.CreateElement("Files");
				xmlDocument.DocumentElement.AppendChild(filesNode);
			}

			// Create inner nodes and set params
			XmlNode formatsNode = xmlDocument.SelectSingleNode("/queueInfo/formats");

			if (formatsNode == null)
			{
				formatsNode = xmlDocument.CreateElement("formats");
				xmlDocument.DocumentElement.AppendChild(formatsNode);
			}
		}

		/// <summary>
		/// Each call appends a new entry without checking for an existing one with the same index.
		/// Timings and message start empty and the status starts as "pending". Nothing is saved to
		/// disk here; only the queue copy is updated.
		/// </summary>
		public void AddFile(string fileName, int index)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Adding file node '{0}'", fileName);
			}

			// Create node
			XmlNode fileNode = xmlDocument.CreateElement("File");

			// Create attributes
			fileNode.Attributes.Append(xmlDocument.CreateAttribute("Name"));
			fileNode.Attributes["Name"].Value = fileName;
			fileNode.Attributes.Append(xmlDocument.CreateAttribute("Index"));
			fileNode.Attributes["Index"].Value = index.ToString();
			fileNode.Attributes.Append(xmlDocument.CreateAttribute("startTicks"));
			fileNode.Attributes["startTicks"].Value = "";
			fileNode.Attributes.Append(xmlDocument.CreateAttribute("endTicks"));
			fileNode.Attributes["endTicks"].Value = "";
			fileNode.Attributes.Append(xmlDocument.CreateAttribute("ticks"));
			fileNode.Attributes["ticks"].Value = "";
			fileNode.Attributes.Append(xmlDocument.CreateAttribute("status"));
			fileNode.Attributes["status"].Value = "pending";
			fileNode.Attributes.Append(xmlDocument.CreateAttribute("message"));
			fileNode.Attributes["message"].Value = "";

			// Add node
			XmlNode filesNode = xmlDocument.SelectSingleNode("/queueInfo/Files");

			filesNode.AppendChild(fileNode);

			// The whole Files element, not only the new entry, is sent to the queue each time.
			log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, filesNode.OuterXml);

			queue.ChangeRequestInnerXml(folderName, filesNode.OuterXml);

			// The read-back serves only the debug log; an exception from it is logged and does not
			// reach the caller.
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
		/// An unknown index returns silently. Otherwise the entry is stamped with the current
		/// TickCount as text.
		/// </summary>
		public void OnFileStart(int index)
		{
			// Find node
			XmlNode fileNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/Files/File[@Index='{0}']", index));

			if (fileNode == null)
			{
				return;
			}

			fileNode.Attributes["startTicks"].Value = Environment.TickCount.ToString();
			fileNode.Attributes["status"].Value = "inprogress";

			log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, fileNode.ParentNode.OuterXml);

			queue.ChangeRequestInnerXml(folderName, fileNode.ParentNode.OuterXml);

			try
			{
				log.DebugFormat("Queue inner xml of '{0}': [{1}]", folderName, queue.GetRequestStatus(folderName).InnerXml);
			}
			catch (Exception ex)
			{
				log.DebugFormat("Oops '{0}': [{1}]", folderName, ex.Message);
			}
		}

		public void OnFileEnd(int index, string status, string message)
		{
			// Find node
			XmlNode fileNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/Files/File[@Index='{0}']", index));

			if (fileNode == null)
			{
				return;
			}

			// Only an entry in progress is finished, so calling OnFileEnd twice or without
			// OnFileStart changes nothing.
			if (fileNode.Attributes["status"].Value != "inprogress")
			{
				return;
			}

			int endTicks = Environment.TickCount;
			int startTicks = 0;

			try
			{
				// An empty or unparsable start value falls back to the end tick, giving 0 elapsed
				// ticks. A start of 1000 and an end of 3500 store "2500".
				startTicks = int.Parse(fileNode.Attributes["startTicks"].Value);
			}
			catch
			{
				startTicks = endTicks;
			}

			fileNode.Attributes["endTicks"].Value = endTicks.ToString();
			fileNode.Attributes["ticks"].Value = (endTicks - startTicks).ToString();
			fileNode.Attributes["status"].Value = status;

			// A null or empty message keeps the earlier message text.
			if (!string.IsNullOrEmpty(message))
			{
				fileNode.Attributes["message"].Value = message;
			}

			log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, fileNode.ParentNode.OuterXml);

			queue.ChangeRequestInnerXml(folderName, fileNode.ParentNode.OuterXml);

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
		/// Sets any status with no state check and leaves the timings alone; moving an entry out of
		/// "inprogress" makes a later OnFileEnd ignore it.
		/// </summary>
		public void ChangeFileStatus(int index, string status)
		{
			// Find node
			XmlNode fileNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/Files/File[@Index='{0}']", index));

			if (fileNode == null)
			{
				return;
			}

			fileNode.Attributes["status"].Value = status;

			log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, fileNode.ParentNode.OuterXml);

			queue.ChangeRequestInnerXml(folderName, fileNode.ParentNode.OuterXml);

			try
			{
				log.DebugFormat("Queue inner xml of '{0}': [{1}]", folderName, queue.GetRequestStatus(folderName).InnerXml);
			}
			catch (Exception ex)
			{
				log.DebugFormat("Oops '{0}': [{1}]", folderName, ex.Message);
			}
		}
	}
}
