/*
 * Keeps a progress log for a processing queue as an XML document: a queueInfo root holding start
 * ticks and total elapsed seconds, and one element per work item beneath it, which may nest under
 * a named parent item. Subclasses choose the element tag, add items with addNode, move them
 * through their states with the onNode methods, and call save to write hnQueueInfo.xml in the
 * folder; nothing reaches disk before save. Per-item methods find items by their name attribute
 * through XPath, so they act on the first element in document order with that name and silently
 * skip unknown names.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;

namespace DalleMex.Common.Transformation
{
    /// <summary>
    /// String values for queue states; pending, inprogress, completed and failed equal the literals
    /// HNQueueInfo writes, while retry and delete are not written in this file.
    /// </summary>
    public class HNQueueStatus
    {
        public const string Pending = "pending";
        public const string Retry = "retry";
        public const string InProgress = "inprogress";
        public const string Completed = "completed";
        public const string Failed = "failed";
        public const string Delete = "delete";
    }

    public abstract class HNQueueInfo
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
            (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The name is fixed, so each folder holds at most one queue info file; the constructors
        /// and InfoFileExists all combine it with the folder.
        /// </summary>
        public const string SerializedQueueInfoFileName = "hnQueueInfo.xml";

        protected XmlDocument xmlDocument;
        protected string filePath;
        protected string nodeTagName = "node";

        /// <summary>
        /// Stays true unless the three-argument constructor loaded an existing file.
        /// </summary>
        protected bool isNewFile = true;
        public bool IsNewFile { get { return this.isNewFile; } }

        public XmlNode RootNode { get { return this.xmlDocument.DocumentElement; } }

        /// <summary>
        /// An Environment.TickCount value in milliseconds, taken when tracking began or read back
        /// from a loaded file; onFinish measures the total run time from it.
        /// </summary>
        protected int startTicks;

        /// <summary>
        /// Copies fields by reference, so the copy and the source share one XmlDocument and see
        /// each other's edits.
        /// </summary>
        protected HNQueueInfo(HNQueueInfo queueInfo)
        {
            this.xmlDocument = queueInfo.xmlDocument;
            this.filePath    = queueInfo.filePath;
            this.nodeTagName = queueInfo.nodeTagName;
            this.startTicks  = queueInfo.startTicks;
            this.isNewFile   = queueInfo.isNewFile;
        }

        /// <summary>
        /// Always discards any existing file and starts an empty document stamped with the current
        /// tick count; the file is not recreated until save.
        /// </summary>
        protected HNQueueInfo(String folder, string nodeTagName)
        {
            // create new queue info file
            this.filePath = Path.Combine(folder, SerializedQueueInfoFileName);

            if(File.Exists(this.filePath))
                File.Delete(this.filePath);

            this.startTicks  = Environment.TickCount;
            this.xmlDocument = new XmlDocument();
            this.xmlDocument.LoadXml(
                string.Format("<?xml version='1.0'?><queueInfo startTicks='{0}' ticks=''></queueInfo>", this.startTicks));
            this.nodeTagName = nodeTagName;
        }

        /// <summary>
        /// With loadIfExists and an existing file, resumes from that file, keeping its items and
        /// its original startTicks; otherwise acts like the two-argument constructor.
        /// </summary>
        protected HNQueueInfo(String folder, string nodeTagName, bool loadIfExists)
        {
            // create new queue info file
            this.filePath = Path.Combine(folder, SerializedQueueInfoFileName);

            this.xmlDocument = new XmlDocument();
            this.startTicks = System.Environment.TickCount;

            if (loadIfExists && File.Exists(this.filePath))
            {
                try
                {
                    // Read and Delete sharing lets the read proceed while another process has the
                    // file open for writing, as save does.
                    using (FileStream fs = new FileStream(this.filePath, FileMode.Open, FileAccess.Read, 
                        FileShare.ReadWrite | FileShare.Delete))
                    {
                        this.xmlDocument.Load(fs);
                    }

                    // A root without startTicks, or with a non-integer value, throws here and
                    // sends the load to the catch branch and a fresh document.
                    this.startTicks = int.Parse(this.xmlDocument.DocumentElement.Attributes["startTicks"].Value);
                    this.isNewFile  = false;
                } 
                catch(Exception ex)
                { 
                    // An unreadable or malformed file is logged, deleted and replaced by an empty
                    // document, and isNewFile stays true.
                    log.WarnFormat("Failed to load existing queue info file '{0}' [{1}]",
                        this.filePath, ex.Message);

                    if(File.Exists(this.filePath))
                        File.Delete(this.filePath);

                    this.xmlDocument.LoadXml(
                        string.Format("<?xml version='1.0'?><queueInfo startTicks='{0}' ticks=''></queueInfo>", this.startTicks));
                }
            }
            else
            {
                if(File.Exists(this.filePath))
                    File.Delete(this.filePath);

                this.xmlDocument.LoadXml(
                    string.Format("<?xml version='1.0'?><queueInfo startTicks='{0}' ticks=''></queueInfo>", this.startTicks));
            }

            this.nodeTagName = nodeTagName;
        }

        protected virtual XmlNode addNode(String nodeName, string parentNodeName)
        {
            // New items start with empty timing fields, status pending and no message; onNodeStart
            // and onNodeEnd fill in the timings later.
            XmlNode node = this.xmlDocument.CreateElement(this.nodeTagName);

            node.Attributes.Append(this.xmlDocument.CreateAttribute("name"));
            node.Attributes["name"].Value = nodeName;

            node.Attributes.Append(this.xmlDocument.CreateAttribute("startTicks"));
            node.Attributes["startTicks"].Value = "";

            node.Attributes.Append(this.xmlDocument.CreateAttribute("endTicks"));
            node.Attributes["endTicks"].Value = "";

            node.Attributes.Append(this.xmlDocument.CreateAttribute("ticks"));
            node.Attributes["ticks"].Value = "";

            node.Attributes.Append(this.xmlDocument.CreateAttribute("status"));
            node.Attributes["status"].Value = "pending";

            node.Attributes.Append(this.xmlDocument.CreateAttribute("message"));
            node.Attributes["message"].Value = "";

            XmlNode nd;

            // An empty parent name appends to the root; otherwise the item goes under the first
            // element whose name matches, which builds a nested tree.
            if(string.IsNullOrEmpty(parentNodeName))
                nd = this.xmlDocument.DocumentElement;
            else
                nd = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]", 
                    this.nodeTagName, xpathLiteral(parentNodeName)));

            nd.AppendChild(node);

            return node;
        }

        protected virtual void removeNode(String nodeName)
        {
            // Removes the element together with any nested children; an unknown name is ignored.
            XmlNode nd = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]",
                this.nodeTagName, xpathLiteral(nodeName)));

            if(nd == null)
                return;

            nd.ParentNode.RemoveChild(nd);
        }

        protected virtual void setAttribute(string nodeName, string attributeName, string attributeValue)
        {
            XmlNode nd;

            // A null or empty nodeName addresses the root, so root attributes such as ticks can be
            // set too.
            if(string.IsNullOrEmpty(nodeName))
                nd = this.xmlDocument.DocumentElement;
            else
                nd = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]",
                    this.nodeTagName, xpathLiteral(nodeName)));

            if(nd == null)
                return;

            // The attribute is created when absent, so extra attributes beyond those addNode makes
            // can be stored; a null or empty value is stored as "".
            if(nd.Attributes[attributeName] == null)
                nd.Attributes.Append(this.xmlDocument.CreateAttribute(attributeName));

            nd.Attributes[attributeName].Value =  string.IsNullOrEmpty(attributeValue) ? "" :               
                // special characters are escaped when the document is saved
                attributeValue;

        }

        protected virtual string getAttribute(string nodeName, string attributeName)
        {
            XmlNode nd;

            if(string.IsNullOrEmpty(nodeName))
                nd = this.xmlDocument.DocumentElement;
            else
                nd = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]",
                    this.nodeTagName, xpathLiteral(nodeName)));

            // Returns "" for an unknown node, a missing attribute and an empty value alike.
            if(nd == null)
                return "";

            if(nd.Attributes[attributeName] == null)
                return "";

            return nd.Attributes[attributeName].Value;
        }

        protected virtual string getStatusOfNode(String nodeName)
        {
            // Selects the status attribute directly and returns null for an unknown name, unlike
            // getAttribute's "", so callers can detect a missing item.
            XmlNode nd = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]/@status", this.nodeTagName, xpathLiteral(nodeName)));

            if(nd == null)
                return null;

            return nd.Value;
        }

        protected virtual void onNodeStart(String nodeName, int tickCount)
        {
            XmlNode nd = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]", this.nodeTagName, xpathLiteral(nodeName)));

            if(nd == null)
                return;

            // Relies on the status and startTicks attributes that addNode creates, since they are
            // indexed without being created here.
            nd.Attributes["status"].Value     = "inprogress";
            nd.Attributes["startTicks"].Value = tickCount.ToString();
        }
        protected virtual void onNodeEnd(String nodeName, int tickCount)
        {
            XmlNode nd = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]", this.nodeTagName, xpathLiteral(nodeName)));

            if(nd == null)
                return;

            nd.Attributes["endTicks"].Value = tickCount.ToString();

            try
            {
                // Stores elapsed seconds with three decimals: start 1000, end 3500 gives 2.5,
                // written "2.500". If startTicks is still empty because onNodeStart never ran,
                // int.Parse throws, the catch swallows it, and ticks keeps its previous value
                // while endTicks is still set.
                int    startTicks = int.Parse(nd.Attributes["startTicks"].Value);
                double ticks      = (tickCount - startTicks) / 1000.0;

                nd.Attributes["ticks"].Value  = ticks.ToString("f3");
            }
            catch
            {}
        }
        protected virtual void onNodeInfo(String nodeName, String message)
        {
            XmlNode nd  = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]", this.nodeTagName, xpathLiteral(nodeName)));

            if(nd == null)
                return;

            if(string.IsNullOrEmpty(message))
                message = "";

            // Changes only the message and leaves status alone; each Environment.NewLine sequence
            // is removed so the message stays on one line.
            nd.Attributes["message"].Value = message.Replace(Environment.NewLine, "");
        }

        protected virtual void onNodeCompleted(String nodeName, String message)
        {
            XmlNode nd = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]", this.nodeTagName, xpathLiteral(nodeName)));

            if(nd == null)
                return;

            if(string.IsNullOrEmpty(message))
                message = "";

            // Marks the item done; its timing attributes are left to onNodeEnd.
            nd.Attributes["status"].Value  = "completed";
            nd.Attributes["message"].Value = message.Replace(Environment.NewLine, "");
        }

        protected virtual void onNodeFailed(String nodeName, String message)
        {
            XmlNode nd = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]", this.nodeTagName, xpathLiteral(nodeName)));

            if(nd == null)
                return;

            if(string.IsNullOrEmpty(message))
                message = "";

            nd.Attributes["status"].Value  = "failed";
            nd.Attributes["message"].Value = message.Replace(Environment.NewLine, "");
        }

        protected virtual void onNodeRequeue(String nodeName, String message)
        {
            XmlNode nd = this.xmlDocument.SelectSingleNode(string.Format("//{0}[@name={1}]", this.nodeTagName, xpathLiteral(nodeName)));

            if(nd == null)
                return;

            if(string.IsNullOrEmpty(message))
                message = "";

            // Puts the item back to pending (not retry) and keeps the timing attributes from the
            // earlier attempt until onNodeStart overwrites them.
            nd.Attributes["status"].Value  = "pending";
            nd.Attributes["message"].Value = message.Replace(Environment.NewLine, "");
        }

        protected virtual void onFinish()
        {
            // Total seconds since startTicks: 12345 ms gives "12.345". After a resumed load this
            // spans from the startTicks stored in the file.
            double ticks = (Environment.TickCount - this.startTicks) / 1000.0;

            this.xmlDocument.DocumentElement.Attributes["ticks"].Value = ticks.ToString("f3");
        }

        /// <summary>
        /// serializes the queue statistics
        /// </summary>
        protected void save()
        {
            // The mutex name comes from a hash of the file path, so every process saving the same
            // path contends for the same system-wide mutex.
            string mutexName = "HNKTCMutex_" + HNQueue.StableHash(this.filePath).ToString("x");
            Mutex  mtx = new Mutex(false, mutexName);

            try
            {
                // When WaitOne throws AbandonedMutexException, ownership is still granted, so the
                // write goes ahead after a previous holder ended without releasing.
                try { mtx.WaitOne(); } 
                catch(AbandonedMutexException) {}

                // FileMode.Create truncates and rewrites the whole document; Read sharing lets the
                // three-argument constructor read the file during the write.
                using (FileStream fs = new FileStream(this.filePath, FileMode.Create, FileAccess.Write, 
                    FileShare.Read | FileShare.Delete))
                {
                    this.xmlDocument.Save(fs);
                }
            } 
            catch(Exception ex)
            {
                // Failures are logged only at debug level and then rethrown to the caller.
                if(log.IsDebugEnabled)
                    log.DebugFormat("Saving conversion info failed [{0}]", ex.Message);

                throw ex;
            }
            finally
            {
                mtx.ReleaseMutex();
            }
        }

        private static string xpathLiteral(string value)
        {
            // Builds an XPath string literal for a name. Null becomes empty; with no apostrophe it
            // uses single quotes; with an apostrophe but no double quote it uses double quotes, so
            // O'Brien becomes "O'Brien"; with both it uses concat, so a'b"c becomes concat('a',
            // "'", 'b"c').
            if(value == null)
                value = "";
            if(value.IndexOf('\'') < 0)
                return "'" + value + "'";
            if(value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        // static methods
        public static bool InfoFileExists(string folder)
        {
            // Checks only that the file is present, not whether it can be loaded.
            string filePath = Path.Combine(folder, SerializedQueueInfoFileName);

            return File.Exists(filePath);
        }
    }
}
