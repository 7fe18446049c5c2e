using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using HNConfiguration.Model;
using HNConfiguration.Model.Transmission;
using DalleMex.AdminManager.WebControls;
using HNConfiguration.Controls;
using AMS.Web;

namespace HNConfiguration.Transmission {
    /// <summary>
    /// Summary description for EventRouterForm.
    /// </summary>
    public class EventRouterForm : DalleMex.AdminManager.WebControls.Page {
		
		protected SmartNavControl	snControl;

		protected PlaceHolder		contentsPlaceHolder;
		
		protected HtmlForm Form1;

		HNConfigAdmin			configuration;
		HNEventRouter			rootElement;
		bool					isEditMode;

		[AMS.Web.RemoteMethod()]
		public string RemoteUpdate( string nodeId, string nodeValue ) {
			configuration = (HNConfigAdmin)Session[ "AdminConfig" ];

			HnTools.IdParts		attrIds = HnTools.ExtractAttributeIds( nodeId );
			HNNode				node = configuration.SearchNode( attrIds.BaseId );
			// Make sure the update is on a HNElement, that was the only type initially added as remotable.
			if ( ! ( node is HNElement ) ) return( "" );

			HNElement			element = (HNElement)node;
			element.Attributes[ attrIds.Extension ].Value = nodeValue;

			StringBuilder		sb = new StringBuilder();
			sb.Append( (configuration.IsModified ? "changed" : "unchanged") );
			if ( attrIds.Extension == "ServiceInterval" ) {
				sb.Append( "<>" ).Append( HnTools.GetTableRowTextLabelId( nodeId ) );
				sb.Append( "<>" ).Append( "ms<span class='Gap'>&nbsp;</span>" ).Append( HnTableRowTextLabel.MilliSecondsInfo( nodeValue ) );
			}
			return( sb.ToString() );
		}
      
		protected void Page_Load( object sender, System.EventArgs e ) {
			if ( RemoteScripting.InvokeMethod( this ) ) return;
			string		nodeId = Request.QueryString[ "nodeId" ];
			configuration = (HNConfigAdmin)Session[ "AdminConfig" ];
			rootElement		= (HNEventRouter)configuration.GetNode( nodeId );
			if ( rootElement == null ) return;
			isEditMode = (bool)Session[ "IsEditMode" ];

			HnCss				css;
			string				id;
			HnSectionPanel		section;
			HnTable				table;

			// Create a section for the main configuration settings
			css		= new HnCss( HnIndents.Medium, HnStyles.AutoSettings );
			id		= rootElement.Id;
			section	= new HnSectionPanel( id, css );

			// Create a table to hold the individual settings
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, true ) );		// Setup width specifications
			table.Rows.Add( new HnTableRowText( rootElement, "EventLogName", css, isEditMode ) );
			table.Rows.Add( new HnTableRowTextLabel( rootElement, "ServiceInterval", css, isEditMode, "ms<span class='Gap'>&nbsp;</span>" + HnTableRowTextLabel.MilliSecondsInfo( rootElement.ServiceInterval ) ) );
			table.Rows.Add( new HnTableRowText( rootElement, "QueueDirectory", css, isEditMode ) );
			table.Rows.Add( new HnTableGridCols( css, true ) );		// Setup width specifications
			section.Controls.Add( table );
			// Add this section to the page
			contentsPlaceHolder.Controls.Add( section );
		}

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit( e );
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
