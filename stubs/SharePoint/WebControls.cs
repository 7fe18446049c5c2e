// Plain stand-in for the SharePoint object model (see SPSite.cs): the web controls the parts build on.
using System;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }

    public class SPControl : Control
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.GetContext(context).Web;
        }
    }

    /// <summary>
    /// A control showing or editing one field of the item of the form page's SPContext. In Edit mode the item's
    /// value is given to Value when the page first loads; UpdateFieldValueInItem writes Value back. In Display mode
    /// it writes the item's value, as text.
    /// </summary>
    public class BaseFieldControl : SPControl
    {
        public string FieldName { get; set; }
        public SPControlMode ControlMode { get; set; }
        public virtual object Value { get; set; }

        public SPField Field
        {
            get { return FieldName == null ? null : SPContext.Current.List.Fields.GetFieldByInternalName(FieldName); }
        }

        public object ListItemFieldValue
        {
            get { return SPContext.Current.ListItem == null ? null : SPContext.Current.ListItem[FieldName]; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
            if (ControlMode == SPControlMode.Edit && !Page.IsPostBack) Value = ListItemFieldValue;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (ControlMode == SPControlMode.Display)
                writer.Write(HttpUtility.HtmlEncode(Convert.ToString(ListItemFieldValue)));
            else
                base.Render(writer);
        }

        /// <summary>host: saves the edited value into the item.</summary>
        public void UpdateFieldValueInItem()
        {
            SPContext.Current.ListItem[FieldName] = Value;
        }
    }
}
