/*
 * Runs a caller-supplied SELECT against the ConString database and returns the rows as XML. The
 * text is screened by keyword and given a FOR XML clause. It then runs inside a transaction that
 * is always rolled back, and the result is reshaped through a DataSet named SqlExecutorResults.
 */
using System;
using System.Web;
using System.Data;
using System.Xml;
using System.Web.Services;
using System.Data.SqlClient;
using System.Configuration;

[WebService(Namespace = "http://www.lorriria.com/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class SqlExecutor : System.Web.Services.WebService
{
    public SqlExecutor () {
    }
    private XmlDocument getUserMessage(string message)
    {
        XmlDocument retval = new XmlDocument();
        retval.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><ERROR>" + message + "</ERROR>");
        return retval;
    }
    [WebMethod(CacheDuration = 60, Description = "Executes a give T-SQL Select statement and returns a valid XML document, by "+
        "adding at the end of the T-SQL the Clause 'FOR XML AUTO, XMLDATA'.<br>"+
        "This web service method is mostly used to bring the values of the combo boxes used on the search GUI component.")]
    public XmlDocument Execute(string tSql)
    {
        XmlReader xmlr = null;
        XmlDocument retval = null;
        // The check looks for upper-cased substrings anywhere in the text, e.g. a column named
        // LAST_UPDATED is rejected because it contains UPDATE.
        if (!tSql.ToUpper().StartsWith("SELECT") ||
            tSql.ToUpper().IndexOf("DELETE") > -1 ||
    tSql.ToUpper().IndexOf("UPDATE") > -1 ||
    tSql.ToUpper().IndexOf("DROP") > -1
            )
        {
            return this.getUserMessage("T-SQL not valid!");
        }
        string connectionString = ConfigurationManager.AppSettings["ConString"];
        using (SqlConnection conn = new SqlConnection(connectionString))
        {
            // The clause is appended unless the upper-cased text already ends with it, so callers
            // may pass it or leave it out.
            if (!tSql.ToUpper().EndsWith(
"FOR XML AUTO, XMLDATA"))
            {
                tSql = tSql+" FOR XML AUTO, XMLDATA";
            }
            using (SqlCommand cmd = new SqlCommand(tSql, conn))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                cmd.Transaction = tran;
                DataSet ds = new DataSet();
                xmlr = cmd.ExecuteXmlReader();
                // Fragment mode is the DataSet read mode meant for FOR XML output, and it reads
                // the schema and row elements from the reader.
                ds.ReadXml(xmlr,XmlReadMode.Fragment);
                xmlr.Close();
                // Rolled back after reading, so nothing the statement changed is kept.
                tran.Rollback();
                // Renaming makes SqlExecutorResults the root element of the returned XML.
                ds.DataSetName = "SqlExecutorResults";
                retval = new XmlDocument();
                retval.LoadXml(ds.GetXml());
            }
        }
        return retval;
    }
}
