/*
 * Hosts a Windows service that converts queued requests using pools of worker threads, one pool
 * per request priority. OnStart loads the conversion configuration, the work-folder queue and one
 * conversion object per configured entry. It then sizes four thread arrays from per-priority
 * settings, using defaults where none are configured, and starts two one-shot timers. On each
 * tick, the first timer refills empty or finished slots with processThread workers. Each worker
 * pulls request names from the queue, picks a conversion by extension, runs it on a separate
 * thread with a timeout and records the outcome. The second timer handles requests marked for
 * cancel or delete by aborting the worker found in the shared threadsById map and removing the
 * request folder. OnStop sets the stop flags, aborts workers and disposes the queue and
 * conversions.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using DalleMex.Common;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using DalleMex.Conversion;
using log4net;

#endregion

namespace DalleMex.KnowledgeTransformation.ConversionService
{
    /// <summary>
    /// ServiceBase.Run hands RendaLor to the service control manager and blocks until the service
    /// stops.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new RendaLor() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }

    /// <summary>
    /// Its fields are shared between the two timer callbacks and every worker thread they start.
    /// </summary>
    class RendaLor : ServiceBase
    {
        // Write to log
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static flag read by both timer handlers and by workers. When it is true, timers are not
        /// restarted, and an aborted worker puts its request back to Pending instead of logging it
        /// as cancelled.
        /// </summary>
        private static Boolean serviceStopped = false;

        private HNConfigurationConversions configuration;
        private HNQueue queue;
        /// <summary>
        /// One array per priority; each slot holds at most one worker thread, and the array length
        /// is the pool size fixed in OnStart.
        /// </summary>
        private Thread[] threadsHigh, threadsMedium, threadsLow, threadsMulti;
        private HNConversionService.ThreadSetting threadSettingHigh, threadSettingMedium, threadSettingLow, threadSettingMulti;
        /// <summary>
        /// Maps a request name to the worker thread processing it, so cancelTimer_Elapsed can abort
        /// that worker; every access locks on the dictionary itself.
        /// </summary>
        private Dictionary<string, Thread> threadsById;

        /// <summary>
        /// Kept in configuration order; processThread scans them in this order, so an earlier entry
        /// wins when several match a request.
        /// </summary>
        private List<HNConversion> conversions;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Both timers have AutoReset false, so each fires once and its handler restarts it in
        /// finally; a handler therefore never overlaps with itself.
        /// </summary>
        private System.Timers.Timer timer;
        private System.Timers.Timer cancelTimer;

        public RendaLor(): base()
        {
            // Let's load our components that are on the design surface
            this.InitializeComponent();
            // Setup our timer events
            this.timer.Elapsed += new ElapsedEventHandler(this.timer_Elapsed);
            this.cancelTimer.Elapsed += new ElapsedEventHandler(this.cancelTimer_Elapsed);

            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Logs fatal errors raised on any thread; the handler only logs and does not stop the
            // process from terminating.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(domain_UnhandledException);
        }

        private void domain_UnhandledException(Object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            log.FatalFormat("An unhandled exception occured: {0} [{1}] [{2}]", e.Message, e.StackTrace, args.IsTerminating);
        }

        /// <summary>
        /// Everything built here must be ready before the timers start, because timer ticks read
        /// the thread arrays, settings, queue and conversions without checks.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                configuration = new HNConfigurationConversions();
                if (configuration == null)
                {
                    throw new Exception("Configuration not loaded");
                }
                queue = new HNQueue(configuration.WorkFolder);
                if (queue == null)
                {
                    throw new Exception("Queue not loaded");
                }

                // The static default type directory is set before LoadType runs for each
                // configured conversion.
                HNConversion.TypesDefaultDirectory = configuration.TypesDefaultDirectory;
                conversions = new List<HNConversion>();
                for (int i = 0, c = configuration.Conversions.Count; i < c; i++)
                {
                    // Every conversion is bound to the same queue instance.
                    conversions.Add(HNConversion.LoadType(configuration.Conversions[i], queue));
                }

                // Only used when a priority has no explicit thread setting, to take the concurrent
                // requests limit as the pool size.
                HNConfigurationPublishingServer configurationPublishingServer = new HNConfigurationPublishingServer();

                threadsById = new Dictionary<string, Thread>();
                // For each priority, an explicit setting from configuration wins; otherwise a
                // default is built. High, Medium and Low defaults use ConcurrentRequestsLimit
                // threads at AboveNormal, Normal and BelowNormal priority. Multi defaults to a
                // single Lowest-priority thread. All defaults allow 600000 ms, that is 10 minutes,
                // per conversion.
                if (configuration.ConversionService.ThreadSettings.ContainsKey(HNRequestPriority.High))
                {
                    threadSettingHigh = configuration.ConversionService.ThreadSettings[HNRequestPriority.High];
                }
                else
                {
                    threadSettingHigh = new HNConversionService.ThreadSetting();
                    threadSettingHigh.RequestPriority = HNRequestPriority.High;
                    threadSettingHigh.ThreadPriority = ThreadPriority.AboveNormal;
                    threadSettingHigh.Size = configurationPublishingServer.KnowledgeTransformation.ConcurrentRequestsLimit;
                    threadSettingHigh.Timeout = 600000;
                }
                if (configuration.ConversionService.ThreadSettings.ContainsKey(HNRequestPriority.Medium))
                {
                    threadSettingMedium = configuration.ConversionService.ThreadSettings[HNRequestPriority.Medium];
                }
                else
                {
                    threadSettingMedium = new HNConversionService.ThreadSetting();
                    threadSettingMedium.RequestPriority = HNRequestPriority.Medium;
                    threadSettingMedium.ThreadPriority = ThreadPriority.Normal;
                    threadSettingMedium.Size = configurationPublishingServer.KnowledgeTransformation.ConcurrentRequestsLimit;
                    threadSettingMedium.Timeout = 600000;
                }
                if (configuration.ConversionService.ThreadSettings.ContainsKey(HNRequestPriority.Low))
                {
                    threadSettingLow = configuration.ConversionService.ThreadSettings[HNRequestPriority.Low];
                }
                else
                {
                    threadSettingLow = new HNConversionService.ThreadSetting();
                    threadSettingLow.RequestPriority = HNRequestPriority.Low;
                    threadSettingLow.ThreadPriority = ThreadPriority.BelowNormal;
                    threadSettingLow.Size = configurationPublishingServer.KnowledgeTransformation.ConcurrentRequestsLimit;
                    threadSettingLow.Timeout = 600000;
                }
                if (configuration.ConversionService.ThreadSettings.ContainsKey(HNRequestPriority.Multi))
                {
                    threadSettingMulti = configuration.ConversionService.ThreadSettings[HNRequestPriority.Multi];
                }
                else
                {
                    threadSettingMulti = new HNConversionService.ThreadSetting();
                    threadSettingMulti.RequestPriority = HNRequestPriority.Multi;
                    threadSettingMulti.ThreadPriority = ThreadPriority.Lowest;
                    threadSettingMulti.Size = 1;
                    threadSettingMulti.Timeout = 600000;
                }
                // Arrays start with null slots that timer_Elapsed fills. A Size of 0 gives an
                // empty pool for that priority, and a negative Size throws here and fails the
                // start.
                threadsHigh = new Thread[threadSettingHigh.Size];
                threadsMedium = new Thread[threadSettingMedium.Size];
                threadsLow = new Thread[threadSettingLow.Size];
                threadsMulti = new Thread[threadSettingMulti.Size];
                log.DebugFormat("Thread sizes: [{0}, {1}, {2}, {3}]",
                    threadsHigh.Length, threadsMedium.Length, threadsLow.Length, threadsMulti.Length);

                // Both timers use the same configured interval in milliseconds, replacing the 5000
                // ms set in InitializeComponent.
                timer.Interval = configuration.ConversionService.Interval;
                timer.Start();
                cancelTimer.Interval = configuration.ConversionService.Interval;
                cancelTimer.Start();
                // Clears the static flag that OnStop sets, so a restart in the same process begins
                // with it reset.
                HNTask.StopImmediately = false;

                serviceStopped = false;
            }
            catch (Exception e)
            {
                log.FatalFormat("Conversion service failed to start [{0}]", e.Message);
                // Marking the service stopped keeps timers from restarting, and rethrowing makes
                // the service control manager treat the start as failed.
                serviceStopped = true;
                throw e;
            }
        }


        /// <summary>
        /// Order matters here. The stop flag is set before workers are aborted, so the
        /// ThreadAbortException handler in processThread requeues the current request as Pending
        /// instead of treating it as cancelled.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                serviceStopped = true;
                HNTask.StopImmediately = true;

                // Only the dispatch timer is stopped here; cancelTimer may still fire once, but
                // its handler will not restart it while serviceStopped is true.
                if (timer != null)
                {
                    timer.Stop();
                }
                // Each pool is aborted inside its own try, so an exception in one pool (for
                // example a null array after a failed OnStart) does not skip the others.
                try
                {
                    for (int i = 0; i < threadsHigh.Length; i++)
                    {
                        if (threadsHigh[i] != null)
                        {
                            threadsHigh[i].Abort();
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    for (int i = 0; i < threadsMedium.Length; i++)
                    {
                        if (threadsMedium[i] != null)
                        {
                            threadsMedium[i].Abort();
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    for (int i = 0; i < threadsLow.Length; i++)
                    {
                        if (threadsLow[i] != null)
                        {
                            threadsLow[i].Abort();
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    for (int i = 0; i < threadsMulti.Length; i++)
                    {
                        if (threadsMulti[i] != null)
                        {
                            threadsMulti[i].Abort();
                        }
                    }
                }
                catch
                {
                }
                if (queue != null)
                {
                    queue.Dispose();
                }
                // Each conversion is disposed and the list emptied; the outer catch keeps any
                // failure here from surfacing out of OnStop.
                for (int i = 0, c = conversions.Count; i < c; i++)
                {
                    conversions[i].Dispose();
                }
                conversions.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps every pool slot occupied. A slot is refilled when it was never used or its worker
        /// is Stopped or Aborted, so a worker that found the queue empty and exited is replaced on
        /// the next tick. For example, with a High pool of 3 where slot 1 is still running, a tick
        /// starts new threads only in slots 0 and 2. Each new thread receives its pool's
        /// ThreadSetting as the start parameter.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                try
                {
                    for (int i = 0; i < threadsHigh.Length; i++)
                    {
                        if (threadsHigh[i] == null || threadsHigh[i].ThreadState == ThreadState.Stopped
                            || threadsHigh[i].ThreadState == ThreadState.Aborted)
                        {
                            threadsHigh[i] = new Thread(new ParameterizedThreadStart(this.processThread));
                            threadsHigh[i].Priority = threadSettingHigh.ThreadPriority;
                            threadsHigh[i].Start(threadSettingHigh);
                        }
                    }

                    for (int i = 0; i < threadsMedium.Length; i++)
                    {
                        if (threadsMedium[i] == null || threadsMedium[i].ThreadState == ThreadState.Stopped
                            || threadsMedium[i].ThreadState == ThreadState.Aborted)
                        {
                            threadsMedium[i] = new Thread(new ParameterizedThreadStart(this.processThread));
                            threadsMedium[i].Priority = threadSettingMedium.ThreadPriority;
                            threadsMedium[i].Start(threadSettingMedium);
                        }
                    }

                    for (int i = 0; i < threadsLow.Length; i++)
                    {
                        if (threadsLow[i] == null || threadsLow[i].ThreadState == ThreadState.Stopped
                            || threadsLow[i].ThreadState == ThreadState.Aborted)
                        {
                            threadsLow[i] = new Thread(new ParameterizedThreadStart(this.processThread));
                            threadsLow[i].Priority = threadSettingLow.ThreadPriority;
                            threadsLow[i].Start(threadSettingLow);
                        }
                    }

                    for (int i = 0; i < threadsMulti.Length; i++)
                    {
                        if (threadsMulti[i] == null || threadsMulti[i].ThreadState == ThreadState.Stopped
                            || threadsMulti[i].ThreadState == ThreadState.Aborted)
                        {
                            threadsMulti[i] = new Thread(new ParameterizedThreadStart(this.processThread));
                            threadsMulti[i].Priority = threadSettingMulti.ThreadPriority;
                            threadsMulti[i].Start(threadSettingMulti);
                        }
                    }



                }
                catch (Exception ex)
                {
                    // An exception while starting one thread skips the remaining slots for this
                    // tick; they are tried again on the next tick.
                    log.ErrorFormat("Failed to start service thread [{0}]", ex.Message);
                }
            }
            finally
            {
                // Restarting in finally keeps polling going even after an error, until OnStop sets
                // serviceStopped.
                if (!serviceStopped)
                {
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Worker loop for one pool slot. It takes names from the queue for its priority until
        /// GetNextRequest returns null or empty, then returns so timer_Elapsed can replace it. Each
        /// request runs its conversion on an inner thread, so the worker can enforce the timeout
        /// with Join.
        /// </summary>
        private void processThread(Object param)
        {
            HNConversionService.ThreadSetting threadSetting = (HNConversionService.ThreadSetting)param;
            // Inner conversion thread for the current request, declared outside the loop so the
            // outer finally can still abort it if the worker itself is aborted.
            Thread thread = null;


            try
            {
                // Get request
                String name = queue.GetNextRequest(threadSetting.RequestPriority);
                HNRequest request = null;
                HNConversion matchedConversion = null;
                HNConversion defaultConversion = null;

                while (!String.IsNullOrEmpty(name))
                {
                    lock (threadsById)
                    {
                        // Registered before any work, so the cancel timer can find and abort this
                        // worker. This line is outside the inner try, so if the name is already
                        // registered, Add throws into the outer catch and the worker ends.
                        threadsById.Add(name, Thread.CurrentThread);
                    }
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Start processing request '{0}' [{1}]", name, threadSetting.RequestPriority);
                    }

                    thread = null;
                    // Reset for each request and only set once a conversion is chosen, so an
                    // unmatched request is never marked for deletion.
                    Boolean removeAfterFinish = false;
                    try
                    {
                        // Get request details
                        String path = Path.Combine(queue.QueueFolder, name);

                        // The same combined path is what cancelTimer_Elapsed deletes as a folder,
                        // so each request has its own entry under QueueFolder.
                        request = HNRequest.Deserialize(path);

                        log.InfoFormat("Processing request '{0}'", name);
                        queue.ChangeRequestStatus(name, HNQueueStatus.InProgress);

                        String extension = request.FileExtension;
                        matchedConversion = null;
                        defaultConversion = null;
                        // The first conversion whose Extensions string contains the request
                        // extension and whose Matches accepts the request wins at once. Otherwise,
                        // the first matching conversion whose Extensions ends with ".*" is used as
                        // a fallback. Contains is a substring test, so ".doc" also matches an
                        // Extensions value of ".docx;.pdf". An empty request extension can only
                        // use the fallback.
                        for (int i = 0, c = conversions.Count; i < c; i++)
                        {
                            String extensions = conversions[i].Configuration.Extensions;
                            Boolean matches = conversions[i].Matches(request);

                            if (!String.IsNullOrEmpty(extension) && extensions.Contains(extension))
                            {
                                if (matches)
                                {
                                    matchedConversion = conversions[i];
                                    break;
                                }
                            }
                            // Only the first matching ".*" entry is kept; later ones are ignored
                            // once a fallback is found.
                            if (defaultConversion == null && extensions.EndsWith(".*"))
                            {
                                if (matches)
                                {
                                    defaultConversion = conversions[i];
                                }
                            }
                        }
                        if (matchedConversion == null && defaultConversion != null)
                        {
                            matchedConversion = defaultConversion;
                        }
                        if (matchedConversion != null)
                        {
                            log.DebugFormat("Using conversion '{0}'", matchedConversion.Configuration.Name);
                        }

                        if (matchedConversion == null)
                        {
                            log.ErrorFormat("Request '{0}' failed [Unsupported file extension '{1}']", name, extension);
                            // No candidate found: the request fails, and removeAfterFinish stays
                            // false, so its entry is kept.
                            queue.ChangeRequestStatus(name, HNQueueStatus.Failed);
                        }
                        else
                        {
                            // Read before converting, so DeleteAfterFinish applies whatever the
                            // outcome, except when the worker is aborted during a stop.
                            removeAfterFinish = matchedConversion.Configuration.DeleteAfterFinish;

                            // Do Conversion
                            HNConversionThreadStartInfo startParams = new HNConversionThreadStartInfo(path);

                            // Handed to the conversion through startParams; after a timeout, the
                            // worker blocks until this event is set before recording the failure.
                            AutoResetEvent evt = new AutoResetEvent(false);
                            startParams.ConversionProcessWaitHandle = evt;
                            thread = new Thread(new ParameterizedThreadStart(matchedConversion.Convert));
                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat("Starting conversion thread [{0}]", threadSetting.RequestPriority);
                            }
                            thread.Start(startParams);

                            // Wait for [Timeout] milliseconds
                            if (thread.Join(threadSetting.Timeout))
                            {
                                // Join returned in time, so the outcome comes from the
                                // ProcessStatus that the conversion left in startParams.
                                if (startParams.ProcessStatus == HNProcessStatus.Success)
                                {
                                    log.InfoFormat("Request '{0}' completed", name);
                                    queue.ChangeRequestStatus(name, HNQueueStatus.Completed);
                                }
                                else
                                {
                                    log.ErrorFormat("Request '{0}' failed", name);
                                    queue.ChangeRequestStatus(name, HNQueueStatus.Failed);
                                }
                            }
                            else
                            {
                                // Timeout path. With a Timeout of 600000, a conversion still
                                // running after 10 minutes is told to abort and its request is
                                // marked failed.
                                log.Info("Aborting conversion ...");
                                matchedConversion.Abort();
                                evt.WaitOne();
                                log.ErrorFormat("Request '{0}' timed out", name);
                                queue.ChangeRequestStatus(name, HNQueueStatus.Failed);
                            }

                            // Stored after completed, failed and timed-out conversions, but not
                            // for unmatched requests or when an exception jumps past this line.
                            queue.ChangeRequestInnerXml(name, startParams.InnerXml);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Hide exception, if service is stopped
                        if (!String.IsNullOrEmpty(name))
                        {
                            // An abort comes either from OnStop, where serviceStopped is true, or
                            // from cancelTimer_Elapsed. On stop, the request goes back to Pending
                            // and is kept; on cancel, only a log line is written. The runtime
                            // rethrows ThreadAbortException at the end of this catch, so after the
                            // finally below, the outer catch ends the worker instead of continuing
                            // the loop.
                            if (serviceStopped)
                            {
                                log.InfoFormat("Request '{0}' will be requeued", name);
                                queue.ChangeRequestStatus(name, HNQueueStatus.Pending);
                                removeAfterFinish = false;
                            }
                            else
                            {
                                log.ErrorFormat("Request '{0}' has been cancelled", name);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (!String.IsNullOrEmpty(name))
                        {
                            log.ErrorFormat("Request '{0}' failed [{1}]", name, e.Message);
                            // Any other error during a request marks it failed, and the loop
                            // continues with the next name.
                            queue.ChangeRequestStatus(name, HNQueueStatus.Failed);
                        }
                    }
                    finally
                    {
                        try
                        {
                            // Marks the request with the Delete status; any error is ignored so
                            // the rest of the cleanup still runs.
                            if (removeAfterFinish)
                            {
                                queue.ChangeRequestStatus(name, HNQueueStatus.Delete);
                            }
                        }
                        catch
                        {
                        }

                        lock (threadsById)
                        {
                            // Unregistered before the name is cleared, so the cancel timer cannot
                            // abort this worker for a request it has already finished.
                            threadsById.Remove(name);
                        }

                        name = null;

                        try
                        {
                            // Also stops an inner conversion thread that is still running when the
                            // worker leaves through an exception or an abort.
                            if (thread != null)
                            {
                                thread.Abort();
                            }
                        }
                        catch
                        {
                        }
                        thread = null;
                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("Conversion thread [{0}] stopped", threadSetting.RequestPriority);
                        }
                        if (request != null)
                        {
                            request.Dispose();
                        }
                    }

                    // get next request
                    name = queue.GetNextRequest(threadSetting.RequestPriority);
                }
            }
            catch (ThreadAbortException)
            {
                // Reached when an abort escapes the loop, including one rethrown after the inner
                // handler; the worker thread then ends.
                log.ErrorFormat("Thread aborted");
            }
            catch (Exception e)
            {
                log.ErrorFormat("Fatal error: {0}", e.Message);
            }
            finally
            {
                // Internal thread
                try
                {
                    // Covers exits that bypass the inner finally, so an inner conversion thread is
                    // not left running once the worker ends.
                    if (thread != null)
                    {
                        thread.Abort();
                    }
                }
                catch
                {
                }
                thread = null;

                // Forces a collection as the worker ends, after its request and conversion thread
                // have been released.
                GC.Collect();
            }
        }

        /// <summary>
        /// Runs two passes over the queue with the same time stamp: first requests with action
        /// "cancel", then those with "delete". For each cancel, the worker registered under that
        /// name is aborted and the request folder is removed. If the folder cannot be deleted, the
        /// request is set to the "cancel" status again instead of being removed.
        /// </summary>
        private void cancelTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Declared outside the try so the error log can name the pass that failed.
            String action = null;

            try
            {
                DateTime now = DateTime.Now;
                action = "cancel";

                String name = queue.GetNextRequest(action, now);
                while (!String.IsNullOrEmpty(name))
                {
                    Thread thread;
                    lock (threadsById)
                    {
                        threadsById.TryGetValue(name, out thread);
                    }
                    // Any live worker is aborted, including one blocked in Join or WaitOne.
                    if (thread != null && thread.IsAlive)
                    {
                        thread.Abort();
                    }
                    // A folder that no longer exists counts as deleted, so its queue entry is
                    // removed too.
                    if (deleteFolder(Path.Combine(queue.QueueFolder, name)))
                    {
                        queue.RemoveRequest(name);
                    }
                    else
                    {
                        queue.ChangeRequestStatus(name, action);
                    }

                    name = queue.GetNextRequest(action, now);
                }

                action = "delete";
                name = queue.GetNextRequest(action, now);
                while (!String.IsNullOrEmpty(name))
                {
                    log.InfoFormat("deleting folder '{0}'", name);
                    // In the delete pass, a folder that fails to delete keeps its queue entry.
                    if (deleteFolder(Path.Combine(queue.QueueFolder, name)))
                    {
                        queue.RemoveRequest(name);
                    }
                    name = queue.GetNextRequest(action, now);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Failed to {0} conversion [{1}]", action, ex.Message);
            }
            finally
            {
                if (!serviceStopped)
                {
                    cancelTimer.Start();
                }
            }
        }

        /// <summary>
        /// Deletes recursively and returns true when the folder is gone afterwards, including when
        /// it never existed. Returns false on any error, such as a file still in use.
        /// </summary>
        private bool deleteFolder(String folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates both timers as one-shot (AutoReset false) with a 5000 ms interval that OnStart
        /// replaces; BeginInit and EndInit bracket the property settings.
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
            this.timer.Interval = 5000D;
            // 
            // cancelTimer
            // 
            this.cancelTimer.AutoReset = false;
            this.cancelTimer.Interval = 5000D;
            this.cancelTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.cancelTimer_Elapsed);
            // 
            // Service1
            // 
            this.ServiceName = "HN_ConversionService";
            ((System.ComponentModel.ISupportInitialize)(this.timer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cancelTimer)).EndInit();
        }
    }
}
