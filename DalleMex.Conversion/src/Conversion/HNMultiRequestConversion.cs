/*
 * Waits for sub-requests listed in hnMultiRequests.xml and merges them into the parent request
 * instead of running tasks. Convert polls the queue every sleepTimeout milliseconds and updates
 * each Request element's Status. Completed sub-request folders are copied into the parent folder,
 * and completed or failed ones are removed from the queue folder and queue. After each pass, the
 * parent's queue entry gets the updated XML. When nothing is waiting, the XML goes to the start
 * info, the status is set, and the wait handle is signalled.
 */
using System;
using System.IO;
using System.Xml;
using System.Web;
using System.Collections.Specialized;
using System.Threading;
using System.Reflection;

using DalleMex.Common;
using DalleMex.Common.Utilities;
using DalleMex.Common.Transformation;
using DalleMex.Common.Configuration.Conversions;

using log4net;

namespace DalleMex.Conversion
{
	public class HNMultiRequestConversion: HNConversion
	{
		/// <summary>
		/// Poll interval in milliseconds, which stays at 5000 unless the sleepTimeout property
		/// parses as an integer.
		/// </summary>
		protected int sleepTimeout = 5000;

		public HNMultiRequestConversion(CfgConversion cfgConversion, HNQueue queue) 
			: base(cfgConversion, queue)
		{
			try
			{
				// A missing or non-numeric property throws here, and the default is kept.
				sleepTimeout = Int32.Parse(configuration.Properties["sleepTimeout"]);
			}
			catch {}
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// Replaces the base flow entirely, so neither ensureFormats nor processTasks runs for this
		/// conversion.
		/// </summary>
		public override void Convert(object startInfo)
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
					if (hnRequest.IsNew)
					{
						throw new Exception(string.Format("Missing request file '{0}'", requestFolderPath, "hnRequest.xml"));
					}
					requestToken = hnRequest.Token;

					XmlDocument subRequests = new XmlDocument();
					// Shared read, write and delete access lets other processes keep writing or
					// deleting the file while it is read.
					using (FileStream fs = new FileStream(Path.Combine(requestFolderPath, "hnMultiRequests.xml"), FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
					{
						subRequests.Load(fs);
					}
					XmlNodeList subRequestInfos = subRequests.SelectNodes("/Requests/Request");

					bool hasParsedAllSubRequests = false;
					HNQueue.RequestInfo subRequestInfo;

					bool subRequestWasFailed = false;

					// Child XML is copied only for exactly one Request of Type CompoundPdf.
					// Element 0 is read here, so the file must list at least one Request, each
					// with Type, Token and Status attributes.
					bool displayChildStatus = subRequestInfos.Count == 1 && subRequestInfos[0].Attributes["Type"].Value == "CompoundPdf";
					log.DebugFormat("displayChildStatus: {0} [{1}]", displayChildStatus.ToString().ToLower(), subRequestInfos[0].Attributes["Type"].Value);

					StringCollection _XmlMergedSubRequests = new StringCollection();
					StringCollection _FailedSubRequests = new StringCollection();

					// The loop sleeps before each pass, so even already finished sub-requests wait
					// at least one interval. There is no overall limit: the loop ends only when no
					// sub-request is pending, in progress or retried, or when the thread is aborted.
					while (!hasParsedAllSubRequests)
					{
						Thread.Sleep(sleepTimeout);
						hasParsedAllSubRequests = true;

						for (int i = 0, cnt = subRequestInfos.Count; i < cnt; i++)
						{
							string subRequestToken = subRequestInfos[i].Attributes["Token"].Value;
							string sourcePath = Path.Combine(queue.QueueFolder, subRequestToken);
							// "unavailable" and unknown statuses leave a sub-request alone, so it
							// no longer holds the loop open.
							switch (subRequestInfos[i].Attributes["Status"].Value) 
							{
								case "pending":
								case "inprogress":
								case "retry":

									subRequestInfo = queue.GetRequestStatus(subRequestToken);
									// A sub-request no longer known to the queue becomes
									// "unavailable".
									subRequestInfos[i].Attributes["Status"].Value = subRequestInfo != null ? subRequestInfo.Status : "unavailable";
									if (displayChildStatus && subRequestInfo != null)
									{
										subRequestInfos[i].InnerXml = subRequestInfo.InnerXml;
									}
									hasParsedAllSubRequests = false;

									break;

								case "completed":
									
									// continue moves to the next sub-request, so each completed
									// token is merged only once across passes.
									if (_XmlMergedSubRequests.Contains(subRequestToken))
									{
										continue;
									}
									// The Ticks attribute is created when absent and filled from
									// the queue entry if that entry still exists.
									if (subRequestInfos[i].Attributes["Ticks"] == null)
									{
										subRequestInfos[i].Attributes.Append(subRequests.CreateAttribute("Ticks"));
									}
									subRequestInfo = queue.GetRequestStatus(subRequestToken);
									if (subRequestInfo != null)
									{
										subRequestInfos[i].Attributes["Ticks"].Value = subRequestInfo.Ticks;
									}
									string destinationPath = Path.Combine(requestFolderPath, subRequestToken);
									log.DebugFormat("Copying '{0}' to '{1}'", sourcePath, destinationPath);
									// The folder is copied before the source is deleted. If
									// deletion fails, the entry is marked "delete" in the queue
									// instead of being removed.
									FSUtilities.CopyFolder(sourcePath, destinationPath);
									try
									{
										log.DebugFormat("Removing '{0}' from the file system", sourcePath);
										if (FSUtilities.DeleteFolder(sourcePath))
										{
											log.DebugFormat("Removing '{0}' from the queue", subRequestToken);
											queue.RemoveRequest(subRequestToken);
										}
										else
										{
											log.InfoFormat("Marking '{0}' the queue to be deleted", subRequestToken);
											queue.ChangeRequestStatus(subRequestToken, "delete");
										}
									}
									catch (Exception ex)
									{
										log.WarnFormat("Failed to move sub task '{0}' [{1}]", subRequestToken, ex.Message);
									}
									_XmlMergedSubRequests.Add(subRequestToken);

									break;

								case "failed":

									// The flag is set on every pass, but cleanup happens once per
									// token.
									subRequestWasFailed = true;

									if (_FailedSubRequests.Contains(subRequestToken))
									{
										continue;
									}
									try
									{
										log.DebugFormat("Removing '{0}' from the file system", sourcePath);
										if (FSUtilities.DeleteFolder(sourcePath))
										{
											log.DebugFormat("Removing '{0}' from the queue", subRequestToken);
											queue.RemoveRequest(subRequestToken);
										}
										else
										{
											log.InfoFormat("Marking '{0}' the queue to be deleted", subRequestToken);
											queue.ChangeRequestStatus(subRequestToken, "delete");
										}
									}
									catch (Exception ex)
									{
										log.WarnFormat("Failed to remove sub task '{0}' [{1}]", subRequestToken, ex.Message);
									}
									_FailedSubRequests.Add(subRequestToken);

									break;

								case "unavailable":
								default:
									break;
							}
						}

						queue.ChangeRequestInnerXml(requestToken, subRequests.DocumentElement.InnerXml);

					}
					hnStartInfo.InnerXml = subRequests.DocumentElement.InnerXml;

					// Failed sub-requests fail the parent only under OnError "stop"; the merged
					// XML is already on the start info either way.
					if (subRequestWasFailed
						&& configuration.OnError == "stop")
					{
						throw new Exception("Sub requests failed");
					}

					hnStartInfo.ProcessStatus = HNProcessStatus.Completed;
					double seconds = (Environment.TickCount - startTicks) / 1000D;
					log.InfoFormat("Conversion '{0}' of request '{1}' successfully finished after '{2}' seconds", configuration.Name, requestToken, seconds.ToString("f3"));
				}
				catch (ThreadAbortException)
				{
					log.Info ("ThreadAbortException...");
					// Unlike the base class, an abort is reported as TimedOut whatever OnError
					// says.
					hnStartInfo.ProcessStatus = HNProcessStatus.TimedOut;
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
				hnStartInfo.ConversionProcessWaitHandle.Set();
			}
		}

		/// <summary>
		/// Its own logger, so messages are tagged with HNMultiRequestConversion rather than the
		/// base class.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}

}
