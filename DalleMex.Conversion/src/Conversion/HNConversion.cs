/*
 * Runs one configured conversion over a request folder. LoadType picks a configuration by file
 * extension and creates the conversion, either directly or from an assembly by reflection. Convert
 * is then run on a thread with an HNConversionThreadStartInfo. It reads the request, adds any
 * ensured formats, and hands off to processTasks, which expands the configured properties against
 * the request, prepares the queue info, and runs each task that has an enabled matching format,
 * either one after another or each on its own thread. OnError decides whether a failed task stops
 * the run, and the start info's wait handle is signalled at the end.
 */
using System;
using System.Web;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Collections.Specialized;

using DalleMex.Common;
using DalleMex.Common.Utilities;
using DalleMex.Common.Transformation;
using DalleMex.Common.Configuration.Conversions;

using log4net;

namespace DalleMex.Conversion
{
	public class HNConversion: IDisposable
	{

		protected HNQueue queue;
		protected CfgConversion configuration;
		protected NameValueCollection configuredProperties;
		/// <summary>
		/// Index i here lines up with threads[i], taskStartInfos[i] and threadsWaitHandles[i] in
		/// processTasks.
		/// </summary>
		protected HNTaskCollection tasks;

		public CfgConversion Configuration 
		{
			get { return configuration; }
		}

		public HNConversion(CfgConversion cfgConversion, HNQueue queue)
		{
			this.queue = queue;
			configuration = cfgConversion;
			tasks = new HNTaskCollection(configuration.Tasks);
			configuredProperties = new NameValueCollection();
			// With no configured properties the collection simply stays empty.
			if (configuration.Properties != null)
			{
				for (int i = 0, _count = configuration.Properties.Count; i < _count; i++)
				{
					// Set replaces an existing entry, so a key repeated in the configuration keeps
					// only its last value.
					configuredProperties.Set(configuration.Properties.GetKey(i), configuration.Properties[i]);
				}
			}
		}

		public virtual void Dispose()
		{
			// The try wraps the whole loop, so an exception from one task's Dispose is swallowed
			// and the tasks after it are not disposed.
			try
			{
				for (int i = 0, _count = tasks.Count; i < _count; i++)
				{
					tasks[i].Dispose();
				}
			}
			catch
			{}
		}


		/// <summary>
		/// Thread entry point. startInfo must be an HNConversionThreadStartInfo; the cast runs
		/// before the try, so a wrong type throws without setting the status or the wait handle.
		/// </summary>
		public virtual void Convert(object startInfo)
		{
			HNConversionThreadStartInfo hnStartInfo = (HNConversionThreadStartInfo)startInfo;
			string requestToken = null;
			int startTicks = Environment.TickCount;
			try
			{
				try
				{
					hnStartInfo.ProcessStatus = HNProcessStatus.InProgress;
					string requestFolderPath = hnStartInfo.RequestFolderPath;
					HNRequest hnRequest = HNRequest.Deserialize(requestFolderPath);
					// A request that Deserialize reports as new is treated as a missing request
					// file and fails the conversion.
					if (hnRequest.IsNew)
					{
						throw new Exception(string.Format("Missing request file '{0}'", requestFolderPath, "hnRequest.xml"));
					}
					// Ensured formats are added before the tasks run, so the tasks see them;
					// ensureFormats logs its own errors and does not rethrow.
					ensureFormats(hnRequest);
					requestToken = hnRequest.Token;
					processTasks(hnRequest, hnStartInfo);
					hnStartInfo.ProcessStatus = HNProcessStatus.Completed;
					// Environment.TickCount counts milliseconds, so a difference of 12345 is
					// logged as 12.345 seconds through the f3 format.
					double seconds = (Environment.TickCount - startTicks) / 1000D;
					log.InfoFormat("Conversion '{0}' of request '{1}' successfully finished after '{2}' seconds", configuration.Name, requestToken, seconds.ToString("f3"));
				}
				catch (ThreadAbortException)
				{
					log.Info("ThreadAbortException...");
					if (configuration.OnError == "continue")
					{
						hnStartInfo.ProcessStatus = HNProcessStatus.Completed;
					}
					else
					{
						hnStartInfo.ProcessStatus = HNProcessStatus.Failed;
					}
					double seconds = (Environment.TickCount - startTicks) / 1000D;
					log.InfoFormat("Conversion '{0}' of request '{1}' aborted after '{2}' seconds", configuration.Name, requestToken, seconds.ToString("f3"));
				}
				catch (Exception ex)
				{
					hnStartInfo.ProcessStatus = HNProcessStatus.Failed;
					double seconds = (Environment.TickCount - startTicks) / 1000D;
					log.InfoFormat("Conversion '{0}' of request '{1}' failed after '{2}' seconds [{3}]", configuration.Name, requestToken, seconds.ToString("f3"), ex.Message);
				}
			}
			finally
			{
				// Signalled on every exit past the cast, so the thread waiting on this conversion
				// is released.
				hnStartInfo.ConversionProcessWaitHandle.Set();
			}
		}

