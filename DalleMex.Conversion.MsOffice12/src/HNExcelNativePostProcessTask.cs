/*
 * Post-processes native HTML exports and manages a shared, automated Excel instance. Both
 * post-process tasks read the "inputFile" property, require that file to exist and hand it to
 * HNGlobalNativePostProcessTools.Update. The PowerPoint task first rewrites slide-number
 * placeholders in each slide file listed in pres.xml. HNApplicationSynchronizer pairs a named
 * mutex with an HNApplicationMonitor for the span of a using block. HNExcelApplication keeps one
 * Excel process per slot and counts registered tasks; when the count falls to zero it starts a
 * delayed-stop thread, and a later RegisterTask aborts that thread and either reuses or restarts
 * Excel. RegisterTask, UnregisterTask, CloseDocument and tryStopApplication do their work while
 * holding the named mutex obtained through WaitForMutex.
 */
#region Using directives

using System;
using System.IO;
using System.Reflection;
using log4net;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using DalleMex.Conversion;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;
using Microsoft.Office.Interop.Excel;

#endregion

namespace DalleMex.Conversion.MsOffice12
{
    #region HNExcelNativePostProcessTask
    /// <summary>
    /// Task that only checks the input file and runs the shared post-processing on it; it makes no
    /// Excel calls itself.
    /// </summary>
    public class HNExcelNativePostProcessTask : HNTask
    {
        /// <summary>
        /// log logger
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cfgTask"></param>
        public HNExcelNativePostProcessTask(CfgTask cfgTask)
            : base(cfgTask)
        { }
        #endregion

        #region process
        /// <summary>
        /// process
        /// </summary>
        /// <param name="request"></param>
        /// <param name="queueInfo"></param>
        /// <param name="properties"></param>
        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
        {
            // A missing "inputFile" key yields null, and File.Exists(null) returns false, so that
            // case also ends in the "does not exist" exception.
            string htmlFile = properties["inputFile"];
            try
            {
                // Checking first turns a missing input into one logged error naming the path,
                // instead of a failure deep inside Update.
                if (!File.Exists(htmlFile))
                    throw new Exception(string.Format("Input file '{0}' does not exist", htmlFile));

                // Do additional post processing stuff ...
                HNGlobalNativePostProcessTools.Update(htmlFile);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Failed to post process native HTML file '{0}' [{1}].", htmlFile, ex.Message);
                // A bare throw rethrows the original exception with its stack trace, so the caller
                // still sees the task fail after it has been logged.
                throw;
            }
        }
        #endregion
    }
    #endregion

    #region HNApplicationSynchronizer
    /// <summary>
    /// Intended for a using block: the constructor acquires the mutex and then enters the monitor,
    /// and Dispose undoes these in reverse order.
    /// </summary>
    public class HNApplicationSynchronizer : IDisposable
    {
        #region unpublic vars and consts
        /// <summary>
        /// Logger
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Kept only for the debug messages in the constructor and Dispose.
        /// </summary>
        string mutexName = null;
        /// <summary>
        /// Owned by the thread that ran the constructor; stays null when no mutex name was given.
        /// </summary>
        System.Threading.Mutex synchronizerMutex = null;
        /// <summary>
        /// Optional; null means only the mutex is used.
        /// </summary>
        HNApplicationMonitor appMonitor = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mutexName"></param>
        /// <param name="appMonitor"></param>
        public HNApplicationSynchronizer(string mutexName, HNApplicationMonitor appMonitor)
        {
            this.mutexName = mutexName;
            if (log.IsDebugEnabled) log.DebugFormat("Start synchronizing '{0}'", mutexName);

            // A null or empty name skips the mutex entirely, so Dispose then only exits the
            // monitor and returns early.
            if (!string.IsNullOrEmpty(mutexName))
                this.synchronizerMutex = HNApplicationSynchronizer.WaitForMutex(this.mutexName);
            this.appMonitor = appMonitor;
            // The monitor is entered after the mutex is held, so any monitor bookkeeping runs
            // inside the locked region.
            if (this.appMonitor != null) this.appMonitor.Enter();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // The monitor is exited before the mutex is released, which keeps the exit inside the
            // lock as well.
            if (this.appMonitor != null) this.appMonitor.Exit();
            if (this.synchronizerMutex == null) return;

            // ReleaseMutex throws if the calling thread does not own the mutex, for example when
            // Dispose runs on another thread; the error is swallowed so Close is still attempted.
            try { this.synchronizerMutex.ReleaseMutex(); }
            catch { }

            try { this.synchronizerMutex.Close(); }
            catch { }

            // Reached only when a mutex was held, because of the early return above.
            if (log.IsDebugEnabled) log.DebugFormat("Synchronizing '{0}' finished", this.mutexName);
        }
        #endregion

