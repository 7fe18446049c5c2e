/*
 * Manages entries of a master index held in SQL Server: it reads index views as paged XML or as a
 * sorted DataView, clears an entry's stored source, marks entries deleted, and builds publish or
 * delete requests in a queue through QueueManager. RepublishVersion, RemoveVersion and
 * RemoveAllVersions each open one connection with a ReadCommitted transaction and pass both to the
 * overloads of DeleteSource, GetCurrentStatus, MarkDocumentAsDeleted, RepublishDocID and to
 * QueueManager, so all their steps commit together or are rolled back together. Results come back
 * as return values plus the static LastExecutionMessage, which holds HTML-tagged text shared by
 * all callers. Most successful changes are recorded in the Windows event log with the signed-in
 * Windows user's name.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Threading;
using System.Text;
using System.Collections;
using System.Security.Principal;
using System.Diagnostics;
using log4net;

namespace DalleMex.MasterIndexManager{
 public class MainManager:ManagerBase{
  public MainManager(){
  }

  /// <summary>
  /// Returns the name of the Windows identity on the current thread, used as the actor in audit
  /// messages; the cast throws InvalidCastException when Thread.CurrentPrincipal is not a
  /// WindowsPrincipal.
  /// </summary>
  public static string GetCurrentSignedUser(){
   WindowsPrincipal   wp = (WindowsPrincipal)System.Threading.Thread.CurrentPrincipal;
   return (wp.Identity.Name);

  }

  /// <summary>
  /// Returns one page of a view as an XmlDocument whose root NewDataSet carries TotalItemsInView
  /// and holds one row element per record, or null when anything fails (the error is logged).
  /// pageIndex is 1-based; the search filter is appended to both queries, so the count and the page
  /// use the same rows.
  /// </summary>
  public static XmlDocument GetMasterIndexView(SearchDefinition searchDefinition,string sortField,MasterIndexView view,int pageIndex,int pageSize){
   SqlConnection sqlConnection = null;
   try
   {
    sqlConnection = new SqlConnection(ConfigurationManager.AppSettings["ConString"]);
    sqlConnection.Open();

    SqlCommand command = new SqlCommand();
    command.Connection = sqlConnection;

    StringBuilder sb = new StringBuilder();
    // First query counts every row matching the filter so the caller can compute the number of
    // pages.
    sb.AppendFormat("select count(*) from [{0}]",view.ToString());
    // An empty search definition means no WHERE clause, so the whole view is counted and paged.
    if(!string.IsNullOrEmpty(searchDefinition.ToString()))
     sb.AppendFormat(" where {0}",searchDefinition.ToString());

    command.CommandText = sb.ToString();
    if(log.IsDebugEnabled)log.DebugFormat("sql [{0}]",command.CommandText);

    SqlDataReader reader = command.ExecuteReader();
    // get the total items in view
    int totalItems = 0;
    if(reader.Read())
     totalItems = reader.GetInt32(0);
    reader.Close();

    // create the sql to return the page
    if(string.IsNullOrEmpty(sortField))sortField="[REQUEST_PUBLICATION_DATE] desc";
    // The sort text goes through quoteSortField so every column name is bracketed before it is
    // placed in ORDER BY.
    sortField = quoteSortField(sortField);

    sb = new StringBuilder();
    sb.Append("select * from(");
    // row_number() numbers the filtered rows in sort order inside a derived table so the outer
    // query can select a range of those numbers.
    sb.AppendFormat("select row_number() over (order by {0}) as [rowindex], * from [{1}]",sortField,view.ToString());
    if(!string.IsNullOrEmpty(searchDefinition.ToString()))
     sb.AppendFormat(" where {0}",searchDefinition.ToString());
    sb.Append(") as [iselect]");
    // Worked example: pageSize 20 and pageIndex 3 give from = 41 and to = 60, so rows 41 to 60 of
    // the sorted result are returned; pageIndex 1 gives 1 to 20.
    int from = pageSize * (pageIndex-1) + 1;
    int to = pageSize*pageIndex;
    sb.AppendFormat(" where [rowindex] between '{0}' and '{1}'",from,to);
    // The outer ORDER BY repeats the sort because the order of rows leaving a derived table is not
    // guaranteed.
    sb.AppendFormat(" order by {0}",sortField);
    // FOR XML RAW, ELEMENTS makes the server return the page as row elements with one child
    // element per column instead of a normal result set.
    sb.Append(" for xml raw, elements");

    command.CommandText = sb.ToString();

    StringBuilder xml = new StringBuilder("<?xml version='1.0' encoding='utf-8' ?>");
    xml.AppendFormat("<NewDataSet TotalItemsInView='{0}'>",totalItems);

    if(log.IsDebugEnabled)log.DebugFormat("sql [{0}]",command.CommandText);

    reader = command.ExecuteReader();
    // The XML may arrive split across several result rows, so every row is appended in order to
    // rebuild the full fragment.
    while(reader.Read())
     xml.Append(reader.GetString(0));
    reader.Close();

    xml.AppendLine("</NewDataSet>");

    XmlDocument doc =  new XmlDocument();
    // LoadXml throws if the concatenated text is not well-formed; the catch below then logs it and
    // the method returns null.
    doc.LoadXml(xml.ToString());

    if(log.IsDebugEnabled)log.DebugFormat("xml [{0}]",doc.OuterXml.Replace("<row ",Environment.NewLine + "<row "));
    return doc;

   }catch(Exception ex)
   {
    log.Error("GetMasterIndexView failed", ex);
   }
   finally
   {
    // Close errors are swallowed so they cannot replace the result or the logged exception.
    try{if(sqlConnection!=null && sqlConnection.State!= System.Data.ConnectionState.Closed) sqlConnection.Close();}catch{}
   }
   return null;

  }



  /// <summary>
  /// Loads every row of the view matching the search definition into a DataTable named MI_MAIN and
  /// returns a sorted DataView over it. Errors are not thrown: they are stored in
  /// LastExecutionMessage and the DataView is returned as far as it was filled.
  /// </summary>
  public static DataView GetMasterIndexView(SearchDefinition searchDefinition,string sortField,MasterIndexView view){
   DataSet dataSetView = new DataSet();
      DataView dataView = new DataView();

   string connectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
   SqlConnection sqlConnection = new SqlConnection(connectionString);
   string selectStatement = string.Format(@"SELECT * FROM {0} ", view.ToString());
   // Cleared so that after the call the message reflects only this operation.
   LastExecutionMessage = "";

   if(searchDefinition.ToString().Length>0)
    selectStatement = selectStatement + "WHERE "+searchDefinition.ToString();

   SqlCommand command = new SqlCommand();

      command.CommandText = selectStatement;
      command.Connection = sqlConnection;
   try
   {
    // The adapter opens and closes the connection around Fill itself, so no explicit Open is
    // needed here.
    SqlDataAdapter PubtaskAdapter = new SqlDataAdapter(command);
    PubtaskAdapter.Fill(dataSetView,"MI_MAIN");

    dataView.Table = dataSetView.Tables["MI_MAIN"];
    // The plain column name REQUEST_PUBLICATION_DATE is sorted newest first; any other value is
    // passed to DataView.Sort unchanged, including its own ASC or DESC.
    if(sortField == "REQUEST_PUBLICATION_DATE")
     dataView.Sort = "REQUEST_PUBLICATION_DATE DESC";
    else
     dataView.Sort = sortField;

   }
   catch ( Exception ex)
   {
    LastExecutionMessage="ERROR: " + ex.ToString();
   }
   finally
   {
    sqlConnection.Close();
   }
   // Only the details view has its URL_TARGET_PROD column rewritten, after the connection has been
   // closed.
   if(view == MasterIndexView.MI_MAIN_DETAILS_VIEW)
    parseViewForUrlToProduction(ref dataView);

   return dataView;
  }
  /// <summary>
  /// Turns a comma-separated sort list into bracket-quoted column names, keeping a trailing asc or
  /// desc (matched case-insensitively). A name already in brackets is unwrapped first and doubled
  /// closing brackets are restored, then every closing bracket is doubled again, so quoting twice
  /// yields the same text. Example: "REQUEST_PUBLICATION_DATE desc, [A]]B] asc" becomes
  /// "[REQUEST_PUBLICATION_DATE] desc, [A]]B] asc".
  /// </summary>
  static string quoteSortField(string sortField){
   StringBuilder sb = new StringBuilder();
   foreach(string part in sortField.Split(new char[]{','}))
   {
    string item = part.Trim();
    string direction = "";
    string lower = item.ToLowerInvariant();
    // The leading space in " desc" and " asc" makes sure only a separate word is taken as the
    // direction, not the end of a column name such as "casc".
    if(lower.EndsWith(" desc"))
    {
     direction = " desc";
     item = item.Substring(0,item.Length-5).Trim();
    }
    else if(lower.EndsWith(" asc"))
    {
     direction = " asc";
     item = item.Substring(0,item.Length-4).Trim();
    }
    // Length > 1 keeps a lone "[" from being treated as an opening and closing bracket pair.
    if(item.Length>1 && item.StartsWith("[") && item.EndsWith("]"))
     item = item.Substring(1,item.Length-2).Replace("]]","]");
    if(sb.Length>0)
     sb.Append(", ");
    // An empty part, for example from a trailing comma, becomes "[]".
    sb.Append("[").Append(item.Replace("]","]]")).Append("]").Append(direction);
   }
   return sb.ToString();
  }
  /// <summary>
  /// Rewrites URL_TARGET_PROD in each row of the underlying table through shapeProductionURL; rows
  /// with a database null are left as they are. The change is made only in memory on the DataTable
  /// and is not written back to the database.
  /// </summary>
  static void parseViewForUrlToProduction(ref DataView dtv){
   if(dtv.Count>0)
   {
    DataTable dt = dtv.Table;

    // Iterates the table's rows, not the view's, so every row is rewritten regardless of any view
    // filter.
    foreach(DataRow row in dt.Rows)
    {
     if(row["URL_TARGET_PROD"] != System.DBNull.Value)
      row["URL_TARGET_PROD"] = shapeProductionURL(row);
    }
   }

  }
  /// <summary>
  /// Builds the production URL for one row: each query parameter whose value is one of the four
  /// %...% tokens has that token replaced with the matching column of the row, and every other
  /// parameter's text is removed from the URL. Returns the empty string when the URL is empty, has
  /// no '?', or has nothing after the '?'.
  /// </summary>
  static string shapeProductionURL(DataRow row){
   string url = row["URL_TARGET_PROD"].ToString();

   if(url.Length>0)
   {
    string queryString ="";
    string[] arQueryStringValues;
    ArrayList alQueryStringToRemove;

    try
    {
     // With no '?' in the URL the split has one element, index 1 throws, and the catch treats it
     // as an empty query.
     queryString = url.Split(new char[]{'?'})[1];
    }
    catch
    {
     queryString = "";
    }

    if(queryString.Length>0)
    {
     arQueryStringValues = queryString.Split(new char[]{'&'});
     alQueryStringToRemove = new ArrayList();

     foreach (string s in arQueryStringValues)
     {
      // The key is split off but not used; only the value decides what happens to the parameter.
      string key = s.Split(new char[]{'='})[0];
      // The value is the text between the first and second '='; a parameter without '=' has an
      // empty value and so falls to the default case.
      string value = s.IndexOf('=')>=0 ? s.Split(new char[]{'='})[1] : "";
      switch(value)
      {
       case "%PUB_UNID%":
        url = url.Replace("%PUB_UNID%",row["PUB_ID"].ToString());
        break;
       case "%EFFECTIVE%":
        url = url.Replace("%EFFECTIVE%",row["EFFECTIVE_PROD"].ToString());
        break;
       case "%PUB_TITLE%":
        url = url.Replace("%PUB_TITLE%",row["PUB_TITLE"].ToString());
        break;
       case "%DOC_TITLE%":
        url = url.Replace("%DOC_TITLE%",row["DOCUMENT_TITLE"].ToString());
        break;
       default:
        // Parameters that are not tokens are collected first and removed after the loop, so token
        // replacement in the loop sees the original parameter text.
        alQueryStringToRemove.Add(s);
        break;
      }
     }

     // Replace removes every occurrence of the parameter text in the whole URL and leaves its '&'
     // separator. Example: "page.aspx?id=%PUB_UNID%&x=1" with PUB_ID 42 becomes
     // "page.aspx?id=42&x=1" and then "page.aspx?id=42&".
     foreach (string s in alQueryStringToRemove)
      if(s.Length>0)
       url = url.Replace(s,"");

     return url;
    }

   }
   return "";
  }

  /// <summary>
  /// Logger named after the declaring type, found by reflection so the line carries no hard-coded
  /// class name.
  /// </summary>
  static ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


  /// <summary>
  /// Filled lazily from the ConString app setting by DeleteSource, GetCurrentStatus and
  /// MarkDocumentAsDeleted when still empty; the other methods read the setting directly and ignore
  /// this field.
  /// </summary>
  public static string ConnectionString="";
  /// <summary>
  /// Static, so it is shared by every caller of the class; each operation clears it or appends to
  /// it, and a caller must read it right after the call it wants to inspect.
  /// </summary>
  public static string LastExecutionMessage = "";

  /// <summary>
  /// Sets the SOURCE column of the MI_MAIN row with this DOC_ID to NULL in its own committed
  /// transaction and writes an audit entry. Returns false on any exception; because the event log
  /// write sits in the same try, a failure there also returns false after the update has already
  /// been committed.
  /// </summary>
  public static bool DeleteSource(string docID ){
   // Get Print Information
   PublicationMetadata md = SourceDocument.GetPublicationMetadata(docID);
   // When no metadata is found, a new PublicationMetadata titled with the docID is used so the
   // audit message still names the entry.
   if(md == null)
   {
    md = new PublicationMetadata();
    md.PublicationTitle = docID;
   }
   // End Get Print Information


   LastExecutionMessage = "";
   if(ConnectionString.Length == 0)
    ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];

   SqlConnection Conn = new SqlConnection(ConnectionString);

   SqlCommand command = new SqlCommand();
   SqlTransaction transaction = null;
   try
   {
    command.CommandText = "UPDATE MI_MAIN SET SOURCE = @SOURCE WHERE DOC_ID = @DOC_ID";
    command.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
    // SOURCE is declared as an Image parameter and given DBNull, which stores a database NULL in
    // the column.
    command.Parameters.Add("@SOURCE", SqlDbType.Image);

    command.Parameters["@DOC_ID"].Value = docID;
    command.Parameters["@SOURCE"].Value = System.Convert.DBNull;

    command.Connection = Conn;
    Conn.Open();

    // get a Transaction
    transaction =  Conn.BeginTransaction(IsolationLevel.ReadCommitted);
    command.Transaction = transaction;

    command.ExecuteNonQuery();
    transaction.Commit();

    string msg = string.Format("{0} has deleted the following entry\r\n{1}\r\n in the Content Administration Area",GetCurrentSignedUser(),md.ToString());
    EventLog.WriteEntry("DalleMex HNMI - Delete Evt",msg,EventLogEntryType.Information);

    return true;

   }
   catch
   {
    return false;
   }
   finally
   {
    Conn.Close();
   }
  }

  /// <summary>
  /// Same NULL update as the other DeleteSource, but run on the caller's connection and
  /// transaction; nothing is committed, rolled back or closed here, so the caller owns the outcome.
  /// Any exception, including from the event log, returns false.
  /// </summary>
  public static bool DeleteSource(string docID, SqlConnection sqlConnection, SqlTransaction sqlTransaction){
   // Get Print Information
   PublicationMetadata md = SourceDocument.GetPublicationMetadata(docID);
   if(md == null)
   {
    md = new PublicationMetadata();
    md.PublicationTitle = docID;
   }
   // End Get Print Information

   SqlCommand command = new SqlCommand();
   try
   {
    command.CommandText = "UPDATE MI_MAIN SET SOURCE = @SOURCE WHERE DOC_ID = @DOC_ID";
    command.Parameters.Add("@DOC_ID", SqlDbType.VarChar);
    command.Parameters.Add("@SOURCE", SqlDbType.Image);

    command.Parameters["@DOC_ID"].Value = docID;
    command.Parameters["@SOURCE"].Value = System.Convert.DBNull;

    command.Connection = sqlConnection;
    command.Transaction = sqlTransaction;
    command.ExecuteNonQuery();

    string msg = string.Format("{0} has deleted the following entry\r\n{1}\r\n in the Content Administration Area",GetCurrentSignedUser(),md.ToString());
    EventLog.WriteEntry("DalleMex HNMI - Delete Evt",msg,EventLogEntryType.Information);

    return true;
   }
   catch
   {
    return false;
   }
  }

  /// <summary>
  /// Reads EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP and STATUS_PROD for one DOC_ID into a
  /// Hashtable. The "Found" key is "OK" when the row exists, "" when it does not, and "ERROR" on an
  /// exception (details in LastExecutionMessage); the other four keys exist only with "OK".
  /// </summary>
  public static Hashtable GetCurrentStatus(string docID ){
   Hashtable info = new Hashtable();
   info["Found"] = "";

   SqlDataReader reader=null;
   LastExecutionMessage = "";

   if(ConnectionString.Length == 0)
    ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];

   SqlConnection Conn = new SqlConnection(ConnectionString);
   try
   {
    string sql = "SELECT EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD FROM MI_MAIN WHERE DOC_ID = @DOC_ID";
    SqlCommand command = new SqlCommand(sql,Conn);
    // A null docID is sent as an empty string, which simply matches no row.
    command.Parameters.Add("@DOC_ID", SqlDbType.VarChar).Value = docID ?? "";

    Conn.Open();
    reader = command.ExecuteReader();
    if(reader.Read())
    {
     info["Found"] = "OK";
     // Bit columns are stored as "True" or "False" (bool.ToString) and database nulls as "", so
     // callers compare with ToLower() == "true" and treat "" as unset.
     info["EFFECTIVE_APP"] = reader.IsDBNull(0)?"":reader.GetBoolean(0).ToString();
     info["EFFECTIVE_PROD"] = reader.IsDBNull(1)?"":reader.GetBoolean(1).ToString();
     info["STATUS_APP"] = reader.IsDBNull(2)?"":reader.GetString(2);
     info["STATUS_PROD"] = reader.IsDBNull(3)?"":reader.GetString(3);
    }
    reader.Close();
   }
   catch(Exception ex)
   {
    info["Found"] = "ERROR";
    if(reader != null)
     reader.Close();
    LastExecutionMessage = "ERROR: " + ex.ToString();

   }
   finally
   {
    Conn.Close();
   }
   return info;
  }

  /// <summary>
  /// Same lookup and result keys as the other GetCurrentStatus, run on the caller's connection and
  /// transaction, which stay open. LastExecutionMessage is only written on error, never cleared
  /// here.
  /// </summary>
  public static Hashtable GetCurrentStatus(string docID, SqlConnection sqlConnection, SqlTransaction sqlTransaction){
   Hashtable info = new Hashtable();
   info["Found"] = "";

   SqlDataReader reader=null;

   try
   {
    string sql = "SELECT EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD FROM MI_MAIN WHERE DOC_ID = @DOC_ID";
    SqlCommand command = new SqlCommand(sql,sqlConnection);
    command.Transaction = sqlTransaction;
    command.Parameters.Add("@DOC_ID", SqlDbType.VarChar).Value = docID ?? "";

    reader = command.ExecuteReader();
    if(reader.Read())
    {
     info["Found"] = "OK";
     info["EFFECTIVE_APP"] = reader.IsDBNull(0)?"":reader.GetBoolean(0).ToString();
     info["EFFECTIVE_PROD"] = reader.IsDBNull(1)?"":reader.GetBoolean(1).ToString();
     info["STATUS_APP"] = reader.IsDBNull(2)?"":reader.GetString(2);
     info["STATUS_PROD"] = reader.IsDBNull(3)?"":reader.GetString(3);
    }
    reader.Close();
   }
   catch(Exception ex)
   {
    info["Found"] = "ERROR";
    LastExecutionMessage = "ERROR: " + ex.ToString();

   }
   return info;
  }

  /// <summary>
  /// Sets STATUS_PROD to 'Deleted' for one DOC_ID in its own transaction and writes an audit entry.
  /// The row keeps existing; only its production status changes.
  /// </summary>
  public static bool MarkDocumentAsDeleted(string docID ){
   // Get Print Information
   PublicationMetadata md = SourceDocument.GetPublicationMetadata(docID);
   if(md == null)
   {
    md = new PublicationMetadata();
    md.PublicationTitle = docID;
   }
   // End Get Print Information
   LastExecutionMessage = "";
   if(ConnectionString.Length == 0)
    ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];

   SqlConnection sqlConnection = new SqlConnection(ConnectionString);

   SqlCommand command = new SqlCommand();
   SqlTransaction sqlTransaction = null;
   try
   {
    command.CommandText = "UPDATE MI_MAIN SET STATUS_PROD='Deleted' WHERE DOC_ID = @DOC_ID";
    command.Parameters.Add("@DOC_ID", SqlDbType.VarChar);

    command.Parameters["@DOC_ID"].Value = docID;

    command.Connection = sqlConnection;
    sqlConnection.Open();

    // get a Transaction
    sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted);
    command.Transaction = sqlTransaction;

    command.ExecuteNonQuery();
    sqlTransaction.Commit();

    string msg = string.Format("{0} has marked as deleted the following entry\r\n{1}\r\n in the Content Administration Area",GetCurrentSignedUser(),md.ToString());
    EventLog.WriteEntry("DalleMex HNMI - Delete Evt",msg,EventLogEntryType.Information);

    return true;

   }
   catch
   {
    // A non-null Connection on the transaction means it is still pending, so it is rolled back;
    // after a successful Commit it is null, so a failing event log write only returns false and
    // the update stays committed.
    if(sqlTransaction != null && sqlTransaction.Connection != null)
     sqlTransaction.Rollback();
    return false;
   }
   finally
   {
    sqlConnection.Close();
   }
  }

  /// <summary>
  /// Same status update as the other MarkDocumentAsDeleted, run on the caller's connection and
  /// transaction; nothing is committed or closed here, and any exception returns false.
  /// </summary>
  public static bool MarkDocumentAsDeleted(string docID, SqlConnection sqlConnection, SqlTransaction sqlTransaction){
   // Get Print Information
   PublicationMetadata md = SourceDocument.GetPublicationMetadata(docID);
   if(md == null)
   {
    md = new PublicationMetadata();
    md.PublicationTitle = docID;
   }
   // End Get Print Information

   SqlCommand command = new SqlCommand();
   try
   {
    command.CommandText = "UPDATE MI_MAIN SET STATUS_PROD='Deleted' WHERE DOC_ID = @DOC_ID";
    command.Parameters.Add("@DOC_ID", SqlDbType.VarChar);

    command.Parameters["@DOC_ID"].Value = docID;

    command.Connection = sqlConnection;
    command.Transaction = sqlTransaction;
    command.ExecuteNonQuery();

    string msg = string.Format("{0} has marked as deleted the following entry\r\n{1}\r\n in the Content Administration Area",GetCurrentSignedUser(),md.ToString());
    EventLog.WriteEntry("DalleMex HNMI - Delete Evt",msg,EventLogEntryType.Information);

    return true;
   }
   catch
   {
    return false;
   }
  }

  /// <summary>
  /// Replaces the pending queue requests of all versions sharing pubID with new publish requests
  /// for docID. For each chosen target, a non-effective request is queued when the document type's
  /// profile has version management on, and an effective request is always queued. Example:
  /// ProductionAndApproval with the profile on queues four requests, Approval non-effective and
  /// effective, then Production non-effective and effective.
  /// </summary>
  public static bool RepublishVersion(string docID,string pubID,string docType,string priority,RepublishTarget target){
   // Get Print Information
   PublicationMetadata md = SourceDocument.GetPublicationMetadata(docID);
   if(md == null)
   {
    md = new PublicationMetadata();
    md.PublicationTitle = docID;
   }
   // End Get Print Information

   LastExecutionMessage = "";

   string sql = "";
   ArrayList similars = null;
   IEnumerator ie = null;
   bool resultBool = true;
   string docid = "";
   bool prio = false;
   string pubMode = "";
   string publishTarget = "";
   string docproffind = "";
   bool effective;
   DateTime requestTime;
   SqlCommand command;
   SqlDataReader reader=null;

   // Open Connection
   // ---------------
   string ConString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
   SqlConnection Conn = new SqlConnection(ConString);
   // Opening the connection and starting the transaction happen outside any try, so failures there
   // reach the caller as exceptions.
   Conn.Open();
   SqlTransaction transaction = Conn.BeginTransaction(IsolationLevel.ReadCommitted);

   // Version Management Move 
   // ------------------------------------------------
   string docproffind1st = "";
   string docproffind1stVal = "";
   string docproffinddef = "";
   string docproffinddefVal = "";
   try
   {
    // Both the type-specific profile and the 'default' profile may come back; the loop records
    // each separately so the type-specific one wins regardless of row order.
    sql = "SELECT DOC_TYPE, EFFECTIVE_VERSION_MANAGEMENT FROM MI_DTPROFILES WHERE DOC_TYPE = @DOC_TYPE OR DOC_TYPE='default'";
    command = new SqlCommand(sql,Conn);
    command.Transaction = transaction;
    command.Parameters.Add("@DOC_TYPE", SqlDbType.VarChar).Value = docType ?? "";
    reader = command.ExecuteReader();
    docproffind1st = "";
    docproffind1stVal = "";
    docproffinddef = "";
    docproffinddefVal = "";
    while(reader.Read ())
    {
     if(reader.GetString(0) == docType)
     {
      docproffind1st = "$$OK$$";
      // Stored as lower-case "true" or "false" so it can be compared with the string "true" below.
      docproffind1stVal = reader.GetBoolean(1).ToString().ToLower();
     }
     if(reader.GetString(0) == "default")
     {
      docproffinddef = "$$OK$$";
      docproffinddefVal = reader.GetBoolean(1).ToString().ToLower();
     }
    }
    reader.Close();
    if(docproffind1st != "")
     docproffind = docproffind1stVal;
    else if(docproffinddef !="")
     docproffind = docproffinddefVal;
    else
    {
     LastExecutionMessage = LastExecutionMessage + "ERROR: Missing Document Type Profile: " + docType + " and 'default' Profile";
     Conn.Close();
     // These early returns close the connection without an explicit Commit or Rollback of the
     // pending transaction.
     return false;
    }
   }
   catch
   {
    LastExecutionMessage = LastExecutionMessage + "ERROR: Error searching Profiles.";
    Conn.Close();
    return false;
   }
   // ---------------------------------------------------
   try
   {
    // Collects each DOC_ID listed in MI_ALL_PENDING_PUB_ID_VIEW for this publication, removing
    // duplicates, before any queue entry is deleted.
    sql = "SELECT DOC_ID FROM MI_ALL_PENDING_PUB_ID_VIEW WHERE PUB_ID = @PUB_ID";
    command = new SqlCommand(sql,Conn);
    command.Transaction = transaction;
    command.Parameters.Add("@PUB_ID", SqlDbType.VarChar).Value = pubID ?? "";
    reader = command.ExecuteReader();

    similars = new ArrayList();
    while(reader.Read())
    {
     docid = reader.GetString(0);
     if(!similars.Contains(docid))
      similars.Add(docid);
    }
    reader.Close();
      
    // Delete the queue entries of all pending versions with the same pubID
    ie = similars.GetEnumerator();
    while(ie.MoveNext())
    {

     docid = ie.Current.ToString();

     resultBool = QueueManager.DeleteQueueEntry(docid,Conn,transaction);
     if(!resultBool)
     {
      LastExecutionMessage = LastExecutionMessage + "ERROR: Republish: Queue delete failed: " + docid + " - <b>" + md.PublicationTitle + "</b>";
      // An early return inside this try leaves the transaction pending, so the finally block rolls
      // it back and prefixes another "ERROR: " to the message.
      return false;
     }
    }

    // Create entry/ies in Queue to (Re)Publish pubID for specified docID 
    if(priority.ToLower() == "true")
     prio = true;
    else
     prio = false;
    // All requests from this call share one request time.
    requestTime = DateTime.Now;
    pubMode ="Publish";
    // Approval
    if(target == RepublishTarget.Approval || target == RepublishTarget.ProductionAndApproval)
    {
     publishTarget = "Approval";
     if(docproffind == "true")
     {
      effective = false;
      resultBool = QueueManager.InsertQueueEntry(docID,prio,requestTime,pubMode
       ,publishTarget,effective,Conn,transaction);
     }
     // When version management is off, no insert happened and resultBool still holds the last
     // queue delete result (true on this path), so this check passes.
     if(!resultBool)
     {
      LastExecutionMessage  = LastExecutionMessage + "ERROR: Republish: Queue insert failed for  <b>" + md.PublicationTitle + "</b>";
      return false;
     }
     effective = true;
     resultBool = QueueManager.InsertQueueEntry(docID,prio,requestTime,pubMode
      ,publishTarget,effective,Conn,transaction);
     if(!resultBool)
     {
      LastExecutionMessage  = LastExecutionMessage + "ERROR: Republish: Queue insert failed for  <b>" + md.PublicationTitle + "</b>";
      return false;
     }

    }
    // Production
    if(target == RepublishTarget.Production || target == RepublishTarget.ProductionAndApproval)
    {
     publishTarget = "Production";
     if(docproffind == "true")
     {
      effective = false;
      resultBool = QueueManager.InsertQueueEntry(docID,prio,requestTime,pubMode
       ,publishTarget,effective,Conn,transaction);
     }
     if(!resultBool)
     {
      LastExecutionMessage  = LastExecutionMessage + "ERROR: Republish: Queue insert failed for  <b>" + md.PublicationTitle + "</b>";
      return false;
     }
     effective = true;
     resultBool = QueueManager.InsertQueueEntry(docID,prio,requestTime,pubMode
      ,publishTarget,effective,Conn,transaction);
     if(!resultBool)
     {
      LastExecutionMessage  = LastExecutionMessage + "ERROR: Republish: Queue insert failed for  <b>" + md.PublicationTitle + "</b>";
      return false;
     }

    }

    // After Commit the transaction's Connection is null, so the finally block does not roll back
    // or change the success message.
    transaction.Commit();
    Conn.Close();
    LastExecutionMessage = " <b>" + md.PublicationTitle + "</b> - Republish Effective Requests created!";
   }
   catch(Exception ex)
   {
    reader.Close();
    LastExecutionMessage  = LastExecutionMessage + "ERROR: Unknown Error Publish: " + ex.ToString();
    // Rolling back here also clears the transaction's Connection, so the finally block does not
    // roll back a second time.
    transaction.Rollback();
    Conn.Close();
    return false;
   }
   finally
   {
    if(transaction.Connection != null)
    {
     transaction.Rollback();
     LastExecutionMessage = "ERROR: " + LastExecutionMessage;
    }
    if(Conn != null && Conn.State == ConnectionState.Open)
     Conn.Close();
   }
   // The audit entry is written outside the try, so an event log failure throws to the caller
   // after the requests are already committed.
   string msg = string.Format("{0} has republished the following entry\r\n{1}\r\n in the Content Administration Area",GetCurrentSignedUser(),md.ToString());
   EventLog.WriteEntry("DalleMex HNMI - Delete Evt",msg,EventLogEntryType.Information);

   return true;
  }


  /// <summary>
  /// Republishes one DOC_ID to the targets where it is currently published, reading its type,
  /// publication, priority, effective flags and statuses from MI_MAIN and passing them to
  /// RepublishDocID in one transaction. When deletePending is true, the queue entries of all
  /// pending versions of the same PUB_ID are deleted first. Unlike the other public operations,
  /// this overload does not clear LastExecutionMessage, so its texts are appended to whatever was
  /// there.
  /// </summary>
  public static bool RepublishVersion(string docID,bool deletePending){
   // Get Print Information
   PublicationMetadata md = SourceDocument.GetPublicationMetadata(docID);
   if(md == null)
   {
    md = new PublicationMetadata();
    md.PublicationTitle = docID;
   }
   // End Get Print Information

   ArrayList pubIDs = null;
   ArrayList similars = null;
   IEnumerator ie = null;
   string docid = "";
   bool resultBool = true;
   SqlDataReader reader=null;

   // Open Connection
   // ---------------
   string ConString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
   SqlConnection Conn = new SqlConnection(ConString);
   Conn.Open();
   SqlTransaction transaction = Conn.BeginTransaction(IsolationLevel.ReadCommitted);
   SqlCommand command;
   string sql = "";
   string Main_Pub_ID = "";
   string Main_Doc_Type = "";
   bool   Main_Request_Priority = false;
   string Main_Effective_App = "";
   string Main_Effective_Prod = "";
   string Main_Status_App = "";
   string Main_Status_Prod = "";
   pubIDs = new ArrayList();
   try
   {
    sql = "SELECT DOC_TYPE , PUB_ID, REQUEST_PRIORITY, EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD FROM MI_MAIN WHERE DOC_ID = @DOC_ID";
    command = new SqlCommand(sql,Conn);
    command.Transaction = transaction;
    command.Parameters.Add("@DOC_ID", SqlDbType.VarChar).Value = docID ?? "";
    reader = command.ExecuteReader();
    if(reader.Read())
    {
     Main_Doc_Type = reader.GetString(0);
     Main_Pub_ID = reader.GetString(1);
     Main_Request_Priority = reader.IsDBNull(2)?false:reader.GetBoolean(2);
     // Effective flags become "eff", "neff", or "null" for a database null; RepublishDocID queues
     // an effective request only for "eff".
     if(reader.IsDBNull(3))
      Main_Effective_App = "null";
     else
     {
      if(reader.GetBoolean(3))
       Main_Effective_App ="eff";
      else
       Main_Effective_App = "neff";
     }
     if(reader.IsDBNull(4))
      Main_Effective_Prod = "null";
     else
     {
      if(reader.GetBoolean(4))
       Main_Effective_Prod ="eff";
      else
       Main_Effective_Prod = "neff";
     }
     // Null statuses become the text "null", which never equals "Published", so that target gets
     // no request.
     Main_Status_App = reader.IsDBNull(5)?"null":reader.GetString(5);
     Main_Status_Prod = reader.IsDBNull(6)?"null":reader.GetString(6);

     reader.Close();
    }
    else
    {
     reader.Close();
     // No row for this DOC_ID: returning inside the try lets the finally block roll back the still
     // pending transaction.
     return false;
    }

    if(deletePending)
    {
     // pubIDs is created empty just above, so this check always passes and the pending-version
     // cleanup runs once.
     if(!pubIDs.Contains(Main_Pub_ID))
     {
      pubIDs.Add(Main_Pub_ID);

      // Delete the queue entries of all pending versions with the same pubID
      sql = "SELECT DOC_ID FROM MI_ALL_PENDING_PUB_ID_VIEW WHERE PUB_ID = @PUB_ID";
      command = new SqlCommand(sql,Conn);
      command.Transaction = transaction;
      command.Parameters.Add("@PUB_ID", SqlDbType.VarChar).Value = Main_Pub_ID ?? "";
      reader = command.ExecuteReader();

      similars = new ArrayList();
      while(reader.Read())
      {
       docid = reader.GetString(0);
       if(!similars.Contains(docid))
        similars.Add(docid);
      }
      reader.Close();

      ie = similars.GetEnumerator();
      while(ie.MoveNext())
      {

       docid = ie.Current.ToString();
       resultBool = QueueManager.DeleteQueueEntry(docid,Conn,transaction);
       if(!resultBool)
       {
        LastExecutionMessage = LastExecutionMessage + "ERROR: Republish: Queue delete failed: " + docID + " - <b>" + md.PublicationTitle + "</b>";
        return false;
       }
      }
     }
    }

    // Republish    
    resultBool = RepublishDocID(docID, Main_Request_Priority
     ,Main_Doc_Type, Main_Effective_App, Main_Effective_Prod
     ,Main_Status_App, Main_Status_Prod
     ,Conn,transaction);
    if(!resultBool)
    {
     LastExecutionMessage = LastExecutionMessage + "ERROR: Republish: Republish failed: " + docID + " - <b>" + md.PublicationTitle + "</b>";
     return false;
    }
    // End Publish

    transaction.Commit();
    Conn.Close();
    LastExecutionMessage = "Republish Request(s) created for <b>" + md.PublicationTitle + "</b>";
   }
   catch(Exception ex)
   {
    if(reader != null)
     reader.Close();
    LastExecutionMessage  = LastExecutionMessage + "ERROR: Unknown Error Publish: " + ex.ToString();
    transaction.Rollback();
    Conn.Close();
    return false;
   }
   finally
   {
    if(transaction.Connection != null)
    {
     transaction.Rollback();
     LastExecutionMessage = "ERROR: " + LastExecutionMessage;
    }
    if(Conn != null && Conn.State == ConnectionState.Open)
     Conn.Close();
   }
   string msg = string.Format("{0} has republished the following entry\r\n{1}\r\n in the Content Administration Area",GetCurrentSignedUser(),md.ToString());
   EventLog.WriteEntry("DalleMex HNMI - Delete Evt",msg,EventLogEntryType.Information);

   return true;
  }

  /// <summary>
  /// Turns one DOC_ID into delete requests in a single transaction: its queue entry is deleted, its
  /// SOURCE is set to NULL, and its current status decides what comes next. For each target whose
  /// status is "Published" an effective delete request is queued when the effective flag is true,
  /// then a non-effective one always; when both statuses are empty the row is marked Deleted
  /// instead. Returns false, with everything rolled back, when any step fails or the DOC_ID is not
  /// in MI_MAIN.
  /// </summary>
  public static bool RemoveVersion(string docID ){
   // Get Print Information
   PublicationMetadata md = SourceDocument.GetPublicationMetadata(docID);
   if(md == null)
   {
    md = new PublicationMetadata();
    md.PublicationTitle = docID;
   }
   // End Get Print Information
   LastExecutionMessage = "";

   Hashtable info;
   bool result = true;
   string docid = docID;
   // Delete requests are always queued at normal priority.
   bool prio = false;
   string pubMode ="";
   string publishTarget = "";
   string status_app = "";
   string status_prod = "";
   string effective_app = "";
   string effective_prod = "";
   bool effResult;
   DateTime rTime;
   // Open Connection
   // ---------------
   string ConString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
   SqlConnection Conn = new SqlConnection(ConString);
   Conn.Open();
   SqlTransaction transaction = Conn.BeginTransaction(IsolationLevel.ReadCommitted);
   try
   {
    // Delete Queue
    result = QueueManager.DeleteQueueEntry(docid,Conn,transaction);
    if(!result)
    {
     LastExecutionMessage = LastExecutionMessage +  "ERROR: DocDelete -> Queue delete failed: " + docid;
     return false;
    }

    result = DeleteSource(docid,Conn,transaction);
    if(!result)
    {
     LastExecutionMessage = LastExecutionMessage + "ERROR: DocDelete -> Source delete failed: " + docid;
     return false;
    }
    info = GetCurrentStatus(docid,Conn,transaction);
    // "ERROR" and a missing row both return false; the finally block then rolls back the queue and
    // SOURCE changes made above.
    if(info["Found"].ToString() == "ERROR")
     return false;
    if(info["Found"].ToString() == "OK")
    {
     effective_app = info["EFFECTIVE_APP"].ToString();
     effective_prod = info["EFFECTIVE_PROD"].ToString();
     status_app = info["STATUS_APP"].ToString();
     status_prod = info["STATUS_PROD"].ToString();
     rTime = DateTime.Now;
     pubMode ="Delete";
     // Approval
     if(status_app == "Published")
     {
      publishTarget = "Approval";
      // Flags come from GetCurrentStatus as "True" or "False", so the comparison is
      // case-insensitive.
      if(effective_app.ToLower() == "true")
      {
       effResult = true;
       result = QueueManager.InsertQueueEntry(docid,prio,rTime,pubMode
        ,publishTarget,effResult,Conn,transaction);
       if(!result)
       {
        LastExecutionMessage = LastExecutionMessage + "ERROR: DocDelete -> Queue insert failed: " + docid;
        return false;
       }
      }
      effResult = false;
      result = QueueManager.InsertQueueEntry(docid,prio,rTime,pubMode
       ,publishTarget,effResult,Conn,transaction);
      if(!result)
      {
       LastExecutionMessage = LastExecutionMessage +  "ERROR: DocDelete -> Queue insert failed: " + docid;
       return false;
      }

     }
     // Production
     if(status_prod == "Published")
     {
      publishTarget = "Production";
      if(effective_prod.ToLower() == "true")
      {
       effResult = true;
       result = QueueManager.InsertQueueEntry(docid,prio,rTime,pubMode
        ,publishTarget,effResult,Conn,transaction);
       if(!result)
       {
        LastExecutionMessage = LastExecutionMessage +  "ERROR: DocDelete -> Queue insert failed: " + docid;
        return false;
       }
      }
      effResult = false;
      result = QueueManager.InsertQueueEntry(docid,prio,rTime,pubMode
       ,publishTarget,effResult,Conn,transaction);
      if(!result)
      {
       LastExecutionMessage = LastExecutionMessage +  "ERROR: DocDelete -> Queue insert failed: " + docid;
       return false;
      }
     }
     // If unpublished only
     if(status_prod == "" && status_app == "")
     {
      result = MarkDocumentAsDeleted(docid,Conn,transaction);
      if(!result)
      {
       LastExecutionMessage = LastExecutionMessage + "ERROR: DocDelete -> Mark deleted failed: " + docid;
       return false;
      }
     }
    }
    else
    {
     return false;
    }

    transaction.Commit();
    Conn.Close();
    LastExecutionMessage = "Delete Requests created!";

   }
   catch(Exception ex)
   {
    LastExecutionMessage  = LastExecutionMessage + "ERROR: Unknown Error PubDelete: " + ex.ToString();
    transaction.Rollback();
    Conn.Close();
    return false;
   }
   finally
   {
    if(transaction.Connection != null)
    {
     transaction.Rollback();
     LastExecutionMessage = "ERROR: " + LastExecutionMessage;
    }
    if(Conn != null && Conn.State == ConnectionState.Open)
     Conn.Close();
   }

   string msg = string.Format("{0} has removed the following entry\r\n{1}\r\n in the Content Administration Area",GetCurrentSignedUser(),md.ToString());
   EventLog.WriteEntry("DalleMex HNMI - Delete Evt",msg,EventLogEntryType.Information);

   return true;
  }
  /// <summary>
  /// Turns every version of a publication into delete requests in one transaction. Queue entries of
  /// all pending versions of pubID are deleted first; then each DOC_ID in MI_MAIN with that PUB_ID
  /// has its SOURCE set to NULL and gets the same status-driven delete requests or Deleted mark as
  /// in RemoveVersion. No audit entry is written here.
  /// </summary>
  public static bool RemoveAllVersions(string pubID){
   LastExecutionMessage = "";

   string sql = "";
   Hashtable info;
   ArrayList similars = null;
   IEnumerator ie = null;
   bool result = true;
   string docid = "";
   bool prio = false;
   string pubMode ="";
   string publishTarget = "";
   DateTime rTime;
   SqlCommand command;
   SqlDataReader reader=null;

   // Open Connection
   // ---------------
   string ConString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
   SqlConnection Conn = new SqlConnection(ConString);
   Conn.Open();
   SqlTransaction transaction = Conn.BeginTransaction(IsolationLevel.ReadCommitted);
   try
   {

    //Delete 'NOT Published' Entries
    sql = "SELECT DOC_ID FROM MI_ALL_PENDING_PUB_ID_VIEW WHERE PUB_ID = @PUB_ID";
    command = new SqlCommand(sql,Conn);
    command.Transaction = transaction;
    command.Parameters.Add("@PUB_ID", SqlDbType.VarChar).Value = pubID ?? "";
    reader = command.ExecuteReader();

    similars = new ArrayList();
    while(reader.Read())
    {
     docid = reader.GetString(0);
     if(!similars.Contains(docid))
      similars.Add(docid);
    }
    reader.Close();

    //Delete
    ie = similars.GetEnumerator();
    while(ie.MoveNext())
    {

     docid = ie.Current.ToString();
     result = QueueManager.DeleteQueueEntry(docid,Conn,transaction);
     if(!result)
     {
      LastExecutionMessage = LastExecutionMessage +  "ERROR: PubDelete -> Queue delete failed: " + docid;
      return false;
     }
    }
    //End Delete 'NOT Published' Versions


    sql = "SELECT DOC_ID FROM MI_MAIN WHERE PUB_ID = @PUB_ID";
    command = new SqlCommand(sql,Conn);
    command.Transaction = transaction;
    command.Parameters.Add("@PUB_ID", SqlDbType.VarChar).Value = pubID ?? "";
    reader = command.ExecuteReader();

    similars = new ArrayList();
    while(reader.Read())
    {
     docid = reader.GetString(0);
     if(!similars.Contains(docid))
      similars.Add(docid);
    }
    reader.Close();

    // Get details to use in new Requests for Approval/Production
    rTime = DateTime.Now;
    pubMode ="Delete";

    ie = similars.GetEnumerator();
    while(ie.MoveNext())
    {
     docid = ie.Current.ToString();
     result = DeleteSource(docid,Conn,transaction);
     // A failed SOURCE clear only appends a message; the loop goes on with this version's status
     // and requests.
     if(!result)
     {
      LastExecutionMessage = LastExecutionMessage +  "ERROR: PubDelete -> Source delete failed: " + docid;

     }
     info = GetCurrentStatus(docid,Conn,transaction);
     // Versions whose status lookup returns "" or "ERROR" are skipped without a message, and the
     // transaction still commits.
     if(info["Found"].ToString() == "OK")
     {
      string effective_app = info["EFFECTIVE_APP"].ToString();
      string effective_prod = info["EFFECTIVE_PROD"].ToString();
      string status_app = info["STATUS_APP"].ToString();
      string status_prod = info["STATUS_PROD"].ToString();
      // Approval
      if(status_app == "Published")
      {
       publishTarget = "Approval";
       if(effective_app.ToLower() == "true")
       {
        bool effResult = true;
        result = QueueManager.InsertQueueEntry(docid,prio,rTime,pubMode
         ,publishTarget,effResult,Conn,transaction);
        if(!result)
        {
         LastExecutionMessage = LastExecutionMessage +  "ERROR: PubDelete -> Queue insert failed: " + docid;
         return false;
        }
       }
       bool effResult2 = false;
       result = QueueManager.InsertQueueEntry(docid,prio,rTime,pubMode
        ,publishTarget,effResult2,Conn,transaction);
       if(!result)
       {
        LastExecutionMessage = LastExecutionMessage +  "ERROR: PubDelete -> Queue insert failed: " + docid;
        return false;
       }
      }
      // Production
      if(status_prod == "Published")
      {
       publishTarget = "Production";
       if(effective_prod.ToLower() == "true")
       {
        bool effResult = true;
        result = QueueManager.InsertQueueEntry(docid,prio,rTime,pubMode
         ,publishTarget,effResult,Conn,transaction);
        if(!result)
        {
         LastExecutionMessage = LastExecutionMessage +  "ERROR: PubDelete -> Queue insert failed: " + docid;
         return false;
        }
       }
       bool effResult2 = false;
       result = QueueManager.InsertQueueEntry(docid,prio,rTime,pubMode
        ,publishTarget,effResult2,Conn,transaction);
       if(!result)
       {
        LastExecutionMessage = LastExecutionMessage +  "ERROR: PubDelete -> Queue insert failed: " + docid;
        return false;
       }
      }
      // If unpublished only
      if(status_prod == "" && status_app == "")
      {
       result = MarkDocumentAsDeleted(docid,Conn,transaction);
       if(!result)
       {
        LastExecutionMessage = LastExecutionMessage + "ERROR: DocDelete -> Mark deleted failed: " + docid;
        return false;
       }
      }
     }
    }


    transaction.Commit();
    Conn.Close();
    LastExecutionMessage = "Delete Requests created!";

   }
   catch(Exception ex)
   {
    if(reader != null)
     reader.Close();
    LastExecutionMessage  = LastExecutionMessage +  "ERROR: Unknown Error PubDelete: " + ex.ToString();
    transaction.Rollback();
    Conn.Close();
    return false;
   }
   finally
   {
    if(transaction.Connection != null)
    {
     transaction.Rollback();
     LastExecutionMessage = "ERROR: " + LastExecutionMessage;
    }
    if(Conn != null && Conn.State == ConnectionState.Open)
     Conn.Close();
   }
   return true;
  }


  /// <summary>
  /// Queues publish requests for one DOC_ID on the caller's connection and transaction, for each
  /// target whose status is "Published". A non-effective request is queued when the document type's
  /// profile (or the 'default' profile) has version management on, and an effective one when the
  /// target's flag is "eff". Example: Approval "Published" with flag "neff" and the profile on
  /// gives one non-effective Approval request. Returns false with a message in LastExecutionMessage
  /// on failure; it never commits or rolls back.
  /// </summary>
  static bool RepublishDocID(string DOC_ID
   ,bool Request_Priority
   ,string Main_Doc_Type
   ,string Main_Effective_App
   ,string Main_Effective_Prod
   ,string Main_Status_App
   ,string Main_Status_Prod
   ,SqlConnection sqlConnection, SqlTransaction sqlTransaction
   ){
   // Publish
   string sql="";
   bool resultBool = true;
   bool prio = false;
   string pubMode ="";
   string publishTarget = "";
   // Version Management Move 
   // ------------------------------------------------
   string docproffind1st = "";
   string docproffind1stVal = "";
   string docproffinddef = "";
   string docproffinddefVal = "";
   // Approval Content Management Move
   bool effective;
   DateTime requestTime;
   // End Approval Content Management Move
   string docproffind = "";
   try
   {
    sql = "SELECT DOC_TYPE, EFFECTIVE_VERSION_MANAGEMENT FROM MI_DTPROFILES WHERE DOC_TYPE = @DOC_TYPE OR DOC_TYPE='default'";
    SqlCommand command = new SqlCommand(sql,sqlConnection);
    command.Transaction = sqlTransaction;
    command.Parameters.Add("@DOC_TYPE", SqlDbType.VarChar).Value = Main_Doc_Type ?? "";
    SqlDataReader reader = command.ExecuteReader();
    docproffind1st = "";
    docproffind1stVal = "";
    docproffinddef = "";
    docproffinddefVal = "";
    while(reader.Read ())
    {
     if(reader.GetString(0) == Main_Doc_Type)
     {
      docproffind1st = "$$OK$$";
      docproffind1stVal = reader.GetBoolean(1).ToString().ToLower();
     }
     if(reader.GetString(0) == "default")
     {
      docproffinddef = "$$OK$$";
      docproffinddefVal = reader.GetBoolean(1).ToString().ToLower();
     }
    }
    reader.Close();
    // The type-specific profile takes precedence; 'default' is used only when the type has no row,
    // and with neither the republish fails.
    if(docproffind1st != "")
     docproffind = docproffind1stVal;
    else if(docproffinddef !="")
     docproffind = docproffinddefVal;
    else
    {
     LastExecutionMessage = LastExecutionMessage + "ERROR: Missing Document Type Profile: " + Main_Doc_Type + " and 'default' Profile";
     return false;
    }
   }
   catch(Exception ex)
   {
    LastExecutionMessage = LastExecutionMessage + "ERROR: Error searching Profiles [" + ex.ToString() + "]";
    return false;
   }
   // ---------------------------------------------------
   try
   {
    if(Request_Priority)
     prio = true;
    else
     prio = false;
    requestTime = DateTime.Now;
    pubMode ="Publish";
    if(Main_Status_App == "Published")
    {
     publishTarget = "Approval";
     if(docproffind == "true")
     {
      effective = false;
      resultBool = QueueManager.InsertQueueEntry(DOC_ID,prio,requestTime,pubMode
       ,publishTarget,effective,sqlConnection,sqlTransaction);
     }
     // When version management is off, no insert happened and resultBool is still its initial
     // true, so this check passes.
     if(!resultBool)
     {
      LastExecutionMessage = LastExecutionMessage + "ERROR: Republish: Queue insert failed.";
      return false;
     }
     if(Main_Effective_App == "eff")
     {
      effective = true;
      resultBool = QueueManager.InsertQueueEntry(DOC_ID,prio,requestTime,pubMode
       ,publishTarget,effective,sqlConnection,sqlTransaction);
      if(!resultBool)
      {
       LastExecutionMessage = LastExecutionMessage + "ERROR: Republish: Queue insert failed.";
       return false;
      }
     }
    }

    if(Main_Status_Prod == "Published")
    {
     publishTarget = "Production";
     if(docproffind == "true")
     {
      effective = false;
      resultBool = QueueManager.InsertQueueEntry(DOC_ID,prio,requestTime,pubMode
       ,publishTarget,effective,sqlConnection,sqlTransaction);
     }
     if(!resultBool)
     {
      LastExecutionMessage = LastExecutionMessage + "ERROR: Republish: Queue insert failed.";
      return false;
     }
     if(Main_Effective_Prod == "eff")
     {
      effective = true;
      resultBool = QueueManager.InsertQueueEntry(DOC_ID,prio,requestTime,pubMode
       ,publishTarget,effective,sqlConnection,sqlTransaction);
      if(!resultBool)
      {
       LastExecutionMessage = LastExecutionMessage + "ERROR: Republish: Queue insert failed.";
       return false;
      }
     }
    }

    return true;
   }
   catch{
    return false;
   }	
  }
 }


}
