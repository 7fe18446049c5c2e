/*
 * Shows an editing form for one configuration element, named in the query string, taken from the
 * admin configuration held in session and cast to HNSmtp. Page_Load first passes remote scripting
 * calls to RemoteUpdate. Otherwise it builds a server row and four collapsible sections (approval,
 * production, broken link, publication error), creating any missing child element first. Text
 * edits come back through RemoteUpdate, which writes one attribute, while enable check boxes post
 * back to onEnabledCheckChanged. Both paths change the same session configuration instance.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using HNConfiguration.Controls;
using HNConfiguration.Model;
using HNConfiguration.Model.PublishingServer;
using Smtp = HNConfiguration.Model.PublishingServer.Smtp;

namespace HNConfiguration.PublishingServer
{
	public class SmtpForm : DalleMex.AdminManager.WebControls.Page
	{
		/// <summary>
		/// Reassigned from Session["AdminConfig"] on every request, so edits made here land in the
		/// object shared through the session.
		/// </summary>
		private HNConfigAdmin configuration;
		/// <summary>
		/// Stays null when the query string names no node; onEnabledCheckChanged tests for this
		/// before using it.
		/// </summary>
		private HNSmtp rootElement;
		/// <summary>
		/// Read from Session["IsEditMode"] and passed to every header and text row.
		/// </summary>
		private bool isEditMode;

		protected SmartNavControl snControl;
		protected PlaceHolder contentsPlaceHolder;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		/// <summary>
		/// Reached from client script through the dispatch at the top of Page_Load, so no page
		/// controls exist while it runs. nodeId holds an element id plus an attribute extension;
		/// ExtractAttributeIds splits them. A node that is not an HNElement gives an empty reply.
		/// </summary>
		[AMS.Web.RemoteMethod()]
		public string RemoteUpdate( string nodeId, string nodeValue )
		{
			// Retreive current configuration element.
			configuration = (HNConfigAdmin)Session["AdminConfig"];	
			HnTools.IdParts idParts = HnTools.ExtractAttributeIds( nodeId );
			HNNode node = configuration.SearchNode( idParts.BaseId );
			if ( !( node is HNElement ) )
				return "";
			HNElement element = (HNElement)node;
			element.Attributes[idParts.Extension].Value = nodeValue;

			// return "changed" or "unchanged"
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			// Reports the modified flag of the whole configuration, not of this attribute, so an
			// earlier edit elsewhere still gives "changed".
			builder.Append( configuration.IsModified ? "changed" : "unchanged" );
			return builder.ToString();
		}
	
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Invoke Remote Scripting methods ( if found ) 
			if ( AMS.Web.RemoteScripting.InvokeMethod( this ) )
				return;

			
			// create the page using the HNSmtp configuration element
			string nodeId = this.Request.QueryString["nodeId"];
			configuration = (HNConfigAdmin) Session["AdminConfig"];
			// A null result leaves the page empty. A node of another type makes the cast throw.
			rootElement = (HNSmtp) configuration.GetNode( nodeId );

			if ( rootElement == null )
				return;
			
			// Unboxing needs Session["IsEditMode"] to be set, or it throws.
			isEditMode = (bool)Session["IsEditMode"];

			// begin building som HTML.
			string elementId;
			HnSectionPanel section;
			HnPanelPanel panel;
			HnTable table;
			HnCss css;
			HnTableRowHeader headerRow;

			css = new HnCss( HnIndents.Level1, HnStyles.Level3 );
			section = new HnSectionPanel( rootElement.Id, css );
			table = new HnTable( css );

			// headers and other rows have same indentation.
			table.Rows.Add( new HnTableGridCols( css, true ));
			table.Rows.Add( new HnTableRowText( 
				rootElement, "Server", css, isEditMode ));
			table.Rows.Add( new HnTableGridCols( css, true ));

			section.Controls.Add( table );
			contentsPlaceHolder.Controls.Add( section );

			// Create Smtp config elements if none exist ( Yes, that bloody easy )
			if ( rootElement.AllApprovalElements.Length == 0)
				rootElement.AddChild( new Smtp.HNApproval() );
			if ( rootElement.AllProductionElements.Length == 0)
				rootElement.AddChild( new Smtp.HNProduction() );
			if ( rootElement.AllBrokenLinkElements.Length == 0)
				rootElement.AddChild( new Smtp.HNBrokenLink() );
			if ( rootElement.AllHNPublicationErrorElements.Length == 0)
				rootElement.AddChild( new Smtp.HNPublicationError() );


			Smtp.HNApproval appr = rootElement.AllApprovalElements[0];
			Smtp.HNProduction prod = rootElement.AllProductionElements[0];
			Smtp.HNBrokenLink brok = rootElement.AllBrokenLinkElements[0];
			Smtp.HNPublicationError publ = rootElement.AllHNPublicationErrorElements[0];


			// Approval configuration
			elementId = appr.Id;
			// Each section follows the same pattern: a header table with a twistie and an enable
			// check box, then an indented panel. The panel is built from the same elementId and
			// holds the attribute text rows.
			css = new HnCss( HnIndents.Level1, HnStyles.Level0 );
			section = new HnSectionPanel( elementId, css );
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, false )); 
			headerRow = new HnTableRowHeader(
				elementId, css, "Approval", isEditMode, "");
			headerRow.CreateTwistie();
			// The form is rebuilt on every load, postbacks included, so this handler is attached
			// again before ASP.NET raises check box change events.
			headerRow.CreateEnabledCheck(
				 appr.IsEnabled,
				new System.EventHandler( onEnabledCheckChanged ));
			table.Rows.Add( headerRow );
			table.Rows.Add( new HnTableGridCols( css, false )); 
			section.Controls.Add( table );

			css = new HnCss( HnIndents.Level2, HnStyles.Level4 );
			panel = new HnPanelPanel( elementId, css );
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, true )); 
			table.Rows.Add( new HnTableRowText( 
				appr, "From", css, isEditMode ));
			table.Rows.Add( new HnTableRowText( 
				appr, "DefinitionFile", css, isEditMode ));
			table.Rows.Add( new HnTableGridCols( css, true ));
			panel.Controls.Add( table );
			section.Controls.Add( panel ); 
			contentsPlaceHolder.Controls.Add( section );


			// Production configuration
			elementId = prod.Id;
			css = new HnCss( HnIndents.Level1, HnStyles.Level0 );
			section = new HnSectionPanel( elementId, css );
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, false )); 
			headerRow = new HnTableRowHeader(
				elementId, css, "Production", isEditMode, "");
			headerRow.CreateTwistie();
			headerRow.CreateEnabledCheck(
				prod.IsEnabled,
				new System.EventHandler( onEnabledCheckChanged ));
			table.Rows.Add( headerRow );
			table.Rows.Add( new HnTableGridCols( css, false )); 
			section.Controls.Add( table );

			css = new HnCss( HnIndents.Level2, HnStyles.Level4 );
			panel = new HnPanelPanel( elementId, css );
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, true )); 
			table.Rows.Add( new HnTableRowText( 
				prod, "From", css, isEditMode ));
			table.Rows.Add( new HnTableRowText( 
				prod, "DefinitionFile", css, isEditMode ));
			table.Rows.Add( new HnTableGridCols( css, true ));
			panel.Controls.Add( table );
			section.Controls.Add( panel ); 
			contentsPlaceHolder.Controls.Add( section );


			// Broken link configuration
			elementId = brok.Id;
			css = new HnCss( HnIndents.Level1, HnStyles.Level0 );
			section = new HnSectionPanel( elementId, css );
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, false )); 
			headerRow = new HnTableRowHeader(
				elementId, css, "BrokenLink", isEditMode, "");
			headerRow.CreateTwistie();
			headerRow.CreateEnabledCheck(
				brok.IsEnabled,
				new System.EventHandler( onEnabledCheckChanged ));
			table.Rows.Add( headerRow );
			table.Rows.Add( new HnTableGridCols( css, false )); 
			section.Controls.Add( table );

			css = new HnCss( HnIndents.Level2, HnStyles.Level4 );
			panel = new HnPanelPanel( elementId, css );
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, true )); 
			table.Rows.Add( new HnTableRowText( 
				brok, "From", css, isEditMode ));
			table.Rows.Add( new HnTableRowText( 
				brok, "DefinitionFile", css, isEditMode ));
			table.Rows.Add( new HnTableGridCols( css, true ));
			panel.Controls.Add( table );
			section.Controls.Add( panel ); 
			contentsPlaceHolder.Controls.Add( section );


			// Publication error configuration
			elementId = publ.Id;
			css = new HnCss( HnIndents.Level1, HnStyles.Level0 );
			section = new HnSectionPanel( elementId, css );
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, false )); 
			headerRow = new HnTableRowHeader(
				elementId, css, "PublicationError", isEditMode, "");
			headerRow.CreateTwistie();
			headerRow.CreateEnabledCheck(
				publ.IsEnabled,
				new System.EventHandler( onEnabledCheckChanged ));
			table.Rows.Add( headerRow );
			table.Rows.Add( new HnTableGridCols( css, false )); 
			section.Controls.Add( table );

			css = new HnCss( HnIndents.Level2, HnStyles.Level4 );
			panel = new HnPanelPanel( elementId, css );
			table = new HnTable( css );
			table.Rows.Add( new HnTableGridCols( css, true )); 
			// Only the publication error section has a "To" row.
			table.Rows.Add( new HnTableRowText( 
				publ, "From", css, isEditMode ));
			table.Rows.Add( new HnTableRowText( 
				publ, "To", css, isEditMode ));
			table.Rows.Add( new HnTableRowText( 
				publ, "DefinitionFile", css, isEditMode ));
			table.Rows.Add( new HnTableGridCols( css, true ));
			panel.Controls.Add( table );
			section.Controls.Add( panel ); 
			contentsPlaceHolder.Controls.Add( section );


			// IsExpanded for top-level sections
			if ( !IsPostBack )
			{
				// This local hides the field of the same name and is found by its control ID.
				SmartNavControl snControl = (SmartNavControl)FindControl( "snControl" );
				snControl.AppendExpandedSection( appr.Id );
				snControl.AppendExpandedSection( prod.Id );
				snControl.AppendExpandedSection( brok.Id );
				snControl.AppendExpandedSection( publ.Id );
			}
		}
		/// <summary>
		/// The check box ID encodes the element id, which ExtractEnableCheckBoxBaseId recovers.
		/// SearchNode then finds that element under rootElement. The handler sets IsEnabled from
		/// the box and registers a script that carries the configuration's modified state.
		/// </summary>
		private void onEnabledCheckChanged( object sender, System.EventArgs e )
		{
			if ( rootElement == null )
				return;
			string checkId = ((CheckBox)sender).ID;
			bool checkState = ((CheckBox)sender).Checked;
			string parentId = HnTools.ExtractEnableCheckBoxBaseId( checkId );
			// The cast assumes the id resolves to an HNElement under rootElement. Each check box
			// here is created for one of the four child elements.
			HNElement parent = (HNElement)rootElement.SearchNode( parentId );
			parent.IsEnabled = checkState;	

			HnTools.RegisterConfigurationChangeScript( this, configuration.IsModified );
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, which keeps the designer's wiring ahead
			// of the base page's init handling.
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
