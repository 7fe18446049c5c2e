using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using HNConfiguration.Model;

namespace HNConfiguration
{
	/// <summary>
	/// Summary description for CheckInfo.
	/// </summary>
	public class CheckInfo : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{
		protected System.Web.UI.WebControls.Xml checkInfoXml;
		protected System.Web.UI.WebControls.Button saveButton;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		#region Web Form Designer generated code
		//	Page Properties
		HNConfigAdmin configuration = null;
		
		protected void Page_Load(object sender, EventArgs e)
		{
			string nodeId = Request.QueryString["nodeId"];
			this.configuration = (HNConfigAdmin)Session["AdminConfig"];
			
			string checkInfo = "";
			if(nodeId == null || nodeId == "")
			{
				checkInfo = configuration.CheckInfoXml;
			}
			else
			{
				HNElement node = (HNElement)configuration.SearchNode(nodeId);
				checkInfo = node.CheckInfoXml;
			}
			
			checkInfoXml.DocumentContent = checkInfo;
		}
		
		protected override void OnInit(EventArgs e)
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
			
		}
		#endregion Web Form Designer generated code

		protected void saveButton_Click(object sender, EventArgs e)
		{
			this.configuration.Save();
			RegisterClientScriptBlock("uh", "<script language='javascript'>updateHeader(false)</script>");
		}
	}
}
