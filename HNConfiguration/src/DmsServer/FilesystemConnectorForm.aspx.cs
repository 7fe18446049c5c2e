/*
 * Shows and edits the filesystem connector section of the session's configuration, together with
 * each of its watch folders. Page_Load reads the node named by the nodeId query parameter, the
 * edit-mode flag and the session clipboard. It then builds one shared context menu, a panel of
 * connector attributes, and one collapsible panel per watch folder, each with its own list of menu
 * items. Menu clicks change the model first and, only when that succeeds, mirror the change in the
 * control tree and recompute every folder's menu list. RemoteUpdate writes single attribute values
 * and returns extra text so that dependent labels can be refreshed.
 */
namespace HNConfiguration.DmsServer
{
	using System;
	using System.Collections.Specialized;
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
	/// Summary description for FilesystemConnectorForm.
	/// </summary>
	public class FilesystemConnectorForm : DalleMex.AdminManager.WebControls.Page
	{
		#region Declarations

		protected SmartNavControl snControl;
		protected PlaceHolder contentsPlaceHolder;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected DefaultProfile Profile { get {return (DefaultProfile) Context.Profile;} }
		protected  Global ApplicationInstance { get {return (Global) Context.ApplicationInstance;} }

		private HNConfigAdmin configuration;
		private HNFilesystemConnector rootElement;

		private bool isEditMode;
		private object copiedNode;
		private string copiedNodeXPath;
		private bool enablePaste;

		#endregion Declarations

		#region Event Handlers

		/// <summary>
		/// A single menu serves every watch folder panel, and each panel's header points it at its
		/// own folder with its own item list.
		/// </summary>
		private HnMenu watchFolderMenu;

		#endregion
		
		#region Remote Scripting

