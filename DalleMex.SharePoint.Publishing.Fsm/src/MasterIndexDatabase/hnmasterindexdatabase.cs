/*
 * Reads and writes the MasterIndex publishing tables through one SqlCommand handed in by the
 * caller. MI_MAIN and MI_CUSTOM rows become HNMainEntry objects, MI_QUEUE rows become HNQueueEntry
 * objects and MI_DTPROFILES rows become HNProfileEntry objects. Each database method clears the
 * command's parameters, builds its SQL in the shared StringBuilder, binds the parameters that text
 * names and executes; on failure it rethrows with the last SQL text attached. Document reads query
 * MI_MAIN first and MI_CUSTOM second, closing each reader before the command is reused. Writes
 * span several statements, so whether they commit together depends on the caller's transaction.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Resources;
using System.Text;
using System.IO;
using DalleMex.Common;

namespace DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase
{
	/// <summary>
	/// Data access for the MasterIndex tables MI_MAIN, MI_CUSTOM, MI_QUEUE and MI_DTPROFILES. All
	/// methods share one SqlCommand and one StringBuilder, so an instance must not be used by two
	/// callers at once, and each method clears the parameters and rebuilds the SQL before it runs.
	/// </summary>
	public class HNMasterIndexDatabase
	{
		/// <summary>
		/// Category string passed to every HnLogger.Verbose call in this class, so the trace lines
		/// from main-entry inserts and updates, source clearing and queue inserts can be grouped.
		/// The read methods and the queue status methods write no trace at all, so their failures
		/// show up only through the wrapped exception they throw.
		/// </summary>
		private const string traceCategory = "HNMasterIndexDatabase";

		/// <summary>
		/// The caller supplies the command, and with it the connection and any transaction. This
		/// class never opens, commits or disposes it.
		/// </summary>
		internal SqlCommand sqlCommand;
		/// <summary>
		/// Each method keeps the last SQL text it built here, so the catch block can put the
		/// failing statement into the exception message.
		/// </summary>
		private StringBuilder sqlBuilder;
		/// <summary>
		/// Only DeletePendingQueueEntriesByPubId reads this log, and it calls it without a null
		/// check, so the property must be set before that method can fail.
		/// </summary>
		private HNSystemLog systemLog;

		/// <summary>
		/// Plain accessor pair with no validation. The log is not created here or in the
		/// constructor, so an instance built by the constructor alone has no log until a caller
		/// assigns one.
		/// </summary>
		public HNSystemLog SystemLog
		{
			get { return systemLog; }
			set { systemLog = value; }
		}

		/// <summary>
		/// Takes the command as it is, without checking it for null or inspecting its connection,
		/// and creates an empty builder. That empty builder matters on the first call: if a method
		/// fails before it builds any SQL, the wrapped message shows empty brackets instead of
		/// failing on a null builder. A null command surfaces only later, as a
		/// NullReferenceException wrapped by the first method's catch block.
		/// </summary>
		public HNMasterIndexDatabase(SqlCommand sqlCommand)
		{
			this.sqlCommand = sqlCommand;
			this.sqlBuilder = new StringBuilder();
		}

		/// <summary>
		/// Loads one document by DOC_ID from MI_MAIN and then adds its custom fields from
		/// MI_CUSTOM. Returns null when there is no MI_MAIN row. When the MI_CUSTOM row is missing,
		/// the entry is returned with its custom fields left unset. The three blob columns are read
		/// only when withBinaries is true.
		/// </summary>
		public HNMainEntry GetMainEntry(HNString docId, bool withBinaries)
		{
			try
			{
				// The entry is created from the caller's docId before any query runs, so DocId
				// always holds the argument and is never read back from MI_MAIN. When no row is
				// found, this object is simply dropped and null is returned.
				HNMainEntry hnMainEntry = new HNMainEntry(docId);
				SqlDataReader sqlDataReader = null;

				// Parameters are cleared first because the shared command may still hold
				// parameters from the previous call, and a duplicate name would make Add fail.
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				// The select list here holds 47 columns: PUB_ID at ordinal 0, VERSION at 6 and DMS
				// last at 46. DOC_ID is left out because the caller already supplied it. The reads
				// below depend on exactly this count and order.
				sqlBuilder.Append(" PUB_ID, FOLDER_ID, PUB_CATEGORY, PUB_TITLE, DOCUMENT_TITLE, DOC_TYPE, VERSION, DISPLAY_VERSION, FOLDER_PATH, LANGUAGE,");
				sqlBuilder.Append(" REQUEST_PRIORITY, REQUEST_PUBLICATION_DATE, REQUEST_EFFECTIVE_DATE, REQUEST_EXPIRATION_DATE, EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD, XML_SOURCE, SOURCE_FILENAME, REFERENCE_DMS, PUB_DATABASE_PROD, URL_TARGET_PROD,");
				sqlBuilder.Append(" TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS, XSLT, AUDIO_FORMAT, AUDIO_OPTIONS, FLASH_FORMAT, FLASH_OPTIONS, PDF_FORMAT, PDFA_FORMAT, PDF_OPTIONS, HTML_FORMAT, HTML_OPTIONS, SOURCE_FORMAT, SOURCE_OPTIONS,");
				sqlBuilder.Append(" SCHEMA_NAME, NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD, LAST_MOD_DATE, LAST_MOD_BY, LAST_APPROVAL_DATE, LAST_APPROVER, COMMENT, SEARCH_DATA, DMS");
				// The same withBinaries flag decides three things that must agree: whether the
				// blobs are in the select list, whether the reader streams, and whether the blob
				// ordinals are read. Changing one of these tests alone would desynchronize the
				// others.
				if (withBinaries == true)
				{
					// The blob columns must stay at the end of the select list. With
					// SequentialAccess, columns have to be read in increasing ordinal order, so a
					// blob placed earlier would break the reads that follow it.
					sqlBuilder.Append(", SOURCE, ADDITIONAL_FILE, PS");
				}
				// The WHERE clause uses only DOC_ID. Only the first row the reader returns is
				// used, so if several rows shared a DOC_ID the others would be ignored without
				// error.
				sqlBuilder.Append(" from MI_MAIN where DOC_ID = @DOC_ID");

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				// ToSql turns the HNString into the object the provider receives. The size of the
				// VarChar parameter is not set, so the provider derives it from the value each
				// time.
				sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

				// CommandText is replaced on the shared command, so whatever text the previous
				// call left there is gone from this point on.
				sqlCommand.CommandText = sqlBuilder.ToString();
				// SequentialAccess streams large blobs instead of buffering the whole row. It is
				// used only when the blobs are selected.
				sqlDataReader = (withBinaries == true ? sqlCommand.ExecuteReader(CommandBehavior.SequentialAccess) : sqlCommand.ExecuteReader());

				// No MI_MAIN row means null, which callers treat as not found rather than as an
				// error. The reader is closed before returning so that the shared command and its
				// connection can run the caller's next statement.
				if (sqlDataReader.Read() == false)
				{
					sqlDataReader.Close();
					return null;
				}

				// The ordinal j must match the order of the select list above exactly. Adding,
				// removing or reordering a column means changing both places.
				int j = 0;
				// Each HN wrapper constructor reads its value from the given ordinal of the
				// current row. Under SequentialAccess the reads must go strictly forward, and the
				// j++ pattern keeps them in increasing order as long as no line is moved.
				hnMainEntry.PubId = new HNString(sqlDataReader, j++);
				hnMainEntry.FolderId = new HNString(sqlDataReader, j++);
				hnMainEntry.PubCategory = new HNString(sqlDataReader, j++);
				hnMainEntry.PubTitle = new HNString(sqlDataReader, j++);
				hnMainEntry.DocumentTitle = new HNString(sqlDataReader, j++);
				hnMainEntry.DocType = new HNString(sqlDataReader, j++);
				// VERSION is wrapped as HNInt64, matching the BigInt type used whenever @VERSION
				// is bound in this class.
				hnMainEntry.Version = new HNInt64(sqlDataReader, j++);
				hnMainEntry.DisplayVersion = new HNString(sqlDataReader, j++);
				hnMainEntry.FolderPath = new HNString(sqlDataReader, j++);
				hnMainEntry.Language = new HNString(sqlDataReader, j++);
				// Flag columns such as REQUEST_PRIORITY, the EFFECTIVE pair and the FORMAT columns
				// are wrapped as HNBoolean, the counterpart of the Bit parameters used when the
				// same columns are written.
				hnMainEntry.RequestPriority = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.RequestPublicationDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.RequestEffectiveDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.RequestExpirationDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.EffectiveApp = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.EffectiveProd = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.StatusApp = new HNString(sqlDataReader, j++);
				hnMainEntry.StatusProd = new HNString(sqlDataReader, j++);
				hnMainEntry.XmlSource = new HNString(sqlDataReader, j++);
				hnMainEntry.SourceFileName = new HNString(sqlDataReader, j++);
				hnMainEntry.ReferenceDms = new HNString(sqlDataReader, j++);
				hnMainEntry.PubDatabaseProd = new HNString(sqlDataReader, j++);
				hnMainEntry.UrlTargetProd = new HNString(sqlDataReader, j++);
				hnMainEntry.TransformedFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.TransformedOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.Xslt = new HNString(sqlDataReader, j++);
				hnMainEntry.AudioFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.AudioOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.FlashFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.FlashOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.PdfFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.PdfAFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.PdfOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.HtmlFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.HtmlOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.SourceFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.SourceOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.SchemaName = new HNString(sqlDataReader, j++);
				hnMainEntry.NotificationEmailApp = new HNString(sqlDataReader, j++);
				hnMainEntry.NotificationEmailProd = new HNString(sqlDataReader, j++);
				// The LAST_MOD_DATE read here is the value that the pubId and version overload can
				// later take as its optional exact-match filter.
				hnMainEntry.LastModDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.LastModBy = new HNString(sqlDataReader, j++);
				hnMainEntry.LastApprovalDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.LastApprover = new HNString(sqlDataReader, j++);
				hnMainEntry.Comment = new HNString(sqlDataReader, j++);
				hnMainEntry.SearchData = new HNString(sqlDataReader, j++);
				hnMainEntry.Dms = new HNString(sqlDataReader, j++);

				// After DMS, j is 47, so the three blobs take ordinals 47, 48 and 49. When
				// withBinaries is false, these properties are not assigned here and keep whatever
				// the HNMainEntry constructor gave them.
				if (withBinaries == true)
				{
					hnMainEntry.Source = new HNBlob(sqlDataReader, j++);
					hnMainEntry.AdditionalFile = new HNBlob(sqlDataReader, j++);
					hnMainEntry.Ps = new HNBlob(sqlDataReader, j++);
				}

				// The reader has to be closed before the same command can run the MI_CUSTOM query
				// on this connection.
				sqlDataReader.Close();

				// Clear again so the second query starts without the earlier @DOC_ID parameter.
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				// Nine custom columns at ordinals 0 to 8, read in exactly this order below, with
				// INFOMAPPER_MENU_DATA last at ordinal 8.
				sqlBuilder.Append(" CUSTOM1, CUSTOM2, CUSTOM3, CUSTOM4, CUSTOM5, CUSTOM6, CUSTOM7, CUSTOM_DATE, INFOMAPPER_MENU_DATA");
				sqlBuilder.Append(" from MI_CUSTOM where DOC_ID = @DOC_ID");

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				// The same DocId is bound again because the Clear above removed the first binding.
				// A query that names @DOC_ID without a parameter for it would fail at execution.
				sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// The custom query never uses SequentialAccess, since none of its nine columns is
				// a blob.
				sqlDataReader = sqlCommand.ExecuteReader();

				if (sqlDataReader.Read() == false)
				{
					sqlDataReader.Close();
					return hnMainEntry;
				}

				j = 0;
				hnMainEntry.Custom1 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom2 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom3 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom4 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom5 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom6 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom7 = new HNString(sqlDataReader, j++);
				// CUSTOM_DATE at ordinal 7 is the only non-string custom field and is wrapped as
				// HNDateTime.
				hnMainEntry.CustomDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.InfoMapperMenuData = new HNString(sqlDataReader, j++);

				sqlDataReader.Close();

				// At this point both rows have been found and both readers are closed.
				return hnMainEntry;
			}
			catch (Exception x)
			{
				// Every failure is wrapped in a plain Exception that carries the last SQL text
				// built. The original error is kept as the inner exception.
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Looks up one document by publication id and version. When lastModDate is non-null it
		/// must also match exactly, which narrows the match to a single saved state. Returns null
		/// when nothing matches. When several rows match, only the first one the reader returns is
		/// used.
		/// </summary>
		public HNMainEntry GetMainEntry(HNString pubId, HNInt64 version, HNDateTime lastModDate, bool withBinaries)
		{
			try
			{
				SqlDataReader sqlDataReader = null;

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				// This list has 46 columns: DOC_ID at ordinal 0 and no PUB_ID or VERSION, because
				// both are known from the arguments. With blobs, they follow at ordinals 46, 47
				// and 48, one lower than in the DOC_ID overload.
				sqlBuilder.Append(" DOC_ID, FOLDER_ID, PUB_CATEGORY, PUB_TITLE, DOCUMENT_TITLE, DOC_TYPE, DISPLAY_VERSION, FOLDER_PATH, LANGUAGE,");
				sqlBuilder.Append(" REQUEST_PRIORITY, REQUEST_PUBLICATION_DATE, REQUEST_EFFECTIVE_DATE, REQUEST_EXPIRATION_DATE, EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD, XML_SOURCE, SOURCE_FILENAME, REFERENCE_DMS, PUB_DATABASE_PROD, URL_TARGET_PROD,");
				sqlBuilder.Append(" TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS, XSLT, AUDIO_FORMAT, AUDIO_OPTIONS, FLASH_FORMAT, FLASH_OPTIONS, PDF_FORMAT, PDFA_FORMAT, PDF_OPTIONS, HTML_FORMAT, HTML_OPTIONS, SOURCE_FORMAT, SOURCE_OPTIONS,");
				sqlBuilder.Append(" SCHEMA_NAME, NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD, LAST_MOD_DATE, LAST_MOD_BY, LAST_APPROVAL_DATE, LAST_APPROVER, COMMENT, SEARCH_DATA, DMS");
				if (withBinaries == true)
				{
					sqlBuilder.Append(", SOURCE, ADDITIONAL_FILE, PS");
				}
				// PUB_ID and VERSION are always in the condition. Only the date filter below is
				// optional, so a call with a null lastModDate matches every saved state of that
				// version.
				sqlBuilder.Append(" from MI_MAIN where PUB_ID = @PUB_ID and VERSION = @VERSION");
				// The LAST_MOD_DATE condition and its parameter are added under the same test. The
				// SQL text and the parameter list must stay in step.
				if (lastModDate.IsNull == false)
				{
					sqlBuilder.Append(" and LAST_MOD_DATE = @LAST_MOD_DATE");
				}

				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				// This passes the raw Value rather than ToSql(), unlike the other parameters. A
				// null value is therefore not turned into DBNull here.
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.Value;
				sqlCommand.Parameters.Add("@VERSION", System.Data.SqlDbType.BigInt);
				sqlCommand.Parameters["@VERSION"].Value = version.ToSql();
				if (lastModDate.IsNull == false)
				{
					sqlCommand.Parameters.Add("@LAST_MOD_DATE", System.Data.SqlDbType.DateTime);
					sqlCommand.Parameters["@LAST_MOD_DATE"].Value = lastModDate.ToSql();
				}

				sqlCommand.CommandText = sqlBuilder.ToString();
				// SequentialAccess is again used only when the blobs are selected. Without it the
				// whole row is buffered and ordinals could be read in any order, although the code
				// still reads them forward.
				sqlDataReader = (withBinaries == true ? sqlCommand.ExecuteReader(CommandBehavior.SequentialAccess) : sqlCommand.ExecuteReader());

				// A null return does not tell the caller whether the version is unknown or only
				// the LAST_MOD_DATE no longer matches. Both cases end here.
				if (sqlDataReader.Read() == false)
				{
					sqlDataReader.Close();
					return null;
				}

				// PUB_ID and VERSION are not selected in this query, so the arguments fill those
				// fields. The ordinals start with DOC_ID at 0.
				int j = 0;
				HNMainEntry hnMainEntry = new HNMainEntry(new HNString(sqlDataReader, j++));
				// PubId and Version are taken from the arguments as given, not from the row, so
				// the returned entry holds the caller's objects for these two fields.
				hnMainEntry.PubId = pubId;
				hnMainEntry.Version = version;
				hnMainEntry.FolderId = new HNString(sqlDataReader, j++);
				hnMainEntry.PubCategory = new HNString(sqlDataReader, j++);
				hnMainEntry.PubTitle = new HNString(sqlDataReader, j++);
				hnMainEntry.DocumentTitle = new HNString(sqlDataReader, j++);
				hnMainEntry.DocType = new HNString(sqlDataReader, j++);
				// DISPLAY_VERSION is read from the row even though VERSION is not, because the two
				// are separate columns.
				hnMainEntry.DisplayVersion = new HNString(sqlDataReader, j++);
				hnMainEntry.FolderPath = new HNString(sqlDataReader, j++);
				hnMainEntry.Language = new HNString(sqlDataReader, j++);
				hnMainEntry.RequestPriority = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.RequestPublicationDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.RequestEffectiveDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.RequestExpirationDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.EffectiveApp = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.EffectiveProd = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.StatusApp = new HNString(sqlDataReader, j++);
				hnMainEntry.StatusProd = new HNString(sqlDataReader, j++);
				hnMainEntry.XmlSource = new HNString(sqlDataReader, j++);
				hnMainEntry.SourceFileName = new HNString(sqlDataReader, j++);
				hnMainEntry.ReferenceDms = new HNString(sqlDataReader, j++);
				hnMainEntry.PubDatabaseProd = new HNString(sqlDataReader, j++);
				hnMainEntry.UrlTargetProd = new HNString(sqlDataReader, j++);
				hnMainEntry.TransformedFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.TransformedOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.Xslt = new HNString(sqlDataReader, j++);
				hnMainEntry.AudioFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.AudioOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.FlashFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.FlashOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.PdfFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.PdfAFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.PdfOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.HtmlFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.HtmlOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.SourceFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.SourceOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.SchemaName = new HNString(sqlDataReader, j++);
				hnMainEntry.NotificationEmailApp = new HNString(sqlDataReader, j++);
				hnMainEntry.NotificationEmailProd = new HNString(sqlDataReader, j++);
				hnMainEntry.LastModDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.LastModBy = new HNString(sqlDataReader, j++);
				hnMainEntry.LastApprovalDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.LastApprover = new HNString(sqlDataReader, j++);
				hnMainEntry.Comment = new HNString(sqlDataReader, j++);
				hnMainEntry.SearchData = new HNString(sqlDataReader, j++);
				hnMainEntry.Dms = new HNString(sqlDataReader, j++);

				// After DMS at ordinal 45, j is 46 here, so SOURCE, ADDITIONAL_FILE and PS come
				// from 46, 47 and 48.
				if (withBinaries == true)
				{
					hnMainEntry.Source = new HNBlob(sqlDataReader, j++);
					hnMainEntry.AdditionalFile = new HNBlob(sqlDataReader, j++);
					hnMainEntry.Ps = new HNBlob(sqlDataReader, j++);
				}

				sqlDataReader.Close();

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				sqlBuilder.Append(" CUSTOM1, CUSTOM2, CUSTOM3, CUSTOM4, CUSTOM5, CUSTOM6, CUSTOM7, CUSTOM_DATE, INFOMAPPER_MENU_DATA");
				sqlBuilder.Append(" from MI_CUSTOM where DOC_ID = @DOC_ID");

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				// DocId here was read from ordinal 0 of the MI_MAIN row, so the custom row is
				// looked up by the document actually found, not by a caller value.
				sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlDataReader = sqlCommand.ExecuteReader();

				if (sqlDataReader.Read() == false)
				{
					sqlDataReader.Close();
					return hnMainEntry;
				}

				j = 0;
				hnMainEntry.Custom1 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom2 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom3 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom4 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom5 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom6 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom7 = new HNString(sqlDataReader, j++);
				hnMainEntry.CustomDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.InfoMapperMenuData = new HNString(sqlDataReader, j++);

				sqlDataReader.Close();

				return hnMainEntry;
			}
			catch (Exception x)
			{
				// Callers receive a plain Exception whatever failed. To tell a SqlException from,
				// say, a cast error in an HN wrapper, they must inspect InnerException.
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Returns the MI_MAIN row for pubId with the most recent LAST_MOD_DATE, or null when there
		/// is none. If two rows share the same latest date, which one is returned is not defined.
		/// </summary>
		public HNMainEntry GetLatestMainEntry(HNString pubId, bool withBinaries)
		{
			try
			{
				SqlDataReader sqlDataReader = null;

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// "top 1" together with "order by LAST_MOD_DATE desc" picks the newest row. The
				// order is by date, not by VERSION.
				sqlBuilder.Append("select top 1");
				// This list has 47 columns because VERSION, not known in advance, must be read
				// from the chosen row. PUB_ID alone is omitted. The blobs, when selected, follow
				// at 47, 48 and 49.
				sqlBuilder.Append(" DOC_ID, VERSION, FOLDER_ID, PUB_CATEGORY, PUB_TITLE, DOCUMENT_TITLE, DOC_TYPE, DISPLAY_VERSION, FOLDER_PATH, LANGUAGE,");
				sqlBuilder.Append(" REQUEST_PRIORITY, REQUEST_PUBLICATION_DATE, REQUEST_EFFECTIVE_DATE, REQUEST_EXPIRATION_DATE, EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD, XML_SOURCE, SOURCE_FILENAME, REFERENCE_DMS, PUB_DATABASE_PROD, URL_TARGET_PROD,");
				sqlBuilder.Append(" TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS, XSLT, AUDIO_FORMAT, AUDIO_OPTIONS, FLASH_FORMAT, FLASH_OPTIONS, PDF_FORMAT, PDFA_FORMAT, PDF_OPTIONS, HTML_FORMAT, HTML_OPTIONS, SOURCE_FORMAT, SOURCE_OPTIONS,");
				sqlBuilder.Append(" SCHEMA_NAME, NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD, LAST_MOD_DATE, LAST_MOD_BY, LAST_APPROVAL_DATE, LAST_APPROVER, COMMENT, SEARCH_DATA, DMS");
				if (withBinaries == true)
				{
					sqlBuilder.Append(", SOURCE, ADDITIONAL_FILE, PS");
				}
				// In a descending sort SQL Server places NULL LAST_MOD_DATE values last, so an
				// undated row is picked only when the publication has no dated row. Example: rows
				// dated day 3, day 5 and NULL return the day 5 row.
				sqlBuilder.Append(" from MI_MAIN where PUB_ID = @PUB_ID order by LAST_MOD_DATE desc");

				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				// @PUB_ID takes pubId.Value directly here as well, not ToSql(), in the same way as
				// the version lookup.
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.Value;

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlDataReader = (withBinaries == true ? sqlCommand.ExecuteReader(CommandBehavior.SequentialAccess) : sqlCommand.ExecuteReader());

				// Returns null only when the publication has no MI_MAIN row at all. Any single
				// row, whatever its version, is enough to return an entry.
				if (sqlDataReader.Read() == false)
				{
					sqlDataReader.Close();
					return null;
				}

				int j = 0;
				// VERSION is selected here as column 1 and read right after DOC_ID. This differs
				// from the other select lists, so its ordinal must stay at 1.
				HNMainEntry hnMainEntry = new HNMainEntry(new HNString(sqlDataReader, j++));
				hnMainEntry.PubId = pubId;
				// Version is read from ordinal 1 of the row, whereas the version lookup copies it
				// from its argument. The other fields follow from ordinal 2.
				hnMainEntry.Version = new HNInt64(sqlDataReader, j++);
				hnMainEntry.FolderId = new HNString(sqlDataReader, j++);
				hnMainEntry.PubCategory = new HNString(sqlDataReader, j++);
				hnMainEntry.PubTitle = new HNString(sqlDataReader, j++);
				hnMainEntry.DocumentTitle = new HNString(sqlDataReader, j++);
				hnMainEntry.DocType = new HNString(sqlDataReader, j++);
				hnMainEntry.DisplayVersion = new HNString(sqlDataReader, j++);
				hnMainEntry.FolderPath = new HNString(sqlDataReader, j++);
				hnMainEntry.Language = new HNString(sqlDataReader, j++);
				hnMainEntry.RequestPriority = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.RequestPublicationDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.RequestEffectiveDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.RequestExpirationDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.EffectiveApp = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.EffectiveProd = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.StatusApp = new HNString(sqlDataReader, j++);
				hnMainEntry.StatusProd = new HNString(sqlDataReader, j++);
				hnMainEntry.XmlSource = new HNString(sqlDataReader, j++);
				hnMainEntry.SourceFileName = new HNString(sqlDataReader, j++);
				hnMainEntry.ReferenceDms = new HNString(sqlDataReader, j++);
				hnMainEntry.PubDatabaseProd = new HNString(sqlDataReader, j++);
				hnMainEntry.UrlTargetProd = new HNString(sqlDataReader, j++);
				hnMainEntry.TransformedFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.TransformedOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.Xslt = new HNString(sqlDataReader, j++);
				hnMainEntry.AudioFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.AudioOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.FlashFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.FlashOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.PdfFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.PdfAFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.PdfOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.HtmlFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.HtmlOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.SourceFormat = new HNBoolean(sqlDataReader, j++);
				hnMainEntry.SourceOptions = new HNString(sqlDataReader, j++);
				hnMainEntry.SchemaName = new HNString(sqlDataReader, j++);
				hnMainEntry.NotificationEmailApp = new HNString(sqlDataReader, j++);
				hnMainEntry.NotificationEmailProd = new HNString(sqlDataReader, j++);
				hnMainEntry.LastModDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.LastModBy = new HNString(sqlDataReader, j++);
				hnMainEntry.LastApprovalDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.LastApprover = new HNString(sqlDataReader, j++);
				hnMainEntry.Comment = new HNString(sqlDataReader, j++);
				hnMainEntry.SearchData = new HNString(sqlDataReader, j++);
				hnMainEntry.Dms = new HNString(sqlDataReader, j++);

				if (withBinaries == true)
				{
					hnMainEntry.Source = new HNBlob(sqlDataReader, j++);
					hnMainEntry.AdditionalFile = new HNBlob(sqlDataReader, j++);
					hnMainEntry.Ps = new HNBlob(sqlDataReader, j++);
				}

				sqlDataReader.Close();

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				sqlBuilder.Append(" CUSTOM1, CUSTOM2, CUSTOM3, CUSTOM4, CUSTOM5, CUSTOM6, CUSTOM7, CUSTOM_DATE, INFOMAPPER_MENU_DATA");
				sqlBuilder.Append(" from MI_CUSTOM where DOC_ID = @DOC_ID");

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				// As in the other overloads, the custom lookup uses the DOC_ID of the row that won
				// the date ordering.
				sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlDataReader = sqlCommand.ExecuteReader();

				if (sqlDataReader.Read() == false)
				{
					sqlDataReader.Close();
					return hnMainEntry;
				}

				j = 0;
				hnMainEntry.Custom1 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom2 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom3 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom4 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom5 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom6 = new HNString(sqlDataReader, j++);
				hnMainEntry.Custom7 = new HNString(sqlDataReader, j++);
				hnMainEntry.CustomDate = new HNDateTime(sqlDataReader, j++);
				hnMainEntry.InfoMapperMenuData = new HNString(sqlDataReader, j++);

				sqlDataReader.Close();

				return hnMainEntry;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Returns every version of a publication, highest VERSION first. Each filter argument that
		/// is null, or whose IsNull is set, is left out of the WHERE clause. After that, custom
		/// fields are loaded with one extra query per entry.
		/// </summary>
		public HNMainEntryCollection GetMainEntriesByPubId(HNString pubId, bool withBinaries, HNString statusApp, HNBoolean effectiveApp, HNString statusProd, HNBoolean effectiveProd)
		{
			try
			{
				// The collection is created first and returned even when no row matches, so
				// callers get an empty collection and never null.
				HNMainEntryCollection hnMainEntryCollection = new HNMainEntryCollection();

				HNMainEntry hnMainEntry;
				SqlDataReader sqlDataReader = null;

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				// DOC_ID sits at ordinal 0 and VERSION at ordinal 6 in this 47-column list. PUB_ID
				// is left out because every row shares the argument.
				sqlBuilder.Append(" DOC_ID, FOLDER_ID, PUB_CATEGORY, PUB_TITLE, DOCUMENT_TITLE, DOC_TYPE, VERSION, DISPLAY_VERSION, FOLDER_PATH, LANGUAGE,");
				sqlBuilder.Append(" REQUEST_PRIORITY, REQUEST_PUBLICATION_DATE, REQUEST_EFFECTIVE_DATE, REQUEST_EXPIRATION_DATE, EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD, XML_SOURCE, SOURCE_FILENAME, REFERENCE_DMS, PUB_DATABASE_PROD, URL_TARGET_PROD,");
				sqlBuilder.Append(" TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS, XSLT, AUDIO_FORMAT, AUDIO_OPTIONS, FLASH_FORMAT, FLASH_OPTIONS, PDF_FORMAT, PDFA_FORMAT, PDF_OPTIONS, HTML_FORMAT, HTML_OPTIONS, SOURCE_FORMAT, SOURCE_OPTIONS,");
				sqlBuilder.Append(" SCHEMA_NAME, NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD, LAST_MOD_DATE, LAST_MOD_BY, LAST_APPROVAL_DATE, LAST_APPROVER, COMMENT, SEARCH_DATA, DMS");
				if (withBinaries == true)
				{
					sqlBuilder.Append(", SOURCE, ADDITIONAL_FILE, PS");
				}
				// Each optional condition ends with " and". The mandatory PUB_ID condition closes
				// the clause, so the text stays valid even when no filter is given.
				sqlBuilder.Append(" from MI_MAIN where");
				// Example: with statusApp set and the other three filters null or IsNull, the
				// clause reads " where STATUS_APP = @STATUS_APP and PUB_ID = @PUB_ID order by
				// VERSION desc". A filter object that exists but reports IsNull is treated the
				// same as a null reference.
				if ((statusApp != null) && (statusApp.IsNull == false))
				{
					sqlBuilder.Append(" STATUS_APP = @STATUS_APP and");
				}
				if ((effectiveApp != null) && (effectiveApp.IsNull == false))
				{
					sqlBuilder.Append(" EFFECTIVE_APP = @EFFECTIVE_APP and");
				}
				if ((statusProd != null) && (statusProd.IsNull == false))
				{
					sqlBuilder.Append(" STATUS_PROD = @STATUS_PROD and");
				}
				if ((effectiveProd != null) && (effectiveProd.IsNull == false))
				{
					sqlBuilder.Append(" EFFECTIVE_PROD = @EFFECTIVE_PROD and");
				}
				sqlBuilder.Append(" PUB_ID = @PUB_ID");
				// VERSION desc returns the highest number first. Example: versions 1, 3 and 2 come
				// back as 3, 2, 1. Rows with equal VERSION have no defined order among themselves.
				sqlBuilder.Append(" order by VERSION desc");

				// Parameters are added only for the conditions that were written. A parameter
				// without its condition, or a condition without its parameter, would fail or
				// mismatch.
				if ((statusApp != null) && (statusApp.IsNull == false))
				{
					sqlCommand.Parameters.Add("@STATUS_APP", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@STATUS_APP"].Value = statusApp.ToSql();
				}
				if ((effectiveApp != null) && (effectiveApp.IsNull == false))
				{
					sqlCommand.Parameters.Add("@EFFECTIVE_APP", System.Data.SqlDbType.Bit);
					sqlCommand.Parameters["@EFFECTIVE_APP"].Value = effectiveApp.ToSql();
				}
				if ((statusProd != null) && (statusProd.IsNull == false))
				{
					sqlCommand.Parameters.Add("@STATUS_PROD", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@STATUS_PROD"].Value = statusProd.ToSql();
				}
				if ((effectiveProd != null) && (effectiveProd.IsNull == false))
				{
					sqlCommand.Parameters.Add("@EFFECTIVE_PROD", System.Data.SqlDbType.Bit);
					sqlCommand.Parameters["@EFFECTIVE_PROD"].Value = effectiveProd.ToSql();
				}
				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				// Unlike the single-entry lookups by pub id, this binding goes through ToSql().
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// This reader is opened without SequentialAccess even when blobs are selected, so
				// each row is buffered before its columns are read.
				sqlDataReader = sqlCommand.ExecuteReader();

				// Every matching row becomes one entry here while the reader stays open. No
				// MI_CUSTOM access is possible until the loop ends, because the command is busy
				// with this reader.
				while (sqlDataReader.Read())
				{
					int i = 0;

					hnMainEntry = new HNMainEntry(new HNString(sqlDataReader, i++));
					// PUB_ID is not selected. The argument fills it, and DOC_ID occupies ordinal
					// 0.
					hnMainEntry.PubId = pubId;
					hnMainEntry.FolderId = new HNString(sqlDataReader, i++);
					hnMainEntry.PubCategory = new HNString(sqlDataReader, i++);
					hnMainEntry.PubTitle = new HNString(sqlDataReader, i++);
					hnMainEntry.DocumentTitle = new HNString(sqlDataReader, i++);
					hnMainEntry.DocType = new HNString(sqlDataReader, i++);
					// VERSION is read at ordinal 6 in this list, right after DOC_TYPE.
					hnMainEntry.Version = new HNInt64(sqlDataReader, i++);
					hnMainEntry.DisplayVersion = new HNString(sqlDataReader, i++);
					hnMainEntry.FolderPath = new HNString(sqlDataReader, i++);
					hnMainEntry.Language = new HNString(sqlDataReader, i++);
					hnMainEntry.RequestPriority = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.RequestPublicationDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.RequestEffectiveDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.RequestExpirationDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.EffectiveApp = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.EffectiveProd = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.StatusApp = new HNString(sqlDataReader, i++);
					hnMainEntry.StatusProd = new HNString(sqlDataReader, i++);
					hnMainEntry.XmlSource = new HNString(sqlDataReader, i++);
					hnMainEntry.SourceFileName = new HNString(sqlDataReader, i++);
					hnMainEntry.ReferenceDms = new HNString(sqlDataReader, i++);
					hnMainEntry.PubDatabaseProd = new HNString(sqlDataReader, i++);
					hnMainEntry.UrlTargetProd = new HNString(sqlDataReader, i++);
					hnMainEntry.TransformedFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.TransformedOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.Xslt = new HNString(sqlDataReader, i++);
					hnMainEntry.AudioFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.AudioOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.FlashFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.FlashOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.PdfFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.PdfAFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.PdfOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.HtmlFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.HtmlOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.SourceFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.SourceOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.SchemaName = new HNString(sqlDataReader, i++);
					hnMainEntry.NotificationEmailApp = new HNString(sqlDataReader, i++);
					hnMainEntry.NotificationEmailProd = new HNString(sqlDataReader, i++);
					hnMainEntry.LastModDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.LastModBy = new HNString(sqlDataReader, i++);
					hnMainEntry.LastApprovalDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.LastApprover = new HNString(sqlDataReader, i++);
					hnMainEntry.Comment = new HNString(sqlDataReader, i++);
					hnMainEntry.SearchData = new HNString(sqlDataReader, i++);
					hnMainEntry.Dms = new HNString(sqlDataReader, i++);

					// i is 47 after DMS, so the blobs are read from ordinals 47, 48 and 49 of each
					// row.
					if (withBinaries == true)
					{
						hnMainEntry.Source = new HNBlob(sqlDataReader, i++);
						hnMainEntry.AdditionalFile = new HNBlob(sqlDataReader, i++);
						hnMainEntry.Ps = new HNBlob(sqlDataReader, i++);
					}

					// Entries are collected first and custom fields read afterwards, because the
					// main reader must be closed before the command can run another query.
					hnMainEntryCollection.Add(hnMainEntry);
				}

				sqlDataReader.Close();

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				sqlBuilder.Append(" CUSTOM1, CUSTOM2, CUSTOM3, CUSTOM4, CUSTOM5, CUSTOM6, CUSTOM7, CUSTOM_DATE, INFOMAPPER_MENU_DATA");
				sqlBuilder.Append(" from MI_CUSTOM where DOC_ID = @DOC_ID");

				// The command text and the @DOC_ID parameter are prepared once, and only the value
				// changes per entry. N entries therefore cost N extra round trips.
				sqlCommand.CommandText = sqlBuilder.ToString();
				// The parameter is added once, before the loop, and each pass only replaces its
				// Value. The command text set just above stays the same for all passes.
				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);

				// n is taken once from Count. The loop only modifies entries already in the
				// collection and never adds or removes one, so the bound stays valid.
				for (int i = 0, n = hnMainEntryCollection.Count; i < n; i++)
				{
					hnMainEntry = hnMainEntryCollection[i];
					sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

					// Each pass opens its own reader and closes it at the end of the pass, which
					// frees the command before the next DocId is bound.
					sqlDataReader = sqlCommand.ExecuteReader();
					// An entry with no MI_CUSTOM row keeps its custom fields unset. This is not an
					// error.
					if (sqlDataReader.Read())
					{
						int j = 0;
						hnMainEntry.Custom1 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom2 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom3 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom4 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom5 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom6 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom7 = new HNString(sqlDataReader, j++);
						hnMainEntry.CustomDate = new HNDateTime(sqlDataReader, j++);
						hnMainEntry.InfoMapperMenuData = new HNString(sqlDataReader, j++);
					}
					sqlDataReader.Close();
				}

				return hnMainEntryCollection;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// The same as GetMainEntriesByPubId, but it selects by FOLDER_ID and orders by PUB_ID and
		/// then by VERSION descending within each publication.
		/// </summary>
		public HNMainEntryCollection GetMainEntriesByFolderId(HNString folderId, bool withBinaries, HNString statusApp, HNBoolean effectiveApp, HNString statusProd, HNBoolean effectiveProd)
		{
			try
			{
				HNMainEntryCollection hnMainEntryCollection = new HNMainEntryCollection();

				HNMainEntry hnMainEntry;
				SqlDataReader sqlDataReader = null;

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				// This 47-column list has PUB_ID where the by-pub query has FOLDER_ID, since the
				// folder is now the known value and each row may belong to a different
				// publication.
				sqlBuilder.Append(" DOC_ID, PUB_ID, PUB_CATEGORY, PUB_TITLE, DOCUMENT_TITLE, DOC_TYPE, VERSION, DISPLAY_VERSION, FOLDER_PATH, LANGUAGE,");
				sqlBuilder.Append(" REQUEST_PRIORITY, REQUEST_PUBLICATION_DATE, REQUEST_EFFECTIVE_DATE, REQUEST_EXPIRATION_DATE, EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD, XML_SOURCE, SOURCE_FILENAME, REFERENCE_DMS, PUB_DATABASE_PROD, URL_TARGET_PROD,");
				sqlBuilder.Append(" TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS, XSLT, AUDIO_FORMAT, AUDIO_OPTIONS, FLASH_FORMAT, FLASH_OPTIONS, PDF_FORMAT, PDFA_FORMAT, PDF_OPTIONS, HTML_FORMAT, HTML_OPTIONS, SOURCE_FORMAT, SOURCE_OPTIONS,");
				sqlBuilder.Append(" SCHEMA_NAME, NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD, LAST_MOD_DATE, LAST_MOD_BY, LAST_APPROVAL_DATE, LAST_APPROVER, COMMENT, SEARCH_DATA, DMS");
				if (withBinaries == true)
				{
					sqlBuilder.Append(", SOURCE, ADDITIONAL_FILE, PS");
				}
				sqlBuilder.Append(" from MI_MAIN where");
				if ((statusApp != null) && (statusApp.IsNull == false))
				{
					sqlBuilder.Append(" STATUS_APP = @STATUS_APP and");
				}
				if ((effectiveApp != null) && (effectiveApp.IsNull == false))
				{
					sqlBuilder.Append(" EFFECTIVE_APP = @EFFECTIVE_APP and");
				}
				if ((statusProd != null) && (statusProd.IsNull == false))
				{
					sqlBuilder.Append(" STATUS_PROD = @STATUS_PROD and");
				}
				if ((effectiveProd != null) && (effectiveProd.IsNull == false))
				{
					sqlBuilder.Append(" EFFECTIVE_PROD = @EFFECTIVE_PROD and");
				}
				sqlBuilder.Append(" FOLDER_ID = @FOLDER_ID");
				// Example: rows for publication B version 2, A version 1 and A version 3 come back
				// as A 3, A 1, B 2, because PUB_ID sorts ascending before VERSION sorts
				// descending.
				sqlBuilder.Append(" order by PUB_ID, VERSION desc");

				if ((statusApp != null) && (statusApp.IsNull == false))
				{
					sqlCommand.Parameters.Add("@STATUS_APP", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@STATUS_APP"].Value = statusApp.ToSql();
				}
				if ((effectiveApp != null) && (effectiveApp.IsNull == false))
				{
					sqlCommand.Parameters.Add("@EFFECTIVE_APP", System.Data.SqlDbType.Bit);
					sqlCommand.Parameters["@EFFECTIVE_APP"].Value = effectiveApp.ToSql();
				}
				if ((statusProd != null) && (statusProd.IsNull == false))
				{
					sqlCommand.Parameters.Add("@STATUS_PROD", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@STATUS_PROD"].Value = statusProd.ToSql();
				}
				if ((effectiveProd != null) && (effectiveProd.IsNull == false))
				{
					sqlCommand.Parameters.Add("@EFFECTIVE_PROD", System.Data.SqlDbType.Bit);
					sqlCommand.Parameters["@EFFECTIVE_PROD"].Value = effectiveProd.ToSql();
				}
				sqlCommand.Parameters.Add("@FOLDER_ID", System.Data.SqlDbType.VarChar);
				// FOLDER_ID is the only mandatory condition. The four optional filters build their
				// text and parameters exactly as in the by-pub query.
				sqlCommand.Parameters["@FOLDER_ID"].Value = folderId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlDataReader = sqlCommand.ExecuteReader();

				while (sqlDataReader.Read())
				{
					int i = 0;

					// Here PUB_ID is selected at ordinal 1 and FOLDER_ID comes from the argument.
					// This is the reverse of the by-pub query, so the ordinals differ from it.
					hnMainEntry = new HNMainEntry(new HNString(sqlDataReader, i++));
					hnMainEntry.PubId = new HNString(sqlDataReader, i++);
					// The folderId argument is assigned to every entry's FolderId instead of a
					// value read from the row.
					hnMainEntry.FolderId = folderId;
					hnMainEntry.PubCategory = new HNString(sqlDataReader, i++);
					hnMainEntry.PubTitle = new HNString(sqlDataReader, i++);
					hnMainEntry.DocumentTitle = new HNString(sqlDataReader, i++);
					hnMainEntry.DocType = new HNString(sqlDataReader, i++);
					hnMainEntry.Version = new HNInt64(sqlDataReader, i++);
					hnMainEntry.DisplayVersion = new HNString(sqlDataReader, i++);
					hnMainEntry.FolderPath = new HNString(sqlDataReader, i++);
					hnMainEntry.Language = new HNString(sqlDataReader, i++);
					hnMainEntry.RequestPriority = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.RequestPublicationDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.RequestEffectiveDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.RequestExpirationDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.EffectiveApp = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.EffectiveProd = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.StatusApp = new HNString(sqlDataReader, i++);
					hnMainEntry.StatusProd = new HNString(sqlDataReader, i++);
					hnMainEntry.XmlSource = new HNString(sqlDataReader, i++);
					hnMainEntry.SourceFileName = new HNString(sqlDataReader, i++);
					hnMainEntry.ReferenceDms = new HNString(sqlDataReader, i++);
					hnMainEntry.PubDatabaseProd = new HNString(sqlDataReader, i++);
					hnMainEntry.UrlTargetProd = new HNString(sqlDataReader, i++);
					hnMainEntry.TransformedFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.TransformedOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.Xslt = new HNString(sqlDataReader, i++);
					hnMainEntry.AudioFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.AudioOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.FlashFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.FlashOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.PdfFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.PdfAFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.PdfOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.HtmlFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.HtmlOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.SourceFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.SourceOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.SchemaName = new HNString(sqlDataReader, i++);
					hnMainEntry.NotificationEmailApp = new HNString(sqlDataReader, i++);
					hnMainEntry.NotificationEmailProd = new HNString(sqlDataReader, i++);
					hnMainEntry.LastModDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.LastModBy = new HNString(sqlDataReader, i++);
					hnMainEntry.LastApprovalDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.LastApprover = new HNString(sqlDataReader, i++);
					hnMainEntry.Comment = new HNString(sqlDataReader, i++);
					hnMainEntry.SearchData = new HNString(sqlDataReader, i++);
					hnMainEntry.Dms = new HNString(sqlDataReader, i++);

					if (withBinaries == true)
					{
						// i is 47 here, so the blobs are again read from ordinals 47 to 49.
						hnMainEntry.Source = new HNBlob(sqlDataReader, i++);
						hnMainEntry.AdditionalFile = new HNBlob(sqlDataReader, i++);
						hnMainEntry.Ps = new HNBlob(sqlDataReader, i++);
					}

					hnMainEntryCollection.Add(hnMainEntry);
				}

				sqlDataReader.Close();

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				sqlBuilder.Append(" CUSTOM1, CUSTOM2, CUSTOM3, CUSTOM4, CUSTOM5, CUSTOM6, CUSTOM7, CUSTOM_DATE, INFOMAPPER_MENU_DATA");
				sqlBuilder.Append(" from MI_CUSTOM where DOC_ID = @DOC_ID");

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);

				for (int i = 0, n = hnMainEntryCollection.Count; i < n; i++)
				{
					hnMainEntry = hnMainEntryCollection[i];
					// Each entry's own DocId is bound, so entries from different publications in
					// the folder each get their own custom row.
					sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

					sqlDataReader = sqlCommand.ExecuteReader();
					if (sqlDataReader.Read())
					{
						int j = 0;
						hnMainEntry.Custom1 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom2 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom3 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom4 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom5 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom6 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom7 = new HNString(sqlDataReader, j++);
						hnMainEntry.CustomDate = new HNDateTime(sqlDataReader, j++);
						hnMainEntry.InfoMapperMenuData = new HNString(sqlDataReader, j++);
					}
					sqlDataReader.Close();
				}

				return hnMainEntryCollection;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Returns the versions of pubId whose REQUEST_EXPIRATION_DATE still lies in the future on
		/// the database server clock, earliest expiry first. When maxSize is positive the result is
		/// capped at that many rows, and zero or a negative value means no cap. The caller may also
		/// restrict the result to STATUS_PROD 'Published'.
		/// </summary>
		public HNMainEntryCollection GetRetainingMainEntries(HNString pubId, bool withBinaries, int maxSize, bool getOnlyPublishedInProduction)
		{
			try
			{
				HNMainEntryCollection hnMainEntryCollection = new HNMainEntryCollection();

				HNMainEntry hnMainEntry;
				SqlDataReader sqlDataReader = null;

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				// Example: maxSize 5 produces "select top 5 DOC_ID, ...", while maxSize 0 or -3
				// produces "select DOC_ID, ..." and returns every retaining version.
				if (maxSize > 0)
				{
					// maxSize is an int and is appended as digits. It is the only value placed
					// into the SQL text directly instead of as a parameter.
					sqlBuilder.Append(" top ").Append(maxSize);
				}
				// This is the same 47-column list as the by-pub query, with DOC_ID at 0 and
				// VERSION at 6, so the ordinal reads below match that method's.
				sqlBuilder.Append(" DOC_ID, FOLDER_ID, PUB_CATEGORY, PUB_TITLE, DOCUMENT_TITLE, DOC_TYPE, VERSION, DISPLAY_VERSION, FOLDER_PATH, LANGUAGE,");
				sqlBuilder.Append(" REQUEST_PRIORITY, REQUEST_PUBLICATION_DATE, REQUEST_EFFECTIVE_DATE, REQUEST_EXPIRATION_DATE, EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD, XML_SOURCE, SOURCE_FILENAME, REFERENCE_DMS, PUB_DATABASE_PROD, URL_TARGET_PROD,");
				sqlBuilder.Append(" TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS, XSLT, AUDIO_FORMAT, AUDIO_OPTIONS, FLASH_FORMAT, FLASH_OPTIONS, PDF_FORMAT, PDFA_FORMAT, PDF_OPTIONS, HTML_FORMAT, HTML_OPTIONS, SOURCE_FORMAT, SOURCE_OPTIONS,");
				sqlBuilder.Append(" SCHEMA_NAME, NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD, LAST_MOD_DATE, LAST_MOD_BY, LAST_APPROVAL_DATE, LAST_APPROVER, COMMENT, SEARCH_DATA, DMS");
				if (withBinaries == true)
				{
					sqlBuilder.Append(", SOURCE, ADDITIONAL_FILE, PS");
				}
				sqlBuilder.Append(" from MI_MAIN where");
				// getdate() is evaluated on the database server, so expiry is judged by the server
				// clock and not the application clock. Rows whose expiration date is NULL fail the
				// comparison and are never returned.
				sqlBuilder.Append(" getdate() < REQUEST_EXPIRATION_DATE and");
				// PUB_ID is bound as a parameter. The expiration test before it involves no
				// parameter at all.
				sqlBuilder.Append(" PUB_ID = @PUB_ID");
				if (getOnlyPublishedInProduction == true)
				{
					// 'Published' is a literal in the SQL text, not an HNStatus value. STATUS_PROD
					// must hold this exact text for a row to pass.
					sqlBuilder.Append(" and STATUS_PROD = 'Published'");
				}
				// Ascending order together with top N keeps the N versions that expire soonest.
				// Example: expiry dates 10, 20 and 30 days ahead with maxSize 2 give the 10-day
				// and 20-day rows, in that order.
				sqlBuilder.Append(" order by REQUEST_EXPIRATION_DATE");

				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// No SequentialAccess is used here either, so blob rows are buffered whole, as in
				// the other list queries.
				sqlDataReader = sqlCommand.ExecuteReader();

				while (sqlDataReader.Read())
				{
					int i = 0;

					hnMainEntry = new HNMainEntry(new HNString(sqlDataReader, i++));
					// PubId comes from the argument, because PUB_ID is not in the select list.
					hnMainEntry.PubId = pubId;
					hnMainEntry.FolderId = new HNString(sqlDataReader, i++);
					hnMainEntry.PubCategory = new HNString(sqlDataReader, i++);
					hnMainEntry.PubTitle = new HNString(sqlDataReader, i++);
					hnMainEntry.DocumentTitle = new HNString(sqlDataReader, i++);
					hnMainEntry.DocType = new HNString(sqlDataReader, i++);
					hnMainEntry.Version = new HNInt64(sqlDataReader, i++);
					hnMainEntry.DisplayVersion = new HNString(sqlDataReader, i++);
					hnMainEntry.FolderPath = new HNString(sqlDataReader, i++);
					hnMainEntry.Language = new HNString(sqlDataReader, i++);
					hnMainEntry.RequestPriority = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.RequestPublicationDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.RequestEffectiveDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.RequestExpirationDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.EffectiveApp = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.EffectiveProd = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.StatusApp = new HNString(sqlDataReader, i++);
					hnMainEntry.StatusProd = new HNString(sqlDataReader, i++);
					hnMainEntry.XmlSource = new HNString(sqlDataReader, i++);
					hnMainEntry.SourceFileName = new HNString(sqlDataReader, i++);
					hnMainEntry.ReferenceDms = new HNString(sqlDataReader, i++);
					hnMainEntry.PubDatabaseProd = new HNString(sqlDataReader, i++);
					hnMainEntry.UrlTargetProd = new HNString(sqlDataReader, i++);
					hnMainEntry.TransformedFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.TransformedOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.Xslt = new HNString(sqlDataReader, i++);
					hnMainEntry.AudioFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.AudioOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.FlashFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.FlashOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.PdfFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.PdfAFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.PdfOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.HtmlFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.HtmlOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.SourceFormat = new HNBoolean(sqlDataReader, i++);
					hnMainEntry.SourceOptions = new HNString(sqlDataReader, i++);
					hnMainEntry.SchemaName = new HNString(sqlDataReader, i++);
					hnMainEntry.NotificationEmailApp = new HNString(sqlDataReader, i++);
					hnMainEntry.NotificationEmailProd = new HNString(sqlDataReader, i++);
					hnMainEntry.LastModDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.LastModBy = new HNString(sqlDataReader, i++);
					hnMainEntry.LastApprovalDate = new HNDateTime(sqlDataReader, i++);
					hnMainEntry.LastApprover = new HNString(sqlDataReader, i++);
					hnMainEntry.Comment = new HNString(sqlDataReader, i++);
					hnMainEntry.SearchData = new HNString(sqlDataReader, i++);
					hnMainEntry.Dms = new HNString(sqlDataReader, i++);

					if (withBinaries == true)
					{
						hnMainEntry.Source = new HNBlob(sqlDataReader, i++);
						hnMainEntry.AdditionalFile = new HNBlob(sqlDataReader, i++);
						hnMainEntry.Ps = new HNBlob(sqlDataReader, i++);
					}

					hnMainEntryCollection.Add(hnMainEntry);
				}

				sqlDataReader.Close();

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				sqlBuilder.Append(" CUSTOM1, CUSTOM2, CUSTOM3, CUSTOM4, CUSTOM5, CUSTOM6, CUSTOM7, CUSTOM_DATE, INFOMAPPER_MENU_DATA");
				sqlBuilder.Append(" from MI_CUSTOM where DOC_ID = @DOC_ID");

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);

				for (int i = 0, n = hnMainEntryCollection.Count; i < n; i++)
				{
					hnMainEntry = hnMainEntryCollection[i];
					sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

					sqlDataReader = sqlCommand.ExecuteReader();
					if (sqlDataReader.Read())
					{
						int j = 0;
						hnMainEntry.Custom1 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom2 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom3 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom4 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom5 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom6 = new HNString(sqlDataReader, j++);
						hnMainEntry.Custom7 = new HNString(sqlDataReader, j++);
						hnMainEntry.CustomDate = new HNDateTime(sqlDataReader, j++);
						hnMainEntry.InfoMapperMenuData = new HNString(sqlDataReader, j++);
					}
					sqlDataReader.Close();
				}

				return hnMainEntryCollection;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Inserts a new document. This runs three statements: the MI_MAIN row with empty blobs,
		/// then the blob contents written through text pointers, then the MI_CUSTOM row. The
		/// statements do not run as one unit unless the caller's command carries a transaction. A
		/// failure part way through can leave the MI_MAIN row without its MI_CUSTOM row.
		/// </summary>
		public void InsertMainEntry(HNMainEntry hnMainEntry)
		{
			try
			{
				// Start-of-insert trace. The matching success line is written only after all three
				// statements have completed, so a start line with no success line marks an insert
				// that stopped part way.
				HnLogger.Verbose(traceCategory, string.Format("Inserting main entry [{0}]", hnMainEntry.DocId.Value));

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// The column list names 51 columns, and the values list fills them in the same
				// order: 48 from parameters and the three blobs from literals. Both lists must
				// change together.
				sqlBuilder.Append("insert into MI_MAIN (");
				sqlBuilder.Append(" DOC_ID, PUB_ID, FOLDER_ID, PUB_CATEGORY, PUB_TITLE, DOCUMENT_TITLE, DOC_TYPE, VERSION, DISPLAY_VERSION, FOLDER_PATH,");
				sqlBuilder.Append(" LANGUAGE, REQUEST_PRIORITY, REQUEST_PUBLICATION_DATE, REQUEST_EFFECTIVE_DATE, REQUEST_EXPIRATION_DATE, EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD, XML_SOURCE, SOURCE_FILENAME, REFERENCE_DMS, PUB_DATABASE_PROD, URL_TARGET_PROD,");
				sqlBuilder.Append(" TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS, XSLT, AUDIO_FORMAT, AUDIO_OPTIONS, FLASH_FORMAT, FLASH_OPTIONS, PDF_FORMAT, PDFA_FORMAT, PDF_OPTIONS, HTML_FORMAT, HTML_OPTIONS, SOURCE_FORMAT, SOURCE_OPTIONS,");
				sqlBuilder.Append(" SCHEMA_NAME, NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD, LAST_MOD_DATE, LAST_MOD_BY, LAST_APPROVAL_DATE, LAST_APPROVER, COMMENT, SEARCH_DATA, DMS, SOURCE, ADDITIONAL_FILE, PS");
				sqlBuilder.Append(") values (");
				sqlBuilder.Append(" @DOC_ID, @PUB_ID, @FOLDER_ID, @PUB_CATEGORY, @PUB_TITLE, @DOCUMENT_TITLE, @DOC_TYPE, @VERSION, @DISPLAY_VERSION, @FOLDER_PATH,");
				sqlBuilder.Append(" @LANGUAGE, @REQUEST_PRIORITY, @REQUEST_PUBLICATION_DATE, @REQUEST_EFFECTIVE_DATE, @REQUEST_EXPIRATION_DATE, @EFFECTIVE_APP, @EFFECTIVE_PROD, @STATUS_APP, @STATUS_PROD, @XML_SOURCE, @SOURCE_FILENAME, @REFERENCE_DMS, @PUB_DATABASE_PROD, @URL_TARGET_PROD,");
				sqlBuilder.Append(" @TRANSFORMED_FORMAT, @TRANSFORMED_OPTIONS, @XSLT, @AUDIO_FORMAT, @AUDIO_OPTIONS, @FLASH_FORMAT, @FLASH_OPTIONS, @PDF_FORMAT, @PDFA_FORMAT, @PDF_OPTIONS, @HTML_FORMAT, @HTML_OPTIONS, @SOURCE_FORMAT, @SOURCE_OPTIONS,");
				// The blob columns are set to 0x, an empty binary value, rather than NULL. This
				// gives each row a valid text pointer that the next step can write through. A NULL
				// column would return a null pointer.
				sqlBuilder.Append(" @SCHEMA_NAME, @NOTIFICATION_EMAIL_APP, @NOTIFICATION_EMAIL_PROD, @LAST_MOD_DATE, @LAST_MOD_BY, @LAST_APPROVAL_DATE, @LAST_APPROVER, @COMMENT, @SEARCH_DATA, @DMS, 0x, 0x, 0x");
				sqlBuilder.Append(")");

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				// DOC_ID comes from the entry. This method neither generates it nor checks that it
				// is unused before inserting.
				sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();
				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ID"].Value = hnMainEntry.PubId.ToSql();
				sqlCommand.Parameters.Add("@FOLDER_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@FOLDER_ID"].Value = hnMainEntry.FolderId.ToSql();
				// Parameter types follow the columns: NVarChar for titles, paths and names,
				// VarChar for ids, DISPLAY_VERSION and option strings, Bit for flags, DateTime for
				// dates, BigInt for VERSION and NText for the long text columns.
				sqlCommand.Parameters.Add("@PUB_CATEGORY", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@PUB_CATEGORY"].Value = hnMainEntry.PubCategory.ToSql();
				sqlCommand.Parameters.Add("@PUB_TITLE", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@PUB_TITLE"].Value = hnMainEntry.PubTitle.ToSql();
				sqlCommand.Parameters.Add("@DOCUMENT_TITLE", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@DOCUMENT_TITLE"].Value = hnMainEntry.DocumentTitle.ToSql();
				sqlCommand.Parameters.Add("@DOC_TYPE", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@DOC_TYPE"].Value = hnMainEntry.DocType.ToSql();
				sqlCommand.Parameters.Add("@VERSION", System.Data.SqlDbType.BigInt);
				sqlCommand.Parameters["@VERSION"].Value = hnMainEntry.Version.ToSql();
				sqlCommand.Parameters.Add("@DISPLAY_VERSION", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DISPLAY_VERSION"].Value = hnMainEntry.DisplayVersion.ToSql();
				sqlCommand.Parameters.Add("@FOLDER_PATH", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@FOLDER_PATH"].Value = hnMainEntry.FolderPath.ToSql();
				sqlCommand.Parameters.Add("@LANGUAGE", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@LANGUAGE"].Value = hnMainEntry.Language.ToSql();
				sqlCommand.Parameters.Add("@REQUEST_PRIORITY", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@REQUEST_PRIORITY"].Value = hnMainEntry.RequestPriority.ToSql();
				sqlCommand.Parameters.Add("@REQUEST_PUBLICATION_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@REQUEST_PUBLICATION_DATE"].Value = hnMainEntry.RequestPublicationDate.ToSql();
				sqlCommand.Parameters.Add("@REQUEST_EFFECTIVE_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@REQUEST_EFFECTIVE_DATE"].Value = hnMainEntry.RequestEffectiveDate.ToSql();
				sqlCommand.Parameters.Add("@REQUEST_EXPIRATION_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@REQUEST_EXPIRATION_DATE"].Value = hnMainEntry.RequestExpirationDate.ToSql();
				sqlCommand.Parameters.Add("@EFFECTIVE_APP", System.Data.SqlDbType.Bit);
				// Effective and status flags, and below them the approval date and approver,
				// always start as NULL on insert, whatever the entry holds.
				sqlCommand.Parameters["@EFFECTIVE_APP"].Value = DBNull.Value;
				sqlCommand.Parameters.Add("@EFFECTIVE_PROD", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@EFFECTIVE_PROD"].Value = DBNull.Value;
				sqlCommand.Parameters.Add("@STATUS_APP", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@STATUS_APP"].Value = DBNull.Value;
				sqlCommand.Parameters.Add("@STATUS_PROD", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@STATUS_PROD"].Value = DBNull.Value;
				// XML_SOURCE, COMMENT and SEARCH_DATA are bound as NText, so their length is not
				// limited by a sized NVarChar parameter.
				sqlCommand.Parameters.Add("@XML_SOURCE", System.Data.SqlDbType.NText);
				sqlCommand.Parameters["@XML_SOURCE"].Value = hnMainEntry.XmlSource.ToSql();
				sqlCommand.Parameters.Add("@SOURCE_FILENAME", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@SOURCE_FILENAME"].Value = hnMainEntry.SourceFileName.ToSql();
				sqlCommand.Parameters.Add("@REFERENCE_DMS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@REFERENCE_DMS"].Value = hnMainEntry.ReferenceDms.ToSql();
				sqlCommand.Parameters.Add("@PUB_DATABASE_PROD", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@PUB_DATABASE_PROD"].Value = hnMainEntry.PubDatabaseProd.ToSql();
				sqlCommand.Parameters.Add("@URL_TARGET_PROD", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@URL_TARGET_PROD"].Value = hnMainEntry.UrlTargetProd.ToSql();
				sqlCommand.Parameters.Add("@TRANSFORMED_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@TRANSFORMED_FORMAT"].Value = hnMainEntry.TransformedFormat.ToSql();
				sqlCommand.Parameters.Add("@TRANSFORMED_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@TRANSFORMED_OPTIONS"].Value = hnMainEntry.TransformedOptions.ToSql();
				sqlCommand.Parameters.Add("@XSLT", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@XSLT"].Value = hnMainEntry.Xslt.ToSql();
				sqlCommand.Parameters.Add("@AUDIO_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@AUDIO_FORMAT"].Value = hnMainEntry.AudioFormat.ToSql();
				sqlCommand.Parameters.Add("@AUDIO_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@AUDIO_OPTIONS"].Value = hnMainEntry.AudioOptions.ToSql();
				sqlCommand.Parameters.Add("@FLASH_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@FLASH_FORMAT"].Value = hnMainEntry.FlashFormat.ToSql();
				sqlCommand.Parameters.Add("@FLASH_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@FLASH_OPTIONS"].Value = hnMainEntry.FlashOptions.ToSql();
				sqlCommand.Parameters.Add("@PDF_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@PDF_FORMAT"].Value = hnMainEntry.PdfFormat.ToSql();
				sqlCommand.Parameters.Add("@PDFA_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@PDFA_FORMAT"].Value = hnMainEntry.PdfAFormat.ToSql();
				sqlCommand.Parameters.Add("@PDF_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PDF_OPTIONS"].Value = hnMainEntry.PdfOptions.ToSql();
				sqlCommand.Parameters.Add("@HTML_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@HTML_FORMAT"].Value = hnMainEntry.HtmlFormat.ToSql();
				sqlCommand.Parameters.Add("@HTML_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@HTML_OPTIONS"].Value = hnMainEntry.HtmlOptions.ToSql();
				sqlCommand.Parameters.Add("@SOURCE_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@SOURCE_FORMAT"].Value = hnMainEntry.SourceFormat.ToSql();
				sqlCommand.Parameters.Add("@SOURCE_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@SOURCE_OPTIONS"].Value = hnMainEntry.SourceOptions.ToSql();
				sqlCommand.Parameters.Add("@SCHEMA_NAME", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@SCHEMA_NAME"].Value = hnMainEntry.SchemaName.ToSql();
				sqlCommand.Parameters.Add("@NOTIFICATION_EMAIL_APP", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@NOTIFICATION_EMAIL_APP"].Value = hnMainEntry.NotificationEmailApp.ToSql();
				sqlCommand.Parameters.Add("@NOTIFICATION_EMAIL_PROD", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@NOTIFICATION_EMAIL_PROD"].Value = hnMainEntry.NotificationEmailProd.ToSql();
				sqlCommand.Parameters.Add("@LAST_MOD_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@LAST_MOD_DATE"].Value = hnMainEntry.LastModDate.ToSql();
				sqlCommand.Parameters.Add("@LAST_MOD_BY", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@LAST_MOD_BY"].Value = hnMainEntry.LastModBy.ToSql();
				sqlCommand.Parameters.Add("@LAST_APPROVAL_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@LAST_APPROVAL_DATE"].Value = DBNull.Value;
				sqlCommand.Parameters.Add("@LAST_APPROVER", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@LAST_APPROVER"].Value = DBNull.Value;
				sqlCommand.Parameters.Add("@COMMENT", System.Data.SqlDbType.NText);
				sqlCommand.Parameters["@COMMENT"].Value = hnMainEntry.Comment.ToSql();
				sqlCommand.Parameters.Add("@SEARCH_DATA", System.Data.SqlDbType.NText);
				sqlCommand.Parameters["@SEARCH_DATA"].Value = hnMainEntry.SearchData.ToSql();
				sqlCommand.Parameters.Add("@DMS", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@DMS"].Value = hnMainEntry.Dms.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// The affected-row count is ignored. A failure here, such as a key violation,
				// shows up only as the exception that the catch block wraps.
				sqlCommand.ExecuteNonQuery();

				// Update SOURCE, ADDTIONAL_FILE and PS
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				// textptr returns a 16-byte pointer to each image column. The pointers come back
				// through output parameters, so no reader is needed.
				sqlBuilder.Append(" @sourcePointer=textptr(SOURCE),");
				sqlBuilder.Append(" @additionalFilePointer=textptr(ADDITIONAL_FILE),");
				sqlBuilder.Append(" @psPointer=textptr(PS)");
				// The pointer select finds the row just written through the same DOC_ID. It must
				// run after the insert, or there would be no row to take pointers from.
				sqlBuilder.Append(" from MI_MAIN where DOC_ID=@DOC_ID");

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

				// Each output parameter keeps size 16 so the full pointer comes back. Its Value is
				// cast to byte[] and handed on as the pointer below.
				SqlParameter sourcePointer = sqlCommand.Parameters.Add("@sourcePointer", System.Data.SqlDbType.Binary, 16);
				sourcePointer.Direction = ParameterDirection.Output;

				SqlParameter additionalFilePointer = sqlCommand.Parameters.Add("@additionalFilePointer", System.Data.SqlDbType.Binary, 16);
				additionalFilePointer.Direction = ParameterDirection.Output;

				SqlParameter psPointer = sqlCommand.Parameters.Add("@psPointer", System.Data.SqlDbType.Binary, 16);
				psPointer.Direction = ParameterDirection.Output;

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlCommand.ExecuteNonQuery();

				// ToSqlPointer receives the pointer and this shared command, and writes each blob
				// through them. It runs after the select, because the output values are only
				// filled in by ExecuteNonQuery.
				hnMainEntry.Source.ToSqlPointer("MI_MAIN.SOURCE", (byte[]) sourcePointer.Value, sqlCommand);
				// Each call pairs a table.column text with the pointer taken from that same
				// column, so swapping a pair would write a blob into the wrong column.
				hnMainEntry.AdditionalFile.ToSqlPointer("MI_MAIN.ADDITIONAL_FILE", (byte[]) additionalFilePointer.Value, sqlCommand);
				hnMainEntry.Ps.ToSqlPointer("MI_MAIN.PS", (byte[]) psPointer.Value, sqlCommand);

				// Perform insert on MI_CUSTOM
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("insert into MI_CUSTOM (");
				// One MI_CUSTOM row is created per document, keyed by DOC_ID. This is the row that
				// the read methods and UpdateMainEntry look up later.
				sqlBuilder.Append("  DOC_ID,  CUSTOM1,  CUSTOM2,  CUSTOM3,  CUSTOM4,  CUSTOM5,  CUSTOM6,  CUSTOM7,  CUSTOM_DATE,  INFOMAPPER_MENU_DATA");
				sqlBuilder.Append(") values (");
				sqlBuilder.Append(" @DOC_ID, @CUSTOM1, @CUSTOM2, @CUSTOM3, @CUSTOM4, @CUSTOM5, @CUSTOM6, @CUSTOM7, @CUSTOM_DATE, @INFOMAPPER_MENU_DATA");
				sqlBuilder.Append(")");

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM1", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM1"].Value = hnMainEntry.Custom1.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM2", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM2"].Value = hnMainEntry.Custom2.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM3", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM3"].Value = hnMainEntry.Custom3.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM4", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM4"].Value = hnMainEntry.Custom4.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM5", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM5"].Value = hnMainEntry.Custom5.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM6", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM6"].Value = hnMainEntry.Custom6.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM7", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM7"].Value = hnMainEntry.Custom7.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@CUSTOM_DATE"].Value = hnMainEntry.CustomDate.ToSql();
				sqlCommand.Parameters.Add("@INFOMAPPER_MENU_DATA", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@INFOMAPPER_MENU_DATA"].Value = hnMainEntry.InfoMapperMenuData.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// Only after this third statement is the document complete in both tables.
				sqlCommand.ExecuteNonQuery();

				HnLogger.Verbose(traceCategory, string.Format("Main entry successfully inserted [{0}]", hnMainEntry.DocId.Value));
			}
			catch (Exception x)
			{
				// Logs the failure before wrapping it. The rethrown exception carries only the SQL
				// of the step that failed, not the earlier ones.
				HnLogger.Verbose(traceCategory, string.Format("Failed to insert main [{0}] [{1}]", hnMainEntry.DocId.Value, x.Message));
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Rewrites all MI_MAIN columns for DOC_ID, then the blobs if withBinaries is true, then
		/// the MI_CUSTOM row. EFFECTIVE_APP and EFFECTIVE_PROD are reset only when approved is
		/// true, and otherwise they keep their stored values. STATUS_APP, STATUS_PROD,
		/// LAST_APPROVAL_DATE and LAST_APPROVER are always reset to NULL.
		/// </summary>
		public void UpdateMainEntry(HNMainEntry hnMainEntry, bool withBinaries, bool approved)
		{
			try
			{
				HnLogger.Verbose(traceCategory, string.Format("Updating main entry [{0}]", hnMainEntry.DocId.Value));

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// DOC_ID is the key and is not itself changed. Every other column named in the SET
				// list is overwritten from the entry, not only the ones the caller changed.
				sqlBuilder.Append("update MI_MAIN set");
				sqlBuilder.Append(" PUB_ID = @PUB_ID, FOLDER_ID = @FOLDER_ID, PUB_CATEGORY = @PUB_CATEGORY, PUB_TITLE = @PUB_TITLE,");
				sqlBuilder.Append(" DOCUMENT_TITLE = @DOCUMENT_TITLE, DOC_TYPE = @DOC_TYPE, VERSION = @VERSION, DISPLAY_VERSION = @DISPLAY_VERSION,");
				sqlBuilder.Append(" FOLDER_PATH = @FOLDER_PATH, LANGUAGE = @LANGUAGE, REQUEST_PRIORITY = @REQUEST_PRIORITY, REQUEST_PUBLICATION_DATE = @REQUEST_PUBLICATION_DATE,");
				// The SET list and the parameters added further down both depend on approved. The
				// two places must change together.
				if (approved == true)
				{
					// When approved, EFFECTIVE_APP and EFFECTIVE_PROD are set from parameters that
					// are always DBNull further down, so approval clears both flags.
					sqlBuilder.Append(" REQUEST_EFFECTIVE_DATE = @REQUEST_EFFECTIVE_DATE, REQUEST_EXPIRATION_DATE = @REQUEST_EXPIRATION_DATE, EFFECTIVE_APP = @EFFECTIVE_APP, EFFECTIVE_PROD = @EFFECTIVE_PROD,");
				}
				else
				{
					// When not approved, the two EFFECTIVE columns are left out of SET, and no
					// parameters for them are added further down.
					sqlBuilder.Append(" REQUEST_EFFECTIVE_DATE = @REQUEST_EFFECTIVE_DATE, REQUEST_EXPIRATION_DATE = @REQUEST_EXPIRATION_DATE,");
				}
				sqlBuilder.Append(" STATUS_APP = @STATUS_APP, STATUS_PROD = @STATUS_PROD, XML_SOURCE = @XML_SOURCE, SOURCE_FILENAME = @SOURCE_FILENAME,");
				sqlBuilder.Append(" REFERENCE_DMS = @REFERENCE_DMS, PUB_DATABASE_PROD = @PUB_DATABASE_PROD, URL_TARGET_PROD = @URL_TARGET_PROD,");
				sqlBuilder.Append(" TRANSFORMED_FORMAT = @TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS = @TRANSFORMED_OPTIONS, XSLT = @XSLT, AUDIO_FORMAT = @AUDIO_FORMAT, AUDIO_OPTIONS = @AUDIO_OPTIONS,");
				sqlBuilder.Append(" FLASH_FORMAT = @FLASH_FORMAT, FLASH_OPTIONS = @FLASH_OPTIONS, PDF_FORMAT = @PDF_FORMAT, PDFA_FORMAT = @PDFA_FORMAT, PDF_OPTIONS = @PDF_OPTIONS,");
				sqlBuilder.Append(" HTML_FORMAT = @HTML_FORMAT, HTML_OPTIONS = @HTML_OPTIONS, SOURCE_FORMAT = @SOURCE_FORMAT, SOURCE_OPTIONS = @SOURCE_OPTIONS,");
				sqlBuilder.Append(" SCHEMA_NAME = @SCHEMA_NAME, NOTIFICATION_EMAIL_APP = @NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD = @NOTIFICATION_EMAIL_PROD, LAST_MOD_DATE = @LAST_MOD_DATE, LAST_MOD_BY = @LAST_MOD_BY,");
				sqlBuilder.Append(" LAST_APPROVAL_DATE = @LAST_APPROVAL_DATE, LAST_APPROVER = @LAST_APPROVER, COMMENT = @COMMENT, SEARCH_DATA = @SEARCH_DATA,");
				sqlBuilder.Append(" DMS = @DMS");
				if (withBinaries == true)
				{
					// The blobs are first set to 0x so that the pointer query below gets valid
					// text pointers to write through. When withBinaries is false, the stored blobs
					// are left as they are.
					sqlBuilder.Append(", SOURCE = 0x, ADDITIONAL_FILE = 0x, PS = 0x");
				}
				// DOC_ID is the only condition, so the update changes just the rows that carry
				// this document id.
				sqlBuilder.Append(" where DOC_ID = @DOC_ID");

				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ID"].Value = hnMainEntry.PubId.ToSql();
				sqlCommand.Parameters.Add("@FOLDER_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@FOLDER_ID"].Value = hnMainEntry.FolderId.ToSql();
				sqlCommand.Parameters.Add("@PUB_CATEGORY", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@PUB_CATEGORY"].Value = hnMainEntry.PubCategory.ToSql();
				sqlCommand.Parameters.Add("@PUB_TITLE", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@PUB_TITLE"].Value = hnMainEntry.PubTitle.ToSql();
				sqlCommand.Parameters.Add("@DOCUMENT_TITLE", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@DOCUMENT_TITLE"].Value = hnMainEntry.DocumentTitle.ToSql();
				sqlCommand.Parameters.Add("@DOC_TYPE", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@DOC_TYPE"].Value = hnMainEntry.DocType.ToSql();
				sqlCommand.Parameters.Add("@VERSION", System.Data.SqlDbType.BigInt);
				// VERSION is part of the SET list, so an update can move an existing DOC_ID to
				// another version number.
				sqlCommand.Parameters["@VERSION"].Value = hnMainEntry.Version.ToSql();
				sqlCommand.Parameters.Add("@DISPLAY_VERSION", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DISPLAY_VERSION"].Value = hnMainEntry.DisplayVersion.ToSql();
				sqlCommand.Parameters.Add("@FOLDER_PATH", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@FOLDER_PATH"].Value = hnMainEntry.FolderPath.ToSql();
				sqlCommand.Parameters.Add("@LANGUAGE", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@LANGUAGE"].Value = hnMainEntry.Language.ToSql();
				sqlCommand.Parameters.Add("@REQUEST_PRIORITY", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@REQUEST_PRIORITY"].Value = hnMainEntry.RequestPriority.ToSql();
				sqlCommand.Parameters.Add("@REQUEST_PUBLICATION_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@REQUEST_PUBLICATION_DATE"].Value = hnMainEntry.RequestPublicationDate.ToSql();
				sqlCommand.Parameters.Add("@REQUEST_EFFECTIVE_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@REQUEST_EFFECTIVE_DATE"].Value = hnMainEntry.RequestEffectiveDate.ToSql();
				sqlCommand.Parameters.Add("@REQUEST_EXPIRATION_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@REQUEST_EXPIRATION_DATE"].Value = hnMainEntry.RequestExpirationDate.ToSql();
				if (approved == true)
				{
					sqlCommand.Parameters.Add("@EFFECTIVE_APP", System.Data.SqlDbType.Bit);
					sqlCommand.Parameters["@EFFECTIVE_APP"].Value = DBNull.Value;
					sqlCommand.Parameters.Add("@EFFECTIVE_PROD", System.Data.SqlDbType.Bit);
					sqlCommand.Parameters["@EFFECTIVE_PROD"].Value = DBNull.Value;
				}
				sqlCommand.Parameters.Add("@STATUS_APP", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@STATUS_APP"].Value = DBNull.Value;
				sqlCommand.Parameters.Add("@STATUS_PROD", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@STATUS_PROD"].Value = DBNull.Value;
				sqlCommand.Parameters.Add("@XML_SOURCE", System.Data.SqlDbType.NText);
				sqlCommand.Parameters["@XML_SOURCE"].Value = hnMainEntry.XmlSource.ToSql();
				sqlCommand.Parameters.Add("@SOURCE_FILENAME", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@SOURCE_FILENAME"].Value = hnMainEntry.SourceFileName.ToSql();
				sqlCommand.Parameters.Add("@REFERENCE_DMS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@REFERENCE_DMS"].Value = hnMainEntry.ReferenceDms.ToSql();
				sqlCommand.Parameters.Add("@PUB_DATABASE_PROD", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@PUB_DATABASE_PROD"].Value = hnMainEntry.PubDatabaseProd.ToSql();
				sqlCommand.Parameters.Add("@URL_TARGET_PROD", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@URL_TARGET_PROD"].Value = hnMainEntry.UrlTargetProd.ToSql();
				sqlCommand.Parameters.Add("@TRANSFORMED_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@TRANSFORMED_FORMAT"].Value = hnMainEntry.TransformedFormat.ToSql();
				sqlCommand.Parameters.Add("@TRANSFORMED_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@TRANSFORMED_OPTIONS"].Value = hnMainEntry.TransformedOptions.ToSql();
				sqlCommand.Parameters.Add("@XSLT", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@XSLT"].Value = hnMainEntry.Xslt.ToSql();
				sqlCommand.Parameters.Add("@AUDIO_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@AUDIO_FORMAT"].Value = hnMainEntry.AudioFormat.ToSql();
				sqlCommand.Parameters.Add("@AUDIO_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@AUDIO_OPTIONS"].Value = hnMainEntry.AudioOptions.ToSql();
				sqlCommand.Parameters.Add("@FLASH_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@FLASH_FORMAT"].Value = hnMainEntry.FlashFormat.ToSql();
				sqlCommand.Parameters.Add("@FLASH_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@FLASH_OPTIONS"].Value = hnMainEntry.FlashOptions.ToSql();
				sqlCommand.Parameters.Add("@PDF_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@PDF_FORMAT"].Value = hnMainEntry.PdfFormat.ToSql();
				sqlCommand.Parameters.Add("@PDFA_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@PDFA_FORMAT"].Value = hnMainEntry.PdfAFormat.ToSql();
				sqlCommand.Parameters.Add("@PDF_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PDF_OPTIONS"].Value = hnMainEntry.PdfOptions.ToSql();
				sqlCommand.Parameters.Add("@HTML_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@HTML_FORMAT"].Value = hnMainEntry.HtmlFormat.ToSql();
				sqlCommand.Parameters.Add("@HTML_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@HTML_OPTIONS"].Value = hnMainEntry.HtmlOptions.ToSql();
				sqlCommand.Parameters.Add("@SOURCE_FORMAT", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@SOURCE_FORMAT"].Value = hnMainEntry.SourceFormat.ToSql();
				sqlCommand.Parameters.Add("@SOURCE_OPTIONS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@SOURCE_OPTIONS"].Value = hnMainEntry.SourceOptions.ToSql();
				sqlCommand.Parameters.Add("@SCHEMA_NAME", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@SCHEMA_NAME"].Value = hnMainEntry.SchemaName.ToSql();
				sqlCommand.Parameters.Add("@NOTIFICATION_EMAIL_APP", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@NOTIFICATION_EMAIL_APP"].Value = hnMainEntry.NotificationEmailApp.ToSql();
				sqlCommand.Parameters.Add("@NOTIFICATION_EMAIL_PROD", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@NOTIFICATION_EMAIL_PROD"].Value = hnMainEntry.NotificationEmailProd.ToSql();
				sqlCommand.Parameters.Add("@LAST_MOD_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@LAST_MOD_DATE"].Value = hnMainEntry.LastModDate.ToSql();
				sqlCommand.Parameters.Add("@LAST_MOD_BY", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@LAST_MOD_BY"].Value = hnMainEntry.LastModBy.ToSql();
				sqlCommand.Parameters.Add("@LAST_APPROVAL_DATE", System.Data.SqlDbType.DateTime);
				// The approval columns are always cleared here, even when approved is true. Any
				// approval values must therefore be written by some other step.
				sqlCommand.Parameters["@LAST_APPROVAL_DATE"].Value = DBNull.Value;
				sqlCommand.Parameters.Add("@LAST_APPROVER", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@LAST_APPROVER"].Value = DBNull.Value;
				sqlCommand.Parameters.Add("@COMMENT", System.Data.SqlDbType.NText);
				sqlCommand.Parameters["@COMMENT"].Value = hnMainEntry.Comment.ToSql();
				sqlCommand.Parameters.Add("@SEARCH_DATA", System.Data.SqlDbType.NText);
				sqlCommand.Parameters["@SEARCH_DATA"].Value = hnMainEntry.SearchData.ToSql();
				sqlCommand.Parameters.Add("@DMS", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@DMS"].Value = hnMainEntry.Dms.ToSql();
				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				// @DOC_ID is added last although the WHERE clause uses it. SqlClient binds
				// parameters by name, so the order of the Add calls does not matter.
				sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// The row count is not checked. An unknown DOC_ID updates nothing and raises no
				// error, and the method carries on to the next steps.
				sqlCommand.ExecuteNonQuery();

				// Update SOURCE, ADDTIONAL_FILE and PS
				if (withBinaries == true)
				{
					// This is the same three-pointer step as in InsertMainEntry. It runs only when
					// the update above has just reset the blobs to 0x, so the pointers refer to
					// empty values about to be filled.
					sqlCommand.Parameters.Clear();
					sqlBuilder = new StringBuilder();
					sqlBuilder.Append("select");
					sqlBuilder.Append(" @sourcePointer=textptr(SOURCE),");
					sqlBuilder.Append(" @additionalFilePointer=textptr(ADDITIONAL_FILE),");
					sqlBuilder.Append(" @psPointer=textptr(PS)");
					sqlBuilder.Append(" from MI_MAIN where DOC_ID=@DOC_ID");

					sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

					SqlParameter sourcePointer = sqlCommand.Parameters.Add("@sourcePointer", System.Data.SqlDbType.Binary, 16);
					sourcePointer.Direction = ParameterDirection.Output;

					SqlParameter additionalFilePointer = sqlCommand.Parameters.Add("@additionalFilePointer", System.Data.SqlDbType.Binary, 16);
					additionalFilePointer.Direction = ParameterDirection.Output;

					SqlParameter psPointer = sqlCommand.Parameters.Add("@psPointer", System.Data.SqlDbType.Binary, 16);
					psPointer.Direction = ParameterDirection.Output;

					sqlCommand.CommandText = sqlBuilder.ToString();
					sqlCommand.ExecuteNonQuery();

					hnMainEntry.Source.ToSqlPointer("MI_MAIN.SOURCE", (byte[]) sourcePointer.Value, sqlCommand);
					hnMainEntry.AdditionalFile.ToSqlPointer("MI_MAIN.ADDITIONAL_FILE", (byte[]) additionalFilePointer.Value, sqlCommand);
					// PS is written last. A failure in any of the three writes leaves the blobs
					// written before it in place, and the MI_CUSTOM update then does not run.
					hnMainEntry.Ps.ToSqlPointer("MI_MAIN.PS", (byte[]) psPointer.Value, sqlCommand);
				}

				// Perform update on MI_CUSTOM
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// This is an update and not an upsert. When the MI_CUSTOM row is missing, it
				// changes zero rows and raises no error.
				sqlBuilder.Append("update MI_CUSTOM set");
				sqlBuilder.Append(" CUSTOM1 = @CUSTOM1, CUSTOM2 = @CUSTOM2, CUSTOM3 = @CUSTOM3, CUSTOM4 = @CUSTOM4,");
				sqlBuilder.Append(" CUSTOM5 = @CUSTOM5, CUSTOM6 = @CUSTOM6, CUSTOM7 = @CUSTOM7, CUSTOM_DATE = @CUSTOM_DATE,");
				sqlBuilder.Append(" INFOMAPPER_MENU_DATA = @INFOMAPPER_MENU_DATA");
				sqlBuilder.Append(" where DOC_ID = @DOC_ID");

				sqlCommand.Parameters.Add("@CUSTOM1", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM1"].Value = hnMainEntry.Custom1.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM2", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM2"].Value = hnMainEntry.Custom2.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM3", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM3"].Value = hnMainEntry.Custom3.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM4", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM4"].Value = hnMainEntry.Custom4.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM5", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM5"].Value = hnMainEntry.Custom5.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM6", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM6"].Value = hnMainEntry.Custom6.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM7", System.Data.SqlDbType.NVarChar);
				sqlCommand.Parameters["@CUSTOM7"].Value = hnMainEntry.Custom7.ToSql();
				sqlCommand.Parameters.Add("@CUSTOM_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@CUSTOM_DATE"].Value = hnMainEntry.CustomDate.ToSql();
				sqlCommand.Parameters.Add("@INFOMAPPER_MENU_DATA", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@INFOMAPPER_MENU_DATA"].Value = hnMainEntry.InfoMapperMenuData.ToSql();
				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				// DOC_ID is bound last again and names the one MI_CUSTOM row to change.
				sqlCommand.Parameters["@DOC_ID"].Value = hnMainEntry.DocId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// After this statement, the MI_MAIN update, any blob writes and the custom update
				// have all run, each as its own statement.
				sqlCommand.ExecuteNonQuery();

				HnLogger.Verbose(traceCategory, string.Format("Main entry successfully updated [{0}]", hnMainEntry.DocId.Value));
			}
			catch (Exception x)
			{
				HnLogger.Verbose(traceCategory, string.Format("Failed to update main [{0}] [{1}]", hnMainEntry.DocId.Value, x.Message));
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Despite its log messages, this removes no row. It only sets the SOURCE blob of the
		/// document to NULL and leaves the other columns in place.
		/// </summary>
		public void DeleteMainEntrySource(HNString docId)
		{
			try
			{
				HnLogger.Verbose(traceCategory, string.Format("Deleting main entry [{0}]", docId.Value));

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// The column becomes NULL, not an empty 0x value. After that, a textptr on SOURCE
				// gives no pointer until an update with withBinaries sets it back to 0x.
				sqlBuilder.Append("update MI_MAIN set SOURCE = @SOURCE where DOC_ID = @DOC_ID");

				sqlCommand.Parameters.Add("@SOURCE", System.Data.SqlDbType.Image);
				// A typed Image parameter carries the DBNull, so the parameter type is fixed
				// without a value to infer it from.
				sqlCommand.Parameters["@SOURCE"].Value = DBNull.Value;
				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = docId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// Rows with another DOC_ID are untouched, and an unknown DOC_ID changes nothing
				// without raising an error.
				sqlCommand.ExecuteNonQuery();

				HnLogger.Verbose(traceCategory, string.Format("Main entry successfully deleted [{0}]", docId.Value));
			}
			catch (Exception x)
			{
				HnLogger.Verbose(traceCategory, string.Format("Failed to delete main [{0}] [{1}]", docId.Value, x.Message));
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Sets every Pending queue entry of the publication to 'Disabled', then returns all
		/// Disabled entries of that publication, ordered by priority and then publication date. The
		/// result also includes entries that were already disabled before this call.
		/// </summary>
		public HNQueueEntryCollection DisablePendingQueueEntriesByPubId(HNString pubId)
		{
			try
			{
				HNQueueEntryCollection hnQueueEntryCollection = new HNQueueEntryCollection();

				HNQueueEntry hnQueueEntry;
				SqlDataReader sqlDataReader = null;

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// The update must run first so that the select below already sees the rows it
				// changed.
				sqlBuilder.Append("update MI_QUEUE set");
				sqlBuilder.Append(" STATUS = 'Disabled'");
				sqlBuilder.Append(" where");
				sqlBuilder.Append(" STATUS = @STATUS and");
				// The subquery limits the change to queue rows whose DOC_ID is a version of this
				// publication in MI_MAIN. Queue rows for documents that are not in MI_MAIN are not
				// touched.
				sqlBuilder.Append(" DOC_ID in (select DOC_ID from MI_MAIN where PUB_ID = @PUB_ID)");

				sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
				// The Pending status text comes from HNStatus, while 'Disabled' is a literal here
				// and in the select below. Both must keep the same spelling as the values stored
				// in MI_QUEUE.
				sqlCommand.Parameters["@STATUS"].Value = HNQueueEntry.HNStatus.Pending.ToSql();
				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// The count of rows disabled is not kept. The caller learns the outcome only from
				// the Disabled set returned below.
				sqlCommand.ExecuteNonQuery();

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				sqlBuilder.Append(" DOC_ID, PRIORITY, PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, STATUS, KT_SERVER, RETRY_FAILED");
				sqlBuilder.Append(" from MI_QUEUE where");
				sqlBuilder.Append(" STATUS = 'Disabled' and");
				sqlBuilder.Append(" DOC_ID in (select DOC_ID from MI_MAIN where PUB_ID = @PUB_ID)");
				// PRIORITY is a Bit, so descending order puts entries with priority 1 first.
				// Example: entries (0, day 1), (1, day 5) and (1, day 2) come back as (1, day 2),
				// (1, day 5), (0, day 1).
				sqlBuilder.Append(" order by PRIORITY desc, PUB_DATE");

				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlDataReader = sqlCommand.ExecuteReader();

				while (sqlDataReader.Read())
				{
					int i = 0;

					// DOC_ID is read at ordinal 0 because the result spans several documents. The
					// other eight columns follow at ordinals 1 to 8.
					hnQueueEntry = new HNQueueEntry(new HNString(sqlDataReader, i++));
					hnQueueEntry.Priority = new HNBoolean(sqlDataReader, i++);
					hnQueueEntry.PubDate = new HNDateTime(sqlDataReader, i++);
					hnQueueEntry.PubAction = new HNString(sqlDataReader, i++);
					hnQueueEntry.Audience = new HNString(sqlDataReader, i++);
					hnQueueEntry.Effective = new HNBoolean(sqlDataReader, i++);
					hnQueueEntry.Status = new HNString(sqlDataReader, i++);
					hnQueueEntry.KtServer = new HNString(sqlDataReader, i++);
					// RETRY_FAILED is read as HNInt16, the counterpart of the SmallInt parameter
					// used when queue entries are inserted.
					hnQueueEntry.RetryFailed = new HNInt16(sqlDataReader, i++);

					hnQueueEntryCollection.Add(hnQueueEntry);
				}

				sqlDataReader.Close();

				return hnQueueEntryCollection;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// The folder-scoped counterpart of DisablePendingQueueEntriesByPubId, with the same two
		/// steps and the same kind of result.
		/// </summary>
		public HNQueueEntryCollection DisablePendingQueueEntriesByFolderId(HNString folderId)
		{
			try
			{
				HNQueueEntryCollection hnQueueEntryCollection = new HNQueueEntryCollection();

				HNQueueEntry hnQueueEntry;
				SqlDataReader sqlDataReader;

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("update MI_QUEUE set");
				sqlBuilder.Append(" STATUS = 'Disabled'");
				sqlBuilder.Append(" where");
				sqlBuilder.Append(" STATUS = @STATUS and");
				// The scope is every queue row whose DOC_ID belongs to an MI_MAIN row with this
				// FOLDER_ID, which may span several publications.
				sqlBuilder.Append(" DOC_ID in (select DOC_ID from MI_MAIN where FOLDER_ID = @FOLDER_ID)");

				sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@STATUS"].Value = HNQueueEntry.HNStatus.Pending.ToSql();
				sqlCommand.Parameters.Add("@FOLDER_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@FOLDER_ID"].Value = folderId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlCommand.ExecuteNonQuery();

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				sqlBuilder.Append(" DOC_ID, PRIORITY, PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, STATUS, KT_SERVER, RETRY_FAILED");
				sqlBuilder.Append(" from MI_QUEUE where");
				sqlBuilder.Append(" STATUS = 'Disabled' and");
				sqlBuilder.Append(" DOC_ID in (select DOC_ID from MI_MAIN where FOLDER_ID = @FOLDER_ID)");
				sqlBuilder.Append(" order by PRIORITY desc, PUB_DATE");

				sqlCommand.Parameters.Add("@FOLDER_ID", System.Data.SqlDbType.VarChar);
				// @FOLDER_ID is bound again because Clear removed the update's parameters.
				sqlCommand.Parameters["@FOLDER_ID"].Value = folderId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();

				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					int i = 0;

					hnQueueEntry = new HNQueueEntry(new HNString(sqlDataReader, i++));
					hnQueueEntry.Priority = new HNBoolean(sqlDataReader, i++);
					hnQueueEntry.PubDate = new HNDateTime(sqlDataReader, i++);
					hnQueueEntry.PubAction = new HNString(sqlDataReader, i++);
					hnQueueEntry.Audience = new HNString(sqlDataReader, i++);
					hnQueueEntry.Effective = new HNBoolean(sqlDataReader, i++);
					hnQueueEntry.Status = new HNString(sqlDataReader, i++);
					hnQueueEntry.KtServer = new HNString(sqlDataReader, i++);
					hnQueueEntry.RetryFailed = new HNInt16(sqlDataReader, i++);

					hnQueueEntryCollection.Add(hnQueueEntry);
				}

				sqlDataReader.Close();

				return hnQueueEntryCollection;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Sets the Disabled entries of a publication back to Pending. This undoes
		/// DisablePendingQueueEntriesByPubId, but it also re-enables entries that were disabled by
		/// another path.
		/// </summary>
		public void EnablePendingQueueEntriesByPubId(HNString pubId)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("update MI_QUEUE set");
				// Here Pending is bound through @STATUS and 'Disabled' is the literal. This is the
				// reverse of the disable methods, which bind Pending as the value being searched
				// for.
				sqlBuilder.Append(" STATUS = @STATUS");
				sqlBuilder.Append(" where");
				sqlBuilder.Append(" STATUS = 'Disabled' and ");
				sqlBuilder.Append(" DOC_ID in (select DOC_ID from MI_MAIN where PUB_ID = @PUB_ID)");

				sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@STATUS"].Value = HNQueueEntry.HNStatus.Pending.ToSql();
				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// Nothing is returned, and the number of rows re-enabled is not reported.
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Returns true when any queue entry of the publication has the status 'In Progress'. It
		/// reads only the first row.
		/// </summary>
		public bool HasCurrentlyProcessedQueueEntriesByPubId(HNString pubId)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// The In Progress status text is formatted into the SQL as a quoted literal, and
				// only @PUB_ID is a parameter. The inner join means a queue row counts only when
				// its document exists in MI_MAIN.
				sqlBuilder.AppendFormat("select q.DOC_ID from MI_MAIN as m inner join MI_QUEUE as q on q.DOC_ID = m.DOC_ID where m.PUB_ID = @PUB_ID and q.STATUS = '{0}'",
					HNQueueEntry.HNStatus.InProgressValue);
				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.ToSql();
				sqlCommand.CommandText = sqlBuilder.ToString();

				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				// The first Read is enough to answer. Other matching rows, one per queue entry,
				// are left unread when the reader closes.
				bool ret = sqlDataReader.Read();
				sqlDataReader.Close();

				return ret;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Returns true when any Completed or Failed queue entry exists. The argument is compared
		/// against m.PUB_ID, not DOC_ID, so the caller's value is matched as a publication id.
		/// </summary>
		public bool HasCompletedQueueEntriesByDocId(HNString docId)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// Completed and Failed both count, so the result is true even when every finished
				// entry of the publication failed. Both status texts come from HNStatus as quoted
				// literals.
				sqlBuilder.AppendFormat("select q.DOC_ID from MI_MAIN as m inner join MI_QUEUE as q on q.DOC_ID = m.DOC_ID where m.PUB_ID = @DOC_ID and (q.STATUS = '{0}' or q.STATUS = '{1}')",
					HNQueueEntry.HNStatus.CompletedValue, HNQueueEntry.HNStatus.FailedValue);
				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = docId.ToSql();
				sqlCommand.CommandText = sqlBuilder.ToString();

				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				bool ret = sqlDataReader.Read();
				sqlDataReader.Close();

				return ret;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Returns the queue entries of one document, highest priority first and then by
		/// publication date. Each optional filter that is null or has IsNull set is skipped.
		/// pubDate is a lower bound, compared with &gt;=, not an exact match.
		/// </summary>
		public HNQueueEntryCollection GetQueueEntriesByDocId(HNString docId, HNDateTime pubDate, HNString pubAction, HNString audience, HNBoolean effective, HNString status)
		{
			try
			{
				HNQueueEntryCollection hnQueueEntryCollection = new HNQueueEntryCollection();

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// Example: with only status given, the WHERE clause reads " STATUS = @STATUS and
				// DOC_ID = @DOC_ID"; with all five filters null or IsNull, it is just " DOC_ID =
				// @DOC_ID".
				sqlBuilder.Append("select");
				sqlBuilder.Append(" PRIORITY, PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, STATUS, KT_SERVER, RETRY_FAILED");
				sqlBuilder.Append(" from MI_QUEUE where");
				if ((pubDate != null) && (pubDate.IsNull == false))
				{
					sqlBuilder.Append(" PUB_DATE >= @PUB_DATE and");
				}
				if ((pubAction != null) && (pubAction.IsNull == false))
				{
					sqlBuilder.Append(" PUB_ACTION = @PUB_ACTION and");
				}
				if ((audience != null) && (audience.IsNull == false))
				{
					sqlBuilder.Append(" AUDIENCE = @AUDIENCE and");
				}
				if ((effective != null) && (effective.IsNull == false))
				{
					sqlBuilder.Append(" EFFECTIVE = @EFFECTIVE and");
				}
				if ((status != null) && (status.IsNull == false))
				{
					sqlBuilder.Append(" STATUS = @STATUS and");
				}
				// The mandatory DOC_ID condition ends the WHERE clause, so that the trailing "
				// and" of the optional conditions is always followed by a term.
				sqlBuilder.Append(" DOC_ID = @DOC_ID");
				sqlBuilder.Append(" order by PRIORITY desc, PUB_DATE");

				if ((pubDate != null) && (pubDate.IsNull == false))
				{
					sqlCommand.Parameters.Add("@PUB_DATE", System.Data.SqlDbType.DateTime);
					// The lower bound is bound as DateTime, matching the type PUB_DATE gets when
					// queue entries are inserted.
					sqlCommand.Parameters["@PUB_DATE"].Value = pubDate.ToSql();
				}
				if ((pubAction != null) && (pubAction.IsNull == false))
				{
					sqlCommand.Parameters.Add("@PUB_ACTION", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@PUB_ACTION"].Value = pubAction.ToSql();
				}
				if ((audience != null) && (audience.IsNull == false))
				{
					sqlCommand.Parameters.Add("@AUDIENCE", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@AUDIENCE"].Value = audience.ToSql();
				}
				if ((effective != null) && (effective.IsNull == false))
				{
					sqlCommand.Parameters.Add("@EFFECTIVE", System.Data.SqlDbType.Bit);
					sqlCommand.Parameters["@EFFECTIVE"].Value = effective.ToSql();
				}
				if ((status != null) && (status.IsNull == false))
				{
					sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@STATUS"].Value = status.ToSql();
				}
				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				// DOC_ID is always bound, matching the mandatory term that closes the WHERE
				// clause.
				sqlCommand.Parameters["@DOC_ID"].Value = docId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();

				HNQueueEntry hnQueueEntry;
				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					int i = 0;

					// DOC_ID is not selected, so every entry takes the argument, and the ordinals
					// start at PRIORITY.
					hnQueueEntry = new HNQueueEntry(docId);
					hnQueueEntry.Priority = new HNBoolean(sqlDataReader, i++);
					hnQueueEntry.PubDate = new HNDateTime(sqlDataReader, i++);
					hnQueueEntry.PubAction = new HNString(sqlDataReader, i++);
					hnQueueEntry.Audience = new HNString(sqlDataReader, i++);
					hnQueueEntry.Effective = new HNBoolean(sqlDataReader, i++);
					hnQueueEntry.Status = new HNString(sqlDataReader, i++);
					hnQueueEntry.KtServer = new HNString(sqlDataReader, i++);
					hnQueueEntry.RetryFailed = new HNInt16(sqlDataReader, i++);

					hnQueueEntryCollection.Add(hnQueueEntry);
				}

				sqlDataReader.Close();

				// An empty collection, never null, is returned when nothing matches.
				return hnQueueEntryCollection;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// The same as GetQueueEntriesByDocId, but across all documents of a publication. DOC_ID is
		/// read per row at ordinal 0.
		/// </summary>
		public HNQueueEntryCollection GetQueueEntriesByPubId(HNString pubId, HNDateTime pubDate, HNString pubAction, HNString audience, HNBoolean effective, HNString status)
		{
			try
			{
				HNQueueEntryCollection hnQueueEntryCollection = new HNQueueEntryCollection();

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				sqlBuilder.Append(" DOC_ID, PRIORITY, PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, STATUS, KT_SERVER, RETRY_FAILED");
				sqlBuilder.Append(" from MI_QUEUE where");
				if ((pubDate != null) && (pubDate.IsNull == false))
				{
					sqlBuilder.Append(" PUB_DATE >= @PUB_DATE and");
				}
				if ((pubAction != null) && (pubAction.IsNull == false))
				{
					sqlBuilder.Append(" PUB_ACTION = @PUB_ACTION and");
				}
				if ((audience != null) && (audience.IsNull == false))
				{
					sqlBuilder.Append(" AUDIENCE = @AUDIENCE and");
				}
				if ((effective != null) && (effective.IsNull == false))
				{
					sqlBuilder.Append(" EFFECTIVE = @EFFECTIVE and");
				}
				if ((status != null) && (status.IsNull == false))
				{
					sqlBuilder.Append(" STATUS = @STATUS and");
				}
				// The membership subquery takes the place of "DOC_ID = @DOC_ID" as the mandatory
				// term that closes the chain of " and" conditions.
				sqlBuilder.Append(" DOC_ID in (select DOC_ID from MI_MAIN where PUB_ID = @PUB_ID)");
				sqlBuilder.Append(" order by PRIORITY desc, PUB_DATE");

				if ((pubDate != null) && (pubDate.IsNull == false))
				{
					sqlCommand.Parameters.Add("@PUB_DATE", System.Data.SqlDbType.DateTime);
					sqlCommand.Parameters["@PUB_DATE"].Value = pubDate.ToSql();
				}
				if ((pubAction != null) && (pubAction.IsNull == false))
				{
					sqlCommand.Parameters.Add("@PUB_ACTION", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@PUB_ACTION"].Value = pubAction.ToSql();
				}
				if ((audience != null) && (audience.IsNull == false))
				{
					sqlCommand.Parameters.Add("@AUDIENCE", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@AUDIENCE"].Value = audience.ToSql();
				}
				if ((effective != null) && (effective.IsNull == false))
				{
					sqlCommand.Parameters.Add("@EFFECTIVE", System.Data.SqlDbType.Bit);
					sqlCommand.Parameters["@EFFECTIVE"].Value = effective.ToSql();
				}
				if ((status != null) && (status.IsNull == false))
				{
					sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@STATUS"].Value = status.ToSql();
				}
				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();

				HNQueueEntry hnQueueEntry;
				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					int i = 0;

					// DOC_ID is read at ordinal 0 because the rows may belong to several documents
					// of the publication.
					hnQueueEntry = new HNQueueEntry(new HNString(sqlDataReader, i++));
					hnQueueEntry.Priority = new HNBoolean(sqlDataReader, i++);
					hnQueueEntry.PubDate = new HNDateTime(sqlDataReader, i++);
					hnQueueEntry.PubAction = new HNString(sqlDataReader, i++);
					hnQueueEntry.Audience = new HNString(sqlDataReader, i++);
					hnQueueEntry.Effective = new HNBoolean(sqlDataReader, i++);
					hnQueueEntry.Status = new HNString(sqlDataReader, i++);
					hnQueueEntry.KtServer = new HNString(sqlDataReader, i++);
					hnQueueEntry.RetryFailed = new HNInt16(sqlDataReader, i++);

					hnQueueEntryCollection.Add(hnQueueEntry);
				}

				sqlDataReader.Close();

				return hnQueueEntryCollection;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// The folder-scoped version of the queue query. It has no ORDER BY, so the order of the
		/// result is not defined.
		/// </summary>
		public HNQueueEntryCollection GetQueueEntriesByFolderId(HNString folderId, HNDateTime pubDate, HNString pubAction, HNString audience, HNBoolean effective, HNString status)
		{
			try
			{
				HNQueueEntryCollection hnQueueEntryCollection = new HNQueueEntryCollection();

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("select");
				sqlBuilder.Append(" DOC_ID, PRIORITY, PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, STATUS, KT_SERVER, RETRY_FAILED");
				sqlBuilder.Append(" from MI_QUEUE where");
				if ((pubDate != null) && (pubDate.IsNull == false))
				{
					sqlBuilder.Append(" PUB_DATE >= @PUB_DATE and");
				}
				if ((pubAction != null) && (pubAction.IsNull == false))
				{
					sqlBuilder.Append(" PUB_ACTION = @PUB_ACTION and");
				}
				if ((audience != null) && (audience.IsNull == false))
				{
					sqlBuilder.Append(" AUDIENCE = @AUDIENCE and");
				}
				if ((effective != null) && (effective.IsNull == false))
				{
					sqlBuilder.Append(" EFFECTIVE = @EFFECTIVE and");
				}
				if ((status != null) && (status.IsNull == false))
				{
					sqlBuilder.Append(" STATUS = @STATUS and");
				}
				// The statement ends right after this subquery, so callers that need an order must
				// sort the collection themselves.
				sqlBuilder.Append(" DOC_ID in (select DOC_ID from MI_MAIN where FOLDER_ID = @FOLDER_ID)");

				if ((pubDate != null) && (pubDate.IsNull == false))
				{
					sqlCommand.Parameters.Add("@PUB_DATE", System.Data.SqlDbType.DateTime);
					sqlCommand.Parameters["@PUB_DATE"].Value = pubDate.ToSql();
				}
				if ((pubAction != null) && (pubAction.IsNull == false))
				{
					sqlCommand.Parameters.Add("@PUB_ACTION", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@PUB_ACTION"].Value = pubAction.ToSql();
				}
				if ((audience != null) && (audience.IsNull == false))
				{
					sqlCommand.Parameters.Add("@AUDIENCE", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@AUDIENCE"].Value = audience.ToSql();
				}
				if ((effective != null) && (effective.IsNull == false))
				{
					sqlCommand.Parameters.Add("@EFFECTIVE", System.Data.SqlDbType.Bit);
					sqlCommand.Parameters["@EFFECTIVE"].Value = effective.ToSql();
				}
				if ((status != null) && (status.IsNull == false))
				{
					sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@STATUS"].Value = status.ToSql();
				}
				sqlCommand.Parameters.Add("@FOLDER_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@FOLDER_ID"].Value = folderId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();

				HNQueueEntry hnQueueEntry;
				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					int i = 0;

					hnQueueEntry = new HNQueueEntry(new HNString(sqlDataReader, i++));
					hnQueueEntry.Priority = new HNBoolean(sqlDataReader, i++);
					hnQueueEntry.PubDate = new HNDateTime(sqlDataReader, i++);
					hnQueueEntry.PubAction = new HNString(sqlDataReader, i++);
					hnQueueEntry.Audience = new HNString(sqlDataReader, i++);
					hnQueueEntry.Effective = new HNBoolean(sqlDataReader, i++);
					hnQueueEntry.Status = new HNString(sqlDataReader, i++);
					hnQueueEntry.KtServer = new HNString(sqlDataReader, i++);
					hnQueueEntry.RetryFailed = new HNInt16(sqlDataReader, i++);

					hnQueueEntryCollection.Add(hnQueueEntry);
				}

				sqlDataReader.Close();

				return hnQueueEntryCollection;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Marks the document's 'In Progress' queue entries as 'Cancel'. These status texts must
		/// match what the queue processor writes and checks.
		/// </summary>
		public void CancelCurrentlyProcessedQueueEntriesByDocId(HNString docId)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// The table name is written in brackets here, unlike most queue statements, and
				// still names MI_QUEUE. The Cancel text is formatted in as a quoted literal.
				sqlBuilder.AppendFormat("update [MI_QUEUE] set STATUS = '{0}'", HNQueueEntry.HNStatus.CancelValue);
				// Only this document's In Progress entries change. Pending, Disabled, Completed
				// and Failed entries keep their status.
				sqlBuilder.AppendFormat(" where DOC_ID = @DOC_ID and STATUS = '{0}'",
					HNQueueEntry.HNStatus.InProgressValue);

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = docId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// The subquery collects the documents of the publication that have an In Progress entry.
		/// The outer update then sets only the In Progress entries of those documents to
		/// 'Cancel'.
		/// </summary>
		public void CancelCurrentlyProcessedQueueEntriesByPubId(HNString pubId)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.AppendFormat("update [MI_QUEUE] set STATUS = '{0}'", HNQueueEntry.HNStatus.CancelValue);
				// The same InProgressValue fills both {0} placeholders, in the outer STATUS test
				// and in the join. The outer test keeps the other statuses of a matched document
				// unchanged. Example: for a document with one In Progress and one Pending entry,
				// only the first is set to Cancel.
				sqlBuilder.AppendFormat(" where STATUS = '{0}' and DOC_ID in(select m.DOC_ID from MI_MAIN as m inner join MI_QUEUE as q on q.DOC_ID=m.DOC_ID where m.PUB_ID=@PUB_ID and q.STATUS='{0}')", HNQueueEntry.HNStatus.InProgressValue);
				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.ToSql();
				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// The folder version of the cancel. As in the pub-id version, only the In Progress queue
		/// entries of a matched document are set to 'Cancel'.
		/// </summary>
		public void CancelCurrentlyProcessedQueueEntriesByFolderId(HNString folderId)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.AppendFormat("update [MI_QUEUE] set STATUS = '{0}'", HNQueueEntry.HNStatus.CancelValue);
				// FOLDER_ID replaces PUB_ID in the join, and both {0} placeholders again take
				// InProgressValue.
				sqlBuilder.AppendFormat(" where STATUS = '{0}' and DOC_ID in (select m.DOC_ID from MI_MAIN as m inner join MI_QUEUE as q on q.DOC_ID=m.DOC_ID where m.FOLDER_ID=@FOLDER_ID and q.STATUS='{0}')",
					HNQueueEntry.HNStatus.InProgressValue);

				sqlCommand.Parameters.Add("@FOLDER_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@FOLDER_ID"].Value = folderId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// A queue entry is identified by DOC_ID, PUB_DATE, PUB_ACTION, AUDIENCE and EFFECTIVE.
		/// Status, priority and server are not part of the key. A NULL in any key field never
		/// matches with "=", so such an entry is reported as missing.
		/// </summary>
		public bool ExistsQueueEntry(HNQueueEntry hnQueueEntry)
		{
			// ret is declared before the try so the single return can follow the catch. On failure
			// the catch rethrows and ret is never returned.
			bool ret = false;

			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// STATUS is selected only so the query returns rows. Its value is never read.
				sqlBuilder.Append("select STATUS from MI_QUEUE");
				sqlBuilder.Append(" where DOC_ID=@DOC_ID and PUB_DATE=@PUB_DATE and PUB_ACTION=@PUB_ACTION and AUDIENCE=@AUDIENCE and EFFECTIVE=@EFFECTIVE");

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = hnQueueEntry.DocId.ToSql();
				sqlCommand.Parameters.Add("@PUB_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@PUB_DATE"].Value = hnQueueEntry.PubDate.ToSql();
				sqlCommand.Parameters.Add("@PUB_ACTION", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ACTION"].Value = hnQueueEntry.PubAction.ToSql();
				sqlCommand.Parameters.Add("@AUDIENCE", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@AUDIENCE"].Value = hnQueueEntry.Audience.ToSql();
				sqlCommand.Parameters.Add("@EFFECTIVE", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@EFFECTIVE"].Value = hnQueueEntry.Effective.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();

				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				// True as soon as one row matches the five key columns, whatever its STATUS.
				ret = sqlDataReader.Read();
				sqlDataReader.Close();
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}

			return ret;
		}

		/// <summary>
		/// Updates only STATUS, for the rows that match the same five-column key used by
		/// ExistsQueueEntry and DeleteQueueEntry.
		/// </summary>
		public void UpdateQueueEntryStatus(HNQueueEntry hnQueueEntry)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// Every row that matches the key gets the new status, so rows sharing the same key
				// change together.
				sqlBuilder.Append("update MI_QUEUE set STATUS=@STATUS");
				sqlBuilder.Append(" where DOC_ID=@DOC_ID and PUB_DATE=@PUB_DATE and PUB_ACTION=@PUB_ACTION and AUDIENCE=@AUDIENCE and EFFECTIVE=@EFFECTIVE");

				sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
				// The status is written as given. This method does not compare it with the
				// HNStatus values.
				sqlCommand.Parameters["@STATUS"].Value = hnQueueEntry.Status.ToSql();
				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = hnQueueEntry.DocId.ToSql();
				// @PRIORITY is added but the SQL text never refers to it. SQL Server ignores
				// parameters that the statement does not use.
				sqlCommand.Parameters.Add("@PRIORITY", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@PRIORITY"].Value = hnQueueEntry.Priority.ToSql();
				sqlCommand.Parameters.Add("@PUB_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@PUB_DATE"].Value = hnQueueEntry.PubDate.ToSql();
				sqlCommand.Parameters.Add("@PUB_ACTION", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ACTION"].Value = hnQueueEntry.PubAction.ToSql();
				sqlCommand.Parameters.Add("@AUDIENCE", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@AUDIENCE"].Value = hnQueueEntry.Audience.ToSql();
				sqlCommand.Parameters.Add("@EFFECTIVE", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@EFFECTIVE"].Value = hnQueueEntry.Effective.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// No row count is checked, so a key with no match changes nothing and raises no
				// error. ExistsQueueEntry answers whether the key is present.
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Inserts one queue entry exactly as given. No duplicate check is made here, so callers
		/// use ExistsQueueEntry first when a duplicate must be avoided.
		/// </summary>
		public void InsertQueueEntry(HNQueueEntry hnQueueEntry)
		{
			// This is built before the try block so the catch block can log it. It stays empty
			// when formatting itself throws, for example on a null field.
			string infoQueueEntry = "";

			try
			{
				// Effective is logged as lower-case "true" or "false", and PubDate through its
				// XmlValue form. The text names the entry by the same five fields that form its
				// queue key.
				infoQueueEntry = string.Format("{0},{1},{2},{3},{4}", hnQueueEntry.PubAction.Value, hnQueueEntry.PubDate.XmlValue, hnQueueEntry.DocId.Value, hnQueueEntry.Effective.Value.ToString().ToLower(), hnQueueEntry.Audience.Value);
				HnLogger.Verbose(traceCategory, string.Format("Inserting queue entry [{0}]", infoQueueEntry));

				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("insert into MI_QUEUE (");
				// Nine columns and nine parameters in the same order, so the entry's STATUS,
				// PRIORITY and RETRY_FAILED are stored exactly as the caller set them.
				sqlBuilder.Append(" DOC_ID,  PRIORITY,  PUB_DATE,  PUB_ACTION,  AUDIENCE,  EFFECTIVE,  STATUS,  KT_SERVER,  RETRY_FAILED");
				sqlBuilder.Append(") values (");
				sqlBuilder.Append("@DOC_ID, @PRIORITY, @PUB_DATE, @PUB_ACTION, @AUDIENCE, @EFFECTIVE, @STATUS, @KT_SERVER, @RETRY_FAILED");
				sqlBuilder.Append(")");

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = hnQueueEntry.DocId.ToSql();
				sqlCommand.Parameters.Add("@PRIORITY", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@PRIORITY"].Value = hnQueueEntry.Priority.ToSql();
				sqlCommand.Parameters.Add("@PUB_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@PUB_DATE"].Value = hnQueueEntry.PubDate.ToSql();
				sqlCommand.Parameters.Add("@PUB_ACTION", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ACTION"].Value = hnQueueEntry.PubAction.ToSql();
				sqlCommand.Parameters.Add("@AUDIENCE", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@AUDIENCE"].Value = hnQueueEntry.Audience.ToSql();
				sqlCommand.Parameters.Add("@EFFECTIVE", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@EFFECTIVE"].Value = hnQueueEntry.Effective.ToSql();
				sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@STATUS"].Value = hnQueueEntry.Status.ToSql();
				sqlCommand.Parameters.Add("@KT_SERVER", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@KT_SERVER"].Value = hnQueueEntry.KtServer.ToSql();
				sqlCommand.Parameters.Add("@RETRY_FAILED", System.Data.SqlDbType.SmallInt);
				sqlCommand.Parameters["@RETRY_FAILED"].Value = hnQueueEntry.RetryFailed.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlCommand.ExecuteNonQuery();

				HnLogger.Verbose(traceCategory, string.Format("Queue entry successfully inserted [{0}]", infoQueueEntry));
			}
			catch (Exception x)
			{
				// This failure line carries the entry text but not x.Message, unlike the
				// main-entry logs. The message remains available in the inner exception.
				HnLogger.Verbose(traceCategory, string.Format("Failed to insert queue entry [{0}]", infoQueueEntry));
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Deletes every row that matches the five-column queue key. A NULL key field matches
		/// nothing.
		/// </summary>
		public void DeleteQueueEntry(HNQueueEntry hnQueueEntry)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				// All five key conditions are joined with and. Example: two rows that differ only
				// in STATUS or PRIORITY both match and are both deleted.
				sqlBuilder.Append("delete from MI_QUEUE where ");
				sqlBuilder.Append(" DOC_ID = @DOC_ID and");
				sqlBuilder.Append(" PUB_DATE = @PUB_DATE and");
				sqlBuilder.Append(" PUB_ACTION = @PUB_ACTION and");
				sqlBuilder.Append(" AUDIENCE = @AUDIENCE and");
				sqlBuilder.Append(" EFFECTIVE = @EFFECTIVE");

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = hnQueueEntry.DocId.ToSql();
				sqlCommand.Parameters.Add("@PUB_DATE", System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters["@PUB_DATE"].Value = hnQueueEntry.PubDate.ToSql();
				sqlCommand.Parameters.Add("@PUB_ACTION", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ACTION"].Value = hnQueueEntry.PubAction.ToSql();
				sqlCommand.Parameters.Add("@AUDIENCE", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@AUDIENCE"].Value = hnQueueEntry.Audience.ToSql();
				sqlCommand.Parameters.Add("@EFFECTIVE", System.Data.SqlDbType.Bit);
				sqlCommand.Parameters["@EFFECTIVE"].Value = hnQueueEntry.Effective.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// No row count is returned, so a delete that matched nothing cannot be told apart
				// from one that removed rows.
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Deletes the Pending queue entries of one document. The subquery also requires the
		/// document to still exist in MI_MAIN.
		/// </summary>
		public void DeletePendingQueueEntriesByDocId(HNString docId)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("delete from MI_QUEUE where ");
				sqlBuilder.Append(" STATUS = @STATUS and");
				sqlBuilder.Append(" DOC_ID in (select DOC_ID from MI_MAIN where DOC_ID = @DOC_ID)");

				sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
				// Only rows with the Pending text are removed. In Progress, Disabled, Cancel,
				// Completed and Failed rows of the document remain.
				sqlCommand.Parameters["@STATUS"].Value = HNQueueEntry.HNStatus.Pending.ToSql();
				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = docId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				// The subquery yields at most this one DOC_ID, and only while MI_MAIN still holds
				// it.
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Deletes the Pending queue entries of every MI_MAIN document that carries this PUB_ID,
		/// across all its versions. Rows with any other status remain, and queue rows whose
		/// document is not in MI_MAIN are not matched.
		/// </summary>
		public void DeletePendingQueueEntriesByPubId(HNString pubId)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("delete from MI_QUEUE where ");
				sqlBuilder.Append(" STATUS = @STATUS and");
				sqlBuilder.Append(" DOC_ID in (select DOC_ID from MI_MAIN where PUB_ID = @PUB_ID)");

				sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@STATUS"].Value = HNQueueEntry.HNStatus.Pending.ToSql();
				sqlCommand.Parameters.Add("@PUB_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@PUB_ID"].Value = pubId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception x)
			{
				// This is the only method that also logs a warning to systemLog before rethrowing,
				// so it needs SystemLog to be set.
				systemLog.CreateWarning("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]");
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Deletes the Pending queue entries of every MI_MAIN document with this FOLDER_ID, which
		/// may cover several publications. Its catch block only wraps the error and writes nothing
		/// to systemLog, so SystemLog need not be set for this method.
		/// </summary>
		public void DeletePendingQueueEntriesByFolderId(HNString folderId)
		{
			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder = new StringBuilder();
				sqlBuilder.Append("delete from MI_QUEUE where ");
				sqlBuilder.Append(" STATUS = @STATUS and");
				sqlBuilder.Append(" DOC_ID in (select DOC_ID from MI_MAIN where FOLDER_ID = @FOLDER_ID)");

				sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@STATUS"].Value = HNQueueEntry.HNStatus.Pending.ToSql();
				sqlCommand.Parameters.Add("@FOLDER_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@FOLDER_ID"].Value = folderId.ToSql();

				sqlCommand.CommandText = sqlBuilder.ToString();
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Deletes the document's queue entries with exactly the given status. A null status
		/// matches nothing, because "= NULL" is never true.
		/// </summary>
		public void DeleteQueueEntriesByDocId(HNString docId, HNString status)
		{
			// The builder is replaced before the try, so even a failure in Parameters.Clear
			// reports this method's still-empty SQL rather than the previous method's text.
			sqlBuilder = new StringBuilder();

			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder.Append("delete from MI_QUEUE where DOC_ID = @DOC_ID AND STATUS = @STATUS");
				// CommandText is assigned before the parameters are added. Nothing executes until
				// ExecuteNonQuery, so the order of these setup steps does not matter.
				sqlCommand.CommandText = sqlBuilder.ToString();

				sqlCommand.Parameters.Add("@DOC_ID", System.Data.SqlDbType.VarChar);
				sqlCommand.Parameters["@DOC_ID"].Value = docId.ToSql();
				sqlCommand.Parameters.Add("@STATUS", System.Data.SqlDbType.VarChar);
				// status is not tested for null, unlike the optional filters elsewhere. A null
				// status reference throws here and is wrapped by the catch block.
				sqlCommand.Parameters["@STATUS"].Value = status.ToSql();

				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Picks the profile for a document type. When a row exists for docType, it wins over the
		/// 'default' row. Otherwise the 'default' row is used. When docType is null, only the
		/// 'default' row is queried. Returns null when neither row exists.
		/// </summary>
		public HNProfileEntry GetProfileEntry(HNString docType)
		{
			// The builder is reset outside the try, as in DeleteQueueEntriesByDocId, so the error
			// text never shows another method's SQL.
			sqlBuilder = new StringBuilder();

			try
			{
				sqlCommand.Parameters.Clear();
				sqlBuilder.Append("select");
				sqlBuilder.Append(" DOC_TYPE, TRANSFORMER, PUB_CATEGORY, LANGUAGE, PUB_DATABASE_PROD, URL_TARGET_PROD, TRANSFORMED_FORMAT, TRANSFORMED_OPTIONS, XSLT, FLASH_FORMAT, FLASH_OPTIONS,");
				sqlBuilder.Append(" PDF_FORMAT, PDFA_FORMAT, PDF_OPTIONS, HTML_FORMAT, HTML_OPTIONS, SOURCE_FORMAT, SOURCE_OPTIONS, SCHEMA_NAME, NOTIFICATION_EMAIL_APP,");
				sqlBuilder.Append(" NOTIFICATION_EMAIL_PROD, EFFECTIVE_VERSION_MANAGEMENT, EFFECTIVE_VERSION_RETENTION, NON_EFFECTIVE_VERSION_RETENTION, PUBLICATION_READERS");
				sqlBuilder.Append(" from MI_DTPROFILES where");
				// Only IsNull is tested, with no null check on the reference itself. A null
				// docType reference throws here and is wrapped by the catch block.
				if (docType.IsNull == false)
				{
					sqlCommand.Parameters.Add("@DOC_TYPE", System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters["@DOC_TYPE"].Value = docType.ToSql();
					// The parameter is added in the same branch as its condition, so a null
					// docType leaves no unused parameter.
					sqlBuilder.Append(" DOC_TYPE = @DOC_TYPE or");
				}
				// Example: when a docType is given, the clause becomes " where DOC_TYPE =
				// @DOC_TYPE or DOC_TYPE = 'default'", which can return the specific row, the
				// default row, or both.
				sqlBuilder.Append(" DOC_TYPE = 'default'");

				sqlCommand.CommandText = sqlBuilder.ToString();

				HNProfileEntry hnProfileEntry, hnDefaultProfileEntry;
				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				hnDefaultProfileEntry = null;
				while (sqlDataReader.Read())
				{
					int i = 0;

					// DOC_TYPE at ordinal 0 is the value the selection test below compares with
					// 'default'.
					hnProfileEntry = new HNProfileEntry(new HNString(sqlDataReader, i++));
					hnProfileEntry.Transformer = new HNString(sqlDataReader, i++);
					hnProfileEntry.PubCategory = new HNString(sqlDataReader, i++);
					hnProfileEntry.Language = new HNString(sqlDataReader, i++);
					hnProfileEntry.PubDatabaseProd = new HNString(sqlDataReader, i++);
					hnProfileEntry.UrlTargetProd = new HNString(sqlDataReader, i++);
					hnProfileEntry.TransformedFormat = new HNBoolean(sqlDataReader, i++);
					hnProfileEntry.TransformedOptions = new HNString(sqlDataReader, i++);
					hnProfileEntry.Xslt = new HNString(sqlDataReader, i++);
					hnProfileEntry.FlashFormat = new HNBoolean(sqlDataReader, i++);
					hnProfileEntry.FlashOptions = new HNString(sqlDataReader, i++);
					hnProfileEntry.PdfFormat = new HNBoolean(sqlDataReader, i++);
					hnProfileEntry.PdfAFormat = new HNBoolean(sqlDataReader, i++);
					hnProfileEntry.PdfOptions = new HNString(sqlDataReader, i++);
					hnProfileEntry.HtmlFormat = new HNBoolean(sqlDataReader, i++);
					hnProfileEntry.HtmlOptions = new HNString(sqlDataReader, i++);
					hnProfileEntry.SourceFormat = new HNBoolean(sqlDataReader, i++);
					hnProfileEntry.SourceOptions = new HNString(sqlDataReader, i++);
					hnProfileEntry.SchemaName = new HNString(sqlDataReader, i++);
					hnProfileEntry.NotificationEmailApp = new HNString(sqlDataReader, i++);
					hnProfileEntry.NotificationEmailProd = new HNString(sqlDataReader, i++);
					hnProfileEntry.EffectiveVersionManagement = new HNBoolean(sqlDataReader, i++);
					// EFFECTIVE_VERSION_RETENTION is read as a 16-bit number, while
					// NON_EFFECTIVE_VERSION_RETENTION is read as a string. Each wrapper must match
					// its column's type.
					hnProfileEntry.EffectiveVersionRetention = new HNInt16(sqlDataReader, i++);
					hnProfileEntry.NonEffectiveVersionRetention = new HNString(sqlDataReader, i++);
					hnProfileEntry.PublicationReaders = new HNString(sqlDataReader, i++);

					// A specific row always replaces the current pick. A 'default' row is taken
					// only when nothing has been picked yet. This gives the right result in either
					// row order. If several specific rows exist, the last one read wins.
					if ((hnDefaultProfileEntry == null) || (hnProfileEntry.DocType.Value != "default"))
					{
						hnDefaultProfileEntry = hnProfileEntry;
					}
				}

				sqlDataReader.Close();

				// Null when the reader returned no row at all.
				return hnDefaultProfileEntry;
			}
			catch (Exception x)
			{
				throw new Exception("SQL statement on MasterIndex database failed." + Environment.NewLine + "[" + sqlBuilder.ToString() + "]", x);
			}
		}

		/// <summary>
		/// Limits a string to maximumSize characters. A null HNString or a null value becomes an
		/// empty HNString. A value shorter than the limit comes back as a copy. Otherwise it is cut
		/// and ends in "...". For example, "abcdefghij" with a limit of 8 becomes "abcde...", which
		/// is 8 characters.
		/// </summary>
		public static HNString EnsureMaximumSize(HNString hnString, int maximumSize)
		{
			if (hnString == null)
			{
				// A null reference and a null Value both give a new empty HNString, never null, so
				// callers can use the result without a check.
				return new HNString();
			}
			if (hnString.Value == null)
			{
				return new HNString();
			}
			// This test uses "<", so a value exactly maximumSize long still goes down the
			// truncation path. With a limit of 5, "abcde" becomes "ab...".
			if (hnString.Value.Length < maximumSize)
			{
				// Example: "abc" with a limit of 8 returns a new HNString holding "abc", never the
				// argument object itself.
				return new HNString(hnString.Value);
			}

			// Below 4 there is no room for the dots plus at least one character, so the value is
			// cut without the "..." suffix.
			if (maximumSize < 4)
			{
				// Example: "abcdef" with a limit of 3 gives "abc". A limit of 0 gives an empty
				// string, and a negative limit makes Substring throw ArgumentOutOfRangeException,
				// which this method does not catch.
				return (HNString)hnString.Value.Substring(0, maximumSize);
			}
			// Trailing spaces are trimmed before the "..." is added, so the result can be shorter
			// than maximumSize. For example, "abc   xyz" with a limit of 8 cuts to "abc  ", trims
			// to "abc" and gives "abc...".
			return new HNString(hnString.Value.Substring(0, maximumSize - 3).TrimEnd(' ') + "...");
		}

		/// <summary>
		/// Reads a whole file into memory. Returns null for an empty path or a file that does not
		/// exist.
		/// </summary>
		public static byte[] GetBinaryFileContent(string filePath)
		{
			// Only the exact empty string is tested here. A null path passes this test and
			// File.Exists then returns false for it, so null also yields null.
			if (filePath == "")
			{
				return null;
			}

			if (File.Exists(filePath) == false)
			{
				return null;
			}

			byte[] ret = null;
			FileStream f = null;

			try
			{
				// OpenOrCreate is combined with read-only access, and the file has already been
				// checked to exist. The stream is closed in the finally block even when the read
				// throws.
				f = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Read);
				// The buffer is sized from the length at open time, so an empty file gives a
				// zero-length array, not null.
				ret = new byte[f.Length];
				// The length is converted to int, so a file of 2 GB or more makes Convert throw an
				// OverflowException.
				f.Read(ret, 0, Convert.ToInt32(f.Length));
			}
			finally
			{
				if (f != null)
				{
					f.Close();
				}
			}
			// Null means no path or no such file. Exceptions from opening or reading propagate
			// unwrapped, unlike in the database methods, which add the SQL text.
			return ret;
		}
	}
}
