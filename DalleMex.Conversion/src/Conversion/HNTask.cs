/*
 * Defines the base for a tree of configured conversion tasks, each doing its own work and then
 * running its child tasks. The constructor builds the children from the configuration and works
 * out which formats end at this task. Process runs on a thread with an HNTaskThreadStartInfo: when
 * using queue info it skips a task that already failed, then merges parent properties with its own
 * and calls the subclass's process, under impersonation when configured. It reports progress to
 * the shared queue info, runs the children one after another or on parallel threads, and finally
 * signals the parent's wait handle. LoadType creates tasks from built-in classes or, by
 * reflection, from an assembly file.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Text;
using System.Collections.Specialized;
using System.Security.Principal;
using System.IO;
using log4net;
using DalleMex.Common;
using DalleMex.Common.Transformation;
using DalleMex.Common.Utilities;
using DalleMex.Common.Configuration.Conversions;

namespace DalleMex.Conversion
{
	public abstract class HNTask : IDisposable
	{
		/// <summary>
		/// Set only in the constructor; every configuration property below reads through it.
		/// </summary>
		protected CfgTask configuration;
		/// <summary>
		/// Child tasks built from the configuration's nested task list; they run after this task's
		/// own stage and are disposed and aborted along with it.
		/// </summary>
		protected HNTaskCollection tasks;
		/// <summary>
		/// Own properties copied from the configuration; their values may hold
		/// {parent.Property.Name} placeholders, which Process resolves on each run.
		/// </summary>
		protected NameValueCollection configuredProperties;
		
		/// <summary>
		/// Formats of this task that no child also lists; they are reported as ended when this task
		/// completes or fails. Example: Formats "pdf,png" with a child listing "png" leaves only
		/// "pdf".
		/// </summary>
		protected StringCollection finishedFormats;

		/// <summary>
		/// Read when a ThreadAbortException reaches Process: true requeues the task, false records
		/// a timeout failure. Being static, it applies to every task at once.
		/// </summary>
		public static bool StopImmediately = false; 

		/// <summary>
		/// Does the task's own work; Process calls it only when the task is pending or queue info
		/// is off, with properties already merged and resolved against the request.
		/// </summary>
		protected abstract void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties);

		#region Configuration properties
		public CfgTask Configuration
		{
			get { return configuration; }
		}

		public string AssemblyFile
		{
			get { return configuration.AssemblyFile; }
		}

		public string ClassName
		{
			get { return configuration.ClassName; }
		}

		public string Extensions
		{
			get { return configuration.Extensions; }
		}

		public string Formats
		{
			get { return configuration.Formats; }
		}

		public string Name
		{
			get { return configuration.Name; }
		}

		public int Timeout
		{
			get { return configuration.Timeout; }
		}

		public string ImpersonationUsername
		{
			get { return configuration.ImpersonationUsername; }
		}

		public string ImpersonationPassword
		{
			get { return configuration.ImpersonationPassword; }
		}

		public string ImpersonationDomain
		{
			get { return configuration.ImpersonationDomain; }
		}
		#endregion


		/// <summary>
		/// Reset to true at the start of each Process run and cleared by a timeout, or by an error
		/// when OnError is "stop", so that child tasks are skipped.
		/// </summary>
		protected bool processSubTasks = true;
		/// <summary>
		/// When false, the task is never registered in queue info and its own work always runs;
		/// most queue calls are skipped, but OnTaskStart is still called.
		/// </summary>
		protected bool useQueueInfo = true;
		/// <summary>
		/// Set replaces any earlier value for the same key, so a repeated configured key keeps its
		/// last value.
		/// </summary>
		public HNTask(CfgTask cfgTask)
		{
			this.configuration = cfgTask;
			this.useQueueInfo = configuration.UseQueueInfo;
			tasks = new HNTaskCollection(configuration.Tasks);
			configuredProperties = new NameValueCollection();
			for (int i = 0, l = configuration.Properties.Count; i < l; i++)
			{
				configuredProperties.Set(configuration.Properties.GetKey(i), configuration.Properties[i]);
			}

			finishedFormats = new StringCollection();
			// StringCollection.Remove drops only the first matching entry, and entries are
			// compared exactly, so "pdf, png" yields " png" and does not match a child's "png".
			finishedFormats.AddRange(this.Formats.Split(','));

			string[] formats;
			for (int i = 0, l = tasks.Count; i < l; i++)
			{
				formats = tasks[i].Formats.Split(',');
				for (int j = 0; j < formats.Length; j++)
				{
					finishedFormats.Remove(formats[j]);
				}
			}
		}

		/// <summary>
		/// Disposes children recursively; the first exception ends the loop and is swallowed.
		/// </summary>
		public virtual void Dispose()
		{
			try
			{
				for (int i = 0, l = tasks.Count; i < l; i++)
				{
					tasks[i].Dispose();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Registers this task under its parent's name, then its children under this task's name;
		/// with useQueueInfo off, neither this task nor any task below it is registered.
		/// </summary>
		public virtual void InitializeQueueInfo(HNConversionQueueInfo queueInfo, string parentTaskName)
		{
			if (!useQueueInfo) return;

			queueInfo.AddTask(Name, parentTaskName, configuration.Formats);
			for (int i = 0, l = tasks.Count; i < l; i++)
			{
				tasks[i].InitializeQueueInfo(queueInfo, Name);
			}
		}

		/// <summary>
		/// Takes object so that it can serve as a ParameterizedThreadStart; the cast throws
		/// InvalidCastException for any argument that is not an HNTaskThreadStartInfo.
		/// </summary>
		public void Process(object info)
		{
			if (info == null) throw new Exception("Process start info is invalid");
			HNTaskThreadStartInfo threadInfo = (HNTaskThreadStartInfo)info;
			if (threadInfo == null) throw new Exception("Process start info is invalid");

			HNRequest request = threadInfo.Request;
			if (request == null) throw new Exception("Process request is invalid");
			request.InitializeLogProperties();

			HNConversionQueueInfo queueInfo = threadInfo.QueueInfo;
			if (queueInfo == null) throw new Exception("Conversion info is invalid");

			// A task already marked failed is not rerun and its children are skipped; with OnError
			// "stop" the stored message is passed up, and the wait handle is set so that a waiting
			// parent does not block.
			if (useQueueInfo && queueInfo.IsTaskFailed(this.Name))
			{
				if (configuration.OnError == "stop")
				{
					threadInfo.ProcessFailed = true;
					threadInfo.FailureMessage = queueInfo.GetMessage(this.Name);
				}
				if (threadInfo.TaskProcessWaitHandle != null) threadInfo.TaskProcessWaitHandle.Set();
				return;
			}

			processSubTasks = true;
			int startTime = Environment.TickCount;
			int processingTime;
			// When the task is not pending, its own work is skipped, but its properties are still
			// built and its children may still run.
			bool taskProcess = !useQueueInfo || queueInfo.IsTaskPending(this.Name);
			if (taskProcess) queueInfo.OnTaskStart(this.Name, startTime);
			
			#region Setting properties
			NameValueCollection localProperties = new NameValueCollection();
			try
			{
				string key, val;

				#region Setting parent properties first
				// Parent values are copied first so that own properties with the same key
				// overwrite them.
				NameValueCollection parentProperties = threadInfo.ParentProperties;
				if (parentProperties != null)
				{
					for (int i = 0, l = parentProperties.Count; i < l; i++)
					{
						key = parentProperties.GetKey(i);
						val = parentProperties[i];

						localProperties.Set(key, val);
					}
				}
				#endregion

				#region Setting own properties
				int ind;
				string exp, k;
				// Each token is replaced by the parent's value, or removed if that value is
				// missing or empty, and Replace handles every repeat of the token. Example:
				// "out/{parent.Property.Dir}/x" with Dir "a" gives exp "{parent.Property.Dir}",
				// key "Dir" (from offset 17) and value "out/a/x".
				string patternForParent = "{parent.Property.";
				int lenFndParent = patternForParent.Length;
				for (int i = 0, l = configuredProperties.Count; i < l; i++)
				{
					key = configuredProperties.GetKey(i);
					val = configuredProperties[i];

					#region Special case for parent properties
					ind = val.IndexOf(patternForParent);
					while (ind > -1)
					{
						exp = val.Substring(ind);
						exp = exp.Substring(0, exp.IndexOf("}") + 1);
						k = exp.Substring(lenFndParent, exp.Length - lenFndParent - 1);
						if (parentProperties[k] == null || parentProperties[k] == "") val = val.Replace(exp, "");
						else val = val.Replace(exp, parentProperties[k]);

						ind = val.IndexOf(patternForParent);
					}
					#endregion

					// Runs after the parent substitution, so substituted parent values also pass
					// through the request's ToString(string).
					val = request.ToString(val);
					localProperties.Set(key, val);
				}
				#endregion

				if (taskProcess)
				{
					// The identity is reverted in finally even if process throws. An exception
					// from process or from the logon is passed on to the handlers below, so the
					// task is then reported as failed.
					if (!string.IsNullOrEmpty(configuration.ImpersonationUsername))
					{//Impersonate

						WindowsImpersonationContext wic = null;
						try
						{
							wic = DalleMex.Setup.PlugIn.Utilities.SecurityUtilities.CreateIdentity(configuration.ImpersonationDomain, configuration.ImpersonationUsername, configuration.ImpersonationPassword).Impersonate();
							process(request, queueInfo, localProperties);
						}
						catch (Exception)
						{
							throw;
						}
						finally
						{
							if (wic != null) wic.Undo();
						}
					}
					else
					{
						process(request, queueInfo, localProperties);
					}

					// Subtracting the two TickCount values still gives the elapsed milliseconds
					// across the int wraparound, because C# integer arithmetic is unchecked by
					// default.
					processingTime = (Environment.TickCount - startTime);
					if (log.IsDebugEnabled) log.DebugFormat("Task '{0}' running on '{1}' completed after {2}ms.", Name, request.FolderName, processingTime);
					if (useQueueInfo) queueInfo.OnTaskCompleted(this.Name, null);
				}

				// The finished formats are reported as completed even when the own work was
				// skipped because the task was not pending.
				if (useQueueInfo)
				{
					for (int i = 0, l = finishedFormats.Count; i < l; i++)
					{
						queueInfo.OnFormatEnd(finishedFormats[i], "completed", null);
					}
				}
			}
			#endregion

			#region Exception handling
			catch (System.Threading.ThreadAbortException )
			{
				// The runtime rethrows a ThreadAbortException at the end of this block, so once
				// finally has run, neither the child tasks nor the final wait handle Set are
				// reached.
				processingTime = (Environment.TickCount - startTime);
			 
				string message = null;
				// A deliberate stop puts the task back in the queue with an empty message; any
				// other abort is treated as a timeout and recorded as a failure.
				if (StopImmediately)
				{
					message = string.Format("Stopped after {0}ms.", processingTime);
					if (useQueueInfo) queueInfo.OnTaskRequeue(this.Name, "");
					log.Error(message);

				}
				else
				{
					message = string.Format("Time out after {0}ms.", processingTime);
					if (useQueueInfo) queueInfo.OnTaskFailed(this.Name, message);
					log.Error(message);

					if (configuration.OnError == "stop")
					{
						threadInfo.ProcessFailed = true;
						threadInfo.FailureMessage = message;
					}
				}

				if (useQueueInfo)
				{
					for (int i = 0, l = finishedFormats.Count; i < l; i++)
					{
						queueInfo.OnFormatEnd(finishedFormats[i], "failed", "Timed out");
					}
				}
				processSubTasks = false;
			}

			catch (Exception exc)
			{
				// Joins the messages of all inner exceptions for the log, for example "A [B] [C]";
				// queue info and threadInfo receive only the outer message.
				StringBuilder sbExc = new StringBuilder(exc.Message);
				Exception innerExc = exc.InnerException;
				while (innerExc != null)
				{
					sbExc.AppendFormat(" [{0}]", innerExc.Message);
					innerExc = innerExc.InnerException;
				}

				if (useQueueInfo) queueInfo.OnTaskFailed(this.Name, exc.Message);

				log.ErrorFormat("Task '{0}' failed [{1}]", Name, sbExc.ToString());
				log.Debug(exc.StackTrace);
				// Without OnError "stop", the failure is logged and recorded, but the child tasks
				// still run.
				if (configuration.OnError == "stop")
				{
					threadInfo.ProcessFailed = true;
					threadInfo.FailureMessage = exc.Message;
					processSubTasks = false;
				}

				if (useQueueInfo)
				{
					for (int i = 0, l = finishedFormats.Count; i < l; i++)
					{
						queueInfo.OnFormatEnd(finishedFormats[i], "failed", exc.Message);
					}
				}
			}
			#endregion
			finally
			{
				// Reports the end of this task's own stage after success, failure or abort alike;
				// the early return for an already failed task never gets here.
				if (useQueueInfo) queueInfo.OnTaskEnd(this.Name, Environment.TickCount);
			}

			#region Handling sub tasks
			if (processSubTasks && tasks.Count > 0)
			{
				Thread[] taskThreads = null;
				HNTaskThreadStartInfo[] taskProcessInfoObjects = null;

				try
				{
					// Sequential mode runs each child on this thread, in list order, using a start
					// info without a wait handle.
					if (configuration.Tasks.ProcessSequential)
					{
						#region Processing sequentially

						if (log.IsDebugEnabled) log.DebugFormat("Invoking sub tasks [{0}] sequentially", tasks.Count);
						// A single slot, refilled for each child.
						taskProcessInfoObjects = new HNTaskThreadStartInfo[1];

						StringBuilder sbFormats;
						for (int i = 0, l = tasks.Count; i < l; i++)
						{
							sbFormats = new StringBuilder();
							// A child runs only if an enabled request format is found in its
							// Formats string; string.Contains tests for a substring, so "pdf" also
							// matches "pdfa,png".
							for (int j = 0, l2 = request.Formats.Count; j < l2; j++)
							{
								if (tasks[i].Configuration.Formats.Contains(request.Formats[j].Name) && request.Formats[j].IsEnabled)
								{
									if (sbFormats.Length > 0) sbFormats.Append(",");
									sbFormats.Append(request.Formats[j].Name);
								}
							}
							// A child with no matching format is removed from queue info and saved
							// at once, so it is not left pending.
							if (sbFormats.Length == 0)
							{
								if (log.IsDebugEnabled) log.DebugFormat("Skipping task '{0}'", tasks[i].Name);
								if (useQueueInfo)
								{
									queueInfo.RemoveTask(tasks[i].Name);
									queueInfo.Save();
								}
							}
							else
							{
								if (log.IsDebugEnabled) log.DebugFormat("Starting task '{0}'", tasks[i].Name);

								taskProcessInfoObjects[0] = new HNTaskThreadStartInfo(request, queueInfo, localProperties);
								tasks[i].Process(taskProcessInfoObjects[0]);

								if (log.IsDebugEnabled)
								{
									if (!taskProcessInfoObjects[0].ProcessFailed)
										log.DebugFormat("Task '{0}' completed", tasks[i].Name);
									else log.DebugFormat("Task '{0}' failed [{1}]", tasks[i].Name, taskProcessInfoObjects[0].FailureMessage);
								}
								// With OnError "stop", the first failing child ends the loop and
								// its message becomes this task's failure.
								if (taskProcessInfoObjects[0].ProcessFailed && configuration.OnError == "stop")
								{
									threadInfo.ProcessFailed = true;
									threadInfo.FailureMessage = taskProcessInfoObjects[0].FailureMessage;
									break;
								}
							}
						}
						#endregion
					}
					else
					{
						#region Processing multithreaded

						if (log.IsDebugEnabled) log.DebugFormat("Invoking sub tasks [{0}] multithreaded", tasks.Count);

						// One event per child; a skipped child's event is set at once so that
						// WaitAll does not block on it, and each started child receives its own
						// event in its start info. WaitAll accepts at most 64 handles, and with
						// more children its exception reaches the catch below.
						AutoResetEvent[] taskWait = new AutoResetEvent[tasks.Count];
						for (int i = 0, l = tasks.Count; i < l; i++)
						{
							taskWait[i] = new AutoResetEvent(false);
						}

						taskThreads = new Thread[tasks.Count];
						taskProcessInfoObjects = new HNTaskThreadStartInfo[tasks.Count];

						StringBuilder sbFormats;
						for (int i = 0, l = tasks.Count; i < l; i++)
						{
							sbFormats = new StringBuilder();
							for (int j = 0, l2 = request.Formats.Count; j < l2; j++)
							{
								if (tasks[i].Configuration.Formats.Contains(request.Formats[j].Name) && request.Formats[j].IsEnabled)
								{
									if (sbFormats.Length > 0) sbFormats.Append(",");
									sbFormats.Append(request.Formats[j].Name);
								}
							}
							if (sbFormats.Length == 0)
							{
								if (log.IsDebugEnabled) log.DebugFormat("Skipping task '{0}'", tasks[i].Name);
								taskProcessInfoObjects[i] = null;
								taskWait[i].Set();
								if (useQueueInfo)
								{
									queueInfo.RemoveTask(tasks[i].Name);
									queueInfo.Save();
								}
							}
							else
							{
								if (log.IsDebugEnabled) log.DebugFormat("Starting task '{0}'", tasks[i].Name);

								// Each child runs its Process on a thread of its own, and all of
								// them start before this thread waits.
								taskThreads[i] = new Thread(new ParameterizedThreadStart(tasks[i].Process));
								taskProcessInfoObjects[i] = new HNTaskThreadStartInfo(request, queueInfo, localProperties, taskWait[i]);
								taskThreads[i].Start(taskProcessInfoObjects[i]);
							}
						}

						try
						{
							log.Debug("Waiting for sub tasks");
							WaitHandle.WaitAll(taskWait);

							// Results are checked only after every child has signalled; with
							// OnError "stop", the first failure in list order is the one recorded.
							for (int i = 0, l = tasks.Count; i < l; i++)
							{
								if (taskProcessInfoObjects[i] != null)
								{
									if (log.IsDebugEnabled)
									{
										if (!taskProcessInfoObjects[i].ProcessFailed)
											log.DebugFormat("Task '{0}' completed", tasks[i].Name);
										else log.DebugFormat("Task '{0}' failed [{1}]", tasks[i].Name, taskProcessInfoObjects[i].FailureMessage);
									}
									if (taskProcessInfoObjects[i].ProcessFailed && configuration.OnError == "stop")
									{
										threadInfo.ProcessFailed = true;
										threadInfo.FailureMessage = taskProcessInfoObjects[i].FailureMessage;
										break;
									}
								}
							}

							log.Debug("Sub tasks finished");
						}
						catch (System.Threading.ThreadAbortException)
						{
							// Reached when this thread is aborted while waiting: Abort is called
							// on each started child task, ignoring errors. The abort is rethrown
							// after this block and caught by the outer catch, which then aborts
							// the child threads themselves.
							if (taskThreads != null)
							{
								for (int i = 0, l = taskThreads.Length; i < l; i++)
								{
									try
									{
										if (taskThreads[i] != null) tasks[i].Abort();
									}
									catch
									{
									}
								}
							}
							log.Error("Waiting for sub tasks failed [Thread timed out]");
						}

						catch (Exception exc)
						{
							log.ErrorFormat("Waiting for sub tasks failed [{0}]", exc.Message);
							log.Error(exc.StackTrace);

							if (configuration.OnError == "stop")
							{
								threadInfo.ProcessFailed = true;
								threadInfo.FailureMessage = exc.Message;
							}
						}
						#endregion
					}
				}

				catch (Exception exc)
				{
					// Aborts every started child thread, ignoring errors from threads that have
					// already ended.
					if (taskThreads != null)
					{
						for (int i = 0, l = taskThreads.Length; i < l; i++)
						{
							try
							{
								if (taskThreads[i] != null) taskThreads[i].Abort();
							}
							catch
							{
							}
						}
					}

					if (configuration.OnError == "stop")
					{
						threadInfo.ProcessFailed = true;
						threadInfo.FailureMessage = exc.Message;
					}
				}
				finally
				{
					// Called once per run in which child tasks were started, even if they failed.
					if (useQueueInfo) queueInfo.OnFinish();
				}
			}
			#endregion

			// Wakes a parent waiting in WaitAll; it is reached on success and on recorded failure,
			// but not when a thread abort propagates.
			if (threadInfo.TaskProcessWaitHandle != null) threadInfo.TaskProcessWaitHandle.Set();
		}

		/// <summary>
		/// The base version only forwards Abort to each child, so the whole subtree is reached, and
		/// it ignores their exceptions.
		/// </summary>
		public virtual void Abort()
		{
			for (int i = 0, l = tasks.Count; i < l; i++)
			{
				try
				{
					tasks[i].Abort();
				}
				catch
				{
				}
			}
		}






		#region Static methods

		static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Loads a task from an assembly. Task type has to be specified.
		/// </summary>
		/// <param name="cfgTask">Task configuration holding the assembly file and class name</param>
		public static HNTask LoadType(CfgTask cfgTask)
		{
			// Refined as more becomes known, so that every error names the class and the assembly
			// path.
			string exMessage = "Task couldn't be created";
			try
			{
				HNTask task = null;
				string assemblyFile = cfgTask.AssemblyFile;
				string taskTypeString = cfgTask.ClassName;

				exMessage = string.Format("Task '{0}' couldn't be created from assembly '{1}'", taskTypeString, assemblyFile);

				if (string.IsNullOrEmpty(assemblyFile)) throw new Exception("Invalid configuration setting");

                #region Load from base dll
                // Built-in tasks are matched by exact file and class name; an unknown class name
                // falls through and is loaded from the file like any other.
                if (cfgTask.AssemblyFile == "DalleMex.Conversion.dll")
				{
					switch (taskTypeString)
					{
						case "DalleMex.Conversion.HNCopyFileTask":
							task = new HNCopyFileTask(cfgTask);
							break;
						case "DalleMex.Conversion.HNCopyFileWebServiceTask":
							task = new HNCopyFileWebServiceTask(cfgTask);
							break;
						case "DalleMex.Conversion.HNCopyRequestWebServiceTask":
							task = new HNCopyRequestWebServiceTask(cfgTask);
							break;
						case "DalleMex.Conversion.HNCopyDatabaseTask":
							task = new HNCopyDatabaseTask(cfgTask);
							break;
						case "DalleMex.Conversion.HNCommandLineTask":
							task = new HNCommandLineTask(cfgTask);
							break;
						case "DalleMex.Conversion.DummyTask":
							task = new DummyTask(cfgTask);
							break;
					}

					if (task != null) return task;
				}
				#endregion

				#region Load from custom file
				// A relative path is resolved against HNConversion.TypesDefaultDirectory; for
				// example "Tasks.dll" becomes that directory joined with "Tasks.dll".
				if (!Path.IsPathRooted(assemblyFile))
				{
					assemblyFile = Path.Combine(HNConversion.TypesDefaultDirectory, assemblyFile);
				}

				exMessage = string.Format("Task '{0}' couldn't be created from assembly '{1}'", taskTypeString, assemblyFile);
				if (log.IsDebugEnabled) log.DebugFormat("Loading task '{0}' from assembly '{1}'", taskTypeString, assemblyFile);
				if (!File.Exists(assemblyFile)) throw new Exception("Assembly file not found");

				Assembly a = Assembly.LoadFrom(assemblyFile);
				if (a == null) throw new Exception("Assembly couldn't be loaded");

				// Passes cfgTask as the single constructor argument; Assembly.CreateInstance
				// returns null when the type name is not found, and a type not derived from HNTask
				// makes the cast throw.
				task = (HNTask)a.CreateInstance(taskTypeString, false, BindingFlags.CreateInstance, null, new object[] { cfgTask }, null, null);
				if (task == null) throw new Exception("Failed to create instance");

				return task;
				#endregion
			}

			catch (TargetInvocationException exc)
			{
				// An exception thrown by the task's constructor is rethrown as it is, without
				// wrapping; only a TargetInvocationException with no inner exception is wrapped.
				if (exc.InnerException != null) throw exc.InnerException;
				log.ErrorFormat("{0} [{1}]", exMessage, exc.Message);
				throw new HNTypeLoadException(string.Format("{0} [{1}]", exMessage, exc.Message), exc);
			}
			catch (HNTypeLoadException exc)
			{
				// Passed on as it is, so that the general handler below does not wrap it a second
				// time.
				throw exc;
			}
			catch (Exception exc)
			{
				// Wraps any other error with context, for example "Task 'X' couldn't be created
				// from assembly 'Tasks.dll' [Assembly file not found]".
				log.ErrorFormat("{0} [{1}]", exMessage, exc.Message);
				throw new HNTypeLoadException(string.Format("{0} [{1}]", exMessage, exc.Message), exc);
			}
		}
		#endregion
	}
}
