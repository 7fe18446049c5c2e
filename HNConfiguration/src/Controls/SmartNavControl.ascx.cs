/*
 * An ASP.NET user control that keeps browser navigation state (a focus id, a list of expanded
 * section ids, scroll offsets) and a postback source, action and parameter in hidden inputs. It
 * also writes script that lets the browser post back through this control. Page_Load registers the
 * inputs for posted data and writes script variables that name them. Server code then reads and
 * edits the expanded list through the public methods. That list is a single string in which each
 * id is followed by a semicolon, for example "a;b;".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Specialized;
using System.Text;

namespace HNConfiguration.Controls
{
    public class SmartNavControl : System.Web.UI.UserControl
    {
        protected HtmlInputHidden snFocus;
        protected HtmlInputHidden snExpand;
        protected HtmlInputHidden snScrollX;
        protected HtmlInputHidden snScrollY;
        protected HtmlInputHidden pbSource;
        protected HtmlInputHidden pbAction;
        protected HtmlInputHidden pbParam;

        protected System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }

        }

        protected Global ApplicationInstance
        {
            get { return (Global)this.Context.ApplicationInstance; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Registering each hidden input makes the page load its posted value on postback, so
            // values changed in the browser reach these fields on the server.
            this.Page.RegisterRequiresPostBack(this.snFocus);
            this.Page.RegisterRequiresPostBack(this.snExpand);
            this.Page.RegisterRequiresPostBack(this.snScrollX);
            this.Page.RegisterRequiresPostBack(this.snScrollY);
            this.Page.RegisterRequiresPostBack(this.pbSource);
            this.Page.RegisterRequiresPostBack(this.pbAction);
            this.Page.RegisterRequiresPostBack(this.pbParam);

            StringBuilder sb = new StringBuilder();
            sb.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
            sb.Append("var snImgPath = '").Append(Request.ApplicationPath.TrimEnd('/')).Append("/images/';").Append(Environment.NewLine);
            // The script finds the hidden inputs by this control's ClientID, an underscore and the
            // field name.
            sb.Append("var snPrefix = '").Append(this.ClientID).Append("_';").Append(Environment.NewLine);
            sb.Append("var pbSourceId = '").Append(this.ClientID).Append("_pbSource';").Append(Environment.NewLine);
            sb.Append("var pbActionId = '").Append(this.ClientID).Append("_pbAction';").Append(Environment.NewLine);
            sb.Append("var pbParamId = '").Append(this.ClientID).Append("_pbParam';").Append(Environment.NewLine);

            string functionName = this.Page.GetPostBackClientEvent(this, "");
            // GetPostBackClientEvent returns a call expression, for example __doPostBack('x','').
            // Keeping the text before the first "(" leaves only the function name, here
            // "__doPostBack".
            functionName = functionName.Substring(0, functionName.IndexOf("("));

            sb.Append("var pbFunctionName = '").Append(functionName).Append("';").Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("function updateContents(expandId) {").Append(Environment.NewLine);
            sb.Append(" if (expandId != null && expandId != '') snAddExpand(expandId);").Append(Environment.NewLine);
            // updateContents adds an optional id to expand, then posts back with this control as
            // the event target.
            sb.Append(" ").Append(this.Page.GetPostBackClientEvent(this, "")).Append(";");
            sb.Append("}").Append(Environment.NewLine);
            sb.Append("</script>").Append(Environment.NewLine);

            this.Page.RegisterClientScriptBlock("smartNav", sb.ToString());
            // Registered as startup script, SNav.js loads from the application's resources folder
            // after the variables declared above.
            this.Page.RegisterStartupScript("smartNavScript", string.Format("<script language='javascript' src='{0}/resources/SNav.js'></script>", Page.Request.ApplicationPath.TrimEnd('/')));
        }

        public void SetInitialFocus(string id)
        {
            this.snFocus.Value = id;
        }

        public void AppendExpandedSection(string id)
        {
            // Presence is checked by substring on "id;", so a stored "a1;" also counts as
            // containing "1". When the id is found, nothing is appended.
            if (this.snExpand.Value != null && this.snExpand.Value.IndexOf(string.Format("{0};", id)) > -1)
            {
                return;
            }

            this.snExpand.Value += string.Format("{0};", id);
        }

        public StringCollection GetExpandedSectionIds()
        {
            StringCollection ids = new StringCollection();
            
            if (this.snExpand.Value != null)
            {
                // Trimming the final semicolon stops Split from returning a trailing empty entry:
                // "a;b;" gives "a" and "b". An empty value still yields one empty string.
                ids.AddRange(this.snExpand.Value.TrimEnd(';').Split(';'));
            }

            return ids;
        }

        public void RemoveExpandedSection(string id)
        {
            if (this.snExpand.Value == null)
                return;

            // Replace removes every occurrence of "id;" by substring. A null value is left
            // unchanged.
            this.snExpand.Value = this.snExpand.Value.Replace(string.Format("{0};", id), "");
        }

        #region Web Form Designer generated code
        
        override protected void OnInit(EventArgs e)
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
    }
}
