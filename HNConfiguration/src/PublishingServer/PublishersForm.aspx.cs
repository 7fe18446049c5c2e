/*
 * Shows and edits the publishers section of an admin configuration that is kept in session under
 * "AdminConfig", together with the "IsEditMode" flag and the "ClipBoard" node. Page_Load loads the
 * publishers element named by the nodeId query value. In edit mode it builds a database-type pick
 * list from every publishing server. It then creates three context menus and one collapsible
 * section per publisher; createPublisherPanel nests createConstructionRulesPanel, which nests
 * createLinkPanel. Menu clicks reach onMenuItemClick, which changes the model first and then
 * mirrors the change in the control tree, and enabled checkboxes reach onEnabledCheckChanged.
 * RemoteUpdate is called from client script to write a single attribute and returns a status
 * string.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace HNConfiguration.PublishingServer
{
	using HNConfiguration.Model;
	using HNConfiguration.Controls;


	/// <summary>
	/// IRequiresSessionState gives the page read/write session access, which Page_Load, both event
	/// handlers and RemoteUpdate depend on.
	/// </summary>
	public class PublishersForm : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{

		// HtmlControls

		protected SmartNavControl snControl;
		/// <summary>
		/// Receives the three menus first and then one section per publisher, so section indexes
		/// inside it are offset by the menus.
		/// </summary>
		protected PlaceHolder contentsPlaceHolder;
		/// <summary>
		/// Container for the database-type pick list items; it is filled only in edit mode.
		/// </summary>
		protected HtmlGenericControl dbTypeSelect;
		protected HtmlForm Form1;

		// Startup variables

		private HNConfigAdmin configuration;
		/// <summary>
		/// Publishers element for this request; when it is null, Page_Load stops early and both
		/// event handlers return without doing anything.
		/// </summary>
		private Model.PublishingServer.HNPublishers rootElement;
		/// <summary>
		/// Passed to every header and text row so they render as editable or read-only.
		/// </summary>
		private bool isEditMode;

		// Publisher menus

		private HnMenu publisherMenu;

		/// <summary>
		/// Clipboard object read from session at load; each paste takes a new Clone() of it, so one
		/// copy can be pasted several times.
		/// </summary>
		private object copiedNode;
		private string copiedNodeXPath;
		/// <summary>
		/// True only when the clipboard holds a Publisher element, judged by its XPath; the paste
		/// handlers cast the clipboard to HNPublisher.
		/// </summary>
		private bool enablePaste;

		// Transformed link external menus

		private HnMenu transformedLinkExternalMenu;
		/// <summary>
		/// tleMenu is attached to the TransformedLinkExternal row and tlelMenu to each Link header.
		/// </summary>
		private HnMenu transformedLinkExternalLinkMenu;


		protected new DefaultProfile Profile{ get{ return (DefaultProfile)Context.Profile; } }
		protected new Global ApplicationInstance{ get{ return (Global)Context.ApplicationInstance; } }

		
		/// <summary>
		/// Invoked through AMS remote scripting, which Page_Load hands off to before doing anything
		/// else.
		/// </summary>
		[AMS.Web.RemoteMethod()]
		public string RemoteUpdate( string nodeId, string nodeValue )
		{
			// Page_Load returns before it assigns configuration when serving a remote call, so the
			// configuration is read from session here.
			configuration = (HNConfigAdmin) Session[ "AdminConfig" ];

			// The node id combines an element id (BaseId) with an attribute name (Extension).
			HnTools.IdParts attributeIds = HnTools.ExtractAttributeIds( nodeId );
			HNNode configNode = configuration.SearchNode( attributeIds.BaseId );
			// Unknown ids and non-element nodes return an empty string, so the client receives no
			// status.
			if( configNode == null || !(configNode is HNElement) )
				return "";

			HNElement element = (HNElement) configNode;

			element.Attributes[ attributeIds.Extension ].Value = nodeValue;

			// The reply is "changed" or "unchanged", optionally followed by "<>" header id "<>"
			// new text. For example, renaming a publisher to "Main" yields "changed<>" + header id
			// + "<>Main".
			System.Text.StringBuilder info = new System.Text.StringBuilder();
			
			//		"changed" or "unchanged"                                          "<>"
			info.Append( configuration.IsModified ? "changed" : "unchanged" );

			// Header captions are built from a publisher's Name and a link's Type, so only edits
			// to those two attributes send caption refresh data.
			if( element is Model.PublishingServer.Publishers.HNPublisher && attributeIds.Extension == "Name" )			
				info.Append( "<>" ).Append( HnTools.GetTableRowHeaderInfoId( configNode.Id ) )	//	NodeReference	"<>"
					.Append( "<>" ).Append( element.Attributes[ "Name" ].Value );				//	nodeValue

			else if( element is Model.PublishingServer.Publishers.HNLink && attributeIds.Extension == "Type" )			
				info.Append( "<>" ).Append( HnTools.GetTableRowHeaderInfoId( configNode.Id ) )	//	NodeReference	"<>"
					.Append( "<>" ).Append( element.Attributes[ "Type" ].Value );				//	nodeValue

			return info.ToString();
		}


		#region Page Load

		/// <summary>
		/// Builds the whole control tree on every request, so the event handlers find the controls
		/// by id during postbacks.
		/// </summary>
		protected void Page_Load( object sender, EventArgs e )
		{
			// Remote-scripting requests end here, and no controls are built for them.
			if( AMS.Web.RemoteScripting.InvokeMethod( this ) )
				return;


			//
			//  Construct contents
			//

			string nodeId = Request.QueryString[ "nodeId" ];

			configuration = (HNConfigAdmin) Session[ "AdminConfig" ];
			// The cast requires nodeId to name an HNPublishers element; any other node type
			// throws.
			rootElement = (Model.PublishingServer.HNPublishers) configuration.GetNode( nodeId );
			if( rootElement == null )
				return;

			// Unboxing cast; the session must hold a bool under "IsEditMode".
			isEditMode = (bool) Session[ "IsEditMode" ];

			copiedNode = Session[ "ClipBoard" ];
			copiedNodeXPath = copiedNode == null ? "<none>" : ((HNNode)copiedNode).XPath;
			enablePaste = ( copiedNodeXPath == "/DallemexConfiguration/PublishingServer/Publishers/Publisher" );



			//
			// Construct database type select list
			//

			if(isEditMode)
			{
				{
					// Collects distinct database types from every publisher's DatabaseType and
					// every database's Type, across all publishing servers, in first-seen order;
					// exact duplicates are skipped.
					StringCollection dbTypes = new StringCollection();

					Model.HNPublishingServer[] hnPublishingServers = configuration.AllPublishingServerElements;
					for(int i=0,iMax=hnPublishingServers.Length;i<iMax;i++)
					{
						Model.PublishingServer.HNPublishers[] hnPublishers = hnPublishingServers[i].AllPublishersElements;
						for(int j=0,jMax=hnPublishers.Length;j<jMax;j++)
						{
							Model.PublishingServer.Publishers.HNPublisher[] publishers = hnPublishers[j].AllPublisherElements;
							for(int k=0,kMax=publishers.Length;k<kMax;k++)
							{
								if(dbTypes.Contains(publishers[k].DatabaseType)==false)
									dbTypes.Add(publishers[k].DatabaseType);
							}
						}
					
						Model.PublishingServer.HNDatabases[] hnDatabasess = hnPublishingServers[i].AllDatabasesElements;
						for(int j=0,jMax=hnDatabasess.Length;j<jMax;j++)
						{
							Model.PublishingServer.Databases.HNDatabase[] hnDatabases = hnDatabasess[j].AllDatabaseElements;
							for(int k=0,kMax=hnDatabases.Length;k<kMax;k++)
							{
								if(dbTypes.Contains(hnDatabases[k].Type)==false)
									dbTypes.Add(hnDatabases[k].Type);
							}
						}
					}

					// Each type becomes a div with a 1-based id, so the first item is
					// "dbTypeSelectItem1"; CSS classes alternate, with i=0 getting SelectItem and
					// i=1 getting SelectItemAlt.
					for(int i=0,iMax=dbTypes.Count;i<iMax;i++)
					{
						string dtsId = string.Format("dbTypeSelectItem{0}",i+1);

						HtmlGenericControl dtsDiv = new HtmlGenericControl("div");
						dtsDiv.ID = dtsId;
						dtsDiv.Attributes["class"] = (i%2==0) ? "SelectItem" : "SelectItemAlt";
						// JavaScriptStringEncode escapes quotes so the type text can sit inside
						// the single-quoted script literal.
						dtsDiv.Attributes["onclick"] = string.Format("dbTypeSelectItemClick('{0}')",HttpUtility.JavaScriptStringEncode(dbTypes[i]));
						dtsDiv.Attributes["onmouseover"] = string.Format("dbTypeSelectItemMouseOver('{0}')",dtsId);
						dtsDiv.Attributes["onmouseout"] = string.Format("dbTypeSelectItemMouseOut('{0}')",dtsId);

						HtmlGenericControl dtsNoBreak = new HtmlGenericControl("nobr");
						dtsNoBreak.InnerText = dbTypes[i];

						dtsDiv.Controls.Add(dtsNoBreak);
						dbTypeSelect.Controls.Add(dtsDiv);
					}
				}
			}



			//
			//  Construct menus
			//

			publisherMenu = new HnMenu( "pMenu", new string[] { "Move Up", "Move Down", "Copy", "Paste Before", "Paste After", "Remove" } );
			// All three menus share onMenuItemClick, which dispatches on the item text, so these
			// strings must match its case labels exactly.
			publisherMenu.MenuItemClick += new HnMenuItemClickEventHandler( onMenuItemClick );
			contentsPlaceHolder.Controls.Add( publisherMenu );

			transformedLinkExternalMenu = new HnMenu( "tleMenu", new string[] { "New Link" } );
			transformedLinkExternalMenu.MenuItemClick += new HnMenuItemClickEventHandler( onMenuItemClick );
			contentsPlaceHolder.Controls.Add( transformedLinkExternalMenu );

			transformedLinkExternalLinkMenu = new HnMenu( "tlelMenu", new string[] { "Remove" } );
			transformedLinkExternalLinkMenu.MenuItemClick += new HnMenuItemClickEventHandler( onMenuItemClick );
			contentsPlaceHolder.Controls.Add( transformedLinkExternalLinkMenu );



			//
			//  Add publishers
			//

			StringCollection menuOptions = new StringCollection();
			// A single hide reference is shared by every publisher row.
			string menuHideRef = publisherMenu.GetMenuHideReference();

			Model.PublishingServer.Publishers.HNPublisher[] publisherElements = rootElement.AllPublisherElements;
			for( int i=0, iMax=publisherElements.Length; i<iMax; i++ )
			{
				// Options depend on position: the first publisher has no Move Up, the last has no
				// Move Down, and Remove needs more than one publisher. For example, with three
				// publishers and no clipboard, index 0 gets Move Down, Copy and Remove, and index
				// 2 gets Move Up, Copy and Remove. updatePublisherMenus repeats these rules.
				menuOptions.Clear();
				if( 0 < i )
					menuOptions.Add( "Move Up" );
				if( i < iMax-1 )
					menuOptions.Add( "Move Down" );
				menuOptions.Add( "Copy" );
				if( enablePaste )				
					menuOptions.AddRange( new string[] { "Paste Before", "Paste After" } );
				if( iMax > 1 )
					menuOptions.Add( "Remove" );

				string menuShowRef = publisherMenu.GetMenuShowReference( publisherElements[i].Id, menuOptions );

				contentsPlaceHolder.Controls.Add( createPublisherPanel( publisherElements[i], menuShowRef, menuHideRef ) );				
			}
		}
		#endregion


		#region Constuct user interface

		/// <summary>
		/// Builds a header table (twistie, menu, enabled check) and a content panel for one
		/// publisher. Ids derive from the publisher's Id, which lets the handlers locate the
		/// section later through HnTools.GetSectionId and GetTableRowId.
		/// </summary>
		HnSectionPanel createPublisherPanel( Model.PublishingServer.Publishers.HNPublisher hnPublisher, string menuShowRef, string menuHideRef )
		{		
			string baseId = hnPublisher.Id;

			HnCss newSectionCss			= new HnCss( HnIndents.Indent1, HnStyles.PublishingServerPublisherHeader );
			HnSectionPanel newSection	= new HnSectionPanel( baseId, newSectionCss );


			// Header part
			HnCss newHeaderCss		= newSectionCss;
			HnTable newHeaderTable	= new HnTable( newHeaderCss );
			{
				// Grid-column rows frame the header row above and below.
				newHeaderTable.Rows.Add( new HnTableGridCols( newHeaderCss, false ) );

				HnTableRowHeader newHeaderRow = new HnTableRowHeader( baseId, newHeaderCss, "Publisher", isEditMode, hnPublisher.Name );			
				newHeaderRow.CreateTwistie();
				newHeaderRow.CreateMenu( menuShowRef, menuHideRef );
				// Checkbox changes are routed to onEnabledCheckChanged, which recovers the element
				// id from the checkbox ID.
				newHeaderRow.CreateEnabledCheck( hnPublisher.IsEnabled, new EventHandler( onEnabledCheckChanged ) );
				newHeaderTable.Rows.Add( newHeaderRow );

				newHeaderTable.Rows.Add( new HnTableGridCols( newHeaderCss, false ) );
			}
			newSection.Controls.Add( newHeaderTable );


			// Content part
			HnCss newContentCss			= new HnCss( HnIndents.Indent2, HnStyles.PublishingServerPublisherContent );
			HnPanelPanel newContentPanel= new HnPanelPanel( baseId, newContentCss );
			{
				HnTable newContentTable	= new HnTable( newContentCss );
				newContentTable.Rows.Add( new HnTableGridCols( newContentCss, true ) );
				newContentTable.Rows.Add( new HnTableRowText( hnPublisher, "Name",			newContentCss, isEditMode ) );


				HnTableRowText dbTypeRowWithSelect = new HnTableRowText( hnPublisher, "DatabaseType",		newContentCss, isEditMode );
				if(isEditMode==true)
				{
					// In edit mode, double-clicking the field shows the pick list for this row's
					// id, and leaving the field hides it.
					dbTypeRowWithSelect.ValueTextBox.Attributes["ondblclick"] = string.Format("dbTypeSelectShow('{0}');",dbTypeRowWithSelect.BaseId);
					dbTypeRowWithSelect.ValueTextBox.Attributes["onblur"] = string.Format("dbTypeSelectHide();");
					dbTypeRowWithSelect.ValueTextBox.ToolTip = "Double click on the field to display/hide the selection list.";
				}
				newContentTable.Rows.Add( dbTypeRowWithSelect );


				newContentTable.Rows.Add( new HnTableRowText( hnPublisher, "ClassName",		newContentCss, isEditMode ) );
				newContentTable.Rows.Add( new HnTableRowText( hnPublisher, "AssemblyFile",	newContentCss, isEditMode ) );
				newContentTable.Rows.Add( new HnTableGridCols( newContentCss, true ) );
				newContentPanel.Controls.Add( newContentTable );


				Model.PublishingServer.Publishers.HNConstructionRules hnConstructionRulesElement;
				// A publisher with no ConstructionRules receives a default element with six rule
				// children, added to the model while the page renders, because the rules panel
				// indexes each rule collection at [0].
				if( hnPublisher.AllConstructionRulesElements.Length == 0 )
				{
                    hnConstructionRulesElement = new Model.PublishingServer.Publishers.HNConstructionRules();
                    hnConstructionRulesElement.Add(new Model.PublishingServer.Publishers.HNNativeResource());
                    hnConstructionRulesElement.Add(new Model.PublishingServer.Publishers.HNNativeStartfile());
                    hnConstructionRulesElement.Add(new Model.PublishingServer.Publishers.HNTransformedResource());
                    hnConstructionRulesElement.Add(new Model.PublishingServer.Publishers.HNTransformedLinkInternal());
                    hnConstructionRulesElement.Add(new Model.PublishingServer.Publishers.HNTransformedLinkExternal());
                    hnConstructionRulesElement.Add(new Model.PublishingServer.Publishers.HNTransformedPopup());

                    hnPublisher.Add(hnConstructionRulesElement);
				}
				else
				{
					// Only the first ConstructionRules element is displayed.
					hnConstructionRulesElement = hnPublisher.AllConstructionRulesElements[0];
				}


				newContentPanel.Controls.Add( createConstructionRulesPanel( hnConstructionRulesElement ) );
			}
			newSection.Controls.Add( newContentPanel );



			// complete section
			return newSection;
		}


		/// <summary>
		/// Shows the default link handler, one row per rule type, the external link panels, and
		/// then the popup and png rows.
		/// </summary>
		HnSectionPanel createConstructionRulesPanel( Model.PublishingServer.Publishers.HNConstructionRules hnConstructionRules )
		{		
			string baseId = hnConstructionRules.Id;

			HnCss newSectionCss			= new HnCss( HnIndents.Indent2, HnStyles.PublishingServerConstructionRulesHeader );
			HnSectionPanel newSection	= new HnSectionPanel( baseId, newSectionCss );


			// Header part
			HnCss newHeaderCss		= newSectionCss;
			HnTable newHeaderTable	= new HnTable( newHeaderCss );
			{
				newHeaderTable.Rows.Add( new HnTableGridCols( newHeaderCss, false ) );

				HnTableRowHeader newHeaderRow = new HnTableRowHeader( baseId, newHeaderCss, "ConstructionRules", isEditMode, "" );			
				newHeaderRow.CreateTwistie();
				newHeaderTable.Rows.Add( newHeaderRow );

				newHeaderTable.Rows.Add( new HnTableGridCols( newHeaderCss, false ) );
			}
			newSection.Controls.Add( newHeaderTable );


			// Content part
			HnCss newContentCss			= new HnCss( HnIndents.Indent3, HnStyles.PublishingServerConstructionRulesContent );
			HnPanelPanel newContentPanel= new HnPanelPanel( baseId, newContentCss );
			{
				HnTable newContentTable	= new HnTable( newContentCss );
				newContentTable.Rows.Add( new HnTableGridCols( newContentCss, true ) );
				newContentTable.Rows.Add( new HnTableRowText( hnConstructionRules, "DefaultLinkHandler",			newContentCss, "DefaultLinkHandler", isEditMode ) );
				newContentTable.Rows.Add( new HnTableRowSeparator( newContentCss ) );
				// Each rule collection must hold at least one element, or indexing [0] throws.
				newContentTable.Rows.Add( new HnTableRowText( hnConstructionRules.AllNativeResourceElements[ 0 ],			"Rule", newContentCss, "NativeResource", isEditMode ) );
				newContentTable.Rows.Add( new HnTableRowText( hnConstructionRules.AllNativeStartfileElements[ 0 ],			"Rule", newContentCss, "NativeStartfile", isEditMode ) );
				newContentTable.Rows.Add( new HnTableRowText( hnConstructionRules.AllTransformedResourceElements[ 0 ],		"Rule", newContentCss, "TransformedResource", isEditMode ) );
				newContentTable.Rows.Add( new HnTableRowText( hnConstructionRules.AllTransformedLinkInternalElements[ 0 ],	"Rule", newContentCss, "TransformedLinkInternal", isEditMode ) );

				Model.PublishingServer.Publishers.HNTransformedLinkExternal hnTransformedLinkExternal = hnConstructionRules.AllTransformedLinkExternalElements[ 0 ];
				Model.PublishingServer.Publishers.HNLink[] hnLinks = hnTransformedLinkExternal.AllLinks;
				// The New Link menu passes this row's BaseId as its source, and onMenuItemClick
				// looks up that id to find the element that receives the link.
				HnTableRowText tleRow = new HnTableRowText( hnTransformedLinkExternal, "DefaultRule",	newContentCss, "TransformedLinkExternal", isEditMode );
				tleRow.CreateMenu( transformedLinkExternalMenu.GetMenuShowReference( tleRow.BaseId, new string[] { "New Link" } ),
								   transformedLinkExternalMenu.GetMenuHideReference() );
				newContentTable.Rows.Add( tleRow );
				
				newContentPanel.Controls.Add( newContentTable );

				// add link panels
				PlaceHolder dynamicLinksPlaceHolder = new PlaceHolder();
				// The "_LinkPH" suffix must match the FindControl lookup in the New Link handler,
				// which appends new link panels here.
				dynamicLinksPlaceHolder.ID = hnTransformedLinkExternal.Id + "_LinkPH";
				for( int i=0, iMax=hnLinks.Length; i<iMax; i++ )
					dynamicLinksPlaceHolder.Controls.Add( createLinkPanel( hnLinks[i] ) );
				newContentPanel.Controls.Add( dynamicLinksPlaceHolder );

				// A second table placed after the link placeholder keeps the popup and png rows
				// below the links.
				newContentTable = new HnTable( newContentCss );
				newContentTable.Rows.Add( new HnTableGridCols( newContentCss, true ) );
				newContentTable.Rows.Add( new HnTableRowText( hnConstructionRules.AllTransformedPopupElements[ 0 ],		"Url", newContentCss, "TransformedPopup", isEditMode ) );
				// A missing TransformedPng element is added to the model before its [0] access.
				if( hnConstructionRules.AllTransformedPngElements.Length == 0 )
					hnConstructionRules.AddChild( new Model.PublishingServer.Publishers.HNTransformedPng() );	//#Backward-compatibility 3.2.5a
				newContentTable.Rows.Add( new HnTableRowText( hnConstructionRules.AllTransformedPngElements[ 0 ],		"Url", newContentCss, "TransformedPng", isEditMode ) );
				newContentTable.Rows.Add( new HnTableGridCols( newContentCss, true ) );
				newContentPanel.Controls.Add( newContentTable );
			}
			newSection.Controls.Add( newContentPanel );


			// complete section
			return newSection;
		}


		/// <summary>
		/// Builds one link section; its header caption is the link Type, which RemoteUpdate
		/// refreshes.
		/// </summary>
		HnSectionPanel createLinkPanel( Model.PublishingServer.Publishers.HNLink hnLink )
		{		
			string baseId = hnLink.Id;
			// Header part
			HnCss newSectionCss			= new HnCss( HnIndents.Indent3, HnStyles.PublishingServerLinkHeader );
			HnSectionPanel newSection	= new HnSectionPanel( baseId, newSectionCss );

			HnCss newHeaderCss		= newSectionCss;
			HnTable newHeaderTable	= new HnTable( newHeaderCss );
			{
				newHeaderTable.Rows.Add( new HnTableGridCols( newHeaderCss, false ) );

				// Header caption is hnLink.Type, the value RemoteUpdate returns when Type changes.
				HnTableRowHeader newHeaderRow = new HnTableRowHeader( baseId, newHeaderCss, "Link", isEditMode, hnLink.Type );			
				newHeaderRow.CreateTwistie();
				newHeaderRow.CreateMenu( transformedLinkExternalLinkMenu.GetMenuShowReference( baseId, new string[] { "Remove" } ),
					transformedLinkExternalLinkMenu.GetMenuHideReference() );
				newHeaderTable.Rows.Add( newHeaderRow );

				newHeaderTable.Rows.Add( new HnTableGridCols( newHeaderCss, false ) );
			}
			newSection.Controls.Add( newHeaderTable );


			// Content part
			HnCss newContentCss			= new HnCss( HnIndents.Indent4, HnStyles.PublishingServerLinkContent );
			HnPanelPanel newContentPanel= new HnPanelPanel( baseId, newContentCss );
			{
				HnTable newContentTable	= new HnTable( newContentCss );
				newContentTable.Rows.Add( new HnTableGridCols( newContentCss, true ) );
				newContentTable.Rows.Add( new HnTableRowText( hnLink, "Type",			newContentCss, isEditMode ) );
				newContentTable.Rows.Add( new HnTableRowText( hnLink, "Rule",			newContentCss, isEditMode ) );
				newContentTable.Rows.Add( new HnTableRowText( hnLink, "Connection",			newContentCss, isEditMode ) );
				newContentTable.Rows.Add( new HnTableRowText( hnLink, "SearchCondition",	newContentCss, isEditMode ) );
				newContentTable.Rows.Add( new HnTableGridCols( newContentCss, true ) );
				newContentPanel.Controls.Add( newContentTable );
			}
			newSection.Controls.Add( newContentPanel );

			// complete section
			return newSection;
		}

		#endregion


		#region Publisher menus manipulation

		/// <summary>
		/// Recomputes each publisher's menu options after a reorder, copy, paste or remove, using
		/// the same position rules as Page_Load; a publisher whose header row is not found is
		/// skipped.
		/// </summary>
		private void updatePublisherMenus()
		{
			StringCollection menuOptions = new StringCollection();
			string menuHideRef = publisherMenu.GetMenuHideReference();

			HnTableRow publisherRow;

			Model.PublishingServer.Publishers.HNPublisher[] hnPublishers = rootElement.AllPublisherElements;
			for( int i=0, iMax=hnPublishers.Length; i<iMax; i++ )
			{
				// Header rows are located by an id derived from the publisher's Id.
				publisherRow = (HnTableRow) FindControl( HnTools.GetTableRowId( hnPublishers[i].Id ) );
				if( publisherRow != null )
				{
					menuOptions.Clear();
					if( 0 < i )
						menuOptions.Add( "Move Up" );
					if( i < iMax-1 )
						menuOptions.Add( "Move Down" );
					menuOptions.Add( "Copy" );
					if( enablePaste )				
						menuOptions.AddRange( new string[] { "Paste Before", "Paste After" } );
					if( iMax > 1 )
						menuOptions.Add( "Remove" );

					string menuShowRef = publisherMenu.GetMenuShowReference( hnPublishers[i].Id, menuOptions );

					publisherRow.UpdateMenuReferences( menuShowRef, menuHideRef );
				}
			}
		}

		#endregion


		#region Event Handling


		/// <summary>
		/// Writes the checkbox state to the element's IsEnabled flag.
		/// </summary>
		private void onEnabledCheckChanged( object sender, EventArgs e )
		{
			if( rootElement == null )
				return;

			string checkId =((CheckBox)sender).ID;
			bool isChecked = ((CheckBox)sender).Checked;			
		
			// The checkbox ID encodes the id of the element it controls.
			string baseId = HnTools.ExtractEnableCheckBoxBaseId( checkId );

			Model.HNElement hnElement = (Model.HNElement) rootElement.SearchNode( baseId );

			hnElement.IsEnabled = isChecked;

			// Sends the configuration's modified state to client script.
			HnTools.RegisterConfigurationChangeScript( this, configuration.IsModified );
		}


		/// <summary>
		/// Applies a menu action to the model and then, only if the model call succeeds, to the
		/// control tree, so section order keeps following model order.
		/// </summary>
		private void onMenuItemClick( object sender, HnMenuItemClickEventInfo info )
		{
			if( rootElement == null )
				return;

			// The local variable is looked up by id and shadows the field.
			SmartNavControl snControl = (SmartNavControl) FindControl( "snControl" );
			// SourceId is the id that was passed to GetMenuShowReference for the clicked row.
			HnTools.IdParts attributeId = HnTools.ExtractAttributeIds( info.SourceId );

			HNNode nodeToProcess;
			HNElement parent;
			Control section;
			Control panel;
			int indexOfSection;

			switch( info.MenuItem )
			{
				case "New Link":
				
					Model.PublishingServer.Publishers.HNTransformedLinkExternal hnTransformedLinkExternal = 
						(Model.PublishingServer.Publishers.HNTransformedLinkExternal) rootElement.SearchNode( attributeId.BaseId );

					Model.PublishingServer.Publishers.HNLink newLink = new Model.PublishingServer.Publishers.HNLink();

					// The panel is added and expanded only when AddChild accepts the new link.
					if( hnTransformedLinkExternal.AddChild( newLink ) )
					{			
						PlaceHolder dynamicLinksPlaceHolder = (PlaceHolder) FindControl( hnTransformedLinkExternal.Id + "_LinkPH" );

						// add panel
						dynamicLinksPlaceHolder.Controls.Add( createLinkPanel( newLink ) );

						// The new link opens expanded, with focus on its Type field.
						snControl.AppendExpandedSection( newLink.Id );
						snControl.SetInitialFocus( HnTools.CreateAttributeId( newLink.Id, "Type" ) );
					}
					break;


				case "Move Up":

					nodeToProcess	= rootElement.SearchNode( attributeId.BaseId );
					parent			= nodeToProcess.ParentNode;

					// Example: a section at index 3 is removed and reinserted at index 2, directly
					// before its previous sibling.
					if( parent.MoveChildUp( nodeToProcess.Id, true, true ) )
					{
						// move panel
						section			= FindControl( HnTools.GetSectionId( nodeToProcess.Id ) );
						panel			= section.Parent;
						// The index is taken before removal; the slot one earlier is unaffected by
						// the removal.
						indexOfSection	= panel.Controls.IndexOf( section );
						panel.Controls.Remove( section );
						panel.Controls.AddAt( indexOfSection - 1, section );

						updatePublisherMenus();
					}
					break;


				case "Move Down":

					nodeToProcess	= rootElement.SearchNode( attributeId.BaseId );
					parent			= nodeToProcess.ParentNode;

					if( parent.MoveChildDown( nodeToProcess.Id, true, true ) )
					{
						// move panel
						section			= FindControl( HnTools.GetSectionId( nodeToProcess.Id ) );
						panel			= section.Parent;
						indexOfSection	= panel.Controls.IndexOf( section );						
						panel.Controls.Remove( section );
						// After removal the next sibling shifts into indexOfSection, so
						// AddAt(indexOfSection+1) puts the section after it. For example, with
						// A,B,C, moving A gives B,C and then B,A,C.
						panel.Controls.AddAt( indexOfSection + 1, section );

						updatePublisherMenus();
					}
					break;


				case "Copy":

					// Stores the result of Clone(true) in session rather than the live node.
					Session[ "ClipBoard" ] = rootElement.SearchNode( attributeId.BaseId ).Clone( true );

					// Later menu rebuilds in this request offer the paste items.
					enablePaste = true;
					updatePublisherMenus();

					break;


				case "Paste Before":
				{
					nodeToProcess	= rootElement.SearchNode( attributeId.BaseId );

					// Each paste inserts a new Clone() of the clipboard object loaded in
					// Page_Load.
					Model.PublishingServer.Publishers.HNPublisher newNode = ((Model.PublishingServer.Publishers.HNPublisher)copiedNode).Clone();

					if( rootElement.InsertChild( rootElement.IndexOf( nodeToProcess ), newNode ) )
					{
						// move panel
						section		= FindControl( HnTools.GetSectionId( nodeToProcess.Id ) );
						panel		= section.Parent;
						// The new section goes at the target's current index, which places it
						// before the target. Its empty menu references are filled by
						// updatePublisherMenus.
						panel.Controls.AddAt( panel.Controls.IndexOf( section ), createPublisherPanel( newNode, "", "" ) );

						updatePublisherMenus();

						snControl.AppendExpandedSection( newNode.Id );
					}
					break;
				}


				case "Paste After":
				{
					nodeToProcess	= rootElement.SearchNode( attributeId.BaseId );

					Model.PublishingServer.Publishers.HNPublisher newNode = ((Model.PublishingServer.Publishers.HNPublisher)copiedNode).Clone();

					bool success;
					// When the target is the last child, AddChild appends; otherwise InsertChild
					// places the node at the target's index plus 1.
					if( rootElement.IndexOf( nodeToProcess ) == rootElement.AllChildren.Length-1 )
						success = rootElement.AddChild( newNode );
					else
						success = rootElement.InsertChild( rootElement.IndexOf( nodeToProcess ) + 1 , newNode );

					if( success )
					{
						// move panel
						section		= FindControl( HnTools.GetSectionId( nodeToProcess.Id ) );
						panel		= section.Parent;

						// The control tree follows the same rule: insert after the section, or
						// append when the section is last.
						if( panel.Controls.IndexOf( section ) < panel.Controls.Count - 1 )			
							panel.Controls.AddAt( panel.Controls.IndexOf( section ) + 1, createPublisherPanel( newNode, "", "" ) );						
						else						
							panel.Controls.Add( createPublisherPanel( newNode, "", "" ) );

						updatePublisherMenus();

						snControl.AppendExpandedSection( newNode.Id );
					}
					break;
				}


				case "Remove":

					nodeToProcess	= rootElement.SearchNode( attributeId.BaseId );
					parent			= nodeToProcess.ParentNode;

					// Publisher menus are rebuilt only when a Publisher is removed; removing a
					// link leaves them unchanged.
					if( parent.RemoveChild( nodeToProcess ) )
					{
						section = FindControl( HnTools.GetSectionId( nodeToProcess.Id ) );
						panel	= section.Parent;
						panel.Controls.Remove( section );						

						if( nodeToProcess.TagName == "Publisher" )
							updatePublisherMenus();

						// Drops the removed section from the list of expanded sections.
						snControl.RemoveExpandedSection( nodeToProcess.Id );
					}
					break;

			}

			// Runs after every menu action, whether or not the action succeeded.
			HnTools.RegisterConfigurationChangeScript( this, configuration.IsModified );
		}

		#endregion


		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent is empty; base.OnInit performs the standard initialization.
		/// </summary>
		protected override void OnInit( EventArgs e )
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
