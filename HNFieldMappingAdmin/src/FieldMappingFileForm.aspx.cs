/*
 * Shows the details of the field-mapping file held in session under "FieldMappingFile": its name,
 * folder, size, creation time and last-write time. Page_Load sends "caption" requests on to
 * Caption.aspx. Otherwise it builds one section panel holding a table and adds that panel to
 * contentsPlaceHolder. If the session holds no document, the placeholder stays empty.
 */
using System;
using System.IO;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using HNFieldMappingAdmin.Controls;
using HNFieldMappingAdmin.Model;
using DalleMex.AdminManager;

namespace HNFieldMappingAdmin
{
	/// <summary>
	/// Summary description for FieldMappingFileForm.
	/// </summary>
	public class FieldMappingFileForm : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{    
    protected System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;
    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    private HNDocument hnDocument;

		protected void Page_Load(object sender, System.EventArgs e)
		{
      // The save-as page reads the same session key, so both pages work on one document.
      hnDocument = (HNDocument)Session["FieldMappingFile"];

      if (hnDocument == null)
        return;

      // Server.Transfer with true keeps the query string and form values and ends the current
      // response, so the table below is never built in caption mode.
      if (Request.QueryString["mode"] == "caption")
        Server.Transfer("Caption.aspx", true);

      HnSectionPanel  fileSectionPanel;
      // One style object is shared by the panel, the table and every row, so changing it restyles
      // the whole section.
      HnCss           fileSectionCss          = new HnCss(HnIndents.Level1, HnStyles.BlueTextBoldBig);

      fileSectionPanel  = new HnSectionPanel("", fileSectionCss);

      HnTable fileFieldsTable = new HnTable(fileSectionCss);
      // A grid-columns row opens and closes the table around the field rows.
      fileFieldsTable.Rows.Add(new HnTableGridCols(fileSectionCss, true));

      // Reading Length or the times hits the disk, and Length throws FileNotFoundException if
      // nothing exists at FilePath.
      FileInfo fi = new FileInfo(hnDocument.FilePath);

      fileFieldsTable.Rows.Add(new HnTableRowReadonlyText("File Name",      fi.Name,                                          fileSectionCss));
      fileFieldsTable.Rows.Add(new HnTableRowReadonlyText("In",             fi.DirectoryName,                                 fileSectionCss));
      fileFieldsTable.Rows.Add(new HnTableRowSeparator(fileSectionCss));
      // "N0" adds group separators and drops decimals, so under an en-US culture 1234567 shows as
      // "1,234,567 bytes".
      fileFieldsTable.Rows.Add(new HnTableRowReadonlyText("File Size",      string.Format("{0} bytes",fi.Length.ToString("N0")), fileSectionCss));
      fileFieldsTable.Rows.Add(new HnTableRowReadonlyText("Created",        fi.CreationTime.ToString(),                       fileSectionCss));
      fileFieldsTable.Rows.Add(new HnTableRowReadonlyText("Last Modified",  fi.LastWriteTime.ToString(),                      fileSectionCss));
      
      fileFieldsTable.Rows.Add(new HnTableGridCols(fileSectionCss, true));

      fileSectionPanel.Controls.Add(fileFieldsTable);

      contentsPlaceHolder.Controls.Add(fileSectionPanel);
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

    protected DefaultProfile Profile
    { 
      get 
      {
        return (DefaultProfile)(Context.Profile);
      }
    }

    protected new Global ApplicationInstance
    { 
      get 
      {
        return (Global)(Context.ApplicationInstance);
      }
    }
		#endregion
	}
}
