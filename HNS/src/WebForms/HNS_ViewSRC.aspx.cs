/*
 * Returns the stored XML of one schema, named by the SN query-string value, straight from the
 * database; the import form's view-source link points here. It reads SCHEMA_DATA from the first
 * MI_SCHEMA row whose SCHEMA_NAME matches and writes either that text or a short message. The
 * response is ended in every branch. IE gets text/xml or text/html, and other browsers get
 * text/plain.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;
using DalleMex.Schema.Model;
namespace HNS.WebForms
{
	public class HNS_ViewSRC : System.Web.UI.Page
	{		
		private void Page_Load(object sender, System.EventArgs e)
		{
            string sn = Request.QueryString["SN"];

            if (sn != null && sn != "")
            {
                string ConString = ConfigurationSettings.AppSettings["ConString"];
                SqlConnection Conn = new SqlConnection(ConString);
                string sqlStmt = "SELECT Top 1 SCHEMA_DATA FROM MI_SCHEMA WHERE SCHEMA_NAME = @SchemaName ";
                SqlCommand Cmd = new SqlCommand(sqlStmt, Conn);
                // The name is passed as a parameter value, so it is not spliced into the SQL text.
                Cmd.Parameters.AddWithValue("@SchemaName", sn);
                Conn.Open();
                SqlDataReader dr = Cmd.ExecuteReader();
                if (dr.Read())
                {
                    // A matching row whose SCHEMA_DATA is NULL gets a message instead of XML.
                    if (dr.IsDBNull(0))
                    {
                        this.Response.ContentType = this.Request.Browser.Browser == "IE" ? "text/html" : "text/plain";
                        this.Response.Write("No Informations available!!");
                    }
                    else
                    {
                        this.Response.ContentType = this.Request.Browser.Browser == "IE" ? "text/xml" : "text/plain";
                        this.Response.Write(dr["SCHEMA_DATA"].ToString());
                    }

                    // Reader and connection are closed before Response.End, because End stops the
                    // request and no later code runs.
                    dr.Close();
                    Conn.Close();
                    this.Response.End();
                }
                else
                {
                    // No matching row means nothing is stored under that name.
                    Conn.Close();
                    this.Response.ContentType = this.Request.Browser.Browser == "IE" ? "text/html" : "text/plain";
                    this.Response.Write("No Informations available!!<BR>Perhaps not stored to the Database?");
                    this.Response.End();
                }
            }
            else
            {
                // Reached when SN is missing or empty; the database is not contacted.
                this.Response.ContentType = this.Request.Browser.Browser == "IE" ? "text/html" : "text/plain";
                this.Response.Write("No Schema selected/transmitted!!");
                this.Response.End();
            }
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
