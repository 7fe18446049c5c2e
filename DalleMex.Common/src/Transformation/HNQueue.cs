/*
 * Keeps a work queue of request folders in one queue.xml file, whose root holds High, Medium, Low
 * and Multi elements containing Request elements keyed by a FolderName attribute plus status, type
 * and timing attributes. Each call opens the file afresh, loads it into an XmlDocument, queries it
 * with XPath and, when it changes something, rewrites the whole file in place, so no document or
 * file handle is kept between calls. Most methods serialize on a named system mutex derived from
 * the file path, so several processes can share one queue folder; the three request-count
 * overloads and IsRetry read without it. AddRequest writes a request as pending, the
 * GetNextRequest overloads switch a chosen one to inprogress, ChangeRequestStatus writes any other
 * status and RemoveRequest deletes the element. The constructor, or Check, must have created the
 * file first, because every other method opens it with FileMode.Open.
 */
namespace DalleMex.Common.Transformation
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using log4net;
    using log4net.Repository;

    /// <summary>
    /// traite la file d'attente en fonction de la priorité
    /// </summary>
    public class HNQueue : IDisposable
    {
        #region attributes
        /// <summary>
        /// logger
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// folder
        /// </summary>
        private string folder;

        /// <summary>
        /// filePath
        /// </summary>
        private string filePath;

        /// <summary>
        /// mutexName
        /// </summary>
        private string mutexName;
        #endregion

        #region properties
        /// <summary>
        /// Root work folder given to the constructor; queue.xml sits directly inside it, and
        /// GetRequestStatusWithFormats looks for per-request subfolders beneath it.
        /// </summary>
        public string QueueFolder
        {
            get { return folder; }
        }
        #endregion

        #region class RequestInfo
        /// <summary>
        /// Snapshot of one Request element, filled by GetRequestStatus and
        /// GetRequestStatusWithFormats. The values are the raw attribute strings, so dates stay in
        /// yyyy-MM-dd HH:mm:ss.fff text form, and EndDate is not carried over.
        /// </summary>
        public class RequestInfo
        {
            public string FolderName;
            /// <summary>
            /// Time the request was added, as written by AddRequest.
            /// </summary>
            public string QueueDate;
            /// <summary>
            /// Status text as stored: pending or inprogress when written by this class, or any
            /// string passed to ChangeRequestStatus.
            /// </summary>
            public string Status;
            /// <summary>
            /// Copied from the Type attribute, which AddRequest sets to Default when no type is
            /// given.
            /// </summary>
            public string RequestType;
            /// <summary>
            /// Empty until a GetNextRequest overload or ResetRequestStartDate stamps it.
            /// </summary>
            public string StartDate;
            /// <summary>
            /// Elapsed seconds with three decimals, written by ChangeRequestStatus on completed or
            /// failed; empty before that.
            /// </summary>
            public string Ticks;
            /// <summary>
            /// Child markup of the Request element, as set by ChangeRequestInnerXml, or the formats
            /// element read from the request folder when that markup is empty.
            /// </summary>
            public string InnerXml;

            /// <summary>
            /// Only the folder name is set here; callers fill the other fields from the matching
            /// Request element.
            /// </summary>
            public RequestInfo(string folderName)
            {
                this.FolderName = folderName;
            }
        }
        #endregion
        
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="HNQueue"/> class.
        /// </summary>
        /// <param name="folder">folder</param>
        public HNQueue(string folder)
        {
            this.folder = folder;
            // Fixed file name inside the folder; every other method opens this path.
            this.filePath = Path.Combine(folder, "queue.xml");
            // The lock name comes from a stable hash of the queue path string. Processes share the
            // lock only when they build that path as exactly the same string, with the same case
            // and separators.
            this.mutexName = "HNKTCMutex_" + StableHash(filePath).ToString("x");
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Initialize queue '{0}'.", filePath);
            }

            // The mutex is held only around the existence check and creation, so two processes
            // starting together cannot both write the initial file.
            Mutex mutex = null;
            try
            {
                // With initiallyOwned false, the handle is created or opened without ownership;
                // WaitOne then takes ownership, blocking with no timeout.
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    // An AbandonedMutexException means a previous owner exited without releasing.
                    // The wait has still granted ownership, so the exception is ignored, work
                    // continues and the finally block releases it.
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                // The file is created only when absent, so an existing queue and its requests are
                // left untouched.
                if (!File.Exists(filePath))
                {
                    // create directory
                    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    {
                        // CreateDirectory also builds any missing parent folders.
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }

                    // FileMode.Create would truncate, but the existence check above means it only
                    // runs for a new file. The sharing flags let other handles read, write or
                    // delete while this one is open.
                    using (StreamWriter stream = new StreamWriter(
                        new FileStream(
                            filePath,
                            FileMode.Create,
                            FileAccess.ReadWrite,
                            FileShare.Read | FileShare.Write | FileShare.Delete), 
                        Encoding.UTF8))
                    {
                        StringBuilder sb = new StringBuilder("<?xml version='1.0'?>");
                        // SecurityElement.Escape turns characters such as ' and & into entities,
                        // so the folder path cannot break the single-quoted WorkFolder attribute.
                        sb.AppendLine().AppendFormat("<Queue WorkFolder='{0}'>", SecurityElement.Escape(folder)).AppendLine();
                        // There is one empty element per priority. AddRequest and the priority
                        // overloads of GetNextRequest find these by the priority's ToString(), so
                        // the enum names must match these element names.
                        sb.AppendLine().Append(" <High />");
                        sb.AppendLine().Append(" <Medium />");
                        sb.AppendLine().Append(" <Low />");
                        sb.AppendLine().Append(" <Multi />");
                        sb.AppendLine().Append("</Queue>");
                        stream.Write(sb.ToString());
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are logged and swallowed, so construction still completes; a missing
                // file then shows up as exceptions from the methods that open it.
                log.FatalFormat("Failed to initialize queue '{0}' [{1}].", filePath, exc.Message);
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        // ReleaseMutex must come before Close because ownership belongs to this
                        // thread through this handle. Any exception here, such as releasing a
                        // mutex that was never acquired, is swallowed by the catch below.
                        mutex.ReleaseMutex();
                        // Close frees this handle only; the named mutex goes on existing while
                        // other processes hold handles to it.
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Check
        /// </summary>
        public void Check()
        {
            // Repeats the constructor's creation steps, so a call recreates queue.xml with empty
            // priority elements if the file has been deleted since construction. An existing file
            // is left as it is.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    // Same ownership rules as in the constructor: an abandoned mutex still counts
                    // as acquired.
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                if (!File.Exists(filePath))
                {
                    // create directory
                    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }

                    using (StreamWriter stream = new StreamWriter(
                        new FileStream(                        
                            filePath,
                            FileMode.Create,
                            FileAccess.ReadWrite,
                            FileShare.Read | FileShare.Write | FileShare.Delete), 
                        Encoding.UTF8))
                    {
                        StringBuilder sb = new StringBuilder("<?xml version='1.0'?>");
                        sb.AppendLine().AppendFormat("<Queue WorkFolder='{0}'>", SecurityElement.Escape(folder)).AppendLine();
                        sb.AppendLine().Append(" <High />");
                        sb.AppendLine().Append(" <Medium />");
                        sb.AppendLine().Append(" <Low />");
                        sb.AppendLine().Append(" <Multi />");
                        sb.AppendLine().Append("</Queue>");
                        stream.Write(sb.ToString());
                    }
                }
            }
            catch (Exception exc)
            {
                // Logged with the constructor's message and not rethrown, so callers cannot tell
                // from the return whether the file exists.
                log.FatalFormat("Failed to initialize queue '{0}' [{1}].", filePath, exc.Message);
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 32-bit FNV-1a over the string's UTF-16 chars: each char is XORed in, then the result is
        /// multiplied by the FNV prime, and unchecked lets the product wrap modulo 2^32. Unlike
        /// string.GetHashCode, the result depends only on the characters, so it is identical in
        /// every process and run.
        /// </summary>
        internal static int StableHash(string s)
        {
            unchecked
            {
                // The offset basis exceeds int.MaxValue, so the cast needs unchecked and yields a
                // negative int with the same bits.
                int hash = (int)2166136261;
                foreach (char c in s)
                {
                    // Example: for the string a, 0x811c9dc5 XOR 0x61 gives 0x811c9da4, and
                    // multiplying by 16777619 and wrapping to 32 bits gives 0xe40c292c, which
                    // ToString("x") prints as e40c292c.
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        #region Dispose()
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
        }
        #endregion

        #region Close()
        /// <summary>
        /// Close
        /// </summary>
        public void Close()
        {
            // Dispose has nothing to free, since every method creates and closes its own mutex and
            // file handles; Close simply forwards to it.
            Dispose();
        }
        #endregion

        #region AddRequest(folderName, requestType, priority)
        /// <summary>
        /// AddRequest
        /// </summary>
        /// <param name="folderName">folderName</param>
        /// <param name="requestType">requestType</param>
        /// <param name="priority">priority</param>
        public void AddRequest(string folderName, string requestType, HNRequestPriority priority)
        {
            // The mutex is created before logging and waiting, and the finally block releases it
            // whether the add succeeds or throws.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Add request '{0}'.", folderName);
                }

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                // FileShare.Read | FileShare.Delete without Write keeps other writers out for the
                // whole read-modify-write, while the unlocked readers can still open the file.
                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    // A null resolver stops the loader from fetching any external DTD or entity
                    // the file might reference.
                    doc.XmlResolver = null;
                    // Load reads to the end of the stream, leaving the position there, which is
                    // why the save below rewinds first.
                    doc.Load(stream);
                    // The priority's ToString() is the element name, so High selects /Queue/High.
                    // If no child has that name, queueNode is null, the next line throws, and the
                    // outer catch reports a failed add.
                    XmlNode queueNode = doc.SelectSingleNode(string.Format("/Queue/{0}", priority.ToString()));

                    // Only the {1} placeholder is used, so this looks for FolderName within the
                    // chosen priority element only; the same folder can still be present under
                    // another priority.
                    XmlNode requestNode = queueNode.SelectSingleNode(string.Format("Request[@FolderName='{1}']", priority.ToString(), folderName));
                    if (requestNode != null)
                    {
                        // Thrown inside the try, so the caller sees it wrapped as "Failed to add
                        // request '<folder>' [Request already exists.]".
                        throw new Exception("Request already exists.");
                    }

                    // All seven attributes are created up front, empty ones included. Other
                    // methods read them through Attributes[...].Value, which would throw a
                    // NullReferenceException on a missing attribute.
                    XmlElement requestElement = doc.CreateElement("Request");
                    requestElement.Attributes.Append(doc.CreateAttribute("FolderName"));
                    requestElement.Attributes.Append(doc.CreateAttribute("QueueDate"));
                    requestElement.Attributes.Append(doc.CreateAttribute("Status"));
                    requestElement.Attributes.Append(doc.CreateAttribute("Type"));
                    requestElement.Attributes.Append(doc.CreateAttribute("StartDate"));
                    requestElement.Attributes.Append(doc.CreateAttribute("EndDate"));
                    requestElement.Attributes.Append(doc.CreateAttribute("Ticks"));
                    requestElement.Attributes["FolderName"].Value = folderName;
                    // Local time in a fixed-width, zero-padded format. Every date attribute here
                    // uses the same format, so comparing the strings orders them by time.
                    requestElement.Attributes["QueueDate"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    requestElement.Attributes["Status"].Value = "pending";
                    // A null or empty type is stored as Default.
                    requestElement.Attributes["Type"].Value = string.IsNullOrEmpty(requestType) ? "Default" : requestType;
                    // An empty StartDate marks a request not yet taken. The maxStartDate overloads
                    // of GetNextRequest treat it as earlier than any cut-off, and
                    // GetObsoleteRequests skips it.
                    requestElement.Attributes["StartDate"].Value = "";
                    requestElement.Attributes["EndDate"].Value = "";
                    requestElement.Attributes["Ticks"].Value = "";

                    // Appended last, so document order within a priority element is insertion
                    // order, and every GetNextRequest overload picks the earliest-added match
                    // first.
                    queueNode.AppendChild(requestElement);

                    // Rewrites from the start, then truncates at the new end, so no bytes of a
                    // longer previous version remain after the closing tag.
                    stream.Position = 0;
                    doc.Save(stream);
                    stream.SetLength(stream.Position);
                }
            }
            catch (Exception exc)
            {
                // Every failure, the duplicate check included, is rethrown as a plain Exception
                // that carries only the inner message.
                throw new Exception(string.Format("Failed to add request '{0}' [{1}]", folderName, exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region GetRequestCount(status)
        /// <summary>
        /// GetRequestCount
        /// </summary>
        /// <param name="status">one status</param>
        /// <returns>number of requests with given status</returns>
        public int GetRequestCount(string status)
        {
            // Reads without the mutex. Write is included in the sharing flags so this can open the
            // file while a writer holds it. Any failure to open, read or parse returns -1, which
            // cannot be confused with a real count.
            try
            {
                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    // Only Request elements under High are counted, with exact status matching.
                    // Example: status pending, with two pending and one inprogress request under
                    // High, returns 2.
                    XmlNodeList nodeList = doc.SelectNodes(string.Format("/Queue/High/Request[@Status='{0}']", status));
                    return nodeList.Count;
                }
            }
            catch
            {
            }

            // Reached only after the catch has swallowed an exception.
            return -1;
        }
        #endregion

        #region GetRequestCount(status1, status2)
        /// <summary>
        /// GetRequestCount
        /// </summary>
        /// <param name="status1">status #1</param>
        /// <param name="status2">status #2</param>
        /// <returns>number of requests with given statuses</returns>
        public int GetRequestCount(string status1, string status2)
        {
            try
            {
                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    // Counts High requests whose Status equals either value. SelectNodes returns
                    // each node at most once, so a node satisfying both terms counts once.
                    XmlNodeList nodeList = doc.SelectNodes(
                        string.Format(
                            "/Queue/High/Request[@Status='{0}' or @Status='{1}']",
                            status1,
                            status2));
                    return nodeList.Count;
                }
            }
            catch
            {
            }

            return -1;
        }
        #endregion

        #region GetRequestCount(statuses)
        /// <summary>
        /// GetRequestCount
        /// </summary>
        /// <param name="status">statuses</param>
        /// <returns>number of requests with given statuses</returns>
        public int GetRequestCount(string[] status)
        {
            try
            {
                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNodeList nodeList;
                    // The predicate starts with status[0], and the loop then ORs in every element
                    // from index 0. For {pending, retry}, this builds
                    // /Queue/High/Request[@Status='pending' or @Status='pending' or
                    // @Status='retry'], and repeated terms do not change the count. An empty or
                    // null array throws at status[0] and ends as -1.
                    StringBuilder expr = new StringBuilder("/Queue/High/Request[");
                    expr.AppendFormat("@Status='{0}'", status[0]);
                    for (int i = 0; i < status.Length; i++)
                    {
                        expr.AppendFormat(" or @Status='{0}'", status[i]);
                    }
                    expr.Append("]");

                    nodeList = doc.SelectNodes(expr.ToString());
                    return nodeList.Count;
                }
            }
            catch
            {
            }

            return -1;
        }
        #endregion

        #region GetNextRequest()
        /// <summary>
        /// GetNextRequest
        /// </summary>
        /// <returns>next request (High is the priority)</returns>
        public string GetNextRequest()
        {
            // Takes the first pending request under High, else Medium, else Low, marks it
            // inprogress with the current StartDate, saves, and returns its FolderName. Multi is
            // not searched, and null means none of the three holds a pending request.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNode requestNode;
                    string folderName;

                    // get next request
                    requestNode = null;
                    if (requestNode == null)
                    {
                        // SelectSingleNode returns the first match in document order, which is the
                        // earliest-added pending request of that priority.
                        requestNode = doc.SelectSingleNode("/Queue/High/Request[@Status='pending']");
                    }
                    if (requestNode == null)
                    {
                        requestNode = doc.SelectSingleNode("/Queue/Medium/Request[@Status='pending']");
                    }
                    if (requestNode == null)
                    {
                        requestNode = doc.SelectSingleNode("/Queue/Low/Request[@Status='pending']");
                    }

                    // new request and updates changes
                    if (requestNode != null)
                    {
                        // FolderName is read before the save, and it is the value returned to the
                        // caller.
                        folderName = requestNode.Attributes["FolderName"].Value;
                        // Status changes before the save while the mutex is held, so a caller
                        // waiting on the mutex loads the updated file and does not receive the
                        // same request.
                        requestNode.Attributes["Status"].Value = "inprogress";
                        requestNode.Attributes["StartDate"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        stream.Position = 0;
                        doc.Save(stream);
                        stream.SetLength(stream.Position);

                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("Next request is '{0}'.", folderName);
                        }
                        return folderName;
                    }

                    // no request in queue
                    return null;
                }
            }
            catch (Exception exc)
            {
                // The finally block below still releases the mutex after this throw.
                throw new Exception(string.Format("Failed to get next request [{0}]", exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region GetNextRequest(priority)
        /// <summary>
        /// GetNextRequest
        /// </summary>
        /// <param name="priority">priority</param>
        /// <returns>next request</returns>
        public string GetNextRequest(HNRequestPriority priority)
        {
            // Same as the parameterless overload, but only the element named by
            // priority.ToString() is searched, which can be any of the four elements, Multi
            // included, if the priority prints as that name.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNode requestNode;
                    string folderName;

                    // get next request
                    requestNode = doc.SelectSingleNode(string.Format("/Queue/{0}/Request[@Status='pending']", priority.ToString()));

                    // new request and updates changes
                    if (requestNode != null)
                    {
                        // If that element is missing or holds no pending request, requestNode is
                        // null and the method returns null without saving.
                        folderName = requestNode.Attributes["FolderName"].Value;
                        requestNode.Attributes["Status"].Value = "inprogress";
                        requestNode.Attributes["StartDate"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        stream.Position = 0;
                        doc.Save(stream);
                        stream.SetLength(stream.Position);

                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("Next request is '{0}'.", folderName);
                        }
                        return folderName;
                    }

                    // no request in queue
                    return null;
                }
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to get next request [{0}]", exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region GetNextRequest(status, maxStartDate)
        /// <summary>
        /// GetNextRequest
        /// </summary>
        /// <param name="status">status</param>
        /// <param name="maxStartDate">maxStartDate</param>
        /// <returns>next request</returns>
        public string GetNextRequest(string status, DateTime maxStartDate)
        {
            // Picks the first request with the given status whose StartDate is earlier than
            // maxStartDate, trying High, then Medium, then Low, and moves it to inprogress with a
            // fresh StartDate. With a cut-off such as now minus five minutes, it finds requests in
            // that status stamped more than five minutes ago.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                // Formatted like the stored StartDate, so the string comparisons below order by
                // time.
                string date = maxStartDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNode requestNode;
                    string folderName;

                    // get next request
                    requestNode = null;
                    if (requestNode == null)
                    {
                        // The status is matched exactly inside the quoted XPath literal.
                        XmlNodeList requestList = doc.SelectNodes(string.Format("/Queue/High/Request[@Status='{0}']", status));
                        for (int i = 0, ct = requestList.Count; i < ct; i++)
                        {
                            // A result below zero means the stored date sorts before the cut-off.
                            // Example: with the same day part, a cut-off ending 10:05:00.000 picks
                            // a StartDate ending 10:00:00.000 but not one ending 10:06:00.000. An
                            // empty StartDate sorts before any date, so a request never taken
                            // qualifies.
                            if (string.Compare(requestList[i].Attributes["StartDate"].Value, date) < 0)
                            {
                                requestNode = requestList[i];
                                break;
                            }
                        }
                    }
                    // Medium is searched only when no High request qualified, and Low only after
                    // that.
                    if (requestNode == null)
                    {
                        XmlNodeList requestList = doc.SelectNodes(string.Format("/Queue/Medium/Request[@Status='{0}']", status));
                        for (int i = 0, ct = requestList.Count; i < ct; i++)
                        {
                            if (string.Compare(requestList[i].Attributes["StartDate"].Value, date) < 0)
                            {
                                requestNode = requestList[i];
                                break;
                            }
                        }
                    }
                    if (requestNode == null)
                    {
                        XmlNodeList requestList = doc.SelectNodes(string.Format("/Queue/Low/Request[@Status='{0}']", status));
                        for (int i = 0, ct = requestList.Count; i < ct; i++)
                        {
                            if (string.Compare(requestList[i].Attributes["StartDate"].Value, date) < 0)
                            {
                                requestNode = requestList[i];
                                break;
                            }
                        }
                    }

                    // new request and updates changes
                    if (requestNode != null)
                    {
                        folderName = requestNode.Attributes["FolderName"].Value;
                        // The status becomes inprogress whatever status was searched for. The new
                        // StartDate lies after any past cut-off, so the same query does not pick
                        // the request again.
                        requestNode.Attributes["Status"].Value = "inprogress";
                        requestNode.Attributes["StartDate"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        stream.Position = 0;
                        doc.Save(stream);
                        stream.SetLength(stream.Position);

                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("Next request is '{0}'.", folderName);
                        }
                        return folderName;
                    }

                    // no request in queue
                    return null;
                }
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to get next request [{0}]", exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region GetNextRequest(status, maxStartDate, priority)
        /// <summary>
        /// GetNextRequest
        /// </summary>
        /// <param name="status">status</param>
        /// <param name="maxStartDate">maxStartDate</param>
        /// <param name="priority">priority</param>
        /// <returns>next request</returns>
        public string GetNextRequest(string status, DateTime maxStartDate, HNRequestPriority priority)
        {
            // Combines the two previous filters: one priority element, an exact status and a
            // StartDate earlier than maxStartDate.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                string date = maxStartDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNode requestNode;
                    string folderName;

                    requestNode = null;
                    XmlNodeList requestList = doc.SelectNodes(
                        string.Format(
                            "/Queue/{0}/Request[@Status='{1}']",
                            priority.ToString(),
                            status));
                    for (int i = 0, ct = requestList.Count; i < ct; i++)
                    {
                        // The first qualifying request in document order wins, and the loop stops
                        // there.
                        if (string.Compare(requestList[i].Attributes["StartDate"].Value, date) < 0)
                        {
                            requestNode = requestList[i];
                            break;
                        }
                    }

                    if (requestNode != null)
                    {
                        folderName = requestNode.Attributes["FolderName"].Value;
                        requestNode.Attributes["Status"].Value = "inprogress";
                        requestNode.Attributes["StartDate"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        stream.Position = 0;
                        doc.Save(stream);
                        stream.SetLength(stream.Position);

                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("Next request is '{0}'.", folderName);
                        }
                        return folderName;
                    }

                    // no request in queue
                    return null;
                }
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to get next request [{0}]", exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region GetRequestPriority(folderName)
        /// <summary>
        /// GetRequestPriority
        /// </summary>
        /// <param name="folderName">folderName</param>
        /// <returns>priority</returns>
        public HNRequestPriority GetRequestPriority(string folderName)
        {
            // Holds the mutex and opens the file read-write without Write sharing, so the lookup
            // waits for any writer to finish and keeps writers out while it reads.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }
                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    // Selects the priority element that has a Request child with this FolderName,
                    // so High is returned for a folder added as High. If the folder appears in two
                    // elements, the first in document order wins, and the file lists High, Medium,
                    // Low, then Multi.
                    XmlNode queueNode = doc.SelectSingleNode(string.Format("/Queue/*[Request/@FolderName='{0}']", folderName));
                    if (queueNode != null)
                    {
                        // Only Low, Medium and High are mapped. A match under Multi, like no match
                        // at all, falls through to the null return after the mutex is released.
                        switch (queueNode.LocalName)
                        {
                            case "Low":
                                return HNRequestPriority.Low;
                            case "Medium":
                                return HNRequestPriority.Medium;
                            case "High":
                                return HNRequestPriority.High;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to get request priority [{0}]", exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }

            // Reached when the folder is not found or sits in an element the switch does not map.
            return null;
        }
        #endregion

        #region GetRequestStatus(folderName)
        /// <summary>
        /// GetRequestStatus
        /// </summary>
        /// <param name="folderName">folderName</param>
        /// <returns>RequestInfo</returns>
        public RequestInfo GetRequestStatus(string folderName)
        {
            // Returns a RequestInfo filled from the first Request with this FolderName in any
            // priority element, or null when there is none.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                RequestInfo requestInfo = null;

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                // Read access with Write sharing; the mutex already keeps out the writers in this
                // class.
                using (FileStream stream = new FileStream(filePath, 
                    FileMode.Open, 
                    FileAccess.Read, 
                    FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNode requestNode = doc.SelectSingleNode(string.Format("/Queue/*/Request[@FolderName='{0}']", folderName));
                    if (requestNode != null)
                    {
                        requestInfo = new RequestInfo(folderName);
                        requestInfo.QueueDate = requestNode.Attributes["QueueDate"].Value;
                        requestInfo.Status = requestNode.Attributes["Status"].Value;
                        requestInfo.RequestType = requestNode.Attributes["Type"].Value;
                        requestInfo.StartDate = requestNode.Attributes["StartDate"].Value;
                        requestInfo.Ticks = requestNode.Attributes["Ticks"].Value;
                        // InnerXml holds the element's children as markup, or an empty string when
                        // there are none.
                        requestInfo.InnerXml = requestNode.InnerXml;
                    }
                }

                return requestInfo;
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to get status of request '{0}' [{1}]", folderName, exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region GetRequestStatusWithFormats(folderName)
        /// <summary>
        /// GetRequestStatusWithFormats
        /// </summary>
        /// <param name="folderName">folderName</param>
        /// <returns>RequestInfo</returns>
        public RequestInfo GetRequestStatusWithFormats(string folderName)
        {
            // Same lookup as GetRequestStatus, with a fallback for requests whose stored inner
            // markup is empty.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                RequestInfo requestInfo = null;

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                using (FileStream stream = new FileStream(filePath, 
                    FileMode.Open, 
                    FileAccess.Read, 
                    FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNode requestNode = doc.SelectSingleNode(string.Format("/Queue/*/Request[@FolderName='{0}']", folderName));
                    if (requestNode != null)
                    {
                        requestInfo = new RequestInfo(folderName);
                        requestInfo.QueueDate = requestNode.Attributes["QueueDate"].Value;
                        requestInfo.Status = requestNode.Attributes["Status"].Value;
                        requestInfo.RequestType = requestNode.Attributes["Type"].Value;
                        requestInfo.StartDate = requestNode.Attributes["StartDate"].Value;
                        requestInfo.Ticks = requestNode.Attributes["Ticks"].Value;
                        requestInfo.InnerXml = requestNode.InnerXml;

                        // InnerXml is compressed when store so we check content of queueInfo 
                        if (string.IsNullOrEmpty(requestInfo.InnerXml))
                        {
                            // The per-request file is resolved relative to the queue folder, as
                            // <queue folder>/<folderName>/hnQueueInfo.xml.
                            string queueInfoPath = Path.Combine(Path.Combine(folder, folderName), "hnQueueInfo.xml");
                            if (requestInfo != null && File.Exists(queueInfoPath))
                            {
                                // Errors reading or parsing that file are swallowed, leaving
                                // InnerXml empty instead of failing the whole call.
                                try
                                {
                                    using (FileStream fs = new FileStream(
                                        queueInfoPath, 
                                        FileMode.Open, 
                                        FileAccess.Read, 
                                        FileShare.Read | FileShare.Write | FileShare.Delete))
                                    {
                                        XmlDocument queueInfo = new XmlDocument();
                                        queueInfo.XmlResolver = null;
                                        queueInfo.Load(fs);
                                        XmlNode formatsNode = queueInfo.SelectSingleNode("/queueInfo/formats");
                                        if (formatsNode != null)
                                        {
                                            // OuterXml keeps the formats element itself, so
                                            // callers get a formats root here, unlike the child
                                            // markup taken from the queue.
                                            requestInfo.InnerXml = formatsNode.OuterXml;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }

                return requestInfo;
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to get status of request '{0}' [{1}]", folderName, exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region IsRetry(folderName)
        /// <summary>
        /// IsRetry
        /// </summary>
        /// <param name="folderName">folderName</param>
        /// <returns>true if status = retry</returns>
        public bool IsRetry(string folderName)
        {
            // Reads without the mutex. A missing request, a missing file or any parse error all
            // give false, so false does not prove the request exists.
            try
            {
                using (FileStream stream = new FileStream(filePath, 
                    FileMode.Open, 
                    FileAccess.Read, 
                    FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNode requestNode = doc.SelectSingleNode(string.Format("/Queue/*/Request[@FolderName='{0}']", folderName));
                    if (requestNode != null)
                    {
                        // Exact, case-sensitive comparison with retry.
                        return (requestNode.Attributes["Status"].Value == "retry");
                    }
                }
            }
            catch
            {
            }

            // Reached when the request is absent or an exception was swallowed.
            return false;
        }
        #endregion

        #region ChangeRequestStatus(folderName, status)
        /// <summary>
        /// ChangeRequestStatus
        /// </summary>
        /// <param name="folderName">folderName</param>
        /// <param name="status">status</param>
        public void ChangeRequestStatus(string folderName, string status)
        {
            // Sets the Status of the first request with this FolderName to any string. An unknown
            // folder is ignored, and nothing is written.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNode requestNode = doc.SelectSingleNode(string.Format("/Queue/*/Request[@FolderName='{0}']", folderName));
                    if (requestNode != null)
                    {
                        requestNode.Attributes["Status"].Value = status;

                        // set ticks
                        if ((status == "completed") || (status == "failed"))
                        {
                            try
                            {
                                // ParseExact with the invariant culture matches the format every
                                // date here is written in. An empty StartDate throws, the empty
                                // catch skips Ticks, and EndDate is still set below.
                                DateTime dt_start = DateTime.ParseExact(
                                    requestNode.Attributes["StartDate"].Value,
                                    "yyyy-MM-dd HH:mm:ss.fff",
                                    DateTimeFormatInfo.InvariantInfo);
                                DateTime dt_end = DateTime.Now;
                                // DateTime ticks are 100 ns, so dividing by 10,000,000 gives
                                // seconds. Example: a StartDate of 10:00:00.000 and a current time
                                // of 10:01:30.250 give 902,500,000 ticks, or 90.25 seconds, stored
                                // as 90.250 with the current culture's decimal separator.
                                double ticks = (dt_end.Ticks - dt_start.Ticks) / 10000000.0;
                                requestNode.Attributes["Ticks"].Value = ticks.ToString("f3");
                            }
                            catch
                            {
                            }
                            // A second DateTime.Now call, so EndDate can be marginally later than
                            // the end used for Ticks.
                            requestNode.Attributes["EndDate"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        }

                        // The save runs for every status, so any status change is persisted.
                        stream.Position = 0;
                        doc.Save(stream);
                        stream.SetLength(stream.Position);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to change status of request '{0}' [{1}]", folderName, exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region ResetRequestStartDate(folderName)
        /// <summary>
        /// ResetRequestStartDate
        /// </summary>
        /// <param name="folderName">folderName</param>
        public void ResetRequestStartDate(string folderName)
        {
            // Restarts the request's timing: StartDate becomes now and EndDate is cleared, while
            // Status and Ticks keep their values.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNode requestNode = doc.SelectSingleNode(string.Format("/Queue/*/Request[@FolderName='{0}']", folderName));
                    if (requestNode != null)
                    {
                        // A fresh StartDate moves the request past any earlier cut-off of the
                        // maxStartDate GetNextRequest overloads, and restarts the delay measured
                        // by GetObsoleteRequests.
                        requestNode.Attributes["StartDate"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        requestNode.Attributes["EndDate"].Value = "";

                        stream.Position = 0;
                        doc.Save(stream);
                        stream.SetLength(stream.Position);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to change status of request '{0}' [{1}]", folderName, exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion
        #region ChangeRequestInnerXml(folderName, innerXml)
        /// <summary>
        /// ChangeRequestInnerXml
        /// </summary>
        /// <param name="folderName">folderName</param>
        /// <param name="innerXml">innerXml</param>
        public void ChangeRequestInnerXml(string folderName, string innerXml)
        {
            // Replaces the children of the first request with this FolderName with the given
            // markup; unknown folders are ignored without a save.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    XmlNode requestNode = doc.SelectSingleNode(string.Format("/Queue/*/Request[@FolderName='{0}']", folderName));
                    if (requestNode != null)
                    {
                        // The InnerXml setter parses the text as an XML fragment, so malformed
                        // markup throws before anything is saved. Null or empty text clears all
                        // children.
                        requestNode.InnerXml = string.IsNullOrEmpty(innerXml) ? "" : innerXml;

                        stream.Position = 0;
                        doc.Save(stream);
                        stream.SetLength(stream.Position);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to change inner xml of request '{0}' [{1}]", folderName, exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region RemoveRequest(folderName)
        /// <summary>
        /// RemoveRequest
        /// </summary>
        /// <param name="folderName">folderName</param>
        public void RemoveRequest(string folderName)
        {
            // Deletes the first request with this FolderName from whichever priority element holds
            // it.
            Mutex mutex = null;
            try
            {
                mutex = new Mutex(false, mutexName);
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Remove request '{0}'.", folderName);
                }

                // wait
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);
                    
                    XmlNode requestNode = doc.SelectSingleNode(string.Format("/Queue/*/Request[@FolderName='{0}']", folderName));
                    if (requestNode == null)
                    {
                        // Returning here skips the save, and the finally block still releases the
                        // mutex, so removing an absent request is not an error.
                        return;
                    }

                    // remove request
                    requestNode.ParentNode.RemoveChild(requestNode);

                    stream.Position = 0;
                    doc.Save(stream);
                    stream.SetLength(stream.Position);
                }
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to remove request '{0}' [{1}]", folderName, exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region GetObsoleteRequests(delay)
        /// <summary>
        /// GetObsoleteRequests
        /// </summary>
        /// <param name="delay">delay from start date</param>
        /// <returns>list of request folder</returns>
        public StringCollection GetObsoleteRequests(int delay)
        {
            // Created before the try, so an empty collection is returned when nothing qualifies.
            StringCollection list = new StringCollection();

            Mutex mutex = null;
            try
            {
                // Lists the FolderName of every request, in any status, whose StartDate is older
                // than delay milliseconds. The file is only read here; nothing is changed or
                // saved.
                mutex = new Mutex(false, mutexName);

                // wait
                try
                {
                    // Waiting for the mutex means no writer in this class is mid-save while the
                    // file is read.
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }

                using (FileStream stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Delete))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    // get obsolete request
                    DateTime dt = DateTime.Now.AddMilliseconds(-delay);
                    // Example: a delay of 60000 at 12:00:00.000 gives a limit of 11:59:00.000, so
                    // a request started at 11:58:30.000 is listed and one started at 11:59:30.000
                    // is not.
                    string limitDate = dt.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    string startDate;
                    // The descendant axis reaches Request elements under every priority element,
                    // Multi included.
                    XmlNodeList requestList = doc.SelectNodes("/Queue//Request");
                    for (int i = 0, ct =  requestList.Count; i < ct; i++)
                    {
                        // Requests lacking a StartDate attribute, or with an empty one, have never
                        // been taken and are skipped.
                        if (requestList[i].Attributes["StartDate"] != null)
                        {
                            startDate = requestList[i].Attributes["StartDate"].Value;
                            if (!string.IsNullOrEmpty(startDate) && (string.Compare(startDate, limitDate) < 0))
                            {
                                // The raw FolderName is added, so a folder present in two priority
                                // elements can appear twice.
                                list.Add(requestList[i].Attributes["FolderName"].Value);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Failed to get obsolete requests [{0}]", exc.Message));
            }
            finally
            {
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                    mutex = null;
                }
                catch
                {
                }
            }

            return list;
        }
        #endregion
    }
}