        #region WaitForMutex
        /// <summary>
        /// Wait for interprocess synchronisation
        /// </summary>
        /// <param name="mutexName"></param>
        /// <returns></returns>
        static public System.Threading.Mutex WaitForMutex(string mutexName)
        {
            // Up to five attempts to open or create the named mutex, sleeping one second after a
            // failed construction such as an access error.
            System.Threading.Mutex synchronizerMutex = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    // initiallyOwned is false, so this opens an existing mutex or creates a new
                    // one without owning it; ownership comes only from WaitOne below.
                    synchronizerMutex = new System.Threading.Mutex(false, mutexName);
                    if (synchronizerMutex != null)
                    {
                        // The first successful construction ends the retry loop.
                        break;
                    }

                    System.Threading.Thread.Sleep(1000);
                }
                catch
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }

            // Environment.TickCount is sampled around the wait to measure how long acquiring the
            // lock took.
            int tickCount = Environment.TickCount;
            try
            {
                // WaitOne with no timeout blocks until this thread owns the mutex.
                // AbandonedMutexException means a previous owner ended without releasing it, but
                // ownership still passes to this thread, so the exception is ignored and work
                // continues.
                synchronizerMutex.WaitOne();
            }
            catch (System.Threading.AbandonedMutexException)
            {
            }

