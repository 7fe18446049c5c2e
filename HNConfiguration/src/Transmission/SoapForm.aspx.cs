/*
 * Builds the edit page for a Soap configuration node held in the session's HNConfigAdmin: a
 * chunk-size setting plus a list of service Url rows. Page_Load first gives RemoteScripting a
 * chance to dispatch a remote call to RemoteUpdate, which writes one attribute and reports whether
 * the configuration is now modified. Otherwise it builds the sections and two HnMenu controls
 * whose clicks reach onMenuItemClick. That handler edits the model first and, only on success,
 * mirrors the change in servicesTable rows, then calls updateServiceUrlMenus so each row's menu
 * matches its new position. The handler relies on fields Page_Load sets, so it is useful only
 * after Page_Load has built the page.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using HNConfiguration.Model;
using HNConfiguration.Model.Transmission;
using HNConfiguration.Model.Transmission.Soap;
using DalleMex.AdminManager.WebControls;
using HNConfiguration.Controls;
using AMS.Web;

namespace HNConfiguration.Transmission {
    /// <summary>
    /// Summary description for SoapForm.
    /// </summary>
    public class SoapForm : DalleMex.AdminManager.WebControls.Page {
		
		protected SmartNavControl snControl;

		protected PlaceHolder		contentsPlaceHolder;
		
		protected HtmlForm Form1;

		HNConfigAdmin			configuration;
		HNSoap					rootElement;
		bool					isEditMode;

		/// <summary>
		/// Clipboard state read from Session["ClipBoard"] in Page_Load; the paste cases clone
		/// copiedNode, so it must hold an HNService when they run.
		/// </summary>
		object					copiedNode;
		string					copiedNodeXPath;
		bool					enablePaste;

		/// <summary>
		/// Kept as fields so onMenuItemClick and updateServiceUrlMenus can reach the rows and menus
		/// built in Page_Load.
		/// </summary>
		HnTable					servicesTable;
		HnMenu					servicesMenu;
		HnMenu					urlMenu;

		/// <summary>
		/// Called from script to save one edited attribute; returns "" when the id does not resolve
		/// to an HNElement, otherwise "changed" or "unchanged".
		/// </summary>
		[AMS.Web.RemoteMethod()]
		public string RemoteUpdate( string nodeId, string nodeValue ) {
			configuration = (HNConfigAdmin)Session[ "AdminConfig" ];

			// nodeId carries both the element id (BaseId) and the attribute name (Extension).
			HnTools.IdParts		attrIds = HnTools.ExtractAttributeIds( nodeId );
			HNNode				node = configuration.SearchNode( attrIds.BaseId );
			// Make sure the update is on a HNElement, that was the only type initially added as remotable.
			if ( ! ( node is HNElement ) ) return( "" );

			HNElement			element = (HNElement)node;
			element.Attributes[ attrIds.Extension ].Value = nodeValue;
			StringBuilder		sb = new StringBuilder();
			sb.Append( (configuration.IsModified ? "changed" : "unchanged") );
			return( sb.ToString() );
		}

		protected void Page_Load( object sender, System.EventArgs e ) {
			// When the request is a remote call, RemoteScripting handles it and no page controls
			// are built.
			if ( RemoteScripting.InvokeMethod( this ) ) return;
			string		nodeId = Request.QueryString[ "nodeId" ];
			configuration = (HNConfigAdmin)Session[ "AdminConfig" ];
			rootElement		= (HNSoap)configuration.GetNode( nodeId );
			// An unknown nodeId leaves the page empty, and rootElement stays null so
			// onMenuItemClick does nothing.
			if ( rootElement == null ) return;
			isEditMode		= (bool)Session[ "IsEditMode" ];
			copiedNode		= Session[ "ClipBoard" ];
			copiedNodeXPath	= ( copiedNode == null ? "<none>" : ((HNNode)copiedNode).XPath );
			// Paste is offered only when the clipboard holds a node whose XPath is exactly the
			// Soap Service path.
			enablePaste		= ( copiedNodeXPath == "/DallemexConfiguration/Transmission/Soap/Service" );

			// The header menu's only item is "New Url"; urlMenu lists every row action, and each
			// row later shows just a subset of them.
			servicesMenu	= new HnMenu( "sMenu", new string[] { "New Url" } );
			servicesMenu.MenuItemClick	+= new HnMenuItemClickEventHandler( onMenuItemClick );
			contentsPlaceHolder.Controls.Add( servicesMenu );
			urlMenu			= new HnMenu( "uMenu", new string[] { "Move Up", "Move Down", "Copy", "Paste Before", "Paste After", "Remove" } );
			urlMenu.MenuItemClick		+= new HnMenuItemClickEventHandler( onMenuItemClick );
			contentsPlaceHolder.Controls.Add( urlMenu );

			HnCss					css;
			string					id;
			HnSectionPanel			section;
			HnTable					table;

			// Create a section for the main configuration settings
			css		= new HnCss( HnIndents.Medium, HnStyles.AutoSettings );
			id		= rootElement.Id;
			section	= new HnSectionPanel( id, css );

			// Create a table to hold the individual settings
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, true ) );		// Setup width specifications
			table.Rows.Add( new HnTableRowTextLabel( rootElement, "AttachmentChunkSize", css, isEditMode, "bytes" ) );
			table.Rows.Add( new HnTableGridCols( css, true ) );		// Setup width specifications
			section.Controls.Add( table );
			// Add this section to the page
			contentsPlaceHolder.Controls.Add( section );
			
			// Create a section for the services urls
			id		= rootElement.Id + "Services";
			css		= new HnCss( HnIndents.Medium, HnStyles.Auto );
			section	= new HnSectionPanel( id, css );
			// Create a table that contains the heading
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, false ) );				// Setup width specifications
			HnTableRowHeader	headerRow = new HnTableRowHeader( id, css, "Services", isEditMode, "" );
			// Attaches the "New Url" menu to the Services header, keyed by the section id.
			headerRow.CreateMenu( servicesMenu.GetMenuShowReference( id, "New Url" ), servicesMenu.GetMenuHideReference() );
			table.Rows.Add( headerRow );
			table.Rows.Add( new HnTableGridCols( css, false ) );				// Setup width specifications
			section.Controls.Add( table );
			// Create a sub-table within this section to handle the addition of new urls
			StringCollection	menuItems = new StringCollection();
			string				thisMenuHideRef = urlMenu.GetMenuHideReference();
			css			= new HnCss( HnIndents.Large, HnStyles.Settings );
			servicesTable	= new HnTable( css );
			servicesTable.Rows.Add( new HnTableGridCols( css, true ) );			// Setup width specifications
			HNService[]			hnServices = rootElement.AllServiceElements;
			string				updateShowRef;
			// Menu items depend on position: with 3 services, row 0 gets Move Down, Copy, Remove
			// and row 2 gets Move Up, Copy, Remove; a single service gets only Copy (plus the
			// paste items), so the last one cannot be removed.
			for ( int i = 0, i_end = hnServices.Length; i < i_end; i++ ) {
				menuItems.Clear();
				if ( 0 < i )			menuItems.Add( "Move Up" );
				if ( i < i_end - 1 )	menuItems.Add( "Move Down" );
				menuItems.Add( "Copy" );
				if ( enablePaste )		menuItems.AddRange( new string[] { "Paste Before", "Paste After" } );
				if ( i_end > 1 )		menuItems.Add( "Remove" );
				// The menu is keyed by the attribute id for the service's Url, so the click
				// handler can split info.SourceId back into the service id.
				updateShowRef = urlMenu.GetMenuShowReference( HnTools.CreateAttributeId( hnServices[ i ].Id, "Url" ), menuItems );
				servicesTable.Rows.Add( createServiceUrl( hnServices[ i ], updateShowRef, thisMenuHideRef ) );
			}

			servicesTable.Rows.Add( new HnTableGridCols( css, true ) );			// Setup width specifications
			section.Controls.Add( servicesTable );
			// Add this section to the page
			contentsPlaceHolder.Controls.Add( section );
		}

		// SoapForm helper method for creating service urls.
		private HnTableRow createServiceUrl( HNService hnService, string menuShowRef, string menuHideRef ) {
			// Every Url row uses the Large/Settings style whatever css the caller holds.
			HnTableRowText			urlRow = new HnTableRowText( hnService, "Url", new HnCss( HnIndents.Large, HnStyles.Settings ), isEditMode );
			// Callers may pass empty references here; updateServiceUrlMenus fills in the real ones
			// afterwards.
			urlRow.CreateMenu( menuShowRef, menuHideRef );
			return( urlRow );
		}

		// SoapForm helper method for updating all the service url menus.
		private void updateServiceUrlMenus() {
			// Update the menus now that it may have changed.
			StringCollection	menuItems = new StringCollection();
			// Rebuilds each row's show reference with the same position rules as Page_Load,
			// because moves, inserts and removals change which items apply.
			string				attrId, updateShowRef;
			string				thisMenuHideRef = urlMenu.GetMenuHideReference();
			HnTableRow			urlRow;
			HNService[]			hnServices = rootElement.AllServiceElements;
			for ( int i = 0, i_end = hnServices.Length; i < i_end; i++ ) {
				attrId		= HnTools.CreateAttributeId( hnServices[ i ].Id, "Url" );
				urlRow		= (HnTableRow)servicesTable.FindControl( HnTools.GetTableRowId( attrId ) );
				// Rows not found in servicesTable are skipped.
				if ( urlRow != null ) {
					menuItems.Clear();
					if ( 0 < i )			menuItems.Add( "Move Up" );
					if ( i < i_end - 1 )	menuItems.Add( "Move Down" );
					menuItems.Add( "Copy" );
					if ( enablePaste )		menuItems.AddRange( new string[] { "Paste Before", "Paste After" } );
					if ( i_end > 1 )		menuItems.Add( "Remove" );
					updateShowRef = urlMenu.GetMenuShowReference( attrId, menuItems );
					urlRow.UpdateMenuReferences( updateShowRef, thisMenuHideRef );
				}
			}
		}

		// SoapForm helper for handling user click action.
		private void onMenuItemClick( object sender, HnMenuItemClickEventInfo info ) {
			// Without a loaded Soap node there is nothing to edit.
			if ( rootElement == null ) return;
			HnTools.IdParts			attrIds = HnTools.ExtractAttributeIds( info.SourceId );

			HNNode					hnNode;
			HNService				hnService;
			Control					sourceControl, containerControl;
			int						containedControlIndex;
			bool					pasted;
			switch ( info.MenuItem ) {
				case "New Url" :			// only at the end of the service list.
					hnService = new HNService();
					// The model is changed first; the row is added only when AddChild accepts the
					// new service.
					if( rootElement.AddChild( hnService ) ) {
						servicesTable.Controls.Add( createServiceUrl( hnService, "", "" ) );
						updateServiceUrlMenus();
					}
					break;
				case "Move Up" :
					hnNode = rootElement.SearchNode( attrIds.BaseId );
					// Example: if MoveChildUp succeeds for the row at control index 3, it is
					// removed and reinserted at index 2, keeping the rows in the same order as the
					// children.
					if( rootElement.MoveChildUp( hnNode.Id, true, true ) ) {
						sourceControl	= FindControl( HnTools.GetTableRowId( info.SourceId ) );
						containerControl			= sourceControl.Parent;
						containedControlIndex		= containerControl.Controls.IndexOf( sourceControl );
						containerControl.Controls.Remove( sourceControl );
						containerControl.Controls.AddAt( containedControlIndex - 1, sourceControl );
						updateServiceUrlMenus();
					}
					break;
				case "Move Down" :
					hnNode = rootElement.SearchNode( attrIds.BaseId );
					if( rootElement.MoveChildDown( hnNode.Id, true, true ) ) {
						sourceControl	= FindControl( HnTools.GetTableRowId( info.SourceId ) );
						containerControl			= sourceControl.Parent;
						containedControlIndex		= containerControl.Controls.IndexOf( sourceControl );
						containerControl.Controls.Remove( sourceControl );
						containerControl.Controls.AddAt( containedControlIndex + 1, sourceControl);
						updateServiceUrlMenus();
					}
					break;
				case "Copy" :
					// A deep clone goes into the session so later edits to the original do not
					// alter the clipboard; enablePaste is set so the refreshed menus show the
					// paste items at once.
					Session[ "ClipBoard" ] = rootElement.SearchNode( attrIds.BaseId ).Clone( true );
					enablePaste = true;
					updateServiceUrlMenus();
					break;
				case "Paste Before" :
					hnNode = rootElement.SearchNode( attrIds.BaseId );
					hnService = ((HNService)copiedNode).Clone();
					// Inserting at the node's own index puts the pasted service before it; the new
					// row likewise takes the source row's index.
					if( rootElement.InsertChild( rootElement.IndexOf( hnNode ), hnService ) ) {
						containedControlIndex	= servicesTable.Rows.GetRowIndex( (TableRow)servicesTable.FindControl( HnTools.GetTableRowId( info.SourceId ) ) );
						servicesTable.Rows.AddAt( containedControlIndex, createServiceUrl( hnService, "", "" ) );
						updateServiceUrlMenus();
					}
					break;
				case "Paste After" :
					hnNode = rootElement.SearchNode( attrIds.BaseId );
					hnService = ((HNService)copiedNode).Clone();
					// Example: with 3 children and the source at index 2 (Length - 1), AddChild
					// appends; otherwise InsertChild places the copy at index + 1.
					if( rootElement.IndexOf( hnNode ) == rootElement.AllChildren.Length - 1 ) {
						pasted = rootElement.AddChild( hnService );
					} else {
						pasted = rootElement.InsertChild( rootElement.IndexOf( hnNode ) + 1, hnService );
					}
					if ( pasted ) {
						sourceControl			= this.FindControl( HnTools.GetTableRowId( info.SourceId ) );
						containedControlIndex	= servicesTable.Rows.GetRowIndex( (TableRow)servicesTable.FindControl( HnTools.GetTableRowId( info.SourceId ) ) );
						servicesTable.Rows.AddAt( containedControlIndex + 1, createServiceUrl( hnService, "", "" ) );
						updateServiceUrlMenus();
					}
					break;
				case "Remove" :
					hnNode = rootElement.SearchNode( attrIds.BaseId );
					// The row is removed only if the model accepted the removal.
					if( rootElement.RemoveChild( hnNode ) ) {
						sourceControl	= this.FindControl( HnTools.GetTableRowId( info.SourceId ) );
						servicesTable.Rows.Remove( (TableRow)sourceControl );
						updateServiceUrlMenus();
					}
					break;
			}
			// Tell the JavaScript that something just got changed
			HnTools.RegisterConfigurationChangeScript( this, configuration.IsModified );
		}

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, which raises the Init event.
        /// </summary>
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
