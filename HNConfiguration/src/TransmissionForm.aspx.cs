/*
 * Builds the settings page for one HNTransmission node from the admin configuration stored in the
 * session. Edits come back through remote scripting: RemoteUpdate writes the value into the named
 * attribute and answers "changed" or "unchanged" from the configuration's IsModified flag. For a
 * normal request, Page_Load adds an event log name row, a log level radio list and a File/Soap
 * mode radio list to a section panel. It then adds a TransmissionManager services control beneath
 * the panel.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using HNConfiguration.Controls;
using AMS.Web;
using HNConfiguration.Model;

namespace HNConfiguration
{
	public  class TransmissionForm : DalleMex.AdminManager.WebControls.Page, System.Web.SessionState.IRequiresSessionState
	{
		/// <summary>
		/// Per-request values, set again from the session in Page_Load or RemoteUpdate.
		/// </summary>
		private HNConfigAdmin configuration;
		private HNTransmission rootElement;
		private bool isEditMode;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected HNConfiguration.Controls.SmartNavControl snControl;
		protected System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;

    protected new System.Web.Profile.DefaultProfile Profile
    {
      get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    protected new Global ApplicationInstance 
    {
      get { return (Global)this.Context.ApplicationInstance; }
    }

    #region WebForm RemoteScripting Services

    [AMS.Web.RemoteMethod()]
    public string RemoteUpdate(string nodeId, string nodeValue)
    {
      // Without an "AdminConfig" session entry, the SearchNode call below throws.
      configuration = (HNConfigAdmin)Session["AdminConfig"];
      HnTools.IdParts idParts = HnTools.ExtractAttributeIds(nodeId);

      HNNode HNnode = configuration.SearchNode(idParts.BaseId);
      
      // Any result that is not an HNElement, including null, returns an empty string and makes no
      // change.
      if (HNnode is HNElement)
      {
        HNElement HNelement = (HNElement)HNnode;
        // The attribute is chosen by the extension split from the posted id.
        HNelement.Attributes[idParts.Extension].Value = nodeValue;
      }
      else
        return "";
      
      StringBuilder htmlBuff = new StringBuilder();
      htmlBuff.Append(configuration.IsModified? "changed" : "unchanged");
      return htmlBuff.ToString();
    }
    #endregion
    
		protected void Page_Load(object sender, System.EventArgs e)
		{
    	// Does some work if page is queried via RemoteScripting, otherwise return
			if(RemoteScripting.InvokeMethod(this))
				return; 

      string rootNodeId = Request.QueryString["nodeId"];

      // Get common information that any Configuration Form needs
      configuration = (HNConfigAdmin) Session["AdminConfig"];
      // The cast throws for a node of another type. If no node is found, the return leaves the
      // page without a form.
      rootElement = (HNTransmission) configuration.GetNode(rootNodeId);
      if (rootElement == null) return;

      // Unboxing fails if "IsEditMode" was never stored in the session.
      isEditMode = (bool) Session["IsEditMode"];

      // Build Form's contents
      HnCss css = new HnCss(HnIndents.Indent1, HnStyles.Table | HnStyles.SubComponent);
      string sectionId = rootElement.Id;
      HnSectionPanel sectionPanel = new HnSectionPanel(sectionId, css);

      HnTable table = new HnTable(css);
      table.Rows.Add(new HnTableGridCols(css, true));
      table.Rows.Add(new HnTableRowText(rootElement,
        "DefaultEventLogName", css, isEditMode));

      ListItem[] predefindedList = HnTableRowRadioList.PredefinedList_EventLogLevelWithoutDefault;
      int index = HnTableRowRadioList.PredefinedListKeys_EventLogLevelWithoutDefault.IndexOf(rootElement.DefaultEventLogLevel);
      // A log level not in the keys yields a negative index, which is reset to 0, the first list
      // entry.
      if (index < 0) index = 0;
      table.Rows.Add(new HnTableRowRadioList(rootElement,
        "DefaultEventLogLevel", css, isEditMode, predefindedList, index));

      // The list is reused for the mode choices, each with a display text and a stored value.
      predefindedList = new ListItem[]{
           new ListItem("File", "file"), 
           new ListItem("Soap", "soap")
                                      };
      // The comparison is exact and case-sensitive. "soap" selects index 1, while null, "file",
      // "SOAP" or any other value selects index 0, File.
      index = rootElement.Mode == "soap" ? 1 : 0;
      table.Rows.Add(new HnTableRowRadioList(rootElement,
          "Mode", css, isEditMode, predefindedList, index));

     
      table.Rows.Add(new HnTableGridCols(css, true));
      sectionPanel.Controls.Add(table);
      contentsPlaceHolder.Controls.Add(sectionPanel);

      // Add service subscription
      contentsPlaceHolder.Controls.Add(new HnServices(HnServices.Servers.TransmissionManager));

		}

		#region Web Form Designer generated code
		/// <summary>
		/// The designer setup in InitializeComponent runs before base.OnInit.
		/// </summary>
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
			this.ID = "Form1";

		}
		#endregion
	}
}
