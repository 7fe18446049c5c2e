/*
 * Shows and edits one master index node of the admin configuration held in session state. A normal
 * page request takes the node id from the query string, looks up the node and lays out its
 * Connection, RequestsToProcessView and HttpUrl attributes as text rows of one table inside a
 * section panel. RemoteUpdate is invoked by remote scripting; it writes a single attribute into
 * the same session configuration and answers with whether it is marked modified.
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
  /// Summary description for MasterIndexForm.
  /// </summary>
  public class MasterIndexForm : DalleMex.AdminManager.WebControls.Page {
    HNConfigAdmin configuration;
    HNMasterIndex rootElement;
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
      // BaseId names the target node, and Extension names the key of the attribute to overwrite.
      HnTools.IdParts id = HnTools.ExtractAttributeIds(nodeId);

      HNNode node = configuration.SearchNode(id.BaseId);
      if (node is HNElement) {
        HNElement element = (HNElement) node;

        element.Attributes[id.Extension].Value = nodeValue;

        StringBuilder response = new StringBuilder();
        // The answer mirrors the whole configuration's IsModified flag, not whether this one
        // attribute changed.
        response.Append(configuration.IsModified ? "changed" : "unchanged");

        return response.ToString();
      }
      // Non-element nodes are left unchanged and get an empty answer.
      return "";
    }
    #endregion Remote Scripting methods

    protected void Page_Load(object sender, System.EventArgs e) {
      // When the request was a remote scripting call it has been handled already, and the page is
      // not built.
      if (RemoteScripting.InvokeMethod(this))
        return;

      string nodeId = Request.QueryString["nodeId"];

      // Load data from the session
      configuration = (HNConfigAdmin) Session["AdminConfig"];
      // A null lookup survives the cast and is caught below; a node that is not a master index
      // throws instead.
      rootElement = (HNMasterIndex) configuration.GetNode(nodeId);

      // Without a node, nothing is added and the content area stays empty.
      if (rootElement == null)
        return;

      isEditMode = (bool) Session["IsEditMode"];

      // Render the page

      HnSectionPanel divPanel;

      HnCss style = new HnCss(HnIndents.Min, HnStyles.Default);

      divPanel = new HnSectionPanel(rootElement.Id, style);

      HnTable table = new HnTable(style);

      // Grid Cols
      table.Rows.Add(new HnTableGridCols(style, true));

      // MasterIndex - Connection
      table.Rows.Add(new HnTableRowText(rootElement, "Connection", style, isEditMode));

      // MasterIndex - RequestsToProcessView
      table.Rows.Add(new HnTableRowText(rootElement, "RequestsToProcessView",
          style, isEditMode));

      // MasterIndex - HttpUrl
      table.Rows.Add(new HnTableRowText(rootElement, "HttpUrl", style, isEditMode));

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
