/*
 * Wraps one Visio process shared by several conversion tasks and manages its lifetime around them.
 * RegisterTask starts a new Visio instance when there is no live one and records the task.
 * UnregisterTask removes the task and, when none remain, starts a background thread that waits
 * TerminationDelay milliseconds before quitting Visio and killing the process if it is still
 * alive. Quit runs on a helper thread bounded by TerminationTimeout. Register, unregister,
 * document close and the delayed stop all hold the same named mutex, and Usage reports how many
 * tasks are registered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using System.Text;
using log4net;

using DalleMex.Common;
using DalleMex.Common.Transformation;
using DalleMex.Conversion;
using DalleMex.Conversion.MsOffice12;

using Visio = Microsoft.Office.Interop.Visio;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace DalleMex.Conversion.MsOffice12 {
	public class HNVisioApplication {
		#region Fields

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static object comMissing = Type.Missing;
		public const string VisioApplicationMutexName = "HNVisioApplication";

		private static object lockObject = new object();

		/// <summary>
		/// Only shown in ToString output, to tell instances apart in the log.
		/// </summary>
		private readonly int applicationIndex = -1;
		/// <summary>
		/// Tasks currently using this instance, matched by token; Usage is their count.
		/// </summary>
		private List<HNApplicationTaskInfo> taskInfos = new List<HNApplicationTaskInfo>();
		public Visio.ApplicationClass Application;
		/// <summary>
		/// Wraps the Visio process found at start-up; a null Monitor or a null process means there
		/// is no live instance.
		/// </summary>
		public HNApplicationMonitor Monitor;
		/// <summary>
		/// Pending idle-shutdown thread started when the last task leaves; RegisterTask aborts it
		/// so that a new task is not cut off.
		/// </summary>
		private Thread delayedStopThread = null;

		#endregion Fields

		public HNVisioApplication(int applicationIndex) {
			this.applicationIndex = applicationIndex;
		}

		#region Properties

		public int Usage {
			get { return taskInfos.Count; }
		}

		#endregion Properties

		/// <summary>
		/// Example: "Visio application[1] [4321] [Used by 2 tasks] ['a', 'b']", with '-' in place
		/// of the process id when there is no monitor or process.
		/// </summary>
		public override string ToString() {
			StringBuilder buffer = new StringBuilder("Visio application");

			buffer.AppendFormat("[{0}]", applicationIndex);
			buffer.AppendFormat(" [{0}]", this.Monitor == null || this.Monitor.ApplicationProcess == null ? "-" : Monitor.ApplicationProcess.Id.ToString());
			buffer.AppendFormat(" [Used by {0} tasks]", taskInfos.Count);

			buffer.Append(" [");
			for (int index = 0, count = taskInfos.Count; index < count; index++) {
				if (index > 0)
					buffer.Append(", ");
				buffer.AppendFormat("'{0}'", taskInfos[index].Token);
			}
			buffer.Append("]");

			return buffer.ToString();
		}

		/// <summary>
		/// Replaces the Visio instance first if Application, Monitor or its process is missing.
		/// Failures are only logged; if one happens before the add, the task is not recorded, and
		/// the caller gets no signal.
		/// </summary>
		internal void RegisterTask(string token, string name) {
			HNApplicationTaskInfo taskInfo = new HNApplicationTaskInfo(name, token, DateTime.Now);
			Mutex mutex = null;

			try {
				mutex = HNApplicationSynchronizer.WaitForMutex(VisioApplicationMutexName);

				if (log.IsDebugEnabled)
					log.DebugFormat("Registering task ({0})", taskInfo.ToString());

				// Cancels a pending delayed stop before the task is counted, so the idle shutdown
				// cannot quit Visio while the new task is using it.
				if (this.delayedStopThread != null) {
					if (delayedStopThread != null)
						log.DebugFormat("aborting delayedStopThread [{0}] [{1}]", delayedStopThread.ManagedThreadId, this.ToString());

					this.delayedStopThread.Abort();
				}

				if (this.Application == null || this.Monitor == null || this.Monitor.ApplicationProcess == null) {
					#region Stop application

					if (this.Application != null) {
						Thread thread = null;
						try {
							if (log.IsDebugEnabled)
								log.DebugFormat("Stopping application [{0}]", this.ToString());

							// Quit runs on a helper thread so Join can bound it by
							// TerminationTimeout. The loop polls every 250 ms, with at most 15
							// sleeps (3.75 s), until the thread has left the Unstarted state.
							thread = new Thread(new ThreadStart(this.stopApplication));
							thread.Start();
							for (int index = 0; index < 16; index++) {
								if (thread.ThreadState != System.Threading.ThreadState.Unstarted)
									break;

								if (index < 15)
									Thread.Sleep(250);
							}

							if (thread.Join(HNVisioApplicationManager.TerminationTimeout)) {
								if (log.IsDebugEnabled)
									log.DebugFormat("Application successfully stopped [{0}]", this.ToString());
							}
							else {
								if (log.IsDebugEnabled)
									log.DebugFormat("Failed to stop application within {0}ms [{1}]", HNVisioApplicationManager.TerminationTimeout, this.ToString());
							}
							thread = null;
						}
						catch (Exception exception) {
							if (log.IsDebugEnabled)
								log.DebugFormat("Failed to stop application [{0}] [{1}].", this.ToString(), exception.Message);
						}
						finally {
							try {
								if (thread != null)
									thread.Abort();
							}
							catch { }
						}
					}

					// Whatever happened to Quit, a process still running is killed and the monitor
					// disposed, so a fresh monitor is created below.
					if (this.Monitor != null) {
						try {
							if (this.Monitor.ApplicationProcess != null && !this.Monitor.ApplicationProcess.HasExited) {
								log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id.ToString());
								try { this.Monitor.ApplicationProcess.Kill(); }
								catch { }
							}
						}
						catch { }
						this.Monitor.Dispose();
						this.Monitor = null;
					}
					#endregion

					#region New application
					log.Debug("Starting a new application ...");
					// Taken before the COM object is created and passed with the name 'visio' to
					// WaitForProcessStart, whose result the new monitor wraps.
					DateTime applicationStart = DateTime.Now;

					this.Application = new Microsoft.Office.Interop.Visio.ApplicationClass();
					Process process = HNApplicationMonitor.WaitForProcessStart("visio", applicationStart);

					this.Monitor = new HNApplicationMonitor(process);

					log.Debug("Configuring application ...");
					this.Application.Visible = false;
					this.Application.AlertResponse = 1;  // We need to disable alert responses
					// ScreenUpdating 0 and Visible false keep the instance hidden; a failure to
					// minimize the active window only logs a warning.
					this.Application.ScreenUpdating = 0;
					try {
						this.Application.ActiveWindow.WindowState = (int)Visio.VisWindowStates.visWSMinimized;
					} catch {
						log.WarnFormat("Failed to set ActiveWindow.WindowState to Visio.VisWindowStates.visWSMinimized.");
					}

					if (log.IsDebugEnabled)
						log.DebugFormat("Using new application process [{0}]", this.Monitor.ApplicationProcess.Id);
					#endregion
				}
				else {
					if (log.IsDebugEnabled)
						log.DebugFormat("Using existing application process [{0}]", this.Monitor.ApplicationProcess.Id);
				}

				#region Register task
				this.taskInfos.Add(taskInfo);
				if (log.IsDebugEnabled)
					log.DebugFormat("Task ({0}) successfully registered [{1}]", taskInfo.ToString(), this.ToString());
				#endregion
			}
			catch (Exception exception) {
				log.WarnFormat("Failed to register task ({0}) [{1}] [{2}]", taskInfo.ToString(), this.ToString(), exception.Message);
			}
			finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
			}
		}

		/// <summary>
		/// Closes only while a live process is known. Saved = true marks the document unchanged so
		/// Close does not ask to save, and FinalReleaseComObject drops the runtime wrapper's
		/// references.
		/// </summary>
		public void CloseDocument(Visio.Document document) {
			if (document == null)
				return;

			Mutex mutex = null;
			try {
				mutex = HNApplicationSynchronizer.WaitForMutex(VisioApplicationMutexName);

				if (this.Monitor != null && this.Monitor.ApplicationProcess != null) {

					log.Debug("Closing the Visio document ...");
					document.Saved = true;
					document.Close();
					Marshal.FinalReleaseComObject(document);
					document = null;
					log.Debug("Visio document closed.");
				}
			}
			catch (Exception exception) {
				log.WarnFormat("Failed to close Visio document [{0}].", exception.Message);
			}
			finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
				if (document != null) {
					try { mutex.Close(); } catch { }
					document = null;
				}
			}
		}

		/// <summary>
		/// Removes the first task with a matching token. An unknown token only builds a placeholder
		/// task info (with DateTime.MinValue) for the log lines.
		/// </summary>
		public void UnregisterTask(string token, string name) {
			HNApplicationTaskInfo taskInfo = null;
			Mutex mutex = null;

			try {
				mutex = HNApplicationSynchronizer.WaitForMutex(VisioApplicationMutexName);

				#region Find task
				int taskPosition = -1;
				for (int index = 0, count = taskInfos.Count; index < count; index++) {
					if (taskInfos[index].Token == token) {
						taskPosition = index;
						break;
					}
				}

				if (taskPosition < 0) {
					if (log.IsDebugEnabled)
						log.DebugFormat("UnregisterTask: Task with Token '{0}' not found [{1}]", token, this.ToString());

					taskInfo = new HNApplicationTaskInfo(name, token, DateTime.MinValue);
				}
				else {
					if (log.IsDebugEnabled)
						log.DebugFormat("UnregisterTask: Task with Token '{0}' found at position {1} [{2}]", token, taskPosition, this.ToString());

					taskInfo = taskInfos[taskPosition];
					taskInfos.RemoveAt(taskPosition);
				}

				if (log.IsDebugEnabled)
					log.DebugFormat("this.taskInfos.Count = {0}", taskInfos.Count);


				#endregion

				#region Stop thread
				// When the last task leaves a live instance, a new delayed-stop thread replaces
				// any earlier one, which is aborted first, so the idle wait starts again from
				// zero.
				if (this.taskInfos.Count == 0 && this.Monitor != null && this.Monitor.ApplicationProcess != null) {
					if (this.delayedStopThread == null) {
						this.delayedStopThread = new Thread(new ThreadStart(this.delayedStop));

						log.DebugFormat("Starting delayedStopThread {0} [{1}]", this.delayedStopThread.ManagedThreadId, this.ToString());
					}
					else {
						try { this.delayedStopThread.Abort(); } catch { }
						this.delayedStopThread = new Thread(new ThreadStart(this.delayedStop));

						log.DebugFormat("Restarting delayedStopThread {0} [{1}]", this.delayedStopThread.ManagedThreadId, this.ToString());
					}
					this.delayedStopThread.Start();
					// Waits up to about 3.75 s (15 sleeps of 250 ms) for the thread to leave
					// Unstarted before the mutex is released.
					for (int index = 0; index < 16; index++) {
						if (this.delayedStopThread != null && this.delayedStopThread.ThreadState != System.Threading.ThreadState.Unstarted)
							break;

						if (index < 15)
							Thread.Sleep(250);
					}
				}
				#endregion

				if (log.IsDebugEnabled)
					log.DebugFormat("Task ({0}) successfully unregistered [{1}]", taskInfo.ToString(), this.ToString());
			}
			catch (Exception exception) {
				log.WarnFormat("Failed to unregister task ({0}) [{1}] [{2}]", taskInfo != null ? taskInfo.ToString() : token, this.ToString(), exception.Message);
			}
			finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
			}
		}

		#region Check, stop, abort, etc.

		/// <summary>
		/// Kills the process directly without Quit, drops the Application reference and clears all
		/// tasks. Monitor is kept, so the next RegisterTask sees a null Application, takes the
		/// restart path and disposes the old monitor there.
		/// </summary>
		public void Abort() {
			try {
				log.DebugFormat("Aborting application {0}", this.ToString());

				if (this.delayedStopThread != null) {
					log.DebugFormat("Stopping delayedStopThread {0} [{1}]", this.delayedStopThread.ManagedThreadId, this.ToString());

					try { this.delayedStopThread.Abort(); } catch { }
				}

				if (this.Monitor != null && this.Monitor.ApplicationProcess != null) {
					log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id.ToString());
					try { this.Monitor.ApplicationProcess.Kill(); }
					catch { }
				}

				this.Application = null;
				this.taskInfos.Clear();
			}
			catch {
			}
			finally {
				try { GC.Collect(); } catch { }
			}
		}

		/// <summary>
		/// Runs on delayedStopThread; an abort during the sleep, from RegisterTask or Abort, ends
		/// it before anything is stopped.
		/// </summary>
		private void delayedStop() {
			if (log.IsDebugEnabled)
				log.DebugFormat("Stopping application in {0}ms", HNVisioApplicationManager.TerminationDelay);
			Thread.Sleep(HNVisioApplicationManager.TerminationDelay);

			tryStopApplication();
		}

		/// <summary>
		/// Holding the mutex, quits Visio on a helper thread bounded by TerminationTimeout, then
		/// kills the process if it is still running and disposes the monitor. Monitor is null
		/// afterwards, so the next RegisterTask takes the restart path.
		/// </summary>
		private void tryStopApplication() {
			Mutex mutex = null;
			try {
				mutex = HNApplicationSynchronizer.WaitForMutex(VisioApplicationMutexName);

				Thread thread = null;
				try {
					if (log.IsDebugEnabled)
						log.DebugFormat("Stopping application [{0}]", this.ToString());

					thread = new Thread(new ThreadStart(this.stopApplication));
					thread.Start();
					for (int index = 0; index < 16; index++) {
						if (thread.ThreadState != System.Threading.ThreadState.Unstarted)
							break;

						if (index < 15)
							Thread.Sleep(250);
					}

					if (thread.Join(HNVisioApplicationManager.TerminationTimeout)) {
						if (log.IsDebugEnabled)
							log.DebugFormat("Application successfully stopped [{0}]", this.ToString());
					}
					else {
						if (log.IsDebugEnabled)
							log.DebugFormat("Failed to stop application within {0}ms [{1}]", HNVisioApplicationManager.TerminationTimeout, this.ToString());
					}
					thread = null;
				}
				catch (Exception exception) {
					if (log.IsDebugEnabled)
						log.DebugFormat("Failed to stop application [{0}] [{1}].", this.ToString(), exception.Message);
				}
				finally {
					try {
						if (thread != null)
							thread.Abort();
					}
					catch { }
				}

				if (this.Monitor != null) {
					try {
						if (this.Monitor.ApplicationProcess != null && !this.Monitor.ApplicationProcess.HasExited) {
							log.WarnFormat("Killing process '{0}'", this.Monitor.ApplicationProcess.Id.ToString());
							try { this.Monitor.ApplicationProcess.Kill(); }
							catch { }
						}
					}
					catch { }
					this.Monitor.Dispose();
					this.Monitor = null;
				}
			}
			catch {
			}
			finally {
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
				try { GC.Collect(); } catch { }
			}
		}

		/// <summary>
		/// Quits Visio and releases the COM object; Application is cleared in the finally even if
		/// Quit throws.
		/// </summary>
		private void stopApplication() {
			if (this.Application == null) {
				return;
			}

			try {
				Application.Quit();
				Marshal.ReleaseComObject(Application);
			}
			catch (Exception exception) {
				log.WarnFormat("Failed to stop application [{0}].", exception.Message);
			}
			finally {
				Application = null;
			}
		}
		#endregion
	}
}
