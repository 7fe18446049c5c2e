namespace DalleMex.Transformation
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Net.Mail;
	using System.Text.RegularExpressions;
	using System.Text;
	using System.Reflection;
	using log4net;
	using DalleMex.Common;
	using DalleMex.Common.Transformation;
	using DalleMex.Common.Configuration.PublishingServer;
	using System.Xml;
	
	// Transformer:
	public class HNTransformer
	{
		#region Fields:
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Named loggers rather than per-class ones: ttlLog records one outcome line per request
		/// and per format, and statsLog writes one entry per finished publish or delete, whose
		/// values travel in log4net ThreadContext properties set just before the call and removed
		/// just after.
		/// </summary>
		private static readonly ILog ttlLog = LogManager.GetLogger("TransformationTraceLog");
		private static readonly ILog statsLog = LogManager.GetLogger("StatisticsLog");
		
		#endregion
		
		#region Events:
		
		/// <summary>
		/// Backing delegates for the public events below. Each is raised only after a null check,
		/// so with no subscriber the step simply runs, and every raise passes a new
		/// HNTransformationEventInfo built from the current request.
		/// </summary>
		private HNTransformationEventHandler queryCreateFolder;
		private HNTransformationEventHandler postCreateFolder;
		private HNTransformationEventHandler queryAssemble;
		private HNTransformationEventHandler postAssemble;
		private HNTransformationEventHandler queryPublish;
		private HNTransformationEventHandler postPublish;
		private HNTransformationEventHandler queryDelete;
		private HNTransformationEventHandler postDelete;
		private HNTransformationEventHandler queryUpdateStatus;
		private HNTransformationEventHandler postUpdateStatus;
		private HNTransformationEventHandler queryCommit;
		private HNTransformationEventHandler postCommit;
		private HNTransformationEventHandler queryRollback;
		private HNTransformationEventHandler postRollback;
		private HNTransformationEventHandler querySend;
		private HNTransformationEventHandler postSend;
		
		/// <summary>
		/// The create-folder pair fires only on the file-system conversion path of TransformInput;
		/// when the conversion web service is used, neither event fires.
		/// </summary>
		public event HNTransformationEventHandler OnQueryCreateFolder { add { queryCreateFolder += value; } remove { queryCreateFolder -= value; } }
		public event HNTransformationEventHandler OnPostCreateFolder { add { postCreateFolder += value; } remove { postCreateFolder -= value; } }
		public event HNTransformationEventHandler OnAssemblerQueryAssemble { add { queryAssemble += value; } remove { queryAssemble -= value; } }
		public event HNTransformationEventHandler OnAssemblerPostAssemble { add { postAssemble += value; } remove { postAssemble -= value; } }
		/// <summary>
		/// The publish and delete events fire inside the per-publisher loops, so a subscriber sees
		/// one query/post pair for each publisher that is invoked in a run, and no post event for a
		/// publisher that throws.
		/// </summary>
		public event HNTransformationEventHandler OnPublisherQueryPublish { add { queryPublish += value; } remove { queryPublish -= value; } }
		public event HNTransformationEventHandler OnPublisherPostPublish { add { postPublish += value; } remove { postPublish -= value; } }
		public event HNTransformationEventHandler OnPublisherQueryDelete { add { queryDelete += value; } remove { queryDelete -= value; } }
		public event HNTransformationEventHandler OnPublisherPostDelete { add { postDelete += value; } remove { postDelete -= value; } }
		/// <summary>
		/// The status-update pair brackets UpdateQueueStatus on every error path and
		/// UpdateMainStatus on the final-outcome paths of TransformOutput.
		/// </summary>
		public event HNTransformationEventHandler OnMasterIndexQueryUpdateStatus { add { queryUpdateStatus += value; } remove { queryUpdateStatus -= value; } }
		public event HNTransformationEventHandler OnMasterIndexPostUpdateStatus { add { postUpdateStatus += value; } remove { postUpdateStatus -= value; } }
		/// <summary>
		/// queryCommit fires before the loaded publishers are finished and EndTransaction(true)
		/// runs. On the Publish error path that matches the retry pattern, the method returns after
		/// EndTransaction(false) and before postRollback is raised.
		/// </summary>
		public event HNTransformationEventHandler OnTransactionQueryCommit { add { queryCommit += value; } remove { queryCommit -= value; } }
		public event HNTransformationEventHandler OnTransactionPostCommit { add { postCommit += value; } remove { postCommit -= value; } }
		public event HNTransformationEventHandler OnTransactionQueryRollback { add { queryRollback += value; } remove { queryRollback -= value; } }
		public event HNTransformationEventHandler OnTransactionPostRollback { add { postRollback += value; } remove { postRollback -= value; } }
		/// <summary>
		/// postSend fires only when SendMail reports that the mail went out; querySend fires before
		/// every attempt.
		/// </summary>
		public event HNTransformationEventHandler OnNotificationQuerySend { add { querySend += value; } remove { querySend -= value; } }
		public event HNTransformationEventHandler OnNotificationPostSend { add { postSend += value; } remove { postSend -= value; } }
		
		#endregion
		
		#region Protected properties:
		
		protected DalleMex.Common.Configuration.PublishingServer.HNTransformer transformerConfiguration;
		protected HNConfigurationPublishingServer dallemexConfiguration;
		protected string masterIndexConnectionString;
		protected string conversionUrl;
		/// <summary>
		/// After the constructor exactly one of these two is set, chosen by the form of
		/// conversionUrl; TransformInput tests the web-service field for null to pick its path.
		/// </summary>
		protected HNQueue conversionQueueFileSystem;
		protected hnktconversionwebservice.HNKTConversionWebService conversionQueueWebService;
		protected HNQueue outputQueue;
		/// <summary>
		/// Set by each Transform call to the request it was given and not cleared afterwards.
		/// </summary>
		protected HNSqlRequest request;
		/// <summary>
		/// Created anew on every TransformOutput call, for both Publish and Delete, and never set
		/// by TransformInput.
		/// </summary>
		protected HNAssembler assembler;
		
		#endregion
		
		#region Public properties:
		
		public DalleMex.Common.Configuration.PublishingServer.HNTransformer TransformerConfiguration { get { return transformerConfiguration; } }
		public HNConfigurationPublishingServer DallemexConfiguration { get { return dallemexConfiguration; } }
		
		#endregion
		
		#region Constructor & Destructor:
		
		public HNTransformer(DalleMex.Common.Configuration.PublishingServer.HNTransformer transformerConfiguration, HNConfigurationPublishingServer dallemexConfiguration)
		{
			this.transformerConfiguration = transformerConfiguration;
			this.dallemexConfiguration = dallemexConfiguration;
			
			masterIndexConnectionString = dallemexConfiguration.MasterIndex.Connection;
			conversionUrl = dallemexConfiguration.KnowledgeTransformation.ConversionUrl;
			
			if (conversionUrl.StartsWith("http://") || conversionUrl.StartsWith("https://"))
			{
				conversionQueueWebService = new hnktconversionwebservice.HNKTConversionWebService();
				// The web-service client authenticates with the identity of the running process.
				conversionQueueWebService.Credentials = CredentialCache.DefaultNetworkCredentials;
				conversionQueueWebService.Url = conversionUrl;
			}
			else
			{
				conversionQueueFileSystem = new HNQueue(conversionUrl);
			}
			
			// The output queue is created whatever the conversion mode, because both actions of
			// TransformInput and all of TransformOutput's requeueing go through it.
			outputQueue = new HNQueue(dallemexConfiguration.KnowledgeTransformation.OutputDirectory);
		}
		
		#endregion
		
		#region Transformation methods:
		
		/// <summary>
		/// First phase for a new request, dispatched on Document.PubAction. Only "Publish" and
		/// "Delete" are handled; any other value passes through the switch with no action and no
		/// log line. Failures inside either branch are not rethrown: the request gets the
		/// "Publication Error" queue status, both logs record the message and a mail goes to the
		/// publication-error audience. The debug log line and the switch read request.Document
		/// outside those try blocks, so a missing Document surfaces to the caller.
		/// </summary>
		public virtual void TransformInput(HNSqlRequest request)
		{
			this.request = request;
			
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Starting transformation process of request '{0}' [{1}]", request.Token, request.Document.PubAction.Value);
			}
			
			string folder;
			
			switch (request.Document.PubAction.Value)
			{
				case "Publish":
					// A null SourceFile is turned into an exception here, so it ends in the shared
					// error handling below rather than in an empty conversion.
					try
					{
						// Get source file
						if (request.Document.SourceFile.IsNull)
						{
							throw new Exception("No source file available.");
						}
						
						byte[] sourceFile = request.Document.SourceFile.Value;
						
						// Web-service path: the source bytes, the request serialized as XML and
						// the priority cast to int go in one call, with no folder written on this
						// machine.
						if (conversionQueueWebService != null)
						{
							XmlDocument requestXmlDoc = request.SerializeToXml();
							
							// Using conversion queue:
							if (log.IsDebugEnabled)
							{
								log.DebugFormat("Enqueuing request '{0}' [{1}] in conversion queue '{2}'", request.Token, request.Priority.ToString(), conversionUrl);
							}
							conversionQueueWebService.Convert(sourceFile, requestXmlDoc, (int)request.Priority);
						}
						else
						{
							// File-system path: the conversion folder is the conversion queue
							// folder plus the request token, so each request gets its own
							// subfolder.
							folder = Path.Combine(conversionUrl, request.Token);
							
							// Invoke event:
							if (queryCreateFolder != null) queryCreateFolder(this, new HNTransformationEventInfo(request));
							
							// An existing folder for the same token is reused, and the source file
							// written below uses FileMode.Create, so a file of the same name left
							// from an earlier attempt is overwritten.
							if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
							
							// CombineInFolder throws when SourceFileName would resolve outside the
							// folder; that exception takes the error branch below. FilePath is set
							// before Serialize so the serialized request carries the
							// conversion-folder path.
							request.FilePath = CombineInFolder(folder, request.Document.SourceFileName);
							
							// Save source file to transformation folder
							using (FileStream writer = new FileStream(request.FilePath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
							{
								// The stream below allows other processes to read, write or delete
								// the file while it is open.
								writer.Write(sourceFile, 0, sourceFile.Length);
							}
							
							// Serialize request
							request.Serialize(folder);
							
							// Invoke event:
							if (postCreateFolder != null) postCreateFolder(this, new HNTransformationEventInfo(request));
							
							// Using input queue:
							if (log.IsDebugEnabled)
							{
								log.DebugFormat("Enqueuing request '{0}' [{1}] in conversion queue '{2}'", request.Token, request.Priority.ToString(), conversionUrl);
							}
							// The queue entry is added only after the source file and serialized
							// request are on disk, so the entry never names a folder that is still
							// being filled.
							conversionQueueFileSystem.AddRequest(request.Token, request.RequestType, request.Priority);
						}
						
						// Using output queue:
						if (log.IsDebugEnabled)
						{
							log.DebugFormat("Enqueuing request '{0}' [{1}] in output queue '{2}'", request.Token, request.Priority.ToString(), outputQueue.QueueFolder);
						}
						
						// Both conversion paths meet here: a second copy of the request goes into
						// the output directory under the same token, which is where
						// TransformOutput later finds it.
						folder = Path.Combine(dallemexConfiguration.KnowledgeTransformation.OutputDirectory, request.Token);
						
						if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
						
						// FilePath is reassigned to the output folder even though no source file
						// is written there; only the serialized request is stored in that folder.
						request.FilePath = CombineInFolder(folder, request.Document.SourceFileName);
						
						// Serialize request
						request.Serialize(folder);
						
						// Enqueue request in output queue
						outputQueue.AddRequest(request.Token, request.RequestType, request.Priority);
						
						log.Info("Transformation process sucessfully initialized.");
					}
					catch (Exception exc)
					{
						// Invoke event:
						if (queryUpdateStatus != null) queryUpdateStatus(this, new HNTransformationEventInfo(request));
						
						// Any failure before this point, including the web-service call, the file
						// writes or the queue insertions, leaves the request in the "Publication
						// Error" queue state.
						request.UpdateQueueStatus("Publication Error", true);
						
						// Invoke event:
						if (postUpdateStatus != null) postUpdateStatus(this, new HNTransformationEventInfo(request));
						
						log.ErrorFormat("Failed to publish request [{0}] [{1}]", request.ToString(), exc.Message);
						ttlLog.ErrorFormat("Transformation process failed [{0}].", exc.Message);
						
						// Null database and publication mean the mail definition is used without
						// placeholder replacement. The return value is ignored, so a mail failure
						// does not change the outcome.
						SendMail(dallemexConfiguration.Smtp.Server, dallemexConfiguration.Smtp.PublicationError, null, null);
					}
					
					break;
					
				case "Delete":
					try
					{
						// Delete needs no conversion: only the serialized request is placed in the
						// output folder and queued. SourceFileName still goes through
						// CombineInFolder, so an invalid name fails the delete as well.
						folder = Path.Combine(dallemexConfiguration.KnowledgeTransformation.OutputDirectory, request.Token);
						
						if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
						
						request.FilePath = CombineInFolder(folder, request.Document.SourceFileName);
						
						// Serialize request
						request.Serialize(folder);
						
						if (log.IsDebugEnabled)
						{
							log.DebugFormat("Enqueing request '{0}' [{1}] in output queue '{2}'", request.Token, request.Priority.ToString(), outputQueue.QueueFolder);
						}
						
						// Enqueue request in output queue
						outputQueue.AddRequest(request.Token, request.RequestType, request.Priority);
						
						log.Info("Deletion process sucessfully initialized.");
					}
					catch (Exception exc)
					{
						// Invoke event:
						if (queryUpdateStatus != null) queryUpdateStatus(this, new HNTransformationEventInfo(request));
						
						request.UpdateQueueStatus("Publication Error", true);
						
						// Invoke event:
						if (postUpdateStatus != null) postUpdateStatus(this, new HNTransformationEventInfo(request));
						
						log.ErrorFormat("Failed to delete request [{0}] [{1}]", request.ToString(), exc.Message);
						ttlLog.ErrorFormat("Deletion process failed [{0}].", exc.Message);
						
						SendMail(dallemexConfiguration.Smtp.Server, dallemexConfiguration.Smtp.PublicationError, null, null);
					}
					break;
			}
		}
		
		/// <summary>
		/// Second phase, called for a request taken from the output queue. Try records live in an
		/// HNOutputQueueInfo file in the request folder, loaded here and saved in the finally
		/// blocks, so a request that is requeued with "retry" or "pending" resumes its publisher
		/// counters on the next call. Publish assembles, runs due publishers and settles the
		/// status; Delete runs due publishers only. Early returns when nothing is due still pass
		/// through the finally blocks and save the queue info.
		/// </summary>
		public virtual void TransformOutput(HNSqlRequest request)
		{
			this.request = request;
			
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Finishing transformation process of request '{0}' [{1}]", request.Token, request.Document.PubAction.Value);
			}
			
			DalleMex.Common.Configuration.PublishingServer.HNPublisher[] publishers = transformerConfiguration.PublishUsing;
			DalleMex.Common.Configuration.PublishingServer.HNPublisher publisher;
			// Loaded from request.FolderPath, which must point at the token folder that
			// TransformInput wrote.
			HNOutputQueueInfo queueInfo = new HNOutputQueueInfo(request.FolderPath);
			
			// Assembler:
			assembler = new HNAssembler(request, dallemexConfiguration);
			
			// One publication object is shared by all publishers; ApplySettings switches it to a
			// given publisher before that publisher's values are read or used.
			HNPublication publication = assembler.Publication;
			
			// Check if first time
			if (!queueInfo.HasPublishers)
			{
				// First call for this request: every configured publisher is registered with the
				// database name from its own settings and given one try stamped with the current
				// time, so all of them are due on this run.
				log.Debug("Preparing publisher queue info");
				
				for (int i = 0; i < publishers.Length; i++)
				{
					publisher = publishers[i];
					
					publication.ApplySettings(publisher, false);
					
					queueInfo.AddPublisher(publisher.Name, publication.ConfigurationDatabase.Name);
					queueInfo.AddTry(publisher.Name, DateTime.Now);
				}
			}
			
			// Load publishers
			HNPublisher[] publishersImplementations = new HNPublisher[publishers.Length];
			
			switch (request.Document.PubAction.Value)
			{
				case "Publish":
					try
					{
						try
						{
							// Case-sensitive exact match; in ConversionOnly mode no publisher is
							// invoked and the final status depends only on whether conversion
							// completed.
							bool conversionOnly = request.TransformationType == "ConversionOnly";
							
							log.DebugFormat("request.TransformationType: '{0}'", request.TransformationType);
							
							// The three conversion flags are read once, before assembling, and
							// drive both the early error and the retry decision after publishing.
							bool conversionCompleted = queueInfo.IsConversionCompleted();
							bool conversionFinished = queueInfo.IsConversionFinished();
							bool publishTopicsMode = queueInfo.IsPublishTopicsMode();
							
							// Conversion ended without completing: the throw lands in the outer
							// catch, which rolls back, finishes any loaded publishers and either
							// retries or marks the request as a publication error.
							if (conversionFinished && !conversionCompleted)
							{
								throw new Exception("Conversion failed");
							}
							
							// Set by an earlier call whose error message matched the retry
							// pattern; in that case the format trace is skipped, the run does not
							// return early for lack of due tries, and the final status is left as
							// it stands.
							bool hasToRetryMasterIndexUpdate = queueInfo.HasToRetryMasterIndexUpdate;
							
							if (hasToRetryMasterIndexUpdate)
							{
								log.DebugFormat("Has to rerun MasterIndexUpdate");
								queueInfo.OnStartRerunningMasterIndexUpdate();
							}
							
							// Remove the output of finished formats
							if (publishTopicsMode)
							{
								// Topic mode only: the output folder of each format already
								// finished, the request folder plus the format name, is removed
								// before assembling; DeleteFolder swallows failures, so a folder
								// that cannot be removed does not stop the run.
								for (int i = 0; i < request.Formats.Count; i++)
								{
									string format = request.Formats[i].Name;
									
									if (queueInfo.IsFormatFinished(format))
									{
										string outputFolder = Path.Combine(request.FolderPath, format);
										
										if (Directory.Exists(outputFolder)) DeleteFolder(outputFolder);
									}
								}
							}
							
							// Assembling
							log.Debug("Assembling the transformed content");
							
							// Invoke event:
							if (queryAssemble != null) queryAssemble(this, new HNTransformationEventInfo(request));
							
							// Assembly runs before the due-try check, so it also runs on calls
							// that then return at the no-pending-tries exit.
							assembler.Assemble();
							
							// Invoke event:
							if (postAssemble != null) postAssemble(this, new HNTransformationEventInfo(request));
							
							// Pending tries
							bool hasPendingTryStartDateReached = false;
							// Only publishers whose pending try has come due are loaded; for
							// example, a retry stamped one minute ahead leaves that publisher null
							// until a later call after that minute.
							for (int i = 0; i < publishers.Length; i++)
							{
								publisher = publishers[i];
								
								if (queueInfo.HasPendingTryStartDateReached(publisher.Name))
								{
									publication.ApplySettings(publisher, false);
									
									publishersImplementations[i] = HNPublisher.LoadType(publication, publisher);
									
									hasPendingTryStartDateReached = true;
								}
								else
								{
									publishersImplementations[i] = null;
								}
							}
							
							// Nothing is due and no master-index rerun is pending: the call ends
							// here without a transaction, and the finally block still saves the
							// queue info.
							if (!hasPendingTryStartDateReached && !hasToRetryMasterIndexUpdate)
							{
								log.Debug("Request has no pending tries to publish");
								return;
							}
							
							// Trace the conversion state of every format
							bool areFormatsFinished = true;
							
							// The per-format trace is written only on a normal publishing run.
							// areFormatsFinished starts true and only "inprogress" or "pending"
							// clear it; an unknown status string leaves it true. With formats
							// completed and pending, for example, it ends false and the request is
							// later requeued as "pending" instead of "delete".
							if (!hasToRetryMasterIndexUpdate && !conversionOnly)
							{
								for (int i = 0; i < request.Formats.Count; i++)
								{
									string format = request.Formats[i].Name;
									string conversionStatus = queueInfo.GetFormatConversionStatus(format);
									int conversionTicks = queueInfo.GetFormatConversionTicks(format);
									
									// Set per format before the trace line so a log layout reading
									// the Status property sees that format's status.
									log4net.ThreadContext.Properties["Status"] = conversionStatus;
									
									switch (conversionStatus)
									{
										case "completed":
											// The tick count is divided by 1000 and logged as
											// seconds, so it is treated as milliseconds: 2500 is
											// logged as 2.5 seconds.
											ttlLog.InfoFormat("{0} successfully completed in {1} seconds", request.Formats[i].DisplayName, conversionTicks / 1000d);
											break;
										case "failed":
											ttlLog.InfoFormat("{0} failed after {1} seconds", request.Formats[i].DisplayName, conversionTicks / 1000d);
											break;
										case "unselected":
											ttlLog.InfoFormat("{0} has not been selected", request.Formats[i].DisplayName);
											break;
										case "unsupported":
											ttlLog.InfoFormat("{0} is not supported", request.Formats[i].DisplayName);
											break;
										case "inprogress":
											ttlLog.InfoFormat("{0} is still in progress", request.Formats[i].DisplayName);
											areFormatsFinished = false;
											break;
										case "pending":
											ttlLog.InfoFormat("{0} is still pending", request.Formats[i].DisplayName);
											areFormatsFinished = false;
											break;
									}
								}
							}
							
							bool hasProcessedPublishers = false;
							
							if (!conversionOnly)
							{
								// Publishers run in configuration order, which matters for
								// "break": a failure stops the run before later publishers are
								// reached.
								for (int i = 0; i < publishers.Length; i++)
								{
									publisher = publishers[i];
									
									if (publishersImplementations[i] == null) continue;
									
									if (log.IsDebugEnabled)
										log.DebugFormat("Processing the publisher[{0}] '{1}'", (i + 1), publisher.Name);
									
									hasProcessedPublishers = true;
									
									// Subtracting two TickCount readings gives the right interval
									// even across the counter's wrap, as long as one publisher
									// runs for less than about 24.9 days.
									int processingStart = Environment.TickCount;
									
									// Read before the attempt, so the retry-limit check below
									// compares the number this try had, not a count that includes
									// it.
									int tryIndex = queueInfo.PendingTryIndex(publisher.Name);
									
									try
									{
										// Here the settings are applied with true, unlike the
										// loading loops, which pass false.
										publication.ApplySettings(publisher, true);
										
										log.Debug("Initialize the publisher to publish the transformed content.");
										
										// Invoke event:
										if (queryPublish != null) queryPublish(this, new HNTransformationEventInfo(request));
										
										log.Debug(string.Format("Invoke publisher '{0}' to publish the transformed content.", publisher.Name));
										
										// Topic mode publishes only topics, matching the removal
										// of finished-format folders before assembly.
										if (publishTopicsMode)
										{
											publishersImplementations[i].PublishTopics();
										}
										else
										{
											publishersImplementations[i].Publish();
										}
										
										// Invoke event:
										if (postPublish != null) postPublish(this, new HNTransformationEventInfo(request));
										
										// A successful try is recorded and the publisher marked
										// completed; its implementation stays loaded and receives
										// Finish(true) at commit.
										queueInfo.OnTryEnd(publisher.Name, true);
										queueInfo.OnPublisherCompleted(publisher.Name, "");
										
										double elapsedTime = (Environment.TickCount - processingStart) / 1000.0;
										log.InfoFormat("Publishing using publisher '{0}' successfully finished in {1} seconds [{2}]", publisher.Name, elapsedTime.ToString("f3"), tryIndex);
									}
									catch (Exception exc)
									{
										double elapsedTime = (Environment.TickCount - processingStart) / 1000.0;
										log.InfoFormat("Publishing using publisher '{0}' failed after {1} seconds [{2}] [{3}]", publisher.Name, elapsedTime.ToString("f3"), tryIndex, exc.Message);
										
										queueInfo.OnTryEnd(publisher.Name, false);
										
										// OnError decides what one failed publisher does to the
										// run. Any value other than the three handled strings
										// records only the failed try.
										switch (transformerConfiguration.OnError)
										{
											// "break" marks the publisher failed and throws, which
											// skips the remaining publishers and sends the whole
											// request through the rollback catch.
											case "break":
												queueInfo.OnPublisherFailed(publisher.Name, "");
												throw new HNTransformationException("Publishing the transformed content using publisher '{0}' failed", publisher.Name, exc);
											// "continue" marks it failed, finishes it with false
											// while ignoring any error from that call, and nulls
											// its slot so the commit loop does not finish it a
											// second time.
											case "continue":
												queueInfo.OnPublisherFailed(publisher.Name, "");
												try
												{
													if (publishersImplementations[i] != null)
														publishersImplementations[i].Finish(false);
												}
												catch
												{
												}
												
												publishersImplementations[i] = null;
												break;
											case "retry":
												// "retry" schedules another try RetryDelay
												// milliseconds from now while tryIndex is under
												// RetryLimit. With RetryLimit 3, a failure at
												// tryIndex 2 adds a try and a failure at tryIndex 3
												// marks the publisher failed. The implementation
												// stays loaded and is finished with true at commit.
												if (tryIndex < publisher.RetryLimit)
												{
													DateTime retryDateTime = DateTime.Now.AddMilliseconds(publisher.RetryDelay);
													queueInfo.AddTry(publisher.Name, retryDateTime);
													queueInfo.OnPublisherRetry(publisher.Name, "");
												}
												else
												{
													queueInfo.OnPublisherFailed(publisher.Name, "");
												}
												break;
										}
									}
								}
								
								// When every due publisher was skipped and no rerun is pending,
								// nothing has changed, so the call returns without opening a
								// transaction.
								if (!hasProcessedPublishers && !hasToRetryMasterIndexUpdate) return;
							}
							
							// Paired with EndTransaction(true) after the commit events, or
							// EndTransaction(false) in the catch below.
							request.BeginTransaction();
							
							// ConversionOnly never waits on publisher tries, so pending tries are
							// ignored in that mode.
							bool hasPendingTries = !conversionOnly && queueInfo.HasPendingTries;
							
							bool hasCompletedPublishers = queueInfo.HasCompletedPublishers;
							
							bool hasFailedPublishers = queueInfo.HasFailedPublishers;
							
							if (log.IsDebugEnabled) log.DebugFormat("hasPendingTries: '{0}'; hasCompletedPublishers: '{1}', hasFailedPublishers: '{2}', hasToRetryMasterIndexUpdate: '{3}'", hasPendingTries, hasCompletedPublishers, hasFailedPublishers, hasToRetryMasterIndexUpdate);
							
							// Retry branch: a publisher still has tries left, or the conversion is
							// neither finished nor completed. The request is marked Retry and
							// requeued with "retry", and no mail is sent.
							if (hasPendingTries || (!conversionFinished && !conversionCompleted))
							{
								request.Document.Status = "Retry";
								
								request.UpdateQueueStatus("Retry", false);
								
								// Reeenqueue it
								outputQueue.ChangeRequestStatus(request.Token, "retry");
								
								// While conversion is still running, all try records are reset so
								// publishers start over once conversion output is available.
								if (!conversionFinished && !conversionCompleted)
								{
									queueInfo.ResetAllTries();
								}
								
								// In topic mode, formats still in progress are marked completed
								// before the request waits for its next run.
								if (publishTopicsMode)
								{
									queueInfo.ChangeInProgressFormatStatus("completed");
								}
							}
							else if (hasCompletedPublishers || hasFailedPublishers || hasToRetryMasterIndexUpdate || conversionOnly)
							{
								// Final status table: ConversionOnly gives Completed when
								// conversion completed and otherwise Publication Error; on a rerun
								// the status is left unchanged; otherwise completed without
								// failures gives Completed, both gives Completed with warnings,
								// failures only give Publication Error. When neither branch
								// applies, no status or queue change is made, yet the transaction
								// is still committed.
								if (conversionOnly)
								{
									request.Document.Status = conversionCompleted ? "Completed" : "Publication Error";
								}
								else if (!hasToRetryMasterIndexUpdate)
								{
									request.Document.Status = hasCompletedPublishers && !hasFailedPublishers ? "Completed" : hasCompletedPublishers && hasFailedPublishers ? "Completed with warnings" : "Publication Error";
								}
								
								if (log.IsDebugEnabled) log.DebugFormat("status: '{0}'", request.Document.Status);
								
								// Fills the PubInfo tracking list with the assembler output.
								request.PubInfoList.Clear();
								// The list is rebuilt from the seven assembler lists in a fixed
								// order: HNXML, source, native HTML, PDF, Flash, audio, then EPub.
								foreach (HNPubInfo pubInfo in publication.HnxmlNewPubInfos) { request.PubInfoList.Add(pubInfo); }
								foreach (HNPubInfo pubInfo in publication.SourceNewPubInfos) { request.PubInfoList.Add(pubInfo); }
								foreach (HNPubInfo pubInfo in publication.NativeHtmlNewPubInfos ) { request.PubInfoList.Add(pubInfo); }
								foreach (HNPubInfo pubInfo in publication.PdfNewPubInfos ) { request.PubInfoList.Add(pubInfo); }
								foreach (HNPubInfo pubInfo in publication.FlashNewPubInfos ) { request.PubInfoList.Add(pubInfo); }
								foreach (HNPubInfo pubInfo in publication.AudioNewPubInfos ) { request.PubInfoList.Add(pubInfo); }
								foreach (HNPubInfo pubInfo in publication.EPubNewPubInfos) { request.PubInfoList.Add(pubInfo); }
								
								// Put statistics logging before clash. This is cleaner because you want to log also
								// publication process which ended in a clash.
								try
								{
									// A missing TransformationDate, or a duration above
									// int.MaxValue milliseconds in Convert.ToInt32, throws here
									// and is only logged at debug level, so statistics never block
									// the status update.
									TimeSpan conversionTime = DateTime.Now.Subtract(request.TransformationDate.Value);
									
									log4net.ThreadContext.Properties["StatsMachineName"] = Environment.MachineName;
									log4net.ThreadContext.Properties["StatsSourceFileType"] = request.FileExtension;
									log4net.ThreadContext.Properties["StatsSourceFileSize"] = assembler.SourceFileSize;
									log4net.ThreadContext.Properties["StatsTransformedFileSize"] = assembler.TransformedFileSize;
									log4net.ThreadContext.Properties["StatsConversionTicks"] = Convert.ToInt32(conversionTime.TotalMilliseconds);
									statsLog.Info("publish");
									// The properties are removed right after the call so they do
									// not leak into later log lines written on the same thread.
									log4net.ThreadContext.Properties.Remove("StatsMachineName");
									log4net.ThreadContext.Properties.Remove("StatsSourceFileType");
									log4net.ThreadContext.Properties.Remove("StatsSourceFileSize");
									log4net.ThreadContext.Properties.Remove("StatsTransformedFileSize");
									log4net.ThreadContext.Properties.Remove("StatsConversionTicks");
								}
								catch (Exception ex)
								{
									log.DebugFormat("log4net.ThreadContext error [{0}].", ex.Message);
								}
								
								// Invoke event:
								if (queryUpdateStatus != null) queryUpdateStatus(this, new HNTransformationEventInfo(request));
								
								// Written after the PubInfo list is rebuilt, and passed the
								// publication's table of contents.
								request.UpdateMainStatus(publication.Pub_Toc);
								
								// Invoke event:
								if (postUpdateStatus != null) postUpdateStatus(this, new HNTransformationEventInfo(request));
								
								// Send mails
								try
								{
									for (int i = 0; i < publishers.Length; i++)
									{
										publication.ApplySettings(publishers[i], false);
									}
									
									// Invoke event:
									if (querySend != null) querySend(this, new HNTransformationEventInfo(request));
									
									// Production when the document's audience is exactly
									// "Production"; any other value uses the approval audience.
									DalleMex.Common.Configuration.PublishingServer.HNSmtp.HNAudience audience =
										request.Document.Audience.Value == "Production" ? dallemexConfiguration.Smtp.Production : dallemexConfiguration.Smtp.Approval;
									
									// Passing null for database and publication means the
									// audience's own definition file is used without replacements.
									bool sent = SendMail(dallemexConfiguration.Smtp.Server, audience, null, null);
									
									// Invoke event:
									if (sent && postSend != null) postSend(this, new HNTransformationEventInfo(request));
								}
								catch (Exception)
								{
								}
								
								// areFormatsFinished is still true when the format trace was
								// skipped, so reruns and ConversionOnly requests are requeued with
								// "delete".
								if (areFormatsFinished)
								{
									// Create a new queue request to delete all
									outputQueue.ChangeRequestStatus(request.Token, "delete");
								}
								else
								{
									// Create a new queue request with retry info status to update the queue info
									outputQueue.ChangeRequestStatus(request.Token, "pending");
								}
							}
							
							// Finish
							// Invoke event:
							if (queryCommit != null) queryCommit(this, new HNTransformationEventInfo(request));
							
							// Every implementation still loaded is finished with true, including
							// publishers left waiting for a retry; those dropped by "continue"
							// were nulled earlier.
							for (int i = 0; i < publishersImplementations.Length; i++)
							{
								if (publishersImplementations[i] != null)
									publishersImplementations[i].Finish(true);
							}
							
							// The transaction is committed only after every loaded publisher has
							// been finished.
							request.EndTransaction(true);
							
							// Invoke event:
							if (postCommit != null) postCommit(this, new HNTransformationEventInfo(request));
							
							// Total time runs from the request's transformation date, so it
							// includes conversion and any waits between retries, not just this
							// call.
							DateTime transformationStart = request.TransformationDate.Value;
							DateTime transformationEnd = DateTime.Now;
							TimeSpan transformationTime = transformationEnd.Subtract(transformationStart);
							
							log4net.ThreadContext.Properties["Status"] = "Completed";
							ttlLog.InfoFormat("Transformation process successfully finished in {0} seconds", transformationTime.TotalSeconds.ToString("f3"));
						}
						catch (Exception exc)
						{
							// Invoke event:
							if (queryRollback != null) queryRollback(this, new HNTransformationEventInfo(request));
							
							// This catch is also reached from before BeginTransaction, for example
							// from the conversion-failed throw, so EndTransaction(false) runs in
							// that case too.
							request.EndTransaction(false);
							
							// Each publisher is finished separately with its errors ignored, so
							// one failing Finish does not keep the others from being finished.
							for (int i = 0; i < publishersImplementations.Length; i++)
							{
								try
								{
									if (publishersImplementations[i] != null)
										publishersImplementations[i].Finish(false);
								}
								catch
								{
								}
							}
							
							request.Document.Status = "Publication Error";
							
							// The configured pattern is an unanchored regular expression tested
							// against the exception message, so any substring match counts: the
							// pattern "timeout" matches "Operation timeout expired". An empty
							// setting turns retrying off.
							if (!string.IsNullOrEmpty(dallemexConfiguration.KnowledgeTransformation.RetryPublishOnErrorMessageMatch) && Regex.IsMatch(exc.Message, dallemexConfiguration.KnowledgeTransformation.RetryPublishOnErrorMessageMatch))
							{
								log.WarnFormat("Retrying to publish");
								
								request.Document.Status = "Retry";
								
								// Save request
								request.Serialize(request.FolderPath);
								
								// The flag is stored in the queue info that the finally block
								// saves; the next call then takes the master-index rerun path.
								queueInfo.HasToRetryMasterIndexUpdate = true;
								
								// Reeenqueue it
								outputQueue.ChangeRequestStatus(request.Token, "pending");
								
								// Returns before the postRollback event, the error status, the
								// error mail and the "delete" requeue.
								return;
							}
							
							// Invoke event:
							if (postRollback != null) postRollback(this, new HNTransformationEventInfo(request));
							
							// Invoke event:
							if (queryUpdateStatus != null) queryUpdateStatus(this, new HNTransformationEventInfo(request));
							
							// Non-retryable failure: error status, error trace line, mail to the
							// publication-error audience, then the request is queued with
							// "delete".
							request.UpdateQueueStatus("Publication Error", true);
							
							// Invoke event:
							if (postUpdateStatus != null) postUpdateStatus(this, new HNTransformationEventInfo(request));
							
							DateTime transformationStart = request.TransformationDate.Value;
							DateTime transformationEnd = DateTime.Now;
							TimeSpan transformationTime = transformationEnd.Subtract(transformationStart);
							
							log4net.ThreadContext.Properties["Status"] = "Publication Error";
							ttlLog.ErrorFormat("Transformation process failed after {0} seconds [{1}]", transformationTime.TotalSeconds.ToString("f3"), exc.Message);
							
							// Mail failures do not stop the requeue below, since SendMail reports
							// them through its return value.
							SendMail(dallemexConfiguration.Smtp.Server, dallemexConfiguration.Smtp.PublicationError, null, null);
							
							// Create a new queue request to delete all
							outputQueue.ChangeRequestStatus(request.Token, "delete");
						}
					}
					finally
					{
						// We need to save it or updated it even there are errors before
						// because otherwise we get into a loop
						queueInfo.Save();
					}
					break;
					
				case "Delete":
					try
					{
						try
						{
							// Pending tries
							bool hasPendingTryStartDateReached = false;
							// Same due-try selection as Publish; the delete path has no assembly,
							// format trace, conversion check or master-index rerun.
							for (int i = 0; i < publishers.Length; i++)
							{
								publisher = publishers[i];
								
								if (!queueInfo.HasPendingTryStartDateReached(publisher.Name))
								{
									publishersImplementations[i] = null;
								}
								else
								{
									publication.ApplySettings(publisher, false);
									
									publishersImplementations[i] = HNPublisher.LoadType(publication, publisher);
									
									hasPendingTryStartDateReached = true;
								}
							}
							
							// No due try means nothing to delete on this call; the finally block
							// still saves the queue info.
							if (!hasPendingTryStartDateReached)
							{
								log.Debug("Request has no pending tries to publish");
								return;
							}
							
							bool hasProcessedPublishers = false;
							
							for (int i = 0; i < publishers.Length; i++)
							{
								publisher = publishers[i];
								
								if (publishersImplementations[i] == null)
								{
									if (log.IsDebugEnabled)
										log.DebugFormat("Processing the publisher[{0}] '{1}' is not required", (i + 1), publisher.Name);
									continue;
								}
								
								if (log.IsDebugEnabled)
									log.DebugFormat("Processing the publisher[{0}] '{1}'", (i + 1), publisher.Name);
								
								hasProcessedPublishers = true;
								
								int processingStart = Environment.TickCount;
								
								int tryIndex = queueInfo.PendingTryIndex(publisher.Name);
								
								try
								{
									// Settings are applied with false here, while the Publish loop
									// passes true.
									publication.ApplySettings(publisher, false);
									
									log.Debug("Initialize the publisher to publish the transformed content.");
									
									// Invoke event:
									if (queryDelete != null) queryDelete(this, new HNTransformationEventInfo(request));
									
									log.Debug(string.Format("Invoke publisher '{0}' to delete the transformed content.", publisher.Name));
									
									// Failures follow the same OnError rules as publishing:
									// "break" aborts the whole run, "continue" drops the
									// publisher, "retry" schedules another try until RetryLimit is
									// reached.
									publishersImplementations[i].Delete();
									
									// Invoke event:
									if (postDelete != null) postDelete(this, new HNTransformationEventInfo(request));
									
									queueInfo.OnTryEnd(publisher.Name, true);
									queueInfo.OnPublisherCompleted(publisher.Name, "");
									
									double elapsedTime = (Environment.TickCount - processingStart) / 1000.0;
									log.InfoFormat("Deleting using publisher '{0}' successfully finished in {1} seconds [{2}]", publisher.Name, elapsedTime.ToString("f3"), tryIndex);
								}
								catch (Exception exc)
								{
									double elapsedTime = (Environment.TickCount - processingStart) / 1000.0;
									log.InfoFormat("Deleting using publisher '{0}' failed after {1} seconds [{2}] [{3}]", publisher.Name, elapsedTime.ToString("f3"), tryIndex, exc.Message);
									
									queueInfo.OnTryEnd(publisher.Name, false);
									
									switch (transformerConfiguration.OnError)
									{
										case "break":
											queueInfo.OnPublisherFailed(publisher.Name, "");
											throw new HNTransformationException("Deleting the transformed content using publisher '{0}' failed", publisher.Name, exc);
										case "continue":
											queueInfo.OnPublisherFailed(publisher.Name, "");
											try
											{
												if (publishersImplementations[i] != null)
													publishersImplementations[i].Finish(false);
											}
											catch
											{
											}
											
											publishersImplementations[i] = null;
											break;
										case "retry":
											if (tryIndex < publisher.RetryLimit)
											{
												DateTime retryDateTime = DateTime.Now.AddMilliseconds(publisher.RetryDelay);
												queueInfo.AddTry(publisher.Name, retryDateTime);
												queueInfo.OnPublisherRetry(publisher.Name, "");
											}
											else
											{
												queueInfo.OnPublisherFailed(publisher.Name, "");
											}
											break;
									}
								}
							}
							
							// Unlike Publish, a delete with no processed publisher always returns
							// before the transaction.
							if (!hasProcessedPublishers) return;
							
							request.BeginTransaction();
							
							// No ConversionOnly adjustment applies here, so any pending try keeps
							// the request in retry.
							bool hasPendingTries = queueInfo.HasPendingTries;
							
							bool hasCompletedPublishers = queueInfo.HasCompletedPublishers;
							
							bool hasFailedPublishers = queueInfo.HasFailedPublishers;
							
							if (log.IsDebugEnabled) log.DebugFormat("hasPendingTries: '{0}'; hasCompletedPublishers: '{1}', hasFailedPublishers: '{2}'", hasPendingTries, hasCompletedPublishers, hasFailedPublishers);
							
							if (hasPendingTries)
							{
								log.Debug("status: 'retry'");
								
								request.Document.Status = "Retry";
								
								request.UpdateQueueStatus("Retry", false);
								
								// Reeenqueue it
								outputQueue.ChangeRequestStatus(request.Token, "retry");
							}
							else if (hasCompletedPublishers || hasFailedPublishers)
							{
								// Same completed/failed table as Publish. When no publisher is
								// pending, completed or failed, neither branch runs and only the
								// commit steps follow.
								request.Document.Status = hasCompletedPublishers && !hasFailedPublishers ? "Completed" : hasCompletedPublishers && hasFailedPublishers ? "Completed with warnings" : "Publication Error";
								
								if (log.IsDebugEnabled) log.DebugFormat("status: '{0}'", request.Document.Status);
								
								// Cleared and not refilled, so the status update records no
								// publication info for a deleted request.
								request.PubInfoList.Clear();
								
								try
								{
									TimeSpan conversionTime = DateTime.Now.Subtract(request.TransformationDate.Value);
									
									log4net.ThreadContext.Properties["StatsMachineName"] = Environment.MachineName;
									log4net.ThreadContext.Properties["StatsSourceFileType"] = request.FileExtension;
									log4net.ThreadContext.Properties["StatsSourceFileSize"] = assembler.SourceFileSize;
									log4net.ThreadContext.Properties["StatsTransformedFileSize"] = assembler.TransformedFileSize;
									log4net.ThreadContext.Properties["StatsConversionTicks"] = Convert.ToInt32(conversionTime.TotalMilliseconds);
									// The sizes come from the assembler even though Assemble is
									// not called on the delete path.
									statsLog.Info("delete");
									log4net.ThreadContext.Properties.Remove("StatsMachineName");
									log4net.ThreadContext.Properties.Remove("StatsSourceFileType");
									log4net.ThreadContext.Properties.Remove("StatsSourceFileSize");
									log4net.ThreadContext.Properties.Remove("StatsTransformedFileSize");
									log4net.ThreadContext.Properties.Remove("StatsConversionTicks");
								}
								catch (Exception ex)
								{
									log.DebugFormat("log4net.ThreadContext error [{0}].", ex.Message);
								}
								
								// Invoke event:
								if (queryUpdateStatus != null) queryUpdateStatus(this, new HNTransformationEventInfo(request));
								
								request.UpdateMainStatus(publication.Pub_Toc);
								
								// Invoke event:
								if (postUpdateStatus != null) postUpdateStatus(this, new HNTransformationEventInfo(request));
								
								// Send mails
								try
								{
									// The query/send/post sequence runs once per configured
									// publisher, each mail going to the publication-error
									// audience; with three publishers up to three identical mails
									// are sent.
									for (int i = 0; i < publishers.Length; i++)
									{
										publication.ApplySettings(publishers[i], false);
										
										// Invoke event:
										if (querySend != null) querySend(this, new HNTransformationEventInfo(request));
										
										// Any exception in this loop ends the remaining sends
										// silently, while the status and queue steps continue.
										bool sent = SendMail(dallemexConfiguration.Smtp.Server, dallemexConfiguration.Smtp.PublicationError, null, null);
										
										// Invoke event:
										if (sent && postSend != null) postSend(this, new HNTransformationEventInfo(request));
									}
								}
								catch (Exception)
								{
								}
								
								// Create a new queue request to delete all
								outputQueue.ChangeRequestStatus(request.Token, "delete");
							}
							
							// Finish
							// Invoke event:
							if (queryCommit != null) queryCommit(this, new HNTransformationEventInfo(request));
							
							// Same commit order as Publish: loaded publishers are finished with
							// true, then the transaction is ended with true.
							for (int i = 0; i < publishersImplementations.Length; i++)
							{
								if (publishersImplementations[i] != null)
									publishersImplementations[i].Finish(true);
							}
							
							request.EndTransaction(true);
							
							// Invoke event:
							if (postCommit != null) postCommit(this, new HNTransformationEventInfo(request));
							
							DateTime deletionStart = request.TransformationDate.Value;
							DateTime deletionEnd = DateTime.Now;
							TimeSpan deletionTime = deletionEnd.Subtract(deletionStart);
							
							log4net.ThreadContext.Properties["Status"] = "Completed";
							ttlLog.InfoFormat("Deletion process successfully finished in {0} seconds", deletionTime.TotalSeconds.ToString("f3"));
						}
						catch (Exception exc)
						{
							// Invoke event:
							if (queryUpdateStatus != null) queryUpdateStatus(this, new HNTransformationEventInfo(request));
							
							// Here the status is written and its events fire before the rollback
							// events, the reverse of the Publish catch, and no retry pattern is
							// checked.
							request.Document.Status = "Publication Error";
							
							request.UpdateQueueStatus("Publication Error", true);
							
							// Invoke event:
							if (postUpdateStatus != null) postUpdateStatus(this, new HNTransformationEventInfo(request));
							
							// Invoke event:
							if (queryRollback != null) queryRollback(this, new HNTransformationEventInfo(request));
							
							// Each publisher is finished separately with errors ignored, then the
							// transaction is rolled back.
							for (int i = 0; i < publishersImplementations.Length; i++)
							{
								try
								{
									if (publishersImplementations[i] != null)
										publishersImplementations[i].Finish(false);
								}
								catch
								{
								}
							}
							
							// Also reached when the failure happened before BeginTransaction.
							request.EndTransaction(false);
							
							// Invoke event:
							if (postRollback != null) postRollback(this, new HNTransformationEventInfo(request));
							
							DateTime deletionStart = request.TransformationDate.Value;
							DateTime deletionEnd = DateTime.Now;
							TimeSpan deletionTime = deletionEnd.Subtract(deletionStart);
							
							log4net.ThreadContext.Properties["Status"] = "Publication Error";
							ttlLog.ErrorFormat("Deletion process failed after {0} seconds [{1}]", deletionTime.TotalSeconds.ToString("f3"), exc.Message);
							
							SendMail(dallemexConfiguration.Smtp.Server, dallemexConfiguration.Smtp.PublicationError, null, null);
							
							// Create a new queue request to delete all
							outputQueue.ChangeRequestStatus(request.Token, "delete");
						}
					}
					finally
					{
						// Unlike the Publish branch, a failure to save the queue info is swallowed
						// here.
						try
						{
							queueInfo.Save();
						}
						catch
						{
						}
					}
					break;
			}
		}
		
		#endregion
		
		#region Public methods:
		
		/// <summary>
		/// Removes the folder and everything under it. Any exception, such as a missing folder or a
		/// locked file, yields false instead of propagating.
		/// </summary>
		public static bool DeleteFolder(string folder)
		{
			try
			{
				// Recursive delete; files already removed before a failure stay removed.
				Directory.Delete(folder, true);
				return true;
			}
			catch
			{
				return false;
			}
		}
		
		/// <summary>
		/// Joins a file name to a folder and throws unless the resolved path stays inside that
		/// folder. For folder "out/T1", "a.doc" passes, while "..\x.doc", "../T2/a.doc" or a rooted
		/// name, which Path.Combine returns unchanged, resolve outside and throw.
		/// </summary>
		private static string CombineInFolder(string folder, string fileName)
		{
			string combined = Path.Combine(folder, fileName);
			// The trailing separator makes the prefix test end at a folder boundary, so
			// "out/T10/a.doc" is not taken as inside "out/T1".
			string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(combined);
			
			// Compared ignoring case, so a path differing from the folder only in letter case
			// still counts as inside it.
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new Exception(string.Format("Invalid source file name '{0}'.", fileName));
			}
			
			// The combined path is returned, not the resolved full path, so a relative folder
			// stays relative.
			return combined;
		}
		
		/// <summary>
		/// Builds and sends one notification mail; returns true only after a send, and every
		/// failing step logs a warning and returns false. The audience's definition file can be
		/// replaced by the database's production or approval file when both a publication and a
		/// database are given. The callers in this class pass null for both, so for them the
		/// audience file is used unchanged.
		/// </summary>
		public bool SendMail(string smtpServer, DalleMex.Common.Configuration.PublishingServer.HNSmtp.HNAudience cfgMailAudience, HNDatabase cfgDatabase, HNPublication publication)
		{
			if (string.IsNullOrEmpty(smtpServer))
			{
				log.Warn("Missing SMTP server setting. Mail will not be sent");
				return false;
			}
			
			if (cfgMailAudience == null)
			{
				log.Warn("Missing mail settings. Mail will not be sent");
				return false;
			}
			
			// Load definitions
			XmlDocument mailContent = new XmlDocument();
			
			string mailDefinitionFile = null;
			try
			{
				mailContent = new XmlDocument();
				// No resolver is set, so external entities and DTDs referenced by the definition
				// file are not fetched while loading.
				mailContent.XmlResolver = null;
				
				mailDefinitionFile = cfgMailAudience.DefinitionFile;
				
				// The replacement file is chosen by the publication's audience and used only when
				// it is not empty.
				if (publication != null && cfgDatabase != null)
				{
					string newDefinitionFile = publication.Audience.Value == "Production" ? cfgDatabase.SmtpProductionDefinitionFile : cfgDatabase.SmtpApprovalDefinitionFile;
					
					if (!string.IsNullOrEmpty(newDefinitionFile)) mailDefinitionFile = newDefinitionFile;
				}
				
				if (string.IsNullOrEmpty(mailDefinitionFile))
				{
					log.WarnFormat("Missing setting for mail definition file [{0}]. Mail will not be sent", cfgMailAudience.Name);
					return false;
				}
				
				// A missing file is reported with the final path, after any database override has
				// been applied.
				if (!File.Exists(mailDefinitionFile))
				{
					log.WarnFormat("Missing mail definition file '{0}' [{1}]. Mail will not be sent", mailDefinitionFile, cfgMailAudience.Name);
					return false;
				}
				
				// Opened read-only while allowing others to write or delete it at the same time.
				using (FileStream fs = new FileStream(mailDefinitionFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
				{
					mailContent.Load(fs);
				}
			}
			catch (Exception exc)
			{
				log.WarnFormat("Failed to load mail definition file '{0}'. Mail will not be sent [{1}] [{2}]", mailDefinitionFile, cfgMailAudience.Name, exc.Message);
				
				return false;
			}
			
			string mailType = null;
			string mailSubject = null;
			string mailBody = null;
			
			string mailKeyMessage = null;
			
			try
			{
				// Three XPath lookups on the definition file: the type attribute, lower-cased, the
				// subject text, and the body inner XML, so markup inside mailbody is kept as text.
				// A missing node raises an exception that is caught; its message is kept for the
				// warnings below.
				mailType = mailContent.SelectSingleNode("/maildescription/@type").Value.ToLower();
				mailSubject = mailContent.SelectSingleNode("/maildescription/mailsubject").InnerText;
				mailBody = mailContent.SelectSingleNode("/maildescription/mailbody").InnerXml;
			}
			catch (Exception exc)
			{
				mailKeyMessage = exc.Message;
			}
			
			// The checks report the first empty part in order type, subject, body; a definition
			// without mailsubject, for example, fails at the subject check.
			if (string.IsNullOrEmpty(mailType))
			{
				log.WarnFormat("Failed to extract the mail type. Mail will not be sent [{0}] [{1}]", cfgMailAudience.Name, mailKeyMessage);
				
				return false;
			}
			
			if (string.IsNullOrEmpty(mailSubject))
			{
				log.WarnFormat("Failed to extract the mail subject. Mail will not be sent [{0}] [{1}]", cfgMailAudience.Name, mailKeyMessage);
				
				return false;
			}
			
			if (string.IsNullOrEmpty(mailBody))
			{
				log.WarnFormat("Failed to extract the mail body. Mail will not be sent [{0}] [{1}]", cfgMailAudience.Name, mailKeyMessage);
				
				return false;
			}
			
			// Replace publication properties
			try
			{
				// Publication replacements run before database replacements. If the body
				// replacement throws after the subject was replaced, the mail goes out with a
				// replaced subject and an unreplaced body.
				if (publication != null)
				{
					mailSubject = publication.ToString(mailSubject);
					mailBody = publication.ToString(mailBody);
				}
			}
			catch (Exception exc)
			{
				log.WarnFormat("Failed to apply publication replacements. Mail will be sent without publication replacements [{0}] [{1}]", cfgMailAudience.Name, exc.Message);
			}
			
			// Replace database properties
			try
			{
				if (cfgDatabase != null)
				{
					mailSubject = cfgDatabase.ToString(mailSubject);
					mailBody = cfgDatabase.ToString(mailBody);
				}
			}
			catch (Exception exc)
			{
				log.WarnFormat("Failed to apply publication replacements. Mail will be sent without database replacements [{0}] [{1}]", cfgMailAudience.Name, exc.Message);
			}
			
			// Compose mail
			MailMessage mail = null;
			
			try
			{
				// An invalid From or To address makes the constructor throw, which is caught and
				// ends with false.
				mail = new MailMessage(cfgMailAudience.From, cfgMailAudience.To);
				
				// Any type other than "html" gives a plain-text body.
				mail.IsBodyHtml = string.Equals(mailType, "html", StringComparison.CurrentCultureIgnoreCase);
				
				mail.Priority = MailPriority.High;
				
				mail.Subject = mailSubject;
				mail.Body = mailBody;
			}
			catch (Exception exc)
			{
				log.WarnFormat("Failed to compose mail from '{0}' to '{1}'. Mail will not be sent [{2}] [{3}]", cfgMailAudience.From, cfgMailAudience.To, cfgMailAudience.Name, exc.Message);
				
				return false;
			}
			
			// Send mails
			try
			{
				// The server name from configuration is used as the host, and the client
				// authenticates with the running process's identity.
				SmtpClient smtp = new SmtpClient(smtpServer);
				smtp.Credentials = CredentialCache.DefaultNetworkCredentials;
				// A pickup folder set in system.net/mailSettings, which Mono's SmtpClient does not read itself. It is read
				// from the application's configuration file: once System.Web's configuration has taken over
				// ConfigurationManager (as a web-service client does in a service's domain), GetSection answers defaults.
				System.Net.Configuration.SmtpSection smtpSettings = (System.Net.Configuration.SmtpSection)System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).GetSection("system.net/mailSettings/smtp");
				// Only the pickup-directory delivery method and its folder are copied from that
				// section; when the section uses network delivery, the mail is sent to smtpServer.
				if (smtpSettings != null && smtpSettings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
				{
					smtp.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
					smtp.PickupDirectoryLocation = smtpSettings.SpecifiedPickupDirectory.PickupDirectoryLocation;
				}
				smtp.Send(mail);
				
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Mail on SMTP server '{0}' successfully send from '{1}' to '{2}' [{3}]", smtpServer, cfgMailAudience.From, cfgMailAudience.To, mailSubject);
				}
				
				// The success debug line is written before returning true.
				return true;
			}
			catch (Exception exc)
			{
				log.WarnFormat("Failed to send mail on SMTP server '{0}'. Mail will not be sent [{1}] [{2}]", smtpServer, cfgMailAudience.Name, exc.Message);
			}
			
			return false;
		}
		
		/// <summary>
		/// Factory that creates the configured transformer. "*", or the class name
		/// "DalleMex.Transformation.HNTransformer" paired with an assembly file named
		/// "DalleMex.Transformation", gives this class directly without touching the disk.
		/// Otherwise the assembly is loaded and the named type is created with the same two
		/// configuration objects as constructor arguments. Errors come back as HNTypeLoadException,
		/// except that an exception thrown inside the constructor is rethrown as itself.
		/// </summary>
		public static HNTransformer LoadType(DalleMex.Common.Configuration.PublishingServer.HNTransformer cfgTransformer, HNConfigurationPublishingServer dallemexConfiguration)
		{
			string message = "Transformer couldn't be created";
			
			try
			{
				string assemblyFile = cfgTransformer.AssemblyFile;
				string typeName = cfgTransformer.ClassName;
				
				message = string.Format("Transformer '{0}' couldn't be created from assembly '{1}'", typeName, assemblyFile);
				
				// The "*" shortcut returns before any path handling, so AssemblyFile is not read
				// for it.
				if (typeName == "*")
				{
					return new HNTransformer(cfgTransformer, dallemexConfiguration);
				}
				
				// A relative assembly path is resolved against the folder of the executing
				// assembly, not the current directory: "Custom.dll" becomes that folder plus
				// "Custom.dll".
				if (!Path.IsPathRooted(assemblyFile))
				{
					assemblyFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyFile);
				}
				
				message = string.Format("Transformer '{0}' couldn't be created from assembly '{1}'", typeName, assemblyFile);
				
				// Name-based shortcut: for example "bin/DalleMex.Transformation.dll" with this
				// class name creates this class without loading the assembly file.
				if (typeName == "DalleMex.Transformation.HNTransformer" && Path.GetFileNameWithoutExtension(assemblyFile) == "DalleMex.Transformation")
				{
					return new HNTransformer(cfgTransformer, dallemexConfiguration);
				}
				
				if (!File.Exists(assemblyFile)) throw new Exception("Assembly file not found");
				
				// Loaded by path; the message variable already names the resolved path, so load
				// failures report where it looked.
				Assembly assembly = Assembly.LoadFrom(assemblyFile);
				
				if (assembly == null) throw new Exception("Assembly couldn't be loaded");
				
				// When the resolved file is this very assembly, this class is created whatever
				// type name was configured.
				if (assembly.Location == Assembly.GetExecutingAssembly().Location)
				{
					return new HNTransformer(cfgTransformer, dallemexConfiguration);
				}
				
				// The constructor must accept exactly the two configuration objects; a created
				// object that is not an HNTransformer makes the cast throw, and that exception is
				// wrapped below.
				return (HNTransformer)assembly.CreateInstance(typeName, false, BindingFlags.CreateInstance, null, new object[] { cfgTransformer, dallemexConfiguration }, null, null);
			}
			catch (TargetInvocationException exc)
			{
				// An exception thrown inside the constructor is unwrapped so the caller sees the
				// original exception and its type.
				if (exc.InnerException != null)
				{
					throw exc.InnerException;
				}
				else
				{
					log.ErrorFormat("{0} [{1}]", message, exc.Message);
					throw new HNTypeLoadException(string.Format("{0} [{1}]", message, exc.Message), exc);
				}
			}
			catch (HNTypeLoadException exc)
			{
				// An HNTypeLoadException is passed on without another log line or wrapper.
				throw exc;
			}
			catch (Exception exc)
			{
				// Anything else, such as a missing file or a failed cast, is logged once and
				// wrapped with the type name and resolved assembly path.
				log.ErrorFormat("{0} [{1}]", message, exc.Message);
				throw new HNTypeLoadException(string.Format("{0} [{1}]", message, exc.Message), exc);
			}
		}
		
		#endregion
	}
}