		/// <summary>
		/// Adds each comma-separated name from EnsuredFormats that the request lacks, passing the
		/// name as both first arguments and an empty third. For example, "pdf, png" on a request
		/// that holds only pdf adds png. The request file is rewritten only if something was added,
		/// and errors are logged as warnings.
		/// </summary>
		protected virtual void ensureFormats(HNRequest request)
		{
			try
			{
				string ensuredFormats = configuration.EnsuredFormats;
				if (string.IsNullOrEmpty(ensuredFormats))
				{
					return;
				}
				log.DebugFormat("Ensuring formats '{0}' of request '{1}'", ensuredFormats, request.Token);
				bool wasAdded = false;
				if (!string.IsNullOrEmpty(ensuredFormats))
				{
					foreach (string format in ensuredFormats.Split(','))
					{
						string fmt = format.Trim();
						if (!string.IsNullOrEmpty(fmt)
							&& request.Formats[fmt] == null)
						{
							log.DebugFormat("Adding format '{0}' to request '{1}'", fmt, request.Token);
							request.Formats.Add(new HNFormat(fmt, fmt, ""));
							wasAdded = true;
						}
					}
					if (wasAdded)
					{
						request.Serialize(request.FolderPath);
					}
				}
			}
			catch (Exception ex)
			{
				log.WarnFormat("Ensuring formats of request '{0}' failed [{1}]", request.Token, ex.Message);
			}
		}

