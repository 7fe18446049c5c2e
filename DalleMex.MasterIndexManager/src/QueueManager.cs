/*
 * Reads, adds, deletes and changes the status of rows in a SQL Server publication queue, for
 * display pages and for callers that supply their own connection and transaction. The read methods
 * turn a queue type, an action type, the search definition's ToString text and a sort field into
 * WHERE and ORDER BY text. They then fill a DataView or DataSet, or page the rows with ROW_NUMBER
 * and return XML. An entry is named by a composite key of document id, publication date in style
 * 121, action, audience and effective flag joined by "$$". MarkQueueEntryAs splits that key, and
 * the key-based deletes rebuild it in SQL. Most methods share the static ConnectionString, filled
 * lazily from the ConString app setting, and LastExecutionMessage, which is cleared on entry and
 * gets error text appended instead of an exception being thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DalleMex.MasterIndexManager;
using System.Diagnostics;
//added for multiple clients
using System.Configuration;
//added for xml
using System.Xml;
using System.Text;
using System.Security.Principal;
using System.Threading;
using log4net;

namespace DalleMex.MasterIndexManager
{
    /// <summary>
    /// Manages the publication request queue.
    /// </summary>
    public class QueueManager : ManagerBase
	{
        /// <summary>
        /// Logger named after the declaring type; only the XML overload of GetQueueView writes to
        /// it, and only at debug level.
        /// </summary>
        private static readonly ILog log =
		    log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared by every caller and thread. While it is empty, each method that uses it loads the
        /// ConString app setting first; once set, it is reused and wins over the configuration.
        /// </summary>
        public static string ConnectionString = "";
		/// <summary>
		/// Static and shared: each method clears it on entry and appends "ERROR: ..." text when
		/// something fails, so a caller must read it right after its own call, before any other
		/// call on this class.
		/// </summary>
		public static string LastExecutionMessage = "";
        /// <summary>
        /// Returns the publication info rows for one document, with URL_TARGET_PROD rewritten by
        /// parseViewForUrlToProduction. On failure the returned DataView has no table set and the
        /// reason is in LastExecutionMessage. A null docID is sent as an empty string.
        /// </summary>
        public static DataView GetQueueEntryInformation(string docID)
        {
            LastExecutionMessage = "";

            DataSet ds = new DataSet();
            // Makes string comparisons in filters and sorts on the returned view case-sensitive.
            ds.CaseSensitive = true;
            DataView dtv = new DataView();

            // Lazy load of the connection string. Later calls skip this because the field is then
            // non-empty.
            if (ConnectionString.Length == 0)
                ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
            SqlConnection MyConnection = new SqlConnection(ConnectionString);
            try
            {
                string strSQLStatementSelect = "SELECT * FROM MI_DOC_PUBLICATION_INFO_VIEW Where DOC_ID=@DOC_ID";

                SqlDataAdapter da = new SqlDataAdapter(strSQLStatementSelect, MyConnection);
                da.SelectCommand.Parameters.AddWithValue("@DOC_ID", docID ?? "");
                // Fill opens the closed connection for the query and closes it again afterwards,
                // so the Close calls that follow only act as a guard.
                da.Fill(ds, "MI_DOC_PUBLICATION_INFO_VIEW");
                dtv.Table = ds.Tables["MI_DOC_PUBLICATION_INFO_VIEW"];

                MyConnection.Close();

                // Runs on the in-memory rows after the connection is closed. If it throws, the
                // view keeps its table, some rows may already be rewritten, and the error text is
                // recorded.
                parseViewForUrlToProduction(ref dtv);

            }
            catch (Exception e_All)
            {
                LastExecutionMessage = LastExecutionMessage + "ERROR: " + e_All.Message;
            }
            finally
            {
                // Only closes when still open, so a connection that Fill has already closed is
                // left alone.
                if (MyConnection.State == ConnectionState.Open)
                    MyConnection.Close();
            }
            
            return dtv;
        }

        /// <summary>
        /// Returns one page of queue rows as an XmlDocument whose root carries TotalItemsInView,
        /// the count of all rows matching the filter. pageIndex is 1-based. This overload reads
        /// ConString itself and ignores the ConnectionString field. Any exception is swallowed and
        /// null is returned, without LastExecutionMessage being set.
        /// </summary>
        public static XmlDocument GetQueueView(RequestQueueType requestType, RequestQueueActionType requestAction, SearchDefinition searchDefinition, string sortfield, int pageIndex, int pageSize)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConfigurationManager.AppSettings["ConString"]);
                conn.Open();

                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;

                string sql;

                // Conditions are gathered as a chain of "and ..." fragments; the leading
                // conjunction is removed once the chain is complete.
                string whereClause = "";

                // AllRequests adds no status filter. PendingCurrent has no case of its own, so it
                // falls to the default: pending or in-progress rows whose PUB_DATE has already
                // arrived.
                switch (requestType)
                {
                    case RequestQueueType.AllRequests:
                        break;
                    case RequestQueueType.PendingFuture:
                        whereClause += " and [STATUS]='Pending' and [PUB_DATE]>getdate()";
                        break;
                    case RequestQueueType.Completed:
                        whereClause += " and ([STATUS]='Completed' or [STATUS]='Completed With Warnings')";
                        break;
                    case RequestQueueType.PublicationErrors:
                        whereClause += "  and [STATUS]='Publication Error'";
                        break;
                    case RequestQueueType.Canceled:
                        whereClause += "  and [STATUS]='Canceled'";
                        break;
                    default:
                        whereClause += "  and ([STATUS]='Pending' or [STATUS]='In Progress') and [PUB_DATE]<=getdate()";
                        break;
                }

                // RequestQueueActionType.All, and any value without a case, adds no action filter.
                switch (requestAction)
                {
                    case RequestQueueActionType.All:
                        break;
                    case RequestQueueActionType.Publish:
                        whereClause += "  and [PUB_ACTION]='Publish'";
                        break;
                    case RequestQueueActionType.Delete:
                        whereClause += "  and [PUB_ACTION]='Delete'";
                        break;
                }

                // The search definition's text is inserted as SQL, so it must be a complete
                // predicate with no leading AND. A null searchDefinition throws here and makes the
                // method return null.
                if (searchDefinition.ToString().Length > 0)
                {
                    whereClause += "  and " + searchDefinition.ToString();
                }

                if (whereClause.Length > 0)
                {
                    // Substring(5) drops the first conjunction. For " and [STATUS]='Canceled'" it
                    // removes " and " and leaves "[STATUS]='Canceled'"; for the two-space form "
                    // and [PUB_ACTION]='Delete'" it removes "  and" and leaves "
                    // [PUB_ACTION]='Delete'", which is equally valid SQL.
                    whereClause = " where " + whereClause.Substring(5);
                }

                // The sort comes from fixed expressions for known names, and for PendingCurrent
                // with no sort field it is highest priority first, then earliest publication date.
                // Any other field goes through quoteSortExpression, for example "Doc Title desc"
                // becomes "[Doc Title] DESC".
                string orderby = "";
                if (requestType == RequestQueueType.PendingCurrent && sortfield == "")
                {
                    orderby = "PRIORITY DESC, PUB_DATE";
                }
                else if (sortfield == "PUB_DATE")
                {
                    orderby = "PUB_DATE DESC";
                }
                else if (sortfield == "PRIORITY" || sortfield == "PRIORITY DESC")
                {
                    orderby = "PRIORITY DESC";
                }
                else if (sortfield == "")
                {
                    orderby = "PUB_DATE DESC";
                }
                else if (sortfield == "DOCUMENT_TITLE")
                {
                    orderby = "DOCUMENT_TITLE, VERSION DESC";
                }
                else
                {
                    orderby = quoteSortExpression(sortfield);
                }

                // quoteSortExpression returns "" for input such as "," or "  ". ROW_NUMBER needs
                // an ORDER BY, so that case falls back to newest PUB_DATE first.
                if (orderby.Length == 0)
                {
                    orderby = "PUB_DATE DESC";
                }

                // Inclusive row bounds for the page: pageIndex 3 with pageSize 20 gives rows 41 to
                // 60. A pageIndex of 0 gives the range -19 to 0, which matches no row.
                int firstRecord = ((pageIndex - 1) * pageSize) + 1;
                int lastRecord = (pageIndex * pageSize);

                // Numbers the filtered view in the chosen order inside a derived table, so the
                // outer WHERE on Row can cut out the requested page.
                sql = "SELECT * FROM ";
                sql += "(";
                sql += "SELECT ROW_NUMBER() OVER (ORDER BY " + orderby + ") AS Row, ";
                sql += "KeyID ,";
                sql += "DOC_ID,";
                sql += "DETAILS,";
                sql += "SMALL_DOC_ID  ,";
                sql += "PRIORITY  ,";
                sql += "PUB_DATE ,";
                sql += "PUB_ACTION ,";
                sql += "AUDIENCE,";
                sql += "EFFECTIVE ,";
                sql += "STATUS ,";
                sql += "PUB_CATEGORY ,";
                sql += "PUB_TITLE ,";
                sql += "DOCUMENT_TITLE ,";
                sql += "LAST_MOD_BY ,";
                sql += "DISPLAY_VERSION ,";
                sql += "VERSION ,";
                sql += "DOC_TYPE ,";
                sql += "SMALL_PUB_ID ,";
                sql += "PUB_ID ,";
                sql += "FOLDER_ID ,";
                sql += "PUB_DATABASE_PROD ,";
                sql += "FOLDER_PATH ,";
                sql += "REFERENCE_DMS ";
                sql += "DMS ,";
                sql += "SCHEMA_NAME ,";
                sql += "LANGUAGE , ";
                // Style 20 formats the date as yyyy-mm-dd hh:mi:ss text for display, next to the
                // raw PUB_DATE.
                sql += "CONVERT(VARCHAR, PUB_DATE, 20) AS DISPLAY_PUB_DATE, ";
                sql += "KT_SERVER  ";
                sql += " FROM";
                sql += "(";
                sql += "SELECT * ";
                sql += " FROM MI_QUEUE_VIEW ";
                sql += " " + whereClause;
                sql += ") QV";
                sql += ") a";
                
                // Page bounds are ints formatted into the SQL text.
                sql = sql + " WHERE Row BETWEEN " + firstRecord + " AND " + lastRecord;
                // FOR XML RAW, ELEMENTS makes each row a <row> element with one child element per
                // non-null column. SQL Server can return this XML split over several rows of a
                // single column, which is why the reader loop below joins every row.
                sql += " for xml raw, elements";
                // The second statement counts every row matching the same filter, without paging,
                // into the output parameter. It returns no result set of its own.
                sql = sql + ";SELECT @TotalCount = COUNT(*) FROM MI_QUEUE_VIEW " + whereClause;
                cmd.CommandText = sql;

                // The output parameter is filled only after the reader is closed, so its value is
                // read after dataReader.Close, never inside the loop.
                SqlParameter TotalCountparam = new SqlParameter("@TotalCount", SqlDbType.Int);
                TotalCountparam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(TotalCountparam);

                // FOR XML RAW yields several top-level row elements and not a document, so they
                // are wrapped in a NewDataSet root. TotalItemsInView starts as 0 and is replaced
                // once the count is known.
                StringBuilder sb = new StringBuilder("<?xml version='1.0' encoding='utf-8' ?>");
                sb.AppendFormat("<NewDataSet TotalItemsInView='{0}'>", 0);

                if (log.IsDebugEnabled)
                {
                    // Logs the full generated SQL, including the search text.
                    log.DebugFormat("sql [{0}]", cmd.CommandText);

                }

                // Only the first result set, the XML chunks, is read here. Closing the reader
                // finishes the count statement and fills @TotalCount.
                SqlDataReader dataReader = cmd.ExecuteReader();
                while (dataReader.Read())
                {
                    sb.Append(dataReader.GetString(0));
                }
                dataReader.Close();

                sb.AppendLine("</NewDataSet>");


                XmlDocument doc = new XmlDocument();
                // Throws if the joined text is not well-formed XML, which sends control to the
                // catch and makes the method return null.
                doc.LoadXml(sb.ToString());

                //update the total count param
                doc.DocumentElement.Attributes["TotalItemsInView"].Value = TotalCountparam.Value.ToString();

                //log output at debug level only
                if (log.IsDebugEnabled)
                    log.DebugFormat("xml [{0}]",  doc.OuterXml.Replace("<row ", Environment.NewLine + "<row ")); ;

                // On success the connection is still closed by the finally block before the caller
                // gets the document.
                return doc;

            }
               
            catch
            {
            }
            finally
            {
                // A failing Close is swallowed so it can't replace the method's return value.
                try
                {
                    if (conn != null && conn.State != ConnectionState.Closed)
                        conn.Close();
                }catch
                {
                }
                
            }
            // Reached only after an exception, so null always means failure.
            return null;
        }


		/// <summary>
		/// Unpaged overload: returns every queue row matching the filters as a DataView. On failure
		/// the view has no table and LastExecutionMessage holds the reason. Each call also writes
		/// an information event recording only whether a connection string is configured; a failed
		/// event write is ignored.
		/// </summary>
		public static DataView GetQueueView(RequestQueueType requestType, RequestQueueActionType requestAction, SearchDefinition searchDefinition, string sortfield)
		{
			LastExecutionMessage = "";

			DataSet ds = new DataSet();
            ds.CaseSensitive = true;
            DataView dtv = new DataView();

            if (ConnectionString.Length == 0)
                ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];

			SqlConnection MyConnection = null;

            try
            {
                EventLog.WriteEntry("DalleMex HNMI - Delete Evt", "ConnectionString configured: " + (!string.IsNullOrEmpty(ConnectionString)), EventLogEntryType.Information);
            }
            catch { }

			try
			{
				MyConnection = new SqlConnection(ConnectionString);

				string whereClause = "";
				string strSQLStatementSelect = "";
				// Every type other than AllRequests starts the clause with " WHERE".
				// PendingCurrent and the default build the same filter.
				switch(requestType)
				{
					case RequestQueueType.AllRequests:
						whereClause = "";
						break;
                    case RequestQueueType.PendingCurrent:
                        whereClause = " WHERE (STATUS='Pending' OR STATUS='In Progress') AND PUB_DATE <= GETDATE()";
						break;				
					case RequestQueueType.PendingFuture:
						whereClause = " WHERE STATUS='Pending' AND PUB_DATE > GETDATE()";
						break;
					case RequestQueueType.Completed:
						whereClause = " WHERE (STATUS='Completed' OR STATUS='Completed With Warnings')";
						break;
					case RequestQueueType.PublicationErrors:
						whereClause = " WHERE STATUS='Publication Error'";
						break;
					case RequestQueueType.Canceled:
						whereClause = " WHERE STATUS='Canceled'";
						break;
					default:
                        whereClause = " WHERE (STATUS='Pending' OR STATUS='In Progress') AND PUB_DATE <= GETDATE()";
						break;
				}

				// Uses WHERE when the clause is still empty, which only happens for AllRequests,
				// and AND otherwise.
				switch(requestAction)
				{
					case RequestQueueActionType.All:
						break;
					case RequestQueueActionType.Publish:
						whereClause = whereClause + ((whereClause == "") ? " WHERE PUB_ACTION='Publish'" : " AND PUB_ACTION='Publish'");
						break;
					case RequestQueueActionType.Delete:
						whereClause = whereClause + ((whereClause == "") ? " WHERE PUB_ACTION='Delete'" : " AND PUB_ACTION='Delete'");
						break;
					default:
						break;
				}
				
				string strSortBy = "";

				// add search
				if(whereClause.Length == 0 && searchDefinition.ToString().Length > 0)
					whereClause =  " WHERE ";
				else if(whereClause.Length >0 && searchDefinition.ToString().Length > 0)
					whereClause =  whereClause + " AND ";

				// The same mapping as the XML overload: fixed expressions for known names,
				// otherwise each column is bracketed by quoteSortExpression.
				if(requestType == RequestQueueType.PendingCurrent && sortfield == "")
				{
					strSortBy =  "PRIORITY DESC, PUB_DATE";
				}
				else if(sortfield == "PUB_DATE")
				{
					strSortBy =  "PUB_DATE DESC";
				}
				else if(sortfield == "PRIORITY" || sortfield == "PRIORITY DESC")
				{
					strSortBy =  "PRIORITY DESC";
				}
				else if(sortfield == "")
				{
					strSortBy =  "PUB_DATE DESC";
				}
				else if(sortfield == "DOCUMENT_TITLE")
				{
					strSortBy =  "DOCUMENT_TITLE, VERSION DESC";
				}
				else
				{
					strSortBy = quoteSortExpression(sortfield);
				}

				// The search text is appended after the trailing " WHERE " or " AND " added above.
				// For PendingFuture, Publish and the search text A=1 the clause becomes " WHERE
				// STATUS='Pending' AND PUB_DATE > GETDATE() AND PUB_ACTION='Publish' AND A=1".
				// With empty search text the clause is left as it is.
				strSQLStatementSelect =  "SELECT * FROM MI_QUEUE_VIEW " + whereClause + searchDefinition.ToString();
				
				// strSortBy is only empty when quoteSortExpression dropped every part; the rows
				// then come in no set order.
				if (strSortBy.Length > 0)
					strSQLStatementSelect = strSQLStatementSelect + " ORDER BY " + strSortBy;

				SqlCommand myCommand = new SqlCommand();
				myCommand.CommandText = strSQLStatementSelect;
				myCommand.Connection = MyConnection;

				SqlDataAdapter da = new SqlDataAdapter(myCommand);
				// Fill opens and closes the connection itself, so this method never calls Open.
				da.Fill(ds, "MI_QUEUE_VIEW");
                dtv.Table = ds.Tables["MI_QUEUE_VIEW"];
					
			}
			catch (Exception e_All)
			{
				LastExecutionMessage = LastExecutionMessage + "ERROR: " + e_All.Message;
			}
			finally
			{
				if (MyConnection != null && MyConnection.State == ConnectionState.Open)
					MyConnection.Close();
			}
			
			return dtv;
		}

		/// <summary>
		/// Paged DataSet version with the same filters as the unpaged overload. It returns the page
		/// in table MI_QUEUE_VIEW and a one-row TOTAL_COUNT table holding the count of all matching
		/// rows. On failure the DataSet may be empty or lack TOTAL_COUNT, and LastExecutionMessage
		/// holds the reason.
		/// </summary>
		public static DataSet GetQueueViewSqlPaging(RequestQueueType requestType, RequestQueueActionType requestAction, SearchDefinition searchDefinition, string sortfield, int PageIndex, int PageSize)
		{
            
			LastExecutionMessage = "";

			DataSet ds = new DataSet();
            ds.CaseSensitive = true;

            if (ConnectionString.Length == 0)
                ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
			SqlConnection MyConnection = new SqlConnection(ConnectionString);
			try
			{
                string whereClause = "";
                string strSQLStatementSelect = "";
                switch (requestType)
                {
                    case RequestQueueType.AllRequests:
                        whereClause = "";
                        break;
                    case RequestQueueType.PendingCurrent:
                        whereClause = " WHERE (STATUS='Pending' OR STATUS='In Progress') AND PUB_DATE <= GETDATE()";
                        break;
                    case RequestQueueType.PendingFuture:
                        whereClause = " WHERE STATUS='Pending' AND PUB_DATE > GETDATE()";
                        break;
                    case RequestQueueType.Completed:
                        whereClause = " WHERE (STATUS='Completed' OR STATUS='Completed With Warnings')";
                        break;
                    case RequestQueueType.PublicationErrors:
                        whereClause = " WHERE STATUS='Publication Error'";
                        break;
                    case RequestQueueType.Canceled:
                        whereClause = " WHERE STATUS='Canceled'";
                        break;
                    default:
                        whereClause = " WHERE (STATUS='Pending' OR STATUS='In Progress') AND PUB_DATE <= GETDATE()";
                        break;
                }

                switch (requestAction)
                {
                    case RequestQueueActionType.All:
                        break;
                    case RequestQueueActionType.Publish:
                        whereClause = whereClause + ((whereClause == "") ? " WHERE PUB_ACTION='Publish'" : " AND PUB_ACTION='Publish'");
                        break;
                    case RequestQueueActionType.Delete:
                        whereClause = whereClause + ((whereClause == "") ? " WHERE PUB_ACTION='Delete'" : " AND PUB_ACTION='Delete'");
                        break;
                    default:
                        break;
                }

                string strSortBy = "";

                // add search
                if (whereClause.Length == 0 && searchDefinition.ToString().Length > 0)
                    whereClause = " WHERE ";
                else if (whereClause.Length > 0 && searchDefinition.ToString().Length > 0)
                    whereClause = whereClause + " AND ";

                if (requestType == RequestQueueType.PendingCurrent && sortfield == "")
                {
                    strSortBy = "PRIORITY DESC, PUB_DATE";
                }
                else if (sortfield == "PUB_DATE")
                {
                    strSortBy = "PUB_DATE DESC";
                }
                else if (sortfield == "PRIORITY" || sortfield == "PRIORITY DESC")
                {
                    strSortBy = "PRIORITY DESC";
                }
                else if (sortfield == "")
                {
                    strSortBy = "PUB_DATE DESC";
                }
                else if (sortfield == "DOCUMENT_TITLE")
                {
                    strSortBy = "DOCUMENT_TITLE, VERSION DESC";
                }
                else
                {
                    strSortBy = quoteSortExpression(sortfield);
                }

				// Inclusive 1-based row range; pageIndex 2 with PageSize 10 gives rows 11 to 20.
				int firstRecord = ((PageIndex - 1) * PageSize) + 1;
				int lastRecord = (PageIndex * PageSize);
						
				strSQLStatementSelect = "SELECT * FROM ";
				strSQLStatementSelect = strSQLStatementSelect + "(";
				strSQLStatementSelect = strSQLStatementSelect + "SELECT ROW_NUMBER() OVER (ORDER BY " + strSortBy + ") AS Row, ";
				strSQLStatementSelect = strSQLStatementSelect + "KeyID ,";
				strSQLStatementSelect = strSQLStatementSelect + "DOC_ID,";
				strSQLStatementSelect = strSQLStatementSelect + "DETAILS,";
				strSQLStatementSelect = strSQLStatementSelect + "SMALL_DOC_ID  ,";
				strSQLStatementSelect = strSQLStatementSelect + "PRIORITY  ,";
				strSQLStatementSelect = strSQLStatementSelect + "PUB_DATE ,";
				strSQLStatementSelect = strSQLStatementSelect + "PUB_ACTION ,";
				strSQLStatementSelect = strSQLStatementSelect + "AUDIENCE,";
				strSQLStatementSelect = strSQLStatementSelect + "EFFECTIVE ,";
				strSQLStatementSelect = strSQLStatementSelect + "STATUS ,";
				strSQLStatementSelect = strSQLStatementSelect + "PUB_CATEGORY ,";
				strSQLStatementSelect = strSQLStatementSelect + "PUB_TITLE ,";
				strSQLStatementSelect = strSQLStatementSelect + "DOCUMENT_TITLE ,";
				strSQLStatementSelect = strSQLStatementSelect + "LAST_MOD_BY ,";
				strSQLStatementSelect = strSQLStatementSelect + "DISPLAY_VERSION ,";
				strSQLStatementSelect = strSQLStatementSelect + "VERSION ,";
				strSQLStatementSelect = strSQLStatementSelect + "DOC_TYPE ,";
				strSQLStatementSelect = strSQLStatementSelect + "SMALL_PUB_ID ,";
				strSQLStatementSelect = strSQLStatementSelect + "PUB_ID ,";
				strSQLStatementSelect = strSQLStatementSelect + "FOLDER_ID ,";
				strSQLStatementSelect = strSQLStatementSelect + "PUB_DATABASE_PROD ,";
				strSQLStatementSelect = strSQLStatementSelect + "FOLDER_PATH ,";
                strSQLStatementSelect = strSQLStatementSelect + "REFERENCE_DMS ";
				strSQLStatementSelect = strSQLStatementSelect + "DMS ,";
				strSQLStatementSelect = strSQLStatementSelect + "SCHEMA_NAME ,";
				strSQLStatementSelect = strSQLStatementSelect + "LANGUAGE , ";
                strSQLStatementSelect = strSQLStatementSelect + "CONVERT(VARCHAR, PUB_DATE, 20) AS DISPLAY_PUB_DATE ";
                strSQLStatementSelect = strSQLStatementSelect + " FROM";
				strSQLStatementSelect = strSQLStatementSelect + "(";
				strSQLStatementSelect = strSQLStatementSelect + "SELECT * ";
				strSQLStatementSelect = strSQLStatementSelect + " FROM MI_QUEUE_VIEW ";
				// The filter and search text go into the inner query, and the count statement
				// reuses both, so the total matches the rows being paged.
				strSQLStatementSelect = strSQLStatementSelect + " " + whereClause + searchDefinition.ToString();
				strSQLStatementSelect = strSQLStatementSelect + ") QV";
				strSQLStatementSelect = strSQLStatementSelect + ") a";		
				strSQLStatementSelect = strSQLStatementSelect + " WHERE Row BETWEEN " + firstRecord + " AND " + lastRecord;
				// The count uses an assignment SELECT, which returns no rows, so Fill creates only
				// the one page table. The output parameter is set once Fill has read everything.
				strSQLStatementSelect = strSQLStatementSelect + ";SELECT @TotalCount = COUNT(*) FROM MI_QUEUE_VIEW " + whereClause + searchDefinition.ToString();


                SqlCommand myCommand = new SqlCommand();
                myCommand.CommandText = strSQLStatementSelect;

                SqlParameter TotalCountparam = new SqlParameter("@TotalCount", SqlDbType.Int);
                TotalCountparam.Direction = ParameterDirection.Output;
                myCommand.Parameters.Add(TotalCountparam);

				myCommand.Connection = MyConnection;
					
				SqlDataAdapter da = new SqlDataAdapter(myCommand);
				da.Fill(ds, "MI_QUEUE_VIEW");



                //Add TotalCount to return dataset
                DataTable dt = new DataTable("TOTAL_COUNT");
                DataRow dr;
                // A column added by name alone is typed as string, so the count is stored as text,
                // for example "57".
                dt.Columns.Add("TotalCount");
                dr = dt.NewRow();
                dr["TotalCount"] = TotalCountparam.Value;
                dt.Rows.Add(dr);
                ds.Tables.Add(dt);

					
					
			}
			catch (Exception e_All)
			{
				LastExecutionMessage = LastExecutionMessage + "ERROR: " + e_All.Message;
			}
			finally
			{
				if (MyConnection.State == ConnectionState.Open)
					MyConnection.Close();
			}
			
			return ds;
			
		}
		
		// For COM to call
		public static bool DeleteQueueEntry(string docId, SqlConnection sqlConnection, SqlTransaction sqlTransaction)
		{
			// Deletes the Pending rows for one document inside the caller's connection and
			// transaction. The connection must already be open, and committing is left to the
			// caller. On failure it rolls back the given transaction, which undoes the caller's
			// other work in it too, and returns false.
			LastExecutionMessage = "";

		
			SqlCommand myCommand = new SqlCommand();

			try
			{
                myCommand.CommandText = "DELETE FROM MI_QUEUE " +
                    " WHERE DOC_ID =@DOC_ID AND STATUS='Pending'";
                myCommand.Parameters.AddWithValue("@DOC_ID", docId ?? "");
				myCommand.Connection = sqlConnection;
				myCommand.Transaction = sqlTransaction;

				// The number of rows deleted is not checked, so a document with no pending entry
				// still returns true.
				myCommand.ExecuteNonQuery();

                // event log
                WriteDeleteEvent(docId);
                
                return true;
			}
			catch (Exception e_All)
			{
				LastExecutionMessage = LastExecutionMessage + "ERROR: Could not delete record. " + e_All.Message + "!";
				sqlTransaction.Rollback();
				return false;
			}
		}
		/// <summary>
		/// Deletes the Pending rows for one document on its own connection, in a ReadCommitted
		/// transaction that it commits. It returns false and rolls back on error. The connection is
		/// closed in every path.
		/// </summary>
		public static bool DeleteQueueEntry(string docId)
		{
			LastExecutionMessage = "";

            if (ConnectionString.Length == 0)
                ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
			SqlConnection MyConnection = new SqlConnection(ConnectionString);
			SqlCommand myCommand = new SqlCommand();
			SqlTransaction sqlTransaction = null;
			try
			{
                myCommand.CommandText = "DELETE FROM MI_QUEUE " +
                    " WHERE DOC_ID =@DOC_ID AND STATUS='Pending'";
                myCommand.Parameters.AddWithValue("@DOC_ID", docId ?? "");
				myCommand.Connection = MyConnection;
				// Open if closed
                if (myCommand.Connection.State == ConnectionState.Closed)
                    myCommand.Connection.Open();

				// BeginTransaction needs an open connection, so it comes after the Open above.
				sqlTransaction = MyConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
				myCommand.Transaction = sqlTransaction;
				myCommand.ExecuteNonQuery();
				sqlTransaction.Commit();

                // event log
                WriteDeleteEvent(docId);
                return true;
			}
			catch (Exception e_All)
			{
				LastExecutionMessage = LastExecutionMessage + "ERROR: Could not delete record. " + e_All.Message + "!";
				if (sqlTransaction != null)
					sqlTransaction.Rollback();
				return false;
			}
			finally
			{
				if (myCommand.Connection.State == ConnectionState.Open)
					myCommand.Connection.Close();
			}
		}
		
		/// <summary>
		/// Deletes the one entry whose composite key equals key, unless it is In Progress. docId is
		/// used only for the event message. The key must be DOC_ID$$date in style 121 (yyyy-mm-dd
		/// hh:mi:ss.mmm)$$PUB_ACTION$$AUDIENCE$$EFFECTIVE, built the same way as the SQL
		/// expression.
		/// </summary>
		public static bool DeleteQueueEntry(string key, string docId)
		{
			LastExecutionMessage = "";

            if (ConnectionString.Length == 0)
                ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
			SqlConnection MyConnection = new SqlConnection(ConnectionString);
			SqlCommand myCommand = new SqlCommand();
			SqlTransaction sqlTransaction = null;
			try
			{
                // Convert(char, EFFECTIVE) gives a char(30) padded with spaces. Because it is the
                // last part of the key and SQL Server ignores trailing spaces in equality, a key
                // ending in just 1 or 0 still matches.
                myCommand.CommandText = "DELETE FROM MI_QUEUE " +
                    " WHERE (DOC_ID + '$$'+ Convert( VARCHAR,PUB_DATE,121) + '$$'+ PUB_ACTION + '$$' + AUDIENCE + '$$' + Convert(char,EFFECTIVE)) = @KEY AND STATUS !='In Progress'";
                myCommand.Parameters.AddWithValue("@KEY", key ?? "");
				myCommand.Connection = MyConnection;
				
                // Open if closed
                if (myCommand.Connection.State == ConnectionState.Closed)
                    myCommand.Connection.Open();

				sqlTransaction = MyConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
				myCommand.Transaction = sqlTransaction;
				myCommand.ExecuteNonQuery();
				// Commit comes before the event write, so a failure to log can't undo the delete.
				sqlTransaction.Commit();

                // event log
                WriteDeleteEvent(docId);
                return true;
			}
			catch (Exception e_All)
			{
				LastExecutionMessage = LastExecutionMessage + "ERROR: Could not delete record. " + e_All.Message + "!";
				if (sqlTransaction != null)
					sqlTransaction.Rollback();
				return false;
			}
			finally
			{
				if (myCommand.Connection.State == ConnectionState.Open)
					myCommand.Connection.Close();
			}
		}

        // For COM to call
        public static bool DeleteQueueEntry(string key, string docId, SqlConnection sqlConnection, SqlTransaction sqlTransaction)
        {
            // Key-based delete on a connection the caller has opened. If no transaction is passed,
            // it begins and commits one of its own; otherwise the caller commits. On error it
            // rolls back whichever transaction it used and returns false.
            LastExecutionMessage = "";


            SqlCommand myCommand = new SqlCommand();

            try
            {
                myCommand.CommandText = "DELETE FROM MI_QUEUE " +
                    " WHERE (DOC_ID + '$$'+ Convert( VARCHAR,PUB_DATE,121) + '$$'+ PUB_ACTION + '$$' + AUDIENCE + '$$' + Convert(char,EFFECTIVE)) = @KEY AND STATUS !='In Progress'";
                myCommand.Parameters.AddWithValue("@KEY", key ?? "");
                myCommand.Connection = sqlConnection;

                // Remembered before sqlTransaction is replaced, so only a transaction this method
                // started is committed here.
                bool ownTransaction = sqlTransaction == null;
                if (ownTransaction)
                    sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                myCommand.Transaction = sqlTransaction;
                myCommand.ExecuteNonQuery();
                if (ownTransaction)
                    sqlTransaction.Commit();

                // event log
                WriteDeleteEvent(docId);
                return true;
            }
            catch (Exception e_All)
            {
                LastExecutionMessage = LastExecutionMessage + "ERROR: Could not delete record. " + e_All.Message + "!";
                sqlTransaction.Rollback();
                return false;
            }
        }

		// For COM to call
		public static bool InsertQueueEntry(string docID, bool priority, DateTime pubDate, string pubAction, string audience, bool effective, SqlConnection sqlConnection, SqlTransaction sqlTransaction)
		{
			// Inserts one queue row as Pending on the caller's open connection and transaction. It
			// neither commits nor rolls back, so a false return leaves that choice to the caller.
			// No event is logged.
			LastExecutionMessage = "";

			SqlCommand myCommand = new SqlCommand();
			try
			{
                myCommand.CommandText = "insert into MI_QUEUE " +
                    " (DOC_ID, PRIORITY, PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, STATUS) values " +
                    " (@DOC_ID, @PRIORITY, @PUB_DATE, @PUB_ACTION, @AUDIENCE, @EFFECTIVE, @STATUS)";

				myCommand.Parameters.Clear();
				// With no size given, each VarChar parameter takes its length from the value
				// assigned to it.
				myCommand.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
				myCommand.Parameters.Add("@PRIORITY", SqlDbType.Bit);
				myCommand.Parameters.Add("@PUB_DATE", SqlDbType.DateTime);
				myCommand.Parameters.Add("@PUB_ACTION", SqlDbType.VarChar);
				myCommand.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
				myCommand.Parameters.Add("@EFFECTIVE", SqlDbType.Bit);
				myCommand.Parameters.Add("@STATUS", SqlDbType.VarChar);

				myCommand.Parameters["@DOC_ID"].Value = docID;
				myCommand.Parameters["@PRIORITY"].Value = priority;
				myCommand.Parameters["@PUB_DATE"].Value = pubDate;
				myCommand.Parameters["@PUB_ACTION"].Value = pubAction;
				myCommand.Parameters["@AUDIENCE"].Value = audience;
				myCommand.Parameters["@EFFECTIVE"].Value = effective;
				// New rows always start as Pending, the status that the document-id deletes and
				// the pending filters select.
				myCommand.Parameters["@STATUS"].Value = "Pending";

				myCommand.Connection = sqlConnection;

				myCommand.Transaction = sqlTransaction;

				myCommand.ExecuteNonQuery();

				return true;
			}
			catch (Exception e_All)
			{
				LastExecutionMessage = LastExecutionMessage + "ERROR: " + e_All.Message;
                return false;
			}
			
		}

		/// <summary>
		/// Inserts one Pending row on its own connection in a ReadCommitted transaction. It commits
		/// on success, rolls back on error, and closes the connection in both paths, returning
		/// false on failure.
		/// </summary>
		public static bool InsertQueueEntry(string docID, bool priority, DateTime pubDate, string pubAction, string audience, bool effective)
		{
			LastExecutionMessage = "";

            if (ConnectionString.Length == 0)
                ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
			SqlConnection MyConnection = new SqlConnection(ConnectionString);
			SqlCommand myCommand = new SqlCommand();
			SqlTransaction sqlTransaction = null;
			try
			{
                myCommand.CommandText = "insert into MI_QUEUE " +
                    " (DOC_ID, PRIORITY, PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, STATUS) values " +
                    " (@DOC_ID, @PRIORITY, @PUB_DATE, @PUB_ACTION, @AUDIENCE, @EFFECTIVE, @STATUS)";

				myCommand.Parameters.Clear();
				myCommand.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
				myCommand.Parameters.Add("@PRIORITY", SqlDbType.Bit);
				myCommand.Parameters.Add("@PUB_DATE", SqlDbType.DateTime);
				myCommand.Parameters.Add("@PUB_ACTION", SqlDbType.VarChar);
				myCommand.Parameters.Add("@AUDIENCE", SqlDbType.VarChar);
				myCommand.Parameters.Add("@EFFECTIVE", SqlDbType.Bit);
				myCommand.Parameters.Add("@STATUS", SqlDbType.VarChar);

				myCommand.Parameters["@DOC_ID"].Value = docID;
				myCommand.Parameters["@PRIORITY"].Value = priority;
				myCommand.Parameters["@PUB_DATE"].Value = pubDate;
				myCommand.Parameters["@PUB_ACTION"].Value = pubAction;
				myCommand.Parameters["@AUDIENCE"].Value = audience;
				myCommand.Parameters["@EFFECTIVE"].Value = effective;
				myCommand.Parameters["@STATUS"].Value = "Pending";

				myCommand.Connection = MyConnection;

				// Open if closed
				if (myCommand.Connection.State == ConnectionState.Closed)
					myCommand.Connection.Open();

				// Started only after the connection is open, since BeginTransaction requires it.
				sqlTransaction = MyConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
				myCommand.Transaction = sqlTransaction;

				myCommand.ExecuteNonQuery();
				sqlTransaction.Commit();
				MyConnection.Close();

				return true;
			}
			catch (Exception e_All)
			{
				LastExecutionMessage = LastExecutionMessage + "ERROR: " + e_All.Message;
				if (sqlTransaction != null)
					sqlTransaction.Rollback();
				MyConnection.Close();
				return false;
			}
			
		}
		
		/// <summary>
		/// Changes one entry, named by its composite key, to Pending (republish), Cancel, or
		/// deletes it. It splits the key into its five parts, looks up the entry's current STATUS
		/// and PUB_ID, refuses the change when the current status forbids it, and then writes an
		/// event for the request. Errors go to LastExecutionMessage and nothing is returned.
		/// </summary>
		public static void MarkQueueEntryAs(string key, RequestQueueMarkEntryAs markEntryAs)
		{
			string strSQLStatement = "";
			string status = "";
			string pubId = "";

			string data = "";
			string message = "";

			LastExecutionMessage = "";

			SqlCommand myCommand = null;

            if (ConnectionString.Length == 0)
                ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];

			SqlConnection MyConnection = new SqlConnection(ConnectionString);
			// Splits the key at each "$$". For "A$$T$$Publish$$All$$1" this gives docId "A",
			// pubDate "T", Action "Publish", Audience "All" and effective "1". Everything after
			// the fourth separator becomes effective. A key with fewer than four separators throws
			// here, before any database work, and the exception reaches the caller.
			int iIndexFound = key.IndexOf("$$");
			string docId = key.Substring(0, iIndexFound);
			int keyLength = key.Length;
			string remainingKey = key.Substring(iIndexFound + 2, keyLength - iIndexFound - 2);
			iIndexFound = remainingKey.IndexOf("$$");
			string pubDate = remainingKey.Substring(0, iIndexFound);
			remainingKey = remainingKey.Substring(iIndexFound + 2, remainingKey.Length - iIndexFound - 2);
			iIndexFound = remainingKey.IndexOf("$$");
			string Action = remainingKey.Substring(0, iIndexFound);
			remainingKey = remainingKey.Substring(iIndexFound + 2, remainingKey.Length - iIndexFound - 2);
			iIndexFound = remainingKey.IndexOf("$$");
			string Audience = remainingKey.Substring(0, iIndexFound);
			string effective = remainingKey.Substring(iIndexFound + 2, remainingKey.Length - iIndexFound - 2);

			// If no row matches, status and pubId stay empty, and an empty status passes all three
			// guards below.
			strSQLStatement = "Select STATUS, PUB_ID from MI_QUEUE_VIEW Where KeyID=@KEY";
			myCommand = new SqlCommand(strSQLStatement, MyConnection);
			myCommand.Parameters.AddWithValue("@KEY", key);
			
			try
			{
				// A failure in this lookup is recorded but not returned; the switch still runs
				// with whatever status was read.
				MyConnection.Open();
				SqlDataReader dr = myCommand.ExecuteReader();
				if(dr.Read())
				{

					status = dr.GetString(0);
					
					pubId = dr.GetString(1);
				}
				dr.Close();
			}
			catch (Exception e_All)
			{
				LastExecutionMessage = LastExecutionMessage + "ERROR: " + e_All.Message;
			}
			finally 
			{
				if(MyConnection.State == ConnectionState.Open)
					MyConnection.Close();
			}

					
			// In every case the event is written even when the guard blocked the change or the
			// statement failed.
			switch(markEntryAs)
			{
				case RequestQueueMarkEntryAs.Pending:
					// Republish is refused only when the entry is already Pending. It resets the
					// entry to Pending with KT_SERVER cleared, then clears KT_SERVER on every
					// pending row whose document belongs to the same publication.
					if(status != "Pending")
					{
						// PUB_DATE is compared as style-121 text, so the date part of the key must
						// match that format character for character.
						strSQLStatement = "Update MI_QUEUE SET STATUS = 'Pending', KT_SERVER = Null Where DOC_ID=@DOC_ID And Convert( VARCHAR,PUB_DATE,121)=@PUB_DATE And PUB_ACTION=@PUB_ACTION And AUDIENCE=@AUDIENCE And EFFECTIVE =@EFFECTIVE";
						myCommand = new SqlCommand(strSQLStatement, MyConnection);
						addQueueEntryParameters(myCommand, docId, pubDate, Action, Audience, effective);
						
						try
						{
							// The same connection object is reopened for each statement and closed
							// in its finally block.
							myCommand.Connection.Open();
							myCommand.ExecuteNonQuery();
						}
						catch(Exception e_All)
						{
							LastExecutionMessage = LastExecutionMessage + "ERROR: Could not update record. " + e_All.Message + "!";
						}
						finally 
						{
							if(MyConnection.State == ConnectionState.Open)
								myCommand.Connection.Close();
						}
						//remove KT Server from all children
						strSQLStatement = "Update MI_QUEUE SET KT_SERVER = Null Where STATUS='Pending' and DOC_ID in (Select DOC_ID from MI_MAIN WHERE PUB_ID =@PUB_ID)";
						// When the lookup found no row, pubId is empty, and only documents whose
						// PUB_ID is empty are touched.
						myCommand = new SqlCommand(strSQLStatement, MyConnection);
						myCommand.Parameters.AddWithValue("@PUB_ID", pubId ?? "");
						
						try
						{
							myCommand.Connection.Open();
							myCommand.ExecuteNonQuery();
						}
						catch(Exception e_All)
						{
							LastExecutionMessage = LastExecutionMessage + "ERROR: Could not remove KT Server from all dependent records. " + e_All.Message + "!";
						}
						finally 
						{
							if(MyConnection.State == ConnectionState.Open)
								myCommand.Connection.Close();
						}
					}
					else
					{
						LastExecutionMessage = LastExecutionMessage + "ERROR: Could not update record. Because the current Status is " + status + "!";
					}
                    // These calls are outside any try, so an exception from the metadata lookup or
                    // the user lookup reaches the caller.
                    data = GetFormattedPublicationMetadata(docId);
                    message = string.Format("{0} has republished the following entry {1}", GetCurrentSignedUser(), data);
                    try { System.Diagnostics.EventLog.WriteEntry("DalleMex HNMI - Republish Evt", message, System.Diagnostics.EventLogEntryType.Information); }
                    catch { }
					break;

				case RequestQueueMarkEntryAs.Cancel:
					// Any status other than exactly "Completed" passes, including "Completed With
					// Warnings" and an empty status from a failed lookup. The row's STATUS is set
					// to 'Cancel'.
					if(status != "Completed")
					{
						strSQLStatement = "Update MI_QUEUE SET STATUS = 'Cancel' Where DOC_ID=@DOC_ID And Convert( VARCHAR,PUB_DATE,121)=@PUB_DATE And PUB_ACTION=@PUB_ACTION And AUDIENCE=@AUDIENCE And EFFECTIVE =@EFFECTIVE";
						myCommand = new SqlCommand(strSQLStatement, MyConnection);
						addQueueEntryParameters(myCommand, docId, pubDate, Action, Audience, effective);
						
						try
						{
							myCommand.Connection.Open();
							myCommand.ExecuteNonQuery();
						}
						catch(Exception e_All)
						{
							LastExecutionMessage = LastExecutionMessage + "ERROR: Could not update record. " + e_All.Message + "!";
						}
						finally 
						{
							if(MyConnection.State == ConnectionState.Open)
								myCommand.Connection.Close();
						}
					}
					else
					{
						LastExecutionMessage = LastExecutionMessage + "ERROR: Could not update record. Because the current Status is " + status + "!";
					}
                    data = GetFormattedPublicationMetadata(docId);
                    message = string.Format("{0} has canceled the following entry {1}", GetCurrentSignedUser(), data);

                    try { EventLog.WriteEntry("DalleMex HNMI - Cancel Evt", message, EventLogEntryType.Information); }
                    catch { }
                    break;

                case RequestQueueMarkEntryAs.Delete:
					// Deletion is refused only while the entry is In Progress.
					if(status != "In Progress")
					{
						strSQLStatement = "DELETE FROM MI_QUEUE Where DOC_ID=@DOC_ID And Convert( VARCHAR,PUB_DATE,121)=@PUB_DATE And PUB_ACTION=@PUB_ACTION And AUDIENCE=@AUDIENCE And EFFECTIVE =@EFFECTIVE";
						myCommand = new SqlCommand(strSQLStatement, MyConnection);
						addQueueEntryParameters(myCommand, docId, pubDate, Action, Audience, effective);
						
						try
						{
							myCommand.Connection.Open();
							myCommand.ExecuteNonQuery();
						}
						catch(Exception e_All)
						{
							LastExecutionMessage = LastExecutionMessage + "ERROR: Could not update record. " + e_All.Message + "!";
						}
						finally 
						{
							if(MyConnection.State == ConnectionState.Open)
								myCommand.Connection.Close();
						}
					}
					else
					{
						LastExecutionMessage = LastExecutionMessage + "ERROR: Could not update record. Because the current Status is " + status + "!";
					}
                    data = GetFormattedPublicationMetadata(docId);
                    message = string.Format("{0} has deleted the following entry {1}", GetCurrentSignedUser(), data);
                    try { System.Diagnostics.EventLog.WriteEntry("DalleMex HNMI - Delete Evt", message, System.Diagnostics.EventLogEntryType.Information); }
                    catch { }
                    break;
			}
			
		}

		/// <summary>
		/// Adds the five parameters that the WHERE clauses in MarkQueueEntryAs match on.
		/// AddWithValue sends the key parts as strings, so PUB_DATE is compared as text. effective
		/// is trimmed so surrounding spaces don't reach the comparison with the EFFECTIVE column.
		/// </summary>
		private static void addQueueEntryParameters(SqlCommand command, string docId, string pubDate, string pubAction, string audience, string effective)
		{
			command.Parameters.AddWithValue("@DOC_ID", docId);
			command.Parameters.AddWithValue("@PUB_DATE", pubDate);
			command.Parameters.AddWithValue("@PUB_ACTION", pubAction);
			command.Parameters.AddWithValue("@AUDIENCE", audience);
			command.Parameters.AddWithValue("@EFFECTIVE", effective.Trim());
		}

		/// <summary>
		/// Turns a free sort field into a bracketed ORDER BY list. It splits on commas, removes a
		/// trailing ASC or DESC without regard to case, unwraps a single bracket pair (unescaping
		/// "]]"), then brackets each name, escaping "]" as "]]", and puts the direction back. For
		/// "Doc Title desc, [a]]b]" it returns "[Doc Title] DESC, [a]]b]". Empty parts are skipped,
		/// so "," gives "".
		/// </summary>
		private static string quoteSortExpression(string sortfield)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string part in sortfield.Split(','))
			{
				string item = part.Trim();
				string direction = "";
				string upper = item.ToUpperInvariant();
				// The leading space in the test means a part that is only "DESC" is kept as a
				// column name, [DESC], and not read as a direction.
				if (upper.EndsWith(" DESC"))
				{
					direction = " DESC";
					item = item.Substring(0, item.Length - 5).Trim();
				}
				else if (upper.EndsWith(" ASC"))
				{
					direction = " ASC";
					item = item.Substring(0, item.Length - 4).Trim();
				}
				// The Length > 1 test keeps a lone "[" from being unwrapped into an empty name.
				if (item.Length > 1 && item.StartsWith("[") && item.EndsWith("]"))
					item = item.Substring(1, item.Length - 2).Replace("]]", "]");
				if (item.Length == 0)
					continue;
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append("[").Append(item.Replace("]", "]]")).Append("]").Append(direction);
			}
			return sb.ToString();
		}


        /// <summary>
        /// Writes who deleted the entry to the event log. A failing metadata or user lookup, or
        /// log write, is ignored, so the delete that was already committed still succeeds.
        /// </summary>
        private static void WriteDeleteEvent(string docId)
        {
            try
            {
                string pubMeta = GetFormattedPublicationMetadata(docId);
                string message = string.Format("{0} has deleted the following entry {1}", GetCurrentSignedUser(), pubMeta);
                System.Diagnostics.EventLog.WriteEntry("DalleMex HNMI - Delete Evt", message, System.Diagnostics.EventLogEntryType.Information);
            }
            catch { }
        }

        /// <summary>
        /// Builds the tail of the event messages: CRLF-separated labelled lines for title,
        /// category, document title, version, DMS and last modifier. It returns an empty string
        /// when no metadata is found. Exceptions from the lookup are not caught here.
        /// </summary>
        public static string GetFormattedPublicationMetadata(string docID)
        {

            PublicationMetadata pubMetaData = SourceDocument.GetPublicationMetadata(docID);

            if (pubMetaData != null)
            {

                string format = "\r\nPublication Title = {0}\r\nPublication Category = {1}\r\nDocumentTitle = {2}\r\nVersion = {3}\r\nDMS = {4}\r\nLast Modified By = {5}";
                return string.Format(format, pubMetaData.PublicationTitle, pubMetaData.PublicationCategory, pubMetaData.DocumentTitle, pubMetaData.Version, pubMetaData.DMS, pubMetaData.LastModifiedBy);
            }
            else
                return  string.Empty;
        }
        /// <summary>
        /// The cast throws when the thread's principal is not a WindowsPrincipal. Otherwise it
        /// returns that identity's name for the event messages.
        /// </summary>
        public static string GetCurrentSignedUser()
        {
            WindowsPrincipal principal = (WindowsPrincipal)Thread.CurrentPrincipal;
            return principal.Identity.Name;
            
        }
		// Returns the currently active KT Servers
		public static string SelectKTActiveServer()
		{
			// Returns the active KT servers as one HTML fragment. Two rows s1 and s2 give "Active
			// Servers:<BR>s1<BR>s2". No rows, or an error, give an empty string, with the error in
			// LastExecutionMessage.
			LastExecutionMessage = "";

            if (ConnectionString.Length == 0)
                ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
			SqlConnection MyConnection = new SqlConnection(ConnectionString);
				
			try
			{
				string strSQLStatementSelect = "";

				strSQLStatementSelect = "SELECT KT_SERVER FROM MI_ACTIVE_KT_SERVER";
					
				SqlCommand myCommand = new SqlCommand(strSQLStatementSelect, MyConnection);

				if(MyConnection.State == ConnectionState.Closed)
					MyConnection.Open();

				SqlDataReader dr = myCommand.ExecuteReader();
				
				string activeServers = "";
				while(dr.Read())
				{
					// The heading goes in front of the first server only; each later server is
					// prefixed with <BR>.
					activeServers = activeServers + ((activeServers.Length == 0) ? "Active Servers:<BR>" + dr.GetString(0) : "<BR>" + dr.GetString(0));
				}
				dr.Close();

                // Closed before returning. The finally block runs too, but its state check makes
                // the second close a no-op.
                if (MyConnection != null && MyConnection.State == ConnectionState.Open)
                    MyConnection.Close();
                return activeServers;
			}
			catch (Exception e_All)
			{
				LastExecutionMessage = LastExecutionMessage + "ERROR: " + e_All.Message;
			}
			finally 
			{
				if(MyConnection.State == ConnectionState.Open)
					MyConnection.Close();
			}

			return "";
		}

	
		/// <summary>
		/// Rewrites URL_TARGET_PROD in every row of the underlying table that has a non-null value,
		/// not only the rows visible through the view. The table must also have PUB_ID,
		/// EFFECTIVE_PROD, PUB_TITLE and DOCUMENT_TITLE columns, or the row indexing throws.
		/// </summary>
		private static void parseViewForUrlToProduction(ref DataView dtv)
		{
			if(dtv.Count > 0)
			{
				DataTable dt = dtv.Table;
				foreach (DataRow dr in dt.Rows)
				{
						
					if(dr["URL_TARGET_PROD"] != System.DBNull.Value)
						dr["URL_TARGET_PROD"]  =  shapeProductionURL(dr);
				}
			}
		}
		

		/// <summary>
		/// Fills the placeholders in a production URL's query string from the row. Each name=value
		/// pair whose value is %PUB_UNID%, %EFFECTIVE%, %PUB_TITLE% or %DOC_TITLE% has the row
		/// value put in its place. Every other pair is cut out of the URL text, wherever that text
		/// occurs. The URL needs a '?', and every pair needs an '='; otherwise the indexing throws.
		/// </summary>
		private static string shapeProductionURL(DataRow row)
		{
			string replaceurl = row["URL_TARGET_PROD"].ToString();

			if(replaceurl.Length > 0)
			{
				string[] arrS = replaceurl.Split('?');
				
				// Only the part after the first '?' is read as the query string.
				string queryString = arrS[1];

				// break up the query string
				if(queryString.Length  > 0)
				{
					string[] arrSplit =  queryString.Split('&');
					System.Collections.ArrayList al = new System.Collections.ArrayList();
					for (int i=0; i < arrSplit.Length; i++)
					{
						string[] arrSplitString =  arrSplit[i].Split('=');
						string value = arrSplitString[1];
						// Example: "page?a=%PUB_UNID%&x=1" with PUB_ID P9 becomes "page?a=P9&x=1"
						// at this step. The pair "x=1" is then removed below, leaving
						// "page?a=P9&".
						switch(value)
						{
							case "%PUB_UNID%":
								replaceurl = replaceurl.Replace("%PUB_UNID%", row["PUB_ID"].ToString());
								break;
							case "%EFFECTIVE%":
								replaceurl = replaceurl.Replace("%EFFECTIVE%", row["EFFECTIVE_PROD"].ToString());
								break;
							case "%PUB_TITLE%":
								replaceurl = replaceurl.Replace("%PUB_TITLE%", row["PUB_TITLE"].ToString());
								break;
							case "%DOC_TITLE%":
								replaceurl = replaceurl.Replace("%DOC_TITLE%", row["DOCUMENT_TITLE"].ToString());
								break;
							default:
								al.Add(arrSplit[i]);
								break;
						}
					}
					// Non-placeholder pairs are removed only after all substitutions, because the
					// replacements work on the full URL string.
					foreach (string s in al)
						replaceurl = replaceurl.Replace(s, "");
					return replaceurl;
				}
			}
			// An empty URL, or one with nothing after '?', gives an empty string.
			return "";
		}
	}
}
