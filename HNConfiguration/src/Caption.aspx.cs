/*
 * Renders a caption for one configuration tree node, with an enable checkbox and, in edit mode, a
 * drop-down menu for adding or sorting that node's children. Page_Load looks up the node from the
 * nodeId query value in the HNConfigAdmin held in Session["AdminConfig"]. It stores the node in
 * fields that both event handlers read later in the same request. Changing the checkbox sets the
 * node's IsEnabled flag, while a menu click either reorders the node's children by name or builds
 * a new child with its default sub-elements. Both handlers respond by registering client scripts
 * that request a refresh and pass on the configuration's modified state.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using DalleMex.AdminManager;
using DalleMex.AdminManager.WebControls;
using HNConfiguration.Model;
using HNConfiguration.Model.DmsServer.FilesystemConnector;
using HNConfiguration.Model.PublishingServer;
using HNConfiguration.Model.PublishingServer.Converters;
using HNConfiguration.Model.PublishingServer.Databases;
using HNConfiguration.Model.PublishingServer.KnowledgeTransformation;
using HNConfiguration.Model.PublishingServer.Publishers;
using HNConfiguration.Model.PublishingServer.Transformers;
using HNConfiguration.Controls;

namespace HNConfiguration
{
	/// <summary>
	/// Summary description for Caption.
	/// </summary>
	public class Caption : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{
		protected SmartNavControl snControl;
		protected HtmlInputHidden jsNodeId;
		protected PlaceHolder menuPlaceHolder;
		protected Label captionLabel;
		protected PlaceHolder menuButtonPlaceHolder;
		protected CheckBox isEnabledCheckBox;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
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
		/// <summary>
		/// Shared session configuration, assigned in Page_Load; the handlers read its IsModified
		/// state after changing the model.
		/// </summary>
		HNConfigAdmin configuration = null;
		/// <summary>
		/// Stays null when nodeId matches no node, and both event handlers return early in that
		/// case.
		/// </summary>
		HNElement hnElement = null;
		bool isEditMode;
		/// <summary>
		/// Created only in edit mode for the six container XPaths in Page_Load; otherwise it stays
		/// null and no menu button is rendered.
		/// </summary>
		HnMenu menu = null;
		protected void Page_Load (object sender, System.EventArgs e)
		{
			string captionText = Request.QueryString["text"];
			// An empty or missing caption becomes a non-breaking space; any other text is
			// HTML-encoded because it comes straight from the query string.
			captionLabel.Text = (captionText == null || captionText == "") ? "&nbsp;" : HttpUtility.HtmlEncode(captionText);
			
			string nodeId = Request.QueryString["nodeId"];
			this.configuration = (HNConfigAdmin)Session["AdminConfig"];
			HNNode n = configuration.GetNode(nodeId);
			// With no node there is nothing to enable or extend, so the checkbox is hidden and the
			// method returns before edit mode is read or any menu is built.
			if(n == null)
			{
				isEnabledCheckBox.Visible = false;
				return;
			}
			else
			{
				this.hnElement = (HNElement)n;
			}
			
			//
			// Admin Mode
			//
			this.isEditMode = (bool)Session["IsEditMode"];
			// The box is seeded from the model only on the first load; on postback the posted
			// state is kept, so onEnabledCheckChanged sees the user's choice rather than the
			// stored value.
			if(IsPostBack == false)
			{
				isEnabledCheckBox.Checked = this.hnElement.IsEnabled;
			}
			// An enabled node can be switched off only when its parent allows removing that child
			// by XPath, while a disabled node can always be switched back on. For example,
			// IsEnabled true with AllowRemoveChildren false gives a checked, greyed-out box.
			isEnabledCheckBox.Enabled = this.hnElement.IsEnabled == false || this.hnElement.ParentNode.AllowRemoveChildren(this.hnElement.XPath);
			
			// This also runs on postbacks, so the menu and its click handler are in place again
			// before ASP.NET raises postback events; onMenuItemClick depends on that.
			if(this.isEditMode)
			{
				string menuShowRef = "";
				// The item labels built here must match the strings tested in onMenuItemClick.
				switch(this.hnElement.XPath)
				{
					case "/DallemexConfiguration/DmsServer/FilesystemConnector":
						this.menu = new HnMenu("menu", "New WatchFolder");
						menuShowRef = menu.GetMenuShowReference(this.hnElement.Id, "New WatchFolder");
						break;
						
					case "/DallemexConfiguration/PublishingServer/KnowledgeTransformation":
						this.menu = new HnMenu("menu", "New Failover");
						menuShowRef = menu.GetMenuShowReference(this.hnElement.Id, "New Failover");
						break;
					
					case "/DallemexConfiguration/PublishingServer/Converters":
						this.menu = new HnMenu("menu", "New Select");
						menuShowRef = menu.GetMenuShowReference(this.hnElement.Id, "New Select");
						break;
						
					case "/DallemexConfiguration/PublishingServer/Publishers":
						// Sorting is offered only when there are at least two publishers; the
						// transformer and database cases below apply the same rule.
						if(((HNPublishers)this.hnElement).AllPublisherElements.Length > 1)
						{
							this.menu = new HnMenu("menu", new string[]{"New Publisher", "Sort Publishers"});
							menuShowRef = menu.GetMenuShowReference(this.hnElement.Id, new string[]{"New Publisher", "Sort Publishers"});
						}
						else
						{
							this.menu = new HnMenu("menu", "New Publisher");
							menuShowRef = menu.GetMenuShowReference(this.hnElement.Id, "New Publisher");
						}
						break;
					
					case "/DallemexConfiguration/PublishingServer/Transformers":
						if(((HNTransformers)this.hnElement).AllTransformerElements.Length > 1)
						{
							this.menu = new HnMenu("menu", new string[]{"New Transformer", "Sort Transformers"});
							menuShowRef = menu.GetMenuShowReference(this.hnElement.Id, new string[]{"New Transformer", "Sort Transformers"});
						}
						else
						{
							this.menu = new HnMenu("menu", "New Transformer");
							menuShowRef = menu.GetMenuShowReference(this.hnElement.Id, "New Transformer");
						}
						break;
						
					case "/DallemexConfiguration/PublishingServer/Databases":
						if(((HNDatabases)this.hnElement).AllDatabaseElements.Length > 1)
						{
							this.menu = new HnMenu("menu", new string[]{"New Database", "Sort Databases"});
							menuShowRef = menu.GetMenuShowReference(this.hnElement.Id, new string[]{"New Database", "Sort Databases"});
						}
						else
						{
							this.menu = new HnMenu("menu", "New Database");
							menuShowRef = menu.GetMenuShowReference(this.hnElement.Id, "New Database");
						}
						break;
				}
				
				if(menu != null)
				{
					menu.MenuItemClick += new HnMenuItemClickEventHandler(this.onMenuItemClick);
					this.menuPlaceHolder.Controls.Add(menu);
				
					//
					// Generate Menu Show on Button Click
					//
					HtmlButton button = new HtmlButton();
					// The ID is derived from the node id, so each node's button gets its own id.
					button.ID = this.hnElement.Id + "MenuButton";
					button.Attributes["class"]   = "menu";
					button.Attributes["onclick"] = menuShowRef;
					// The onclick script shows the menu, and losing focus hides it again.
					button.Attributes["onblur"]  = this.menu.GetMenuHideReference();
					HtmlImage img = new HtmlImage();
					img.Border = 0;
					// ApplicationPath is trimmed of a trailing slash before joining: a root
					// application "/" gives "/images/L1MenuIcon.png", and "/admin" gives
					// "/admin/images/L1MenuIcon.png".
					img.Src = string.Format("{0}/images/L1MenuIcon.png", Request.ApplicationPath.TrimEnd('/'));
					button.Controls.Add(img);
					this.menuButtonPlaceHolder.Controls.Add(button);
				}
			}
		}
		
		protected void onEnabledCheckChanged (object sender, System.EventArgs e)
		{
			if(this.hnElement == null)
			{
				return;
			}
			
			// The posted state goes straight into the model; the only limit on switching off is
			// the Enabled state set in Page_Load.
			this.hnElement.IsEnabled = ((CheckBox)sender).Checked;
			
			//
			// Client Postback for navigator
			//
			StringBuilder sb;
			
			sb = new StringBuilder();
			sb.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
			sb.Append("postbackNavigation();"							     ).Append(Environment.NewLine);
			sb.Append("</script>"											 ).Append(Environment.NewLine);
			// Registered under key "pbc", the same key the menu handler uses for its refresh
			// script.
			Page.RegisterClientScriptBlock("pbc", sb.ToString());
			
			//
			// Inform to header.
			//
			sb = new StringBuilder();
			sb.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
			// bool.ToString gives "True" or "False", which is lower-cased into a JavaScript
			// literal, e.g. updateHeader(true);.
			sb.Append("updateHeader(").Append(this.configuration.IsModified.ToString().ToLower()).Append(");").Append(Environment.NewLine);
			sb.Append("</script>"											  ).Append(Environment.NewLine);
			// This is a startup script, so ASP.NET emits it at the end of the form rather than
			// with the client script blocks.
			RegisterStartupScript("uh", sb.ToString());
		}
		
		void onMenuItemClick (object sender, HnMenuItemClickEventInfo info)
		{
			if(this.hnElement == null)
			{
				return;
			}
			
			HNElement node = null;
			string refId = "";
			bool isOk = true;
			bool updated = false;
			
			// Sort labels are handled first. Any other label falls through to the creation switch
			// below, which picks the child type from the node's XPath, not from the label.
			switch(info.MenuItem)
			{
				//
				// Click 'Sort Publishers' on Publishers node
				//
				case "Sort Publishers":
					HNPublishers publishersNode = (HNPublishers)this.hnElement;
					HNConfiguration.Model.PublishingServer.Publishers.HNPublisher[] publishers = publishersNode.AllPublisherElements;
					SortedList sortedList = new SortedList();
					for(int i = 0; i < publishers.Length; i++)
					{
						HNConfiguration.Model.PublishingServer.Publishers.HNPublisher publisher = publishers[i];
						// Keys are "Name<Id>", so publishers with the same name still get distinct
						// keys and order by name and then by id, e.g. "Web<7>" before "Zip<3>".
						// SortedList.Add throws on a repeated key.
						sortedList.Add(String.Format("{0}<{1}>", publisher.Name, publisher.Id), publisher);
					}
					//
					// Reorganize
					//
					for(int i = 0, iLen = sortedList.Count; i < iLen; i++)
					{
						HNConfiguration.Model.PublishingServer.Publishers.HNPublisher publisher = (HNConfiguration.Model.PublishingServer.Publishers.HNPublisher)sortedList.GetByIndex(i);
						// In sorted order, each publisher is removed and put back, the first at
						// index 0 and every later one appended. Trace for C,A,B: A to front gives
						// A,C,B; B re-appended gives A,C,B; C re-appended gives A,B,C.
						publishersNode.Remove(publisher);
						if(i == 0)
						{
							publishersNode.Insert(i, publisher);
						}
						else
						{
							publishersNode.Add(publisher);
						}
					}
					// This is set even when the order did not change, so the client is always told
					// to refresh.
					updated = true;
					break;
					
				//
				// Click 'Sort Transformers' on Transformers node
				//
				case "Sort Transformers":
					HNTransformers transformersNode = (HNTransformers)this.hnElement;
					HNConfiguration.Model.PublishingServer.Transformers.HNTransformer[] transformers = transformersNode.AllTransformerElements;
					sortedList = new SortedList();
					for(int i = 0; i < transformers.Length; i++)
					{
						HNConfiguration.Model.PublishingServer.Transformers.HNTransformer transformer = transformers[i];
						// This uses the same Name<Id> key and remove-and-reinsert pattern as the
						// publisher sort above.
						sortedList.Add(String.Format("{0}<{1}>", transformer.Name, transformer.Id), transformer);
					}
					//
					// Reorganize
					//
					for(int i = 0, iLen = sortedList.Count; i < iLen; i++)
					{
						HNConfiguration.Model.PublishingServer.Transformers.HNTransformer transformer = (HNConfiguration.Model.PublishingServer.Transformers.HNTransformer)sortedList.GetByIndex(i);
						transformersNode.Remove(transformer);
						if(i == 0)
						{
							transformersNode.Insert(i, transformer);
						}
						else
						{
							transformersNode.Add(transformer);
						}
					}
					updated = true;
					break;
				
				//
				// Click 'Sort Databases' on Databases node
				//
				case "Sort Databases":
					HNDatabases databasesNode = (HNDatabases)this.hnElement;
					HNConfiguration.Model.PublishingServer.Databases.HNDatabase[] databases = databasesNode.AllDatabaseElements;
					sortedList = new SortedList();
					for(int i = 0; i < databases.Length; i++)
					{
						HNConfiguration.Model.PublishingServer.Databases.HNDatabase database = databases[i];
						// Database keys put Type right after Name, e.g. "MainSql<5>" for Name
						// "Main" and Type "Sql", so equal names order by type and then by id.
						sortedList.Add(String.Format("{0}{1}<{2}>", database.Name, database.Type, database.Id), database);
					}
					//
					// Reorganize
					//
					for(int i = 0, iLen = sortedList.Count; i < iLen; i++)
					{
						HNConfiguration.Model.PublishingServer.Databases.HNDatabase database = (HNConfiguration.Model.PublishingServer.Databases.HNDatabase)sortedList.GetByIndex(i);
						databasesNode.Remove(database);
						if(i == 0)
						{
							databasesNode.Insert(i, database);
						}
						else
						{
							databasesNode.Add(database);
						}
					}
					updated = true;
					break;
			}
			
			if(updated)
			{
				StringBuilder sb;
			
				sb = new StringBuilder();
				sb.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
				// refId is still empty on this sort path, so the emitted call is
				// postbackContents('').
				sb.Append("postbackContents('")										.Append(refId).Append("');").Append(Environment.NewLine);
				sb.Append("</script>"											  ).Append(Environment.NewLine);
				Page.RegisterClientScriptBlock("pbc", sb.ToString());

				HnTools.RegisterConfigurationChangeScript(Page, this.configuration.IsModified);
				// Returning here stops the sort path from also creating a new child below.
				return;
			}
			
			switch(this.hnElement.XPath)
			{
				case "/DallemexConfiguration/DmsServer/FilesystemConnector":
					node = new HNWatchFolder();
					// refId starts with the new node's id; the richer cases append child ids after
					// semicolons.
					refId = node.Id;
					break;
					
				case "/DallemexConfiguration/PublishingServer/KnowledgeTransformation":
					node = new HNFailover();
					refId = node.Id;
					break;
					
				case "/DallemexConfiguration/PublishingServer/Converters":
					node = new HNSelectContentType();
					refId = node.Id;
					//
					HNConfiguration.Model.PublishingServer.Converters.HNCase insCase = new HNConfiguration.Model.PublishingServer.Converters.HNCase();
					// For a new select, refId lists the node, its case and its six outputs in
					// order, e.g. "s;c;o1;o2;o3;o4;o5;o6".
					refId += ";" + insCase.Id;
					// isOk &= collects each AddChild result, and a single false stops the new node
					// from being attached further down.
					isOk &= node.AddChild(insCase);
					//
					HNConfiguration.Model.PublishingServer.Converters.HNOutput insOutput = new HNConfiguration.Model.PublishingServer.Converters.HNOutput();
					insOutput.Format = "Source";				
					refId += ";" + insOutput.Id;
					// Each output gets one conversion step before it is attached to the select.
					insOutput.AddChild(new HNConfiguration.Model.PublishingServer.Converters.HNConversionStep());
					isOk &= node.AddChild(insOutput);
					//
					insOutput = new HNConfiguration.Model.PublishingServer.Converters.HNOutput();
					insOutput.Format = "Native";				
					refId += ";" + insOutput.Id;
					insOutput.AddChild(new HNConfiguration.Model.PublishingServer.Converters.HNConversionStep());
					isOk &= node.AddChild(insOutput);
					//
					insOutput = new HNConfiguration.Model.PublishingServer.Converters.HNOutput();
					insOutput.Format = "Pdf";				
					refId += ";" + insOutput.Id;
					insOutput.AddChild(new HNConfiguration.Model.PublishingServer.Converters.HNConversionStep());
					isOk &= node.AddChild(insOutput);
					//
					insOutput = new HNConfiguration.Model.PublishingServer.Converters.HNOutput();
					insOutput.Format = "Flash";				
					refId += ";" + insOutput.Id;
					insOutput.AddChild(new HNConfiguration.Model.PublishingServer.Converters.HNConversionStep());
					isOk &= node.AddChild(insOutput);
					//
					insOutput = new HNConfiguration.Model.PublishingServer.Converters.HNOutput();
					insOutput.Format = "Audio";				
					refId += ";" + insOutput.Id;
					insOutput.AddChild(new HNConfiguration.Model.PublishingServer.Converters.HNConversionStep());
					isOk &= node.AddChild(insOutput);
					//
					insOutput = new HNConfiguration.Model.PublishingServer.Converters.HNOutput();
					insOutput.Format = "Transformed";				
					refId += ";" + insOutput.Id;
					insOutput.AddChild(new HNConfiguration.Model.PublishingServer.Converters.HNConversionStep());
					isOk &= node.AddChild(insOutput);
					//
					break;
					
				case "/DallemexConfiguration/PublishingServer/Publishers":
					node = new HNConfiguration.Model.PublishingServer.Publishers.HNPublisher();
					refId = node.Id;
					//
					HNConstructionRules cons_rules = new HNConstructionRules();
					// Only the construction rules element's id joins refId; its six resource and
					// link children are added without appearing there.
					refId += ";" + cons_rules.Id;
					isOk &= cons_rules.AddChild(new HNNativeResource());
					isOk &= cons_rules.AddChild(new HNNativeStartfile());
					isOk &= cons_rules.AddChild(new HNTransformedResource());
					isOk &= cons_rules.AddChild(new HNTransformedLinkInternal());
					isOk &= cons_rules.AddChild(new HNTransformedLinkExternal());
					isOk &= cons_rules.AddChild(new HNTransformedPopup());
					
					isOk &= node.AddChild(cons_rules);
					break;
					
				case "/DallemexConfiguration/PublishingServer/Transformers":
					node = new HNConfiguration.Model.PublishingServer.Transformers.HNTransformer();
					refId = node.Id;
					//
					HNPublishUsing ins_pu = new HNPublishUsing();
					refId += ";" + ins_pu.Id;
					isOk &= node.AddChild(ins_pu);
					break;
					
				case "/DallemexConfiguration/PublishingServer/Databases":
					node = new HNConfiguration.Model.PublishingServer.Databases.HNDatabase();
					refId = node.Id;
					break;
			}
			
			// Because of the short-circuit, if any default child failed to attach, this element's
			// AddChild is never called and updated stays false.
			if(isOk && this.hnElement.AddChild(node))
			{
				updated = true;
			}
			
			// The contents refresh only after a successful add, carrying the ids of the new node
			// and its listed children.
			if(updated)
			{
				StringBuilder sb;
			
				sb = new StringBuilder();
				sb.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
				sb.Append("postbackContents('")										.Append(refId).Append("');").Append(Environment.NewLine);
				sb.Append("</script>"											  ).Append(Environment.NewLine);
				Page.RegisterClientScriptBlock("pbc", sb.ToString());
			}
			
			// This is reached whether or not anything was added, and it passes the current
			// IsModified state.
			HnTools.RegisterConfigurationChangeScript(Page, this.configuration.IsModified);
		}
	}
}
