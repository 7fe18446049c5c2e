/*
 * Keeps one automated Word instance that several conversion tasks share, guarded by a named mutex
 * that every instance waits on through HNApplicationSynchronizer. RegisterTask cancels any pending
 * delayed stop, restarts Word when the COM object or its monitored process is missing, and then
 * records the task. UnregisterTask removes the task by token, and when the last task leaves it
 * starts a thread that sleeps for HNWordApplicationManager.TerminationDelay and then calls
 * tryStopApplication. Stopping runs stopApplication on a separate thread bounded by
 * TerminationTimeout, then kills the process if it is still alive and disposes the monitor, while
 * Abort kills the process at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Text;
using Microsoft.Office.Interop.Word;
using log4net;
using System.Runtime.InteropServices;

namespace DalleMex.Conversion.MsOffice12
{
	/// <summary>
	/// Each instance holds at most one Word process at a time, and in the code shown
	/// applicationIndex is used only by ToString to tell instances apart in log output.
	/// </summary>
	public class HNWordApplication
	{
		/// <summary>
		/// Name of the mutex to use for exclusion in Word application.
		/// </summary>
		public const string WordApplicationMutexName = "HNWordApplication";

		/// <summary>
		/// Microsoft.Office.Interop.Word.Application used for the conversion.
		/// </summary>
		public Microsoft.Office.Interop.Word.Application Application;

		/// <summary>
		/// Monitor where the Word application runs in.
		/// </summary>
		public HNApplicationMonitor Monitor;

		/// <summary>
		/// Thread that stops the application after the termination delay.
		/// </summary>
		private Thread delayedStopThread;

		/// <summary>
		/// Number of tasks using the Word application.
		/// </summary>
		public int Usage
		{
			get
			{
				// The manager hands a new task to the instance with the lowest Usage, so this
				// count is what balances tasks across instances.
				return taskInfos.Count;
			}
		}

		/// <summary>
		/// Index to identify the Word application.
		/// </summary>
		private readonly int applicationIndex = -1;

		/// <summary>
		/// List of tasks registered to use the Word application.
		/// </summary>
		private List<HNApplicationTaskInfo> taskInfos = new List<HNApplicationTaskInfo>();

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="applicationIndex">Index of the application.</param>
		public HNWordApplication(int applicationIndex)
		{
			// The manager passes a 1-based index, so the first instance logs as [1].
			this.applicationIndex = applicationIndex;
		}

		/// <summary>
		/// Returns a String that represents the current Object.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("Word application");
			sb.AppendFormat("[{0}]", applicationIndex);
			// Prints "-" when there is no monitored process, for example before the first
			// RegisterTask or after tryStopApplication.
			sb.AppendFormat(" [{0}]", Monitor == null || Monitor.ApplicationProcess == null ? "-" : Monitor.ApplicationProcess.Id.ToString());
			sb.AppendFormat(" [Used by {0} tasks]", taskInfos.Count);
			sb.Append(" [");
			// With two tasks and process 4312 the result reads: Word application[1] [4312] [Used
			// by 2 tasks] ['a', 'b'].
			for (int i = 0, j = taskInfos.Count; i < j; i++)
			{
				if (i > 0)
				{
					sb.Append(", ");
				}
				sb.AppendFormat("'{0}'", taskInfos[i].Token);
			}
			sb.Append("]");
			return sb.ToString();
		}

		/// <summary>
		/// Register the task to use the this Word application.
		/// </summary>
		/// <param name="token">Token identifying the task.</param>
		/// <param name="name">Name of the task.</param>
		internal void RegisterTask(string token, string name)
		{
			// The timestamp is taken before waiting on the mutex, so it records when the task
			// asked, not when it got the lock.
			HNApplicationTaskInfo taskInfo = new HNApplicationTaskInfo(name, token, System.DateTime.Now);

			Mutex appMutex = null;
			try
			{
				// The same mutex name is taken by CloseDocument, UnregisterTask and
				// tryStopApplication, so registration never overlaps a close, an unregister or a
				// delayed stop.
				appMutex = HNApplicationSynchronizer.WaitForMutex(WordApplicationMutexName);

				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Registering task ({0})", taskInfo.ToString());
				}

				// Abort delayed stop thread
				if (delayedStopThread != null)
				{
					if (delayedStopThread != null)
					{
						log.DebugFormat("aborting delayedStopThread [{0}] [{1}]", delayedStopThread.ManagedThreadId, this.ToString());
					}
					// Aborting the pending stop lets a task that arrives within the termination
					// delay reuse the running Word. The field is not cleared here, and
					// UnregisterTask later aborts and replaces it.
					delayedStopThread.Abort();
				}

				// Check whether application is running
				if (Application == null || Monitor == null || Monitor.ApplicationProcess == null)
				{
					// Stop existing application
					if (Application != null)
					{
						Thread stopThread = null;
						try
						{
							// Stop Word application monitor
							if (log.IsDebugEnabled)
							{
								log.DebugFormat("Stopping application [{0}]", this.ToString());
							}

							// Quit runs on its own thread so that a COM call that hangs can be cut
							// off by the Join timeout below.
							stopThread = new Thread(new ThreadStart(stopApplication));
							stopThread.Start();
							// Waits until the thread leaves Unstarted, checking 16 times with at
							// most 15 sleeps of 250 ms, which is about 3.75 seconds.
							for (int j = 0; j < 16; j++)
							{
								if (stopThread.ThreadState != System.Threading.ThreadState.Unstarted)
								{
									break;
								}
								if (j < 15)
								{
									Thread.Sleep(250);
								}
							}

							if (stopThread.Join(HNWordApplicationManager.TerminationTimeout))
							{
								if (log.IsDebugEnabled)
								{
									log.DebugFormat("Application successfully stopped [{0}]", this.ToString());
								}
							}
							else if (log.IsDebugEnabled)
							{
								log.DebugFormat("Failed to stop application within {0}ms [{1}]", HNWordApplicationManager.TerminationTimeout, this.ToString());
							}
							// The reference is cleared after Join whether or not it timed out, so
							// the finally block aborts the thread only when an exception was
							// thrown after Start.
							stopThread = null;
						}
						catch (Exception ex)
						{
							if (log.IsDebugEnabled)
							{
								log.DebugFormat("Failed to stop application [{0}] [{1}].", this.ToString(), ex.Message);
							}
						}
						finally
						{
							try
							{
								if (stopThread != null)
								{
									stopThread.Abort();
								}
							}
							catch { }
						}
					}
					// If Quit did not end the process it is killed, and the monitor is then
					// disposed so that a new one can be built for the new process.
					if (Monitor != null)
					{
						try
						{
							if (Monitor.ApplicationProcess != null && !Monitor.ApplicationProcess.HasExited)
							{
								log.WarnFormat("Killing process '{0}'", Monitor.ApplicationProcess.Id);
								try
								{
									Monitor.ApplicationProcess.Kill();
								}
								catch { }
							}
						}
						catch { }
						Monitor.Dispose();
						Monitor = null;
					}

					// Start new application
					log.Debug("Starting a new application ...");
					DateTime appStartTime = System.DateTime.Now;
					// The start time is taken before the COM object is created and is passed to
					// WaitForProcessStart with the name "winword" to find the process this call
					// launches.
					this.Application = new ApplicationClass();
					Process appProcess = HNApplicationMonitor.WaitForProcessStart("winword", appStartTime);
					this.Monitor = new HNApplicationMonitor(appProcess);

					// Configure the new application
					log.Debug("Configuring application ...");
					// Alerts, autosave, background save, as-you-type checks and print-time field
					// and link updates are all switched off for the automated session.
					this.Application.Visible = true;
					this.Application.DisplayAlerts = WdAlertLevel.wdAlertsNone;
					this.Application.Options.SaveInterval = 0;
					this.Application.Options.BackgroundSave = false;
					this.Application.Options.CheckSpellingAsYouType = false;
					this.Application.Options.CheckGrammarAsYouType = false;
					this.Application.Options.CheckGrammarWithSpelling = false;
					this.Application.Options.PrintBackground = false;
					this.Application.Options.UpdateFieldsAtPrint = false;
					this.Application.Options.UpdateLinksAtPrint = false;

					if (log.IsDebugEnabled)
					{
						log.DebugFormat("Using new application process [{0}]", Monitor.ApplicationProcess.Id);
					}
				}
				else if (log.IsDebugEnabled)
				{
					log.DebugFormat("Using existing application process [{0}]", Monitor.ApplicationProcess.Id);
				}

				// The task is added only after Word has been confirmed or restarted. If the start
				// throws, the catch logs it and the task is not recorded, even though the manager
				// still returns this instance.
				taskInfos.Add(taskInfo);

				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Task ({0}) successfully registered [{1}]", taskInfo.ToString(), this.ToString());
				}
			}
			catch (Exception ex)
			{
				log.WarnFormat("Failed to register task ({0}) [{1}] [{2}]", taskInfo.ToString(), this.ToString(), ex.Message);
			}
			finally
			{
				try { appMutex.ReleaseMutex(); }
				catch { }
				try { appMutex.Close(); }
				catch { }
			}
		} //RegisterTask(string token, string name)

		/// <summary>
		/// Close the Word document after Word conversion.
		/// </summary>
		/// <param name="document">Word document to close.</param>
		/// <param name="save">Indicates whether document need to be saved.</param>
		public void CloseDocument(_Document document, bool save)
		{
			// Validate paramenter
			if (document == null)
			{
				// A null document returns without taking the mutex.
				return;
			}

			Mutex appMutex = null;
			try
			{
				appMutex = HNApplicationSynchronizer.WaitForMutex(WordApplicationMutexName);
				// The document is closed only while a monitored process exists; otherwise it is
				// left as it is.
				if (this.Monitor != null && this.Monitor.ApplicationProcess != null)
				{
					log.Debug("Closing the Word document ...");
					// Close takes SaveChanges, OriginalFormat and RouteDocument by ref, and
					// comMissing fills the two optional ones.
					object saveOptions = save ? WdSaveOptions.wdSaveChanges : WdSaveOptions.wdDoNotSaveChanges;
					document.Close(ref saveOptions, ref comMissing, ref comMissing);
					Marshal.FinalReleaseComObject(document);
					document = null;
					log.Debug("Word document closed.");
				}
			}
			catch (Exception ex)
			{
				log.WarnFormat("Failed to close Word document [{0}].", ex.Message);
			}
			finally
			{
				// Release application mutex
				try { appMutex.ReleaseMutex(); }
				catch { }
				try { appMutex.Close(); }
				catch { }

				if (document != null)
				{
					try { appMutex.Close(); }
					catch { }
					document = null;
				}
			}
		}

		/// <summary>
		/// Unregister the task from using the Word application.
		/// </summary>
		/// <param name="token">Token identifying the task.</param>
		/// <param name="name">Name of the task.</param>
		public void UnregisterTask(string token, string name)
		{
			HNApplicationTaskInfo taskInfo = null;

			Mutex appMutex = null;
			try
			{
				appMutex = HNApplicationSynchronizer.WaitForMutex(WordApplicationMutexName);

				int taskIndex = -1;
				for (int i = 0, j = taskInfos.Count; i < j; i++)
				{
					// Tokens are compared with ordinal string equality and only the first match is
					// removed, so a token registered twice needs two calls.
					if (taskInfos[i].Token == token)
					{
						taskIndex = i;
						break;
					}
				}
				if (taskIndex < 0)
				{
					if (log.IsDebugEnabled)
					{
						log.DebugFormat("UnregisterTask: Task with Token '{0}' not found [{1}]", token, this.ToString());
					}
					// For an unknown token a placeholder carrying DateTime.MinValue is created
					// only so that the log lines below have something to print.
					taskInfo = new HNApplicationTaskInfo(name, token, DateTime.MinValue);
				}
				else
				{
					if (log.IsDebugEnabled)
					{
						log.DebugFormat("UnregisterTask: Task with Token '{0}' found at position {1} [{2}]", token, taskIndex.ToString(), this.ToString());
					}
					taskInfo = taskInfos[taskIndex];
					taskInfos.RemoveAt(taskIndex);
				}
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("this.taskInfos.Count = {0}", taskInfos.Count);
				}

				// A delayed stop is scheduled only when the last task leaves and a process is
				// being monitored.
				if (taskInfos.Count == 0 && Monitor != null && Monitor.ApplicationProcess != null)
				{
					if (delayedStopThread == null)
					{
						delayedStopThread = new Thread(new ThreadStart(this.delayedStop));
						log.DebugFormat("Starting delayedStopThread {0} [{1}]", delayedStopThread.ManagedThreadId, this.ToString());
					}
					else
					{
						try
						{
							delayedStopThread.Abort();
						}
						catch { }
						// Replacing any earlier delay thread makes the delay count from the most
						// recent time the instance became idle.
						delayedStopThread = new Thread(new ThreadStart(this.delayedStop));
						log.DebugFormat("Restarting delayedStopThread {0} [{1}]", delayedStopThread.ManagedThreadId, this.ToString());
					}
					delayedStopThread.Start();
					for (int j = 0; j < 16; j++)
					{
						if (delayedStopThread != null && delayedStopThread.ThreadState != System.Threading.ThreadState.Unstarted)
						{
							break;
						}
						if (j < 15)
						{
							Thread.Sleep(250);
						}

					}
				}

				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Task ({0}) successfully unregistered [{1}]", taskInfo.ToString(), this.ToString());
				}
			}
			catch (Exception ex)
			{
				log.WarnFormat("Failed to unregister task ({0}) [{1}] [{2}]", taskInfo != null ? taskInfo.ToString() : token, this.ToString(), ex.Message);
			}
			finally
			{
				try { appMutex.ReleaseMutex(); }
				catch { }
				try { appMutex.Close(); }
				catch { }
			}
		} //UnregisterTask(string token, string name)

		/// <summary>
		/// Abort the Word  application.
		/// </summary>
		public void Abort()
		{
			try
			{
				log.DebugFormat("Aborting application {0}", this.ToString());

				// Abort kills the process without trying Quit and leaves Monitor set. The next
				// RegisterTask then finds Application null, goes through the restart branch, and
				// disposes that old monitor there.
				if (delayedStopThread != null)
				{
					log.DebugFormat("Stopping delayedStopThread {0} [{1}]", delayedStopThread.ManagedThreadId, this.ToString());
					try
					{
						delayedStopThread.Abort();
					}
					catch { }
				}

				if (Monitor != null && Monitor.ApplicationProcess != null)
				{
					log.WarnFormat("Killing process '{0}'", Monitor.ApplicationProcess.Id);
					try
					{
						Monitor.ApplicationProcess.Kill();
					}
					catch { }
				}
				this.Application = null;

				this.taskInfos.Clear();
			}
			catch { }
			finally
			{
				try
				{
					GC.Collect();
				}
				catch { }
			}
		} //Abort()

		/// <summary>
		/// Method is used as a thread to await the delay and stop the application if still unused.
		/// </summary>
		private void delayedStop()
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Stopping application in {0}ms", HNWordApplicationManager.TerminationDelay);
			}

			// Sleep for the termination delay
			Thread.Sleep(HNWordApplicationManager.TerminationDelay);

			// Stop the application
			tryStopApplication();
		}

		/// <summary>
		/// Method to try stopping the Word application.
		/// </summary>
		private void tryStopApplication()
		{
			Mutex appMutex = null;
			try
			{
				// The mutex keeps RegisterTask from starting a task on Word while it is being
				// stopped here.
				appMutex = HNApplicationSynchronizer.WaitForMutex(WordApplicationMutexName);
				Thread stopThread = null;
				try
				{
					// Stop Word application monitor
					if (log.IsDebugEnabled)
					{
						log.DebugFormat("Stopping application [{0}]", this.ToString());
					}

					stopThread = new Thread(new ThreadStart(this.stopApplication));
					stopThread.Start();
					for (int i = 0; i < 16; i++)
					{
						if (stopThread.ThreadState != System.Threading.ThreadState.Unstarted)
						{
							break;
						}
						if (i < 15)
						{
							Thread.Sleep(250);
						}
					}

					// With the default TerminationTimeout of 120000 ms, Quit gets two minutes
					// before the process is killed below.
					if (stopThread.Join(HNWordApplicationManager.TerminationTimeout))
					{
						if (log.IsDebugEnabled)
						{
							log.DebugFormat("Application successfully stopped [{0}]", this.ToString());
						}
					}
					else if (log.IsDebugEnabled)
					{
						log.DebugFormat("Failed to stop application within {0}ms [{1}]", HNWordApplicationManager.TerminationTimeout, this.ToString());
					}
					stopThread = null;
				}
				catch (Exception ex)
				{
					if (log.IsDebugEnabled)
					{
						log.DebugFormat("Failed to stop application [{0}] [{1}].", this.ToString(), ex.Message);
					}
				}
				finally
				{
					try
					{
						if (stopThread != null)
						{
							stopThread.Abort();
						}
					}
					catch { }
				}
				// Killing and disposing here leaves Monitor null, so the next RegisterTask starts
				// a new Word process.
				if (Monitor != null)
				{
					try
					{
						if (Monitor.ApplicationProcess != null && !Monitor.ApplicationProcess.HasExited)
						{
							log.WarnFormat("Killing process '{0}'", Monitor.ApplicationProcess.Id);
							try
							{
								Monitor.ApplicationProcess.Kill();
							}
							catch { }
						}
					}
					catch { }
					Monitor.Dispose();
					Monitor = null;
				}
			}
			catch { }
			finally
			{
				try { appMutex.ReleaseMutex(); }
				catch { }
				try { appMutex.Close(); }
				catch { }

				try { GC.Collect(); }
				catch { }
			}
		}

		private static object lockObject = new object();

		/// <summary>
		/// Method to stop Word application used for the conversion.
		/// </summary>
		private void stopApplication()
		{
			// Nothing to quit without an application.
			if (this.Application == null)
			{
				return;
			}
			try
			{
				// Quit Word
				object nosaving = WdSaveOptions.wdDoNotSaveChanges;
				// wdDoNotSaveChanges makes Quit discard changes in any documents still open.
				this.Application.Quit(ref nosaving, ref comMissing, ref comMissing);
				Marshal.ReleaseComObject(this.Application);

			}
			catch (Exception ex)
			{
				log.WarnFormat("Failed to stop application [{0}].", ex.Message);
			}
			finally
			{
				// Application is cleared even when Quit throws, so the next RegisterTask always
				// restarts Word.
				this.Application = null;
			}
		}

		// Private class fields

		/// <summary>
		/// The log4net.ILog logger instance.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Object to indicate missing paramet value.
		/// </summary>
		static private object comMissing = System.Reflection.Missing.Value;
	}
}
