/*
 * Static link-reporting queries against SQL Server link views, each reading the "ConString" app
 * setting per call. Every query method resets LastExecutionMessage, catches exceptions, stores
 * "ERROR: " plus the exception text, and returns an empty or partial result instead of throwing,
 * so callers must check that field. The two list methods build WHERE clauses from enum filters,
 * SearchDefinition text and optional document filters, fill a DataView and apply a sort ending in
 * LAST_MOD_DATE DESC. The detail methods return rows, and the two target-info methods render HTML
 * fragments from a SqlDataReader. LastExecutionMessage and SortField are static and shared, so
 * each call overwrites what the previous caller left.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Security.Principal;
using log4net;

namespace DalleMex.MasterIndexManager
{

    public enum MasterIndexUserProfile { Administrator, PowerUser, Anonimous, Viewer, Importer }
    public enum MasterIndexView { MI_MAIN_VIEW, MI_MAIN_DETAILS_VIEW  }
    /// <summary>
    /// Internal = All gives both the value 0, so a switch case for LinkType.All also catches
    /// Internal and applies no type filter.
    /// </summary>
    public enum LinkType { All, External, Outside, Internal = All }
    /// <summary>
    /// NotCheckable is an alias of NotCheckeable with the same value, so both reach the same case.
    /// </summary>
    public enum LinkResult { All, Error, Ok, NotCheckeable, NotChecked, NotCheckable = NotCheckeable }
    /// <summary>
    /// Both equals All (0), so passing Both applies no audience filter in
    /// GetLinksToPublicationView.
    /// </summary>
    public enum LinkAudience { All, Approval, Production, Both = All }
    public enum RepublishTarget { Production, Approval, ProductionAndApproval }

    public class LinkManager : DalleMex.MasterIndexManager.ManagerBase
    {
        /// <summary>
        /// Result holder for GetTopicLinkDetailTargetInfo: InformationFor carries a one-line
        /// heading, and ContentInfo carries the HTML for the target rows. Both start as "".
        /// </summary>
        public class TopicLinkDetailTargetInfo
        {
            public string               InformationFor = "";
            public string               ContentInfo = "";
        } //class

        public static  string ConnectionString = "";
    	/// <summary>
    	/// Holds "" after a successful call or "ERROR: ..." after a failure, always for the most
    	/// recent call made by any caller.
    	/// </summary>
    	public static  string LastExecutionMessage = "";
        /// <summary>
        /// The DataView sort expression applied by the latest list call, including the appended
        /// LAST_MOD_DATE DESC, so a caller can reuse it.
        /// </summary>
        public static string SortField = "";
        private static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// The explicit cast throws InvalidCastException when the thread's principal is not a
        /// WindowsPrincipal, for example a GenericPrincipal.
        /// </summary>
        public static string GetCurrentSignedUser()
        {	
            WindowsPrincipal user = (WindowsPrincipal)Thread.CurrentPrincipal;
            
            return user.Identity.Name;
	}

	/// <summary>
	/// "&amp;" is replaced first so the ampersands in the entities added later are not escaped
	/// again. For example, "a&lt;b &amp; 'c'" becomes "a&amp;lt;b &amp;amp; &amp;#39;c&amp;#39;". A
	/// null input throws.
	/// </summary>
	private static string HtmlEnc(string s)
	{
		return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
	}

	/// <summary>
	/// Lists link source rows. A type filter, then a result filter, then the SearchDefinition
	/// condition are chained with WHERE/AND. The DOC_ID, AUDIENCE and EFFECTIVE filters are added
	/// only when docID is non-empty and clear is false; effective = -1 means no effective filter.
	/// For example, External + Error with empty search gives " WHERE LINK_TYPE ='external' AND
	/// RESULT='Error'".
	/// </summary>
	public static DataView GetLinksInTopicView(LinkType ltype, LinkResult lresult, string sortfield, string docID, bool clear,
                                string audience , int effective, SearchDefinition searchDefinition )
	{	
    	LastExecutionMessage = "";
        DataSet ds = new DataSet();
        DataView dw = new DataView();
        
		string constr  = ConfigurationSettings.AppSettings["ConString"];
        	
		SqlConnection con = new SqlConnection(constr);
		try
		{
			// init
			string wherePart = "";
			string sql  = "SELECT * FROM MI_PUB_LINK_INFO_SOURCE_VIEW ";

			// LinkType.Internal shares the value of All, so it lands in the first case and is
			// unfiltered.
			switch( ltype)
			{
			case LinkType.All:
				wherePart ="";
				break;
			case LinkType.External:
				wherePart =" WHERE LINK_TYPE ='external'";
				break;
			case LinkType.Outside:
				wherePart =" WHERE LINK_TYPE ='outside'";
				break;
			default:
				wherePart ="";
				break;
			}
               
			switch(lresult)
			{
			case LinkResult.All:
				break;
			case LinkResult.Ok:
				// Each result case starts the clause with WHERE when no type filter exists, and
				// otherwise joins with AND.
				wherePart += wherePart == "" ? " WHERE RESULT='OK'" : " AND RESULT='OK'" ;
				break;
			case LinkResult.Error:
				wherePart += wherePart == "" ? " WHERE RESULT='Error'" : " AND RESULT='Error'";
				break;
			case LinkResult.NotChecked:
				wherePart += wherePart == "" ? " WHERE RESULT='Not Checked'" : " AND RESULT='Not Checked'";
				break;
			case LinkResult.NotCheckeable:
				wherePart += wherePart == "" ? " WHERE RESULT='Not Checkable'" : " AND RESULT='Not Checkable'";
				break;
			default:
				break;
			}
			
            // The SearchDefinition text is inserted directly as an SQL predicate, so it must be a
            // complete, valid condition or "". It is evaluated up to three times.
            if ((wherePart.Length >0) && (searchDefinition.ToString().Length >0) )
                wherePart = wherePart + " AND " + searchDefinition.ToString(); 
            else if (searchDefinition.ToString().Length >0) 
                wherePart =  wherePart +  " WHERE " + searchDefinition.ToString(); 

            
			
            sql += wherePart;

            SqlCommand cmd = new SqlCommand() ;

			// The docID block runs after wherePart is appended, so it checks wherePart to decide
			// between "Where" and "AND".
			if ((docID != "") && (!clear) )
			{
                if (wherePart == "")
                    sql = sql  + " Where ";
                else
                    sql = sql  + " AND ";

                sql = sql  + " DOC_ID=@docID ";
                cmd.Parameters.AddWithValue("@docID", docID);
                
                if (audience != "")
                {
                    sql = sql  + " AND AUDIENCE=@audience ";
                    cmd.Parameters.AddWithValue("@audience", audience);
                }

                // Any value other than -1 is written into the SQL as a number, for example " AND
                // EFFECTIVE=1 ".
                if (effective != -1)
                    sql = sql + " AND EFFECTIVE=" + effective + " " ;
            }

			cmd.CommandText = sql;
            if (log.IsDebugEnabled) log.DebugFormat("sql [{0}]",cmd.CommandText);
			cmd.Connection = con ;

			SqlDataAdapter da = new SqlDataAdapter(cmd);

			// Fill opens the closed connection itself and closes it again afterwards.
			da.Fill(ds, "VIEW");

			dw.Table = ds.Tables["VIEW"];

            // An empty sortfield gives the default "PUB_CATEGORY, LAST_MOD_DATE DESC".
            // "LAST_MOD_DATE" alone becomes "LAST_MOD_DATE DESC". Any other value gets ",
            // LAST_MOD_DATE DESC" appended unless it already contains that name anywhere; for
            // example, "PUB_TITLE" becomes "PUB_TITLE, LAST_MOD_DATE DESC", while "LAST_MOD_DATE
            // ASC" stays unchanged. An unknown column makes the Sort assignment throw, which the
            // catch records.
            if (sortfield == "")
            {
                dw.Sort="PUB_CATEGORY, LAST_MOD_DATE DESC";
            	SortField = "PUB_CATEGORY, LAST_MOD_DATE DESC";
            }
            else if (sortfield == "LAST_MOD_DATE")
            {
                dw.Sort="LAST_MOD_DATE DESC";
            	SortField = "LAST_MOD_DATE DESC";
            }
            else
            {
                string sf ;
                if (sortfield.IndexOf("LAST_MOD_DATE")==-1)
                    sf = sortfield + ", LAST_MOD_DATE DESC";
                else
                    sf = sortfield;
                    
                dw.Sort = sf;
            	SortField = sf;
            }
		}
		catch (Exception ex)
		{
			// The DataView is still returned. If Fill failed it has no Table; if the sort failed
			// it holds unsorted rows.
			LastExecutionMessage = "ERROR: " + ex.ToString();
		}
		finally
		{
			// Closing a connection that Fill already closed, or that never opened, does nothing.
			con.Close();
		}
		return dw;
	}

    /// <summary>
    /// Returns the distinct source rows for one topic UNID and link sequence number. topicID is a
    /// parameter, and seqNum is written into the SQL as an integer.
    /// </summary>
    public static DataView GetTopicLinkDetailInfo(string topicID , int seqNum)
	{	
        LastExecutionMessage = ""; 
    	DataSet ds = new DataSet();
        DataView dw = new DataView();
        
 		string constr  = ConfigurationSettings.AppSettings["ConString"];
        	
		SqlConnection con = new SqlConnection(constr);

		string sql = "SELECT DISTINCT * FROM MI_PUB_LINK_INFO_SOURCE_JOIN " +
					"Where DOC_UNID=@topicID AND SEQNUM ="+seqNum;

 		SqlCommand cmd = new SqlCommand() ;
        cmd.CommandText = sql;
		cmd.Connection = con ;
		cmd.Parameters.AddWithValue("@topicID", topicID);

		SqlDataAdapter da = new SqlDataAdapter(cmd);

		try
		{
			da.Fill(ds, "VIEW");

			dw.Table = ds.Tables["VIEW"];
		}
		catch (Exception exc)
		{
			LastExecutionMessage = "ERROR: " + exc.ToString();
		}
		finally
		{
			con.Close();
		}

		return dw;
	}

	/// <summary>
	/// Answers from the result text alone, without a query, for "Not Checked" and "Error" (any link
	/// type), and for outside links that are "OK" or "Not Checkable". The comparisons are exact and
	/// case-sensitive. Every other combination queries the target join and renders one HTML block
	/// per target row.
	/// </summary>
	public static TopicLinkDetailTargetInfo GetTopicLinkDetailTargetInfo(string topicID, string publisher, int seqNum, string linkType, string result )
	{	
    	LastExecutionMessage = ""; 
		TopicLinkDetailTargetInfo topicLinkDetailTargetInfo = new TopicLinkDetailTargetInfo();
        
		if (result == "Not Checked")
		{
			topicLinkDetailTargetInfo.InformationFor =  "Not Checked";
			return topicLinkDetailTargetInfo;
		}
		else if (result == "Error")
		{
			topicLinkDetailTargetInfo.InformationFor =  "No Target found!";
			return topicLinkDetailTargetInfo;
		}
		else if ((linkType == "outside") && (result == "OK"))
		{
			topicLinkDetailTargetInfo.InformationFor =  "Outside Link to resource on the web: Response found.";
			return topicLinkDetailTargetInfo;
		}
		else if ((linkType == "outside") && (result == "Not Checkable"))
		{
			topicLinkDetailTargetInfo.InformationFor =  "Outside Link to resource on the web: Not Checkable.";
			return topicLinkDetailTargetInfo;
		}
		
		string constr  = ConfigurationSettings.AppSettings["ConString"];
        	
		SqlConnection con = new SqlConnection(constr);

		///TARGET_DOC_UNID NOT NULL -> WE HAVE A TO TOPIC LINK
		string sql = "Select TARGET_DOC_UNID, DOC_HEADING ,TARGET_DOC_ID,PUB_CATEGORY,PUB_TITLE,DOCUMENT_TITLE,DOC_TYPE,DISPLAY_VERSION, LANGUAGE, TARGET_EFFECTIVE, TARGET_AUDIENCE,  REFERENCE_DMS,LAST_MOD_DATE,LAST_MOD_BY,LAST_APPROVAL_DATE,LAST_APPROVER, DOC_SORTER_HEADING From MI_PUB_LINK_INFO_TARGET_JOIN " +
						"Where DOC_UNID=@topicID " + 
						"And PUBLISHER=@publisher " +
						"And SEQNUM=" + seqNum.ToString() +
			" ORDER BY PUB_CATEGORY DESC, TARGET_DOC_ID DESC, DOC_SORTER_HEADING";

		SqlCommand cmd = new SqlCommand(sql,con);
		cmd.Parameters.AddWithValue("@topicID", topicID);
		cmd.Parameters.AddWithValue("@publisher", publisher);


		try
		{
			//we open the connection
			con.Open();

			//grab data from the connection
			SqlDataReader sqlDataReader = cmd.ExecuteReader();

			StringBuilder allDetails = new StringBuilder("");
			topicLinkDetailTargetInfo.InformationFor =  "Link to other Publications";
			// Numbers the target rows in output order starting at 1, shown as "Hit Number".
			int hit = 1;
			string sLinkTitle ="";
			string sTOPIC_UNID ="";
			while (sqlDataReader.Read())
			{
				// A NULL column 0 means the target is a whole publication, so the heading in
				// column 1 is not read.
				sTOPIC_UNID=sqlDataReader.IsDBNull(0) ? "" : sqlDataReader.GetString(0);
				sLinkTitle = sTOPIC_UNID == "" ? "Link to a Publication" : "Link to a Topic: Document Heading = " + sqlDataReader.GetString(1) ;

				// Columns 3, 5, 8 and 12–15 are skipped when NULL. The others are read directly,
				// so a NULL in any of them throws SqlNullValueException, which the catch records.
				allDetails.Append("<hr><DIV Class=\"Head\">"+HtmlEnc(sLinkTitle)+"; Hit Number: "+hit+"</DIV><DIV Class=\"TargetInfo\">");
				allDetails.Append("Document ID = " + HtmlEnc(sqlDataReader.GetString(2)) );
				allDetails.Append(sTOPIC_UNID == "" ? ";<BR>" : "; Document UNID = " + HtmlEnc(sTOPIC_UNID) + ";<BR>" );
				allDetails.Append(sqlDataReader.IsDBNull(3)  ? "" : "Publication Category = " + HtmlEnc(sqlDataReader.GetString(3)) + "; ");
				allDetails.Append( "Publication Title = " + HtmlEnc(sqlDataReader.GetString(4)) + "; " );
				allDetails.Append(sqlDataReader.IsDBNull(5) ? "" : "Document Title = " + HtmlEnc(sqlDataReader.GetString(5)) + "; " );
				allDetails.Append( "<BR>Document Type = " + HtmlEnc(sqlDataReader.GetString(6)) + "; ");
				allDetails.Append("Version = " + HtmlEnc(sqlDataReader.GetString(7)) + "; ");
		  		allDetails.Append(sqlDataReader.IsDBNull(8) ? "" : "Language = " + HtmlEnc(sqlDataReader.GetString(8)) + "; ");
				// GetBoolean requires column 9 to be a bit column; it prints as "True" or "False".
				allDetails.Append("<BR>Effective = " + sqlDataReader.GetBoolean(9).ToString() + "; ");
				allDetails.Append("Audience = " + HtmlEnc(sqlDataReader.GetString(10)) + "; ");
				allDetails.Append("<BR>Reference DMS = <a href=\"" + HtmlEnc(sqlDataReader.GetString(11)) +"\" Target=\"_blank\">Open Source in DMS</a>; ");
			    allDetails.Append(sqlDataReader.IsDBNull(12) ? "" : "<BR>Last Modification Date = " + sqlDataReader.GetDateTime(12).ToString() + "; ");
				allDetails.Append(sqlDataReader.IsDBNull(13) ? "" : "Last Modified By = " + sqlDataReader.GetString(13) + "; ");
				allDetails.Append(sqlDataReader.IsDBNull(14) ? "" : "<BR>Last Approval Date = " + sqlDataReader.GetDateTime(14).ToString() + "; ");
				allDetails.Append(sqlDataReader.IsDBNull(15) ? "" : " Last Approver = " + sqlDataReader.GetString(15) + "; ");
			    allDetails.Append("</DIV><hr>");
				hit++;

			}
			//close the sqlreader
			sqlDataReader.Close();

			//we close the connection
			con.Close();
			// ContentInfo is set only after the loop ends. If a row fails, the result keeps
			// InformationFor "Link to other Publications" with an empty ContentInfo.
			topicLinkDetailTargetInfo.ContentInfo = allDetails.ToString();   
		
			return topicLinkDetailTargetInfo;
		}

		catch (Exception exc)
		{
			LastExecutionMessage = "ERROR: " + exc.ToString();
		}
		finally
		{
			// Runs after the early return too; a second Close on the connection is harmless.
			con.Close();
		}
		return topicLinkDetailTargetInfo;
	}

     /// <summary>
     /// Lists link target rows filtered by audience and SearchDefinition text. When clear is false,
     /// docID takes precedence over pubID: if both are given, only TARGET_DOC_ID is filtered. The
     /// TARGET_EFFECTIVE filter applies only inside that branch, and -1 skips it. Sorting and
     /// SortField follow the same rules as GetLinksInTopicView.
     /// </summary>
     public static DataView GetLinksToPublicationView(LinkAudience laudience,string sortfield, string docID, string pubID, bool clear,
                                    string audience, int effective ,SearchDefinition searchDefinition)
	{	
    	LastExecutionMessage = ""; 
        DataSet ds = new DataSet();
        DataView dw = new DataView();
        
 		string constr  = ConfigurationSettings.AppSettings["ConString"];
        	
		SqlConnection con = new SqlConnection(constr);
        
			
        	// init
        	string wherePart = "";
        	string sql = "SELECT * FROM MI_PUB_LINK_INFO_TARGET_VIEW ";
        		
			// LinkAudience.Both shares the value of All and so falls into the unfiltered case.
			switch( laudience)
			{
			case LinkAudience.All:
				wherePart ="";
				break;
			case LinkAudience.Production:
				wherePart =" WHERE TARGET_AUDIENCE ='Production'";
				break;
			case LinkAudience.Approval:
				wherePart =" WHERE TARGET_AUDIENCE ='Approval'";
				break;
			default:
				wherePart ="";
				break;
			}
    	    	
		// This clause is built before the try block, so an exception from searchDefinition here
		// reaches the caller instead of LastExecutionMessage.
		if ((wherePart.Length >0) && (searchDefinition.ToString().Length >0) )
			wherePart = wherePart + " AND " + searchDefinition.ToString(); 
		else if (searchDefinition.ToString().Length >0) 
			wherePart =  wherePart +  " WHERE " + searchDefinition.ToString(); 

		
		sql += wherePart;

        SqlCommand cmd = new SqlCommand() ;

		// The filter needs at least one of docID or pubID, and clear must be false.
		if ((docID != "" || pubID != "") && (!clear) )
		{
			if (wherePart == "")
				sql = sql  + " WHERE ";
			else
				sql = sql  + " AND ";

			if (docID != "")
			{
				sql = sql  + " TARGET_DOC_ID=@docID ";
				cmd.Parameters.AddWithValue("@docID", docID);
			}
			else
			{
				sql = sql  + " PUB_ID=@pubID ";
				cmd.Parameters.AddWithValue("@pubID", pubID);
			}

            if (effective != -1)
                sql = sql + " AND TARGET_EFFECTIVE=" + effective + " " ;
        }

		cmd.CommandText = sql;
		cmd.Connection = con ;

		SqlDataAdapter da = new SqlDataAdapter(cmd);

		try
		{
			da.Fill(ds, "VIEW");

			dw.Table = ds.Tables["VIEW"];

            if (sortfield == "")
            {
                dw.Sort="PUB_CATEGORY, LAST_MOD_DATE DESC";
            	SortField = "PUB_CATEGORY, LAST_MOD_DATE DESC";
            }
            else if (sortfield == "LAST_MOD_DATE")
            {
                dw.Sort="LAST_MOD_DATE DESC";
            	SortField = "LAST_MOD_DATE DESC";
            }
            else
            {
                string sf ;
                if (sortfield.IndexOf("LAST_MOD_DATE")==-1)
                    sf = sortfield + ", LAST_MOD_DATE DESC";
                else
                    sf = sortfield;
                
                dw.Sort = sf;
                SortField = sf ;
            }
		}
		catch (Exception exc)
		{
			LastExecutionMessage = "ERROR: " + exc.ToString();
		}
		finally
		{
			con.Close();
		}
		
		return dw;
	}

    /// <summary>
    /// Returns the distinct target rows for one document, audience and effective value, all sent as
    /// parameters; effective is passed as a string.
    /// </summary>
    public static DataView GetPublicationLinkDetailInfo(string docID, string audience, string effective)
	{	
       	LastExecutionMessage = ""; 
        DataSet ds = new DataSet();
        DataView dw = new DataView();
        
 		string constr  = ConfigurationSettings.AppSettings["ConString"];
        	
		SqlConnection con = new SqlConnection(constr);

		string sql = "SELECT DISTINCT * FROM MI_PUB_LINK_INFO_TARGET_JOIN " +
					"Where TARGET_DOC_ID=@docID " +
					"AND TARGET_AUDIENCE=@audience " +
					" AND TARGET_EFFECTIVE =@effective";
				
 		SqlCommand cmd = new SqlCommand() ;
        cmd.CommandText = sql;
		cmd.Connection = con ;
		cmd.Parameters.AddWithValue("@docID", docID);
		cmd.Parameters.AddWithValue("@audience", audience);
		cmd.Parameters.AddWithValue("@effective", effective);

		SqlDataAdapter da = new SqlDataAdapter(cmd);

		try
		{
			da.Fill(ds, "VIEW");

			dw.Table = ds.Tables["VIEW"];
		}
		catch (Exception exc)
		{
			LastExecutionMessage = "ERROR: " + exc.ToString();
		}
		finally
		{
			con.Close();
		}
        
        return dw;
	}

	/// <summary>
	/// The inner query finds source links that point at the given target document, keying each link
	/// by DOC_UNID joined with SEQNUM. Convert(char, SEQNUM) pads to a fixed length on both sides,
	/// so the keys still match. The outer query then returns those source rows, rendered as HTML
	/// grouped by DOC_ID.
	/// </summary>
	public static string GetPublicationLinkDetailTargetInfo(string docID, string audience, string effective)
	{	
		LastExecutionMessage = "";

 		string constr  = ConfigurationSettings.AppSettings["ConString"];
        	
		SqlConnection con = new SqlConnection(constr);
		string sql = "Select DOC_ID,PUB_CATEGORY,PUB_TITLE,DOCUMENT_TITLE,DOC_TYPE,DISPLAY_VERSION, LANGUAGE, EFFECTIVE, AUDIENCE,  REFERENCE_DMS,LAST_MOD_DATE,LAST_MOD_BY,LAST_APPROVAL_DATE,LAST_APPROVER, SEQNUM, DOC_HEADING, DOC_UNID , HREF, DOC_SORTER_HEADING From MI_PUB_LINK_INFO_SOURCE_JOIN Where DOC_UNID + Convert(char,SEQNUM) in ( Select Distinct DOC_UNID + Convert(char,SEQNUM) From MI_PUB_LINK_INFO_TARGET_JOIN Where TARGET_DOC_ID =@docID AND TARGET_AUDIENCE=@audience AND TARGET_EFFECTIVE =@effective) ORDER BY PUB_CATEGORY DESC, DOC_ID DESC, AUDIENCE, DOC_SORTER_HEADING, SEQNUM";
			
 		SqlCommand cmd = new SqlCommand(sql,con);
		cmd.Parameters.AddWithValue("@docID", docID);
		cmd.Parameters.AddWithValue("@audience", audience);
		cmd.Parameters.AddWithValue("@effective", effective);

		try
		{
			//we open the connection
			con.Open();

			//grab data from the connection
			SqlDataReader sqlDataReader = cmd.ExecuteReader();

			StringBuilder allDetails = new StringBuilder("");


			string cDOC_ID ="";
			string cLastDOC_ID="";
			while (sqlDataReader.Read())
			{
				cDOC_ID = sqlDataReader.GetString(0);
				// A header is written whenever DOC_ID differs from the previous row, so rows must
				// arrive grouped by DOC_ID. For example, rows D1/1, D1/2, D2/1 give a D1 header
				// with two link blocks, then "<hr>", then a D2 header with one block.
				if (cDOC_ID != cLastDOC_ID)
				{
					cLastDOC_ID = cDOC_ID;
					// Adds an extra "<hr>" before every header except the first; together with the
					// header's own "<hr>", groups are separated by two rules.
					allDetails.Append(allDetails.ToString() == "" ? "": "<hr>");
					allDetails.Append("<hr><DIV Class=\"Head\">Link(s) from: Document ID = " + cDOC_ID + "</DIV><DIV Class=\"TargetInfo\">");
					allDetails.Append(sqlDataReader.IsDBNull(1) ? "" : "Publication Category = " + sqlDataReader.GetString(1) + "; " );
					allDetails.Append("Publication Title = " + sqlDataReader.GetString(2) + "; " );
					allDetails.Append(sqlDataReader.IsDBNull(3) ? "" : "Document Title = " + sqlDataReader.GetString(3) + "; "); 
					allDetails.Append("<BR>Document Type = " + sqlDataReader.GetString(4) + "; ");
					allDetails.Append("Version = " + sqlDataReader.GetString(5) + "; ");
					allDetails.Append(sqlDataReader.IsDBNull(6) ? "" : "Language = " + sqlDataReader.GetString(6) + "; ");
					allDetails.Append("<BR>Effective = " + sqlDataReader.GetBoolean(7).ToString() + "; ");
					allDetails.Append("Audience = " + sqlDataReader.GetString(8) + "; ");
					allDetails.Append("<BR>Reference DMS = <a href=" + sqlDataReader.GetString(9) +" Target=\"_blank\">Open Source in DMS</a>; ");
				    allDetails.Append(sqlDataReader.IsDBNull(10) ? "" : "<BR>Last Modification Date = " + sqlDataReader.GetDateTime(10).ToString() + "; ");
					allDetails.Append(sqlDataReader.IsDBNull(11) ? "" : "Last Modified By = " + sqlDataReader.GetString(11) + "; ");
					allDetails.Append(sqlDataReader.IsDBNull(12) ? "" : "<BR>Last Approval Date = " + sqlDataReader.GetDateTime(12).ToString() + "; ");
					allDetails.Append(sqlDataReader.IsDBNull(13) ? "" : " Last Approver = " + sqlDataReader.GetString(13) + "; ");
					allDetails.Append("</DIV>");
				}
				allDetails.Append("<DIV Class=\"TargetTopicInfo\">");
				// GetInt16 requires SEQNUM to be a smallint column.
				allDetails.Append("Link Nr. = " + sqlDataReader.GetInt16(14).ToString() + ": Document Heading = " + sqlDataReader.GetString(15) + "; ");
				allDetails.Append("<BR>Document UNID = " + sqlDataReader.GetString(16));
				allDetails.Append("<BR>HREF = " + sqlDataReader.GetString(17));
				allDetails.Append("</DIV>");


			}
			//close the sqlreader
			allDetails.Append("<hr>");
			sqlDataReader.Close();

			// The connection is still closed by finally after this return. With no rows the result
			// is "<hr>".
			return allDetails.ToString() ;
		}

		catch (Exception exc)
		{
			LastExecutionMessage = "ERROR: " + exc.ToString();
		}
		finally
		{
			con.Close();
		}
		// Reached only after an exception, so "" separates a failure from an empty result, which
		// is "<hr>".
		return "";
	}



}//class
}//ns
