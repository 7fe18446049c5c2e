/*
 * Keeps the state of one output queue entry in the inherited xmlDocument. The root element carries
 * attributes for conversion status, master index status and publish mode. A formats element holds
 * one format node per output format, each with its own status and conversion timing, and publisher
 * nodes hold try children that record each publish attempt. The constructor fills in any missing
 * defaults; callers then add formats and publishers, add a try, bracket it with OnTryStart and
 * OnTryEnd, and query the aggregate properties. Only some methods call save themselves, and
 * changes made by the rest stay unsaved until Save is called.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Globalization;
using System.Security.Cryptography;
using log4net;
using log4net.Config;
using DalleMex.Common;
using DalleMex.Common.Transformation;

namespace DalleMex.Transformation
{
	public class HNOutputQueueInfo : HNQueueInfo
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The base constructor runs first and supplies xmlDocument, whose root element must exist
		/// here. Each default is written only when its attribute is missing, so values already
		/// present in a reloaded document are kept. Creating the formats element now lets AddFormat
		/// append to it without a null check. Nothing is saved here.
		/// </summary>
		public HNOutputQueueInfo(string folder) : base(folder, "publisher", true)
		{
			if (xmlDocument.DocumentElement.Attributes["conversionStatus"] == null)
			{
				xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("conversionStatus"));
				xmlDocument.DocumentElement.Attributes["conversionStatus"].Value = "pending";
			}
			if (xmlDocument.DocumentElement.Attributes["masterIndexStatus"] == null)
			{
				xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("masterIndexStatus"));
				xmlDocument.DocumentElement.Attributes["masterIndexStatus"].Value = "pending";
			}
			if (xmlDocument.DocumentElement.Attributes["publishMode"] == null)
			{
				xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("publishMode"));
				xmlDocument.DocumentElement.Attributes["publishMode"].Value = "publish";
			}
			XmlNode formatsNode = xmlDocument.SelectSingleNode("/queueInfo/formats");
			if (formatsNode == null)
			{
				formatsNode = xmlDocument.CreateElement("formats");
				xmlDocument.DocumentElement.AppendChild(formatsNode);
			}
		}

		public void OnConversionFailed()
		{
			xmlDocument.DocumentElement.Attributes["conversionStatus"].Value = "failed";
		}

		public void OnConversionCompleted()
		{
			xmlDocument.DocumentElement.Attributes["conversionStatus"].Value = "completed";
		}

		public bool IsConversionCompleted()
		{
			return xmlDocument.DocumentElement.Attributes["conversionStatus"].Value == "completed";
		}

		/// <summary>
		/// Pending, or any other value, counts as not finished, while IsConversionCompleted is true
		/// only for completed.
		/// </summary>
		public bool IsConversionFinished()
		{
			string conversionStatus = xmlDocument.DocumentElement.Attributes["conversionStatus"].Value;
			return conversionStatus == "completed" || conversionStatus == "failed";
		}

		/// <summary>
		/// Reads true only for the value retry. The setter acts on true alone and saves at once;
		/// assigning false changes nothing, and the status returns to pending only through
		/// OnStartRerunningMasterIndexUpdate.
		/// </summary>
		public bool HasToRetryMasterIndexUpdate
		{
			get
			{
				return xmlDocument.DocumentElement.Attributes["masterIndexStatus"].Value == "retry";
			}
			set
			{
				if (value)
				{
					xmlDocument.DocumentElement.Attributes["masterIndexStatus"].Value = "retry";
					save();
				}
			}
		}

		public void OnStartRerunningMasterIndexUpdate()
		{
			xmlDocument.DocumentElement.Attributes["masterIndexStatus"].Value = "pending";
			save();
		}

		public void SetPublishTopicsMode()
		{
			xmlDocument.DocumentElement.Attributes["publishMode"].Value = "publishtopics";
			save();
		}

		public bool IsPublishTopicsMode()
		{
			return xmlDocument.DocumentElement.Attributes["publishMode"].Value == "publishtopics";
		}

		public string GetConversionStatus()
		{
			return xmlDocument.DocumentElement.Attributes["conversionStatus"].Value;
		}

		/// <summary>
		/// Appends a new format node without checking for an existing one of the same name. The
		/// name-based lookups below use SelectSingleNode, so they see only the first node with a
		/// given name. Nothing is saved.
		/// </summary>
		public void AddFormat(string formatName)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Adding format node '{0}'", formatName);
			}

			XmlNode formatNode = xmlDocument.CreateElement("format");
			
			formatNode.Attributes.Append(xmlDocument.CreateAttribute("name"));
			formatNode.Attributes["name"].Value = formatName;

			formatNode.Attributes.Append(xmlDocument.CreateAttribute("status"));
			formatNode.Attributes["status"].Value = "pending";

			formatNode.Attributes.Append(xmlDocument.CreateAttribute("conversionStatus"));
			formatNode.Attributes["conversionStatus"].Value = "pending";

			formatNode.Attributes.Append(xmlDocument.CreateAttribute("conversionTicks"));
			// The empty value marks the timing as unset, which makes the first
			// ChangeFormatConversionStatus call write even if the status it passes is still
			// pending.
			formatNode.Attributes["conversionTicks"].Value = "";

			XmlNode formatsNode = xmlDocument.SelectSingleNode("/queueInfo/formats");
			formatsNode.AppendChild(formatNode);
		}

		/// <summary>
		/// Returns an empty string, not null, when no format has this name.
		/// </summary>
		public string GetFormatStatus(string formatName)
		{
			XmlNode statusNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/formats/format[@name='{0}']/@status", formatName));
			if (statusNode == null)
			{
				return "";
			}
			return statusNode.Value;
		}

		public void ChangeFormatStatus(string formatName, string status)
		{
			XmlNode formatNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/formats/format[@name='{0}']", formatName));
			if (formatNode == null)
			{
				return;
			}
			formatNode.Attributes["status"].Value = status;
		}

		/// <summary>
		/// Moves every format whose status is inprogress to the given status in one pass; formats
		/// in other states are left alone.
		/// </summary>
		public void ChangeInProgressFormatStatus(string status)
		{
			XmlNodeList inProgressformatNodes = xmlDocument.SelectNodes(string.Format("/queueInfo/formats/format[@status='{0}']", "inprogress"));
			int inProgressFormatCount = inProgressformatNodes.Count;
			for (int i = 0; i < inProgressFormatCount; i++)
			{
				inProgressformatNodes[i].Attributes["status"].Value = status;
			}
		}

		public void ChangeFormatConversionStatus(string formatName, string status, string ticks)
		{
			XmlNode formatNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/formats/format[@name='{0}']", formatName));
			if (formatNode == null)
			{
				return;
			}
			// The write happens only when the status changes or no timing has been stored yet, so
			// a later call with the same status keeps the first timing. After (completed, 1200), a
			// call with (completed, 1500) still leaves 1200. A null or empty ticks argument is
			// stored as 0.
			if (formatNode.Attributes["conversionStatus"].Value != status || string.IsNullOrEmpty(formatNode.Attributes["conversionTicks"].Value))
			{
				formatNode.Attributes["conversionStatus"].Value = status;
				formatNode.Attributes["conversionTicks"].Value = string.IsNullOrEmpty(ticks) ? "0" : ticks;
			}
		}

		public string GetFormatConversionStatus(string formatName)
		{
			XmlNode conversionStatusNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/formats/format[@name='{0}']", formatName));
			if (conversionStatusNode == null)
			{
				return "";
			}
			return conversionStatusNode.Attributes["conversionStatus"].Value;
		}

		public int GetFormatConversionTicks(string formatName)
		{
			// A missing format yields 0, and so does an empty or non-numeric conversionTicks
			// value, since the parse exception is caught and ignored; an unset timing thus reads
			// the same as a zero one.
			try
			{
				XmlNode conversionTicksNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/formats/format[@name='{0}']", formatName));
				if (conversionTicksNode == null)
				{
					return 0;
				}
				return int.Parse(conversionTicksNode.Attributes["conversionTicks"].Value);
			}
			catch
			{
			}
			return 0;
		}

		public bool HasFormats
		{
			get
			{
				XmlNode formatsNode = xmlDocument.SelectSingleNode("/queueInfo/formats/format");
				return formatsNode != null;
			}
		}

		public bool HasPendingFormats
		{
			get
			{
				// Only status pending counts; formats in progress do not make this true.
				XmlNode formatsNode = xmlDocument.SelectSingleNode("/queueInfo/formats/format[@status='pending']");
				return formatsNode != null;
			}
		}

		/// <summary>
		/// Any status other than pending or inprogress counts as finished, including completed,
		/// failed or an empty value. An unknown format name gives false.
		/// </summary>
		public bool IsFormatFinished(string formatName)
		{
			XmlNode statusNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/formats/format[@name='{0}']/@status", formatName));
			if (statusNode == null)
			{
				return false;
			}
			else
			{
				if (statusNode.Value == "pending")
				{
					return false;
				}
				else if (statusNode.Value == "inprogress")
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		public void AddPublisher(string publisherName, string databaseName)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Adding publisher node '{0}' for database '{1}'", publisherName, databaseName);
			}

			// addNode and its null argument come from the base class; the database attribute is
			// added to whatever node it returns.
			XmlNode publisherNode = addNode(publisherName, null);
			publisherNode.Attributes.Append(xmlDocument.CreateAttribute("database"));
			publisherNode.Attributes["database"].Value = databaseName;

			if (log.IsDebugEnabled)
			{
				log.DebugFormat("queue info xml [{0}]", xmlDocument.OuterXml);
			}
		}

		/// <summary>
		/// Unlike the format getters, this returns null rather than an empty string when the
		/// publisher or its status is missing.
		/// </summary>
		public string GetPublisherStatus(string publisherName)
		{
			XmlNode statusNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/publisher[@name='{0}']/@status", publisherName));
			if (statusNode == null)
			{
				return null;
			}
			return statusNode.Value;
		}

		public bool HasPublishers
		{
			get
			{
				XmlNode publisherNode = xmlDocument.SelectSingleNode("/queueInfo/publisher");
				return publisherNode != null;
			}
		}

		public bool HasPendingPublishers
		{
			get
			{
				// SelectSingleNode returns the first match in document order, so only the last try
				// of the first publisher that has any tries is checked. With publisher A's last
				// try completed and B's last try pending, this gives false. The two properties
				// below instead test the status inside the XPath, so they match any publisher.
				XmlNode lastTryNode = xmlDocument.SelectSingleNode("/queueInfo/publisher/try[position()=last()]");
				if (lastTryNode == null || lastTryNode.Attributes["status"] == null)
				{
					return false;
				}
				string status = lastTryNode.Attributes["status"].Value;
				return status == "pending" || status == "retry";
			}
		}


		public bool HasCompletedPublishers
		{
			get
			{
				// Any publisher whose last try has this status counts.
				XmlNode lastTryNode = xmlDocument.SelectSingleNode("/queueInfo/publisher/try[position()=last()][@status='completed']");
				return lastTryNode != null;
			}
		}

		public bool HasFailedPublishers
		{
			get
			{
				// Any publisher whose last try has this status counts.
				XmlNode lastTryNode = xmlDocument.SelectSingleNode("/queueInfo/publisher/try[position()=last()][@status='failed']");
				return lastTryNode != null;
			}
		}

		public virtual void OnPublisherCompleted(string publisherName, string message)
		{
			onNodeCompleted(publisherName, message);
		}

		public virtual void OnPublisherFailed(string publisherName, string message)
		{
			onNodeFailed(publisherName, message);
		}

		public virtual void OnPublisherRetry(string publisherName, string message)
		{
			// Completed and failed go through onNodeCompleted and onNodeFailed, but a retry sets
			// status and info directly through setAttribute. None of these three methods calls
			// save.
			setAttribute(publisherName, "status", "retry");
			setAttribute(publisherName, "info", message);
		}

		public void AddTry(string publisherName, DateTime startDate)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Adding try node for publisher node '{0}'", publisherName);
			}

			// The publisher must already exist, since publisherNode is dereferenced without a null
			// check.
			XmlNode publisherNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/publisher[@name='{0}']", publisherName));

			XmlNode tryNode = xmlDocument.CreateElement("try");
			tryNode.Attributes.Append(xmlDocument.CreateAttribute("index"));
			// The index counts every child node of the publisher, not only try elements, plus one:
			// with two tries already present, the new try gets index 3.
			tryNode.Attributes["index"].Value = (publisherNode.ChildNodes.Count + 1).ToString();
			tryNode.Attributes.Append(xmlDocument.CreateAttribute("startTicks"));
			tryNode.Attributes["startTicks"].Value = "";
			tryNode.Attributes.Append(xmlDocument.CreateAttribute("endTicks"));
			tryNode.Attributes["endTicks"].Value = "";
			tryNode.Attributes.Append(xmlDocument.CreateAttribute("ticks"));
			tryNode.Attributes["ticks"].Value = "";
			tryNode.Attributes.Append(xmlDocument.CreateAttribute("status"));
			tryNode.Attributes["status"].Value = "pending";
			tryNode.Attributes.Append(xmlDocument.CreateAttribute("startDate"));
			// This format matches the one HasPendingTryStartDateReached parses, so the two must
			// change together.
			tryNode.Attributes["startDate"].Value = startDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
			publisherNode.AppendChild(tryNode);

			if (log.IsDebugEnabled)
			{
				log.DebugFormat("queue info xml [{0}]", xmlDocument.OuterXml);
			}
		}

		public void ResetAllTries()
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("Resetting try nodes for all publishers");
			}

			// The descendant step picks up try elements at any depth under a publisher. Timings
			// are cleared and status is reset to pending, while index and startDate are kept, so
			// every try becomes runnable again. Nothing is saved.
			XmlNodeList tryNodes = xmlDocument.SelectNodes("/queueInfo/publisher//try");
			int tryNodeCount = tryNodes.Count;
			for (int i = 0; i < tryNodeCount; i++)
			{
				tryNodes[i].Attributes["startTicks"].Value = "";
				tryNodes[i].Attributes["endTicks"].Value = "";
				tryNodes[i].Attributes["ticks"].Value = "";
				tryNodes[i].Attributes["status"].Value = "pending";
			}

			if (log.IsDebugEnabled)
			{
				log.DebugFormat("queue info xml [{0}]", xmlDocument.OuterXml);
			}
		}

		public bool HasPendingTries
		{
			get
			{
				// Matches only try elements directly under a publisher, unlike the descendant
				// search in ResetAllTries.
				XmlNode tryNode = xmlDocument.SelectSingleNode("/queueInfo/publisher/try[@status='pending']");
				return tryNode != null;
			}
		}

		/// <summary>
		/// Looks at the first pending try of the named publisher and reports whether its startDate
		/// is not later than the current local time. No pending try gives false.
		/// </summary>
		public bool HasPendingTryStartDateReached(string publisherName)
		{
			XmlNode tryNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/publisher[@name='{0}']/try[@status='pending']", publisherName));
			if (tryNode == null)
			{
				return false;
			}

			DateTime dt = DateTime.Now;
			try
			{
				// If startDate is missing or not in the expected format, dt keeps the earlier
				// DateTime.Now and the try counts as due.
				dt = DateTime.ParseExact(tryNode.Attributes["startDate"].Value, "yyyy-MM-dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo);
			}
			catch
			{
			}
			// Adding one tick lets a start date equal to the current instant pass the strict
			// comparison. A start of 10:00:00.000 checked at 09:59:59.500 returns false.
			DateTime n = DateTime.Now.AddTicks(1);
			return (dt.Ticks < n.Ticks);
		}

		public int PendingTryIndex(string publisherName)
		{
			// This returns the index of the publisher's pending try, the one about to run. It
			// returns 0 when the publisher has none.
			XmlNode tryIndexNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/publisher[@name='{0}']/try[@status='pending']/@index", publisherName));
			if (tryIndexNode == null)
			{
				return 0;
			}
			// AddTry always writes a number here, but a non-numeric index would make int.Parse
			// throw.
			return int.Parse(tryIndexNode.Value);
		}

		public void OnTryStart(string publisherName)
		{
			// The last try is used whatever its status, so OnTryStart and OnTryEnd assume the try
			// being run is the one AddTry appended last.
			XmlNode tryNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/publisher[@name='{0}']/try[position()=last()]", publisherName));
			if (tryNode == null)
			{
				return;
			}
			// Environment.TickCount is milliseconds since system start as an int, so only the
			// difference taken in OnTryEnd carries meaning.
			int ticks = Environment.TickCount;
			tryNode.Attributes["status"].Value = "inprogress";
			tryNode.Attributes["startTicks"].Value = ticks.ToString();
			save();
		}

		public void OnTryEnd(string publisherName, bool completed)
		{
			XmlNode tryNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/publisher[@name='{0}']/try[position()=last()]", publisherName));
			if (tryNode == null)
			{
				return;
			}
			tryNode.Attributes["status"].Value = completed ? "completed" : "failed";

			int endTicks = Environment.TickCount;
			tryNode.Attributes["endTicks"].Value = endTicks.ToString();

			try
			{
				int startTicks = int.Parse(tryNode.Attributes["startTicks"].Value);
				// The ticks attribute ends up holding seconds, not raw ticks: startTicks 5000 and
				// endTicks 7350 give 2.350. If OnTryStart never ran, startTicks is empty, the
				// parse throws and ticks stays empty, while status and endTicks are still saved.
				// The f3 format uses the current culture's decimal separator.
				double seconds = (endTicks - startTicks) / 1000.0;
				tryNode.Attributes["ticks"].Value = seconds.ToString("f3");
			}
			catch
			{
			}

			save();
		}

		/// <summary>
		/// Public entry to the inherited save, for callers that used AddFormat, AddTry,
		/// ResetAllTries or the status changers that do not save on their own.
		/// </summary>
		public void Save()
		{
			save();
		}
	}
}
