/*
 * Records the progress of a conversion job in an XML document held by the base queue class: one
 * "format" element per output format under /queueInfo/formats, plus task nodes handled by base
 * helpers. A format is added as "pending". OnFormatStart marks it "inprogress" and stamps the tick
 * count. OnFormatEnd then stores the end ticks, the elapsed ticks and the final status. The task
 * methods forward to base helpers, and only OnTaskStart, OnTaskEnd, OnFinish and Save write the
 * document back through base.save().
 */
using System;
using System.Xml;
using log4net;
using DalleMex.Common;

namespace DalleMex.Common.Transformation
{
    public class HNConversionQueueInfo : HNQueueInfo
    {
        private readonly static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the whole formats element as markup, or an empty formats element when the
        /// document has none.
        /// </summary>
        public virtual string QueueInnerXml
        {
            get
            {
                XmlNode xmlNode = xmlDocument.SelectSingleNode("/queueInfo/formats");
                if (xmlNode == null) return "<formats />";

                return xmlNode.OuterXml;
            }
        }

        /// <summary>
        /// Unlike the folder-only constructors, these two do not create the formats element, so
        /// AddFormat needs it to be present already in the loaded document.
        /// </summary>
        public HNConversionQueueInfo(string folder, string nodeName)
            :
            base(folder, nodeName)
        {
        }

        public HNConversionQueueInfo(string folder, string nodeName, bool loadIfExists)
            :
            base(folder, nodeName, loadIfExists)
        {
        }


        /// <summary>
        /// Uses "task" as the node name and makes sure /queueInfo/formats exists, so that AddFormat
        /// and QueueInnerXml find it.
        /// </summary>
        public HNConversionQueueInfo(string folder)
            :
            base(folder, "task")
        {
            XmlNode xmlFormatsNode = xmlDocument.SelectSingleNode("/queueInfo/formats");
            if (xmlFormatsNode == null)
            {
                xmlFormatsNode = xmlDocument.CreateElement("formats");
                xmlDocument.DocumentElement.AppendChild(xmlFormatsNode);
            }
        }

        /// <summary>
        /// Same as the constructor above, but passes loadIfExists to the base class; the formats
        /// element is created only if the loaded document lacks it.
        /// </summary>
        public HNConversionQueueInfo(string folder, bool loadIfExists)
            :
            base(folder, "task", loadIfExists)
        {
            XmlNode xmlFormatsNode = xmlDocument.SelectSingleNode("/queueInfo/formats");
            if (xmlFormatsNode == null)
            {
                xmlFormatsNode = xmlDocument.CreateElement("formats");
                xmlDocument.DocumentElement.AppendChild(xmlFormatsNode);
            }
        }

        /// <summary>
        /// Appends a new element with empty timing fields and status "pending". Names are not
        /// checked for duplicates, and later lookups by name only ever touch the first match.
        /// </summary>
        public void AddFormat(string formatName)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("Adding format node '{0}'", formatName);

