/*
 * Static helpers that build and parse the id strings and CSS class names the controls share,
 * compose a validation message for an attribute's pattern, and register a startup script that
 * reports whether the configuration changed. The id builders and parsers work in pairs:
 * CreateAttributeId joins with an underscore that ExtractAttributeIds splits on. The check box
 * suffix added by HnTableRowHeader is stripped again by ExtractEnableCheckBoxBaseId.
 */
using HNConfiguration.Model;
using System;
using System.Text;
using System.Web.UI;

namespace HNConfiguration.Controls {

    public class HnTools {

        public struct IdParts {
            public string BaseId;
            public string Extension;
        }

        /// <summary>
        /// E.g. ("host", "port") gives "host_port" and ("host", "") gives "host"; an empty
        /// elementId gives "id" plus a random hex hash, so repeated calls rarely yield the same id.
        /// </summary>
        public static string CreateAttributeId(string elementId, string attributeName) {
            StringBuilder sb = new StringBuilder();
            if (elementId != null && elementId != "") {
                sb.Append(elementId);
            } else {
                sb.Append("id").Append(System.Guid.NewGuid().GetHashCode().ToString("x"));
            }
            if (attributeName != null && attributeName != "") {
                sb.Append("_").Append(attributeName);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits at the first underscore only when it is not at position 0: "host_port_x" gives
        /// "host" and "port_x", while "_x" stays whole with an empty extension. A null id throws.
        /// </summary>
        public static IdParts ExtractAttributeIds(string id) {
            IdParts idParts;
            if (id.IndexOf("_") > 0) {
                idParts.BaseId = id.Substring(0, id.IndexOf("_"));
                idParts.Extension = id.Substring(id.IndexOf("_") + 1);
            } else {
                idParts.BaseId = id;
                idParts.Extension = "";
            }
            return idParts;
        }

        public static string ExtractEnableCheckBoxBaseId(string id) {
            // Removes every occurrence of the suffix, not only a trailing one.
            return id.Replace("IsEnabledCheckBox", "");
        }

        public static string GetSectionCssClass(HnCss hnCss) {
            return String.Format("Section{0}", hnCss.IndentCss);
        }

        public static string GetPanelCssClass(HnCss hnCss) {
            return String.Format("Panel{0}", hnCss.IndentCss);
        }

        /// <summary>
        /// E.g. GetSectionId("x") gives "xSection", GetPanelId("x") gives "xPanel" and
        /// GetTableRowId("Services") gives "rowServices".
        /// </summary>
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

        public static string GetTableRowHeaderInfoId(string controlId) {
            return String.Format("{0}Info", controlId);
        }

        public static string GetTableRowTextLabelId(string controlId) {
            return String.Format("{0}TextLabel", controlId);
        }

        public static string GetPatternErrorMessage(HNAttribute hnAttribute) {
            string message;

            // Leading '^' and trailing '$' are trimmed before comparing, so "^[0-9]+$" and
            // "[0-9]+" get the same message, while the fallback message quotes the untrimmed
            // pattern. A null Pattern throws.
            switch (hnAttribute.Pattern.TrimStart('^').TrimEnd('$')) {
            case "(true|false)":
                message = String.Format("Invalid value in field '{0}'. The value has to be '{1}' or '{2}'.",
                    hnAttribute.Name, "true", "false");
                break;
            case "(true|false)?":
                message = String.Format("Invalid value in field '{0}'. The value has to be '{1}', '{2}' or blank.",
                    hnAttribute.Name, "true", "false");
                break;
            case "[1-9][0-9]*":
                message = String.Format("Invalid value in field '{0}'. The value has to be a positive integer.",
                    hnAttribute.Name);
                break;
            case "([1-9][0-9]*)?":
                message = String.Format("Invalid value in field '{0}'. The value has to be a positive integer or blank.",
                    hnAttribute.Name);
                break;
            case "[0-9]+":
                message = String.Format("Invalid value in field '{0}'. The value has to be a non-negative integer.",
                    hnAttribute.Name);
                break;
            case "[0-9]*":
                message = String.Format("Invalid value in field '{0}'. The value has to be a non-negative integer or blank.",
                    hnAttribute.Name);
                break;
            // ".+" and ".*" get no wording of their own and share the generic message.
            case ".+":
            case ".*":
            default:
                message = String.Format("Invalid value in field '{0}'. The value has to match '{1}'", 
                    hnAttribute.Name, hnAttribute.Pattern);
                break;
            }

            return message;
        }


        public static void RegisterConfigurationChangeScript(Page page, bool isModified) {
            StringBuilder sb = new StringBuilder();

            sb.Append("<script language='javascript' type='text/javascript'>").Append(System.Environment.NewLine);
            sb.Append("function ccUpdateHeader(isModified) {").Append(System.Environment.NewLine);
            // The two typeof checks make the script do nothing when the top window has no header
            // frame or that frame lacks configurationChanged.
            sb.Append(" if (typeof top.header == 'undefined') return;").Append(System.Environment.NewLine);
            sb.Append(" if (typeof top.header.configurationChanged == 'undefined') return;").Append(System.Environment.NewLine);
            sb.Append(" top.header.configurationChanged(isModified);").Append(System.Environment.NewLine);
            sb.Append("}").Append(System.Environment.NewLine);
            // bool.ToString gives "True" or "False"; lowercasing turns it into a JavaScript
            // literal.
            sb.Append("ccUpdateHeader(").Append(isModified.ToString().ToLower()).Append(");").Append(System.Environment.NewLine);
            sb.Append("</script>").Append(System.Environment.NewLine);

            // RegisterStartupScript ignores a second registration under the key "ccuh" on the same
            // page, so only the first call's value is emitted.
            page.RegisterStartupScript("ccuh", sb.ToString());
        }
    }
}