            // Integer subtraction gives the elapsed milliseconds even if TickCount wrapped in
            // between. Example: start 1000 and end 1350 gives 350, which is logged; waits of 10 ms
            // or less are not logged.
            tickCount = Environment.TickCount - tickCount;
            if (tickCount > 10 && log.IsDebugEnabled)
                log.DebugFormat("Mutex locked for {0}ms.", tickCount);
            // The caller now owns the mutex and must call ReleaseMutex and Close on this same
            // thread.
            return synchronizerMutex;
        }
        #endregion
    }
    #endregion

    #region HNExcelApplication
    /// <summary>
    /// One Excel slot, identified by applicationIndex. The taskInfos list acts as a reference count
    /// that decides when the process is stopped.
    /// </summary>
    public class HNExcelApplication
    {
        #region unpublic vars and consts
        /// <summary>
        /// objLogger
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Passed for optional COM parameters that are left at their defaults.
        /// </summary>
        static object comMissing = Missing.Value;
        static object lockObject = new object();
        #endregion

        #region public static vars
        /// <summary>
        /// Every slot uses this same name, so all of them serialize through one named mutex shared
        /// across processes.
        /// </summary>
        public const string ExcelApplicationMutexName = "HNExcelApplication";
        #endregion

        #region public vars
        /// <summary>
        /// Excel application.
        /// </summary>
        public Microsoft.Office.Interop.Excel._Application Application = null;

        /// <summary>
        /// Monitor info.
        /// </summary>
        public HNApplicationMonitor Monitor = null;
        #endregion

        #region public accessors
        /// <summary>
        /// Usage count
        /// </summary>
        public int Usage
        { get { return taskInfos.Count; } }
        #endregion

        #region unpublic vars
        /// <summary>
        /// Used only to label the slot in ToString.
        /// </summary>
        readonly int applicationIndex = -1;
        /// <summary>
        /// Created by UnregisterTask when the last task leaves. RegisterTask and Abort abort it to
        /// cancel a pending shutdown.
        /// </summary>
        System.Threading.Thread delayedStopThread = null;
        /// <summary>
        /// Registered tasks in registration order; Usage returns its count.
        /// </summary>
        List<HNApplicationTaskInfo> taskInfos = new List<HNApplicationTaskInfo>();
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="applicationIndex"></param>
        public HNExcelApplication(int applicationIndex)
        {
            this.applicationIndex = applicationIndex;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Builds a log label such as "Excel application[2] [4312] [Used by 1 tasks] ['abc']", with
        /// "-" in place of the process id when no monitored process exists.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Excel application");
            sb.AppendFormat("[{0}]", this.applicationIndex);
            sb.AppendFormat(" [{0}]", this.Monitor == null || this.Monitor.ApplicationProcess == null ? "-" : this.Monitor.ApplicationProcess.Id.ToString());
            sb.AppendFormat(" [Used by {0} tasks]", this.taskInfos.Count);
            sb.Append(" [");
            for (int i = 0, cnt = this.taskInfos.Count; i < cnt; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.AppendFormat("'{0}'", this.taskInfos[i].Token);
            }
            sb.Append("]");

            return sb.ToString();
        }

        /// <summary>
        /// Under the mutex, cancels any pending stop, makes sure a live Excel exists and appends
        /// the task. Failures are logged as a warning and not thrown, so in that case the task is
        /// not added and the caller is not told.
        /// </summary>
        internal void RegisterTask(string token, string name)
        {
            HNApplicationTaskInfo taskInfo = new HNApplicationTaskInfo(name, token, DateTime.Now);
            System.Threading.Mutex synchronizerMutex = null;
            try
            {
                synchronizerMutex = HNApplicationSynchronizer.WaitForMutex(ExcelApplicationMutexName);
                if (log.IsDebugEnabled) log.DebugFormat("Registering task ({0})", taskInfo.ToString());

                if (this.delayedStopThread != null)
                {
                    if (this.delayedStopThread != null) log.DebugFormat("aborting delayedStopThread [{0}] [{1}]", this.delayedStopThread.ManagedThreadId, this.ToString());
                    // Aborting the sleeping stop thread keeps it from quitting Excel under the new
                    // task. The field keeps the reference, and UnregisterTask aborts and replaces
                    // it when the count next reaches zero.
                    this.delayedStopThread.Abort();
                }

                // A restart is needed when the COM object, the monitor or its process is missing.
                // tryStopApplication nulls Monitor, so the first registration after an idle
                // shutdown always lands here.
                if (this.Application == null || this.Monitor == null || this.Monitor.ApplicationProcess == null)
                {
                    // First try to abort the old one ...
                    if (this.Application != null)
                    {
                        System.Threading.Thread thread = null;
                        try
                        {
                            if (log.IsDebugEnabled) log.DebugFormat("Stopping application [{0}]", this.ToString());
                            // Quit runs on its own thread so a hanging COM call can be bounded by
                            // the Join timeout below.
                            thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.stopApplication));
                            thread.Start();
                            // Polls up to 16 times, 250 ms apart (at most 15 sleeps, 3.75 s),
                            // until the worker has left the Unstarted state.
                            for (int i = 0; i < 16; i++)
                            {
                                if (thread.ThreadState != System.Threading.ThreadState.Unstarted) break;
                                if (i < 15) System.Threading.Thread.Sleep(250);
                            }

                            // Join returns false if stopApplication is still running after
                            // TerminationTimeout; either outcome is only logged.
                            if (thread.Join(HNExcelApplicationManager.TerminationTimeout))
                            { if (log.IsDebugEnabled) log.DebugFormat("Application successfully stopped [{0}]", this.ToString()); }
                            else if (log.IsDebugEnabled) log.DebugFormat("Failed to stop application within {0}ms [{1}]", HNExcelApplicationManager.TerminationTimeout, this.ToString());
                            thread = null;
                        }
                        catch (Exception exc)
                        {
                            if (log.IsDebugEnabled) log.DebugFormat("Failed to stop application [{0}] [{1}].", this.ToString(), exc.Message);
                        }
                        finally
                        {
                            // thread is non-null here only when an exception skipped the
                            // assignment to null, so this abort applies to that path alone.
                            try { if (thread != null) thread.Abort(); }
                            catch { }
                        }
                    }

                    if (this.Monitor != null)
                    {
                        try
                        {
                            // HasExited can itself throw, for example without access to the
                            // process; the outer empty catch covers that so Dispose still runs.
                            if (this.Monitor.ApplicationProcess != null && !this.Monitor.ApplicationProcess.HasExited)
                            {
                                log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id);
                                try { this.Monitor.ApplicationProcess.Kill(); }
                                catch { }
                            }
                        }
                        catch { }

                        // The old monitor is disposed and cleared before a new one is created, so
                        // each slot holds at most one monitor.
                        this.Monitor.Dispose();
                        this.Monitor = null;
                    }

                    // Now start a new one ...
                    log.Debug("Starting a new application ...");

                    // The time is taken before ApplicationClass is created and passed, together
                    // with "excel", to WaitForProcessStart to obtain the process that the monitor
                    // will track.
                    DateTime applicationProcessStartTime = DateTime.Now;
                    this.Application = new Microsoft.Office.Interop.Excel.ApplicationClass();
                    System.Diagnostics.Process newAppProcess = HNApplicationMonitor.WaitForProcessStart("excel", applicationProcessStartTime);
                    this.Monitor = new HNApplicationMonitor(newAppProcess);

                    log.Debug("Configuring application ...");

                    // Keeps Excel hidden and suppresses its dialogs so no prompt can block
                    // automated work.
                    this.Application.Visible = false;
                    this.Application.DisplayAlerts = false;

                    if (log.IsDebugEnabled) log.DebugFormat("Using new application process [{0}]", this.Monitor.ApplicationProcess.Id);
                }
                else if (log.IsDebugEnabled) log.DebugFormat("Using existing application process [{0}]", this.Monitor.ApplicationProcess.Id);

                // The task is counted only after Excel is ready; an exception above skips this
                // line.
                this.taskInfos.Add(taskInfo);
                if (log.IsDebugEnabled) log.DebugFormat("Task ({0}) successfully registered [{1}]", taskInfo.ToString(), this.ToString());
            }
            catch (Exception exc)
            {
                log.WarnFormat("Failed to register task ({0}) [{1}] [{2}]", taskInfo.ToString(), this.ToString(), exc.Message);
            }
            finally
            {
                // If WaitForMutex threw, synchronizerMutex is null, and the resulting
                // NullReferenceException is swallowed by these empty catches.
                try { synchronizerMutex.ReleaseMutex(); }
                catch { }
                try { synchronizerMutex.Close(); }
                catch { }
            }
        }

        /// <summary>
        /// Closes an Excel document.
        /// </summary>
        /// <param name="document"></param>
        public void CloseDocument(Microsoft.Office.Interop.Excel._Workbook document)
        {
            // A null workbook returns at once without taking the mutex.
            if (document == null) return;

            System.Threading.Mutex synchronizerMutex = null;
            try
            {
                synchronizerMutex = HNApplicationSynchronizer.WaitForMutex(ExcelApplicationMutexName);
                // The workbook is closed only while a monitored process exists; otherwise it is
                // left untouched.
                if (this.Monitor != null && this.Monitor.ApplicationProcess != null)
                {
                    log.Debug("Closing the Excel document ...");
                    // if not saved at this point, Excel asks me for saving --> focus the main window causing an unwanted ALT key on the error dialog box.
                    object save = XlSaveAction.xlDoNotSaveChanges;
                    document.Saved = true;
                    // Close takes SaveChanges, Filename and RouteWorkbook; the last two are passed
                    // as Missing so Excel uses its defaults.
                    document.Close(save, comMissing, comMissing);
                    // FinalReleaseComObject drops every runtime reference to the workbook wrapper,
                    // so Excel is not held open by it.
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(document);
                    document = null;
                    log.Debug("Excel document closed.");
                }
            }
            catch (Exception exc)
            {
                log.WarnFormat("Failed to close Excel document [{0}].", exc.Message);
            }
            finally
            {
                try { synchronizerMutex.ReleaseMutex(); }
                catch { }
                try { synchronizerMutex.Close(); }
                catch { }
                if (document != null)
                {
                    try { synchronizerMutex.Close(); }
                    catch { }
                    document = null;
                }
            }
        }

        /// <summary>
        /// Removes the first task whose Token equals the given one; a duplicate token needs one
        /// call per entry. The mutex is held for the whole update.
        /// </summary>
        public void UnregisterTask(string token, string name)
        {
            HNApplicationTaskInfo taskInfo = null;
            System.Threading.Mutex synchronizerMutex = null;
            try
            {
                synchronizerMutex = HNApplicationSynchronizer.WaitForMutex(ExcelApplicationMutexName);
                int taskIndex = -1;
                for (int i = 0, cnt = this.taskInfos.Count; i < cnt; i++)
                {
                    if (this.taskInfos[i].Token == token)
                    {
                        taskIndex = i;
                        break;
                    }
                }

                if (taskIndex < 0)
                {
                    if (log.IsDebugEnabled) log.DebugFormat("UnregisterTask: Task with Token '{0}' not found [{1}]", token, this.ToString());
                    // An unknown token only creates a placeholder for the log messages. The count
                    // is unchanged, but the zero check below still runs, so unregistering an
                    // unknown token while the list is empty schedules a stop again.
                    taskInfo = new HNApplicationTaskInfo(name, token, DateTime.MinValue);
                }
                else
                {
                    if (log.IsDebugEnabled) log.DebugFormat("UnregisterTask: Task with Token '{0}' found at position {1} [{2}]", token, taskIndex, this.ToString());
                    taskInfo = taskInfos[taskIndex];
                    this.taskInfos.RemoveAt(taskIndex);
                }

                if (log.IsDebugEnabled) log.DebugFormat("this.taskInfos.Count = {0}", this.taskInfos.Count);
                // The stop is scheduled only when no tasks remain and a monitored process is
                // present.
                if (this.taskInfos.Count == 0 && this.Monitor != null && this.Monitor.ApplicationProcess != null)
                {
                    // Start termination delay
                    if (this.delayedStopThread == null)
                    {
                        this.delayedStopThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.delayedStop));
                        log.DebugFormat("Starting delayedStopThread {0} [{1}]", this.delayedStopThread.ManagedThreadId, this.ToString());
                    }
                    else
                    {
                        // Any existing stop thread is aborted and replaced, so the full
                        // TerminationDelay restarts each time the count returns to zero.
                        try { this.delayedStopThread.Abort(); }
                        catch { }
                        this.delayedStopThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.delayedStop));
                        log.DebugFormat("Restarting delayedStopThread {0} [{1}]", this.delayedStopThread.ManagedThreadId, this.ToString());
                    }
                    this.delayedStopThread.Start();
                    // Same bounded poll as in RegisterTask: up to 3.75 s of waiting until the new
                    // thread has left the Unstarted state.
                    for (int i = 0; i < 16; i++)
                    {
                        if (this.delayedStopThread != null && this.delayedStopThread.ThreadState != System.Threading.ThreadState.Unstarted) break;
                        if (i < 15) System.Threading.Thread.Sleep(250);
                    }
                }

                if (log.IsDebugEnabled) log.DebugFormat("Task ({0}) successfully unregistered [{1}]", taskInfo.ToString(), this.ToString());
            }
            catch (Exception exc)
            {
                log.WarnFormat("Failed to unregister task ({0}) [{1}] [{2}]", taskInfo != null ? taskInfo.ToString() : token, this.ToString(), exc.Message);
            }
            finally
            {
                try { synchronizerMutex.ReleaseMutex(); }
                catch { }
                try { synchronizerMutex.Close(); }
                catch { }
            }
        }

        /// <summary>
        /// Hard stop without the mutex: cancels the pending stop, kills the process without calling
        /// Quit and forgets the application and all tasks. Monitor stays set, so the next
        /// RegisterTask finds Application null, sees the process has exited, disposes the monitor
        /// and starts a fresh Excel.
        /// </summary>
        public void Abort()
        {
            try
            {
                log.DebugFormat("Aborting application {0}", this.ToString());
                if (this.delayedStopThread != null)
                {
                    log.DebugFormat("Stopping delayedStopThread {0} [{1}]", this.delayedStopThread.ManagedThreadId, this.ToString());
                    try { this.delayedStopThread.Abort(); }
                    catch { }
                }

                if (this.Monitor != null)
                {
                    if (this.Monitor.ApplicationProcess != null)
                    {
                        log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id);
                        try { this.Monitor.ApplicationProcess.Kill(); }
                        catch { }
                    }
                }
                this.Application = null;
                this.taskInfos.Clear();
            }
            catch { }
            finally
            {
                // Forces a collection so that COM wrappers which are no longer referenced, such as
                // the dropped Application, can be finalized.
                try { System.GC.Collect(); }
                catch { }
            }
        }

        /// <summary>
        /// Runs on delayedStopThread. An Abort during the sleep, from RegisterTask or
        /// UnregisterTask, cancels the stop before it touches Excel.
        /// </summary>
        private void delayedStop()
        {
            if (log.IsDebugEnabled) log.DebugFormat("Stopping application in {0}ms", HNExcelApplicationManager.TerminationDelay);
            System.Threading.Thread.Sleep(HNExcelApplicationManager.TerminationDelay);
            this.tryStopApplication();
        }

        /// <summary>
        /// Same stop sequence as the restart path in RegisterTask, under the mutex: Quit on a
        /// bounded worker thread, kill the process if it is still alive, then dispose and clear
        /// Monitor. It does not start a new Excel.
        /// </summary>
        private void tryStopApplication()
        {
            System.Threading.Mutex synchronizerMutex = null;
            try
            {
                synchronizerMutex = HNApplicationSynchronizer.WaitForMutex(ExcelApplicationMutexName);
                System.Threading.Thread thread = null;
                try
                {
                    if (log.IsDebugEnabled) log.DebugFormat("Stopping application [{0}]", this.ToString());
                    thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.stopApplication));
                    thread.Start();
                    // Polls up to 16 times, 250 ms apart, until the worker has left the Unstarted
                    // state.
                    for (int i = 0; i < 16; i++)
                    {
                        if (thread.ThreadState != System.Threading.ThreadState.Unstarted) break;
                        if (i < 15) System.Threading.Thread.Sleep(250);
                    }

                    // On timeout only a debug message is written; the kill step below still runs.
                    if (thread.Join(HNExcelApplicationManager.TerminationTimeout))
                    { if (log.IsDebugEnabled) log.DebugFormat("Application successfully stopped [{0}]", this.ToString()); }
                    else if (log.IsDebugEnabled) log.DebugFormat("Failed to stop application within {0}ms [{1}]", HNExcelApplicationManager.TerminationTimeout, this.ToString());
                    thread = null;
                }
                catch (Exception exc)
                {
                    if (log.IsDebugEnabled) log.DebugFormat("Failed to stop application [{0}] [{1}].", this.ToString(), exc.Message);
                }
                finally
                {
                    // Runs only when an exception skipped the assignment to null above.
                    try { if (thread != null) thread.Abort(); }
                    catch { }
                }

                if (this.Monitor != null)
                {
                    try
                    {
                        // Kills Excel if Quit did not end the process; errors from HasExited or
                        // Kill are ignored so the monitor is still disposed.
                        if (this.Monitor.ApplicationProcess != null && !this.Monitor.ApplicationProcess.HasExited)
                        {
                            log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id);
                            try { this.Monitor.ApplicationProcess.Kill(); }
                            catch { }
                        }
                    }
                    catch { }
                    this.Monitor.Dispose();
                    // A null Monitor makes the next RegisterTask start a fresh Excel.
                    this.Monitor = null;
                }
            }
            catch { }
            finally
            {
                // Releases and closes the mutex even after a failure; a null mutex from a failed
                // WaitForMutex only raises exceptions that these empty catches absorb.
                try { synchronizerMutex.ReleaseMutex(); }
                catch { }
                try { synchronizerMutex.Close(); }
                catch { }
                try { System.GC.Collect(); }
                catch { }
            }
        }

        /// <summary>
        /// Only asks the running Excel to quit. Without an application it returns at once.
        /// </summary>
        private void stopApplication()
        {
            if (this.Application == null) return;

            try
            {
                this.Application.Quit();
                // ReleaseComObject decrements the wrapper's reference count after Quit. The
                // finally below nulls Application whether or not these calls succeeded, so callers
                // treat the instance as gone.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.Application);
            }
            catch (Exception exc)
            {
                log.WarnFormat("Failed to stop application [{0}].", exc.Message);
            }
            finally
            {
                this.Application = null;
            }
        }
        #endregion
    }
    #endregion

    #region class HNPowerpointNativePostProcessTask
    /// <summary>
    /// Task that fixes slide numbers in a native PowerPoint HTML export and then runs the shared
    /// post-processing.
    /// </summary>
    public class HNPowerpointNativePostProcessTask : HNTask
    {
        #region Logger
        /// <summary>
        /// log logger
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cfgTask"></param>
        public HNPowerpointNativePostProcessTask(CfgTask cfgTask)
            : base(cfgTask)
        { }
        #endregion

        #region process
        /// <summary>
        /// process
        /// </summary>
        /// <param name="request"></param>
        /// <param name="queueInfo"></param>
        /// <param name="properties"></param>
        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
        {
            // Same input rule as the Excel task: a null or missing path leads to the "does not
            // exist" exception.
            string htmlFile = properties["inputFile"];
            try
            {
                if (!File.Exists(htmlFile))
                    throw new Exception(string.Format("Input file '{0}' does not exist", htmlFile));

                // Apply basic replacements associated with Powerpoint native HTML export.
                try
                {
                    log.Debug("Applying basic native html replacements.");
                    // Takes the first subdirectory that GetDirectories returns beside the HTML
                    // file as the presentation folder. With no subdirectory the indexing throws,
                    // and the inner catch only logs it, so Update still runs.
                    string presDir = Directory.GetDirectories(Path.GetDirectoryName(htmlFile))[0];
                    System.Xml.XmlDocument presDoc = new System.Xml.XmlDocument();
                    // With no resolver, external DTDs and entities referenced by pres.xml are not
                    // fetched.
                    presDoc.XmlResolver = null;
                    if (log.IsDebugEnabled) log.DebugFormat("Loading '{0}'.", Path.Combine(presDir, "pres.xml"));
                    // The sharing flags let the file be opened while other handles hold it for
                    // writing or deletion.
                    using (FileStream presFS = new FileStream(Path.Combine(presDir, "pres.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        presDoc.Load(presFS);

                    System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(presDoc.NameTable);

                    // Each xmlns:prefix declared on the root is registered under its own prefix so
                    // the XPath can use it; a default xmlns attribute has no prefix and is
                    // skipped.
                    foreach (System.Xml.XmlAttribute attr in presDoc.DocumentElement.Attributes)
                    {
                        if (attr.Prefix == "xmlns" && !nsmgr.HasNamespace(attr.LocalName))
                            nsmgr.AddNamespace(attr.LocalName, attr.Value);
                    }
                    // If the document does not declare "p", it is mapped to the PowerPoint
                    // namespace so the query below can still run.
                    if (!nsmgr.HasNamespace("p")) nsmgr.AddNamespace("p", "urn:schemas-microsoft-com:office:powerpoint");

                    // Selects slide elements under p:presentation children of the document
                    // element, in document order.
                    System.Xml.XmlNodeList slides = presDoc.DocumentElement.SelectNodes("p:presentation/p:slide", nsmgr);
                    System.Xml.XmlNode slide;
                    string slideFile;
                    string slideNo;
                    for (int i = 0, cnt = slides.Count; i < cnt; i++)
                    {
                        slide = slides[i];
                        // A slide without href throws here, which ends the loop in the inner
                        // catch; slides already rewritten keep their changes.
                        slideFile = slide.Attributes["href"].Value;
                        // Slide numbers are 1-based, so the third slide gets "3".
                        slideNo = (i + 1).ToString();
                        if (log.IsDebugEnabled) log.DebugFormat("Applying additional replacements to slide[{0}] ('{1}').", slideNo, slideFile);
                        string lines;
                        // The reader honours a byte order mark if one is present and otherwise
                        // uses the system ANSI code page. The file is written back in the
                        // encoding the reader used.
                        Encoding slideEncoding;
                        using (StreamReader sr = new StreamReader(Path.Combine(presDir, slideFile), Encoding.Default, true))
                        {
                            lines = sr.ReadToEnd();
                            slideEncoding = sr.CurrentEncoding;
                        }
                        // Both placeholder forms become the slide number; on the second slide
                        // "‹#›" and "‹Nr.›" both turn into "2".
                        lines = lines.Replace("‹#›", slideNo).Replace("‹Nr.›", slideNo);
                        // append is false, so the file is overwritten with the replaced text.
                        using (StreamWriter sw = new StreamWriter(Path.Combine(presDir, slideFile), false, slideEncoding))
                            sw.Write(lines);
                    }
                }
                catch (Exception exc)
                {
                    // Failure here is logged at debug level only and does not stop the shared
                    // post-processing.
                    if (log.IsDebugEnabled) log.DebugFormat("Basic native html replacements cannot be applied [{0}].", exc.Message);
                }

                // Do additional post processing stuff ...
                HNGlobalNativePostProcessTools.Update(htmlFile);
            }
            catch (Exception exc)
            {
                log.ErrorFormat("Failed to post process native HTML file '{0}' [{1}].", htmlFile, exc.Message);
                // Errors outside the replacement step, such as a missing input or a failing
                // Update, are logged and rethrown to the caller.
                throw;
            }
        }
        #endregion
    }
    #endregion
}