		[AMS.Web.RemoteMethod()]
		public string RemoteUpdate(string nodeId, string nodeValue)
		{
			// The configuration is read from the session again because a remote call returns from
			// Page_Load before the field is set.
			configuration = (HNConfigAdmin) Session["AdminConfig"];

			HnTools.IdParts parts = HnTools.ExtractAttributeIds(nodeId);
			HNNode node = configuration.SearchNode(parts.BaseId);
			// An id that is not an element gets an empty reply, and nothing is written.
			if (!(node is HNElement)) return "";

			HNElement element = (HNElement) node;
		 	element.Attributes[parts.Extension].Value = nodeValue;

			StringBuilder sb = new StringBuilder();
			sb.Append(configuration.IsModified?"changed":"unchanged");
			// Reply parts are joined by '<>': the modified state comes first, then for
			// BaseDirectory the header info id and the new value, e.g.
			// changed<>headerInfoId<>newDirectory, because the folder header displays that
			// directory.
			if (parts.Extension == "BaseDirectory")
			{
				sb.Append("<>" + HnTools.GetTableRowHeaderInfoId(element.Id));
				sb.Append("<>" + element.Attributes["BaseDirectory"].Value);
			}
			// For ServiceInterval the label id and the same label text that Page_Load renders are
			// rebuilt from the raw new value.
			if (parts.Extension == "ServiceInterval")
			{
				sb.Append("<>" + HnTools.GetTableRowTextLabelId(nodeId));
				sb.Append("<>" + "ms<span class='Gap'>&nbsp;</span>" + HnTableRowTextLabel.MilliSecondsInfo(nodeValue));
			}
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
			// A remote-scripting request is answered by RemoteUpdate and stops here.
			if (RemoteScripting.InvokeMethod(this)) return;

			// Get the node id of the element which is to be displayed
			string nodeId = Request.QueryString["nodeId"];

			// Get the configuration object (of this Logon-session) and get the root element to be displayed
			configuration = (HNConfigAdmin) Session["AdminConfig"];
			rootElement = (HNFilesystemConnector) configuration.GetNode(nodeId);
			if (rootElement == null) return;

			// Are 'value' textboxes to be displayed in edit-mode?
			isEditMode = (bool) Session["IsEditMode"];
			
			// The clipboard is shared through the session, so paste is offered only when the
			// copied node's XPath is that of a watch folder.
			copiedNode  = Session["ClipBoard"];
			copiedNodeXPath = (copiedNode == null)?"<none>":((HNNode) copiedNode).XPath;
			enablePaste = (copiedNodeXPath == "/DallemexConfiguration/DmsServer/FilesystemConnector/WatchFolder");

			// Create menus

			watchFolderMenu = new HnMenu("wfMenu", new string[6] {
				"Move Up",
				"Move Down",
				"Copy",
				"Paste Before",
				"Paste After",
				"Remove" });

			// The menu holds all six items, and each folder later picks which of them to show; the
			// click handler is attached on every request.
			watchFolderMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
			contentsPlaceHolder.Controls.Add(watchFolderMenu);

			// FilesystemConnector section

			HnCss css = new HnCss(HnIndents.Indent1, HnStyles.StationType);
			string id = rootElement.Id;
			HnSectionPanel spn = new HnSectionPanel(id, css);
			HnTable tbl = new HnTable(css);
			tbl.Rows.Add(new HnTableGridCols(css, true));

			tbl.Rows.Add(new HnTableRowText(rootElement, "EventLogName", css, isEditMode));

			ListItem[] pl = HnTableRowRadioList.PredefinedList_EventLogLevelWithoutDefault;
			// An EventLogLevel that is not among the predefined keys falls back to selecting radio
			// item 1.
			int pi = HnTableRowRadioList.PredefinedListKeys_EventLogLevelWithoutDefault.IndexOf(rootElement.EventLogLevel);if (pi < 0) pi = 1;
			tbl.Rows.Add(new HnTableRowRadioList(rootElement, "EventLogLevel", css, isEditMode,
				pl, pi));

			// The label shows the unit and a readable form of the millisecond value, and
			// RemoteUpdate rebuilds the same text after an edit.
			tbl.Rows.Add(new HnTableRowTextLabel(rootElement, "ServiceInterval", css, isEditMode,
				"ms<span class='Gap'>&nbsp;</span>" + HnTableRowTextLabel.MilliSecondsInfo(rootElement.ServiceInterval)));

			tbl.Rows.Add(new HnTableGridCols(css, true));

			spn.Controls.Add(tbl);
			contentsPlaceHolder.Controls.Add(spn);

			// WatchFolder section(s)

			StringCollection items = new StringCollection();
			// The hide reference is the same for every panel, while the show reference is built
			// per folder.
			string menuHideRef = watchFolderMenu.GetMenuHideReference();
			HNWatchFolder[] wfs = rootElement.AllWatchFolderElements;
			for (int i = 0, n = wfs.Length; i < n; i++)
			{
				items.Clear();
				// Items depend on position: with three folders, the first gets Move Down, Copy and
				// Remove, the middle gets both moves, and the last gets Move Up; Remove needs more
				// than one folder, and paste needs a watch folder on the clipboard.
				if (0 < i) items.Add("Move Up");
				if (i < n-1) items.Add("Move Down");
				items.Add("Copy");
				if (enablePaste) items.AddRange(new string[2] { "Paste Before", "Paste After" });
				if (n > 1) items.Add("Remove");
				string menuShowRef = watchFolderMenu.GetMenuShowReference(wfs[i].Id, items);

				contentsPlaceHolder.Controls.Add(createWatchFolderPanel(wfs[i], menuShowRef, menuHideRef));
			}
		}

