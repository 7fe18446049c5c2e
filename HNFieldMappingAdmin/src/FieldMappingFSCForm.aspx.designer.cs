namespace HNFieldMappingAdmin
{
    /// <summary>
    /// The controls of FieldMappingFSCForm.aspx that the partial class in src/ uses.
    /// </summary>
    public partial class FieldMappingFSCForm
    {
        protected global::HNFieldMappingAdmin.Controls.SmartNavControl snControl;
        protected global::System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
    }
}
