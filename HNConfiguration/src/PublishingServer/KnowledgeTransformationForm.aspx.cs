/*
 * Renders the knowledge transformation node and its failover children as editable section panels,
 * and keeps the configuration model and the page's control tree in step as the user edits. Single
 * attribute edits arrive through the RemoteUpdate script callback, which writes the value into the
 * node and returns refresh data to the browser. Structural edits arrive as postback menu clicks
 * that move, copy, paste or remove failovers in the model, change the matching panels in the same
 * way, then rebuild every failover menu. All handlers share the session's "AdminConfig",
 * "IsEditMode" and "ClipBoard" entries, and the postback handlers depend on fields that Page_Load
 * sets.
 */
namespace HNConfiguration.PublishingServer {
using System;
using System.Text;
using DalleMex.AdminManager.WebControls;
using System.Collections.Specialized;
using AMS.Web;
using HNConfiguration.Model;
using HNConfiguration.Model.PublishingServer;
using HNConfiguration.Model.PublishingServer.KnowledgeTransformation;
using HNConfiguration.Controls;

public class KnowledgeTransformationForm : Page {

  protected SmartNavControl snControl;
  protected System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;
  protected System.Web.UI.HtmlControls.HtmlForm Form1;
  
  private HNConfigAdmin configuration;
  private HNKnowledgeTransformation rootElement;
  private bool isEditMode;

	/// <summary>
	/// Raw session "ClipBoard" value read in Page_Load; the paste cases cast it to HNFailover.
	/// </summary>
	private object copiedNode;
	private string copiedNodeXPath;
  /// <summary>
  /// Decides whether "Paste Before" and "Paste After" appear in the failover menus; the Copy case
  /// sets it so menus rebuilt in the same request offer paste.
  /// </summary>
  private bool enablePaste;

