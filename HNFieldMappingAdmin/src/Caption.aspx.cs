/*
 * Renders the caption cell for one element of the field-mapping document held in session under
 * "FieldMappingFile". Page_Load first gives AMS remote scripting a chance to serve the request.
 * Otherwise it either shows literal text from the "text" query value, or looks up the element
 * named by the "id" query value. In that second case it chooses a caption provider from the
 * document's FileType, which supplies the caption, check-box visibility and an optional menu.
 * RemoteEnabledCheckChanged lets the client-side check box flip the element's IsEnabled flag on
 * that same session document without a full page postback.
 */
#pragma warning disable 1591

namespace HNFieldMappingAdmin {
    
    
    /// <summary>
    /// Caption class.
    /// </summary>
    public class Caption : DalleMex.AdminManager.WebControls.Page, System.Web.SessionState.IRequiresSessionState {
        
        /// <summary>
        /// jsNodeId control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden jsNodeId;
        
        /// <summary>
        /// menuPlaceHolder control.
        /// </summary>
        protected global::System.Web.UI.WebControls.PlaceHolder menuPlaceHolder;
        
        /// <summary>
        /// captionLabel control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label captionLabel;
        
        /// <summary>
        /// menuButtonPlaceHolder control.
        /// </summary>
        protected global::System.Web.UI.WebControls.PlaceHolder menuButtonPlaceHolder;
        
        /// <summary>
        /// isEnabledCheckBox control.
        /// </summary>
        protected global::System.Web.UI.WebControls.CheckBox isEnabledCheckBox;
        
        /// <summary>
        /// Form1 control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
        
        /// <summary>
        /// Session document, reloaded on every request; null when no field-mapping file has been
        /// put in session.
        /// </summary>
        private HNFieldMappingAdmin.Model.HNDocument hnDocument;
        
        /// <summary>
        /// Element addressed by the request's id, set by both the remote method and Page_Load.
        /// </summary>
        private HNFieldMappingAdmin.Model.HNElement hnElement;
        
