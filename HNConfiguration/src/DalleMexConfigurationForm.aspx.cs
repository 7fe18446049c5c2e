/*
 * Builds an administration page that turns away non-administrators and otherwise shows the
 * configured configuration file path above a services panel. Page_Load checks the signed-in user's
 * profile first, then assembles a section panel holding a one-row table and adds it and the
 * services control to the contents placeholder.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DalleMex.AdminManager;
using DalleMex.AdminManager.WebControls;
using HNConfiguration.Controls;

namespace HNConfiguration
{
	/// <summary>
	/// Summary description for DalleMexConfigurationForm.
	/// </summary>
	public class DalleMexConfigurationForm : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{
		protected SmartNavControl snControl;
		protected System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			//
			// Check administrator
			//
			if (ManagerBase.GetCurrentSignedUserProfile() == UserProfile.User || ManagerBase.GetCurrentSignedUserProfile() == UserProfile.Operator)
			{
				// If the MasterUrl setting is missing, the concatenation below still yields a
				// relative URL made only of the query string.
				string masterURL = System.Configuration.ConfigurationSettings.AppSettings["MasterUrl"];

				// With one argument, Response.Redirect ends the request, so the page building
				// below runs only for profiles other than User and Operator.
				Response.Redirect(masterURL + "?reason=No Administrative rights to access this option!");
			}

			HnSectionPanel section;
			// One style object is shared by the section, table and rows so they all render with
			// the same form caption class.
			HnCss tableCss = new HnCss(HnIndents.None, HnStyles.FormCaption);
			section = new HnSectionPanel("", tableCss);
			HnTable tab = new HnTable(tableCss);
			
			//	init cols
			tab.Rows.Add(new HnTableGridCols(tableCss, true));
			
			string configToolFile = System.Configuration.ConfigurationSettings.AppSettings["HNConfigurationFile"];
			HnTableRow tr = new HnTableRow("", tableCss, "Configuration File", false);
			HtmlGenericControl span = new HtmlGenericControl("span");
			span.Attributes["class"] = tableCss.Css;
			// The nobr wrapper keeps a long file path on one line.
			HtmlGenericControl nobr = new HtmlGenericControl("nobr");
			HtmlGenericControl value = new HtmlGenericControl("span");
			value.Attributes["class"] = "Value";
			value.Controls.Add(new LiteralControl(configToolFile));
			nobr.Controls.Add(value);
			span.Controls.Add(nobr);
			tr.RightCell.Controls.Add(span);
			
			tab.Rows.Add(tr);
			
			//	end cols
			tab.Rows.Add(new HnTableGridCols(tableCss, true));
			
			section.Controls.Add(tab);
			// The section is added before the services control, so it renders above it.
			this.contentsPlaceHolder.Controls.Add(section);
			
			//
			// Add Services control
			//
			this.contentsPlaceHolder.Controls.Add(new HnServices(HnServices.Servers.AdminServer | HnServices.Servers.WorkflowServer | HnServices.Servers.PublishingServer));
		}
		
		#region Web Form Designer generated code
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
		#endregion
	}
}