  protected new System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)(Context.Profile); } }
  protected new Global ApplicationInstance { get { return (Global)Context.ApplicationInstance; } }
  
  /// <summary>
  /// One menu shared by all failover headers; each header gets its own show reference carrying the
  /// item list that fits its position.
  /// </summary>
  private HnMenu failoverMenu;
	
	/// <summary>
	/// Loads the node named by the base part of nodeId, sets the attribute named by its extension,
	/// and returns "changed" or "unchanged" followed by "&lt;&gt;"-separated pairs of a target id
	/// and new text. For example, a ServiceInterval edit returns the state, then the label id, then
	/// "ms" markup plus MilliSecondsInfo of the new value. Any node that is not an HNElement gets
	/// "".
	/// </summary>
	[AMS.Web.RemoteMethod()]
	public string RemoteUpdate(string nodeId, string nodeValue) {

    configuration = (HNConfigAdmin)Session["AdminConfig"];  // Get the user's configuration object.
	  HnTools.IdParts idParts = HnTools.ExtractAttributeIds(nodeId);	// Parse the nodeId into its parts
      
    HNNode selected = configuration.SearchNode(idParts.BaseId);
    if (!(selected is HNElement))
      return "";  // Not a case we know how to handle
    
    HNElement element = (HNElement)selected;  // Unbox and cast to an element because that's what we're dealing with.

    element.Attributes[idParts.Extension].Value = nodeValue;
    
    StringBuilder scriptBlock = new StringBuilder();  // Create a string builder that we'll build the script callback data in.
    // IsModified is read after the assignment, so the reply reflects this edit.
    scriptBlock.Append(configuration.IsModified ? "changed" : "unchanged");
    
    // The failover header also shows ServerName, so its header info id and the new name are
    // returned for the browser to refresh.
    if (element is HNFailover && idParts.Extension == "ServerName") {
      scriptBlock.Append("<>").Append(HnTools.GetTableRowHeaderInfoId(element.Id));  // And append a script block to it.
	    scriptBlock.Append("<>").Append(element.Attributes["ServerName"].Value);  // And append a script block to it.
    }
    
    // Both fields use a millisecond label built the same way as in Page_Load, so the label is
    // rebuilt from the new value.
    if (idParts.Extension == "ServiceInterval" || idParts.Extension == "Timeout") {
      scriptBlock.Append("<>").Append(HnTools.GetTableRowTextLabelId(nodeId));
      scriptBlock.Append("<>").Append("ms<span class='Gap'>&nbsp;</span>").Append(HnTableRowTextLabel.MilliSecondsInfo(nodeValue));
    }
		
    return scriptBlock.ToString();;
	}

  protected void Page_Load(object sender, EventArgs e) {

    // A script callback is answered here and no controls are built for it.
    if (AMS.Web.RemoteScripting.InvokeMethod(this)) return;		// Handle Jscript callbacks if required

	  string nodeId = Request.QueryString["nodeId"];  // Note: "nodeId" may be actually be an XPath query too
	  
	  // Get the user's configuration object.
    configuration = (HNConfigAdmin)Session["AdminConfig"];
  
    // The direct cast fails for any other node type; a null node passes through to the check
    // below.
    rootElement = (HNKnowledgeTransformation)configuration.GetNode(nodeId);
    if (rootElement == null)
      return;  // Not a case we know how to handle
    
    // Edit mode true/false setting is stored in the user's session (otherwise in the view state) between postbacks.
    isEditMode = (bool)Session["IsEditMode"];
    copiedNode = Session["ClipBoard"];

    // Set knowledge transformation global variables
    copiedNodeXPath = (copiedNode == null ? "<none>" : ((HNNode)copiedNode).XPath);
    // Paste is offered only when the clipboard holds a node at exactly this failover XPath, so
    // copying any other kind of node leaves paste off.
    enablePaste = (copiedNodeXPath == "/DallemexConfiguration/PublishingServer/KnowledgeTransformation/Failover");
    
    // Create the menu
    failoverMenu = new HnMenu("fMenu", new string[] { "Move Up", "Move Down", "Copy", "Paste Before", "Paste After", "Remove" } );
    // Wired on every load so menu clicks raised later in the request reach onMenuItemClick.
    failoverMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
    contentsPlaceHolder.Controls.Add(failoverMenu);
    
    // Add the panel to represent the top level knowledge transformation element with all children       
	  HnCss hnCssPanel = new HnCss(HnIndents.Indent1, HnStyles.Default);
    string panelId = rootElement.Id;
    HnSectionPanel sectionPanel = new HnSectionPanel(panelId, hnCssPanel);
    HnTable hnTable = new HnTable(hnCssPanel);
    hnTable.Rows.Add(new HnTableGridCols(hnCssPanel, true));
    // Each millisecond row carries a label derived from the current value; RemoteUpdate rebuilds
    // it whenever the value is edited.
    hnTable.Rows.Add(new HnTableRowTextLabel(rootElement, "ServiceInterval", hnCssPanel, isEditMode, "ms<span class='Gap'>&nbsp;</span>" + HnTableRowTextLabel.MilliSecondsInfo(rootElement.ServiceInterval)));
    hnTable.Rows.Add(new HnTableRowTextLabel(rootElement, "Timeout", hnCssPanel, isEditMode, "ms<span class='Gap'>&nbsp;</span>" + HnTableRowTextLabel.MilliSecondsInfo(rootElement.Timeout)));
    hnTable.Rows.Add(new HnTableRowTextLabel(rootElement, "RetryFailedLimit", hnCssPanel, isEditMode, "times"));
    hnTable.Rows.Add(new HnTableRowText(rootElement, "WorkDirectory", hnCssPanel, isEditMode));
    hnTable.Rows.Add(new HnTableRowText(rootElement, "OutputDirectory", hnCssPanel, isEditMode));
    hnTable.Rows.Add(new HnTableRowText(rootElement, "ConversionUrl", hnCssPanel, isEditMode));
    hnTable.Rows.Add(new HnTableRowCheck(rootElement, "WaitForAllFormats", hnCssPanel, "WaitForAllFormats", isEditMode, "WaitForAllFormats", "True", "False"));
    hnTable.Rows.Add(new HnTableRowCheck(rootElement, "ContinueOnFail", hnCssPanel, "ContinueOnFail", isEditMode, "ContinueOnFail", "True", "False"));
    hnTable.Rows.Add(new HnTableRowCheck(rootElement, "UseFileIO", hnCssPanel, "UseFileIO", isEditMode, "UseFileIO", "True", "False"));
    hnTable.Rows.Add(new HnTableGridCols(hnCssPanel, true));
    sectionPanel.Controls.Add(hnTable);		// The table is directly added to the section panel
    
    contentsPlaceHolder.Controls.Add(sectionPanel);

    // Add a panel for each element
    StringCollection strCollection = new StringCollection();
    string menuHideRef = failoverMenu.GetMenuHideReference();
    HNFailover[] elements = rootElement.AllFailoverElements;
    // Menu items depend on position: with three failovers the first gets no "Move Up", the last
    // gets no "Move Down", and the middle gets both. With one failover neither move item appears.
    for (int i=0, iEnd = elements.Length; i < iEnd; i++) {
  		strCollection.Clear();
  		
  		if (0 < i)
  		  strCollection.Add("Move Up");
  		if (i < iEnd - 1)
  		  strCollection.Add("Move Down"); 
  		  
  		strCollection.Add("Copy");
  		if (enablePaste)
  		  strCollection.AddRange(new string[]{ "Paste Before", "Paste After" });
  		  
  		strCollection.Add("Remove");
			string menuShowRef = failoverMenu.GetMenuShowReference(elements[i].Id, strCollection);
			// Failover panels follow the menu and the top section in contentsPlaceHolder in model
			// order; the move and paste cases rely on this order when they shift controls.
			contentsPlaceHolder.Controls.Add(createFailoverPanel(elements[i], menuShowRef, menuHideRef));
    }
  }
  
  /// <summary>
  /// Builds a header section with twistie, menu and enabled check, plus a settings panel, both
  /// keyed by the failover Id. Paste passes empty menu references here and relies on
  /// updateFailoverMenus to fill them.
  /// </summary>
  private HnSectionPanel createFailoverPanel(HNFailover hnFailover, string menuShowRef, string menuHideRef) {

    string panelId = hnFailover.Id;

    // Add the section panel control for the element          
    HnCss hnCssPanel = new HnCss(HnIndents.Indent1, HnStyles.Odd);
    HnSectionPanel sectionPanel = new HnSectionPanel(panelId, hnCssPanel);
    HnTable hnTable = new HnTable(hnCssPanel);
    
    // Add the header row to the section panel
    hnTable.Rows.Add(new HnTableGridCols(hnCssPanel, false));
    // The header text is the ServerName, which RemoteUpdate refreshes when that attribute changes.
    HnTableRowHeader hnTableHeader = new HnTableRowHeader(panelId, hnCssPanel, "Failover", isEditMode, hnFailover.ServerName);
    hnTableHeader.CreateTwistie(); 
    hnTableHeader.CreateMenu(menuShowRef, menuHideRef); 
    hnTableHeader.CreateEnabledCheck(hnFailover.IsEnabled, new EventHandler(onEnabledCheckChanged));
    hnTable.Rows.Add(hnTableHeader);
    
    hnTable.Rows.Add(new HnTableGridCols(hnCssPanel, false));
    sectionPanel.Controls.Add(hnTable);		// The table is directly added to the section panel
    
    // Now add a panel + table for the element properties            
    hnCssPanel = new HnCss(HnIndents.Indent2, HnStyles.Content);
    HnPanelPanel hpSettings = new HnPanelPanel(panelId, hnCssPanel);
    hnTable = new HnTable(hnCssPanel);
    
    hnTable.Rows.Add(new HnTableGridCols(hnCssPanel, true));   
    hnTable.Rows.Add(new HnTableRowText(hnFailover, "ServerName", hnCssPanel, isEditMode));
    hnTable.Rows.Add(new HnTableRowText(hnFailover, "FailoverServerName", hnCssPanel, isEditMode));
    hnTable.Rows.Add(new HnTableRowTextLabel(hnFailover, "RequestDelay", hnCssPanel, isEditMode, "ms<span class='Gap'>&nbsp;</span>" + HnTableRowTextLabel.MilliSecondsInfo(hnFailover.RequestDelay)));
    hnTable.Rows.Add(new HnTableRowText(hnFailover, "RequestsToProcessView", hnCssPanel, isEditMode));   
    hnTable.Rows.Add(new HnTableGridCols(hnCssPanel, true));
     
    hpSettings.Controls.Add(hnTable);		// We now add the table directly to the panel
    sectionPanel.Controls.Add(hpSettings);	// And the panel to the section panel
    
    return sectionPanel;
  }

  /// <summary>
  /// After any structural change, recomputes every failover's menu from its new position and the
  /// current enablePaste, using the same rules as Page_Load. A failover whose row is not found is
  /// skipped.
  /// </summary>
  private void updateFailoverMenus() {
  
    StringCollection strCollection = new StringCollection(); 	// Used to setup menu contents
    string menuShowRef;
    string menuHideRef = failoverMenu.GetMenuHideReference();
    HnTableRow hnTableRow;
    
		HNFailover[] elements = rootElement.AllFailoverElements;
    for (int i=0, iEnd = elements.Length; i < iEnd; i++) {
			string failoverId = elements[i].Id;
			hnTableRow = (HnTableRow)FindControl(HnTools.GetTableRowId(failoverId));
			if (hnTableRow != null) {
		  		strCollection.Clear();
		  		
		  		if (0 < i)
		  		  strCollection.Add("Move Up");
		  		if (i < iEnd - 1)
		  		  strCollection.Add("Move Down"); 
		  		  
		  		strCollection.Add("Copy");
		  		if (enablePaste)
		  		  strCollection.AddRange(new string[]{ "Paste Before", "Paste After" });
		  		  
		  		strCollection.Add("Remove");			  
      	menuShowRef = failoverMenu.GetMenuShowReference(failoverId, strCollection);
      	hnTableRow.UpdateMenuReferences(menuShowRef, menuHideRef);
    	}
  	}
  }
  
  /// <summary>
  /// Finds the element from the checkbox ID, stores the new enabled state and reports whether the
  /// configuration is now modified.
  /// </summary>
  private void onEnabledCheckChanged(object sender, EventArgs e) {

  	if (rootElement == null)
      return;
    
    string enabledCheckId = ((System.Web.UI.WebControls.CheckBox)sender).ID;
	  bool isEnabled = ((System.Web.UI.WebControls.CheckBox)sender).Checked;
	    
  	string baseId = HnTools.ExtractEnableCheckBoxBaseId(enabledCheckId);
    HNElement selected = (HNElement)rootElement.SearchNode(baseId);
    selected.IsEnabled = isEnabled;

    HnTools.RegisterConfigurationChangeScript(this, configuration.IsModified);
  }

  /// <summary>
  /// Applies one menu action to the model first and changes the controls only when the model call
  /// succeeds, so the page never shows a move the model refused.
  /// </summary>
  private void onMenuItemClick(object sender, HnMenuItemClickEventInfo info) {
  
  	if (rootElement == null)
      return;
    
  	SmartNavControl smartNavControl = (SmartNavControl)FindControl("snControl");
    HnTools.IdParts idParts = HnTools.ExtractAttributeIds(info.SourceId);		// Parse the nodeId into its parts

    switch (info.MenuItem) {
    
    case "Move Up" : {

      HNNode selected = rootElement.SearchNode(idParts.BaseId);
      if (rootElement.MoveChildUp(selected.Id, true, true)) {

      	// HNKnowledgeTransformation has a predefined layout; so this works.
        System.Web.UI.Control sectionControl = FindControl(HnTools.GetSectionId(selected.Id));
        System.Web.UI.Control parent = sectionControl.Parent;
        int controlIndex = parent.Controls.IndexOf(sectionControl);
        parent.Controls.Remove(sectionControl);
        // A successful model move keeps the control index valid, because the menu offers "Move Up"
        // only below the first failover, and the menu and top section precede all failovers
        // anyway.
        parent.Controls.AddAt(controlIndex - 1, sectionControl);

        updateFailoverMenus();
      }
      
      break;
    }
    
    case "Move Down" : {

      HNNode selected = rootElement.SearchNode(idParts.BaseId);
      if (rootElement.MoveChildDown(selected.Id, true, true)) {

      	// HNKnowledgeTransformation has a predefined layout; so this works.
        System.Web.UI.Control sectionControl = FindControl(HnTools.GetSectionId(selected.Id));
        System.Web.UI.Control parent = sectionControl.Parent;
        int controlIndex = parent.Controls.IndexOf(sectionControl);
        parent.Controls.Remove(sectionControl);
        parent.Controls.AddAt(controlIndex + 1, sectionControl);

        updateFailoverMenus();
      }
      
    break;
    }
    
    case "Copy" : {

			// A clone is kept under "ClipBoard", where Page_Load picks it up on later requests,
			// and the menus are rebuilt so paste items appear at once.
			this.Session["ClipBoard"] = rootElement.SearchNode(idParts.BaseId).Clone(true);;
      enablePaste = true;
      
      updateFailoverMenus();
      
      break;
		}
		
    case "Paste Before" : {
      
      HNNode selected = rootElement.SearchNode(idParts.BaseId);
      
      // Inserts a clone of the clipboard node, not the clipboard node itself.
      HNFailover hnFailover = ((HNFailover)copiedNode).Clone();
      // Inserting at the selected node's index places the new failover directly before it.
      if (rootElement.InsertChild(rootElement.IndexOf(selected), hnFailover)) {

      	// HNKnowledgeTransformation has a predefined layout; so this works.
        System.Web.UI.Control sectionControl = FindControl(HnTools.GetSectionId(selected.Id));
        System.Web.UI.Control parent = sectionControl.Parent;
        // Adding at the section's own index puts the new panel just before it, matching the model.
        parent.Controls.AddAt(parent.Controls.IndexOf(sectionControl), createFailoverPanel(hnFailover, "", ""));

        updateFailoverMenus();

        // Expand the newly created control.
        smartNavControl.AppendExpandedSection(hnFailover.Id);
      }
      
    break;
    }
    
    case "Paste After" : {
            
      HNNode selected = rootElement.SearchNode(idParts.BaseId);

      HNFailover hnFailover = ((HNFailover)copiedNode).Clone();
      // When the selected node is the last child, the code appends with AddChild instead of
      // calling InsertChild at ChildCount. For example, with three children and the third
      // selected, index 2 equals 3 - 1, so AddChild runs; selecting the first uses InsertChild(1).
      bool isInserted =	// InsertChild is buggy if index == ChildCount
      	(rootElement.IndexOf(selected) == rootElement.AllChildren.Length - 1) ?
					rootElement.AddChild(hnFailover) : rootElement.InsertChild(rootElement.IndexOf(selected) + 1, hnFailover);
	
      if (isInserted) {

      	// HNKnowledgeTransformation has a predefined layout; so this works.
        System.Web.UI.Control sectionControl = FindControl(HnTools.GetSectionId(selected.Id));
        System.Web.UI.Control parent = sectionControl.Parent;
        // Mirrors the model: insert after the section, or append when it is the last control.
        if (parent.Controls.IndexOf(sectionControl) < parent.Controls.Count - 1)
        	parent.Controls.AddAt(parent.Controls.IndexOf(sectionControl) + 1, createFailoverPanel(hnFailover, "", ""));
        else
      		parent.Controls.Add(createFailoverPanel(hnFailover, "", ""));

        updateFailoverMenus();

        // Expand the newly created control.
        smartNavControl.AppendExpandedSection(hnFailover.Id);
      }

      break;
    }
    
    case "Remove" : {
  
      HNNode selected = rootElement.SearchNode(idParts.BaseId);
      // The panel is removed only if the model removal succeeds.
      if (rootElement.RemoveChild(selected)) {

      	// HNKnowledgeTransformation has a predefined layout; so this works.
        System.Web.UI.Control sectionControl = FindControl(HnTools.GetSectionId(selected.Id));
        System.Web.UI.Control parent = sectionControl.Parent;
        parent.Controls.Remove(sectionControl);

        updateFailoverMenus();

        // Collapse the removed element.
        smartNavControl.RemoveExpandedSection(selected.Id);
      }

      break;
    }
    
    } // switch

    // Runs after every menu item, including ones that changed nothing, so the browser always gets
    // the current modified state.
    HnTools.RegisterConfigurationChangeScript(this, configuration.IsModified);
  }
  
  /// <summary>
  /// Component setup runs before the base class's Init processing.
  /// </summary>
  override protected void OnInit(EventArgs e) {
    InitializeComponent();
    base.OnInit(e);
  }
  
  private void InitializeComponent() {
  }
}
}
