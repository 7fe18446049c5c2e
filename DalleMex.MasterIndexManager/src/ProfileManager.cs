/*
 * Reads and writes document-type profile rows in the SQL Server table MI_DTPROFILES, and lists
 * schema names from MI_SCHEMA for use in web list controls. Each database method first clears the
 * shared static LastExecutionMessage, opens its own connection, catches most failures, and reports
 * them as text in that field instead of throwing, so callers should check it after every call.
 * Most methods read the connection string once from the "ConString" app setting and cache it in
 * the static ConnectionString; GetSchemas and DeleteProfile read the setting on every call. The
 * insert and update methods loop over a profile collection and run one parameterised statement per
 * profile. For each row they append an HTML progress line to LastExecutionMessage and write an
 * event log entry naming the signed-in user. GetProfiles returns the rows as an XmlDocument built
 * from the server's FOR XML AUTO output.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Diagnostics;
using System.Web.UI.WebControls;
using System.Security.Principal;
using System.Data.SqlTypes;

namespace DalleMex.MasterIndexManager
{
	/// <summary>
	/// Summary description for MIProfileManager.
	/// </summary>
	public class ProfileManager: ManagerBase
	{

		/// <summary>
		/// Connection string cache: an empty value means it has not been loaded yet.
		/// GetProfileView, InsertProfiles, UpdateProfiles and GetProfiles fill it from "ConString"
		/// on first use, and a caller can assign it beforehand to point those methods elsewhere.
		/// Being static, it is shared by every caller in the process.
		/// </summary>
		public static string ConnectionString = "";
		/// <summary>
		/// Holds the outcome of the last call made by any caller, because it is static. After a
		/// successful insert or update it holds HTML fragments such as "&lt;b&gt;INVOICE&lt;/b&gt;
		/// - Inserted.&lt;br&gt;", and on failure it holds text starting with "ERROR:". It stays
		/// empty after a successful read or delete.
		/// </summary>
		public static string LastExecutionMessage = "";

		/// <summary>
		/// Returns the Name of the identity attached to the current thread's principal; the write
		/// methods put it into their audit event log messages.
		/// </summary>
		public static string GetCurrentSignedUser()
		{
			return System.Threading.Thread.CurrentPrincipal.Identity.Name;
		}


		/// <summary>
		/// Builds one ListItem per row of MI_SCHEMA, with the schema name as both text and value,
		/// in the ascending order given by ORDER BY. If a row fails, for example because GetString
		/// throws on a NULL name, the items read so far are returned together with an error
		/// message.
		/// </summary>
		public static ListItemCollection GetSchemas()
		{
			LastExecutionMessage = "";
			
			SqlConnection cn = null;
			SqlDataReader dr = null;
			ListItemCollection schemas = new ListItemCollection();

			try
			{
				// Reads the setting directly on every call and ignores the cached ConnectionString
				// field.
				String connectionstring = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
				cn = new SqlConnection(connectionstring);
				SqlCommand cm = new SqlCommand("SELECT SCHEMA_NAME " +
					"FROM MI_SCHEMA " +
					"ORDER BY SCHEMA_NAME", cn);
				
				cn.Open();

				dr = cm.ExecuteReader();
				while(dr.Read()) 
				{
					ListItem item = new ListItem(dr.GetString(0), dr.GetString(0));
					schemas.Add(item);
				}

			}
			catch (Exception e)
			{
				// LastExecutionMessage was cleared at the top of the method, so this holds just
				// the one error; the partly filled list is still returned below.
				LastExecutionMessage = LastExecutionMessage + "ERROR: Find Schema: " + e.Message;
			}
			finally
			{
				// Either object may still be null if construction or Open failed, so each is
				// checked before the reader is closed and then the connection.
				if (dr != null && !dr.IsClosed) dr.Close();
				if (cn != null && cn.State == ConnectionState.Open) cn.Close();
			}

			return schemas;

		}


		/// <summary>
		/// Read all profiles from Profile Table.
		/// </summary>
		/// <returns></returns>
		public static DataView GetProfileView()
		{

			LastExecutionMessage = "";

			DataView dv = new DataView();

			DataSet ds = new DataSet(); 
			// Makes string comparisons in RowFilter, Sort and Find on this table case-sensitive,
			// so a filter on DOC_TYPE = 'abc' does not match a row holding 'ABC'.
			ds.CaseSensitive = true;

			// Lazy load of the cached connection string shared with the other profile methods.
			if(ConnectionString.Length == 0)
				ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
			
			SqlConnection conn = new SqlConnection(ConnectionString);


			try
			{

				// Unlike GetProfiles, this column list also includes ROWVERSION_COLUMN, so the
				// view carries that column as well.
				string selectSQL = "SELECT DOC_TYPE, TRANSFORMER, LANGUAGE, PUB_CATEGORY, PUB_DATABASE_PROD, URL_TARGET_PROD," 
					+ " TRANSFORMED_FORMAT, XSLT, XML_TRANSFORMED_FORMAT, XML_TRANSFORMED_OPTIONS, XML_XSLT, HTML_FORMAT, HTML_OPTIONS,"
					+ " PDF_FORMAT,PDFA_FORMAT, PDF_OPTIONS, SOURCE_FORMAT, SOURCE_OPTIONS, SCHEMA_NAME, NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD,"
					+ " EFFECTIVE_VERSION_MANAGEMENT, EFFECTIVE_VERSION_RETENTION, NON_EFFECTIVE_VERSION_RETENTION, PUBLICATION_READERS, ROWVERSION_COLUMN,"
					+ " TRANSFORMED_OPTIONS, USE_DTPROFILE_VALUES,FLASH_FORMAT,FLASH_OPTIONS,AUDIO_FORMAT,AUDIO_OPTIONS "
					+ " FROM MI_DTPROFILES";

				SqlCommand cmd = new SqlCommand();
				cmd.CommandText = selectSQL;
				cmd.Connection = conn;
     
				// Create the DataAdapter & DataSet
				SqlDataAdapter da = new SqlDataAdapter(cmd);

				// Fill the DataSet.
				da.Fill(ds, "MI_DTPROFILES");

					
				// Fill opens and closes the closed connection by itself, and the name passed to
				// Fill is the key used to pick the filled table here.
				dv.Table  = ds.Tables["MI_DTPROFILES"];	

				// The finally block still runs after this return, so the connection is closed on
				// the success path as well.
				return dv;

			}
			catch (Exception e)
			{
				LastExecutionMessage = "ERROR: " + e.Message;
			}
			finally
			{
				conn.Close();
			}
			
	
			// If it gets to here there has been some error
			return dv;
			
		}


		/// <summary>
		/// Inserts each profile with the same parameterised INSERT over one open connection. The
		/// statements are not wrapped in a transaction, so when one fails, the profiles already
		/// inserted stay in the table and the rest of the loop is skipped. LastExecutionMessage
		/// then holds only the error, not the earlier success lines.
		/// </summary>
		public static void InsertProfiles(MIProfiles profiles)
		{

			LastExecutionMessage = "";

			// ConfigurationManager.AppSettings and ConfigurationSettings.AppSettings, used
			// elsewhere in this class, read the same appSettings section.
			if(ConnectionString.Length == 0)
				ConnectionString = ConfigurationManager.AppSettings["ConString"];

			SqlConnection conn = new SqlConnection(ConnectionString);

			SqlCommand cm = new SqlCommand();

			StringBuilder SQLStatement = new StringBuilder();

			try
			{
				// Open connection
				cm.Connection = conn;
				// If Open throws, the catch logs the error and finally calls Close on the
				// still-closed connection, which does nothing.
				cm.Connection.Open();

				#region SQLStatements
				// One Statement for Update & Insert
				SQLStatement.Append("INSERT INTO MI_DTPROFILES ");
				// The column names must appear in the same order as the @-placeholders in the
				// values list, because SQL pairs them by position.
				SQLStatement.Append(" ( "); 
				SQLStatement.Append(" DOC_TYPE, ");
				SQLStatement.Append(" TRANSFORMER, ");
				SQLStatement.Append(" PUB_CATEGORY, ");
				SQLStatement.Append(" LANGUAGE, ");
				SQLStatement.Append(" PUB_DATABASE_PROD, ");
				SQLStatement.Append(" URL_TARGET_PROD, ");
				SQLStatement.Append(" TRANSFORMED_FORMAT, ");
				SQLStatement.Append(" TRANSFORMED_OPTIONS, ");
				SQLStatement.Append(" XSLT, ");
				SQLStatement.Append(" XML_TRANSFORMED_FORMAT, ");
				SQLStatement.Append(" XML_TRANSFORMED_OPTIONS, ");
				SQLStatement.Append(" XML_XSLT, ");
				SQLStatement.Append(" HTML_FORMAT, ");
				SQLStatement.Append(" HTML_OPTIONS, ");
				SQLStatement.Append(" PDF_FORMAT, ");
				SQLStatement.Append(" PDFA_FORMAT, ");
				SQLStatement.Append(" PDF_OPTIONS, ");
				SQLStatement.Append(" SOURCE_FORMAT, ");
				SQLStatement.Append(" SOURCE_OPTIONS, ");
				SQLStatement.Append(" SCHEMA_NAME, ");
				SQLStatement.Append(" NOTIFICATION_EMAIL_APP, ");
				SQLStatement.Append(" NOTIFICATION_EMAIL_PROD, ");
				SQLStatement.Append(" EFFECTIVE_VERSION_MANAGEMENT, ");
				SQLStatement.Append(" EFFECTIVE_VERSION_RETENTION, ");
				SQLStatement.Append(" NON_EFFECTIVE_VERSION_RETENTION, ");
				SQLStatement.Append(" PUBLICATION_READERS, ");
				SQLStatement.Append(" USE_DTPROFILE_VALUES, ");
				SQLStatement.Append(" FLASH_FORMAT, ");
				SQLStatement.Append(" FLASH_OPTIONS, ");
				SQLStatement.Append(" AUDIO_FORMAT, ");
				SQLStatement.Append(" AUDIO_OPTIONS ");

				SQLStatement.Append(" ) values" );
				// Parameters are bound by name, so the order of Parameters.Add calls in the loop
				// does not have to follow this list; FLASH and AUDIO are added before SOURCE
				// there, for example.
				SQLStatement.Append(" ( @DOC_TYPE, ");
				SQLStatement.Append(" @TRANSFORMER, ");
				SQLStatement.Append(" @PUB_CATEGORY, ");
				SQLStatement.Append(" @LANGUAGE, ");
				SQLStatement.Append(" @PUB_DATABASE_PROD, ");
				SQLStatement.Append(" @URL_TARGET_PROD, ");
				SQLStatement.Append(" @TRANSFORMED_FORMAT, ");
				SQLStatement.Append(" @TRANSFORMED_OPTIONS, ");
				SQLStatement.Append(" @XSLT, ");
				SQLStatement.Append(" @XML_TRANSFORMED_FORMAT, ");
				SQLStatement.Append(" @XML_TRANSFORMED_OPTIONS, ");
				SQLStatement.Append(" @XML_XSLT, ");
				SQLStatement.Append(" @HTML_FORMAT, ");
				SQLStatement.Append(" @HTML_OPTIONS, ");
				SQLStatement.Append(" @PDF_FORMAT, ");
				SQLStatement.Append(" @PDFA_FORMAT, ");
				SQLStatement.Append(" @PDF_OPTIONS, ");
				SQLStatement.Append(" @SOURCE_FORMAT, ");
				SQLStatement.Append(" @SOURCE_OPTIONS, ");
				SQLStatement.Append(" @SCHEMA_NAME, ");
				SQLStatement.Append(" @NOTIFICATION_EMAIL_APP, ");
				SQLStatement.Append(" @NOTIFICATION_EMAIL_PROD, ");
				SQLStatement.Append(" @EFFECTIVE_VERSION_MANAGEMENT, ");
				SQLStatement.Append(" @EFFECTIVE_VERSION_RETENTION, ");
				SQLStatement.Append(" @NON_EFFECTIVE_VERSION_RETENTION, ");
				SQLStatement.Append(" @PUBLICATION_READERS, ");
				SQLStatement.Append(" @USE_DTPROFILE_VALUES, ");
				SQLStatement.Append(" @FLASH_FORMAT, ");
				SQLStatement.Append(" @FLASH_OPTIONS, ");
				SQLStatement.Append(" @AUDIO_FORMAT, ");
				SQLStatement.Append(" @AUDIO_OPTIONS) ");
				#endregion


				// Insert or update profile for each document type
				cm.CommandText = SQLStatement.ToString();
				
				// Parameters are cleared on each pass, so every name is bound exactly once, with
				// this profile's value.
				foreach (MIProfile profile in profiles)
				{
					// Assign the value to the parameters 

					cm.Parameters.Clear();
					cm.Parameters.Add( "@DOC_TYPE", SqlDbType.VarChar);
					cm.Parameters["@DOC_TYPE"].Value = profile.DOC_TYPE;

					cm.Parameters.Add( "@TRANSFORMER", SqlDbType.VarChar);
					// An empty string is stored as the profile's DBNullValue rather than as an
					// empty string. The .Length check throws NullReferenceException when the
					// property is null, and the outer catch then stops the loop. DOC_TYPE and
					// PUB_DATABASE_PROD are passed through with no such mapping.
					cm.Parameters["@TRANSFORMER"].Value = (profile.TRANSFORMER.Length==0)? profile.DBNullValue : profile.TRANSFORMER;

					cm.Parameters.Add( "@PUB_CATEGORY", SqlDbType.VarChar);
					cm.Parameters["@PUB_CATEGORY"].Value = (profile.PUB_CATEGORY.Length==0)? profile.DBNullValue : profile.PUB_CATEGORY;

					cm.Parameters.Add( "@LANGUAGE", SqlDbType.VarChar);
					cm.Parameters["@LANGUAGE"].Value = (profile.LANGUAGE.Length==0)? profile.DBNullValue : profile.LANGUAGE;

					cm.Parameters.Add( "@PUB_DATABASE_PROD", SqlDbType.VarChar);
					cm.Parameters["@PUB_DATABASE_PROD"].Value = profile.PUB_DATABASE_PROD;

					cm.Parameters.Add( "@URL_TARGET_PROD", SqlDbType.VarChar);
					cm.Parameters["@URL_TARGET_PROD"].Value = (profile.URL_TARGET_PROD.Length==0)? profile.DBNullValue : profile.URL_TARGET_PROD;

					cm.Parameters.Add( "@TRANSFORMED_FORMAT", SqlDbType.Bit);
					// Bit parameters take the profile's flag values directly; they have no
					// empty-value mapping.
					cm.Parameters["@TRANSFORMED_FORMAT"].Value = profile.TRANSFORMED_FORMAT;

					cm.Parameters.Add( "@TRANSFORMED_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@TRANSFORMED_OPTIONS"].Value = (profile.TRANSFORMED_OPTIONS.Length==0)? profile.DBNullValue : profile.TRANSFORMED_OPTIONS;

					cm.Parameters.Add( "@XSLT", SqlDbType.VarChar);
					cm.Parameters["@XSLT"].Value = (profile.XSLT.Length==0)? profile.DBNullValue : profile.XSLT;

					cm.Parameters.Add( "@XML_TRANSFORMED_FORMAT", SqlDbType.Bit);
					cm.Parameters["@XML_TRANSFORMED_FORMAT"].Value = profile.XML_TRANSFORMED_FORMAT;

					cm.Parameters.Add( "@XML_TRANSFORMED_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@XML_TRANSFORMED_OPTIONS"].Value = (profile.XML_TRANSFORMED_OPTIONS.Length==0)? profile.DBNullValue : profile.XML_TRANSFORMED_OPTIONS;

					cm.Parameters.Add( "@XML_XSLT", SqlDbType.VarChar);
					cm.Parameters["@XML_XSLT"].Value = (profile.XML_XSLT.Length==0)? profile.DBNullValue : profile.XML_XSLT;

					cm.Parameters.Add( "@HTML_FORMAT", SqlDbType.Bit);
					cm.Parameters["@HTML_FORMAT"].Value = profile.HTML_FORMAT;

					cm.Parameters.Add( "@HTML_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@HTML_OPTIONS"].Value = (profile.HTML_OPTIONS.Length==0)? profile.DBNullValue : profile.HTML_OPTIONS;

					cm.Parameters.Add( "@PDF_FORMAT", SqlDbType.Bit);
					cm.Parameters["@PDF_FORMAT"].Value = profile.PDF_FORMAT;

					cm.Parameters.Add( "@PDFA_FORMAT", SqlDbType.Bit);
					cm.Parameters["@PDFA_FORMAT"].Value = profile.PDFA_FORMAT;

					cm.Parameters.Add( "@PDF_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@PDF_OPTIONS"].Value = (profile.PDF_OPTIONS.Length==0)? profile.DBNullValue : profile.PDF_OPTIONS;

					cm.Parameters.Add( "@FLASH_FORMAT", SqlDbType.Bit);
					cm.Parameters["@FLASH_FORMAT"].Value = profile.FLASH_FORMAT;
					
					cm.Parameters.Add( "@FLASH_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@FLASH_OPTIONS"].Value = (profile.FLASH_OPTIONS.Length==0)? profile.DBNullValue : profile.FLASH_OPTIONS;

					cm.Parameters.Add( "@AUDIO_FORMAT", SqlDbType.Bit);
					cm.Parameters["@AUDIO_FORMAT"].Value = profile.AUDIO_FORMAT;

					cm.Parameters.Add( "@AUDIO_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@AUDIO_OPTIONS"].Value = (profile.AUDIO_OPTIONS.Length==0)? profile.DBNullValue : profile.AUDIO_OPTIONS;

					cm.Parameters.Add( "@SOURCE_FORMAT", SqlDbType.Bit);
					cm.Parameters["@SOURCE_FORMAT"].Value = profile.SOURCE_FORMAT;

					cm.Parameters.Add( "@SOURCE_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@SOURCE_OPTIONS"].Value = (profile.SOURCE_OPTIONS.Length==0)? profile.DBNullValue : profile.SOURCE_OPTIONS;

					cm.Parameters.Add( "@SCHEMA_NAME", SqlDbType.VarChar);
					cm.Parameters["@SCHEMA_NAME"].Value = (profile.SCHEMA_NAME.Length==0)? profile.DBNullValue : profile.SCHEMA_NAME;
					
					cm.Parameters.Add( "@NOTIFICATION_EMAIL_APP", SqlDbType.VarChar);
					cm.Parameters["@NOTIFICATION_EMAIL_APP"].Value = (profile.NOTIFICATION_EMAIL_APP.Length==0)? profile.DBNullValue : profile.NOTIFICATION_EMAIL_APP;

					cm.Parameters.Add( "@NOTIFICATION_EMAIL_PROD", SqlDbType.VarChar);
					cm.Parameters["@NOTIFICATION_EMAIL_PROD"].Value = (profile.NOTIFICATION_EMAIL_PROD.Length==0)? profile.DBNullValue : profile.NOTIFICATION_EMAIL_PROD;

					cm.Parameters.Add( "@EFFECTIVE_VERSION_MANAGEMENT", SqlDbType.Bit);
					cm.Parameters["@EFFECTIVE_VERSION_MANAGEMENT"].Value = profile.EFFECTIVE_VERSION_MANAGEMENT;

					cm.Parameters.Add( "@EFFECTIVE_VERSION_RETENTION", SqlDbType.SmallInt);
					// -1 is the value that marks "no retention", and it is sent as DBNullValue.
					// Any other value goes into a SmallInt parameter, so it has to fit in
					// -32768..32767.
					cm.Parameters["@EFFECTIVE_VERSION_RETENTION"].Value = (profile.EFFECTIVE_VERSION_RETENTION==-1)? profile.DBNullValue : profile.EFFECTIVE_VERSION_RETENTION;

					// Bound as VarChar, unlike the SmallInt retention above; its .Length test
					// shows the profile holds it as a string.
					cm.Parameters.Add( "@NON_EFFECTIVE_VERSION_RETENTION", SqlDbType.VarChar);
					cm.Parameters["@NON_EFFECTIVE_VERSION_RETENTION"].Value = (profile.NON_EFFECTIVE_VERSION_RETENTION.Length==0)? profile.DBNullValue : profile.NON_EFFECTIVE_VERSION_RETENTION;

					cm.Parameters.Add( "@PUBLICATION_READERS", SqlDbType.VarChar);
					cm.Parameters["@PUBLICATION_READERS"].Value = (profile.PUBLICATION_READERS.Length==0)? profile.DBNullValue : profile.PUBLICATION_READERS;

					cm.Parameters.Add( "@USE_DTPROFILE_VALUES",SqlDbType.Bit);
					cm.Parameters["@USE_DTPROFILE_VALUES"].Value = profile.USE_DTPROFILE_VALUES;

					// Execute
					cm.ExecuteNonQuery();
					// Added only after ExecuteNonQuery returns, so each line marks a row that was
					// actually written.
					LastExecutionMessage = LastExecutionMessage + "<b>"+ profile.DOC_TYPE + "</b> - Inserted.<br>";

					// Write Profile File creation
					string theEvent = string.Format(
						"{0} has inserted the following profile entry '{1}' in the Profile Administration Area",
						new string [] {GetCurrentSignedUser(),profile.DOC_TYPE});
					// A failure to write the audit entry is swallowed, so the loop goes on to the
					// next profile after this one's row is already written.
					try
					{
						EventLog.WriteEntry("DalleMex HNMI - Insert Evt", theEvent,EventLogEntryType.Information);
					}
					catch{}


				}
				
			}
			catch (Exception e)
			{
				// log -> server event
				try
				{
					// Logs under a different source name from the per-row audit entries; this
					// write is also swallowed if it fails.
					EventLog.WriteEntry("MIProfileManager", e.Message, EventLogEntryType.Error);
				}
				catch{}


				// Replaces rather than appends, so the progress lines of profiles already inserted
				// are lost from the message, even though those rows stay in the table.
				LastExecutionMessage = "ERROR: File couldn't be inserted/imported, administrators see the system event log.\r\n" + e.Message;
			}
			finally
			{
				// Runs on both paths and closes the single connection shared by every statement in
				// the loop.
				cm.Connection.Close();
			}



		}


		/// <summary>
		/// Upsert keyed on DOC_TYPE. For each profile it first runs a SELECT to see whether a row
		/// exists, then runs either the UPDATE or the INSERT built below, all on one connection and
		/// without a transaction. As in InsertProfiles, the first failure ends the loop and
		/// replaces the progress text with the error.
		/// </summary>
		public static void UpdateProfiles(MIProfiles profiles)
		{
			LastExecutionMessage = "";

			if(ConnectionString.Length == 0)
				ConnectionString = ConfigurationManager.AppSettings["ConString"];

			SqlConnection conn = new SqlConnection(ConnectionString);

			SqlCommand cm = new SqlCommand();

			StringBuilder SQLStatement = new StringBuilder();

			try
			{
				// Open connection
				cm.Connection = conn;
				cm.Connection.Open();

				// One Statement for Update
				SQLStatement.Append("update MI_DTPROFILES");
				// DOC_TYPE is not in the SET list, so this statement cannot change a profile's
				// document type; it only changes the other columns of matching rows.
				SQLStatement.Append(" set ");
				SQLStatement.Append(" TRANSFORMER=@TRANSFORMER, ");
				SQLStatement.Append(" PUB_CATEGORY=@PUB_CATEGORY, ");
				// The brackets quote the column name as an identifier; GetProfiles quotes it the
				// same way.
				SQLStatement.Append(" [LANGUAGE]=@LANGUAGE, ");
				SQLStatement.Append(" PUB_DATABASE_PROD=@PUB_DATABASE_PROD, ");
				SQLStatement.Append(" URL_TARGET_PROD=@URL_TARGET_PROD, ");
				SQLStatement.Append(" TRANSFORMED_FORMAT=@TRANSFORMED_FORMAT, ");
				SQLStatement.Append(" TRANSFORMED_OPTIONS=@TRANSFORMED_OPTIONS, ");
				SQLStatement.Append(" XSLT=@XSLT, ");
				SQLStatement.Append(" XML_TRANSFORMED_FORMAT=@XML_TRANSFORMED_FORMAT, ");
				SQLStatement.Append(" XML_TRANSFORMED_OPTIONS=@XML_TRANSFORMED_OPTIONS, ");
				SQLStatement.Append(" XML_XSLT=@XML_XSLT, ");
				SQLStatement.Append(" HTML_FORMAT=@HTML_FORMAT, ");
				SQLStatement.Append(" HTML_OPTIONS=@HTML_OPTIONS, ");
				SQLStatement.Append(" PDF_FORMAT=@PDF_FORMAT, ");
				SQLStatement.Append(" PDFA_FORMAT=@PDFA_FORMAT, ");
				SQLStatement.Append(" PDF_OPTIONS=@PDF_OPTIONS, ");
				SQLStatement.Append(" SOURCE_FORMAT=@SOURCE_FORMAT, ");
				SQLStatement.Append(" SOURCE_OPTIONS=@SOURCE_OPTIONS, ");
				SQLStatement.Append(" SCHEMA_NAME=@SCHEMA_NAME, ");
				SQLStatement.Append(" NOTIFICATION_EMAIL_APP=@NOTIFICATION_EMAIL_APP, ");
				SQLStatement.Append(" NOTIFICATION_EMAIL_PROD=@NOTIFICATION_EMAIL_PROD, ");
				SQLStatement.Append(" EFFECTIVE_VERSION_MANAGEMENT=@EFFECTIVE_VERSION_MANAGEMENT, ");
				SQLStatement.Append(" EFFECTIVE_VERSION_RETENTION=@EFFECTIVE_VERSION_RETENTION, ");
				SQLStatement.Append(" NON_EFFECTIVE_VERSION_RETENTION=@NON_EFFECTIVE_VERSION_RETENTION, ");
				SQLStatement.Append(" PUBLICATION_READERS=@PUBLICATION_READERS, ");
				SQLStatement.Append(" USE_DTPROFILE_VALUES=@USE_DTPROFILE_VALUES, ");
				SQLStatement.Append(" FLASH_FORMAT=@FLASH_FORMAT, ");
				SQLStatement.Append(" FLASH_OPTIONS=@FLASH_OPTIONS, ");
				SQLStatement.Append(" AUDIO_FORMAT=@AUDIO_FORMAT, ");
				SQLStatement.Append(" AUDIO_OPTIONS=@AUDIO_OPTIONS ");

				// Every row whose DOC_TYPE matches gets the same new values.
				SQLStatement.Append(" where DOC_TYPE=@DOC_TYPE");

				
				// Insert Statement
				var SQLInsertStatement = new StringBuilder();
				// Uses the same column and placeholder lists as InsertProfiles, so the two must be
				// kept in step when columns change.
				SQLInsertStatement.Append("INSERT INTO MI_DTPROFILES ");
				SQLInsertStatement.Append(" ( "); 
				SQLInsertStatement.Append(" DOC_TYPE, ");
				SQLInsertStatement.Append(" TRANSFORMER, ");
				SQLInsertStatement.Append(" PUB_CATEGORY, ");
				SQLInsertStatement.Append(" LANGUAGE, ");
				SQLInsertStatement.Append(" PUB_DATABASE_PROD, ");
				SQLInsertStatement.Append(" URL_TARGET_PROD, ");
				SQLInsertStatement.Append(" TRANSFORMED_FORMAT, ");
				SQLInsertStatement.Append(" TRANSFORMED_OPTIONS, ");
				SQLInsertStatement.Append(" XSLT, ");
				SQLInsertStatement.Append(" XML_TRANSFORMED_FORMAT, ");
				SQLInsertStatement.Append(" XML_TRANSFORMED_OPTIONS, ");
				SQLInsertStatement.Append(" XML_XSLT, ");
				SQLInsertStatement.Append(" HTML_FORMAT, ");
				SQLInsertStatement.Append(" HTML_OPTIONS, ");
				SQLInsertStatement.Append(" PDF_FORMAT, ");
				SQLInsertStatement.Append(" PDFA_FORMAT, ");
				SQLInsertStatement.Append(" PDF_OPTIONS, ");
				SQLInsertStatement.Append(" SOURCE_FORMAT, ");
				SQLInsertStatement.Append(" SOURCE_OPTIONS, ");
				SQLInsertStatement.Append(" SCHEMA_NAME, ");
				SQLInsertStatement.Append(" NOTIFICATION_EMAIL_APP, ");
				SQLInsertStatement.Append(" NOTIFICATION_EMAIL_PROD, ");
				SQLInsertStatement.Append(" EFFECTIVE_VERSION_MANAGEMENT, ");
				SQLInsertStatement.Append(" EFFECTIVE_VERSION_RETENTION, ");
				SQLInsertStatement.Append(" NON_EFFECTIVE_VERSION_RETENTION, ");
				SQLInsertStatement.Append(" PUBLICATION_READERS, ");
				SQLInsertStatement.Append(" USE_DTPROFILE_VALUES, ");
				SQLInsertStatement.Append(" FLASH_FORMAT, ");
				SQLInsertStatement.Append(" FLASH_OPTIONS, ");
				SQLInsertStatement.Append(" AUDIO_FORMAT, ");
				SQLInsertStatement.Append(" AUDIO_OPTIONS ");

				SQLInsertStatement.Append(" ) values" );
				SQLInsertStatement.Append(" ( @DOC_TYPE, ");
				SQLInsertStatement.Append(" @TRANSFORMER, ");
				SQLInsertStatement.Append(" @PUB_CATEGORY, ");
				SQLInsertStatement.Append(" @LANGUAGE, ");
				SQLInsertStatement.Append(" @PUB_DATABASE_PROD, ");
				SQLInsertStatement.Append(" @URL_TARGET_PROD, ");
				SQLInsertStatement.Append(" @TRANSFORMED_FORMAT, ");
				SQLInsertStatement.Append(" @TRANSFORMED_OPTIONS, ");
				SQLInsertStatement.Append(" @XSLT, ");
				SQLInsertStatement.Append(" @XML_TRANSFORMED_FORMAT, ");
				SQLInsertStatement.Append(" @XML_TRANSFORMED_OPTIONS, ");
				SQLInsertStatement.Append(" @XML_XSLT, ");
				SQLInsertStatement.Append(" @HTML_FORMAT, ");
				SQLInsertStatement.Append(" @HTML_OPTIONS, ");
				SQLInsertStatement.Append(" @PDF_FORMAT, ");
				SQLInsertStatement.Append(" @PDFA_FORMAT, ");
				SQLInsertStatement.Append(" @PDF_OPTIONS, ");
				SQLInsertStatement.Append(" @SOURCE_FORMAT, ");
				SQLInsertStatement.Append(" @SOURCE_OPTIONS, ");
				SQLInsertStatement.Append(" @SCHEMA_NAME, ");
				SQLInsertStatement.Append(" @NOTIFICATION_EMAIL_APP, ");
				SQLInsertStatement.Append(" @NOTIFICATION_EMAIL_PROD, ");
				SQLInsertStatement.Append(" @EFFECTIVE_VERSION_MANAGEMENT, ");
				SQLInsertStatement.Append(" @EFFECTIVE_VERSION_RETENTION, ");
				SQLInsertStatement.Append(" @NON_EFFECTIVE_VERSION_RETENTION, ");
				SQLInsertStatement.Append(" @PUBLICATION_READERS, ");
				SQLInsertStatement.Append(" @USE_DTPROFILE_VALUES, ");
				SQLInsertStatement.Append(" @FLASH_FORMAT, ");
				SQLInsertStatement.Append(" @FLASH_OPTIONS, ");
				SQLInsertStatement.Append(" @AUDIO_FORMAT, ");
				SQLInsertStatement.Append(" @AUDIO_OPTIONS) ");
 
				// Both SQL texts are built once before the loop; each pass only swaps CommandText
				// and rebinds the parameters.
				foreach (MIProfile profile in profiles)
				{
					// Clears the previous profile's full parameter set before the one-parameter
					// existence query.
					cm.Parameters.Clear();
					
					// Check if there is a profile for the document type
					cm.CommandText = "select DOC_TYPE from MI_DTPROFILES where DOC_TYPE=@DOC_TYPE";
					cm.Parameters.Add( "@DOC_TYPE", SqlDbType.VarChar);
					cm.Parameters["@DOC_TYPE"].Value = profile.DOC_TYPE ?? string.Empty;
					SqlDataReader dr = cm.ExecuteReader();
					// Read returns true when at least one row matched. With DOC_TYPE "INVOICE"
					// already in the table, UPDATE is true and the UPDATE text is chosen;
					// otherwise the INSERT text is chosen.
					bool UPDATE = dr.Read();  // UPDATE=True if there is DOC_TYPE, else insert
					// The reader has to be closed before ExecuteNonQuery runs on the same
					// connection, because a connection without multiple active result sets allows
					// only one open reader.
					dr.Close();
					// Removes @DOC_TYPE again so that the full set below can be added without a
					// duplicate name.
					cm.Parameters.Clear();
					// Both texts use the same parameter names, so the binding code below serves
					// either statement.
					cm.CommandText = (UPDATE)? SQLStatement.ToString() : SQLInsertStatement.ToString();
 
					// Assign the value to the parameters 
					cm.Parameters.Add( "@DOC_TYPE", SqlDbType.VarChar);
					cm.Parameters["@DOC_TYPE"].Value = profile.DOC_TYPE;

					cm.Parameters.Add( "@TRANSFORMER", SqlDbType.VarChar);
					cm.Parameters["@TRANSFORMER"].Value = (profile.TRANSFORMER.Length==0)? profile.DBNullValue : profile.TRANSFORMER;

					cm.Parameters.Add( "@PUB_CATEGORY", SqlDbType.VarChar);
					cm.Parameters["@PUB_CATEGORY"].Value = (profile.PUB_CATEGORY.Length==0)? profile.DBNullValue : profile.PUB_CATEGORY;

					cm.Parameters.Add( "@LANGUAGE", SqlDbType.VarChar);
					cm.Parameters["@LANGUAGE"].Value = (profile.LANGUAGE.Length==0)? profile.DBNullValue : profile.LANGUAGE;

					cm.Parameters.Add( "@PUB_DATABASE_PROD", SqlDbType.VarChar);
					cm.Parameters["@PUB_DATABASE_PROD"].Value = profile.PUB_DATABASE_PROD;

					cm.Parameters.Add( "@URL_TARGET_PROD", SqlDbType.VarChar);
					cm.Parameters["@URL_TARGET_PROD"].Value = (profile.URL_TARGET_PROD.Length==0)? profile.DBNullValue : profile.URL_TARGET_PROD;

					cm.Parameters.Add( "@TRANSFORMED_FORMAT", SqlDbType.Bit);
					cm.Parameters["@TRANSFORMED_FORMAT"].Value = profile.TRANSFORMED_FORMAT;

					cm.Parameters.Add( "@TRANSFORMED_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@TRANSFORMED_OPTIONS"].Value = (profile.TRANSFORMED_OPTIONS.Length==0)? profile.DBNullValue : profile.TRANSFORMED_OPTIONS;

					cm.Parameters.Add( "@XSLT", SqlDbType.VarChar);
					cm.Parameters["@XSLT"].Value = (profile.XSLT.Length==0)? profile.DBNullValue : profile.XSLT;

					cm.Parameters.Add( "@XML_TRANSFORMED_FORMAT", SqlDbType.Bit);
					cm.Parameters["@XML_TRANSFORMED_FORMAT"].Value = profile.XML_TRANSFORMED_FORMAT;

					cm.Parameters.Add( "@XML_TRANSFORMED_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@XML_TRANSFORMED_OPTIONS"].Value = (profile.XML_TRANSFORMED_OPTIONS.Length==0)? profile.DBNullValue : profile.XML_TRANSFORMED_OPTIONS;

					cm.Parameters.Add( "@XML_XSLT", SqlDbType.VarChar);
					cm.Parameters["@XML_XSLT"].Value = (profile.XML_XSLT.Length==0)? profile.DBNullValue : profile.XML_XSLT;

					cm.Parameters.Add( "@HTML_FORMAT", SqlDbType.Bit);
					cm.Parameters["@HTML_FORMAT"].Value = profile.HTML_FORMAT;

					cm.Parameters.Add( "@HTML_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@HTML_OPTIONS"].Value = (profile.HTML_OPTIONS.Length==0)? profile.DBNullValue : profile.HTML_OPTIONS;

					cm.Parameters.Add( "@PDF_FORMAT", SqlDbType.Bit);
					cm.Parameters["@PDF_FORMAT"].Value = profile.PDF_FORMAT;

					cm.Parameters.Add( "@PDFA_FORMAT", SqlDbType.Bit);
					cm.Parameters["@PDFA_FORMAT"].Value = profile.PDFA_FORMAT;

					cm.Parameters.Add( "@PDF_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@PDF_OPTIONS"].Value = (profile.PDF_OPTIONS.Length==0)? profile.DBNullValue : profile.PDF_OPTIONS;

					cm.Parameters.Add( "@SOURCE_FORMAT", SqlDbType.Bit);
					cm.Parameters["@SOURCE_FORMAT"].Value = profile.SOURCE_FORMAT;

					cm.Parameters.Add( "@SOURCE_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@SOURCE_OPTIONS"].Value = (profile.SOURCE_OPTIONS.Length==0)? profile.DBNullValue : profile.SOURCE_OPTIONS;

					cm.Parameters.Add( "@SCHEMA_NAME", SqlDbType.VarChar);
					cm.Parameters["@SCHEMA_NAME"].Value = (profile.SCHEMA_NAME.Length==0)? profile.DBNullValue : profile.SCHEMA_NAME;
					
					cm.Parameters.Add( "@NOTIFICATION_EMAIL_APP", SqlDbType.VarChar);
					cm.Parameters["@NOTIFICATION_EMAIL_APP"].Value = (profile.NOTIFICATION_EMAIL_APP.Length==0)? profile.DBNullValue : profile.NOTIFICATION_EMAIL_APP;

					cm.Parameters.Add( "@NOTIFICATION_EMAIL_PROD", SqlDbType.VarChar);
					cm.Parameters["@NOTIFICATION_EMAIL_PROD"].Value = (profile.NOTIFICATION_EMAIL_PROD.Length==0)? profile.DBNullValue : profile.NOTIFICATION_EMAIL_PROD;

					cm.Parameters.Add( "@EFFECTIVE_VERSION_MANAGEMENT", SqlDbType.Bit);
					cm.Parameters["@EFFECTIVE_VERSION_MANAGEMENT"].Value = profile.EFFECTIVE_VERSION_MANAGEMENT;

					cm.Parameters.Add( "@EFFECTIVE_VERSION_RETENTION", SqlDbType.SmallInt);
					// Same -1 to DBNullValue mapping and SmallInt range as in InsertProfiles.
					cm.Parameters["@EFFECTIVE_VERSION_RETENTION"].Value = (profile.EFFECTIVE_VERSION_RETENTION==-1)? profile.DBNullValue : profile.EFFECTIVE_VERSION_RETENTION;

					cm.Parameters.Add( "@NON_EFFECTIVE_VERSION_RETENTION", SqlDbType.VarChar);
					cm.Parameters["@NON_EFFECTIVE_VERSION_RETENTION"].Value = (profile.NON_EFFECTIVE_VERSION_RETENTION.Length==0)? profile.DBNullValue : profile.NON_EFFECTIVE_VERSION_RETENTION;

					cm.Parameters.Add( "@PUBLICATION_READERS", SqlDbType.VarChar);
					cm.Parameters["@PUBLICATION_READERS"].Value = (profile.PUBLICATION_READERS.Length==0)? profile.DBNullValue : profile.PUBLICATION_READERS;

					cm.Parameters.Add( "@USE_DTPROFILE_VALUES",SqlDbType.Bit);
					cm.Parameters["@USE_DTPROFILE_VALUES"].Value = profile.USE_DTPROFILE_VALUES;

					cm.Parameters.Add( "@FLASH_FORMAT", SqlDbType.Bit);
					cm.Parameters["@FLASH_FORMAT"].Value = profile.FLASH_FORMAT;
					
					cm.Parameters.Add( "@FLASH_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@FLASH_OPTIONS"].Value = (profile.FLASH_OPTIONS.Length==0)? profile.DBNullValue : profile.FLASH_OPTIONS;

					cm.Parameters.Add( "@AUDIO_FORMAT", SqlDbType.Bit);
					cm.Parameters["@AUDIO_FORMAT"].Value = profile.AUDIO_FORMAT;

					cm.Parameters.Add( "@AUDIO_OPTIONS", SqlDbType.VarChar);
					cm.Parameters["@AUDIO_OPTIONS"].Value = (profile.AUDIO_OPTIONS.Length==0)? profile.DBNullValue : profile.AUDIO_OPTIONS;

					
					// Execute
					cm.ExecuteNonQuery();
					// Names the action actually taken, for example "<b>INVOICE</b> - successfully
					// updated.<br>".
					LastExecutionMessage = LastExecutionMessage + "<b>"+ profile.DOC_TYPE + "</b> - successfully " + (UPDATE? "updated" : "inserted") + ".<br>";

					// Write Profile File creation
					string theEvent = string.Format(
						"{0} has " + (UPDATE? "updated" : "inserted")+ " the following profile entry '{1}' in the Profile Administration Area",
						new string [] {GetCurrentSignedUser(),profile.DOC_TYPE});
					try
					{
						// Logging failures are swallowed so that the remaining profiles are still
						// processed.
						EventLog.WriteEntry("DalleMex HNMI - Update Evt", theEvent,EventLogEntryType.Information);
					}
					catch{}

					
				}
				
			}


			catch (Exception e)
			{
				// log -> server event
				try
				{
					EventLog.WriteEntry("MIProfileManager", e.Message, EventLogEntryType.Error);
				}
				catch{}


				// Overwrites the accumulated success lines, although the rows handled before the
				// failure stay written.
				LastExecutionMessage = "ERROR: File couldn't be updated, administrators see the system event log.\r\n" + e.Message;
			}
			finally
			{
				// Close connection
				cm.Connection.Close();
			}

		}


		/// <summary>
		/// Deletes a profile only when no MI_MAIN row uses its document type; otherwise it sets an
		/// "in use" error. A delete that matches no profile raises no error, so
		/// LastExecutionMessage stays empty.
		/// </summary>
		public static void DeleteProfile(String docType)
		{
			
			LastExecutionMessage = "";


			// Reads the setting directly and does not use or fill the cached ConnectionString.
			string connectionstring = ConfigurationManager.AppSettings["ConString"];
			SqlConnection cnn = new SqlConnection(connectionstring);
			SqlCommand cmd = new SqlCommand("select count(*) from MI_MAIN where DOC_TYPE = @Id", cnn);
			// The parameter is sized to 64 characters, and a longer input value is cut to that
			// size before it is sent, so only its first 64 characters are compared.
			cmd.Parameters.Add(new SqlParameter("@Id",
				SqlDbType.VarChar, 64));
			cmd.Parameters["@Id"].Value = docType;

			try
			{
				cmd.Connection.Open();
				// COUNT(*) comes back as an object, which is converted here. Zero means no MI_MAIN
				// row refers to the type, so deletion may go ahead; any positive count takes the
				// else branch.
				if (Convert.ToInt32(cmd.ExecuteScalar()) <= 0 )
				{
					// A new command on the same still-open connection, so the delete needs no
					// second Open.
					cmd = new SqlCommand("DELETE from MI_DTPROFILES where DOC_TYPE = @Id", cnn);
					cmd.Parameters.Add(new SqlParameter("@Id",
						SqlDbType.VarChar, 64));
					cmd.Parameters["@Id"].Value = docType;
					try
					{
						cmd.ExecuteNonQuery();

						// Write Profile File retirement
						string theEvent = string.Format(
							"{0} has deleted the following profile entry '{1}' in the Profile Administration Area",
							new string [] {GetCurrentSignedUser(),docType});
						try
						{
							EventLog.WriteEntry("DalleMex HNMI - Delete Evt", theEvent,EventLogEntryType.Information);
						}
						catch{}

					}
					catch (Exception e)
					{
						// Catches a failure of the DELETE itself, after the in-use check has
						// already passed.
						LastExecutionMessage = "ERROR: Could not update/delete document type profile." + e.Message;
					}
				}
				else
					LastExecutionMessage = "ERROR: Could not delete document type profile as it is still in use.";//Error Message
			}
			catch (Exception e)
			{
				// Catches failures to open the connection or to run the count query.
				LastExecutionMessage = "ERROR: Could not update/delete document type profile." + e.Message;
			}
			finally
			{
				// Closes only if Open succeeded, since the connection may never have opened.
				if (cnn.State == ConnectionState.Open) cnn.Close();
			}

		}



		public static XmlDocument GetProfiles(string[] docTypes)
		{
			LastExecutionMessage = "";

			if(ConnectionString.Length == 0)
				ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
			
			SqlConnection cnn = new SqlConnection(ConnectionString);
			SqlCommand cmd = new SqlCommand();


			try
			{
				cmd.Connection = cnn;

				String docConditions;

				String SQLStatement = "SELECT DOC_TYPE, TRANSFORMER, PUB_CATEGORY, [LANGUAGE], PUB_DATABASE_PROD, URL_TARGET_PROD, TRANSFORMED_FORMAT,";
				SQLStatement += " TRANSFORMED_OPTIONS, XSLT, XML_TRANSFORMED_FORMAT, XML_TRANSFORMED_OPTIONS, XML_XSLT, HTML_FORMAT, HTML_OPTIONS,";
				SQLStatement += " PDF_FORMAT, PDFA_FORMAT, PDF_OPTIONS, SOURCE_FORMAT, SOURCE_OPTIONS, SCHEMA_NAME, NOTIFICATION_EMAIL_APP, NOTIFICATION_EMAIL_PROD,";
				SQLStatement += " EFFECTIVE_VERSION_MANAGEMENT, EFFECTIVE_VERSION_RETENTION, NON_EFFECTIVE_VERSION_RETENTION, PUBLICATION_READERS, USE_DTPROFILE_VALUES,FLASH_FORMAT,FLASH_OPTIONS,AUDIO_FORMAT,AUDIO_OPTIONS";
				SQLStatement += " FROM MI_DTPROFILES";

				
				if (docTypes!=null)
				{
					// {0} is a string.Format placeholder that is replaced below with the list of
					// parameter names, not with the values themselves.
					SQLStatement += " WHERE DOC_TYPE IN ({0}) ";

					// Convert Profiles to The filter Document Type
					docConditions="";
					int docIndex = 0;
					foreach (string docType in docTypes)
					{
						// Post-increment makes the names @DocType0, @DocType1 and so on. For
						// {"A","B"}, docConditions becomes "@DocType0,@DocType1,".
						string paramName = "@DocType" + docIndex++;
						docConditions += paramName + ",";
						cmd.Parameters.Add(paramName, SqlDbType.VarChar);
						// A null element is matched as an empty string rather than being bound as
						// null.
						cmd.Parameters[paramName].Value = docType ?? string.Empty;
					}
					// Drops the trailing comma: "@DocType0,@DocType1," becomes
					// "@DocType0,@DocType1".
					docConditions = docConditions.Substring(0,docConditions.Length-1);
				
					// Produces "... WHERE DOC_TYPE IN (@DocType0,@DocType1) ". The statement has
					// no other braces, so Format changes nothing else.
					SQLStatement=string.Format(SQLStatement,docConditions);
				}
			
				// FOR XML AUTO makes SQL Server return one element per row, named after the table,
				// with columns as attributes; attributes for NULL columns are left out. The XML
				// may arrive split across several result rows.
				SQLStatement += " FOR XML AUTO";

				cmd.CommandText = SQLStatement;

				cnn.Open();

				// Execute
				SqlDataReader dr= cmd.ExecuteReader();
				// The server output is a fragment with one top-level element per profile, so it is
				// wrapped in a single root element that LoadXml will accept. With no matching rows
				// the result is an empty HNMI_PROFILE element.
				StringBuilder XMLDoc = new StringBuilder("<HNMI_PROFILE>");
				while(dr.Read()) 
				{
					// Joins every chunk of the first column, because the XML may be split across
					// several rows; Append returns the same builder, so the reassignment has no
					// further effect.
					XMLDoc = XMLDoc.Append(dr[0].ToString());
				}
				dr.Close();
				XMLDoc.Append("</HNMI_PROFILE>");

				XmlDocument doc = new XmlDocument();

				doc.LoadXml(XMLDoc.ToString());
				
				return doc;

			}
			catch (Exception e)
			{
				// log -> server event
				try
				{
					// Logs the failure to the event log; a failure to log is swallowed so that the
					// message below is still set.
					EventLog.WriteEntry("MIProfileManager", e.Message, EventLogEntryType.Error);

				}
				catch{}
				
				
				LastExecutionMessage = "ERROR: " + e.Message;

			}

			finally
			{
				// Close connection
				cnn.Close();
			}

			// Reached only when an exception was caught; the error text is in
			// LastExecutionMessage.
			return null;

		}




	}
}
