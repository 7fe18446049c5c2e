/*
 * Runs as a Windows service that works through a folder-based output queue on a one-shot timer,
 * with a second timer handling cancellations. Each pass of timer_Elapsed first clears requests in
 * delete status, moves retry and inprogress requests back to pending, and then handles every
 * pending request in turn. For each pending request it loads the request from its folder and asks
 * the conversion queue, either a SOAP web service or a shared folder, whether converted formats
 * are ready. It then copies or unzips those formats into the request folder and runs the
 * transformer named by the document, falling back to the "*" entry. cancelTimer_Elapsed runs on
 * its own thread and compares the static currentRequestId with the request it is cancelling,
 * aborting transformerThread when they match. OnStart must build the configuration, transformers
 * and queues before either timer starts, and both handlers restart their timer only while
 * serviceStopped is false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Reflection;

using System.Xml;

using System.Threading;

using DalleMex.Common;
using DalleMex.Common.Configuration;
using DalleMex.Common.Transformation;

using DalleMex.Transformation;

using log4net;
using DalleMex.Common.Utilities;

namespace DalleMex.KnowledgeTransformation.OutputService
{
    /// <summary>
    /// Both timers are one-shot, so each handler runs at most once at a time, but the two handlers
    /// can run at the same moment on different thread-pool threads.
    /// </summary>
    internal class HNKTOutputService : ServiceBase
    {
        #region ••••••••  TYPES  ••••••••

        /// <summary>
        /// The logger is named after the declaring type, which is found through reflection on the
        /// static initializer.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by OnStop or by a failed OnStart. The finally blocks of both handlers read it to
        /// decide whether to restart their timer. The ThreadAbortException handlers read it to
        /// decide whether to put the interrupted request back into the status it came from.
        /// </summary>
        private static bool serviceStopped = false;
        /// <summary>
        /// Holds the id of the pending request that timer_Elapsed is working on, and is null
        /// between requests and outside a pass. cancelTimer_Elapsed compares it with each cancel
        /// request to decide whether to abort the worker thread.
        /// </summary>
        private static string currentRequestId = null;
        /// <summary>
        /// Holds the thread that runs the current timer_Elapsed pass. It is captured at the start
        /// of the pass, aborted by OnStop or by a matching cancel, and cleared in the pass's
        /// finally block.
        /// </summary>
        private static Thread transformerThread = null;

        #endregion   //  TYPES


        #region ••••••••  FIELDS  ••••••••
        
        /// <summary>
        /// Set only in OnStart, and only for the Evaluation modes. While it is non-empty,
        /// timer_Elapsed repeats it in the log at most once per clock hour.
        /// </summary>
        private string             licenseWarning        = null;
        /// <summary>
        /// Holds the hour of day (0 to 23) at which the warning was last logged, and -1 means
        /// never. If it was last logged at hour 14, the next tick that finds the hour at 15 logs it
        /// again.
        /// </summary>
        private int               licenseWarningLastOutput = -1;

        /// <summary>
        /// Loaded in OnStart. It supplies the output directory, the master index connection, the
        /// transformer list, the conversion URL, the timer interval and the WaitForAllFormats
        /// switch.
        /// </summary>
        private HNConfigurationPublishingServer        configuration       = null;

        /// <summary>
        /// Keyed by each transformer's configured name. The "*" entry is the fallback used when a
        /// document names no known transformer or names "default".
        /// </summary>
        private Dictionary<string, HNTransformer> transformers = null;

        /// <summary>
        /// Root folder of the output queue. Each request lives in a subfolder named after its
        /// request id, and the queue info and converted formats are written there.
        /// </summary>
        private string            outputFolder      = null;
        /// <summary>
        /// Passed to HNSqlRequest.Deserialize when each pending request is loaded.
        /// </summary>
        private string            masterIndexConnectionString = null;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Drives timer_Elapsed. AutoReset is false, so the timer fires once and the handler's
        /// finally block starts it again.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Drives cancelTimer_Elapsed. It is also one-shot and is restarted from that handler's
        /// finally block.
        /// </summary>
        private System.Timers.Timer cancelTimer;


        #endregion //  FIELDS


        #region ••••••••  PROTECTED FIELDS  ••••••••

        protected HNQueue conversionQueueFileSystem;

        /// <summary>
        /// SOAP proxy used when ConversionUrl is an http or https address. Its non-null value is
        /// what selects the web service branch in timer_Elapsed.
        /// </summary>
        protected hnktconversionwebservice.HNKTConversionWebService conversionQueueWebService;

        /// <summary>
        /// Queue over outputFolder. Its requests move between the delete, retry, inprogress,
        /// pending, cancel and pendingcancel statuses through the calls in both timer handlers.
        /// </summary>
        protected HNQueue outputQueue;

        #endregion //  PROTECTED FIELDS


        #region ••••••••  CONSTRUCTORS  ••••••••

        /// <summary>
        /// Only creates the timers and wires their handlers. Configuration, transformers and queues
        /// are built later in OnStart.
        /// </summary>
        public HNKTOutputService()
        {
            // Must run first, because the timer and cancelTimer fields are null until this call
            // creates them.
            InitializeComponent();

            // register eventhandlers
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            cancelTimer.Elapsed += new System.Timers.ElapsedEventHandler(cancelTimer_Elapsed);
        }
        #endregion //  CONSTRUCTORS

        #region ••••••••  METHODS  ••••••••
        /// <summary>
        /// Initializes the service.
        /// </summary>
        /// <param name="args">Arguments referring to the configuration file.</param>
        protected override void OnStart(string[ ] args)
		{
            // output info on possible license problems
            if (License.HNLicense.Mode != "Volume")
            {
                // For any mode other than Volume, an invalid license logs a fatal message and
                // returns before configuration is loaded and before the timers start. The service
                // process keeps running but never processes a request.
                if (!License.HNLicense.IsValid)
                {
                    log.Fatal(@"The DalleMex licence validation failed. Please contact your vendor or send a mail to support@vendor.example.");
                    return;
                }
                else
                {
                    // Only the two Evaluation modes produce an expiry warning that is then
                    // repeated every hour.
                    if ((License.HNLicense.Mode == "Evaluation") || (License.HNLicense.Mode == "EvaluationLimited"))
                    {
                        // Any failure while reading the expiration date is swallowed, which leaves
                        // licenseWarning null so no hourly warning is logged.
                        try
                        {
                            DateTime expiration = License.HNLicense.EvaluationExpirationDate;
                            // TimeSpan.Days truncates to whole days. An expiration 10.7 days ahead
                            // is reported as 10 days, and one already past gives zero or a
                            // negative number.
                            TimeSpan remaining = expiration.Subtract(DateTime.Now);
                            this.licenseWarning = string.Format("The DalleMex licence will expire after {0} days.", remaining.Days);
                            // Recording the current hour stops the first timer tick in the same
                            // hour from logging the warning a second time.
                            this.licenseWarningLastOutput = DateTime.Now.Hour;
                            log.WarnFormat(licenseWarning);
                        }
                        catch (Exception ex)
                        {
                            // do nothing
                        }
                    }
                }
            }
            // Reached only when the mode is Volume or when the license is valid, since an invalid
            // license has already returned.
            License.HNLicense.DisposeType();
            // initialize settings
            try
            {
                // The start arguments are not used; the configuration is built without them.
                this.configuration = new HNConfigurationPublishingServer();

                if (this.configuration == null) { throw new Exception("Configuration not loaded"); }

                this.outputFolder = this.configuration.KnowledgeTransformation.OutputDirectory;
                this.masterIndexConnectionString = this.configuration.MasterIndex.Connection;

                this.transformers = new Dictionary<string, HNTransformer>();
                // Each configured transformer is loaded and stored under its configuration name.
                // Dictionary.Add throws on a duplicate name, and the catch below then marks the
                // start as failed.
                for (int t = 0, l = this.configuration.Transformers.Count; t < l; t++)
                {
                    DalleMex.Common.Configuration.PublishingServer.HNTransformer transformerConfig = this.configuration.Transformers[t];
                    HNTransformer transformer = HNTransformer.LoadType(transformerConfig, this.configuration);
                    this.transformers.Add(transformer.TransformerConfiguration.Name, transformer);
                }
                // A missing default transformer only logs a warning. A later request that needs
                // the "*" fallback throws KeyNotFoundException, and that ends the whole pass
                // through the outer catch of timer_Elapsed.
                if (!this.transformers.ContainsKey("*") || (this.transformers["*"] == null))
                {
                    log.Warn("Default transformer has not been configured");
                }

                string queueUrl = this.configuration.KnowledgeTransformation.ConversionUrl;
                if ((queueUrl.StartsWith("http://")) || (queueUrl.StartsWith("https://")))
                {
                    this.conversionQueueWebService = new hnktconversionwebservice.HNKTConversionWebService();
                    // Calls to the conversion web service authenticate with the service process's
                    // own network credentials.
                    this.conversionQueueWebService.Credentials = CredentialCache.DefaultNetworkCredentials;
                    this.conversionQueueWebService.Url = queueUrl;
                }
                else
                {
                    this.conversionQueueFileSystem = new HNQueue(queueUrl);
                }

                // The output queue always lives in the configured output folder, whichever
                // transport the conversion queue uses.
                this.outputQueue = new HNQueue(this.outputFolder);

                // start timer
                timer.Interval = this.configuration.KnowledgeTransformation.ServiceInterval;
                // The interval is set before Start, so the 5000 ms value from InitializeComponent
                // only applies if this line is never reached.
                timer.Start();
                cancelTimer.Interval = this.configuration.KnowledgeTransformation.ServiceInterval;
                cancelTimer.Start();

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the service stays in the running
                // state with no timers started. Setting serviceStopped keeps any handler that does
                // run from restarting its timer.
                log.FatalFormat("Output service failed to start [{0}]", ex.Message);
                serviceStopped = true;
            }
		}

        /// <summary>
        /// Stops the service.
        /// </summary>
        protected override void OnStop()
		{
            // Set before anything is stopped, so a pass that is still running sees it in its
            // finally and abort handlers. It then does not restart its timer, and it returns the
            // interrupted request to its original status.
            serviceStopped = true;
            if (timer != null) { timer.Stop(); }
            try {
                // Aborting raises ThreadAbortException inside timer_Elapsed. Any exception from
                // Abort itself, such as the thread having already finished, is ignored.
                if (transformerThread != null) { transformerThread.Abort(); }
            } catch { }
		}

		/// <summary>
		/// Raised by a timer, this method checks the message queue for new requests and processes the first one in the queue.
		/// </summary>
		/// <param name="sender">Object raising the event.</param>
		/// <param name="e">Event arguments.</param>
		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
            // Exposes the thread running this pass so that OnStop and cancelTimer_Elapsed can
            // abort it.
            transformerThread = Thread.CurrentThread;
            currentRequestId = null;
            try
            {
                // output info on possible license problems
                if (!string.IsNullOrEmpty(this.licenseWarning))
                {
                    // Repeats the license warning once whenever the clock hour differs from the
                    // hour of the last output.
                    if (this.licenseWarningLastOutput != DateTime.Now.Hour)
                    {
                        log.WarnFormat(this.licenseWarning);
                        this.licenseWarningLastOutput = DateTime.Now.Hour;
                    }
                }

                string requestId = null;
                string outputToken = null;
                HNSqlRequest request = null;
                HNOutputQueueInfo queueInfo = null;
                HNTransformer transformer;
                // One timestamp is taken per pass and passed to every GetNextRequest call in this
                // pass.
                DateTime cancelDate = DateTime.Now;

                #region   delete   ///////

                // Delete stage: removes the folder of each request in delete status. A request is
                // dropped from the queue only when its folder is gone, otherwise it is put back
                // into delete.
                string queueName = HNQueueStatus.Delete;
                try
                {
                    log.Debug("looking for requests [delete]");
                    requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);

                    // GetNextRequest returning null or an empty string ends the stage.
                    while (!string.IsNullOrEmpty(requestId))
                    {
                        if (HNTransformer.DeleteFolder(Path.Combine(this.outputFolder, requestId)))
                        {
                            this.outputQueue.RemoveRequest(requestId);
                        }
                        else
                        {
                            this.outputQueue.ChangeRequestStatus(requestId, queueName);
                        }

                        //read next request from queue
                        requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);
                    }
                }
                catch (ThreadAbortException ex)
                {
                    // When the service is stopping, the interrupted request is put back into
                    // delete status. ThreadAbortException is raised again at the end of each catch
                    // block, so the rest of the pass is skipped and only the finally blocks still
                    // run.
                    if (serviceStopped && !string.IsNullOrEmpty(requestId))
                    {
                        this.outputQueue.ChangeRequestStatus(requestId, queueName);
                    }
                }

                #endregion //  delete  ////////

                #region  retry   //////

                // Retry stage: each request in retry status, which is where a processed pending
                // request ends up, is moved back to pending. This makes it pass through the
                // pending stage again.
                queueName = HNQueueStatus.Retry;
                log.Debug("looking for requests [retry]");
                requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);

                while (!string.IsNullOrEmpty(requestId))
                {
                    this.outputQueue.ChangeRequestStatus(requestId, HNQueueStatus.Pending);
                    //read next request from queue
                    requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);
                }
                #endregion  //  retry  /////


                #region  inprogress   //////

                // Inprogress stage: any request still marked inprogress when a pass begins is
                // reset to pending, so the pending stage below handles it again.
                queueName = HNQueueStatus.InProgress;
                log.Debug("looking for requests [inprogress]");
                requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);

                while (!string.IsNullOrEmpty(requestId))
                {
                    log.InfoFormat("Changing status of request '{0}' to 'pending'", requestId);
                    this.outputQueue.ChangeRequestStatus(requestId, HNQueueStatus.Pending);
                    //read next request from queue
                    requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);
                }

                #endregion  //  inprogress  ///////


                #region  pending  ////////

                // Pending stage: each request is loaded, checked against the conversion queue and,
                // when ready, transformed. Its status is then set from the outcome.
                queueName = HNQueueStatus.Pending;
                log.Debug("looking for requests [pending]");
                requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);

                while (!string.IsNullOrEmpty(requestId))
                {
                    try
                    {
                        // Published for cancelTimer_Elapsed, which aborts this thread when it
                        // receives a cancel for this id.
                        currentRequestId = requestId;
                        string path = Path.Combine(this.outputFolder, requestId);
                        // The request is read from its folder under outputFolder. For example,
                        // request id "abc" is read from outputFolder\abc.
                        request = HNSqlRequest.Deserialize(path, this.masterIndexConnectionString);

                        // A request owned by another machine is removed here. Its folder is
                        // deleted, or, if that fails, it is marked delete so the delete stage of a
                        // later pass retries.
                        if (!request.IsAssignedToCurrentMachine())
                        {
                            // another server is responsible
                            if (HNTransformer.DeleteFolder(request.FolderPath))
                            {
                                this.outputQueue.RemoveRequest(request.Token);
                            }
                            else
                            {
                                this.outputQueue.ChangeRequestStatus(request.Token, HNQueueStatus.Delete);
                            }

                            if (request != null) { request.Dispose(); }
                            // The next request is fetched here because continue skips the fetch at
                            // the bottom of the loop.
                            requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);
                            continue;
                        }

                        // Starts as true. It stays true when there are no pending formats and the
                        // conversion status is neither pending nor inprogress, so the request goes
                        // straight to transformation.
                        bool readyToPublish = true;

                        // The queue info is kept in the request folder and records per-format
                        // status and the master index retry flag between passes.
                        queueInfo = new HNOutputQueueInfo(request.FolderPath);

                        bool hasToRetryMasterIndexUpdate = false;
                        // On the first visit, each enabled format of the request is registered so
                        // that later passes can track it.
                        if (queueInfo.IsNewFile)
                        {
                            // initialize formats
                            for (int f = 0, l = request.Formats.Count; f < l; f++)
                            {
                                if (request.Formats[f].IsEnabled)
                                {
                                    queueInfo.AddFormat(request.Formats[f].Name);
                                }
                            }
                            
                        }
                        else
                        {
                            // get info from queueInfo
                            hasToRetryMasterIndexUpdate = queueInfo.HasToRetryMasterIndexUpdate;
                            if (log.IsDebugEnabled) { log.DebugFormat("request [{0}] has to retry MasterIndex update: {1}", request.Token, hasToRetryMasterIndexUpdate); }
                        }

                        if (log.IsDebugEnabled) { log.DebugFormat("queueInfo.HasPendingFormats '{0}';  hasToRetryMasterIndexUpdate: {1}", queueInfo.HasPendingFormats, hasToRetryMasterIndexUpdate); }

                        // only convert in case of publishing new formats or changed config (force retransform)
                        // documents in staging are not converted anymore
                        string conversionStatus = queueInfo.GetConversionStatus();
                        // The conversion queue is consulted only while formats or the conversion
                        // itself are outstanding. Otherwise the request skips straight to
                        // transformation.
                        if (queueInfo.HasPendingFormats || (conversionStatus == HNQueueInfoStatus.Pending) || (conversionStatus == HNQueueInfoStatus.InProgress))
                        {
                            // no retry and publish
                            if (!hasToRetryMasterIndexUpdate && (request.Document.PubAction.Value == "Publish"))
                            {
                                // knowledge transformation
                                XmlDocument statusDoc = null;
                                // formatNodes stays null on the web service path and when the file
                                // queue returns no XML. That null value also skips the
                                // status-saving block further down.
                                XmlNodeList formatNodes = null;


                                #region  use webservice    ///////////

                                // Web service path: Track returns an element whose Status
                                // attribute decides what happens next.
                                if (this.conversionQueueWebService != null)
                                {
                                    if (log.IsDebugEnabled) { log.DebugFormat("tracking conversion queue for finished request [{0}] [webservice]", request.Token); }

                                    XmlElement queueRequestInfo = this.conversionQueueWebService.Track(request.Token);


                                    // Completed and Failed both download the zipped conversion and
                                    // unpack it into the request folder. Any other status leaves
                                    // the request not ready.
                                    switch (queueRequestInfo.Attributes["Status"].Value)
                                    {
                                        case HNQueueStatus.Completed:

                                            queueInfo.OnConversionCompleted();

                                            // get formats and unzip them in output folder
                                            byte[] zipped = this.conversionQueueWebService.GetConversion(request.Token);
                                            ZipUtilities.Unzip(zipped, path, true);

                                            break;
                                        case HNQueueStatus.Failed:

                                            queueInfo.OnConversionFailed();

                                            // get formats and unzip them in output folder
                                            zipped = this.conversionQueueWebService.GetConversion(request.Token);
                                            ZipUtilities.Unzip(zipped, path, true);

                                            break;
                                        default:

                                            // The conversion is still running, so the request is
                                            // put back into pending further down rather than being
                                            // transformed.
                                            readyToPublish = false;
                                            break;
                                    }
                                #endregion

                                }
                                else
                                {
                                    #region  use filesystem

                                    if (log.IsDebugEnabled) { log.DebugFormat("tracking conversion queue for finished request [{0}] [filesystem]", request.Token); }
                                    // File-system path: returns the conversion status together
                                    // with XML that lists one format element per format.
                                    HNQueue.RequestInfo queueRequestInfo = this.conversionQueueFileSystem.GetRequestStatusWithFormats(request.Token);
                                    if (!string.IsNullOrEmpty(queueRequestInfo.InnerXml))
                                    {
                                        statusDoc = new XmlDocument();
                                        statusDoc.LoadXml(queueRequestInfo.InnerXml);
                                        // Selects the format children of the root. For example,
                                        // <r><format name="pdf" status="completed" ticks="1"/></r>
                                        // yields one node.
                                        formatNodes = statusDoc.SelectNodes("/*/format");
                                        if (log.IsDebugEnabled) { log.DebugFormat("queueRequestInfo: '{0}' [{1}] [{2}]", queueRequestInfo.Status, formatNodes.Count, statusDoc.OuterXml); }
                                    }
                                    else if (log.IsDebugEnabled)
                                    {
                                        log.DebugFormat("queueRequestInfo: '{0}' [{1}]", queueRequestInfo.Status, queueRequestInfo.InnerXml);
                                    }

                                    switch (queueRequestInfo.Status)
                                    {
                                        case HNQueueStatus.Completed:

                                            queueInfo.OnConversionCompleted();
                                            if (log.IsDebugEnabled) { log.DebugFormat("queueRequestInfo: '{0}' [{1}]", queueRequestInfo.Status, queueRequestInfo.InnerXml); }

                                            // get formats and copy to output folder
                                            this.copyFolder(Path.Combine(this.conversionQueueFileSystem.QueueFolder, request.Token), path, false);
                                            // if formats are publised and copied to output folder, delete them in queue
                                            if (this.deleteFolder(Path.Combine(this.conversionQueueFileSystem.QueueFolder, request.Token)))
                                            {
                                                this.conversionQueueFileSystem.RemoveRequest(request.Token);
                                            }
                                            else
                                            {
                                                this.conversionQueueFileSystem.ChangeRequestStatus(request.Token, HNQueueStatus.Delete);
                                            }

                                            break;
                                        case HNQueueStatus.Failed:

                                            // Failed is handled like Completed: whatever output
                                            // exists is copied, and the queue entry is cleaned up.
                                            queueInfo.OnConversionFailed();

                                            // get formats and copy to output folder
                                            this.copyFolder(Path.Combine(this.conversionQueueFileSystem.QueueFolder, request.Token), path, false);
                                            // if formats are publised and copied to output folder, delete them in queue
                                            if (this.deleteFolder(Path.Combine(this.conversionQueueFileSystem.QueueFolder, request.Token)))
                                            {
                                                this.conversionQueueFileSystem.RemoveRequest(request.Token);
                                            }
                                            else
                                            {
                                                this.conversionQueueFileSystem.ChangeRequestStatus(request.Token, HNQueueStatus.Delete);
                                            }

                                            break;
                                        case HNQueueStatus.InProgress:

                                            // While the conversion is in progress the request is
                                            // normally not ready. A single finished format below
                                            // can make it ready for a partial publish.
                                            readyToPublish = false;

                                            // With WaitForAllFormats set, or with no format list
                                            // to inspect, the request waits until the whole
                                            // conversion has finished.
                                            if (this.configuration.KnowledgeTransformation.WaitForAllFormats || (formatNodes == null))
                                            {
                                                // kludge: try to retransform at least a document with format(s), when all format conversions are ready
                                                // irrelevant when the current request status is 'completed' or 'failed'
                                                // in case of status 'inprogress' all formats have been converted already and we should retransform, 
                                                // for it 'request.Formats[<name>]' has to have the necessary references to the 'queueRequestInfo' xml nodes
                                                // otherwise retransforming won't produce any format files
                                                // the formats we're waiting for also may have been disabled by other configuration tools in the meantime (e.g. wikiwcwebapp configurator)

                                                break;
                                            }

                                            // get formats
                                            string conversionPath = Path.Combine(this.conversionQueueFileSystem.QueueFolder, request.Token);
                                            string formatName;
                                            for (int i = 0, l = formatNodes.Count; i < l; i++)
                                            {
                                                formatName = formatNodes[i].Attributes["name"].Value;
                                                // Only formats that the queue info still marks
                                                // pending are taken over. This avoids copying a
                                                // format that has already been handled or cancelled.
                                                if (queueInfo.GetFormatStatus(formatName) == HNQueueInfoStatus.Pending)
                                                {
                                                    HNFormat format = request.Formats[formatName];
                                                    // The request's own format entry must still exist
                                                    // and be enabled, since it may have been switched
                                                    // off after the conversion started.
                                                    if ((format != null) && format.IsEnabled)
                                                    {
                                                        // A format is taken only when the queue reports it
                                                        // completed and its output folder exists. For
                                                        // example, a node with name "pdf" needs
                                                        // conversionPath\pdf to exist.
                                                        if ((formatNodes[i].Attributes["status"].Value == HNQueueInfoStatus.Completed) &&
                                                            Directory.Exists(Path.Combine(conversionPath, formatName)))
                                                        {
                                                            copyFolder(Path.Combine(conversionPath, formatName), Path.Combine(path, formatName), false);
                                                            // The hypertext format also carries the hnxml and
                                                            // prehnxml folders, which sit beside it in the
                                                            // conversion folder.
                                                            if (formatName == HNFormat.HypertextFormat.Name)
                                                            {
                                                                // kludge: hypertext retransformation for blossoming (hnxml folder is part of the hypertext)
                                                                copyFolder(Path.Combine(conversionPath, "hnxml"), Path.Combine(path, "hnxml"), false);
                                                                copyFolder(Path.Combine(conversionPath, "prehnxml"), Path.Combine(path, "prehnxml"), false);
                                                            }
                                                            log.DebugFormat("conversion of format[{0}] completed", formatName);

                                                            // always create a temporary hyperdocument so that publish topics can be extracted for staging pages
                                                            queueInfo.SetPublishTopicsMode();

                                                            // One finished format is enough to publish the
                                                            // request while the remaining formats keep
                                                            // converting.
                                                            readyToPublish = true;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        default:
                                            readyToPublish = false;
                                            break;
                                    }
                                }
                                #endregion

                                // save status of conversion to queueinfo
                                if (readyToPublish && (formatNodes != null))
                                {
                                    // Any error while reading the node attributes is swallowed.
                                    // The statuses updated so far are still saved by the Save call
                                    // below.
                                    try
                                    {
                                        string formatName;
                                        string formatStatus;
                                        string formatTicks;
                                        for (int i = 0, l = formatNodes.Count; i < l; i++)
                                        {
                                            formatName = formatNodes[i].Attributes["name"].Value;
                                            formatStatus = formatNodes[i].Attributes["status"].Value;
                                            formatTicks = formatNodes[i].Attributes["ticks"].Value;
                                            // Stores the name, status and ticks that the
                                            // conversion queue reported for this format in the
                                            // queue info.
                                            queueInfo.ChangeFormatConversionStatus(formatName, formatStatus, formatTicks);
                                            // if not canceled, update request status
                                            if (queueInfo.GetFormatStatus(formatName) == HNQueueInfoStatus.Pending)
                                            {
                                                // A format still pending in the queue info whose
                                                // conversion has ended, for example with completed
                                                // or failed, is moved to inprogress. Formats whose
                                                // conversion is pending or inprogress stay pending.
                                                switch (formatStatus)
                                                {
                                                    case HNQueueInfoStatus.Pending:
                                                    case HNQueueInfoStatus.InProgress:
                                                        break;
                                                    default:
                                                        queueInfo.ChangeFormatStatus(formatName, HNQueueInfoStatus.InProgress);
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    // Writes the updated queue info back so that the next pass
                                    // sees these format statuses.
                                    queueInfo.Save();
                                }
                            }
                        }

                        // check is a request can be published if there was no error in output for format conversion
                        if (readyToPublish)
                        {
                            // start transformation
                            outputToken = (string)request.Document.Transformer;
                            // A transformer name of "default", in any letter case, maps to the "*"
                            // key. For example, "Default" becomes "*".
                            if (string.Equals(outputToken, "default", StringComparison.CurrentCultureIgnoreCase))
                            {
                                outputToken = "*";
                            }

                            transformer = null;
                            // An unknown name throws KeyNotFoundException, which is swallowed
                            // here, so the null check below falls back to "*".
                            try { transformer = this.transformers[outputToken]; }
                            catch { }
                            if (transformer == null)
                            {
                                transformer = this.transformers["*"];
                            }
                            transformer.TransformOutput(request);

                            // save request to file
                            if (request.IsDirty)
                            {
                                // The request is written back to its folder only when the
                                // transformation has changed it.
                                request.Serialize(path);
                            }

                            // only change the status if it has not been changed in the meantime (e.g. by a cancel request)
                            if (this.outputQueue.GetRequestStatus(request.Token).Status == HNQueueStatus.InProgress)
                            {
                                // change request status to retry
                                this.outputQueue.ChangeRequestStatus(request.Token, HNQueueStatus.Retry);
                            }
                        }
                        else
                        {
                            // A request whose conversion is not ready goes back to pending so that
                            // a later pass checks it again.
                            this.outputQueue.ChangeRequestStatus(request.Token, HNQueueStatus.Pending);
                        }

                        if (request != null) { request.Dispose(); }
                    }
                    catch (ThreadAbortException ex)
                    {
                        // Raised by OnStop or by a matching cancel. Only a stopping service
                        // returns the request to its pending status, so it is picked up after a
                        // restart.
                        log.DebugFormat("service has{0} been stopped", (serviceStopped)?"":" not");

                        if (serviceStopped)
                        {
                            log.DebugFormat("requestId: {0}; status: {1}", requestId, queueName);
                            if (!string.IsNullOrEmpty(requestId))
                            {
                                this.outputQueue.ChangeRequestStatus(requestId, queueName);
                            }
                        }
                    }
                    finally
                    {
                        try
                        {
                            // Runs after every outcome, including exceptions. A request left
                            // inprogress by an error is moved to retry so a later pass tries it
                            // again.
                            if (!string.IsNullOrEmpty(requestId) && (this.outputQueue.GetRequestStatus(requestId).Status == HNQueueStatus.InProgress))
                            {
                                this.outputQueue.ChangeRequestStatus(requestId, HNQueueStatus.Retry);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.WarnFormat("Failed to change status of request '{0}' [{1}]", requestId, ex.Message);
                        }

                    }

                    //read next request from queue
                    requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);
                }

                #endregion   //  pending //////

            }
            catch (Exception ex)
            {
                // Any exception that escapes a stage ends the whole pass. The requests not yet
                // reached wait for the next tick.
                log.ErrorFormat("Failed to start transformation output [{0}]", ex.Message);
            }
            finally
            {
                transformerThread = null;
                currentRequestId = null;
                // The timer is one-shot, so the next pass happens only if it is restarted here. It
                // is not restarted once the service is stopping.
                if (!serviceStopped) { this.timer.Start(); }
            }
		}

        /// <summary>
        /// Cancels requests in cancel status. If the pending stage is working on the same request,
        /// its thread is aborted, and then the request folder is deleted.
        /// </summary>
        private void cancelTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            string requestId;
            try
            {
                DateTime cancelDate = DateTime.Now;
                string queueName = "cancel";
                log.Debug("looking for requests [cancel]");
                requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);

                while (!string.IsNullOrEmpty(requestId))
                {
                    try
                    {
                        // Reads the static fields written by the other timer's thread. A match
                        // means the pending stage is working on this very request, so that pass is
                        // aborted.
                        if (currentRequestId == requestId)
                        {
                            transformerThread.Abort();
                        }
                        // The request is dropped from the queue only when its folder is gone. If
                        // the delete fails, it is parked as pendingcancel.
                        if (deleteFolder(Path.Combine(this.outputFolder, requestId)))
                        {
                            this.outputQueue.RemoveRequest(requestId);
                        }
                        else
                        {
                            this.outputQueue.ChangeRequestStatus(requestId, "pendingcancel");
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("Failed to cancel request '{0}' [{1}]", requestId, ex.Message);
                        // Any failure, including a failed abort, also parks the request as
                        // pendingcancel instead of dropping it.
                        this.outputQueue.ChangeRequestStatus(requestId, "pendingcancel");
                    }

                    //read next request from queue
                    requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);
                }

                // Requests parked as pendingcancel are put back into cancel so that the cancel
                // loop handles them again.
                queueName = "pendingcancel";
                log.Debug("looking for requests [pendingcancel]");
                requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);

                while (!string.IsNullOrEmpty(requestId))
                {
                    this.outputQueue.ChangeRequestStatus(requestId, "cancel");
                    //read next request from queue
                    requestId = this.outputQueue.GetNextRequest(queueName, cancelDate);
                }

            }
            catch (Exception ex)
            {
                log.ErrorFormat("Failed to cancel requests [{0}]", ex.Message);
            }
            finally
            {
                // Restarts the one-shot cancel timer unless the service is stopping.
                if (!serviceStopped) { this.cancelTimer.Start(); }
            }
        }

        /// <summary>
        /// Wraps the DirectoryInfo overload so callers can pass plain paths.
        /// </summary>
        private void copyFolder(string fromFolder, string toFolder, bool overwrite)
        {
            this.copyFolder(new DirectoryInfo(fromFolder), new DirectoryInfo(toFolder), overwrite);
        }
        /// <summary>
        /// Copies depth-first, handling subfolders before the files of the current folder. With
        /// overwrite false, a file that already exists in the target is skipped. For example,
        /// copying A containing x and sub\y into B creates B\sub\y first and then copies B\x.
        /// </summary>
        private void copyFolder(DirectoryInfo fromFolder, DirectoryInfo toFolder, bool overwrite)
        {
            DirectoryInfo[] directories = fromFolder.GetDirectories();
            for (int i = 0; i < directories.Length; i++)
            {
                copyFolder(directories[i], new DirectoryInfo(Path.Combine(toFolder.FullName, directories[i].Name)), overwrite);
            }
            // Create also makes any missing parent folders, so an empty source folder still
            // produces its target folder.
            if (!toFolder.Exists) { toFolder.Create(); }
            FileInfo[] files = fromFolder.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                if (!File.Exists(Path.Combine(toFolder.FullName, files[i].Name)) || overwrite)
                {
                    files[i].CopyTo(Path.Combine(toFolder.FullName, files[i].Name), true);
                }
            }
        }

        /// <summary>
        /// Returns true when the folder has been deleted or never existed, and false when the
        /// delete throws, for example because a file is locked.
        /// </summary>
        private bool deleteFolder(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Disposes the container when disposing explicitly, then lets ServiceBase release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Creates both timers as one-shot timers with a 5000 ms interval, which OnStart replaces
        /// with the configured value, and sets the service name.
        /// </summary>
        private void InitializeComponent()
        {
            this.timer = new System.Timers.Timer();
            this.cancelTimer = new System.Timers.Timer();
            ((System.ComponentModel.ISupportInitialize)(this.timer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cancelTimer)).BeginInit();
            // 
            // timer
            // 
            this.timer.AutoReset = false;
            this.timer.Interval = 5000;
            // 
            // cancelTimer
            // 
            this.cancelTimer.AutoReset = false;
            this.cancelTimer.Interval = 5000;
            this.cancelTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.cancelTimer_Elapsed);
            // 
            // HNKTOutputService
            // 
            this.ServiceName = "HN_KTOutputService";
            ((System.ComponentModel.ISupportInitialize)(this.timer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cancelTimer)).EndInit();

        }

        #endregion

        #endregion //  METHODS
    }
}
