/*
 * Tracks the per-file progress of a compound conversion request in the XML document held by the
 * base class, and mirrors every change to the queue. The constructors make sure the root has Files
 * and formats children. AddFile appends a pending File element. OnFileStart, OnFileEnd and
 * ChangeFileStatus find a File by its Index attribute, update its attributes, and push the outer
 * XML of the whole Files element to the queue, keyed by the folder's last path segment. After each
 * push, the queue's stored XML is read back only for debug logging.
 */
using DalleMex.Common.Transformation;
using log4net;
using System;
using System.Reflection;
using System.Xml;
using System.IO;

namespace DalleMex.Conversion {
    public class HNCompoundQueueInfo : DalleMex.Common.Transformation.HNConversionQueueInfo {
        /// <summary>Our local log4net instance</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Receives every update made by the methods below; it is set only in the constructors.
        /// </summary>
        private HNQueue queue;
        /// <summary>
        /// Last path segment of the folder, for example "job42" for "C:\q\job42". It is the key
        /// passed to ChangeRequestInnerXml and GetRequestStatus.
        /// </summary>
        private String folderName;
        /// <summary>
        /// Returns the outer xml of the Files node
        /// </summary>
        public override String QueueInnerXml {
            get {
                // Returns an empty string when no Files node exists, although both constructors
                // create one.
                XmlNode filesNode = xmlDocument.SelectSingleNode("/queueInfo/Files");
                if (filesNode == null) {
                    return "";
                }
                return filesNode.OuterXml;
            }
        }
        