		protected virtual void processTasks(HNRequest request, HNConversionThreadStartInfo startInfo)
		{

			#region Initialize the Properties

			// Each configured value is passed through request.ToString, which gives a copy for
			// this request and leaves configuredProperties as loaded for later requests.
			NameValueCollection properties = new NameValueCollection();
			for (int i = 0, _count = configuredProperties.Count; i < _count; i++)
			{
				string key = configuredProperties.GetKey(i);
				string value = request.ToString(configuredProperties[i]);
				properties.Set(key, value);
			}

			#endregion

			// The finally block below copies this object's XML back to startInfo.
			HNConversionQueueInfo queueInfo = createQueueInfo(request);

			#region Process the Tasks

			// With no tasks, nothing runs, and the queue info is neither finished nor copied back
			// to startInfo.
			if (tasks.Count > 0)
			{
				Thread[] threads = null;
				HNTaskThreadStartInfo[] taskStartInfos = null;
				try
				{
					if (configuration.Tasks.ProcessSequential)
					{
						if (log.IsDebugEnabled) log.DebugFormat("Invoking sub tasks [{0}] sequentially", tasks.Count);
						// Sequential mode reuses a single slot, because each task finishes before
						// the next one starts.
						taskStartInfos = new HNTaskThreadStartInfo[1];
						for (int i = 0, _count = tasks.Count; i < _count; i++)
						{
							StringBuilder sbFormats = new StringBuilder();
							for (int j = 0, cnt = request.Formats.Count; j < cnt; j++)
							{
								// Formats is a string, so this is a substring test: with task
								// formats "pdf,png", a request format named "png" matches.
								if (tasks[i].Configuration.Formats.Contains(request.Formats[j].Name)
									&& request.Formats[j].IsEnabled)
								{
									if (sbFormats.Length > 0) sbFormats.Append(",");
									sbFormats.Append(request.Formats[j].Name);
									queueInfo.OnFormatStart(request.Formats[j].Name);
								}
							}
							log.DebugFormat("Requested formats: '{0}'", sbFormats.ToString());
							// A task with no enabled matching format is removed from the queue
							// info, which is saved right away.
							if (sbFormats.Length == 0)
							{
								if (log.IsDebugEnabled) log.DebugFormat("Skipping task '{0}'", tasks[i].Name);
								queueInfo.RemoveTask(tasks[i].Name);
								queueInfo.Save();
								continue;
							}
							else
							{
								if (log.IsDebugEnabled) log.DebugFormat("Starting task '{0}'", tasks[i].Name);
								// No wait handle is passed. Process runs on this thread and
								// returns when the task ends.
								taskStartInfos[0] = new HNTaskThreadStartInfo(request, queueInfo, properties);
								tasks[i].Process(taskStartInfos[0]);
								if (log.IsDebugEnabled)
								{
									if (!taskStartInfos[0].ProcessFailed)
									{
										log.DebugFormat("Task '{0}' completed", tasks[i].Name);
									}
									else
									{
										log.DebugFormat("Task '{0}' failed [{1}]", tasks[i].Name, taskStartInfos[0].FailureMessage);
									}
								}
								// Under OnError "stop", the first failed task throws and the later
								// tasks are skipped; otherwise the loop goes on.
								if (taskStartInfos[0].ProcessFailed && configuration.OnError == "stop")
								{
									throw new Exception(taskStartInfos[0].FailureMessage);
								}
							}
						}
					}
					else
					{
						if (log.IsDebugEnabled) log.DebugFormat("Invoking sub tasks [{0}] multithreaded", tasks.Count);
						// One unsignalled event is created per task. Skipped tasks set theirs at
						// once so that WaitAll does not wait on them, and started tasks receive
						// theirs in their start info.
						AutoResetEvent[] threadsWaitHandles = new AutoResetEvent[tasks.Count];
						for (int i = 0, _count = tasks.Count; i < _count; i++)
						{
							threadsWaitHandles[i] = new AutoResetEvent(false);
						}
						threads = new Thread[tasks.Count];
						taskStartInfos = new HNTaskThreadStartInfo[tasks.Count];
						for (int i = 0, _count = tasks.Count; i < _count; i++)
						{
							StringBuilder sbFormats = new StringBuilder();
							for (int j = 0, cnt = request.Formats.Count; j < cnt; j++)
							{
								if (tasks[i].Configuration.Formats.Contains(request.Formats[j].Name)
									&& request.Formats[j].IsEnabled)
								{
									if (sbFormats.Length > 0) sbFormats.Append(",");
									sbFormats.Append(request.Formats[j].Name);
									queueInfo.OnFormatStart(request.Formats[j].Name);
								}
							}
							log.DebugFormat("Requested formats: '{0}'", sbFormats.ToString());
							if (sbFormats.Length == 0)
							{
								if (log.IsDebugEnabled) log.DebugFormat("Skipping task '{0}'", tasks[i].Name);
								threadsWaitHandles[i].Set();
								queueInfo.RemoveTask(tasks[i].Name);
								queueInfo.Save();
								continue;
							}
							else
							{
								if (log.IsDebugEnabled) log.DebugFormat("Starting task '{0}'", tasks[i].Name);
								// Every thread shares the same request, queue info and properties
								// objects.
								threads[i] = new Thread(new ParameterizedThreadStart(tasks[i].Process));
								taskStartInfos[i] = new HNTaskThreadStartInfo(request, queueInfo, properties, threadsWaitHandles[i]);
								threads[i].Start(taskStartInfos[i]);
							}
						}

						try
						{
							// WaitHandle.WaitAll accepts at most 64 handles, so more than 64 tasks
							// end in an exception here.
							log.Debug("Waiting for sub tasks");
							
							// Wait for ALL threads.
							// An exception is thrown when the timeout occures which stops all other threads
							WaitHandle.WaitAll(threadsWaitHandles);

							// Results are checked in task order once all have signalled. Skipped
							// tasks have a null start info and are passed over.
							for (int i = 0, _count = tasks.Count; i < _count; i++)
							{
								if (taskStartInfos[i] != null)
								{
									if (log.IsDebugEnabled)
									{
										if (!taskStartInfos[i].ProcessFailed)
										{
											log.DebugFormat("Task '{0}' completed", tasks[i].Name);
										}
										else
										{
											log.DebugFormat("Task '{0}' failed [{1}]", tasks[i].Name, taskStartInfos[i].FailureMessage);
										}
									}
									if (taskStartInfos[i].ProcessFailed && configuration.OnError == "stop")
									{
										throw new Exception(taskStartInfos[i].FailureMessage);
									}
								}
							}
							log.Debug("Sub tasks finished");
						}
						catch (ThreadAbortException)
						{
							// Reached when this conversion's thread is aborted while it waits.
							// Every started task is asked to abort, errors from that are ignored,
							// and then the threads are polled every 500 ms until none is alive.
							if (threads != null)
							{
								// Abort all threads
								for (int i = 0, _count = threads.Length; i < _count; i++)
								{
									try
									{
										if (threads[i] != null)
										{
											tasks[i].Abort();
										}
									}
									catch
									{}
								}

								// Wait till all threads are stopped
								bool _SomeThreadsAreAlive = true;
								while (_SomeThreadsAreAlive)
								{
									log.Debug("Sub tasks are alive");
									Thread.Sleep(500);
									_SomeThreadsAreAlive = false;
									for (int i = 0, _count = threads.Length; i < _count; i++)
									{
										if (threads[i] != null
											&& threads[i].IsAlive)
										{
											_SomeThreadsAreAlive = true;
										}
									}
								}
							}
							log.Error("Waiting for sub tasks failed [Thread timed out]");
						}
						catch (Exception ex)
						{
							// Other errors, including a task failure under OnError "stop", are
							// logged and passed to the outer catch.
							log.ErrorFormat("Waiting for sub tasks failed [{0}]", ex.Message);
							throw ex;
						}
						log.Debug("Sub tasks finished");
					}
				}
				catch
				{
					// Errors are rethrown only under OnError "stop"; otherwise the method ends
					// normally. A ThreadAbortException is still raised again by the runtime.
					if (configuration.OnError == "stop")
					{
						throw;
					}
				}
				finally
				{
					// Runs on every outcome, copying the queue info XML to the caller's start info
					// before OnFinish.
					startInfo.InnerXml = queueInfo.QueueInnerXml;
					queueInfo.OnFinish();
				}
			}

			#endregion

		}

