/*
 * Shows and edits one instrumentation node of the admin configuration kept in session state. A
 * normal request reads the node id from the query string, finds the node and renders its File and
 * Trace attributes as table rows inside a section panel. RemoteUpdate is reached through remote
 * scripting; it writes one attribute value into that same session configuration and returns its
 * IsModified state.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using AMS.Web;

using HNConfiguration.Model;
using HNConfiguration.Model.PublishingServer;
using HNConfiguration.Controls;

namespace HNConfiguration.PublishingServer {
  /// <summary>
  /// Summary description for InstrumentationForm.
  /// </summary>
  public class InstrumentationForm : System.Web.UI.Page {
    HNConfigAdmin configuration;
    HNInstrumentation rootElement;
    bool isEditMode;

    protected SmartNavControl snControl;
    protected PlaceHolder contentsPlaceHolder;
    protected HtmlForm Form1;

  //--------------------------------------------------------------
  // Remote Scripting methods
  //--------------------------------------------------------------
    #region Remote Scripting methods
    [AMS.Web.RemoteMethod()]
    public string RemoteUpdate(string nodeId, string nodeValue) {
      configuration = (HNConfigAdmin) Session["AdminConfig"];
      // The id names an element and one of its attributes: BaseId selects the node, and Extension
      // selects the attribute key.
      HnTools.IdParts id = HnTools.ExtractAttributeIds(nodeId);

      HNNode node = configuration.SearchNode(id.BaseId);
      if (node is HNElement) {
        HNElement element = (HNElement) node;

        element.Attributes[id.Extension].Value = nodeValue;

        StringBuilder response = new StringBuilder();
        // Reports the IsModified flag after the write, so "changed" can come back even when this
        // value matched the old one.
        response.Append(configuration.IsModified ? "changed" : "unchanged");

        return response.ToString();
      }
      // Anything other than an element is left untouched and answered with an empty string.
      return "";
    }
    #endregion Remote Scripting methods

    protected void Page_Load(object sender, System.EventArgs e) {
      // A handled remote scripting call must not also build the page, so processing stops here.
      if (RemoteScripting.InvokeMethod(this))
        return;

      string nodeId = Request.QueryString["nodeId"];

      // Load data from the session
      configuration = (HNConfigAdmin) Session["AdminConfig"];
      // A missing node passes the cast as null, but a node of another type throws.
      rootElement = (HNInstrumentation) configuration.GetNode(nodeId);

      if (rootElement == null)
        return;

      // Unboxing throws if the session holds no "IsEditMode" entry.
      isEditMode = (bool) Session["IsEditMode"];

      // Render the page

      HnSectionPanel divPanel;

      HnCss style = new HnCss(HnIndents.Min, HnStyles.Default);

      divPanel = new HnSectionPanel(rootElement.Id, style);

      HnTable table = new HnTable(style);

      // Grid Cols
      table.Rows.Add(new HnTableGridCols(style, true));

      // Instrumentation - File
      table.Rows.Add(new HnTableRowText(rootElement, "File", style, isEditMode));

      // Instrumentation - Trace
      table.Rows.Add(new HnTableRowCheck(rootElement, "Trace", style, "Trace",
          isEditMode, "Enabled", "Enabled", "Disabled"));

      // Grid Cols
      table.Rows.Add(new HnTableGridCols(style, true));

      divPanel.Controls.Add(table);

      this.contentsPlaceHolder.Controls.Add(divPanel);
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e) {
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
    private void InitializeComponent() {    
    }
    #endregion
  }
}
