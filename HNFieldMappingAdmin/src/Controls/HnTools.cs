/*
 * Static helpers that build control ids and CSS class names from fixed prefixes and suffixes. They
 * also split composite ids back apart at the first underscore, and register a client script that
 * tells an enclosing frame whether the configuration is modified. An id only round-trips when the
 * builders and the splitters agree on the underscore as separator.
 */
using System;
using System.Web;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using HNFieldMappingAdmin.Model;

namespace HNFieldMappingAdmin.Controls {
  public class HnTools {
    public struct IdParts {
      public string BaseId;
      public string Extension;
    }

    /// <summary>
    /// Splits only when the first underscore is not the first character: "id3f_a_b" gives BaseId
    /// "id3f" and Extension "a_b", while "_x" or "abc" become the whole BaseId with an empty
    /// Extension.
    /// </summary>
    public static IdParts ExtractElementSchemaContentsRowIds(string id) {
      IdParts rowIds;
      if (id.IndexOf("_") > 0) {
	rowIds.BaseId = id.Substring(0, id.IndexOf("_")); 
	rowIds.Extension = id.Substring(id.IndexOf("_")+1); 
      }
      else {
	rowIds.BaseId = id; 
	rowIds.Extension = ""; 
      }
      return rowIds;
    }

    /// <summary>
    /// Joins the element id and attribute name with an underscore, which is emitted even when the
    /// name is empty. An empty element id is replaced by "id" plus a random hex value.
    /// ExtractAttributeIds recovers both parts only when the element id itself contains no
    /// underscore.
    /// </summary>
    public static string CreateAttributeId(string elementId, string attributeName) {
      StringBuilder curId = new StringBuilder();
      if (elementId != null && elementId != "") { 
	curId.Append(elementId); 
      }
      else {
	curId.Append("id").Append(Guid.NewGuid().GetHashCode().ToString("x"));
      }
      curId.Append("_");
      if (attributeName != null && attributeName != "") {
	curId.Append(attributeName);
      }
      return curId.ToString();
    }

    public static IdParts ExtractAttributeIds(string id) {
      IdParts rowIds;
      if (id.IndexOf("_") > 0) {
	rowIds.BaseId = id.Substring(0, id.IndexOf("_")); 
	rowIds.Extension = id.Substring(id.IndexOf("_")+1); 
      }
      else {
	rowIds.BaseId = id; 
	rowIds.Extension = ""; 
      }
      return rowIds;
    }

    /// <summary>
    /// Removes every occurrence of the literal, not only a trailing one.
    /// </summary>
    public static string ExtractEnableCheckBoxBaseId(string id) {
      return id.Replace("IsEnabledCheckBox", "");
    }

    public static string GetSectionCssClass(HnCss hnCss) {
      return String.Format("Section{0}", hnCss.IndentCss);
    }
    
    public static string GetPanelCssClass(HnCss hnCss) {
      return String.Format("Panel{0}", hnCss.IndentCss);
    }
    
    public static string GetSectionId(string id) {
      return String.Format("{0}Section", id);
    }

    public static string GetPanelId(string id) {
      return String.Format("{0}Panel", id);
    }

    public static string GetTableId(string controlId) {
      return String.Format("table{0}", controlId);
    }

    public static string GetTableRowId(string controlId) {
      return String.Format("row{0}", controlId);
    }

    public static string GetTableRowHeaderLeftId(string controlId) {
      return String.Format("{0}Left", controlId);
    }

    public static string GetTableRowHeaderLeftLabelId(string controlId) {
      return String.Format("{0}LeftLabel", controlId);
    }

    public static string GetTableRowHeaderInfoId(string controlId) {
      return String.Format("{0}Info", controlId);
    }

    public static string GetTableRowTextLabelId(string controlId) {
      return String.Format("{0}TextLabel", controlId);
    }

    public static string GetPatternErrorMessage(HNAttribute hnAttribute) {
      return "";
    }

    public static void RegisterConfigurationChangeScript(Page page, bool isModified) {
      StringBuilder buffer = new StringBuilder();
      // The script calls top.header.configurationChanged only when both the frame and the function
      // exist, so a page shown outside that frame runs it without error. isModified is lowercased
      // so it becomes the JavaScript literal true or false.
      buffer.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
      buffer.Append("function ccUpdateHeader(isModified) {").Append(Environment.NewLine);
      buffer.Append(" if (typeof top.header == 'undefined') return;").Append(Environment.NewLine);
      buffer.Append(" if (typeof top.header.configurationChanged == 'undefined') return;").Append(Environment.NewLine);
      buffer.Append(" top.header.configurationChanged(isModified);").Append(Environment.NewLine);
      buffer.Append("}").Append(Environment.NewLine);
      buffer.Append("ccUpdateHeader(").Append(isModified.ToString().ToLower()).Append(");").Append(Environment.NewLine);
      buffer.Append("</script>").Append(Environment.NewLine);
      page.RegisterStartupScript("ccuh", buffer.ToString());
    }
  }
}