		/// <summary>
		/// Opens the queue info in the request folder and fills in statuses only when it is a new
		/// file; a stored one is returned as it is. For example, with one task listing "pdf", an
		/// enabled pdf and a tif, pdf becomes "pending" and tif becomes "unsupported". A disabled
		/// format that a task lists becomes "unselected". Each task then gets InitializeQueueInfo.
		/// </summary>
		protected virtual HNConversionQueueInfo createQueueInfo(HNRequest request)
		{

			#region Create the QueueInfo

			HNConversionQueueInfo queueInfo = new HNConversionQueueInfo(request.FolderPath, true);
			StringCollection unsupportedFormats = new StringCollection();
			StringCollection supportedFormats = new StringCollection();

			if (queueInfo.IsNewFile)
			{
				for (int j = 0, cnt = request.Formats.Count; j < cnt; j++)
				{
					queueInfo.AddFormat(request.Formats[j].Name);
				}

				string taskFormats;
				for (int i = 0, _count = tasks.Count; i < _count; i++)
				{
					taskFormats = tasks[i].Configuration.Formats;
					for (int j = 0, cnt = request.Formats.Count; j < cnt; j++)
					{
						if (taskFormats.Contains(request.Formats[j].Name))
						{
							supportedFormats.Add(request.Formats[j].Name);
							if (request.Formats[j].IsEnabled)
							{
								queueInfo.ChangeFormatStatus(request.Formats[j].Name, "pending");
							}
							else
							{
								queueInfo.ChangeFormatStatus(request.Formats[j].Name, "unselected");
							}
						}
						else
						{
							unsupportedFormats.Add(request.Formats[j].Name);
						}
					}
					tasks[i].InitializeQueueInfo(queueInfo, null);
				}

				// A format is added to unsupportedFormats once for each task that lacks it, so it
				// is marked unsupported only if no task supported it.
				for (int j = 0, cnt = unsupportedFormats.Count; j < cnt; j++)
				{
					if (!supportedFormats.Contains(unsupportedFormats[j]))
					{
						queueInfo.ChangeFormatStatus(unsupportedFormats[j], "unsupported");
					}
				}

				queueInfo.Save();
			}

			#endregion

			return queueInfo;

		}

