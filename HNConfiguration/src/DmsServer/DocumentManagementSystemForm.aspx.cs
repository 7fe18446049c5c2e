/*
 * Shows and edits the document management system settings of the configuration kept in the
 * session. On a normal request, Page_Load looks up the node named by the nodeId query parameter.
 * It then builds one section panel holding a table of four text rows for that node's attributes,
 * which are editable when the session's IsEditMode flag is set. A remote-scripting request is
 * instead handed to RemoteUpdate, which writes one attribute value back into the same session
 * configuration and reports whether the configuration is now modified.
 */
namespace HNConfiguration.DmsServer
{
	using System;
	using System.Text;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.Profile;

	using AMS.Web;

	using DalleMex.AdminManager.WebControls;

	using HNConfiguration.Model;
	using HNConfiguration.Model.DmsServer;
	using HNConfiguration.Model.DmsServer.FilesystemConnector;
	using HNConfiguration.Controls;

	/// <summary>
	/// Summary description for DocumentManagementSystemForm.
	/// </summary>
	public class DocumentManagementSystemForm : DalleMex.AdminManager.WebControls.Page
	{
		#region Declarations

		protected SmartNavControl snControl;
		protected PlaceHolder contentsPlaceHolder;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected DefaultProfile Profile { get {return (DefaultProfile) Context.Profile;} }
		protected  Global ApplicationInstance { get {return (Global) Context.ApplicationInstance;} }

		private HNConfigAdmin configuration;
		private HNDocumentManagementSystem rootElement;

		private bool isEditMode;

		#endregion Declarations

		#region Remote Scripting

		[AMS.Web.RemoteMethod()]
		public string RemoteUpdate(string nodeId, string nodeValue)
		{
			// The configuration is read from the session again here because a remote call leaves
			// Page_Load before the field is set.
			configuration = (HNConfigAdmin) Session["AdminConfig"];

			// The node id carries both parts: BaseId locates the element, and Extension names the
			// attribute to overwrite.
			HnTools.IdParts parts = HnTools.ExtractAttributeIds(nodeId);
			HNNode node = configuration.SearchNode(parts.BaseId);
			// An id that does not resolve to an element gets an empty reply, and nothing is
			// written.
			if (!(node is HNElement)) return "";

			HNElement element = (HNElement) node;
		 	element.Attributes[parts.Extension].Value = nodeValue;

			StringBuilder sb = new StringBuilder();
			// The reply holds only the word changed or unchanged, taken from the configuration's
			// modified flag after the write.
			sb.Append(configuration.IsModified?"changed":"unchanged");
			return sb.ToString();
		}

		#endregion

		#region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

		#endregion

		#region Event Handling

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// A remote-scripting request is answered by RemoteUpdate and stops here, so none of
			// the page fields are filled for it.
			if (RemoteScripting.InvokeMethod(this)) return;

			// Get the node id of the element which is to be displayed
			string nodeId = Request.QueryString["nodeId"];

			// Get the configuration object (of this Logon-session) and get the root element to be displayed
			configuration = (HNConfigAdmin) Session["AdminConfig"];
			// A node id that resolves to nothing gives null, and the page then stays empty.
			rootElement = (HNDocumentManagementSystem) configuration.GetNode(nodeId);
			if (rootElement == null) return;

			// Are 'value' textboxes to be displayed in edit-mode?
			isEditMode = (bool) Session["IsEditMode"];
			
			// DocumentManagementSystem section

			HnCss css = new HnCss(HnIndents.Indent1, HnStyles.StationType);
			string id = rootElement.Id;
			HnSectionPanel spn = new HnSectionPanel(id, css);
			HnTable tbl = new HnTable(css);
			// Grid-column rows enclose the attribute rows at both ends.
			tbl.Rows.Add(new HnTableGridCols(css, true));
			tbl.Rows.Add(new HnTableRowText(rootElement, "PubInfoDirectory", css, isEditMode));
			tbl.Rows.Add(new HnTableRowText(rootElement, "FieldMappingFile", css, isEditMode));
			tbl.Rows.Add(new HnTableRowText(rootElement, "InternalServerName", css, isEditMode));
			tbl.Rows.Add(new HnTableRowText(rootElement, "ExternalServerName", css, isEditMode));
			tbl.Rows.Add(new HnTableGridCols(css, true));

			spn.Controls.Add(tbl);
			contentsPlaceHolder.Controls.Add(spn);

		}
		#endregion Event Handling

	}
}
