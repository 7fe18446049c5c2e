/*
 * Runs SELECT text sent by the caller against the database named by the ConString app setting and
 * returns the rows as XML. A keyword screen turns away some statements with an ERROR document.
 * Accepted text has FOR XML AUTO, XMLDATA added, runs inside a transaction that is rolled back,
 * and the XML it returns is read into a DataSet and sent back under a fixed root name.
 */
using System;
using System.Web;
using System.Xml;
using System.Data;
using System.Configuration;
using System.Web.Services;
using System.Data.SqlClient;

namespace DalleMex.Administration.Web
{
	/// <summary>
	/// Web service executing read-only T-SQL queries.
	/// </summary>
	[WebService(Namespace="http://www.lorriria.com/")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
	public class SqlExecutor : System.Web.Services.WebService
	{
		public SqlExecutor()
		{
		}

		[WebMethod(CacheDuration=60, Description="Executes a give T-SQL Select statement and returns a valid XML document, by adding at the end " +
			"of the T-SQL the Clause 'FOR XML AUTO, XMLDATA'.<br>This web service method is mostly used to bring the values of the combo " +
			"boxes used on the search GUI component.")]
		public XmlDocument Execute(string tSql)
		{
			XmlReader xmlResult = null;
			XmlDocument returnDoc = null;

			// The screen works on upper-cased text, so case makes no difference. It matches
			// substrings, so a column such as UPDATED_ON is turned away, and text with leading
			// spaces fails StartsWith.
			if (!tSql.ToUpper().StartsWith("SELECT") ||
				tSql.ToUpper().IndexOf("DELETE") > -1 ||
				tSql.ToUpper().IndexOf("UPDATE") > -1 ||
				tSql.ToUpper().IndexOf("DROP") > -1)
			{
				return getUserMessage("T-SQL not valid!");
			}

			string connectionString = ConfigurationManager.AppSettings["ConString"];

			using (SqlConnection objConnection = new SqlConnection(connectionString))
			{
				// Stops the clause from being added twice, but only for that exact spelling; "FOR
				// XML AUTO,XMLDATA" without the space gets it added again.
				if (!tSql.ToUpper().EndsWith("FOR XML AUTO, XMLDATA"))
				{
					tSql += " FOR XML AUTO, XMLDATA";
				}
				
				using(SqlCommand objCommand = new SqlCommand(tSql, objConnection))
				{
					objConnection.Open();
					// The transaction is rolled back after reading, so nothing the statement
					// changed is kept.
					SqlTransaction objTransaction = objConnection.BeginTransaction();
					objCommand.Transaction = objTransaction;

					DataSet ds = new DataSet();
					xmlResult = objCommand.ExecuteXmlReader();
					// Fragment mode reads the inline schema that XMLDATA produces along with the
					// row elements.
					ds.ReadXml(xmlResult, XmlReadMode.Fragment);
					xmlResult.Close();
					objTransaction.Rollback();
					// Renaming the DataSet makes SqlExecutorResults the root element of the
					// returned document.
					ds.DataSetName = "SqlExecutorResults";
					
					returnDoc = new XmlDocument();
					returnDoc.LoadXml(ds.GetXml());
				}
			}

			return returnDoc;
		}

		private XmlDocument getUserMessage(string message)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><ERROR>" + message +"</ERROR>");

			return doc;
		}
    }
}