            XmlNode xmlNode = xmlDocument.CreateElement("format");
            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("name"));
            xmlNode.Attributes["name"].Value = formatName;

            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("startTicks"));
            xmlNode.Attributes["startTicks"].Value = "";

            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("endTicks"));
            xmlNode.Attributes["endTicks"].Value = "";

            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("ticks"));
            xmlNode.Attributes["ticks"].Value = "";

            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("status"));
            xmlNode.Attributes["status"].Value = "pending";

            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("message"));
            xmlNode.Attributes["message"].Value = "";

            // Expects the formats element to exist; the folder-only constructors create it.
            XmlNode xmlFormatsNode = xmlDocument.SelectSingleNode("/queueInfo/formats");
            xmlFormatsNode.AppendChild(xmlNode);
        }

        /// <summary>
        /// An unknown format name is silently ignored. The start time is stored as the raw
        /// Environment.TickCount value, in milliseconds since system start.
        /// </summary>
        public void OnFormatStart(string formatName)
        {
            XmlNode xmlFormatNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/formats/format[@name='{0}']", formatName));
            if (xmlFormatNode == null)
                return;

            xmlFormatNode.Attributes["startTicks"].Value = Environment.TickCount.ToString();
            xmlFormatNode.Attributes["status"].Value = "inprogress";
        }

        /// <summary>
        /// Acts only on a format whose status is still "inprogress", so a second call, or a call
        /// without OnFormatStart, changes nothing.
        /// </summary>
        public void OnFormatEnd(string formatName, string status, string message)
        {
            XmlNode xmlFormatNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/formats/format[@name='{0}']", formatName));
            if (xmlFormatNode == null)
                return;

            if (xmlFormatNode.Attributes["status"].Value != "inprogress")
                return;

            int tickNow = Environment.TickCount;
            int tickStart = 0;
            // If startTicks cannot be parsed, the start is taken as now and the elapsed ticks come
            // out as 0.
            try
            {
                tickStart = int.Parse(xmlFormatNode.Attributes["startTicks"].Value);
            }
            catch
            {
                tickStart = tickNow;
            }

            xmlFormatNode.Attributes["endTicks"].Value = tickNow.ToString();
            // Example: startTicks 1000 and tickNow 1500 give endTicks 1500 and ticks 500.
            xmlFormatNode.Attributes["ticks"].Value = (tickNow - tickStart).ToString();
            xmlFormatNode.Attributes["status"].Value = status;

            // A null or empty message keeps any message already stored.
            if (!string.IsNullOrEmpty(message))
                xmlFormatNode.Attributes["message"].Value = message;
        }

        /// <summary>
        /// Sets the status without touching the timing fields. Moving a format out of "inprogress"
        /// this way makes a later OnFormatEnd for it do nothing.
        /// </summary>
        public void ChangeFormatStatus(string formatName, string status)
        {
            XmlNode xmlFormatNode = xmlDocument.SelectSingleNode(string.Format("/queueInfo/formats/format[@name='{0}']", formatName));
            if (xmlFormatNode == null)
                return;

            xmlFormatNode.Attributes["status"].Value = status;
        }
        /// <summary>
        /// The formats string is stored verbatim as an attribute on the new task node.
        /// </summary>
        public virtual void AddTask(string taskName, string parentTaskName, string formats)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("Adding node '{0}' on parent node '{1}'", taskName, parentTaskName);

            XmlNode xmlNode = addNode(taskName, parentTaskName);
            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("formats"));
            xmlNode.Attributes["formats"].Value = formats;

            if (log.IsDebugEnabled)
                log.DebugFormat("queue info xml [{0}]", xmlDocument.OuterXml);
        }

        public virtual void RemoveTask(string taskName)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("Removing node '{0}'", taskName);

            removeNode(taskName);

            if (log.IsDebugEnabled)
                log.DebugFormat("queue info xml [{0}]", xmlDocument.OuterXml);
        }

        public virtual void SetAttribute(string nodeName, string attributeName, string attributeValue)
        {
            setAttribute(nodeName, attributeName, attributeValue);
        }
        public virtual string GetMessage(string nodeName)
        {
            return getAttribute(nodeName, "message");
        }
        public virtual bool IsTaskPending(string nodeName)
        {
            return getStatusOfNode(nodeName) == "pending";
        }
        public virtual bool IsTaskCompleted(string nodeName)
        {
            return getStatusOfNode(nodeName) == "completed";
        }
        public virtual bool IsTaskFailed(string nodeName)
        {
            return getStatusOfNode(nodeName) == "failed";
        }
        /// <summary>
        /// The start and end events are saved at once. The info, completed, failed and requeue
        /// events change only the in-memory document until Save or OnFinish is called.
        /// </summary>
        public virtual void OnTaskStart(string nodeName, int tickCount)
        {
            onNodeStart(nodeName, tickCount);
            base.save();
        }
        public virtual void OnTaskEnd(string nodeName, int tickCount)
        {
            onNodeEnd(nodeName, tickCount);
            base.save();
        }
        public virtual void OnTaskInfo(string nodeName, string message)
        {
            onNodeInfo(nodeName, message);
        }
        public virtual void OnTaskCompleted(string nodeName, string message)
        {
            onNodeCompleted(nodeName, message);
        }
        public virtual void OnTaskFailed(string nodeName, string message)
        {
            onNodeFailed(nodeName, message);
        }
        public virtual void OnTaskRequeue(string nodeName, string message)
        {
            onNodeRequeue(nodeName, message);
        }
        /// <summary>
        /// The message goes into "info", not "message", so GetMessage does not return it.
        /// </summary>
        public virtual void OnTaskSkipped(string nodeName, string message)
        {
            setAttribute(nodeName, "status", "skipped");
            setAttribute(nodeName, "info", message);
        }

        public virtual void OnFinish()
        {
            onFinish();
            base.save();
        }

        /// <summary>
        /// Public entry point for writing the document after the calls that do not save by
        /// themselves.
        /// </summary>
        public void Save()
        {
            base.save();
        }
    }
}