        /// <summary>
        /// Wrapper for Context.Profile because it returns type ProfileBase and we want it to return improved type DefaultProfile.
        /// </summary>
        /// <returns>
        /// The <see cref="Profile"/>.
        /// </returns>
        protected new System.Web.Profile.DefaultProfile Profile {
            get {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// Wrapper for Context.ApplicationInstance because it returns type HttpApplication and we want it to return improved type global_asax.
        /// </summary>
        /// <returns>
        /// The <see cref="ApplicationInstance"/>.
        /// </returns>
        protected new Global ApplicationInstance {
            get {
                return ((Global)(this.Context.ApplicationInstance));
            }
        }
        
        /// <summary>
        /// Marks the method as callable from client script; the call is dispatched by
        /// RemoteScripting.InvokeMethod at the top of Page_Load.
        /// </summary>
        [AMS.Web.RemoteMethod()]
        public string RemoteEnabledCheckChanged(string id, string enabled) {
            // Returns "" when there is no session document or the id is not found. Otherwise
            // IsEnabled becomes true only for the exact string "true", so "True" or "1" disable
            // the element.
            this.hnDocument = ((HNFieldMappingAdmin.Model.HNDocument)(this.Session["FieldMappingFile"]));
            if ((hnDocument == null)) {
                return "";
            }
            this.hnElement = hnDocument.SearchById(id);
            if ((this.hnElement == null)) {
                return "";
            }
            this.hnElement.IsEnabled = (enabled == "true");
            System.Text.StringBuilder sbResult = new System.Text.StringBuilder();
            // Reports the document's IsModified state after the update, so the client learns
            // whether the file now has unsaved edits.
            sbResult.Append((hnDocument.IsModified ? "changed" : "unchanged"));
            return sbResult.ToString();
        }
        
        protected void Page_Load(object sender, System.EventArgs e) {
            // InvokeMethod returns true when it has served a remote call; returning here skips all
            // normal caption rendering for that request.
            if (AMS.Web.RemoteScripting.InvokeMethod(this)) {
                return;
            }
            // A "text" query value takes precedence over "id". Empty text becomes a non-breaking
            // space so the cell keeps its height, and any other text is HTML-encoded before
            // display.
            string text = this.Request.QueryString["text"];
            if ((text != null)) {
                this.captionLabel.Text = text == "" ? "&nbsp;" : this.Server.HtmlEncode(text);
                this.isEnabledCheckBox.Visible = false;
                return;
            }
            string id = this.Request.QueryString["id"];
            this.hnDocument = ((HNFieldMappingAdmin.Model.HNDocument)(this.Session["FieldMappingFile"]));
            // Only "DMS", "FSC" and "Domino" get a provider; any other FileType leaves it null,
            // and the element is not even searched for.
            ICaptionProvider captionFormInterface = null;
            if ((this.hnDocument != null)) {
                string fileType;
                fileType = this.hnDocument.FileType;
                if ((fileType == "DMS")) {
                    captionFormInterface = new FieldMappingSPSForm();
                }
                else if ((fileType == "FSC")) {
                    captionFormInterface = new FieldMappingFSCForm();
                }
                else if ((fileType == "Domino")) {
                    captionFormInterface = new FieldMappingDominoForm();
                }
                this.hnElement = hnDocument.SearchById(id);
            }
            // Blank caption with no check box when the document is missing, the file type is
            // unknown, or the id matches no element.
            if (((captionFormInterface == null) 
                        || (this.hnElement == null))) {
                this.captionLabel.Text = "&nbsp;";
                this.isEnabledCheckBox.Visible = false;
                return;
            }
            this.captionLabel.Text = captionFormInterface.GetCaptionText(this.hnElement);
            this.isEnabledCheckBox.Visible = captionFormInterface.DisplayCaptionEnableCheck(this.hnElement);
            this.isEnabledCheckBox.Checked = hnElement.IsEnabled;
            // The client handler receives the element id, which it can pass back to
            // RemoteEnabledCheckChanged.
            this.isEnabledCheckBox.Attributes["onclick"] = string.Format("ccUpdateCheck(\'{0}\');", id);
            // A provider may return no menu. When it does return one, the menu is added to the
            // page and its clicks go to the provider. A button named after the element Id plus
            // "MenuButton" shows the menu on click and hides it on blur.
            HNFieldMappingAdmin.Controls.HnMenu captionMenu = captionFormInterface.CreateCaptionMenu(this.hnElement);
            if ((captionMenu != null)) {
                this.menuPlaceHolder.Controls.Add(captionMenu);
                captionMenu.MenuItemClick += captionFormInterface.OnCaptionMenuItemClick;
                System.Web.UI.HtmlControls.HtmlButton htmlButton = new System.Web.UI.HtmlControls.HtmlButton();
                htmlButton.ID = (this.hnElement.Id + "MenuButton");
                htmlButton.Attributes["class"] = "menu";
                htmlButton.Attributes["onclick"] = captionMenu.GetMenuShowReference(id, captionMenu.MenuItems);
                htmlButton.Attributes["onblur"] = captionMenu.GetMenuHideReference();
                System.Web.UI.HtmlControls.HtmlImage menuImage = new System.Web.UI.HtmlControls.HtmlImage();
                menuImage.Border = 0;
                // Trimming the trailing slash keeps the path single-slashed: an application at
                // root "/" yields "/images/L1MenuIcon.png", and one at "/app" yields
                // "/app/images/L1MenuIcon.png".
                menuImage.Src = string.Format("{0}/images/L1MenuIcon.png", Request.ApplicationPath.TrimEnd('/'));
                htmlButton.Controls.Add(menuImage);
                menuButtonPlaceHolder.Controls.Add(htmlButton);
            }
        }
        
        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"/> event to initialize the page.
        /// </summary>
        /// <param name="e">
        /// An <see cref="T:System.EventArgs"/> that contains event data.
        /// </param>
        protected override void OnInit(System.EventArgs e) {
            // InitializeComponent runs before base.OnInit so anything it wires up exists before
            // the Init event fires.
            this.InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
        }
    }
}
#pragma warning restore 1591