		/// <summary>
		/// Builds an outer section whose header row has a twistie, a menu hook and an enabled
		/// check, plus a nested panel with the folder's attribute rows. Pasted panels receive empty
		/// menu references, which updateWatchFolderMenus fills in afterwards.
		/// </summary>
		private HnSectionPanel createWatchFolderPanel(HNWatchFolder hnWatchFolder, string menuShowRef, string menuHideRef)
		{
			string id = hnWatchFolder.Id;

			// Section with Check

			HnCss css = new HnCss(HnIndents.Indent1, HnStyles.None);
			HnSectionPanel spn = new HnSectionPanel(id, css);
			HnTable tbl = new HnTable(css);

			tbl.Rows.Add(new HnTableGridCols(css, false));
			HnTableRowHeader rh = new HnTableRowHeader(id, css, "WatchFolder", isEditMode, hnWatchFolder.BaseDirectory);
			rh.CreateTwistie();
			rh.CreateMenu(menuShowRef, menuHideRef);
			// The check box ends up in onEnabledCheckChanged, which maps its id back to this
			// folder.
			rh.CreateEnabledCheck(hnWatchFolder.IsEnabled, new System.EventHandler(onEnabledCheckChanged));
			tbl.Rows.Add(rh);
			tbl.Rows.Add(new HnTableGridCols(css, false));

			spn.Controls.Add(tbl);

			// Nested Panel

			css = new HnCss(HnIndents.Indent2, HnStyles.WatchFolder);
			HnPanelPanel ppn = new HnPanelPanel(id, css);
			tbl = new HnTable(css);

			tbl.Rows.Add(new HnTableGridCols(css, true));
			tbl.Rows.Add(new HnTableRowText(hnWatchFolder, "BaseDirectory", css, isEditMode));
			tbl.Rows.Add(new HnTableRowText(hnWatchFolder, "BookkeepingFile", css, isEditMode));
			tbl.Rows.Add(new HnTableRowText(hnWatchFolder, "ExternalServerName", css, isEditMode));
			tbl.Rows.Add(new HnTableGridCols(css, true));

			ppn.Controls.Add(tbl);
			spn.Controls.Add(ppn);

			return spn;
		}

		/// <summary>
		/// Recomputes each folder's menu items with the same rules as Page_Load after the order or
		/// the clipboard changes. It updates the references on the existing header rows instead of
		/// rebuilding panels, and folders whose row is not found are skipped.
		/// </summary>
		private void updateWatchFolderMenus()
		{
			StringCollection items = new StringCollection();
			HnTableRow row;
			string menuHideRef = watchFolderMenu.GetMenuHideReference();
			HNWatchFolder[] wfs = rootElement.AllWatchFolderElements;
			for (int i = 0, n = wfs.Length; i < n; i++)
			{
				string id = wfs[i].Id;
				row = (HnTableRow) FindControl(HnTools.GetTableRowId(id));
				if (row != null)
				{
					items.Clear();
					if (0 < i) items.Add("Move Up");
					if (i < n-1) items.Add("Move Down");
					items.Add("Copy");
					if (enablePaste) items.AddRange(new string[2] { "Paste Before", "Paste After" });
					if (n > 1) items.Add("Remove");
					string menuShowRef = watchFolderMenu.GetMenuShowReference(id, items);
					row.UpdateMenuReferences(menuShowRef, menuHideRef);
				}
			}
		}

		private void onEnabledCheckChanged(object sender, System.EventArgs e)
		{
			// There is nothing to update when Page_Load found no connector node.
			if (rootElement == null) return;

			string controlId = ((CheckBox) sender).ID;
			bool isEnabled = ((CheckBox) sender).Checked;

			// The check box id is derived from the folder id, so the extracted base id finds the
			// element within the connector's subtree.
			string id = HnTools.ExtractEnableCheckBoxBaseId(controlId);
			HNElement element = (HNElement) rootElement.SearchNode(id);
			element.IsEnabled = isEnabled;
		}
		
