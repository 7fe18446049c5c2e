/*
 * Builds a three-cell table row for the field mapping editor: an indent cell, a left cell holding
 * the label, and a right cell left blank for subclasses to fill. The constructor lays out the
 * cells and an empty placeholder for a menu button. CreateTwistie, CreateMenu,
 * UpdateMenuReferences and RemoveMenu add or take away optional client-side widgets afterwards.
 * Image sources are filled in at PreRender, and the menu methods do nothing unless the row was
 * built in edit mode.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using HNFieldMappingAdmin.Model;

namespace HNFieldMappingAdmin.Controls
{
    public class HnTableRow : TableRow
    {        
        protected TableCell indentCell;
        protected TableCell leftCell;
        protected TableCell rightCell;
        protected string baseId;
        protected HnCss hnCss;
        protected string label;
        protected bool isEditMode;
        private PlaceHolder menuPlaceHolder;
        private HtmlImage twistieImage;
        protected HtmlButton menuButton;
        private HtmlImage menuButtonImage;

        public TableCell IndentCell
        {
            get { return indentCell; }
        }

        public TableCell LeftCell
        {
            get { return leftCell; }
        }

        public TableCell RightCell
        {
            get { return rightCell; }
        }

        public string BaseId
        {
            get { return baseId; }
        }

        public bool DisplayTwistie
        {
            get { return displayTwistie; }
            set { displayTwistie = value; }
        }

        /// <summary>
        /// Defaults to true; it is read only at PreRender, and only when CreateTwistie has made the
        /// image.
        /// </summary>
        protected bool displayTwistie = true;
        
        public HnTableRow(
            string id,
            HnCss hnCss,
            string label,
            bool isEditMode)
        {
            // A null or empty id gets a hex name from the hash of a new GUID, so the row still has
            // a base for its child control IDs; such a name differs on every request.
            this.baseId = (id == null || id == "" ? Guid.NewGuid().GetHashCode().ToString("x") : id);
            this.hnCss = hnCss;
            // The label is later written through a LiteralControl, which emits it as raw markup,
            // so the non-breaking-space entity keeps an empty label cell from collapsing.
            this.label = (label == null || label == "" ? "&nbsp;" : label);
            this.isEditMode = isEditMode;
            // hnCss must not be null: StyleCss styles the row, IndentCss prefixes the cell classes
            // (suffixed Indent, Left, Right), and Css styles the inner spans.
            this.CssClass = this.hnCss.StyleCss;
            this.ID = HnTools.GetTableRowId(baseId);

            this.indentCell = new TableCell();
            this.indentCell.CssClass = hnCss.IndentCss + "Indent";
            this.indentCell.HorizontalAlign = HorizontalAlign.Right;
            this.indentCell.Text = "&nbsp;";
            this.Cells.Add(indentCell);

            this.leftCell = new TableCell();
            this.leftCell.CssClass = hnCss.IndentCss + "Left";

            HtmlGenericControl span = new HtmlGenericControl("span");
            span.ID = HnTools.GetTableRowHeaderLeftId(this.baseId);
            span.Attributes["class"] = hnCss.Css;

            HtmlGenericControl nobr = new HtmlGenericControl("nobr");

            HtmlGenericControl labelSpan = new HtmlGenericControl("span");
            labelSpan.ID = HnTools.GetTableRowHeaderLeftLabelId(this.baseId);
            labelSpan.Attributes["class"] = "Label";
            labelSpan.Controls.Add(new LiteralControl(this.label));
            nobr.Controls.Add(labelSpan);
            
            // Slot right after the label inside the nobr, so a menu button stays on the label's
            // line; the menu methods add the button here and remove it again.
            menuPlaceHolder = new PlaceHolder();
            nobr.Controls.Add(menuPlaceHolder);
            
            span.Controls.Add(nobr);

            this.leftCell.Controls.Add(span);
            this.Cells.Add(leftCell);
            
            this.rightCell = new TableCell();
            this.rightCell.CssClass = this.hnCss.IndentCss + "Right";
            this.rightCell.Text = "&nbsp;";
            this.Cells.Add(rightCell);
            
            // Image URLs need Page, which is only set once the row is in a page's control tree, so
            // they are resolved in this handler instead of in the constructor.
            this.PreRender += new EventHandler(HnTableRow_PreRender);
        }
        
        /// <summary>
        /// Adds an image to the indent cell whose click calls the page script snECIconClick with
        /// the base ID; its source and visibility are set at PreRender.
        /// </summary>
        public void CreateTwistie()
        {
        	twistieImage = new HtmlImage();

            HtmlGenericControl span = new HtmlGenericControl("span");
            span.Attributes["class"] = hnCss.Css;

            twistieImage.ID = baseId + "Twistie";
            twistieImage.Attributes["class"] = "Twistie";
            twistieImage.Border = 0;
            twistieImage.Attributes["onclick"] = string.Format("snECIconClick('{0}')", baseId);
            
            span.Controls.Add(twistieImage);
            indentCell.Controls.Add(span);
       }
       
        /// <summary>
        /// Only in edit mode: adds a button whose onclick and onblur attributes are the given
        /// script strings, plus an image whose source is set at PreRender. It does not check for an
        /// existing button, so UpdateMenuReferences is the call to use when one may already be
        /// present.
        /// </summary>
        public void CreateMenu(string onMenuShowHandler, string onMenuHideHandler)
        {
            if (this.isEditMode)
            {
                this.menuButton = new HtmlButton();
                this.menuButton.ID = baseId + "MenuButton";
                this.menuButton.Attributes["class"] = "Menu";
                this.menuButton.Attributes["onclick"] = onMenuShowHandler;
                this.menuButton.Attributes["onblur"] = onMenuHideHandler;

                this.menuButtonImage = new HtmlImage();
                this.menuButtonImage.Border = 0;

                this.menuButton.Controls.Add(this.menuButtonImage);
                this.menuPlaceHolder.Controls.Add(menuButton);
            }
        }

        /// <summary>
        /// When no button exists yet, this builds it exactly as CreateMenu does; otherwise it only
        /// swaps the two script handlers on the existing button.
        /// </summary>
        public void UpdateMenuReferences(string onMenuShowHandler, string onMenuHideHandler)
        {
            if (!this.isEditMode)
            {
                return;
            }

            if (this.menuButton == null)
            {
                this.menuButton = new HtmlButton();
                this.menuButton.ID = baseId + "MenuButton";
                this.menuButton.Attributes["class"] = "Menu";
                this.menuButton.Attributes["onclick"] = onMenuShowHandler;
                this.menuButton.Attributes["onblur"] = onMenuHideHandler;

                this.menuButtonImage = new HtmlImage();
                this.menuButtonImage.Border = 0;

                this.menuButton.Controls.Add(this.menuButtonImage);
                this.menuPlaceHolder.Controls.Add(menuButton);
                return;
            }

            this.menuButton.Attributes["onclick"] = onMenuShowHandler;
            this.menuButton.Attributes["onblur"] = onMenuHideHandler;
        }
        
        /// <summary>
        /// Detaches the image, then the button, and clears both fields, so PreRender stops setting
        /// an icon and a later UpdateMenuReferences builds a fresh button.
        /// </summary>
        public void RemoveMenu()
        {
            if (!this.isEditMode)
            {
                return;
            }

            if (this.menuButton != null && this.menuButtonImage != null)
            {
                this.menuButton.Controls.Remove(this.menuButtonImage);
                this.menuButtonImage = null;
            }

            if (this.menuButton != null)
            {
                this.menuPlaceHolder.Controls.Remove(this.menuButton);
                this.menuButton = null;
            }
        }
        
        void HnTableRow_PreRender(object sender, EventArgs e)
        {
            if (twistieImage != null)
            {
                // TrimEnd avoids a double slash: ApplicationPath "/" becomes "" giving
                // "/images/TPlus.png", and "/app" gives "/app/images/TPlus.png".
                twistieImage.Src = String.Format(
                    "{0}/images/TPlus.png",
                    this.Page.Request.ApplicationPath.TrimEnd('/'));
                twistieImage.Visible = displayTwistie;
            }
            if (this.menuButtonImage != null)
            {
                // The icon is chosen by the indent class, e.g. IndentCss "Level1" under "/app"
                // gives "/app/images/Level1MenuIcon.png".
                this.menuButtonImage.Src = String.Format(
            		"{0}/images/{1}MenuIcon.png",
            		this.Page.Request.ApplicationPath.TrimEnd('/'),
                    hnCss.IndentCss);
            }
        }
    }
}
