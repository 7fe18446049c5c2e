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
using HNConfiguration.Model.Transmission.FiniteStateMachine;
using DalleMex.AdminManager.WebControls;
using HNConfiguration.Controls;
using AMS.Web;

namespace HNConfiguration.Transmission {
    /// <summary>
	/// Summary description for FiniteStateMachineForm.
	/// </summary>
	public class FiniteStateMachineForm : DalleMex.AdminManager.WebControls.Page {
		
		protected SmartNavControl snControl;

		protected PlaceHolder		contentsPlaceHolder;
		
		protected HtmlForm Form1;

		HNConfigAdmin			configuration;
		HNFiniteStateMachine	rootElement;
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
			if ( attrIds.Extension == "ServiceInterval" || attrIds.Extension == "ResponseTimeout" ) {
				sb.Append( "<>" ).Append( HnTools.GetTableRowTextLabelId( nodeId ) );
				sb.Append( "<>" ).Append( "ms<span class='Gap'>&nbsp;</span>" ).Append( HnTableRowTextLabel.MilliSecondsInfo( nodeValue ) );
			}
			return( sb.ToString() );
		}
      
		protected void Page_Load( object sender, System.EventArgs e ) {
			if ( RemoteScripting.InvokeMethod( this ) ) return;
			string		nodeId = Request.QueryString[ "nodeId" ];
			configuration = (HNConfigAdmin)Session[ "AdminConfig" ];
			rootElement		= (HNFiniteStateMachine)configuration.GetNode( nodeId );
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
			table.Rows.Add( new HnTableRowTextLabel( rootElement, "ServiceInterval", css, isEditMode, "ms<span class='Gap'>&nbsp;</span>" + HnTableRowTextLabel.MilliSecondsInfo( rootElement.ServiceInterval ) ) );
			table.Rows.Add( new HnTableRowText( rootElement, "QueueDirectory", css, isEditMode ) );
			table.Rows.Add( new HnTableRowText( rootElement, "MasterIndexConnection", css, isEditMode ) );
			table.Rows.Add( new HnTableRowTextLabel( rootElement, "ResponseTimeout", css, isEditMode, "ms<span class='Gap'>&nbsp;</span>" + HnTableRowTextLabel.MilliSecondsInfo( rootElement.ResponseTimeout ) ) );
			table.Rows.Add( new HnTableGridCols( css, true ) );		// Setup width specifications
			section.Controls.Add( table );
			// Add this section to the page
			contentsPlaceHolder.Controls.Add( section );

			if ( rootElement.AllEventSinkElements.Length == 0 ) {
				rootElement.AddChild( new HNEventSink() );
			}
			// Create a section for the EventSink
			HNEventSink		hnEventSink = rootElement.AllEventSinkElements[ 0 ];
			id		= hnEventSink.Id;
			css		= new HnCss( HnIndents.Medium, HnStyles.Auto );
			section	= new HnSectionPanel( id, css );
			// Create a table to hold the EventSink standard settings
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, false ) );				// Setup width specifications
			table.Rows.Add( new HnTableRowHeader( id, css, "EventSink", isEditMode, "" ) );
			table.Rows.Add( new HnTableGridCols( css, false ) );				// Setup width specifications
			section.Controls.Add( table );
			// Create a section for the EventSink settings
			css		= new HnCss( HnIndents.Large, HnStyles.Settings );
			HnPanelPanel	hnPanel = new HnPanelPanel( id, css );
			// Create a table to hold the EventSink settings
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, true ) );		// Setup width specifications
			table.Rows.Add( new HnTableRowText( hnEventSink, "ClassName", css, isEditMode ) );
			table.Rows.Add( new HnTableRowText( hnEventSink, "AssemblyFile", css, isEditMode ) );
			table.Rows.Add( new HnTableGridCols( css, true ) );		// Setup width specifications
			hnPanel.Controls.Add( table );
			section.Controls.Add( hnPanel );

			// Add this section to the page
			contentsPlaceHolder.Controls.Add( section );
			
			// Create Section Navigation links
			SmartNavControl		snC = (SmartNavControl)FindControl( "snControl" );		// this.snControl don't work after .Controls.Add(..)
			snC.AppendExpandedSection( hnEventSink.Id );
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