		private void onMenuItemClick(object sender, HnMenuItemClickEventInfo info)
		{
			if (rootElement == null) return;

			HNNode refNode;
			HNWatchFolder newWatchFolder;

			Control control;
			Control parent;
			int index;

			// The navigation control tracks which sections are expanded, and paste and remove keep
			// it in step.
			SmartNavControl snc = (SmartNavControl) FindControl("snControl");
			HnTools.IdParts parts = HnTools.ExtractAttributeIds(info.SourceId);

			switch (info.MenuItem)
			{
				case "Move Up":
					refNode = rootElement.SearchNode(parts.BaseId);
					// The model is moved first; only when it reports a move is the section control
					// shifted one slot within its parent, e.g. from index 3 to 2.
					if (rootElement.MoveChildUp(refNode.Id, true, true))
					{
						// Re-Order in Table-Layout
						control = FindControl(HnTools.GetSectionId(refNode.Id));
						parent = control.Parent;
						index = parent.Controls.IndexOf(control);
						parent.Controls.Remove(control);
						parent.Controls.AddAt(index-1, control);

						updateWatchFolderMenus();
					}
					break;
				case "Move Down":
					refNode = rootElement.SearchNode(parts.BaseId);
					if (rootElement.MoveChildDown(refNode.Id, true, true))
					{
						// Re-Order in Table-Layout
						control = FindControl(HnTools.GetSectionId(refNode.Id));
						parent = control.Parent;
						index = parent.Controls.IndexOf(control);
						parent.Controls.Remove(control);
						parent.Controls.AddAt(index+1, control);

						updateWatchFolderMenus();
					}
					break;
				case "Copy":
					// The clone goes into the session clipboard, and enablePaste is set directly
					// because Page_Load computed it before this copy existed.
					Session["ClipBoard"] = rootElement.SearchNode(parts.BaseId).Clone(true);
					enablePaste = true;
					updateWatchFolderMenus();
					break;
				case "Paste Before":
					refNode = rootElement.SearchNode(parts.BaseId);
					// copiedNode is the clipboard value read at load time, and each paste inserts
					// a new clone of it rather than that object itself.
					newWatchFolder = ((HNWatchFolder) copiedNode).Clone();
					// Inserting at the reference folder's own index places the new folder before
					// it, and the new panel takes the reference panel's control index.
					if (rootElement.InsertChild(rootElement.IndexOf(refNode), newWatchFolder))
					{
						// Insert in Table-Layout
						control = FindControl(HnTools.GetSectionId(refNode.Id));
						parent = control.Parent;
						parent.Controls.AddAt(parent.Controls.IndexOf(control), createWatchFolderPanel(newWatchFolder, "", ""));

						updateWatchFolderMenus();
						// The new section is marked as expanded in the navigation state.
						snc.AppendExpandedSection(newWatchFolder.Id);
					}
					break;
				case "Paste After":
					refNode = rootElement.SearchNode(parts.BaseId);
					newWatchFolder = ((HNWatchFolder) copiedNode).Clone();
					// When the reference is the last child, AddChild appends instead of inserting
					// at index+1, and the control tree below makes the same choice between AddAt
					// and Add.
					if (((rootElement.IndexOf(refNode) == rootElement.AllChildren.Length - 1)
						? rootElement.AddChild(newWatchFolder)
						: rootElement.InsertChild(rootElement.IndexOf(refNode)+1, newWatchFolder)))
					{
						// Insert in Table-Layout
						control = FindControl(HnTools.GetSectionId(refNode.Id));
						parent = control.Parent;
						if (parent.Controls.IndexOf(control) < parent.Controls.Count-1)
							parent.Controls.AddAt(parent.Controls.IndexOf(control)+1, createWatchFolderPanel(newWatchFolder, "", ""));
						else
							parent.Controls.Add(createWatchFolderPanel(newWatchFolder, "", ""));

						updateWatchFolderMenus();
						snc.AppendExpandedSection(newWatchFolder.Id);
					}
					break;
				case "Remove":
					refNode = rootElement.SearchNode(parts.BaseId);
					// The model is removed from first; the section control and its expanded-state
					// entry are dropped only on success.
					if (rootElement.RemoveChild(refNode))
					{
						// Remove from Table-Layout
						control = FindControl(HnTools.GetSectionId(refNode.Id));
						parent = control.Parent;
						parent.Controls.Remove(control);

						updateWatchFolderMenus();
						snc.RemoveExpandedSection(refNode.Id);
					}
					break;
			}

			// The modified state is registered after every menu click, whether or not the action
			// changed anything.
			HnTools.RegisterConfigurationChangeScript(this, configuration.IsModified);
		}

		#endregion Event Handling

	}
}
