namespace HNConfiguration.PublishingServer {
using System;
using System.Text;
using DalleMex.AdminManager.WebControls;
using AMS.Web;
using HNConfiguration.Model;
using HNConfiguration.Model.PublishingServer;
using HNConfiguration.Controls;

/// <summary>
/// Edits the broken-link checker settings, including the weekly or daily start time, which is split
/// into a weekday and a time in edit mode.
/// </summary>
public class BrokenLinkForm : Page {

  protected SmartNavControl snControl;
  protected System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;
  protected System.Web.UI.HtmlControls.HtmlForm Form1;
  
  private HNConfigAdmin configuration;	// For accessing the configuration
  private HNBrokenLink rootElement;
  private bool isEditMode;			// Edit mode toggled from controls

  protected new System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)(Context.Profile); } }
  protected new Global ApplicationInstance { get { return (Global)Context.ApplicationInstance; } }
  
	/// <summary>
	/// Same reply format as the other forms. Only OutsideLinkTimeout also returns a refreshed
	/// milliseconds label.
	/// </summary>
	[AMS.Web.RemoteMethod()]
	public string RemoteUpdate(string nodeId, string nodeValue) {

    // Get the user's configuration object.
    configuration = (HNConfigAdmin)Session["AdminConfig"];
		
	  HnTools.IdParts idParts = HnTools.ExtractAttributeIds(nodeId);
      
    HNNode selected = configuration.SearchNode(idParts.BaseId);
    if (!(selected is HNElement))
      return "";  // Not a case we know how to handle
      
    HNElement element = (HNElement)selected;  // Unbox and cast to an element because we can safely deal with that.
    element.Attributes[idParts.Extension].Value = nodeValue;
    
    StringBuilder scriptBlock = new StringBuilder();  // Create a string builder that we'll build the script callback data in.
    scriptBlock.Append(configuration.IsModified ? "changed" : "unchanged");
      
    switch (idParts.Extension) {
    case "OutsideLinkTimeout" : {
      scriptBlock.Append("<>").Append(HnTools.GetTableRowTextLabelId(nodeId));
      scriptBlock.Append("<>").Append("ms<span class='Gap'>&nbsp;</span>").Append(HnTableRowTextLabel.MilliSecondsInfo(nodeValue));
      break;
    }
    }
    return scriptBlock.ToString();
	}
	
	/// <summary>
	/// Called from ccUpdateService with the schedule, weekday and time together, so the stored
	/// start time is always rebuilt as a whole.
	/// </summary>
	[AMS.Web.RemoteMethod()]
	public string RemoteUpdateService(string serviceScheduleId, string serviceScheduleValue, string serviceStartId, string serviceStartWeekdayValue, string serviceStartTimeValue) {

    // Get the user's configuration object.
    configuration = (HNConfigAdmin)Session["AdminConfig"];
		
	  HnTools.IdParts idParts = HnTools.ExtractAttributeIds(serviceScheduleId);
      
    HNNode selected = configuration.SearchNode(idParts.BaseId);
    if (!(selected is HNBrokenLink))
      return "";  // Not a case we know how to handle

    HNBrokenLink hnBrokenLink = (HNBrokenLink)selected; // Unbox and cast to a broken link element because we can safely deal with that.
    hnBrokenLink.ServiceSchedule = serviceScheduleValue;  
    // Any schedule other than "daily" gets a weekday prefix: "monday" + "08:00:00" gives "monday
    // 08:00:00", while daily gives "08:00:00".
    hnBrokenLink.ServiceStartTime = (hnBrokenLink.ServiceSchedule != "daily" ? serviceStartWeekdayValue + " " : "") + serviceStartTimeValue;
    
    StringBuilder scriptBlock = new StringBuilder();  // Create a string builder that we'll build the script callback data in.
    scriptBlock.Append(configuration.IsModified ? "changed" : "unchanged");
    return scriptBlock.ToString();
	}

  protected void Page_Load(object sender, EventArgs e) {

    if (RemoteScripting.InvokeMethod(this)) return;		// Handle Jscript callbacks if required

	  string nodeId = Request.QueryString["nodeId"];  // Note: "nodeId" may be actually be an XPath query too
	  
	  // Get the user's configuration object.
    configuration = (HNConfigAdmin)Session["AdminConfig"];
  
    rootElement = (HNBrokenLink)configuration.GetNode(nodeId);
    if (rootElement == null)
      return;  // Not a case we know how to handle
    
    // Edit mode true/false setting is stored in the user's session (otherwise in the view state) between postbacks.
    isEditMode = (bool)Session["IsEditMode"];

    // Add the panel to represent the top level broken link element with all children       
	  HnCss hnCssPanel = new HnCss(HnIndents.Indent1, HnStyles.Default);
    string panelId = rootElement.Id;
    HnSectionPanel sectionPanel = new HnSectionPanel(panelId, hnCssPanel);
    HnTable hnTable = new HnTable(hnCssPanel);
    hnTable.Rows.Add(new HnTableGridCols(hnCssPanel, true));
    hnTable.Rows.Add(new HnTableRowText(rootElement, "EventLogName", hnCssPanel, isEditMode));
    System.Web.UI.WebControls.ListItem[] listItems = HnTableRowRadioList.PredefinedList_EventLogLevelWithDefault;
    // A level not in the predefined keys selects the first entry.
    int selectedIndex = HnTableRowRadioList.PredefinedListKeys_EventLogLevelWithDefault.IndexOf(rootElement.EventLogLevel);
    if (selectedIndex < 0)
      selectedIndex = 0;      // Default to the first entry.
    hnTable.Rows.Add(new HnTableRowRadioList(rootElement, "EventLogLevel", hnCssPanel, isEditMode, listItems, selectedIndex));
    
    // ServiceSchedule Weekly and ServiceStartTime
    listItems = new System.Web.UI.WebControls.ListItem[2];
    listItems[0] = new System.Web.UI.WebControls.ListItem("Weekly", "weekly");
    listItems[1] = new System.Web.UI.WebControls.ListItem("Daily", "daily");
    // Any value other than "daily" selects Weekly.
    selectedIndex = rootElement.ServiceSchedule == "daily" ? 1 : 0;  // 0 = weekly, 1 = daily
    HnTableRowRadioList hnServiceSchedule = new HnTableRowRadioList(rootElement, "ServiceSchedule", hnCssPanel, isEditMode, listItems, selectedIndex);
    hnTable.Rows.Add(hnServiceSchedule);
    // Outside edit mode this row shows the stored string unchanged.
    HnTableRowText hnServiceStartTime = new HnTableRowText(rootElement, "ServiceStartTime", hnCssPanel, isEditMode, false);
    if (isEditMode) {
      // Radio buttons, time box and weekday list all share this script, so any change sends
      // schedule, weekday and time in one callback.
      string updateServicescriptBlock = string.Format("ccUpdateService('{0}','{1}');", hnServiceSchedule.BaseId, hnServiceStartTime.BaseId);
      
      // Attach (to this radio buttons) the event which will trigger a call back to the ccUpdateService method
      System.Web.UI.HtmlControls.HtmlInputRadioButton[] serviceScheduleButtons = hnServiceSchedule.RadioButtons;
      for (int i=0, iEnd=serviceScheduleButtons.Length; i < iEnd; i++)
        serviceScheduleButtons[i].Attributes["onclick"] = updateServicescriptBlock;
        
      // Tokenize 'ServiceStartTime' which is of the format 'Sunday 08:00:00'
      string serviceStartTime = rootElement.ServiceStartTime;
      // The defaults cover daily schedules and values without a space. In that case IndexOf
      // returns -1, Substring throws, and the catch keeps "sunday" with the whole string as the
      // time.
      string serviceStartWeekday = "sunday";
      string serviceStartHour = serviceStartTime;
      try {
        if (rootElement.ServiceSchedule != "daily") {
          // "monday 08:00:00" gives "monday" and "08:00:00".
          serviceStartWeekday = serviceStartTime.Substring(0, serviceStartTime.IndexOf(' '));
          serviceStartHour = serviceStartTime.Substring(serviceStartTime.IndexOf(' ')).Trim();
        }
      } catch { /* Let it default */ }
      
      // Now update the 'ServiceStartTime' element with the minus weekday value.      
      hnServiceStartTime = new HnTableRowText(rootElement, "ServiceStartTime", hnCssPanel, isEditMode, false);
      System.Web.UI.WebControls.TextBox valueTextBox = hnServiceStartTime.ValueTextBox;
      valueTextBox.CssClass = "TextLabelRight";
      valueTextBox.Text = serviceStartHour;  
      // Accepts 00:00:00 through 23:59:59. The regular expression validator requires the whole
      // value to match.
      hnServiceStartTime.Validator.ValidationExpression = @"((0[0-9])|(1[0-9])|(2[0-3])):([0-5][0-9]):([0-5][0-9])";
      hnServiceStartTime.Validator.ErrorMessage = "Invalid value in field 'ServiceStartTime [Time]'. The value has to match 'hh:mm:ss'.";
      valueTextBox.Attributes["onchange"] = updateServicescriptBlock;
      
      // Add a drop down list for choosing a weekday
      System.Web.UI.HtmlControls.HtmlSelect weekday = new System.Web.UI.HtmlControls.HtmlSelect();
      weekday.ID = HnTools.CreateAttributeId(panelId, "ServiceStartTimeWeekday");
      weekday.Attributes["onchange"] = updateServicescriptBlock;
      string[] weekdays = new string[]{ "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
      for (int i=0, iEnd=weekdays.Length; i < iEnd; i++) {
        System.Web.UI.WebControls.ListItem li = new System.Web.UI.WebControls.ListItem();
        // Values are lower case to match the stored weekday. The comparison is case-sensitive, so
        // a stored "Monday" marks no item as selected.
        li.Value = weekdays[i].ToLower();
        li.Selected = serviceStartWeekday == weekdays[i].ToLower();
        li.Text = weekdays[i];
        weekday.Items.Add(li);
      }
      // Shown only when the schedule is exactly "weekly".
      weekday.Style["display"] = (rootElement.ServiceSchedule == "weekly" ? "inline" : "none");

      // Get the parent control of the hour textbox and put the weekday drop down box in front of it
      System.Web.UI.Control textBoxParent = hnServiceStartTime.ValueTextBox.Parent;
      // Inserting at the text box's index renders the weekday list just before the time.
      textBoxParent.Controls.AddAt(textBoxParent.Controls.IndexOf(valueTextBox), weekday);
    }
    
    // Add the ServiceStartTime element which may have been updated above
    hnTable.Rows.Add(hnServiceStartTime);

    hnTable.Rows.Add(new HnTableRowCheck(rootElement, "CheckExternalLinks", hnCssPanel, "ExternalLinks", isEditMode, "Check", "Check", "Do Not Check"));
    hnTable.Rows.Add(new HnTableRowCheck(rootElement, "CheckOutsideLinks", hnCssPanel, "OutsideLinks", isEditMode, "Check", "Check", "Do Not Check"));
    hnTable.Rows.Add(new HnTableRowTextLabel(rootElement, "OutsideLinkTimeout", hnCssPanel, isEditMode, "ms<span class='Gap'>&nbsp;</span>" + HnTableRowTextLabel.MilliSecondsInfo(rootElement.OutsideLinkTimeout)));
    hnTable.Rows.Add(new HnTableRowText(rootElement, "HttpUrlBrokenLink", hnCssPanel, isEditMode));
    hnTable.Rows.Add(new HnTableRowText(rootElement, "SendErrorMailTo", hnCssPanel, isEditMode));
    hnTable.Rows.Add(new HnTableGridCols(hnCssPanel, true));
    sectionPanel.Controls.Add(hnTable);		// The table is directly added to the section panel

    contentsPlaceHolder.Controls.Add(sectionPanel);	// Add the section panel to the placeholder
  }
  
  override protected void OnInit(EventArgs e) {
    InitializeComponent();
    base.OnInit(e);
  }
  
  private void InitializeComponent() {
  }
}
}
