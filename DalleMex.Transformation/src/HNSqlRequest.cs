/*
 * Moves publication requests between the Master Index SQL Server tables and the in-memory
 * HNRequest model that the transformation works on. GetNextRequest opens its own connection,
 * applies the concurrency limit against MI_QUEUE, and reads the top row of the given view by
 * column position into Document and Formats. It then loads earlier MI_PUB_INFO topics and, for
 * "Publish", the schema and metadata through ComputeMetaData, before marking the queue row "In
 * Progress". UpdateLiveStatus and CleanUpLiveStatus maintain MI_ACTIVE_KT_SERVER; rows there for
 * other machines switch queue selection to per-machine filtering. The instance fields
 * sqlConnection and sqlTransaction are opened by BeginTransaction, used directly by
 * UpdateMainStatus and closed out by EndTransaction, so that call order is needed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;

using log4net;

using DalleMex.Common;
using DalleMex.Schema.Model;
using DalleMex.Common.Transformation;


namespace DalleMex.Transformation
{
	/// <summary>Class <c>HNSqlRequest</c></summary>

	public class HNSqlRequest : HNRequest
	{
		/// <summary>
		/// Class logger for connection, SQL and debug tracing.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Named logger that receives errors tied to a specific request, such as load failures and
		/// retry-limit breaches, so they can be routed separately from the class log.
		/// </summary>
		private static readonly ILog ttlLog = LogManager.GetLogger("TransformationTraceLog");

		/// <summary>
		/// Connection string that instance methods use to open a connection on demand when no
		/// shared connection is held.
		/// </summary>
		protected string masterIndexConnectionString;
		/// <summary>
		/// Shared connection opened by BeginTransaction; while it is non-null, UpdateQueueStatus
		/// and IsAssignedToCurrentMachine reuse it and leave it open instead of opening and closing
		/// their own.
		/// </summary>
		protected SqlConnection sqlConnection;
		/// <summary>
		/// Transaction started by BeginTransaction with ReadCommitted isolation; instance methods
		/// attach it to their commands, and EndTransaction commits or rolls it back.
		/// </summary>
		protected SqlTransaction sqlTransaction;


		/// <summary>
		/// Wraps an already built base request (for example one rebuilt from a folder) and keeps
		/// the connection string for later status updates.
		/// </summary>
		public HNSqlRequest(HNRequest request, string masterIndexConnectionString) : base(request)
		{
			this.masterIndexConnectionString = masterIndexConnectionString;
		}


		/// <summary>
		/// Creates an empty request that GetNextRequest fills field by field from the queue row.
		/// </summary>
		public HNSqlRequest(string masterIndexConnectionString) 
		{
			this.masterIndexConnectionString = masterIndexConnectionString;
		}

		#region public static methods

		/// <summary>
		/// Rebuilds the base request from the folder through HNRequest.Deserialize and wraps it; no
		/// database access happens until an instance method is called.
		/// </summary>
		public static HNSqlRequest Deserialize(string folderPath, string masterIndexConnectionString) 
		{
			return new HNSqlRequest(HNRequest.Deserialize(folderPath), masterIndexConnectionString);
		}


		/// <summary>
		/// Returns null in each of these cases: the connection cannot be opened, the concurrency
		/// limit is reached, a SQL statement fails, no row is queued, the row cannot be loaded, or
		/// the retry limit is reached. The local sqlConnection here shadows the instance field, and
		/// it is closed in the finally block, so the returned request holds no open connection.
		/// </summary>
		public static HNSqlRequest GetNextRequest(string workFolder, string masterIndexConnectionString, string masterIndexView, 
			int retryFailedLimit, int concurrentRequestsLimit)
		{
			SqlConnection sqlConnection = null;

			// Connect to Master Index
			try
			{
				// A failed Open is caught as SqlException; the half-built connection is disposed
				// and null is returned without touching the queue.
				sqlConnection = new SqlConnection(masterIndexConnectionString);
				sqlConnection.Open();
			}
			catch (SqlException e) 
			{
				if (sqlConnection != null) 
					sqlConnection.Dispose();

				log.ErrorFormat("Unable to connect to MasterIndex database using the connection string '{0}' [{1}]", 
					masterIndexConnectionString, e.Message);

				return null;
			}

			HNSqlRequest req = null;

			SqlCommand sqlComm = null;
			SqlDataReader sdr = null;
			try
			{
				sqlComm = new SqlCommand();
				sqlComm.Connection = sqlConnection;
				// The 240-second timeout applies to every statement run through this one command
				// object, since its text and parameters are swapped between queries.
				sqlComm.CommandTimeout = 240;
				// @KT_SERVER is bound to this machine's name and serves the first three queries;
				// later Parameters.Clear calls remove it.
				sqlComm.Parameters.Add("@KT_SERVER", SqlDbType.NVarChar);
				sqlComm.Parameters["@KT_SERVER"].Value = Environment.MachineName;

				try
				{
					// read active servers that are alive
					bool multipleMachinesEnabled = false;
					try
					{
						// Counts registered servers other than this one; any such row turns on
						// per-machine filtering below. Any failure is swallowed and leaves the
						// flag false, so selection falls back to the unfiltered queue.
						sqlComm.CommandText = @"select count(*) from [MI_ACTIVE_KT_SERVER] where [KT_SERVER]!=@KT_SERVER";

						sdr = sqlComm.ExecuteReader(CommandBehavior.SequentialAccess);
						if (sdr.Read())
							multipleMachinesEnabled = (sdr.GetInt32(0) > 0);
					}
					catch  
					{
					}
					finally
					{
						// The reader has to be closed before the same command and connection can
						// run the next query, since a connection allows one open reader at a time
						// unless multiple active result sets are enabled.
						if (sdr != null)
							sdr.Close();
					}

					// check singleton's concurrent requests limit
					if (concurrentRequestsLimit > 0)
					{
						// The concurrency check runs only for a positive limit; zero or a negative
						// value disables it.
						int currentRequestCount = 0;
						try
						{
							// With several machines, only rows assigned to this machine or not yet
							// assigned count towards its limit; with one machine, every "In
							// Progress" or "Retry" row counts.
							if (multipleMachinesEnabled)
							{
								sqlComm.CommandText = @"select count(*) from [MI_QUEUE] " +
									@"where ([STATUS]='In Progress' or [STATUS]='Retry') and (KT_SERVER=@KT_SERVER or KT_SERVER is null)";
							}
							else 
							{
								sqlComm.CommandText = @"select count(*) from [MI_QUEUE] where [STATUS]='In Progress' or [STATUS]='Retry'";
							}

							if (log.IsDebugEnabled) 
								log.DebugFormat("sql [{0}] concurrentRequestsLimit [{1}]", sqlComm.CommandText, concurrentRequestsLimit);

							sdr = sqlComm.ExecuteReader(CommandBehavior.SequentialAccess);
							if (sdr.Read())
								currentRequestCount = sdr.GetInt32(0);

							// Important
							sdr.Close();
						}

						catch  
						{
							// If the count cannot be read, it is forced to the maximum so the
							// limit test below returns null and no request is taken.
							currentRequestCount = Int32.MaxValue;
						}
						finally
						{
							if (sdr != null)
								sdr.Close();
						}

						// Example: limit 3 with 3 active rows returns null; with 2 active rows the
						// next request is fetched.
						if (currentRequestCount >= concurrentRequestsLimit)
							return null;
					}

					// fecth next request
					StringBuilder sb = new StringBuilder("select top 1");
					// The column order here has to match the positional reads below, which advance
					// the ordinal i by one per column; inserting or reordering a column shifts
					// every later field.
					sb.Append(@" [PRIORITY],[DOC_ID],[PUB_DATE],[PUB_ACTION],[AUDIENCE],[EFFECTIVE],[STATUS],[KT_SERVER],[RETRY_FAILED],[DOC_TYPE],[PUB_ID],[FOLDER_ID]"); 
					sb.Append(@",[PUB_CATEGORY],[PUB_TITLE],[DOCUMENT_TITLE],[VERSION],[DISPLAY_VERSION],[FOLDER_PATH],[LANGUAGE],[REQUEST_EFFECTIVE_DATE],[REQUEST_EXPIRATION_DATE]");
					sb.Append(@",[EFFECTIVE_AP],[STATUS_AP],[XML_SOURCE],[SOURCE_FILENAME],[REFERENCE_DMS],[PUB_DATABASE_PROD],[URL_TARGET_PROD]");
					sb.Append(@",[SOURCE_FORMAT],[SOURCE_OPTIONS],[HTML_FORMAT],[HTML_OPTIONS],[PDF_FORMAT],[PDFA_FORMAT],[PDF_OPTIONS]");
					sb.Append(@",[FLASH_FORMAT],[FLASH_OPTIONS],[AUDIO_FORMAT],[AUDIO_OPTIONS],[XML_TRANSFORMED_FORMAT],[XML_TRANSFORMED_OPTIONS],[TRANSFORMED_FORMAT],[TRANSFORMED_OPTIONS],[XSLT]");
					sb.Append(@",[SCHEMA_NAME],[NOTIFICATION_EMAIL_APP],[NOTIFICATION_EMAIL_PROD],[LAST_MOD_DATE],[LAST_MOD_BY],[LAST_APPROVAL_DATE],[LAST_APPROVER]");
					sb.Append(@",[COMMENT],[SEARCH_DATA],[CUSTOM1],[CUSTOM2],[CUSTOM3],[CUSTOM4],[CUSTOM5],[CUSTOM6],[CUSTOM7],[CUSTOM_DATE]");
					sb.Append(@",[INFOMAPPER_MENU_DATA],[TRANSFORMER],[EFFECTIVE_VERSION_MANAGEMENT],[EFFECTIVE_VERSION_RETENTION],[NON_EFFECTIVE_VERSION_RETENTION],[PUBLICATION_READERS]");
					sb.Append(@",[SOURCE]");
					// The view name supplied by the caller is formatted into the statement text as
					// given.
					sb.AppendFormat(@" from {0}", masterIndexView);

					// With several machines active, only rows already assigned to this machine are
					// considered.
					if (multipleMachinesEnabled)
						sb.Append(@" where [KT_SERVER]=@KT_SERVER");

					// Rows with PRIORITY set come first, then the oldest PUB_DATE, then the lowest
					// VERSION among rows with equal date.
					sb.Append(@" order by [PRIORITY] desc, [PUB_DATE], [VERSION]");

					if (log.IsDebugEnabled) 
						log.DebugFormat("sql [{0}]", sb.ToString());

					sqlComm.CommandText = sb.ToString();
					// The reader stays open past this block and is consumed by the Read and the
					// field loads below.
					sdr = sqlComm.ExecuteReader(CommandBehavior.SequentialAccess);
				}
				catch (SqlException e) 
				{
					// A SqlException from any of these queries is logged as a warning and yields
					// null; the outer finally still closes the connection.
					log.WarnFormat("SQL execution failed [{0}]", e.Message);
					return null;
				}

				// An empty result means nothing is queued for this server; the reader is closed
				// and null returned.
				if (!sdr.Read()) 
				{
					if (log.IsDebugEnabled)
						log.Debug("no request found");
					sdr.Close();
					return null;
				}

				// The request starts empty and is filled only from the reader row; from here on,
				// failures mark the queue row "Publication Error".
				req = new HNSqlRequest(masterIndexConnectionString);
				log.Debug("Load publication request values from Master Index.");
				try
				{
					// i is the running column ordinal shared by every HN* reader wrapper in this
					// block.
					int i = 0;
					// document main
					HNBoolean rushPriority = new HNBoolean(sdr, i++);
					if (rushPriority.Value)
						req.Priority = HNRequestPriority.High;
					else
						req.Priority = HNRequestPriority.Medium;

					req.Document.DocId = new HNString(sdr, i++);
					req.Document.QueueDate = new HNDateTime(sdr, i++);
					req.Document.PubAction = new HNString(sdr, i++);
					req.Document.Audience = new HNString(sdr, i++);
					req.Document.Effective = new HNBoolean(sdr, i++);
					req.Document.Status = new HNString(sdr, i++);
					req.Document.KtServer = new HNString(sdr, i++);
					req.Document.RetryFailed = new HNInt16(sdr, i++);
					req.Document.DocType = new HNString(sdr, i++);
					req.Document.PubId = new HNString(sdr, i++);
					req.Document.FolderId = new HNString(sdr, i++);
					req.Document.PubCategory = new HNString(sdr, i++);
					req.Document.PubTitle = new HNString(sdr, i++);
					req.Document.DocumentTitle = new HNString(sdr, i++);
					req.Document.Version = new HNInt64(sdr, i++);
					req.Document.DisplayVersion = new HNString(sdr, i++);
					req.Document.FolderPath = new HNString(sdr, i++);
					req.Document.Language = new HNString(sdr, i++);
					req.Document.RequestEffectiveDate = new HNDateTime(sdr, i++);
					req.Document.RequestExpirationDate = new HNDateTime(sdr, i++);
					req.Document.EffectiveAP = new HNBoolean(sdr, i++);
					req.Document.StatusAP = new HNString(sdr, i++);
					req.Document.XmlSource = new HNString(sdr, i++);
					req.Document.SourceFileName = new HNString(sdr, i++);
					req.Document.ReferenceDms = new HNString(sdr, i++);
					req.Document.PubDatabaseProd = new HNString(sdr, i++);
					req.Document.UrlTargetProd = new HNString(sdr, i++);

					// Formats
					HNBoolean format = new HNBoolean(sdr, i++);
					HNString options = new HNString(sdr, i++);
					HNFormat sourcef = HNFormat.SourceFormat;
					sourcef.IsEnabled = format.Value;
					switch (options.Value) 
					{
						case "accept":
							sourcef.RevisionMode = HNRevisionModes.accept;
							break;
						case "reject":
							sourcef.RevisionMode = HNRevisionModes.reject;
							break;
						case "show":
							sourcef.RevisionMode = HNRevisionModes.show;
							break;
					}
					req.Formats.Add(sourcef);

					// The native format is filled from the HTML_FORMAT and HTML_OPTIONS columns.
					format = new HNBoolean(sdr, i++);
					options = new HNString(sdr, i++);
					HNFormat nativef = HNFormat.NativeFormat;
					nativef.IsEnabled = format.Value;
					switch (options.Value) 
					{
						case "accept":
							nativef.RevisionMode = HNRevisionModes.accept;
							break;
						case "reject":
							nativef.RevisionMode = HNRevisionModes.reject;
							break;
						case "show":
							nativef.RevisionMode = HNRevisionModes.show;
							break;
					}
					req.Formats.Add(nativef);

					format = new HNBoolean(sdr, i++);
					// PDF takes three columns: PDF_FORMAT, PDFA_FORMAT and PDF_OPTIONS. It is
					// enabled when either flag is set, e.g. PDF=0 and PDFA=1 gives an enabled PDF
					// format.
					HNBoolean pdfaFormat = new HNBoolean(sdr, i++);
					options = new HNString(sdr, i++);
					HNFormat pdff = HNFormat.PdfFormat;
					pdff.IsEnabled = (format.Value || pdfaFormat.Value);
					switch (options.Value) 
					{
						case "accept":
							pdff.RevisionMode = HNRevisionModes.accept;
							break;
						case "reject":
							pdff.RevisionMode = HNRevisionModes.reject;
							break;
						case "show":
							pdff.RevisionMode = HNRevisionModes.show;
							break;
					}
					req.Formats.Add(pdff);

					format = new HNBoolean(sdr, i++);
					options = new HNString(sdr, i++);
					HNFormat flashf = HNFormat.FlashFormat;
					flashf.IsEnabled = format.Value;
					switch (options.Value) 
					{
						case "accept":
							flashf.RevisionMode = HNRevisionModes.accept;
							break;
						case "reject":
							flashf.RevisionMode = HNRevisionModes.reject;
							break;
						case "show":
							flashf.RevisionMode = HNRevisionModes.show;
							break;
					}
					req.Formats.Add(flashf);

					format = new HNBoolean(sdr, i++);
					options = new HNString(sdr, i++);
					HNFormat audiof = HNFormat.AudioFormat;
					audiof.IsEnabled = format.Value;
					switch (options.Value) 
					{
						case "accept":
							audiof.RevisionMode = HNRevisionModes.accept;
							break;
						case "reject":
							audiof.RevisionMode = HNRevisionModes.reject;
							break;
						case "show":
							audiof.RevisionMode = HNRevisionModes.show;
							break;
					}
					req.Formats.Add(audiof);

					// EPub is filled from the XML_TRANSFORMED_FORMAT and XML_TRANSFORMED_OPTIONS
					// columns; UpdateMainStatus writes it back to the same columns.
					format = new HNBoolean(sdr, i++);
					options = new HNString(sdr, i++);
					HNFormat epubf = HNFormat.EPubFormat;
					epubf.IsEnabled = format.Value;
					switch (options.Value) 
					{
						case "accept":
							epubf.RevisionMode = HNRevisionModes.accept;
							break;
						case "reject":
							epubf.RevisionMode = HNRevisionModes.reject;
							break;
						case "show":
							epubf.RevisionMode = HNRevisionModes.show;
							break;
					}
					req.Formats.Add(epubf);

					format = new HNBoolean(sdr, i++);
					options = new HNString(sdr, i++);
					// The hypertext format reads TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS and then
					// the XSLT column, which is the third of its columns.
					HNString xslt = new HNString(sdr, i++);
					HNFormat tf = HNFormat.HypertextFormat;
					tf.IsEnabled = format.Value;
					switch (options.Value) 
					{
						case "accept":
							tf.RevisionMode = HNRevisionModes.accept;
							break;
						case "reject":
							tf.RevisionMode = HNRevisionModes.reject;
							break;
						case "show":
							tf.RevisionMode = HNRevisionModes.show;
							break;
					}
					// Xslt is assigned only when the column is non-null, leaving the format's own
					// value otherwise.
					if (!xslt.IsNull) 
						tf.Xslt = xslt.Value;
					req.Formats.Add(tf);

					// document suite
					req.Document.SchemaName = new HNString(sdr, i++);
					req.Document.NotificationEmailApp = new HNString(sdr, i++);
					req.Document.NotificationEmailProd = new HNString(sdr, i++);
					req.Document.LastModDate = new HNDateTime(sdr, i++);
					req.Document.LastModBy = new HNString(sdr, i++);
					req.Document.LastApprovalDate = new HNDateTime(sdr, i++);
					req.Document.LastApprover = new HNString(sdr, i++);
					req.Document.Comment = new HNString(sdr, i++);
					req.Document.SearchData = new HNString(sdr, i++);
					req.Document.Custom1 = new HNString(sdr, i++);
					req.Document.Custom2 = new HNString(sdr, i++);
					req.Document.Custom3 = new HNString(sdr, i++);
					req.Document.Custom4 = new HNString(sdr, i++);
					req.Document.Custom5 = new HNString(sdr, i++);
					req.Document.Custom6 = new HNString(sdr, i++);
					req.Document.Custom7 = new HNString(sdr, i++);
					req.Document.CustomDate = new HNDateTime(sdr, i++);
					// The INFOMAPPER_MENU_DATA column is stored in VtmData.
					req.Document.VtmData = new HNString(sdr, i++);
					req.Document.Transformer = new HNString(sdr, i++);
					req.Document.EffectiveVersionManagement = new HNBoolean(sdr, i++);
					req.Document.EffectiveVersionRetention = new HNInt16(sdr, i++);
					req.Document.NonEffectiveVersionRetention = new HNString(sdr, i++);
					req.Document.PublicationReaders = new HNString(sdr, i++);

					// SOURCE is the last selected column and is read as a binary blob holding the
					// source file.
					req.Document.SourceFile = new HNBlob(sdr, i++);

					// Closing here frees the connection for the pub-info and schema queries that
					// reuse sqlComm.
					sdr.Close();
				}
				catch (Exception e)
				{
					// A failure while mapping columns marks the row "Publication Error"; if that
					// status update itself throws, the outer catch logs it and still returns null.
					ttlLog.ErrorFormat("Loading request's main values failed [{0}] [{1}]", req.ToString(), e.Message);
					req.UpdateQueueStatus("Publication Error", true);
					return null;
				}

				// put something special as its Token
				req.token = 
					req.Document.DocId.Value + (req.Document.Audience.Value == "Approval" ? "_A" : "_P") + (req.Document.Effective.Value ? "1" : "0");

				// Generate FilePath
				req.FilePath = Path.Combine(Path.Combine(workFolder, req.Token), (string)req.Document.SourceFileName);

				// Initialize Log Properties
				req.InitializeLogProperties();

				// By this point the token has been built from DocId, an "_A" (Approval) or "_P"
				// suffix and "1" or "0" for Effective (DocId D7, Approval, effective gives D7_A1),
				// and FilePath is workFolder/token/SOURCE_FILENAME. Example: limit 3 with
				// RetryFailed 3 is failed permanently; RetryFailed 2 continues.
				if (req.Document.RetryFailed.Value >= retryFailedLimit) 
				{
					ttlLog.ErrorFormat("This request has reach the limit retrying to publish the request. It's status will be set to 'Error'. [{0}]", req.ToString());
					req.UpdateQueueStatus("Publication Error", true);
					return null;
				}

				// get the queue request ready for publishing
				req.Document.RetryFailed.IsNull = false;
				// IsNull is cleared first so a NULL RETRY_FAILED counts as a number; the
				// incremented value is written to MI_QUEUE by the "In Progress" status update at
				// the end.
				req.Document.RetryFailed.Value += 1;

				// what is the current version publication status for the specific audience in the database ?
				string strAudience = req.Document.Audience.Value == "Approval" ? "APP" : "PROD";

				// get previous version topics and keywords (from publication_info collection)
				log.Debug("Load previous version publication information.");
				// Works out whose MI_PUB_INFO rows to reuse: for an effective publish, the
				// currently effective document of the same PUB_ID; for a Delete or a non-effective
				// (draft) request, the document itself.
				try
				{
					if (req.Document.Effective.Value && (string)req.Document.PubAction != "Delete") 
					{
						// it is "Publish" or "PublishMeta" operation
						if (req.Document.Version.Value == 0 || req.Document.EffectiveAP.Value) 
						{
							// if it is the first version publication or the previous version has been published
							req.Document.PreviousEffectiveDocId = req.Document.DocId;
						}
						else 
						{
							// Runs when this is not version 0 and EffectiveAP is false; the
							// audience-specific EFFECTIVE_APP or EFFECTIVE_PROD column finds the
							// document currently effective under the same PUB_ID. If no row
							// matches, PreviousEffectiveDocId keeps the value it already had.
							sqlComm.CommandText = 
								string.Format(@"select [DOC_ID] from [MI_MAIN] where [PUB_ID]=@PUB_ID and [EFFECTIVE_{0}]=1",
								strAudience);
							// Clearing drops @KT_SERVER, which this statement does not use.
							sqlComm.Parameters.Clear();
							sqlComm.Parameters.Add("@PUB_ID", SqlDbType.NVarChar);
							sqlComm.Parameters["@PUB_ID"].Value = req.Document.PubId.ToSql();

							// Only the first matching row is taken if several documents are
							// flagged effective.
							sdr = sqlComm.ExecuteReader(CommandBehavior.Default);
							if (sdr.Read()) 
							{
								req.Document.PreviousEffectiveDocId = new HNString(sdr, 0);
							}
							sdr.Close();
						}

						// For effective publishing, the earlier topics come from whichever
						// document is or was effective.
						req.Document.PreviousPubInfoDocId = req.Document.PreviousEffectiveDocId;
					} 
					else 
					{
						// it is a "Delete" operation or a "publishing a draft version"
						req.Document.PreviousPubInfoDocId = req.Document.DocId;
					}

					// get from master index
					if (!req.Document.PreviousPubInfoDocId.IsNull) 
					{
						// Selects the topic rows stored for that document with the same Effective
						// flag and audience; the flag is written into the text as 1 or 0.
						sqlComm.CommandText = 
							string.Format(@"select [TOPIC_TYPE], [DOC_UNID], [DOC_HEADING], [DOC_SORTER_HEADING], [DOC_NUMBER] from [MI_PUB_INFO] where [DOC_ID]=@DOC_ID and [EFFECTIVE]={0} and [AUDIENCE]=@AUDIENCE",
							req.Document.Effective.Value ? 1 : 0);
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
						sqlComm.Parameters["@DOC_ID"].Value = req.Document.PreviousPubInfoDocId.ToSql();
						sqlComm.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
						sqlComm.Parameters["@AUDIENCE"].Value = req.Document.Audience.ToSql();

						sdr = sqlComm.ExecuteReader(CommandBehavior.Default);
						while (sdr.Read()) 
						{
							// topic info
							HNPubInfo pubInfo = new HNPubInfo();

							pubInfo.TopicType = new HNString(sdr, 0).Value;
							// Topic types map to format names; "Topic" and "About" share hypertext
							// and "PDF" and "PDFA" share pdf. An unlisted type leaves FormatName
							// unset.
							switch (pubInfo.TopicType)
							{
								case  "Topic":
								case  "About":
									pubInfo.FormatName = HNFormat.HypertextFormat.Name;
									break;
								case  "EPub":
									pubInfo.FormatName = HNFormat.EPubFormat.Name;
									break;
								case  "Audio":
									pubInfo.FormatName = HNFormat.AudioFormat.Name;
									break;
								case  "Flash":
									pubInfo.FormatName = HNFormat.FlashFormat.Name;
									break;
								case  "PDF":
								case  "PDFA":
									pubInfo.FormatName = HNFormat.PdfFormat.Name;
									break;
								case  "NativeHTML":
									pubInfo.FormatName = HNFormat.NativeFormat.Name;
									break;
								case  "Source":
									pubInfo.FormatName = HNFormat.SourceFormat.Name;
									break;
							}
							pubInfo.DocUnid = new HNString(sdr, 1).Value;
							pubInfo.DocHeading = new HNString(sdr, 2).Value;
							// DOC_SORTER_HEADING is read as a 32-bit integer, matching the Int
							// parameter used when the rows are written back.
							pubInfo.DocSorterHeading = new HNInt32(sdr, 3).Value;
							pubInfo.DocNumber = new HNString(sdr, 4).Value;

							// add to request
							req.PubInfoList.Add(pubInfo);
						}
					}
					sdr.Close();
				}
				catch (Exception e)
				{
					// A failure here marks the row "Publication Error" and returns null; the
					// finally block below still logs whether any topics were loaded.
					ttlLog.ErrorFormat("Loading request's publication info values failed [{0}] [{1}]", req.ToString(), e.Message);
					req.UpdateQueueStatus("Publication Error", true);
					return null;
				}
				finally
				{
					// Runs on success and on failure, reporting only whether PubInfoList ended up
					// with entries.
					if (req.PubInfoList.Count > 0)
						log.Debug("Previous publication information loaded from Master Index");
					else 
						log.Debug("No previous publication information found in Master Index");
				}

				// Only "Publish" loads a schema and computes metadata; "PublishMeta" and "Delete"
				// go straight to the status update.
				if ((string)req.Document.PubAction == "Publish") 
				{
					// Load Schema And Metadata

					// load schema from database
					log.Debug("Load publication schema from Master Index.");
					try
					{
						// Looks up the schema XML by the request's SCHEMA_NAME; the first row read
						// supplies the text passed to HNSchema.LoadFromXml.
						sqlComm.CommandText = @"select SCHEMA_DATA from MI_SCHEMA where SCHEMA_NAME=@SCHEMA_NAME";
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add("@SCHEMA_NAME", SqlDbType.NVarChar);
						sqlComm.Parameters["@SCHEMA_NAME"].Value = req.Document.SchemaName.ToSql();

						sdr = sqlComm.ExecuteReader();
						sdr.Read();
						HNString schemaXml = new HNString(sdr, 0);
						sdr.Close();

						// parse schema XML
						req.Schema = HNSchema.LoadFromXml((string)schemaXml);
					}
					catch (Exception e)
					{
						// Both lookup and XML parsing failures end here, with the exception passed
						// to the trace log.
						string errorMsg = string.Format("Failed to load request's schema '{0}' [{1}] [{2}]", 
							req.Document.SchemaName.Value, req.ToString(), e.Message);
						ttlLog.Error(errorMsg, e);

						req.UpdateQueueStatus("Publication Error", true);
						return null;
					}

					// compute the schema's metadata
					log.Debug("Compute publication metadata based on schema values.");
					try
					{
						// ComputeMetaData reports handled problems by returning false after
						// logging them; thrown exceptions are caught below. Both outcomes mark the
						// row "Publication Error".
						if (!req.ComputeMetaData()) 
						{
							req.UpdateQueueStatus("Publication Error", true);
							return null;
						}
					}
					catch (Exception e)
					{
						string errorMsg = string.Format("Loading request's metadata failed [{0}] [{1}]", 
							req.ToString(), e.Message);
						ttlLog.Error(errorMsg, e);

						req.UpdateQueueStatus("Publication Error", true);
						return null;
					}
				}

				// Marks the row as taken; the status update also writes the incremented
				// RETRY_FAILED, and it throws if the update fails, which the outer catch turns
				// into null.
				req.UpdateQueueStatus("In Progress", false);

				return req;
			}
			catch (Exception e)
			{
				// Any failure not handled above is logged with the request description when one
				// exists, and null is returned.
				string errorMsg = string.Format("Accessing next queue request failed [{0}]", 
					req == null ? "" : req.ToString(), e.Message);
				log.Error(errorMsg, e);
				return null;
			}
			finally
			{
				// Runs on every exit, including the early returns, so the connection opened at the
				// start is closed.
				if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
					sqlConnection.Close();
			}
		}


		/// <summary>
		/// Heartbeat for this machine in MI_ACTIVE_KT_SERVER. With isAlive true, it updates
		/// LAST_ALIVE or inserts the row; with isAlive false, it deletes the row or does nothing if
		/// there is none. Errors are logged and not rethrown.
		/// </summary>
		public static void UpdateLiveStatus(string masterIndexConnectionString, bool isAlive) 
		{
			SqlConnection sqlConnection = null;

			// Connect to Master Index
			try
			{
				sqlConnection = new SqlConnection(masterIndexConnectionString);
				sqlConnection.Open();
			}
			catch (SqlException e) 
			{
				if (sqlConnection != null) 
					sqlConnection.Dispose();

				log.ErrorFormat("Unable to connect to MasterIndex database using the connection string '{0}' [{1}]", 
					masterIndexConnectionString, e.Message);

				return;
			}

			SqlCommand sqlComm = null;
			try
			{
				sqlComm = new SqlCommand();
				sqlComm.Connection = sqlConnection;
				sqlComm.Parameters.Add("@KT_SERVER", SqlDbType.NVarChar);
				sqlComm.Parameters["@KT_SERVER"].Value = Environment.MachineName;

				// read active servers that are alive
				SqlDataReader sdr = null;
				bool machineActive = false;
				sqlComm.CommandText = @"select count(*) from [MI_ACTIVE_KT_SERVER] where [KT_SERVER]=@KT_SERVER";

				// Finds out whether this machine already has a row, which decides between
				// update/delete and insert.
				sdr = sqlComm.ExecuteReader(CommandBehavior.SequentialAccess);
				if (sdr.Read())
					machineActive = (sdr.GetInt32(0) > 0);

				if (sdr != null)
					sdr.Close();

				// update record
				if (machineActive) 
				{
					if (!isAlive) 
                        sqlComm.CommandText = "delete from [MI_ACTIVE_KT_SERVER] where [KT_SERVER]=@KT_SERVER";
					else
					{
						// The timestamp is sent as text in the ODBC canonical layout, which
						// matches style 121 in the convert call; it is the local time of this
						// machine, not the database server's time.
						sqlComm.CommandText = "update [MI_ACTIVE_KT_SERVER] set [IS_ALIVE]=1, [LAST_ALIVE]=convert(datetime, @LAST_ALIVE, 121) where [KT_SERVER]=@KT_SERVER";
						sqlComm.Parameters.Add("@LAST_ALIVE", SqlDbType.VarChar);
						sqlComm.Parameters["@LAST_ALIVE"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
					}
				} 
				else 
				{
					// Returning inside the try still runs the finally, so the connection is
					// closed.
					if (!isAlive)
						return;

					// New registration: the row is inserted as alive with the current timestamp.
					StringBuilder sb = new StringBuilder();
					sb.Append(@"insert into [MI_ACTIVE_KT_SERVER]");
					sb.Append(@" ([KT_SERVER], [IS_ALIVE], [LAST_ALIVE]) values");
					sb.Append(@" (@KT_SERVER, 1, convert(datetime, @LAST_ALIVE, 121))");
					sqlComm.Parameters.Add("@LAST_ALIVE", SqlDbType.VarChar);
					sqlComm.Parameters["@LAST_ALIVE"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

					sqlComm.CommandText = sb.ToString();
				}
				sqlComm.ExecuteNonQuery();
			}
			catch (Exception e) 
			{
				// Failures only log, so a missed heartbeat does not stop the caller.
				string errorMessage = string.Format("Updating table 'MI_ACTIVE_KT_SERVER' failed [{0}]", e.Message);
				log.Error(errorMessage, e);
			}
			finally
			{
				if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
					sqlConnection.Close();
			}
		}


		/// <summary>
		/// Removes MI_ACTIVE_KT_SERVER rows whose LAST_ALIVE lies more than 7 day boundaries before
		/// the database server's current date; once those rows are gone, GetNextRequest on other
		/// servers stops seeing the stale machine. Errors are logged only.
		/// </summary>
		public static void CleanUpLiveStatus(string masterIndexConnectionString) 
		{
			SqlConnection sqlConnection = null;

			// Connect to Master Index
			try
			{
				sqlConnection = new SqlConnection(masterIndexConnectionString);
				sqlConnection.Open();
			}
			catch (SqlException e) 
			{
				if (sqlConnection != null) 
					sqlConnection.Dispose();

				log.ErrorFormat("Unable to connect to MasterIndex database using the connection string '{0}' [{1}]", 
					masterIndexConnectionString, e.Message);

				return;
			}

			SqlCommand sqlComm = null;
			try
			{
				sqlComm = new SqlCommand();
				sqlComm.Connection = sqlConnection;

				// datediff(day, ...) counts midnight boundaries crossed, so a row last seen 8
				// boundaries ago is deleted and one seen 7 boundaries ago stays.
				sqlComm.CommandText = "delete from [MI_ACTIVE_KT_SERVER] where datediff(day, [LAST_ALIVE], getdate()) > 7";
				sqlComm.ExecuteNonQuery();
			}
			catch (Exception e) 
			{
				string errorMessage = string.Format("cleaning table 'MI_ACTIVE_KT_SERVER' failed [{0}]", e.Message);
				log.Error(errorMessage, e);
			}
			finally
			{
				if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
					sqlConnection.Close();
			}
		}
		#endregion


		#region protected instance methods

		/// <summary>
		/// Opens the shared connection if none is held and starts one transaction if none exists;
		/// the commands in UpdateMainStatus use both directly.
		/// </summary>
		public virtual void BeginTransaction() 
		{
			log.Debug(">>BeginTransaction");
			try
			{
				if (sqlConnection == null) 
				{
					sqlConnection = new SqlConnection(masterIndexConnectionString);
					sqlConnection.Open();
				}

				// Start transaction
				if (sqlTransaction == null)
					sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted);
			}
			catch
			{
				// Errors are swallowed after closing the connection, so the caller gets no signal
				// from this method.
				if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
					sqlConnection.Close();
			}
		}


		/// <summary>
		/// Commits when confirm is true and rolls back otherwise; does nothing if no transaction
		/// was started. The connection stays open after a successful commit or rollback.
		/// </summary>
		public virtual void EndTransaction(bool confirm) 
		{
			if (log.IsDebugEnabled) 
				log.DebugFormat(">>EndTransaction [{0}]", confirm);
			
			try
			{
				if (sqlTransaction != null) 
				{
					if (confirm)
						sqlTransaction.Commit();
					else
						sqlTransaction.Rollback();
				}
			}
			catch
			{
				// A failed commit or rollback is swallowed after closing the shared connection.
				if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
					sqlConnection.Close();
			}
		}

		
		/// <summary>
		/// Returns true when the queue row for this request is still active ("In Progress", "Partly
		/// Completed" or "Retry") and is unassigned or assigned to this machine. Any exception
		/// leads to false.
		/// </summary>
		public virtual bool IsAssignedToCurrentMachine() 
		{
			if (log.IsDebugEnabled) 
				log.DebugFormat(">IsAssignedToCurrentMachine()");
			
			bool assigned = false;

			// Connect to Master Index
			SqlConnection conn = null;
			try
			{
				// Reuses the shared connection and transaction when present, so the check sees
				// uncommitted changes made in that transaction.
				if (sqlConnection == null) 
				{
					conn = new SqlConnection(masterIndexConnectionString);
					conn.Open();
				}
				else
				{
					conn = sqlConnection;
				}

				SqlCommand sqlComm = new SqlCommand();
				sqlComm.CommandTimeout = 240;
				sqlComm.Connection = conn;
				if (sqlTransaction != null)
					sqlComm.Transaction = sqlTransaction;

				StringBuilder sb = new StringBuilder();
				sb.AppendFormat(@"select count(*) FROM MI_QUEUE");
				sb.Append(@" where DOC_ID=@DOC_ID");
				// PUB_DATE is compared as text in style 120, to the second, against QueueDate in
				// the same layout, so milliseconds are ignored. Example: rows queued at .100 and
				// .900 within the same second both match.
				sb.Append(@" and convert(varchar, PUB_DATE, 120)=@PUB_DATE");
				sb.Append(@" and PUB_ACTION=@PUB_ACTION");
				sb.Append(@" and AUDIENCE=@AUDIENCE");
				// The Effective flag is written into the statement text as 1 or 0 rather than
				// bound as a parameter.
				sb.AppendFormat(@" and EFFECTIVE={0}", Document.Effective.Value ? 1 : 0);
				sb.AppendFormat(@" and (STATUS='{0}' or STATUS='{1}' or STATUS='{2}')",
					"In Progress", "Partly Completed", "Retry");
				sb.Append(@" and (KT_SERVER is null or KT_SERVER=@KT_SERVER)");

				sqlComm.CommandText = sb.ToString();
				sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
				sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.ToSql();
				sqlComm.Parameters.Add("@PUB_DATE", SqlDbType.VarChar);
				sqlComm.Parameters["@PUB_DATE"].Value = Document.QueueDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
				sqlComm.Parameters.Add("@PUB_ACTION", SqlDbType.NVarChar);
				sqlComm.Parameters["@PUB_ACTION"].Value = Document.PubAction.ToSql();
				sqlComm.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
				sqlComm.Parameters["@AUDIENCE"].Value = Document.Audience.ToSql();
				sqlComm.Parameters.Add("@KT_SERVER", SqlDbType.NVarChar);
				sqlComm.Parameters["@KT_SERVER"].Value = Environment.MachineName;

				if (log.IsDebugEnabled) 
					log.DebugFormat("sql [{0}]", sqlComm.CommandText);

				SqlDataReader sdr = sqlComm.ExecuteReader();
				if (sdr.Read())
					assigned = sdr.GetInt32(0) > 0;

				sdr.Close();

				// Only a connection opened by this method is closed; the shared one stays open for
				// the transaction.
				if (sqlConnection == null)
					conn.Close();
			}
			catch (Exception e) 
			{
				string errorMessage = 
					string.Format("Failed to get queue request's server assignment [{0}] [{1}]", 
					this.ToString(), e.Message);

				// Cleans up a connection this method opened; the result stays false.
				if (sqlConnection == null && conn != null && conn.State == ConnectionState.Open)
					conn.Close();
			}

			return assigned;
		}


		/// <summary>
		/// Sets Document.Status and writes STATUS and RETRY_FAILED to the MI_QUEUE row keyed by
		/// DOC_ID, PUB_DATE (to the second), PUB_ACTION, AUDIENCE and EFFECTIVE. It uses the shared
		/// connection and transaction when present, otherwise a short-lived connection. Failures
		/// are rethrown wrapped with the status and request text.
		/// </summary>
		public virtual void UpdateQueueStatus(string status, bool resetKtServer) 
		{
			if (log.IsDebugEnabled) 
				log.DebugFormat(">UpdateQueueStatus('{0}') [Doc_Id='{1}']", status, Document.DocId.Value);
			
			// Connect to Master Index
			SqlConnection conn = null;
			try
			{
				if (sqlConnection == null) 
				{
					conn = new SqlConnection(masterIndexConnectionString);
					conn.Open();
				}
				else
				{
					conn = sqlConnection;
				}

				SqlCommand sqlComm = new SqlCommand();
				sqlComm.CommandTimeout = 240;
				sqlComm.Connection = conn;
				if (sqlTransaction != null)
					sqlComm.Transaction = sqlTransaction;

				// The in-memory status changes before the SQL runs, so it keeps the new value even
				// when the update fails.
				Document.Status.Value = status;

				StringBuilder sb = new StringBuilder();
				// RETRY_FAILED is taken from the document, which is how GetNextRequest's increment
				// reaches the table.
				sb.AppendFormat(@"update MI_QUEUE set STATUS=@STATUS, RETRY_FAILED={0}", Document.RetryFailed.Value);
				sb.Append(@" where DOC_ID=@DOC_ID");
				sb.Append(@" and convert(varchar, PUB_DATE, 120)=@PUB_DATE");
				sb.Append(@" and PUB_ACTION=@PUB_ACTION");
				sb.Append(@" and AUDIENCE=@AUDIENCE");
				sb.AppendFormat(@" and EFFECTIVE={0}", Document.Effective.Value ? 1 : 0);

				sqlComm.CommandText = sb.ToString();
				sqlComm.Parameters.Add("@STATUS", SqlDbType.NVarChar);
				sqlComm.Parameters["@STATUS"].Value = Document.Status.ToSql();
				sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
				sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.ToSql();
				sqlComm.Parameters.Add("@PUB_DATE", SqlDbType.VarChar);
				sqlComm.Parameters["@PUB_DATE"].Value = Document.QueueDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
				sqlComm.Parameters.Add("@PUB_ACTION", SqlDbType.NVarChar);
				sqlComm.Parameters["@PUB_ACTION"].Value = Document.PubAction.ToSql();
				sqlComm.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
				sqlComm.Parameters["@AUDIENCE"].Value = Document.Audience.ToSql();

				if (log.IsDebugEnabled) 
					log.DebugFormat("sql [{0}]", sqlComm.CommandText);

				sqlComm.ExecuteNonQuery();

				if (sqlConnection == null)
					conn.Close();
			}
			catch (Exception e) 
			{
				string errorMessage = 
					string.Format("Failed to update queue request's status to '{0}' [{1}] [{2}]", 
					Document.Status.Value, this.ToString(), e.Message);

				// Only a connection opened here is closed before rethrowing.
				if (sqlConnection == null && conn != null && conn.State == ConnectionState.Open)
					conn.Close();

				throw new Exception(errorMessage, e);
			}
		}


		/// <summary>
		/// Records a finished transformation inside the shared transaction, so BeginTransaction
		/// must have run first. It writes the queue status, the audience columns and settings in
		/// MI_MAIN, then topic rows, link rows, optional source discarding and the
		/// MI_PUBLISHED_INFO row. Main-value and topic failures raise HNTransformationException;
		/// link, source and published-info failures are warnings. Everything is rewrapped by the
		/// outer catch.
		/// </summary>
		public virtual void UpdateMainStatus(HNString pubToc) 
		{
			if (log.IsDebugEnabled) 
				log.DebugFormat(">UpdateMainStatus() [Doc_Id='{0}']", Document.DocId.Value);
			
			try
			{
				// No null check on the shared connection and transaction; both come from
				// BeginTransaction.
				SqlCommand sqlComm = new SqlCommand();
				sqlComm.CommandTimeout = 240;
				sqlComm.Connection = sqlConnection;
				sqlComm.Transaction = sqlTransaction;

				StringBuilder sb = new StringBuilder();
				// The same queue update as UpdateQueueStatus, but always inside the shared
				// transaction.
				sb.AppendFormat(@"update MI_QUEUE set STATUS=@STATUS, RETRY_FAILED={0}", Document.RetryFailed.Value);
				sb.Append(@" where DOC_ID=@DOC_ID");
				sb.Append(@" and convert(varchar, PUB_DATE, 120)=@PUB_DATE");
				sb.Append(@" and PUB_ACTION=@PUB_ACTION");
				sb.Append(@" and AUDIENCE=@AUDIENCE");
				sb.AppendFormat(@" and EFFECTIVE={0}", Document.Effective.Value ? 1 : 0);

				sqlComm.CommandText = sb.ToString();
				sqlComm.Parameters.Add("@STATUS", SqlDbType.NVarChar);
				sqlComm.Parameters["@STATUS"].Value = Document.Status.ToSql();
				sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
				sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.ToSql();
				sqlComm.Parameters.Add("@PUB_DATE", SqlDbType.VarChar);
				sqlComm.Parameters["@PUB_DATE"].Value = Document.QueueDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
				sqlComm.Parameters.Add("@PUB_ACTION", SqlDbType.NVarChar);
				sqlComm.Parameters["@PUB_ACTION"].Value = Document.PubAction.ToSql();
				sqlComm.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
				sqlComm.Parameters["@AUDIENCE"].Value = Document.Audience.ToSql();

				if (log.IsDebugEnabled) 
					log.DebugFormat("sql [{0}]", sqlComm.CommandText);

				sqlComm.ExecuteNonQuery();

				// Picks the audience suffix of the MI_MAIN columns: "Approval" maps to APP, every
				// other audience to PROD.
				string strAudience = Document.Audience.Value == "Approval" ? "APP" : "PROD";
				try
				{
					// reset previously effective version in MI_MAIN for the same pubId and audience
					if (Document.Effective.Value && Document.PubAction.Value == "Publish") 
					{
						// For an effective publish, other documents under the same PUB_ID lose
						// their effective flag for this audience, leaving this document as the one
						// effective version.
						sb = new StringBuilder();
						sb.Append("update MI_MAIN set");
						sb.Append(" EFFECTIVE_").Append(strAudience).Append("=0");
						sb.Append(" where PUB_ID=@PUB_ID");
						sb.Append(" and DOC_ID!=@DOC_ID");

						sqlComm.CommandText = sb.ToString();
						// Clearing drops the queue-key parameters before binding this statement's
						// two.
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add("@PUB_ID", SqlDbType.NVarChar);
						sqlComm.Parameters["@PUB_ID"].Value = Document.PubId.ToSql();
						sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
						sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.ToSql();

						if (log.IsDebugEnabled) 
							log.DebugFormat("sql [{0}]", sqlComm.CommandText);

						sqlComm.ExecuteNonQuery();
					}

					// update main mi_main values to prepare for the not yet published audience
					switch (Document.PubAction.Value) 
					{
						// For a publish, EffectiveAP takes the request's Effective flag when that
						// flag is true or EffectiveAP was null; otherwise the earlier value is
						// kept. Example: a draft publish (Effective false) over EffectiveAP true
						// keeps true. StatusAP becomes "Published" in both cases.
						case "Publish":
						case "PublishMeta":
							if (Document.Effective.Value || Document.EffectiveAP.IsNull) 
								Document.EffectiveAP = Document.Effective;
							Document.StatusAP = "Published";
							break;
						// A delete clears EffectiveAP. StatusAP becomes "Deleted" unless version
						// management is on and the request is effective; in that case it keeps the
						// loaded value.
						case "Delete":
							Document.EffectiveAP = false;
							if (Document.EffectiveVersionManagement.Value && !Document.Effective.Value || !Document.EffectiveVersionManagement.Value) 
								Document.StatusAP = "Deleted";
							break;
					}

					if (Document.PubAction.Value == "Publish") 
					{
						// A full publish also copies the request's settings into MI_MAIN; the
						// EFFECTIVE_ and STATUS_ column names are built from the audience suffix.
						sqlComm.CommandText = 
							"update MI_MAIN set " +
							"PUB_CATEGORY = @PUB_CATEGORY, LANGUAGE = @LANGUAGE, " +
							"PUB_DATABASE_PROD = @PUB_DATABASE_PROD, URL_TARGET_PROD = @URL_TARGET_PROD, " +
							"SOURCE_FORMAT = @SOURCE_FORMAT, SOURCE_OPTIONS = @SOURCE_OPTIONS, " +
							"HTML_FORMAT = @HTML_FORMAT, HTML_OPTIONS = @HTML_OPTIONS, " +
							"PDF_FORMAT = @PDF_FORMAT, PDFA_FORMAT = @PDFA_FORMAT, PDF_OPTIONS = @PDF_OPTIONS, " +
							"FLASH_FORMAT = @FLASH_FORMAT, FLASH_OPTIONS = @FLASH_OPTIONS, " +
							"AUDIO_FORMAT = @AUDIO_FORMAT, AUDIO_OPTIONS = @AUDIO_OPTIONS, " +
							"XML_TRANSFORMED_FORMAT = @EPUB_FORMAT, XML_TRANSFORMED_OPTIONS = @EPUB_OPTIONS, " +
							"TRANSFORMED_FORMAT = @TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS = @TRANSFORMED_OPTIONS, XSLT = @XSLT, " +
							"SCHEMA_NAME = @SCHEMA_NAME, " +
							"NOTIFICATION_EMAIL_APP = @NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD = @NOTIFICATION_EMAIL_PROD, " +
							"EFFECTIVE_" + strAudience + " = @EFFECTIVE_AP, STATUS_" + strAudience + " = @STATUS_AP " +
							"where DOC_ID = @DOC_ID";
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add("@PUB_CATEGORY", SqlDbType.NVarChar);
						sqlComm.Parameters["@PUB_CATEGORY"].Value = Document.PubCategory.ToSql(); 
						sqlComm.Parameters.Add("@LANGUAGE", SqlDbType.NVarChar);
						sqlComm.Parameters["@LANGUAGE"].Value = Document.Language.ToSql(); 
						sqlComm.Parameters.Add("@PUB_DATABASE_PROD", SqlDbType.NVarChar);
						sqlComm.Parameters["@PUB_DATABASE_PROD"].Value = Document.PubDatabaseProd.ToSql();
						sqlComm.Parameters.Add("@URL_TARGET_PROD", SqlDbType.VarChar);
						sqlComm.Parameters["@URL_TARGET_PROD"].Value = Document.UrlTargetProd.ToSql(); 

						// A format missing from Formats is written using the matching disabled
						// default, so every flag column receives a value.
						HNFormat sourcef = Formats["source"];
						if (sourcef == null) 
							sourcef = HNFormat.DisabledSourceFormat;

						HNBoolean format = new HNBoolean(sourcef.IsEnabled);
						HNString options = new HNString(sourcef.RevisionMode.ToString());
						sqlComm.Parameters.Add("@SOURCE_FORMAT", SqlDbType.Bit);
						sqlComm.Parameters["@SOURCE_FORMAT"].Value = format.ToSql(); 
						sqlComm.Parameters.Add("@SOURCE_OPTIONS", SqlDbType.VarChar);
						sqlComm.Parameters["@SOURCE_OPTIONS"].Value = options.ToSql(); 

						HNFormat nativef = Formats["native"];
						if (nativef == null) 
							nativef = HNFormat.DisabledNativeFormat;

						format = new HNBoolean(nativef.IsEnabled);
						options = new HNString(nativef.RevisionMode.ToString());
						sqlComm.Parameters.Add("@HTML_FORMAT", SqlDbType.Bit);
						sqlComm.Parameters["@HTML_FORMAT"].Value = format.ToSql(); 
						sqlComm.Parameters.Add("@HTML_OPTIONS", SqlDbType.VarChar);
						sqlComm.Parameters["@HTML_OPTIONS"].Value = options.ToSql(); 

						HNFormat pdff = Formats["pdf"];
						if (pdff == null) 
							pdff = HNFormat.DisabledPdfFormat;

						format = new HNBoolean(pdff.IsEnabled);
						options = new HNString(pdff.RevisionMode.ToString());
						sqlComm.Parameters.Add("@PDF_FORMAT", SqlDbType.Bit);
						sqlComm.Parameters["@PDF_FORMAT"].Value = format.ToSql(); 
						// PDF and PDFA were merged into one format on load, so both columns
						// receive the same flag. Example: loaded PDF=0 and PDFA=1 are saved as 1
						// and 1.
						sqlComm.Parameters.Add("@PDFA_FORMAT", SqlDbType.Bit);
						sqlComm.Parameters["@PDFA_FORMAT"].Value = format.ToSql(); 
						sqlComm.Parameters.Add("@PDF_OPTIONS", SqlDbType.VarChar);
						sqlComm.Parameters["@PDF_OPTIONS"].Value = options.ToSql(); 

						HNFormat flashf = Formats["flash"];
						if (flashf == null) 
							flashf = HNFormat.DisabledFlashFormat;

						format = new HNBoolean(flashf.IsEnabled);
						options = new HNString(flashf.RevisionMode.ToString());
						sqlComm.Parameters.Add("@FLASH_FORMAT", SqlDbType.Bit);
						sqlComm.Parameters["@FLASH_FORMAT"].Value = format.ToSql(); 
						sqlComm.Parameters.Add("@FLASH_OPTIONS", SqlDbType.VarChar);
						sqlComm.Parameters["@FLASH_OPTIONS"].Value = options.ToSql(); 

						HNFormat audiof = Formats["audio"];
						if (audiof == null) 
							audiof = HNFormat.DisabledAudioFormat;

						format = new HNBoolean(audiof.IsEnabled);
						options = new HNString(audiof.RevisionMode.ToString());
						sqlComm.Parameters.Add("@AUDIO_FORMAT", SqlDbType.Bit);
						sqlComm.Parameters["@AUDIO_FORMAT"].Value = format.ToSql(); 
						sqlComm.Parameters.Add("@AUDIO_OPTIONS", SqlDbType.VarChar);
						sqlComm.Parameters["@AUDIO_OPTIONS"].Value = options.ToSql(); 
						
						HNFormat epubf = Formats["epub"];
						if (epubf == null) 
							epubf = HNFormat.DisabledEPubFormat;

						format = new HNBoolean(epubf.IsEnabled);
						options = new HNString(epubf.RevisionMode.ToString());
						// EPub settings go back to the XML_TRANSFORMED columns they were read
						// from.
						sqlComm.Parameters.Add("@EPUB_FORMAT", SqlDbType.Bit);
						sqlComm.Parameters["@EPUB_FORMAT"].Value = format.ToSql(); 
						sqlComm.Parameters.Add("@EPUB_OPTIONS", SqlDbType.VarChar);
						sqlComm.Parameters["@EPUB_OPTIONS"].Value = options.ToSql(); 

						HNFormat tf = Formats["hypertext"];
						if (tf == null) 
							tf = HNFormat.DisabledHypertextFormat;

						format = new HNBoolean(tf.IsEnabled);
						options = new HNString(tf.RevisionMode.ToString());
						sqlComm.Parameters.Add("@TRANSFORMED_FORMAT", SqlDbType.Bit);
						sqlComm.Parameters["@TRANSFORMED_FORMAT"].Value = format.ToSql(); 
						sqlComm.Parameters.Add("@TRANSFORMED_OPTIONS", SqlDbType.VarChar);
						sqlComm.Parameters["@TRANSFORMED_OPTIONS"].Value = options.ToSql(); 
						HNString xslt = new HNString(tf.Xslt);
						sqlComm.Parameters.Add("@XSLT", SqlDbType.NVarChar);
						sqlComm.Parameters["@XSLT"].Value = xslt.ToSql(); 

						sqlComm.Parameters.Add("@SCHEMA_NAME", SqlDbType.NVarChar);
						sqlComm.Parameters["@SCHEMA_NAME"].Value = Document.SchemaName.ToSql(); 
						sqlComm.Parameters.Add("@NOTIFICATION_EMAIL_APP", SqlDbType.NVarChar);
						sqlComm.Parameters["@NOTIFICATION_EMAIL_APP"].Value = Document.NotificationEmailApp.ToSql(); 
						sqlComm.Parameters.Add("@NOTIFICATION_EMAIL_PROD", SqlDbType.NVarChar);
						sqlComm.Parameters["@NOTIFICATION_EMAIL_PROD"].Value = Document.NotificationEmailProd.ToSql(); 

						sqlComm.Parameters.Add("@EFFECTIVE_AP", SqlDbType.Bit);
						sqlComm.Parameters["@EFFECTIVE_AP"].Value = Document.EffectiveAP.ToSql(); 
						sqlComm.Parameters.Add("@STATUS_AP", SqlDbType.VarChar);
						sqlComm.Parameters["@STATUS_AP"].Value = Document.StatusAP.ToSql(); 
						sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
						sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.ToSql(); 
					}
					else 
					{
						// Other actions change only this audience's effective flag and status.
						sqlComm.CommandText = 
							"update MI_MAIN set " +
							"EFFECTIVE_" + strAudience + " = @EFFECTIVE_AP, STATUS_" + strAudience + " = @STATUS_AP " +
							"where DOC_ID = @DOC_ID";
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
						sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.ToSql(); 
						sqlComm.Parameters.Add("@EFFECTIVE_AP", SqlDbType.Bit);
						sqlComm.Parameters["@EFFECTIVE_AP"].Value = Document.EffectiveAP.ToSql(); 
						sqlComm.Parameters.Add("@STATUS_AP", SqlDbType.VarChar);
						sqlComm.Parameters["@STATUS_AP"].Value = Document.StatusAP.ToSql(); 
					}

					if (log.IsDebugEnabled) 
						log.DebugFormat("sql [{0}]", sqlComm.CommandText);
					
					sqlComm.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					// Failure of any MI_MAIN step is reported as an HNTransformationException; the
					// outer catch then rewraps it with the request description.
					throw new HNTransformationException("Updating request's main values failed [{0}]", e.Message);
				}

				// A metadata-only publish ends here, leaving topics, links, source and published
				// info untouched.
				if (Document.PubAction.Value == "PublishMeta") 
					return;

				try
				{
					// Link rows are deleted through the current MI_PUB_INFO rows, so this has to
					// run before those rows are deleted below; otherwise the subquery would find
					// no DOC_UNIDs.
					sqlComm.CommandText = 
						"delete from MI_PUB_LINK_INFO where DOC_UNID in " +
							"(select DOC_UNID from MI_PUB_INFO where DOC_ID = @DOC_ID and EFFECTIVE = @EFFECTIVE and AUDIENCE = @AUDIENCE)";
					sqlComm.Parameters.Clear();
					sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
					sqlComm.Parameters.Add("@EFFECTIVE", SqlDbType.Bit);
					sqlComm.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
					sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.Value; 
					sqlComm.Parameters["@EFFECTIVE"].Value = Document.Effective.ToSql();
					sqlComm.Parameters["@AUDIENCE"].Value = Document.Audience.ToSql();

					if (log.IsDebugEnabled) 
						log.DebugFormat("sql [{0}]", sqlComm.CommandText);
					
					sqlComm.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					log.WarnFormat("Updating request's old publication link info values failed [{0}]", e.Message);
				}

				try 
				{
					// When a new document replaces a different effective one, the old document's
					// topic rows for this flag and audience are removed as well.
					if (Document.PubAction.Value == "Publish" && Document.PreviousPubInfoDocId.Value != Document.DocId.Value 
						&& !Document.PreviousEffectiveDocId.IsNull) 
					{
						// to facilitate the purging of old pub info records
						sqlComm.CommandText = 
							"delete from MI_PUB_INFO where DOC_ID = @PreviousEffectiveDOC_ID and EFFECTIVE = @EFFECTIVE and AUDIENCE = @AUDIENCE";

						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add("@PreviousEffectiveDOC_ID", SqlDbType.VarChar);
						sqlComm.Parameters.Add("@EFFECTIVE", SqlDbType.Bit);
						sqlComm.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
						sqlComm.Parameters["@PreviousEffectiveDOC_ID"].Value = Document.PreviousEffectiveDocId.Value; 
						sqlComm.Parameters["@EFFECTIVE"].Value = Document.Effective.ToSql();
						sqlComm.Parameters["@AUDIENCE"].Value = Document.Audience.ToSql();

						if (log.IsDebugEnabled) 
							log.DebugFormat("sql [{0}]", sqlComm.CommandText);
						
						sqlComm.ExecuteNonQuery();
					}

					// delete existing toc
					sqlComm.CommandText = "delete from MI_PUB_INFO where DOC_ID = @DOC_ID and EFFECTIVE = @EFFECTIVE and AUDIENCE = @AUDIENCE";
					// This document's existing topic rows are replaced: deleted here, then
					// re-inserted from PubInfoList. The three key parameters stay bound for the
					// insert loop, since that loop adds parameters without clearing them.
					sqlComm.Parameters.Clear();
					sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
					sqlComm.Parameters.Add("@EFFECTIVE", SqlDbType.Bit);
					sqlComm.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
					sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.Value; 
					sqlComm.Parameters["@EFFECTIVE"].Value = Document.Effective.ToSql();
					sqlComm.Parameters["@AUDIENCE"].Value = Document.Audience.ToSql();

					sqlComm.ExecuteNonQuery();
					
					// add request's new toc
					sqlComm.CommandText = 
						"insert into MI_PUB_INFO (" +
						" DOC_ID, " +
						" EFFECTIVE, " +
						" AUDIENCE, " +
						" DOC_UNID, " +
						" TOPIC_TYPE, " +
						" DOC_HEADING, " +
						" DOC_SORTER_HEADING, " +
						" DOC_NUMBER" +
						") values (" +
						"@DOC_ID, " +
						"@EFFECTIVE, " +
						"@AUDIENCE, " +
						"@DOC_UNID, " +
						"@TOPIC_TYPE, " +
						"@DOC_HEADING, " +
						"@DOC_SORTER_HEADING, " +
						"@DOC_NUMBER" +
						")";
					// Per-topic parameters are added next to the kept DOC_ID, EFFECTIVE and
					// AUDIENCE values and refilled on each pass.
					sqlComm.Parameters.Add("@DOC_UNID", SqlDbType.VarChar);
					sqlComm.Parameters.Add("@TOPIC_TYPE", SqlDbType.VarChar);
					sqlComm.Parameters.Add("@DOC_HEADING", SqlDbType.VarChar);
					sqlComm.Parameters.Add("@DOC_SORTER_HEADING", SqlDbType.Int);
					sqlComm.Parameters.Add("@DOC_NUMBER", SqlDbType.VarChar);
					// One insert per entry; an empty PubInfoList leaves the document with no topic
					// rows.
					foreach (HNPubInfo pubInfo in PubInfoList) 
					{
						sqlComm.Parameters["@DOC_UNID"].Value = pubInfo.DocUnid; 
						sqlComm.Parameters["@TOPIC_TYPE"].Value = pubInfo.TopicType; 
						sqlComm.Parameters["@DOC_HEADING"].Value = pubInfo.DocHeading; 
						sqlComm.Parameters["@DOC_SORTER_HEADING"].Value = pubInfo.DocSorterHeading; 
						sqlComm.Parameters["@DOC_NUMBER"].Value = pubInfo.DocNumber; 

						if (log.IsDebugEnabled) 
							log.DebugFormat("sql [{0}]", sqlComm.CommandText);
						
						sqlComm.ExecuteNonQuery();
					}
				}
				catch (Exception e)
				{
					// Topic failures stop the update with an HNTransformationException, which the
					// outer catch rewraps.
					throw new HNTransformationException("Updating request's publication info failed [{0}]", e.Message);
				}

				try
				{
					sqlComm.CommandText = 
						"insert into MI_PUB_LINK_INFO (" +
						" DOC_UNID, " +
						" PUBLISHER, " +
						" SEQNUM, " +
						" LINK_TYPE, " +
						" LINK_CONFIGTYPE, " +
						" LINK_HANDLER, " +
						" PARAM1, " +
						" PARAM2, " +
						" PARAM3, " +
						" PARAM4, " +
						" HREF, " +
						" HIT_RATE" +
						") values (" +
						"@DOC_UNID, " +
						"@PUBLISHER, " +
						"@SEQNUM, " +
						"@LINK_TYPE, " +
						"@LINK_CONFIGTYPE, " +
						"@LINK_HANDLER, " +
						"@PARAM1, " +
						"@PARAM2, " +
						"@PARAM3, " +
						"@PARAM4, " +
						"@HREF, " +
						"@HIT_RATE" +
						")";
					// Link rows come from PubLinkInfoList, and HIT_RATE starts as NULL for each
					// one. A failure is logged as a warning, and rows inserted before it stay in
					// the transaction.
					sqlComm.Parameters.Clear();
					sqlComm.Parameters.Add("@DOC_UNID", SqlDbType.VarChar);
					sqlComm.Parameters.Add("@PUBLISHER", SqlDbType.VarChar);
					sqlComm.Parameters.Add("@SEQNUM", SqlDbType.Int);
					sqlComm.Parameters.Add("@LINK_TYPE", SqlDbType.VarChar);
					sqlComm.Parameters.Add("@LINK_CONFIGTYPE", SqlDbType.NVarChar);
					sqlComm.Parameters.Add("@LINK_HANDLER", SqlDbType.NVarChar);
					sqlComm.Parameters.Add("@PARAM1", SqlDbType.NVarChar);
					sqlComm.Parameters.Add("@PARAM2", SqlDbType.NVarChar);
					sqlComm.Parameters.Add("@PARAM3", SqlDbType.NVarChar);
					sqlComm.Parameters.Add("@PARAM4", SqlDbType.NVarChar);
					sqlComm.Parameters.Add("@HREF", SqlDbType.VarChar);
					sqlComm.Parameters.Add("@HIT_RATE", SqlDbType.SmallInt);
					foreach (HNPubLinkInfo pubLinkInfo in PubLinkInfoList) 
					{
						sqlComm.Parameters["@DOC_UNID"].Value = new HNString(pubLinkInfo.DocUnid).ToSql(); 
						sqlComm.Parameters["@PUBLISHER"].Value = new HNString(pubLinkInfo.Publisher).ToSql(); 
						sqlComm.Parameters["@SEQNUM"].Value = new HNInt32(pubLinkInfo.SeqNum).ToSql(); 
						sqlComm.Parameters["@LINK_TYPE"].Value = new HNString(pubLinkInfo.LinkType).ToSql();
						sqlComm.Parameters["@LINK_CONFIGTYPE"].Value = new HNString(pubLinkInfo.LinkConfigtype).ToSql(); 
						sqlComm.Parameters["@LINK_HANDLER"].Value = new HNString(pubLinkInfo.LinkHandler).ToSql(); 
						sqlComm.Parameters["@PARAM1"].Value = new HNString(pubLinkInfo.Param1).ToSql(); 
						sqlComm.Parameters["@PARAM2"].Value = new HNString(pubLinkInfo.Param2).ToSql(); 
						sqlComm.Parameters["@PARAM3"].Value = new HNString(pubLinkInfo.Param3).ToSql(); 
						sqlComm.Parameters["@PARAM4"].Value = new HNString(pubLinkInfo.Param4).ToSql(); 
						sqlComm.Parameters["@HREF"].Value = new HNString(pubLinkInfo.Href).ToSql(); 
						sqlComm.Parameters["@HIT_RATE"].Value = DBNull.Value;

						if (log.IsDebugEnabled) 
							log.DebugFormat("sql [{0}]", sqlComm.CommandText);
						
						sqlComm.ExecuteNonQuery();
					}
				}
				catch (Exception e)
				{
					log.WarnFormat("Inserting request's new publication link info failed [{0}]", e.Message);
				}

				// Set source to NULL
				if (!Document.EffectiveVersionManagement.Value && Document.PubAction.Value == "Publish" && Document.Audience.Value == "Production") 
				{
					// Applies only without version management, for a Production publish. "Discard
					// ... Published" clears this document's SOURCE; "Discard ... Replaced" clears
					// the previous effective document's SOURCE when it differs and is known. Any
					// other retention value clears nothing.
					HNString docIdSourceDiscarded = new HNString();
					try
					{
						switch (Document.NonEffectiveVersionRetention.Value)
						{
							case "Discard Source Files When Versions Are Published in Production":
								if (log.IsDebugEnabled) 
									log.DebugFormat("Discard Source File (Published) in docId '{0}'", Document.DocId.Value);
								docIdSourceDiscarded = Document.DocId;
								break;
							case "Discard Source Files When Versions Are Replaced in Production":
								if (Document.PreviousEffectiveDocId.Value != Document.DocId.Value && !Document.PreviousEffectiveDocId.IsNull)
								{
									if (log.IsDebugEnabled) 
										log.DebugFormat("Discard Source File (Replaced) in docId '{0}' [current docId: {1}]", Document.PreviousEffectiveDocId.Value, Document.DocId.Value);
									docIdSourceDiscarded = Document.PreviousEffectiveDocId;
								}
								break;
						}
					}
					catch {}

					try
					{
						// Nothing is cleared unless one of the retention rules above picked a
						// document id.
						if (!docIdSourceDiscarded.IsNull) 
						{
							sqlComm.CommandText = "update MI_MAIN set SOURCE = @SOURCE where DOC_ID = @DOC_ID";
							sqlComm.Parameters.Clear();
							sqlComm.Parameters.Add("@SOURCE", SqlDbType.Image);
							sqlComm.Parameters["@SOURCE"].Value = DBNull.Value; 
							sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
							sqlComm.Parameters["@DOC_ID"].Value = docIdSourceDiscarded.ToSql(); 

							if (log.IsDebugEnabled) 
								log.DebugFormat("sql [{0}]", sqlComm.CommandText);

							sqlComm.ExecuteNonQuery();
						}
					}
					catch (Exception e)
					{
						log.WarnFormat("Deleting request's source failed [{0}]", e.Message);
					}
				} 
				else if (Document.EffectiveVersionManagement.Value && Document.PubAction.Value == "Delete" && Document.Audience.Value == "Approval") 
				{
					// With version management, deleting the Approval version clears its SOURCE
					// only when its STATUS_PROD is "Published". A failed read leaves statusProd
					// empty, so nothing is cleared.
					HNString statusProd = new HNString();
					try
					{
						sqlComm.CommandText = "select STATUS_PROD from MI_MAIN where DOC_ID = @DOC_ID";
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
						sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.ToSql(); 

						if (log.IsDebugEnabled) 
							log.DebugFormat("sql [{0}]", sqlComm.CommandText);
						
						SqlDataReader sdr = sqlComm.ExecuteReader(CommandBehavior.Default);
						if (sdr.Read()) 
						{
							statusProd = new HNString(sdr, 0);
						}
						sdr.Close();
					}
					catch {}

					try
					{
						if (statusProd.Value == "Published") 
						{
							sqlComm.CommandText = "update MI_MAIN set SOURCE = @SOURCE where DOC_ID = @DOC_ID";
							sqlComm.Parameters.Clear();
							sqlComm.Parameters.Add("@SOURCE", SqlDbType.Image);
							sqlComm.Parameters["@SOURCE"].Value = DBNull.Value; 
							sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
							sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.ToSql(); 

							if (log.IsDebugEnabled) 
								log.DebugFormat("sql [{0}]", sqlComm.CommandText);
							
							sqlComm.ExecuteNonQuery();
						}
					}
					catch (Exception e)
					{
						log.WarnFormat("Deleting request's source failed [{0}]", e.Message);
					}
				}

				// Record published information
				try 
				{
					// delete the previous published info record
					sqlComm.CommandText = 
						"delete from MI_PUBLISHED_INFO where (DOC_ID = @DOC_ID and EFFECTIVE = @EFFECTIVE and AUDIENCE = @AUDIENCE)";

					// Any earlier MI_PUBLISHED_INFO row for this document, flag and audience is
					// removed so that the insert below leaves a single current row.
					sqlComm.Parameters.Clear();
					sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
					sqlComm.Parameters.Add("@EFFECTIVE", SqlDbType.Bit);
					sqlComm.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
					sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.Value; 
					sqlComm.Parameters["@EFFECTIVE"].Value = Document.Effective.ToSql();
					sqlComm.Parameters["@AUDIENCE"].Value = Document.Audience.ToSql();

					if (log.IsDebugEnabled) 
						log.DebugFormat("sql [{0}]", sqlComm.CommandText);

					sqlComm.ExecuteNonQuery();
				}
				catch (Exception e) 
				{
					log.WarnFormat("Deleting request's old published info failed [{0}]", e.Message);
				}

				// insert the last published info record
				try 
				{
					// table mi_published_info will be used by "Ready For Production" report
					if (pubToc == null || pubToc.IsNull || string.IsNullOrEmpty(pubToc.Value)) 
					{
						// Without a table of contents the PUB_TOC column is left out; otherwise it
						// is bound as NText. Null, null-valued and empty pubToc all take this
						// branch.
						sqlComm.CommandText = 
							"insert into MI_PUBLISHED_INFO (" +
							" DOC_ID, " +
							" EFFECTIVE, " +
							" AUDIENCE, " +
							" LAST_PUB_DATE, " +
							" TRANSFORMER, " +
							" PUB_CATEGORY, " +
							" LANGUAGE, " +
							" PUB_DATABASE_PROD, " +
							" NOTIFICATION_EMAIL_APP, " +
							" NOTIFICATION_EMAIL_PROD" +
							") values (" +
							"@DOC_ID, " +
							"@EFFECTIVE, " +
							"@AUDIENCE, " +
							"@LAST_PUB_DATE, " +
							"@TRANSFORMER, " +
							"@PUB_CATEGORY, " +
							"@LANGUAGE, " +
							"@PUB_DATABASE_PROD, " +
							"@NOTIFICATION_EMAIL_APP, " +
							"@NOTIFICATION_EMAIL_PROD" +
							")";
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
						sqlComm.Parameters.Add("@EFFECTIVE", SqlDbType.Bit);
						sqlComm.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
						sqlComm.Parameters.Add("@LAST_PUB_DATE", SqlDbType.DateTime);
						sqlComm.Parameters.Add("@TRANSFORMER", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@PUB_CATEGORY", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@LANGUAGE", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@PUB_DATABASE_PROD", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@NOTIFICATION_EMAIL_APP", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@NOTIFICATION_EMAIL_PROD", SqlDbType.NVarChar);
						sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.ToSql();
						sqlComm.Parameters["@EFFECTIVE"].Value = Document.Effective.ToSql();
						sqlComm.Parameters["@AUDIENCE"].Value = Document.Audience.ToSql();
						// LAST_PUB_DATE records the transformation time kept on the request, not
						// the time of this update.
						sqlComm.Parameters["@LAST_PUB_DATE"].Value = TransformationDate.ToSql();
						sqlComm.Parameters["@TRANSFORMER"].Value = Document.Transformer.ToSql();
						sqlComm.Parameters["@PUB_CATEGORY"].Value = Document.PubCategory.ToSql();
						sqlComm.Parameters["@LANGUAGE"].Value = Document.Language.ToSql();
						sqlComm.Parameters["@PUB_DATABASE_PROD"].Value = Document.PubDatabaseProd.ToSql();
						sqlComm.Parameters["@NOTIFICATION_EMAIL_APP"].Value = Document.NotificationEmailApp.ToSql();
						sqlComm.Parameters["@NOTIFICATION_EMAIL_PROD"].Value = Document.NotificationEmailProd.ToSql();
					}
					else
					{
						sqlComm.CommandText = 
							"insert into MI_PUBLISHED_INFO (" +
							" DOC_ID, " +
							" EFFECTIVE, " +
							" AUDIENCE, " +
							" LAST_PUB_DATE, " +
							" TRANSFORMER, " +
							" PUB_CATEGORY, " +
							" LANGUAGE, " +
							" PUB_DATABASE_PROD, " +
							" NOTIFICATION_EMAIL_APP, " +
							" NOTIFICATION_EMAIL_PROD, " +
							" PUB_TOC" +
							") values (" +
							"@DOC_ID, " +
							"@EFFECTIVE, " +
							"@AUDIENCE, " +
							"@LAST_PUB_DATE, " +
							"@TRANSFORMER, " +
							"@PUB_CATEGORY, " +
							"@LANGUAGE, " +
							"@PUB_DATABASE_PROD, " +
							"@NOTIFICATION_EMAIL_APP, " +
							"@NOTIFICATION_EMAIL_PROD, " +
							"@PUB_TOC" +
							")";
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
						sqlComm.Parameters.Add("@EFFECTIVE", SqlDbType.Bit);
						sqlComm.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
						sqlComm.Parameters.Add("@LAST_PUB_DATE", SqlDbType.DateTime);
						sqlComm.Parameters.Add("@TRANSFORMER", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@PUB_CATEGORY", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@LANGUAGE", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@PUB_DATABASE_PROD", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@NOTIFICATION_EMAIL_APP", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@NOTIFICATION_EMAIL_PROD", SqlDbType.NVarChar);
						sqlComm.Parameters.Add("@PUB_TOC", SqlDbType.NText);
						sqlComm.Parameters["@DOC_ID"].Value = Document.DocId.ToSql();
						sqlComm.Parameters["@EFFECTIVE"].Value = Document.Effective.ToSql();
						sqlComm.Parameters["@AUDIENCE"].Value = Document.Audience.ToSql();
						sqlComm.Parameters["@LAST_PUB_DATE"].Value = TransformationDate.ToSql();
						sqlComm.Parameters["@TRANSFORMER"].Value = Document.Transformer.ToSql();
						sqlComm.Parameters["@PUB_CATEGORY"].Value = Document.PubCategory.ToSql();
						sqlComm.Parameters["@LANGUAGE"].Value = Document.Language.ToSql();
						sqlComm.Parameters["@PUB_DATABASE_PROD"].Value = Document.PubDatabaseProd.ToSql();
						sqlComm.Parameters["@NOTIFICATION_EMAIL_APP"].Value = Document.NotificationEmailApp.ToSql();
						sqlComm.Parameters["@NOTIFICATION_EMAIL_PROD"].Value = Document.NotificationEmailProd.ToSql();
						sqlComm.Parameters["@PUB_TOC"].Value = pubToc.ToSql();
					}

					if (log.IsDebugEnabled) 
						log.DebugFormat("sql [{0}]", sqlComm.CommandText);

					sqlComm.ExecuteNonQuery();
				}
				catch (Exception e) 
				{
					log.WarnFormat("Inserting request's new published info failed [{0}]", e.Message);
				}
			}
			catch (Exception e)
			{
				// Every exception from the steps above, including HNTransformationException, is
				// rethrown wrapped with the request description.
				string errorMessage = string.Format("Failed to update request's main status [{0}] [{1}]", 
					ToString(), e.Message);
				throw new Exception(errorMessage, e);
			}
		}


		/// <summary>
		/// Builds the request's GlobalMetaData, PublicationMetaData, Readers and
		/// TopicMetaDataMapping from the document fields, the schema's defaults, filterings and
		/// mappings, and the metadatalist in the XML source. Handled failures are logged and return
		/// false; an error in the defaults loop is thrown instead.
		/// </summary>
		private bool ComputeMetaData() 
		{
			// Document fields are added under fixed upper-case keys; dates and booleans go in
			// through their ToString form.
			GlobalMetaData.Add("AUDIENCE", Document.Audience.Value);
			GlobalMetaData.Add("COMMENT", Document.Comment.Value);
			GlobalMetaData.Add("CUSTOM1", Document.Custom1.Value);
			GlobalMetaData.Add("CUSTOM2", Document.Custom2.Value);
			GlobalMetaData.Add("CUSTOM3", Document.Custom3.Value);
			GlobalMetaData.Add("CUSTOM4", Document.Custom4.Value);
			GlobalMetaData.Add("CUSTOM5", Document.Custom5.Value);
			GlobalMetaData.Add("CUSTOM6", Document.Custom6.Value);
			GlobalMetaData.Add("CUSTOM7", Document.Custom7.Value);
			GlobalMetaData.Add("CUSTOM_DATE", Document.CustomDate.ToString());
			GlobalMetaData.Add("DISPLAY_VERSION", Document.DisplayVersion.Value);
			GlobalMetaData.Add("DOC_TYPE", Document.DocType.Value);
			GlobalMetaData.Add("DOCUMENT_TITLE", Document.DocumentTitle.Value);
			GlobalMetaData.Add("EFFECTIVE", Document.Effective.ToString());
			GlobalMetaData.Add("FOLDER_PATH", Document.FolderPath.Value);
			GlobalMetaData.Add("LANGUAGE", Document.Language.Value);
			GlobalMetaData.Add("LAST_APPROVAL_DATE", Document.LastApprovalDate.ToString());
			GlobalMetaData.Add("LAST_APPROVER", Document.LastApprover.Value);
			GlobalMetaData.Add("LAST_MOD_BY", Document.LastModBy.Value);
			GlobalMetaData.Add("LAST_MOD_DATE", Document.LastModDate.ToString());
			GlobalMetaData.Add("NOTIFICATION_EMAIL_APP", Document.NotificationEmailApp.Value);
			GlobalMetaData.Add("NOTIFICATION_EMAIL_PROD", Document.NotificationEmailProd.Value);
			GlobalMetaData.Add("PUB_CATEGORY", Document.PubCategory.Value);
			GlobalMetaData.Add("PUB_DATABASE_PROD", Document.PubDatabaseProd.Value);
			GlobalMetaData.Add("PUB_TITLE", Document.PubTitle.Value);
			GlobalMetaData.Add("PUBLICATION_READERS", Document.PublicationReaders.Value);
			GlobalMetaData.Add("REFERENCE_DMS", Document.ReferenceDms.Value);
			GlobalMetaData.Add("REQUEST_PUBLICATION_DATE", Document.RequestPublicationDate.ToString());
			GlobalMetaData.Add("REQUEST_EFFECTIVE_DATE", Document.RequestEffectiveDate.ToString());
			GlobalMetaData.Add("REQUEST_EXPIRATION_DATE", Document.RequestExpirationDate.ToString());
			GlobalMetaData.Add("SEARCH_DATA", Document.SearchData.Value);
			GlobalMetaData.Add("SOURCE_FILENAME", Document.SourceFileName.Value);
			GlobalMetaData.Add("URL_TARGET_PROD", Document.UrlTargetProd.Value);

			string name;
			short seqnum;
			string metaDataType;
			string metaDataValue;

			StringCollection readers = new StringCollection();
			ArrayList defaultMetaData = new ArrayList();

			// Each schema default goes into GlobalMetaData. Defaults of type ReaderNames collect
			// reader names, and all other types become HNMetaData entries kept as fallbacks for
			// values the XML does not provide.
			foreach (HNMetaDataDefault metaDataDefault in Schema.MetaDataDefaults) 
			{
				try
				{
					// build up metadata list
					name = metaDataDefault.Name;
					metaDataType = metaDataDefault.Type;
					metaDataValue = metaDataDefault.Value.Trim();

					GlobalMetaData.Add(name, metaDataValue);

                    // set publicationReaders
					if (metaDataType == "ReaderNames")
					{
						if (metaDataDefault.PublishValuesCheck)
						{
							// With PublishValuesCheck, the value is split on ';' and each trimmed
							// name is added once. Example: "A; B;A" yields A and B.
							string[] readerNames = metaDataValue.Split(new char[] { ';' });
							foreach (string readerName in readerNames)
							{
								string reader = readerName.Trim();
								if (!readers.Contains(reader))
									readers.Add(reader);
							}
						}
						else
						{
							string reader = metaDataValue;
							if (!readers.Contains(reader))
								readers.Add(reader);
						}
					}
					else
					{
						if (metaDataDefault.PublishValuesCheck)
						{
							string[] metadataValueList = metaDataValue.Split(new char[] { ';' });
							// seqnum is the 1-based position in the split list, blanks included
							// but skipped. Example: "x;;y" yields x with seqnum 1 and y with
							// seqnum 3.
							for (seqnum = 1; seqnum <= metadataValueList.Length; seqnum++)
							{
								metaDataValue = metadataValueList[seqnum - 1].Trim();
								if (metaDataValue != "")
								{
									if (metaDataType == "Date")
									{
										try
										{
											// Date values are normalised by parsing and formatting
											// with the invariant culture; a value that fails to
											// parse is kept as written.
											DateTime dateValue = DateTime.Parse(metaDataValue, DateTimeFormatInfo.InvariantInfo);
											metaDataValue = dateValue.ToString(DateTimeFormatInfo.InvariantInfo);
										}
										catch 
										{
										}
									}
									HNMetaData metaData = new HNMetaData(name, seqnum, metaDataType, metaDataValue);
									if (!defaultMetaData.Contains(metaData))
										defaultMetaData.Add(metaData);
								}
							}
						}
						else
						{
							seqnum = 1;
							if (metaDataType == "Date")
							{
								try
								{
									DateTime dateValue = DateTime.Parse(metaDataValue, DateTimeFormatInfo.InvariantInfo);
									metaDataValue = dateValue.ToString(DateTimeFormatInfo.InvariantInfo);
								}
								catch 
								{
								}
							}
							HNMetaData metaData = new HNMetaData(name, seqnum, metaDataType, metaDataValue);
							if (!defaultMetaData.Contains(metaData))
								defaultMetaData.Add(metaData);
						}
					}
				}
				catch (Exception e)
				{
					// Unlike the later steps, this failure is thrown; GetNextRequest catches it
					// and marks the request "Publication Error".
					throw new Exception(string.Format("Unexpected error occured while loading metadata filtering from schema '{0}' [{1}]", 
						Document.SchemaName.Value, e.Message));
				}
			} // foreach (HNMetaDataDefault metaDataDefault in Schema.MetaDataDefaults) 

			// Filterings of type ReaderNames feed the reader list; all others are looked up as
			// ordinary metadata, with duplicates skipped.
			List<HNMetaDataFiltering> stdMetaDatas = new List<HNMetaDataFiltering>();
			{
				ArrayList metaDatas = new ArrayList();
				foreach (HNMetaDataFiltering metaData in Schema.MetaDataFilterings) 
				{
					try
					{
						// build up standard metadata list
						if (metaData.Type == "ReaderNames")
						{
							if (!stdMetaDatas.Contains(metaData))
								stdMetaDatas.Add(metaData);
						}
						else
						{
							if (!metaDatas.Contains(metaData))
								metaDatas.Add(metaData);
						}
					}
					catch (Exception e)
					{
						string errorMessage = string.Format("Unexpected error occured while loading metadata filtering from schema '{0}' [{1}] [{2}]", 
							Document.SchemaName.Value, ToString(), e.Message);
						log.Error(errorMessage, e);
						ttlLog.Error(errorMessage, e);
						return false;
					}
				}

				StringCollection allPublicationReaders = new StringCollection();

				ArrayList xmlMetaDatas = new ArrayList();
				ArrayList xmlOutputNames = new ArrayList();

				try
				{
					// load records from the publication xml
					XmlDocument xmlPub = new XmlDocument();
					// The XML source held on the document is parsed here; a failure anywhere in
					// this block returns false.
					xmlPub.LoadXml(Document.XmlSource.Value);
				
					// set the namespace manager
					XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlPub.NameTable);
					nsmgr.AddNamespace("hn", "http://www.lorriria.com/dallemex");

					// Without a case-sensitive attribute, names match as written. With one, only
					// "true" keeps case; any other value lowercases input names before lookup.
					// Example: "false" with InputName "Author" looks for "author".
					XmlNode xmlPreferences = xmlPub.SelectSingleNode("soapmessage/@case-sensitive");
					bool matchCase = false;
					if (xmlPreferences == null) 
					{
						matchCase = true;
					} 
					else 
					{
						matchCase = (xmlPreferences.Value == "true" ? true : false);
					}

					// Optional requesttype and transformationtype attributes override the
					// request's fields only when present.
					xmlPreferences = xmlPub.SelectSingleNode("soapmessage/@requesttype");
					if (xmlPreferences != null) 
					{
						requestType = xmlPreferences.Value;
					}

					xmlPreferences = xmlPub.SelectSingleNode("soapmessage/@transformationtype");
					if (xmlPreferences != null) 
					{
						TransformationType = xmlPreferences.Value;
					}

					// The metadatalist node is queried by every lookup below, so a source without
					// it fails inside this try and returns false.
					XmlNode xmlMetaDataNode = xmlPub.SelectSingleNode("soapmessage/hn:metadatalist", nsmgr);

					// build up Schema's standard MetaData list
					foreach (HNMetaDataFiltering stdMetaData in stdMetaDatas) 
					{
						string xmlName = (matchCase == true ? stdMetaData.InputName : stdMetaData.InputName.ToLower());
						// The name is placed inside double quotes in the XPath predicate, and
						// every node with that name is returned.
						XmlNodeList xmlMetaDataNodeList = xmlMetaDataNode.SelectNodes("hn:metadata[@name=\"" + xmlName + "\"]", nsmgr);
						if (xmlMetaDataNodeList.Count > 0)
						{
							foreach (XmlNode xmlMetaDataNodeItem in xmlMetaDataNodeList) 
							{
								metaDataValue = xmlMetaDataNodeItem.InnerText;
								// Values are split on ';' only when PublishValuesCheck is set and
								// a separator is present; otherwise the whole trimmed text is one
								// reader.
								if (stdMetaData.PublishValuesCheck && metaDataValue.IndexOf(';') > -1) 
								{
									string[] metadataValueList = metaDataValue.Split(new char[] { ';' });
									foreach (string matadataItemValue in metadataValueList) 
									{
										string reader = matadataItemValue.Trim();
										if (reader != "")
										{
											if (!allPublicationReaders.Contains(reader))
												allPublicationReaders.Add(reader);
										}
									}
								} 
								else 
								{
									string reader = metaDataValue.Trim();
									if (!allPublicationReaders.Contains(reader))
										allPublicationReaders.Add(reader);
								}
							}
						}
					} // foreach (HNMetaDataFiltering stdMetaData in stdMetaDatas) 

					// Readers listed in publication_readers are added to those from the metadata,
					// skipping blanks and duplicates.
					XmlNode publicationReadersNode = xmlPub.SelectSingleNode("soapmessage/hn:publication_readers", nsmgr);
					if (publicationReadersNode.InnerText != "") 
					{
						string[] readerNames = publicationReadersNode.InnerText.Split(new char[] { ';' });
						foreach (string readerName in readerNames) 
						{
							string reader = readerName.Trim();
							if (reader != "")
							{																
								if (!allPublicationReaders.Contains(reader))
									allPublicationReaders.Add(reader);
							}
						}
					}

					// build up Schema's non-standard MetaData list
					foreach (HNMetaDataFiltering nonStdMetaData in metaDatas) 
					{
						string xmlName = (matchCase == true ? nonStdMetaData.InputName : nonStdMetaData.InputName.ToLower());
						XmlNodeList xmlMetaDataNodeList = xmlMetaDataNode.SelectNodes("hn:metadata[@name=\"" + xmlName + "\"]", nsmgr);
						if (xmlMetaDataNodeList.Count > 0)
						{
							// Several nodes under one name each supply their own seqnum attribute
							// and produce one HNMetaData apiece. Their values are joined into
							// GlobalMetaData with a leading ';'. Example: values a then b give
							// ";a;b".
							if (xmlMetaDataNodeList.Count > 1) 
							{
								string metaDataValueList = "";
								foreach (XmlNode xmlMetaDataNodeItem in xmlMetaDataNodeList) 
								{
									name = (nonStdMetaData.OutputName == "" ? nonStdMetaData.InputName : nonStdMetaData.OutputName);
									metaDataType = nonStdMetaData.Type;
									// A node without a seqnum attribute, or with one that is not a
									// 16-bit number, throws and makes the whole method return
									// false.
									seqnum = Convert.ToInt16(xmlMetaDataNodeItem.Attributes["seqnum"].Value);
									metaDataValue = xmlMetaDataNodeItem.InnerText;
									if (metaDataType == "Date")
									{
										try
										{
											DateTime dateValue = DateTime.Parse(metaDataValue, DateTimeFormatInfo.InvariantInfo);
											metaDataValue = dateValue.ToString(DateTimeFormatInfo.InvariantInfo);
										}
										catch 
										{
										}
									}
									HNMetaData metaData = new HNMetaData(name, seqnum, metaDataType, metaDataValue);
									xmlMetaDatas.Add(metaData);
									xmlOutputNames.Add(name);
									metaDataValueList = metaDataValueList + ';' + metaDataValue;
								}
								GlobalMetaData[nonStdMetaData.OutputName] = metaDataValueList;
							}
							else
							{
								// A single node may still hold several values, split on ';' when
								// PublishValuesCheck is set, with seqnum numbered by position as
								// in the defaults loop.
								XmlNode xmlMetaDataNodeItem = xmlMetaDataNodeList.Item(0);

								name = (nonStdMetaData.OutputName == "" ? nonStdMetaData.InputName : nonStdMetaData.OutputName);
								metaDataType = nonStdMetaData.Type;
								metaDataValue = xmlMetaDataNodeItem.InnerText;
								if (nonStdMetaData.PublishValuesCheck && metaDataValue.IndexOf(';') > -1) 
								{
									string[] metadataValueList = metaDataValue.Split(new char[] { ';' });
									for (seqnum = 1; seqnum <= metadataValueList.Length; seqnum++) 
									{
										metaDataValue = metadataValueList[seqnum - 1].Trim();
										if (metaDataValue != "")
										{
											if (metaDataType == "Date")
											{
												try
												{
													DateTime dateValue = DateTime.Parse(metaDataValue, DateTimeFormatInfo.InvariantInfo);
													metaDataValue = dateValue.ToString(DateTimeFormatInfo.InvariantInfo);
												}
												catch 
												{
												}
											}
											HNMetaData metaData = new HNMetaData(name, seqnum, metaDataType, metaDataValue);
											xmlMetaDatas.Add(metaData);
											xmlOutputNames.Add(name);
										}
									}
								} 
								else 
								{
									seqnum = 1;
									if (metaDataType == "Date")
									{
										try
										{
											DateTime dateValue = DateTime.Parse(metaDataValue, DateTimeFormatInfo.InvariantInfo);
											metaDataValue = dateValue.ToString(DateTimeFormatInfo.InvariantInfo);
										}
										catch 
										{
										}
									}
									HNMetaData metaData = new HNMetaData(name, seqnum, metaDataType, metaDataValue);
									xmlMetaDatas.Add(metaData);
									xmlOutputNames.Add(name);
								}
								GlobalMetaData[name] = metaDataValue;
							} // if (xmlMetaDataNodeList.Count > 1) 
						} // if (xmlMetaDataNodeList.Count > 0)
					} // foreach (HNMetaDataFiltering nonStdMetaData in metaDatas) 
				}
				catch (Exception e)
				{
					string errorMessage = string.Format("Unexpected error occured while accessing metadata from the xml source [{0}] [{1}]", 
						ToString(), e.Message);
					log.Error(errorMessage, e);
					ttlLog.Error(errorMessage, e);
					return false;
				}

				try
				{
					// Reader precedence: names from the XML source first, then schema defaults,
					// then the document's PUBLICATION_READERS column split on ';'. Only the first
					// non-empty source is used.
					if (allPublicationReaders.Count > 0)
					{
						// use the publication readers from xml source record preferentially
						for (int i = 0, j = allPublicationReaders.Count; i < j; i++)
							Readers.Add(allPublicationReaders[i]);
					} 
					else if (readers.Count > 0)
					{
						// then use the publication readers from the schema record
						for (int i = 0, j = readers.Count; i < j; i++)
							Readers.Add(readers[i]);

					}
					else if (!Document.PublicationReaders.IsNull) 
					{
						if (Document.PublicationReaders.Value.IndexOf(';') > -1) 
						{
							string[] readerNames = Document.PublicationReaders.Value.Split(new char[] { ';' });
							foreach (string readerName in readerNames) 
							{
								string reader = readerName.Trim();
								if (!Readers.Contains(reader))
									Readers.Add(reader);
							}
						} 
						else 
						{
							Readers.Add(Document.PublicationReaders.Value.Trim());
						}
					}
				}
				catch (Exception e)
				{
					string errorMessage = string.Format("Applying publication readers failed [{0}] [{1}]", 
						ToString(), e.Message);
					log.Error(errorMessage, e);
					ttlLog.Error(errorMessage, e);
					return false;
				}

				// System attribute names are excluded from publication metadata and topic
				// mappings; names are upper-cased before the comparison.
				StringCollection systemAttributes = new StringCollection();
				systemAttributes.Add("PUB_UNID");
				systemAttributes.Add("DOC_ID");
				systemAttributes.Add("EFFECTIVE");
				systemAttributes.Add("AUDIENCE");
				systemAttributes.Add("PUB_ID");
				systemAttributes.Add("PUB_CATEGORY");
				systemAttributes.Add("PUB_TITLE");
				systemAttributes.Add("DOCUMENT_TITLE");
				systemAttributes.Add("VERSION");
				systemAttributes.Add("FOLDER_PATH");
				systemAttributes.Add("LANGUAGE");
				systemAttributes.Add("COMMENT");
				systemAttributes.Add("LAST_MOD_DATE");
				systemAttributes.Add("LAST_MOD_BY");
				systemAttributes.Add("LAST_APPROVAL_DATE");
				systemAttributes.Add("LAST_APPROVER");
				systemAttributes.Add("URL_MASTERINDEX");
				systemAttributes.Add("URL_DMS");
				systemAttributes.Add("PUBLICATION_DATE");
				systemAttributes.Add("EFFECTIVE_DATE");
				systemAttributes.Add("EXPIRATION_DATE");
				systemAttributes.Add("DOC_TYPE");
				systemAttributes.Add("DISPLAY_VERSION");
				systemAttributes.Add("FOLDER_ID");
				systemAttributes.Add("NOTIFICATION_EMAIL_APP");
				systemAttributes.Add("NOTIFICATION_EMAIL_PROD");
				systemAttributes.Add("THPS_FORMAT");
				systemAttributes.Add("PUB_APPROVED");
				systemAttributes.Add("CUSTOM1");
				systemAttributes.Add("CUSTOM2");
				systemAttributes.Add("CUSTOM3");
				systemAttributes.Add("CUSTOM4");
				systemAttributes.Add("CUSTOM5");
				systemAttributes.Add("CUSTOM6");
				systemAttributes.Add("CUSTOM7");
				systemAttributes.Add("CUSTOM_DATE");

				try
				{
					// build up Schema's filtered MetaData records
					if (xmlMetaDatas.Count > 0) 
					{
						foreach (HNMetaData xmlMetaData in xmlMetaDatas) 
						{
							// Every non-system value from the XML is published, including several
							// entries for one name.
							if (!systemAttributes.Contains(xmlMetaData.Name.ToUpper()))
								PublicationMetaData.Add(xmlMetaData);
						}
					}

					if (defaultMetaData.Count > 0) 
					{
						foreach (HNMetaData xmlMetaData in defaultMetaData) 
						{
							// A schema default is published only when the XML supplied nothing
							// under that output name. Example: a default "Region" is dropped when
							// the XML has a "Region" value.
							if (!xmlOutputNames.Contains(xmlMetaData.Name) && !systemAttributes.Contains(xmlMetaData.Name.ToUpper()))
								PublicationMetaData.Add(xmlMetaData);
						}
					}
				}
				catch (Exception e)
				{
					string errorMessage = string.Format("Applying publication metadata failed [{0}] [{1}]", 
						ToString(), e.Message);
					log.Error(errorMessage, e);
					ttlLog.Error(errorMessage, e);
					return false;
				}

				try
				{
					// build up Schema's MetaData Mappings
					foreach (HNMetaDataMapping metaDataMapping in Schema.MetaDataMappings) 
					{
						// Mappings are kept only for fields that the XML did not fill and that are
						// not system attributes. A failure here is only a warning, and the method
						// still returns true.
						if (!xmlOutputNames.Contains(metaDataMapping.FieldName) && !systemAttributes.Contains(metaDataMapping.FieldName.ToUpper()))
							TopicMetaDataMapping.Add(metaDataMapping);
					}
				}
				catch (Exception e) 
				{
					string errorMessage = string.Format("Unexpected error occured while loading metadata mappings from schema '{0}' [{1}] [{2}]",
						Document.SchemaName.Value, ToString(), e.Message);
					log.Warn(errorMessage, e);
					ttlLog.Warn(errorMessage, e);
				}

				// Success !
				return true;
			}
		}
		#endregion

	}

}
