/*
 * Defines a SharePoint text field type whose new and edit forms show an FCKeditor rich-text editor
 * instead of a plain text box. HNCustomHtmlField hands out a fresh HNCustomHtmlFieldControl bound
 * to the field by internal name. OnInit then sets up fieldValue according to the form mode before
 * base initialisation runs. CreateChildControls builds the editor in New and Edit modes only, and
 * Value reads and writes the editor's text directly, so it relies on that editor having been
 * created.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using FredCK.FCKeditorV2;

namespace DalleMex.Wcms.Wss.CustomHTMLFields
{
    [Guid("91985A14-49B6-43bc-813D-916CABD31A33"), CLSCompliant(false)]
    [Serializable]
    public class HNCustomHtmlFieldValue : SPFieldText
    {
        private const int numberOfFields = 1;

        public HNCustomHtmlFieldValue(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        /// <summary>
        /// Private, so only code inside this class can use the three-argument form.
        /// </summary>
        private HNCustomHtmlFieldValue(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }
    }

    [Guid("B489AF5D-88B9-4981-8AB6-39DD6CE2FE3E"), CLSCompliant(false)]
    public class HNCustomHtmlFieldControl : BaseFieldControl
    {
        /// <summary>
        /// Created only in New or Edit mode and stays null in Display mode.
        /// </summary>
        protected FCKeditor WebEditor;
        private HNCustomHtmlFieldControl fieldValue;

        protected override void CreateChildControls()
        {
            // With no bound field there is nothing to render, so no child controls are built.
            if (Field == null) return;
            base.CreateChildControls();
            // Display mode keeps the base rendering and creates no editor.
            if (ControlMode == SPControlMode.Display) return;
            if (ControlMode == SPControlMode.New || ControlMode == SPControlMode.Edit)
            {
                WebEditor = new FCKeditor();
                // Setup runs only on the first, non-postback request, and an editor in New mode
                // starts with empty text.
                if (Page.IsPostBack == false)
                {
                    if (ControlMode == SPControlMode.New)
                    {
                        WebEditor.Value = "";
                    }
                    // The upload page and the editor scripts are served from the layouts folder.
                    WebEditor.ImageBrowserURL = "/_layouts/fckeditor/fileUpload.aspx";
                    WebEditor.ToolbarSet = "Default";
                    WebEditor.Width = Unit.Pixel(680);
                    WebEditor.Height = Unit.Pixel(500);
                    WebEditor.BasePath = "/_layouts/fckeditor/";
                }
                // The editor is added on the first request and on postbacks alike, so it takes
                // part in the page lifecycle on both.
                Controls.Add(WebEditor);
            }
        }

        /// <summary>
        /// Passes straight through to the editor. The setter casts to string, so a non-string value
        /// throws InvalidCastException, while null stays null.
        /// </summary>
        public override object Value
        {
            get
            {
                return WebEditor.Value;
            }
            set
            {
                WebEditor.Value = (string)value;
            }
        }

        /// <summary>
        /// Any exception is written into the response text instead of being thrown.
        /// </summary>
        private void getValues()
        {
            try
            {
                fieldValue.Value = WebEditor.Value;
            }
            catch (Exception exc)
            {
                HttpContext.Current.Response.Write("Error! getValues - " + exc.Message);
            }
        }

        private void setValues()
        {
            try
            {
                WebEditor.Value = fieldValue.Value.ToString();
            }
            catch (Exception exc)
            {
                HttpContext.Current.Response.Write("Error! setValues - " + exc.Message);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            try
            {
                // The as cast gives null when the stored item value is not of this type; a fresh
                // instance is made only when there is no stored value at all.
                if (ControlMode == SPControlMode.Edit || ControlMode == SPControlMode.Display)
                {
                    if (ListItemFieldValue != null)
                    {
                        fieldValue = ListItemFieldValue as HNCustomHtmlFieldControl;
                    }
                    else
                    {
                        fieldValue = new HNCustomHtmlFieldControl();
                    }
                }
                if (ControlMode == SPControlMode.New)
                {
                    fieldValue = new HNCustomHtmlFieldControl();
                }
            }
            catch (Exception exc)
            {
                HttpContext.Current.Response.Write("Error! OnInit - " + exc.Message);
            }
            // Runs even when the try block failed, because the exception is caught above.
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
    }

    [Guid("0CACFEC6-D844-4bf5-BC08-E36995D22FB2"), CLSCompliant(false)]
    public class HNCustomHtmlField : SPFieldText
    {
        public HNCustomHtmlField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public HNCustomHtmlField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        public override BaseFieldControl FieldRenderingControl
        {
            [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
            get
            {
                // A new control is made on every read, and setting FieldName to InternalName binds
                // it to this field on the current item.
                BaseFieldControl fieldControl = new HNCustomHtmlFieldControl();
                fieldControl.FieldName = InternalName;
                return fieldControl;
            }
        }
    }
}
