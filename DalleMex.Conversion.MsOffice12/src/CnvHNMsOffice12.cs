/*
 * Two classes share one Office application instance per class among conversion tasks: one wraps
 * InfoPath, the other PowerPoint, and each counts its users in a list of task infos keyed by
 * token. RegisterTask cancels any pending shutdown and starts, or restarts, the application and
 * its process monitor before it records the task. UnregisterTask removes the task, and when none
 * are left it starts a countdown thread. That thread sleeps TerminationDelay, then quits the
 * application on a helper thread bounded by TerminationTimeout and kills the process if it is
 * still alive. RegisterTask, UnregisterTask, tryStopApplication and CloseDocument hold a named
 * mutex per application type while they change this shared state; Abort does not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ThreadState = System.Threading.ThreadState;
using System.Xml.Serialization;

using log4net;

using MSOFFICEW = Microsoft.Office.Interop.Word;
using MSOFFICEPP = Microsoft.Office.Interop.PowerPoint;
using MSOFFICEXL = Microsoft.Office.Interop.Excel;
using MSOFFICEIP = Microsoft.Office.Interop.InfoPath.SemiTrust;
using MSOFFICEV = Microsoft.Office.Interop.Visio;
using MSOFFICE = Microsoft.Office.Core;

namespace DalleMex.Conversion.MsOffice12 {
	#region HNInfoPathApplication
	/// <summary>
	/// Owns one InfoPath COM instance and the monitor for its process, shared by every task
	/// registered on it. The application lives while at least one task is registered and for
	/// TerminationDelay ms after the last one leaves. A new registration within that window cancels
	/// the shutdown and reuses the running process.
	/// </summary>
	public class HNInfoPathApplication {

		#region Constants, static and instance variables
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static object comMissing = Missing.Value;
		private static object lockObject = new object();

		/// <summary>
		/// Passed to WaitForMutex by every method that changes this object's state. Being a const,
		/// the same name is used by every instance of this class, so all InfoPath instances
		/// serialize against each other, not only against themselves.
		/// </summary>
		public const string InfoPathApplicationMutexName = "HNInfoPathApplication";

		/// <summary>
		/// Null until the first registration, and set back to null by stopApplication (even when
		/// Quit fails) and by Abort. A null value makes the next RegisterTask create a new
		/// instance.
		/// </summary>
		public MSOFFICEIP.Application Application;
		/// <summary>
		/// Holds the process found right after the application was created. A null Monitor or
		/// ApplicationProcess makes RegisterTask treat the application as not running;
		/// tryStopApplication disposes it and sets it to null.
		/// </summary>
		public HNApplicationMonitor Monitor;

		/// <summary>
		/// Used only to tell instances apart in ToString output.
		/// </summary>
		private readonly int applicationIndex = -1;
		/// <summary>
		/// One entry per RegisterTask call; duplicate tokens are not rejected, so registering token
		/// "a" twice adds two entries and needs two UnregisterTask("a") calls to reach zero. The
		/// count going to zero on unregister is what schedules the shutdown.
		/// </summary>
		private List<HNApplicationTaskInfo> taskInfos = new List<HNApplicationTaskInfo>();
		#endregion

		#region Constructor and properties

		/// <summary>
		/// Creates a new HNInfoPathApplication instance.
		/// </summary>
		/// <param name="applicationIndex"></param>
		public HNInfoPathApplication(int applicationIndex) {
			this.applicationIndex = applicationIndex;
		}

		/// <summary>
		/// Number of registered tasks, read without taking the mutex.
		/// </summary>
		public int Usage {
			get { return this.taskInfos.Count; }
		}

		/// <summary>
		/// Builds a diagnostic line such as "InfoPath application[2] [4711] [Used by 2 tasks] ['a',
		/// 'b']". "-" stands in for the process id when no monitor or process is known. Used in
		/// nearly every log message, including while the mutex is held.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder("InfoPath application");
			sb.AppendFormat("[{0}]", this.applicationIndex);
			sb.AppendFormat(" [{0}]", this.Monitor == null || this.Monitor.ApplicationProcess == null
				? "-"
				: this.Monitor.ApplicationProcess.Id.ToString());
			sb.AppendFormat(" [Used by {0} tasks]", this.taskInfos.Count);
			sb.Append(" [");
			for (int index = 0, maxIndex = this.taskInfos.Count; index < maxIndex; index++) {
				if (index > 0) { sb.Append(", "); }
				sb.AppendFormat("'{0}'", this.taskInfos[index].Token);
			}
			sb.Append("]");
			return sb.ToString();
		}
		#endregion

		#region HNInfoPathApplication == public

		/// <summary>
		/// Attaches a task to this application, starting the application first if no live instance
		/// with a known process exists. Any exception is logged as a warning and swallowed, so the
		/// caller cannot tell whether the task was added. If start-up throws, the task is not added
		/// to the list and Usage does not grow.
		/// </summary>
		internal void RegisterTask(string token, string name) {
			HNApplicationTaskInfo taskInfo = new HNApplicationTaskInfo(name, token, DateTime.Now);

			Mutex mutex = null;
			try {
				// If WaitForMutex throws, mutex stays null; the NullReferenceException from
				// ReleaseMutex and Close in the finally is caught by their empty catch blocks.
				mutex = HNApplicationSynchronizer.WaitForMutex(HNInfoPathApplication.InfoPathApplicationMutexName);

				#region Manage application usage
				if (HNInfoPathApplication.log.IsDebugEnabled) {
					HNInfoPathApplication.log.DebugFormat("Registering task ({0})", taskInfo.ToString());
				}

				// Cancels a pending delayed stop so the running application is not shut down under
				// the new task. The field keeps the aborted thread, so a later UnregisterTask
				// takes its "restart" branch.
				if (this.delayedStopThread != null) {
					if (this.delayedStopThread != null) {
						HNInfoPathApplication.log.DebugFormat("aborting delayedStopThread [{0}] [{1}]",
							this.delayedStopThread.ManagedThreadId, this.ToString());
					}
					this.delayedStopThread.Abort();
				}
				// Ensure application is running if requested
				// Have to do a separate check against the Application and Monitor field because
				// of an empty process list for a short while
				if ((this.Application == null)
					|| (this.Monitor == null)
					|| (this.Monitor.ApplicationProcess == null)) {
					// Stop application if it was already there
					// This should not happen, but as is shouldn't do any harm
					if (this.Application != null) {
						// Reached only when an Application object exists but no process is known
						// for it. It is quit the same way tryStopApplication does, before a fresh
						// instance replaces it.
						Thread stopThread = null;
						try {
							if (HNInfoPathApplication.log.IsDebugEnabled) {
								HNInfoPathApplication.log.DebugFormat("Stopping application [{0}]", this.ToString());
							}

							// Getting this stuff done on a separate thread to protect ourselves against locking or
							// exception situations
							stopThread = new Thread(this.stopApplication);
							// The following loop polls up to 16 times and sleeps only after the
							// first 15, so it waits at most 15 × 250 = 3750 ms for the helper to
							// leave the Unstarted state before Join is called.
							stopThread.Start();
							for (int threadCheck = 0; threadCheck < 16; threadCheck++) {
								if (stopThread.ThreadState != ThreadState.Unstarted) { break; }
								if (threadCheck < 15) { Thread.Sleep(250); }
							}
							// Join returns false when Quit is still blocked after
							// TerminationTimeout ms; either way, execution goes on to kill the
							// process below.
							if (stopThread.Join(HNInfoPathApplicationManager.TerminationTimeout)) {
								if (HNInfoPathApplication.log.IsDebugEnabled) {
									HNInfoPathApplication.log.DebugFormat("Application successfully stopped [{0}]", this.ToString());
								}
							} else {
								if (HNInfoPathApplication.log.IsDebugEnabled) {
									HNInfoPathApplication.log.DebugFormat("Failed to stop application within {0}ms [{1}]",
										HNInfoPathApplicationManager.TerminationTimeout,
										this.ToString());
								}
							}
							stopThread = null;
						} catch (Exception exception) {
							if (HNInfoPathApplication.log.IsDebugEnabled) {
								HNInfoPathApplication.log.DebugFormat("Failed to stop application [{0}] [{1}].",
									this.ToString(), exception.Message);
							}
						} finally {
							try { if (stopThread != null) { stopThread.Abort(); } } catch { }
						}
					}

					// Kills the old process whether or not Quit succeeded, then disposes the
					// monitor. HasExited and Id can throw on a process that can no longer be
					// queried, which the outer empty catch absorbs so the restart still proceeds.
					if (this.Monitor != null) {
						try {
							if (this.Monitor.ApplicationProcess != null && !this.Monitor.ApplicationProcess.HasExited) {
								HNInfoPathApplication.log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id);
								try { this.Monitor.ApplicationProcess.Kill(); } catch { }
							}
						} catch { }
						this.Monitor.Dispose();
						this.Monitor = null;
					}

					// startTime is captured before the COM instance is created and is passed with
					// the process name to WaitForProcessStart, which supplies the process the new
					// monitor tracks.
					HNInfoPathApplication.log.Debug("Starting a new application ...");

					// Start the new stuff
					DateTime startTime = DateTime.Now;

					// Creates the application late-bound through its ProgID and casts it to the
					// interop Application type; a failure here goes to the outer catch, leaving
					// the task unregistered.
					Type applicationType = Type.GetTypeFromProgID("InfoPath.Application");
					this.Application = (MSOFFICEIP.Application)Activator.CreateInstance(applicationType);

					Process process = HNApplicationMonitor.WaitForProcessStart("infopath", startTime);
					this.Monitor = new HNApplicationMonitor(process);
					
					if (HNInfoPathApplication.log.IsDebugEnabled) {
						HNInfoPathApplication.log.DebugFormat("Using new application process [{0}]", this.Monitor.ApplicationProcess.Id);
					}
				} else {
					if (HNInfoPathApplication.log.IsDebugEnabled) {
						HNInfoPathApplication.log.DebugFormat("Using existing application process [{0}]", this.Monitor.ApplicationProcess.Id);
					}
				}
				#endregion

				// Reached both after a fresh start and when an existing process is reused; the
				// task joins the list only once the application is known to be running.
				taskInfos.Add(taskInfo);

				if (HNInfoPathApplication.log.IsDebugEnabled) {
					HNInfoPathApplication.log.DebugFormat("Task ({0}) successfully registered [{1}]",
						taskInfo.ToString(), this.ToString());
				}
			} catch (Exception exception) {
				// Registration failures are reported only in the log; the method returns normally.
				HNInfoPathApplication.log.WarnFormat("Failed to register task ({0}) [{1}] [{2}]",
					taskInfo.ToString(), this.ToString(), exception.Message);
			} finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
			}
		}

		/// <summary>
		/// Removes the first task whose Token equals the given token. The string comparison is
		/// ordinal and case-sensitive. An unknown token leaves the list unchanged; a placeholder
		/// info with DateTime.MinValue is built only so the log lines have something to print. When
		/// the list ends up empty and a process is known, a fresh countdown to shutdown is started.
		/// That also happens for an unknown token if the list was already empty.
		/// </summary>
		public void UnregisterTask(string token, string name) {
			HNApplicationTaskInfo taskInfo = null;

			Mutex mutex = null;
			try {
				mutex = HNApplicationSynchronizer.WaitForMutex(HNInfoPathApplication.InfoPathApplicationMutexName);

				#region Application Usage Counting
				// Check if registered
				int taskIndex = -1;
				for (int index = 0, maxIndex = this.taskInfos.Count; index < maxIndex; index++) {
					if (this.taskInfos[index].Token == token) {
						taskIndex = index;
						break;
					}
				}

				if (taskIndex < 0) {
					// Task not found.
					if (HNInfoPathApplication.log.IsDebugEnabled) {
						HNInfoPathApplication.log.DebugFormat("UnregisterTask: Task with Token '{0}' not found [{1}]", token, this.ToString());
					}
					// Placeholder only; it is never added to taskInfos.
					taskInfo = new HNApplicationTaskInfo(name, token, DateTime.MinValue);
				} else {
					// Task found. Remove
					if (HNInfoPathApplication.log.IsDebugEnabled) {
						HNInfoPathApplication.log.DebugFormat("UnregisterTask: Task with Token '{0}' found at position {1} [{2}]",
							token, taskIndex, this.ToString());
					}
					taskInfo = this.taskInfos[taskIndex];
					this.taskInfos.RemoveAt(taskIndex);
				}

				if (HNInfoPathApplication.log.IsDebugEnabled) {
					HNInfoPathApplication.log.DebugFormat("this.taskInfos.Count = {0}", this.taskInfos.Count);
				}

				// No shutdown is scheduled when tasks remain or when no process is known, for
				// example after a failed start. Example: tasks "a" and "b" registered;
				// unregistering "a" leaves Count 1, so nothing happens, and unregistering "b"
				// leaves 0 and starts the countdown.
				if (this.taskInfos.Count == 0 && this.Monitor != null && this.Monitor.ApplicationProcess != null) {
					if (this.delayedStopThread == null) {
						// Create and start a thread that will idle until a set interval is over 
						// after which it will shut down the application and then this thread
						this.delayedStopThread = new Thread(this.delayedStop);
						HNInfoPathApplication.log.DebugFormat("Starting delayedStopThread {0} [{1}]",
							this.delayedStopThread.ManagedThreadId, this.ToString());
					} else {
						// An earlier countdown is aborted before it is replaced, so only the most
						// recent unregister decides when the application stops.
						try { this.delayedStopThread.Abort(); } catch { }

						// Create and start a thread that will idle until a set interval is over 
						// after which it will shut down the application and then this thread
						this.delayedStopThread = new Thread(this.delayedStop);
						HNInfoPathApplication.log.DebugFormat("Restarting delayedStopThread {0} [{1}]",
							this.delayedStopThread.ManagedThreadId, this.ToString());
					}

					// The thread is started while the mutex is held, and the loop waits up to 3750
					// ms for it to leave Unstarted. The countdown itself needs the mutex only
					// after its sleep, in tryStopApplication.
					this.delayedStopThread.Start();
					for (int threadCheck = 0; threadCheck < 16; threadCheck++) {
						if (this.delayedStopThread != null && this.delayedStopThread.ThreadState != ThreadState.Unstarted) { break; }
						if (threadCheck < 15) { Thread.Sleep(250); }
					}
				}

				#endregion

				if (HNInfoPathApplication.log.IsDebugEnabled) {
					HNInfoPathApplication.log.DebugFormat("Task ({0}) successfully unregistered [{1}]",
						taskInfo.ToString(), this.ToString());
				}
			} catch (Exception exception) {
				HNInfoPathApplication.log.WarnFormat("Failed to unregister task ({0}) [{1}] [{2}]",
					taskInfo != null ? taskInfo.ToString() : token, this.ToString(), exception.Message);
			} finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
			}
		}

		/// <summary>
		/// Immediate teardown without taking the mutex: cancels the countdown, kills the process
		/// without calling Quit, drops the COM reference and forgets all tasks. Monitor is left
		/// set, so the next RegisterTask sees Application == null, takes the restart path, and
		/// disposes the old monitor there.
		/// </summary>
		public void Abort() {
			try {
				HNInfoPathApplication.log.DebugFormat("Aborting application {0}", this.ToString());

				if (this.delayedStopThread != null) {
					HNInfoPathApplication.log.DebugFormat("Stopping delayedStopThread {0} [{1}]",
						this.delayedStopThread.ManagedThreadId, this.ToString());
					try { this.delayedStopThread.Abort(); } catch { }
				}

				if (this.Monitor != null && this.Monitor.ApplicationProcess != null) {
					HNInfoPathApplication.log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id);
					try { this.Monitor.ApplicationProcess.Kill(); } catch { }
				}

				this.Application = null;
				this.taskInfos.Clear();
			} catch {
			} finally {
				// Forces a garbage collection after the COM reference has been dropped.
				try { System.GC.Collect(); } catch { }
			}
		}

		#endregion

		/// <summary>
		/// The current countdown thread, set by UnregisterTask and aborted by RegisterTask,
		/// UnregisterTask and Abort. None of the code here sets it back to null.
		/// </summary>
		private Thread delayedStopThread;

		#region delayedStop() procedure

		/// <summary>
		/// Body of the countdown thread. Aborting the thread during the sleep raises
		/// ThreadAbortException and ends it before tryStopApplication runs; this is how a new
		/// registration cancels a pending shutdown.
		/// </summary>
		private void delayedStop() {
			if (HNInfoPathApplication.log.IsDebugEnabled) {
				HNInfoPathApplication.log.DebugFormat("Stopping application in {0}ms", HNInfoPathApplicationManager.TerminationDelay);
			}
			Thread.Sleep(HNInfoPathApplicationManager.TerminationDelay);
			tryStopApplication();
		}

		/// <summary>
		/// Shuts the application down in two steps under the mutex: a Quit on a helper thread,
		/// bounded by TerminationTimeout, then a kill of the process if it is still alive. Every
		/// exception is swallowed, and the task list is not touched; it is already empty when this
		/// runs from the countdown.
		/// </summary>
		private void tryStopApplication() {
			Mutex mutex = null;
			try {
				mutex = HNApplicationSynchronizer.WaitForMutex(HNInfoPathApplication.InfoPathApplicationMutexName);

				#region Stop application
				// Stop application
				Thread stopThread = null;
				try {
					if (HNInfoPathApplication.log.IsDebugEnabled) {
						HNInfoPathApplication.log.DebugFormat("Stopping application [{0}]", this.ToString());
					}

					// Getting this stuff done on a separate thread to protect ourselves against locking or
					// exception situations
					stopThread = new Thread(this.stopApplication);
					// Polls up to 3750 ms for the helper to start, as in RegisterTask, before
					// joining it.
					stopThread.Start();
					for (int threadCheck = 0; threadCheck < 16; threadCheck++) {
						if (stopThread.ThreadState != ThreadState.Unstarted) { break; }
						if (threadCheck < 15) { Thread.Sleep(250); }
					}
					if (stopThread.Join(HNInfoPathApplicationManager.TerminationTimeout)) {
						if (HNInfoPathApplication.log.IsDebugEnabled) {
							HNInfoPathApplication.log.DebugFormat("Application successfully stopped [{0}]", this.ToString());
						}
					} else {
						if (HNInfoPathApplication.log.IsDebugEnabled) {
							HNInfoPathApplication.log.DebugFormat("Failed to stop application within {0}ms [{1}]",
								HNInfoPathApplicationManager.TerminationTimeout, this.ToString());
						}
					}
					stopThread = null;
				} catch (Exception exception) {
					if (HNInfoPathApplication.log.IsDebugEnabled) {
						HNInfoPathApplication.log.DebugFormat("Failed to stop application [{0}] [{1}].",
							this.ToString(), exception.Message);
					}
				} finally {
					// Make sure the thread is aborted if the stop method did not kill the application 
					// and complete by itself
					try { if (stopThread != null) { stopThread.Abort(); } } catch { }
				}
				#endregion

				#region Kill application
				// Kill application
				if (this.Monitor != null) {
					// Reached whatever the Quit outcome was; a process that exited on its own is
					// not killed again.
					try {
						if (this.Monitor.ApplicationProcess != null && !this.Monitor.ApplicationProcess.HasExited) {
							HNInfoPathApplication.log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id);
							try { this.Monitor.ApplicationProcess.Kill(); } catch { }
						}
					} catch { }

					// With Monitor and Application both null afterwards, the next RegisterTask
					// starts a new instance.
					this.Monitor.Dispose();
					this.Monitor = null;
				}
				#endregion
			} catch {
			} finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
				// Forces a collection once the COM reference and the monitor have been let go.
				try { System.GC.Collect(); } catch { }
			}
		}

		/// <summary>
		/// Runs on a helper thread started by RegisterTask or tryStopApplication, which holds the
		/// mutex while it waits. The application is cast to _Application2 to call Quit(false), and
		/// one reference on the runtime callable wrapper is released. Application is nulled in the
		/// finally, so it is cleared even when Quit throws.
		/// </summary>
		private void stopApplication() {
			// No quit is attempted without an application.
			if (this.Application == null) { return; }

			try {
				((MSOFFICEIP._Application2)this.Application).Quit(false);
				System.Runtime.InteropServices.Marshal.ReleaseComObject(this.Application);
			} catch (Exception exception) {
				if (HNInfoPathApplication.log.IsWarnEnabled) {
					HNInfoPathApplication.log.WarnFormat(
						"Failed to stop application [{0}].", exception.Message);
				}
			} finally {
				this.Application = null;
			}
			return;
		}
		#endregion
	}
	#endregion

	#region HNPowerPointApplication
	/// <summary>
	/// PowerPoint counterpart of HNInfoPathApplication, with the same register, unregister, delayed
	/// stop and abort lifecycle. It differs in how the application is created and configured, and
	/// it adds CloseDocument for presentations opened on this instance. Timing values come from
	/// HNPowerPointApplicationManager.
	/// </summary>
	public class HNPowerPointApplication {

		#region Constants, static and instance variables
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static object comMissing = Missing.Value;
		private static object lockObject = new object();

		/// <summary>
		/// Different from the InfoPath mutex name, so PowerPoint and InfoPath instances do not wait
		/// on each other.
		/// </summary>
		public const string PowerPointApplicationMutexName = "HNPowerPointApplication";

		/// <summary>
		/// Null until the first registration; reset by stopApplication and Abort, which makes the
		/// next RegisterTask start a new instance.
		/// </summary>
		public MSOFFICEPP._Application Application;
		public HNApplicationMonitor Monitor;

		/// <summary>
		/// Used only to tell instances apart in ToString output.
		/// </summary>
		private readonly int applicationIndex = -1;
		/// <summary>
		/// One entry per registration, duplicates allowed; each needs its own UnregisterTask, and
		/// reaching zero schedules the shutdown.
		/// </summary>
		private List<HNApplicationTaskInfo> taskInfos = new List<HNApplicationTaskInfo>();
		#endregion

		#region Constructor and properties

		/// <summary>
		/// Creates a new HNPowerPointApplication instance.
		/// </summary>
		/// <param name="applicationIndex"></param>
		public HNPowerPointApplication(int applicationIndex) {
			this.applicationIndex = applicationIndex;
		}

		public int Usage {
			get { return this.taskInfos.Count; }
		}

		/// <summary>
		/// Gives e.g. "PowerPoint application[0] [-] [Used by 0 tasks] []" when no process is
		/// known.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder("PowerPoint application");
			sb.AppendFormat("[{0}]", this.applicationIndex);
			sb.AppendFormat(" [{0}]", this.Monitor == null || this.Monitor.ApplicationProcess == null
				? "-"
				: this.Monitor.ApplicationProcess.Id.ToString());
			sb.AppendFormat(" [Used by {0} tasks]", this.taskInfos.Count);
			sb.Append(" [");
			for (int index = 0, maxIndex = this.taskInfos.Count; index < maxIndex; index++) {
				if (index > 0) { sb.Append(", "); }
				sb.AppendFormat("'{0}'", this.taskInfos[index].Token);
			}
			sb.Append("]");
			return sb.ToString();
		}
		#endregion

		#region HNPowerPointApplication == public

		#region RegisterTask(string token, string name)

		/// <summary>
		/// Binds a PowerPoint task to this PowerPoint application. When the first task is registered,
		/// the PowerPoint application will be started.
		/// </summary>
		/// <param name="token">Task token for diagnostic purposes.</param>
		/// <param name="name">Task name for diagnostic purposes.</param>
		internal void RegisterTask(string token, string name) {
			HNApplicationTaskInfo taskInfo = new HNApplicationTaskInfo(name, token, DateTime.Now);

			Mutex mutex = null;
			try {
				// A throw here leaves mutex null; the empty catches in the finally absorb the
				// resulting null dereferences.
				mutex = HNApplicationSynchronizer.WaitForMutex(HNPowerPointApplication.PowerPointApplicationMutexName);
				if (HNPowerPointApplication.log.IsDebugEnabled) {
					HNPowerPointApplication.log.DebugFormat("Registering task ({0})", taskInfo.ToString());
				}

				#region Manage application usage

				// Cancels a pending delayed stop; the aborted thread object stays in the field.
				if (this.delayedStopThread != null) {
					if (this.delayedStopThread != null) {
						HNPowerPointApplication.log.DebugFormat("aborting delayedStopThread [{0}] [{1}]",
							this.delayedStopThread.ManagedThreadId, this.ToString());
					}
					this.delayedStopThread.Abort();
				}

				// Ensure application is running if requested
				// Have to do a separate check against the Application and Monitor field because
				// of an empty process list for a short while
				if ((this.Application == null)
					|| (this.Monitor == null)
					|| (this.Monitor.ApplicationProcess == null)) {
					// Stop application if it was already there
					// This should not happen, but as is shouldn't do any harm
					if (this.Application != null) {
						// Quits an Application object whose process is no longer known, on a
						// helper thread bounded by TerminationTimeout.
						Thread stopThread = null;
						try {
							if (HNPowerPointApplication.log.IsDebugEnabled) {
								HNPowerPointApplication.log.DebugFormat("Stopping application [{0}]", this.ToString());
							}

							// Getting this stuff done on a separate thread to protect ourselves against locking or
							// exception situations
							stopThread = new Thread(this.stopApplication);
							stopThread.Start();
							// At most 16 polls with 15 sleeps of 250 ms, 3750 ms in all, waiting
							// for the helper to leave Unstarted.
							for (int threadCheck = 0; threadCheck < 16; threadCheck++) {
								if (stopThread.ThreadState != ThreadState.Unstarted) { break; }
								if (threadCheck < 15) { Thread.Sleep(250); }
							}
							if (stopThread.Join(HNPowerPointApplicationManager.TerminationTimeout)) {
								if (HNPowerPointApplication.log.IsDebugEnabled) {
									HNPowerPointApplication.log.DebugFormat("Application successfully stopped [{0}]", this.ToString());
								}
							} else {
								if (HNPowerPointApplication.log.IsDebugEnabled) {
									HNPowerPointApplication.log.DebugFormat("Failed to stop application within {0}ms [{1}]",
										HNPowerPointApplicationManager.TerminationTimeout,
										this.ToString());
								}
							}
							stopThread = null;
						} catch (Exception exception) {
							if (HNPowerPointApplication.log.IsDebugEnabled) {
								HNPowerPointApplication.log.DebugFormat("Failed to stop application [{0}] [{1}].",
									this.ToString(), exception.Message);
							}
						} finally {
							try { if (stopThread != null) { stopThread.Abort(); } } catch { }
						}
					}

					// Kills the old process if it is still alive and disposes its monitor, even if
					// Quit failed or timed out.
					if (this.Monitor != null) {
						try {
							if (this.Monitor.ApplicationProcess != null && !this.Monitor.ApplicationProcess.HasExited) {
								HNPowerPointApplication.log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id);
								try { this.Monitor.ApplicationProcess.Kill(); } catch { }
							}
						} catch { }
						this.Monitor.Dispose();
						this.Monitor = null;
					}

					HNPowerPointApplication.log.Debug("Starting a new application ...");

					// Start the new stuff
					DateTime startTime = DateTime.Now;

					// Created early-bound through the interop class. startTime is taken just
					// before and passed with "powerpnt" to WaitForProcessStart, which supplies the
					// process to monitor.
					this.Application = new MSOFFICEPP.ApplicationClass();

					Process process = HNApplicationMonitor.WaitForProcessStart("powerpnt", startTime);
					this.Monitor = new HNApplicationMonitor(process);

					HNPowerPointApplication.log.Debug("Configuring application ...");

					// Configuration runs after Monitor is set. If it throws, Application and
					// Monitor stay set while the task is not added, so the next RegisterTask
					// reuses this instance as already running. ppAlertsNone suppresses PowerPoint
					// alert dialogs during automation.
					Application.WindowState = MSOFFICEPP.PpWindowState.ppWindowMinimized;
					Application.Visible = MSOFFICE.MsoTriState.msoTrue;
					Application.DisplayAlerts = MSOFFICEPP.PpAlertLevel.ppAlertsNone;

					if (HNPowerPointApplication.log.IsDebugEnabled) {
						HNPowerPointApplication.log.DebugFormat("Using new application process [{0}]", this.Monitor.ApplicationProcess.Id);
					}
				} else {
					if (HNPowerPointApplication.log.IsDebugEnabled) {
						HNPowerPointApplication.log.DebugFormat("Using existing application process [{0}]", this.Monitor.ApplicationProcess.Id);
					}
				}
				#endregion

				// Reached only when an application with a known process is in place.
				taskInfos.Add(taskInfo);

				if (HNPowerPointApplication.log.IsDebugEnabled) {
					HNPowerPointApplication.log.DebugFormat("Task ({0}) successfully registered [{1}]",
						taskInfo.ToString(), this.ToString());
				}
			} catch (Exception exception) {
				HNPowerPointApplication.log.WarnFormat("Failed to register task ({0}) [{1}] [{2}]",
					taskInfo.ToString(), this.ToString(), exception.Message);
			} finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
			}
		}
		#endregion

		#region CloseDocument(MSOFFICEPP._Presentation document)

		/// <summary>
		/// Closes a presentation under the mutex and releases every runtime-callable-wrapper
		/// reference to it with FinalReleaseComObject. A null document returns at once. When no
		/// process is known, the document is neither closed nor released. Failures are logged as
		/// warnings and swallowed. Setting document to null affects only this method's copy of the
		/// reference, not the caller's.
		/// </summary>
		public void CloseDocument(MSOFFICEPP._Presentation document) {
			if (document == null) { return; }

			Mutex mutex = null;
			try {
				mutex = HNApplicationSynchronizer.WaitForMutex(HNPowerPointApplication.PowerPointApplicationMutexName);

				if (this.Monitor != null && Monitor.ApplicationProcess != null) {
					HNPowerPointApplication.log.Debug("Closing the PowerPoint document ...");
					document.Close();
					System.Runtime.InteropServices.Marshal.FinalReleaseComObject(document);
					document = null;
					HNPowerPointApplication.log.Debug("PowerPoint document closed.");
				}
			} catch (Exception exception) {
				HNPowerPointApplication.log.WarnFormat("Failed to close PowerPoint document [{0}].",
					exception.Message);
			} finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
				if (document != null) {
					try { mutex.Close(); } catch { }
					document = null;
				}
			}
		}
		#endregion

		#region UnregisterTask(string token, string name)

		/// <summary>
		/// Same counting as the InfoPath version: removes the first entry with an ordinally equal
		/// token, logs a placeholder for unknown tokens, and starts a new countdown when no tasks
		/// remain and a process is known.
		/// </summary>
		public void UnregisterTask(string token, string name) {
			HNApplicationTaskInfo taskInfo = null;

			Mutex mutex = null;
			try {
				mutex = HNApplicationSynchronizer.WaitForMutex(HNPowerPointApplication.PowerPointApplicationMutexName);
				#region Application Usage Counting
				// Check if registered
				int taskIndex = -1;
				for (int index = 0, maxIndex = this.taskInfos.Count; index < maxIndex; index++) {
					if (this.taskInfos[index].Token == token) {
						taskIndex = index;
						break;
					}
				}

				if (taskIndex < 0) {
					// Task not found.
					if (HNPowerPointApplication.log.IsDebugEnabled) {
						HNPowerPointApplication.log.DebugFormat("UnregisterTask: Task with Token '{0}' not found [{1}]", token, this.ToString());
					}
					taskInfo = new HNApplicationTaskInfo(name, token, DateTime.MinValue);
				} else {
					// Task found. Remove
					if (HNPowerPointApplication.log.IsDebugEnabled) {
						HNPowerPointApplication.log.DebugFormat("UnregisterTask: Task with Token '{0}' found at position {1} [{2}]",
							token, taskIndex, this.ToString());
					}
					taskInfo = this.taskInfos[taskIndex];
					this.taskInfos.RemoveAt(taskIndex);
				}

				if (HNPowerPointApplication.log.IsDebugEnabled) {
					HNPowerPointApplication.log.DebugFormat("this.taskInfos.Count = {0}", this.taskInfos.Count);
				}


				// With tasks left, or with no process known, no shutdown is scheduled.
				if (this.taskInfos.Count == 0 && this.Monitor != null && this.Monitor.ApplicationProcess != null) {
					if (this.delayedStopThread == null) {
						// Create and start a thread that will idle until a set interval is over 
						// after which it will shut down the application and then this thread
						this.delayedStopThread = new Thread(this.delayedStop);
						HNPowerPointApplication.log.DebugFormat("Starting delayedStopThread {0} [{1}]",
							this.delayedStopThread.ManagedThreadId, this.ToString());
					} else {
						// The old countdown is aborted so that only the newest one can stop the
						// application.
						try { this.delayedStopThread.Abort(); } catch { }

						// Create and start a thread that will idle until a set interval is over 
						// after which it will shut down the application and then this thread
						this.delayedStopThread = new Thread(this.delayedStop);
						HNPowerPointApplication.log.DebugFormat("Restarting delayedStopThread {0} [{1}]",
							this.delayedStopThread.ManagedThreadId, this.ToString());
					}

					// Started while the mutex is held; the thread sleeps first and asks for the
					// mutex only afterwards.
					this.delayedStopThread.Start();
					for (int threadCheck = 0; threadCheck < 16; threadCheck++) {
						if (this.delayedStopThread != null && this.delayedStopThread.ThreadState != ThreadState.Unstarted) { break; }
						if (threadCheck < 15) { Thread.Sleep(250); }
					}
				}
				#endregion

				if (HNPowerPointApplication.log.IsDebugEnabled) {
					HNPowerPointApplication.log.DebugFormat("Task ({0}) successfully unregistered [{1}]",
						taskInfo.ToString(), this.ToString());
				}
			} catch (Exception exception) {
				HNPowerPointApplication.log.WarnFormat("Failed to unregister task ({0}) [{1}] [{2}]",
					taskInfo != null ? taskInfo.ToString() : token, this.ToString(), exception.Message);
			} finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
			}
		}
		#endregion

		#region Abort()

		/// <summary>
		/// Kills the process without Quit and without the mutex, cancels the countdown, forgets the
		/// COM object and all tasks. Monitor stays set, and the next RegisterTask's restart path
		/// disposes it.
		/// </summary>
		public void Abort() {
			try {
				HNPowerPointApplication.log.DebugFormat("Aborting application {0}", this.ToString());

				if (this.delayedStopThread != null) {
					HNPowerPointApplication.log.DebugFormat("Stopping delayedStopThread {0} [{1}]",
						this.delayedStopThread.ManagedThreadId, this.ToString());
					try { this.delayedStopThread.Abort(); } catch { }
				}

				if (this.Monitor != null && this.Monitor.ApplicationProcess != null) {
					HNPowerPointApplication.log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id);
					try { this.Monitor.ApplicationProcess.Kill(); } catch { }
				}

				this.Application = null;
				this.taskInfos.Clear();
			} catch {
			} finally {
				try { System.GC.Collect(); } catch { }
			}
		}
		#endregion


		#endregion

		/// <summary>
		/// Current countdown thread; replaced by UnregisterTask, aborted by RegisterTask and Abort,
		/// never reset to null here.
		/// </summary>
		private Thread delayedStopThread;

		#region delayedStop() procedure

		/// <summary>
		/// Sleeps HNPowerPointApplicationManager.TerminationDelay ms; an abort during the sleep
		/// cancels the shutdown before tryStopApplication runs.
		/// </summary>
		private void delayedStop() {
			if (HNPowerPointApplication.log.IsDebugEnabled) {
				HNPowerPointApplication.log.DebugFormat("Stopping application in {0}ms", HNPowerPointApplicationManager.TerminationDelay);
			}
			Thread.Sleep(HNPowerPointApplicationManager.TerminationDelay);
			tryStopApplication();
		}

		/// <summary>
		/// Quit on a helper thread limited to TerminationTimeout, then a kill if the process is
		/// still alive, all under the PowerPoint mutex. Every exception is swallowed, so the
		/// countdown thread always ends quietly.
		/// </summary>
		private void tryStopApplication() {
			Mutex mutex = null;
			try {
				mutex = HNApplicationSynchronizer.WaitForMutex(HNPowerPointApplication.PowerPointApplicationMutexName);

				#region Stop application
				// Stop application
				Thread stopThread = null;
				try {
					if (HNPowerPointApplication.log.IsDebugEnabled) {
						HNPowerPointApplication.log.DebugFormat("Stopping application [{0}]", this.ToString());
					}

					// Getting this stuff done on a separate thread to protect ourselves against locking or
					// exception situations
					stopThread = new Thread(this.stopApplication);
					// Waits up to 3750 ms for the helper to start before the Join.
					stopThread.Start();
					for (int threadCheck = 0; threadCheck < 16; threadCheck++) {
						if (stopThread.ThreadState != ThreadState.Unstarted) { break; }
						if (threadCheck < 15) { Thread.Sleep(250); }
					}
					if (stopThread.Join(HNPowerPointApplicationManager.TerminationTimeout)) {
						if (HNPowerPointApplication.log.IsDebugEnabled) {
							HNPowerPointApplication.log.DebugFormat("Application successfully stopped [{0}]", this.ToString());
						}
					} else {
						if (HNPowerPointApplication.log.IsDebugEnabled) {
							HNPowerPointApplication.log.DebugFormat("Failed to stop application within {0}ms [{1}]",
								HNPowerPointApplicationManager.TerminationTimeout, this.ToString());
						}
					}
					stopThread = null;
				} catch (Exception exception) {
					if (HNPowerPointApplication.log.IsDebugEnabled) {
						HNPowerPointApplication.log.DebugFormat("Failed to stop application [{0}] [{1}].",
							this.ToString(), exception.Message);
					}
				} finally {
					// Make sure the thread is aborted if the stop method did not kill the application 
					// and complete by itself
					try { if (stopThread != null) { stopThread.Abort(); } } catch { }
				}
				#endregion

				#region Kill application
				// Kill application
				if (this.Monitor != null) {
					// Checked whether or not Quit succeeded; HasExited can throw, which is caught
					// so the monitor is still disposed.
					try {
						if (this.Monitor.ApplicationProcess != null && !this.Monitor.ApplicationProcess.HasExited) {
							HNPowerPointApplication.log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id);
							try { this.Monitor.ApplicationProcess.Kill(); } catch { }
						}
					} catch { }

					// Leaves Monitor null so the next RegisterTask starts a new instance.
					this.Monitor.Dispose();
					this.Monitor = null;
				}
				#endregion
			} catch {
			} finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
				try { System.GC.Collect(); } catch { }
			}
		}

		/// <summary>
		/// Quit and a single ReleaseComObject on the helper thread; Application is set to null in
		/// the finally whether or not they throw.
		/// </summary>
		private void stopApplication() {
			if (this.Application == null) { return; }

			try {
				this.Application.Quit();
				System.Runtime.InteropServices.Marshal.ReleaseComObject(this.Application);
			} catch (Exception exception) {
				if (HNPowerPointApplication.log.IsWarnEnabled) {
					HNPowerPointApplication.log.WarnFormat(
						"Failed to stop application [{0}].", exception.Message);
				}
			} finally {
				this.Application = null;
			}
			return;
		}
		#endregion
	}
	#endregion
}