		/// <summary>
		/// Tries every task, and an exception from one task does not stop the others.
		/// </summary>
		public virtual void Abort()
		{
			for (int i = 0, _count = tasks.Count; i < _count; i++)
			{
				try
				{
					tasks[i].Abort();
				}
				catch {}
			}
		}

		/// <summary>
		/// Decides whether this conversion applies to a request. Any exception logs a warning and
		/// returns false; for example, a matcher that has no '=' makes Substring throw.
		/// </summary>
		public virtual bool Matches(HNRequest request)
		{
			try
			{
				string extensions = Configuration.Extensions;
				if (string.IsNullOrEmpty(extensions))
				{
					return false;
				}

				string fileExtension = request.FileExtension;
				// The extension is tested as a substring of Extensions; for example, ".doc" passes
				// for ".doc,.docx". If Extensions ends with ".*", any extension passes, including
				// none.
				if ((string.IsNullOrEmpty(fileExtension) || !extensions.Contains(fileExtension)) && !extensions.EndsWith(".*"))
				{
					return false;
				}

				// A non-empty expanded matcher decides on its own: "pdf=pdf" gives true, and the
				// processing-instruction check is skipped.
				string matcher = request.ToString(Configuration.RestrictionMatcher);
				if(!string.IsNullOrEmpty(matcher))
				{
					string left = matcher.Substring(0, matcher.IndexOf('='));
					string right = matcher.Substring(matcher.IndexOf('=') + 1);
					return left == right;
				}
				
				// An .xml request with configured instructions matches only if its processing
				// instruction contains one of them.
				if (fileExtension == ".xml" && configuration.XmlProcessingInstructions.Count > 0)
				{
					string processingInstruction = request.ProcessingInstruction;
					if (string.IsNullOrEmpty(processingInstruction))
					{
						return false;
					}

					for (int i = 0, cnt = configuration.XmlProcessingInstructions.Count; i < cnt; i++)
					{
						string instruction = configuration.XmlProcessingInstructions[i];
						if (processingInstruction.Contains(instruction))
						{
							return true;
						}
					}
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				log.WarnFormat("Match couldn't be determined [{0}]", ex.Message);
			}
			return false;
		}

		/// <summary>
		/// Returns null for an empty extension, otherwise the first configuration whose Extensions
		/// contains it as a substring, and throws when none does.
		/// </summary>
		public static HNConversion LoadType(CfgConversionCollection cfgConversions, string fileExtension, HNQueue queue)
		{
			if (string.IsNullOrEmpty(fileExtension))
			{
				return null;
			}

			for (int i = 0, _count = cfgConversions.Count; i < _count; i++)
			{
				CfgConversion cfgConversion = cfgConversions[i];
				if (cfgConversion.Extensions.Contains(fileExtension))
				{
					return LoadType(cfgConversion, queue);
				}
			}

			throw new Exception(string.Format("No conversion configuration found for file extension '{0}'", fileExtension));
		}

		// Default directory if the types configuration doesn't define one
		public static string TypesDefaultDirectory = "";
		/// <summary>
		/// Set in the static initializer, whose declaring type is HNConversion, so messages are
		/// tagged with that class.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// A relative assembly path is combined with TypesDefaultDirectory. For an assembly named
		/// DalleMex.Conversion, the three known class names are created without loading; other
		/// names go on to load the file.
		/// </summary>
		public static HNConversion LoadType(CfgConversion cfgConversion, HNQueue queue)
		{
			string errMsg = "Conversion couldn't be created";
			try
			{
				string assembly = cfgConversion.AssemblyFile;
				string className = cfgConversion.ClassName;
				errMsg = string.Format("Conversion '{0}' couldn't be created from assembly '{1}'", className, assembly);

				if (!System.IO.Path.IsPathRooted(assembly))
				{
					assembly = System.IO.Path.Combine(TypesDefaultDirectory, assembly);
				}
				// errMsg is rebuilt once the path is resolved, so errors name the final path.
				errMsg = string.Format("Conversion '{0}' couldn't be created from assembly '{1}'", className, assembly);

				if (System.IO.Path.GetFileNameWithoutExtension(assembly) == "DalleMex.Conversion")
				{
					switch (className)
					{
						case "DalleMex.Conversion.HNConversion":
							return new HNConversion(cfgConversion, queue);
						case "DalleMex.Conversion.HNMultiRequestConversion":
							return new HNMultiRequestConversion(cfgConversion, queue);
						case "DalleMex.Conversion.HNSingleInputConversion":
							return new HNSingleInputConversion(cfgConversion, queue);
					}
				}

				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Loading conversion '{0}' from assembly '{1}'", className, assembly);
				}
				if (!System.IO.File.Exists(assembly))
				{
					throw new Exception("Assembly file not found");
				}

				Assembly ass = Assembly.LoadFrom(assembly);
				if (ass == null)
				{
					throw new Exception("Assembly couldn't be loaded");
				}

				// When the loaded assembly is this one, a plain HNConversion is returned whatever
				// className says.
				if (ass.FullName == Assembly.GetExecutingAssembly().FullName)
				{
					return new HNConversion(cfgConversion, queue);
				}
				else
				{
					// The class must have a (CfgConversion, HNQueue) constructor.
					// Assembly.CreateInstance returns null when the type is not found.
					return (HNConversion)ass.CreateInstance(className, false, BindingFlags.CreateInstance, null, new object[] { cfgConversion, queue }, null, null);
				}

			}
			catch (TargetInvocationException ex)
			{
				// Errors thrown by the constructor arrive wrapped, and the inner one is rethrown
				// unlogged.
				if (ex.InnerException != null)
				{
					throw ex.InnerException;
				}

				log.ErrorFormat("{0} [{1}]", errMsg, ex.Message);
				throw new HNTypeLoadException(string.Format("{0} [{1}]", errMsg, ex.Message), ex);
			}
			catch (HNTypeLoadException ex)
			{
				// An HNTypeLoadException passes through without being wrapped again.
				throw ex;
			}
			catch (Exception ex)
			{
				log.ErrorFormat("{0} [{1}]", errMsg, ex.Message);
				throw new HNTypeLoadException(string.Format("{0} [{1}]", errMsg, ex.Message), ex);
			}
		}
	}

}