        /// <summary>Initializes a new instance of the HNCompoundQueueInfo class</summary>
        /// <param name="queue">Queue</param>
        /// <param name="folder">Folder in which this queue resides</param>
        public HNCompoundQueueInfo(HNQueue queue, String folder):base(folder, "tasks") {
            this.queue = queue;
            this.folderName = Path.GetFileName(folder);
            // Creating Files here matters because AddFile appends to it without checking for null.
            // Creating formats here lets later code find both nodes at fixed paths.
            XmlNode filesNode = xmlDocument.SelectSingleNode("/queueInfo/Files");
            if (filesNode == null) {
                filesNode = xmlDocument.CreateElement("Files");
                xmlDocument.DocumentElement.AppendChild(filesNode);
            }
            XmlNode formats = xmlDocument.SelectSingleNode("/queueInfo/formats");
            if (formats == null) {
                formats = xmlDocument.CreateElement("formats");
                xmlDocument.DocumentElement.AppendChild(formats);
            }
        }
        /// <summary>Initializes a new instance of the HNCompoundQueueInfo class, and loads any data</summary>
        /// <param name="queue">Queue</param>
        /// <param name="folder">Folder in which this queue resides</param>
        /// <param name="loadIfExists">Whether parsing of the information.xml file should be done if it exists</param>
        public HNCompoundQueueInfo(HNQueue queue, String folder, bool loadIfExists):base(folder, "tasks", loadIfExists) {
            this.queue = queue;
            this.folderName = Path.GetFileName(folder);
            // The same structure is ensured after the base class has optionally loaded existing
            // data, so a loaded document lacking these nodes still gets them.
            XmlNode filesNode = xmlDocument.SelectSingleNode("/queueInfo/Files");
            if (filesNode == null) {
                filesNode = xmlDocument.CreateElement("Files");
                xmlDocument.DocumentElement.AppendChild(filesNode);
            }
            XmlNode formats = xmlDocument.SelectSingleNode("/queueInfo/formats");
            if (formats == null) {
                formats = xmlDocument.CreateElement("formats");
                xmlDocument.DocumentElement.AppendChild(formats);
            }
        }
        /// <summary>
        /// The index becomes the Index attribute that the other methods search on. If two files
        /// share an index, the lookups return only the first match, so the later file is never
        /// updated.
        /// </summary>
        public void AddFile(String fileName, int index) {
            if (log.IsDebugEnabled) {
                log.DebugFormat("Adding file node '{0}'", fileName);
            }
            XmlNode fileNode = xmlDocument.CreateElement("File");
            fileNode.Attributes.Append(xmlDocument.CreateAttribute("Name"));
            fileNode.Attributes["Name"].Value = fileName;
            fileNode.Attributes.Append(xmlDocument.CreateAttribute("Index"));
            fileNode.Attributes["Index"].Value = index.ToString();
            fileNode.Attributes.Append(xmlDocument.CreateAttribute("startTicks"));
            // Timing attributes start empty and are filled by OnFileStart and OnFileEnd.
            fileNode.Attributes["startTicks"].Value = "";
            fileNode.Attributes.Append(xmlDocument.CreateAttribute("endTicks"));
            fileNode.Attributes["endTicks"].Value = "";
            fileNode.Attributes.Append(xmlDocument.CreateAttribute("ticks"));
            fileNode.Attributes["ticks"].Value = "";
            fileNode.Attributes.Append(xmlDocument.CreateAttribute("status"));
            fileNode.Attributes["status"].Value = "pending";
            fileNode.Attributes.Append(xmlDocument.CreateAttribute("message"));
            fileNode.Attributes["message"].Value = "";
            XmlNode filesNode = xmlDocument.SelectSingleNode("/queueInfo/Files");
            filesNode.AppendChild( fileNode);
            log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, filesNode.OuterXml);
            // Sends the whole Files element rather than the new node, so the queue's copy is
            // replaced by the full current list each time.
            queue.ChangeRequestInnerXml(folderName, filesNode.OuterXml);
            // The read-back exists only for the log. Any exception from it is swallowed so that
            // the status update itself is not interrupted.
            try {
                log.DebugFormat("Queue inner xml of '{0}': [{1}]", folderName, queue.GetRequestStatus(folderName).InnerXml);
            } catch (Exception e) {
                log.DebugFormat("Oops '{0}': [{1}]", folderName, e.Message);

            }
        }
        public void OnFileStart(int index) {
            // Index is matched as text, which lines up with the int-to-string form written by
            // AddFile. An unknown index makes the method return silently.
            XmlNode f = xmlDocument.SelectSingleNode(string.Format("/queueInfo/Files/File[@Index='{0}']", index));
            if (f == null) return;
            // Environment.TickCount counts milliseconds as an int and can wrap to negative values.
            f.Attributes["startTicks"].Value = Environment.TickCount.ToString();
            f.Attributes["status"].Value = "inprogress";
            log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, f.ParentNode.OuterXml);
            queue.ChangeRequestInnerXml(folderName, f.ParentNode.OuterXml);
            try {
                log.DebugFormat("Queue inner xml of '{0}': [{1}]", folderName, queue.GetRequestStatus(folderName).InnerXml);
            } catch (Exception e) {
                log.DebugFormat("Oops '{0}': [{1}]", folderName, e.Message);

            }
        }
        public void OnFileEnd(int index, String status, String message) {
            XmlNode f = xmlDocument.SelectSingleNode(string.Format("/queueInfo/Files/File[@Index='{0}']", index));
            if (f == null) return;
            // Only an entry currently marked inprogress can be ended, so a file never started or
            // already ended is left unchanged.
            if (f.Attributes["status"].Value != "inprogress") return;
            int endTicks = Environment.TickCount;
            int startTicks = 0;
            // If startTicks is empty or unparsable, it falls back to the end time, giving a
            // duration of 0. Otherwise, for example, a start of 1000 and an end of 1750 store
            // ticks as 750.
            try {
                startTicks = int.Parse(f.Attributes["startTicks"].Value);
            } catch {
                startTicks = endTicks;
            }
            f.Attributes["endTicks"].Value = endTicks.ToString();
            f.Attributes["ticks"].Value = (endTicks-startTicks).ToString();
            f.Attributes["status"].Value = status;
            // A null or empty message keeps whatever message was stored before.
            if (!String.IsNullOrEmpty(message))
                f.Attributes["message"].Value = message;
            log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, f.ParentNode.OuterXml);
            queue.ChangeRequestInnerXml(folderName, f.ParentNode.OuterXml);
            try {
                log.DebugFormat("Queue inner xml of '{0}': [{1}]", folderName, queue.GetRequestStatus(folderName).InnerXml);
            } catch (Exception e) {
                log.DebugFormat("Oops '{0}': [{1}]", folderName, e.Message);

            }
        }
        /// <summary>
        /// Sets status alone, without touching the timing attributes. Setting "inprogress" this way
        /// lets OnFileEnd proceed with an empty startTicks, which records ticks as 0.
        /// </summary>
        public void ChangeFileStatus(int index, String status) {
            XmlNode f = xmlDocument.SelectSingleNode(string.Format("/queueInfo/Files/File[@Index='{0}']", index));
            if (f == null) return;
            f.Attributes["status"].Value = status;
            log.DebugFormat("Changing queue inner xml of '{0}' [{1}]", folderName, f.ParentNode.OuterXml);
            queue.ChangeRequestInnerXml(folderName, f.ParentNode.OuterXml);
            try {
                log.DebugFormat("Queue inner xml of '{0}': [{1}]", folderName, queue.GetRequestStatus(folderName).InnerXml);
            } catch (Exception e) {
                log.DebugFormat("Oops '{0}': [{1}]", folderName, e.Message);

            }
        }
    }
}
