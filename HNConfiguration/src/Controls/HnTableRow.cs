using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace HNConfiguration.Controls
{
	/// <summary>
	/// HnTableRow represents an <tr> row html element.
	/// </summary>
	public class HnTableRow : TableRow
	{
		// ui controls that can be referenced outside of the class
		protected TableCell indentCell;
		public TableCell IndentCell {
			get {
				return indentCell;
			}
		}

		protected TableCell leftCell;
		public TableCell LeftCell {
			get {
				return leftCell;
			}
		}

		protected TableCell rightCell;
		public TableCell RightCell {
			get {
				return rightCell;
			}
		}

		// other stuff that should be available to other classes
		protected string baseId;
		public string BaseId {
			get {
				return baseId;
			}
		}

		protected HnCss hnCss;
		protected string label;
		protected bool isEditMode;

		private PlaceHolder menuPlaceHolder;
		private HtmlImage twistieImage;

		protected HtmlButton menuButton;
		private HtmlImage menuButtonImage;

		/// <summary>
		/// Constructor that takes an id, an HnCss object, a label
		/// and a boolean indicating whether it's in edit mode or not.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="hnCss"></param>
		/// <param name="label"></param>
		/// <param name="isEditMode"></param>
		public HnTableRow(string id, HnCss hnCss, string label, bool isEditMode) {
			// With no id, a random hex id taken from a GUID hash is used. It differs on every
			// request, so controls inside the row do not keep their ids across postbacks.
			if (id == null || id == "")
				baseId = Guid.NewGuid().GetHashCode().ToString("x");
			else
				baseId = id;

			this.hnCss = hnCss;
			// A non-breaking space keeps the cell from collapsing. The label is added as a literal
			// without encoding, so markup in it is rendered as HTML.
			if (label == null || label == "")
				this.label = "&nbsp;";
			else
				this.label = label;
			this.isEditMode = isEditMode;

			this.CssClass = this.hnCss.StyleCss;
			ID = HnTools.GetTableRowId(this.baseId);

			// create and add the indent cell
			indentCell = new TableCell();
			// Cell classes combine IndentCss with a fixed position suffix, for example "XIndent",
			// "XLeft" and "XRight".
			indentCell.CssClass = this.hnCss.IndentCss + "Indent";
			indentCell.HorizontalAlign = HorizontalAlign.Right;
			indentCell.Text = "&nbsp;";
			Cells.Add(indentCell);

			// create and add the left cell
			leftCell = new TableCell();
			leftCell.CssClass = hnCss.IndentCss + "Left";

			HtmlGenericControl leftSpan = new HtmlGenericControl("span");
			leftSpan.Attributes["class"] = hnCss.Css;

			HtmlGenericControl nobr = new HtmlGenericControl("nobr");

			HtmlGenericControl labelSpan = new HtmlGenericControl("span");
			labelSpan.Attributes["class"] = "Label";
			labelSpan.Controls.Add(new LiteralControl(this.label));

			nobr.Controls.Add(labelSpan);

			// Reserved slot after the label where CreateMenu or UpdateMenuReferences inserts the
			// menu button.
			menuPlaceHolder = new PlaceHolder();
			nobr.Controls.Add(menuPlaceHolder);

			leftSpan.Controls.Add(nobr);
			leftCell.Controls.Add(leftSpan);

			Cells.Add(leftCell);

			// create and add the right cell
			rightCell = new TableCell();
			rightCell.CssClass = this.hnCss.IndentCss + "Right";
			// Placeholder text; subclasses add their controls to this cell.
			rightCell.Text = "&nbsp;";
			Cells.Add(rightCell);

			// Image sources need Page.Request, which is not available until the row is on a page,
			// so they are set at PreRender.
			PreRender += new EventHandler(HnTableRow_PreRender);
		}

		/// <summary>
		/// Enables the twistie so its annotations can be 
		/// shown or hidden.
		/// </summary>
		public void CreateTwistie() {
			twistieImage = new HtmlImage();

			HtmlGenericControl twistieSpan = new HtmlGenericControl("span");
			twistieSpan.Attributes["class"] = hnCss.Css;

			twistieImage.ID = baseId + "Twistie";
			twistieImage.Attributes["class"] = "Twistie";
			twistieImage.Border = 0;
			// The client toggle is keyed by baseId, not by the twistie's ClientID.
			twistieImage.Attributes["onclick"] = String.Format("snECIconClick('{0}')", baseId);

			twistieSpan.Controls.Add(twistieImage);
			indentCell.Controls.Add(twistieSpan);
		}

		/// <summary>
		/// Adds a menu for the table row element.
		/// </summary>
		/// <param name="onMenuShowHandler"></param>
		/// <param name="onMenuHideHandler"></param>
		public void CreateMenu(string onMenuShowHandler, string onMenuHideHandler) {
			// In view mode no button is created, and the other menu methods also return early.
			if (isEditMode) {
				menuButton = new HtmlButton();
				// This suffix matches HnMenu.ReferredIdExtension.
				menuButton.ID = baseId + "MenuButton";
				menuButton.Attributes["class"] = "Menu";
				menuButton.Attributes["onclick"] = onMenuShowHandler;
				menuButton.Attributes["onblur"] = onMenuHideHandler;

				menuButtonImage = new HtmlImage();
				menuButtonImage.Border = 0;

				menuButton.Controls.Add(menuButtonImage);

				menuPlaceHolder.Controls.Add(menuButton);
			}
		}

		/// <summary>
		/// Updates the references to be called when the menu
		/// is clicked.
		/// </summary>
		/// <param name="onMenuShowHandler"></param>
		/// <param name="onMenuHideHandler"></param>
		public void UpdateMenuReferences(string onMenuShowHandler, string onMenuHideHandler) {
			if (!isEditMode)
				return;

			// Creates the button if CreateMenu was never called; otherwise only the handlers
			// change, so calling this repeatedly does not add duplicate buttons.
			if (menuButton == null) {
				menuButton = new HtmlButton();
				menuButton.ID = baseId + "MenuButton";
				menuButton.Attributes["class"] = "Menu";
				menuButton.Attributes["onclick"] = onMenuShowHandler;
				menuButton.Attributes["onblur"] = onMenuHideHandler;

				menuButtonImage = new HtmlImage();
				menuButtonImage.Border = 0;

				menuButton.Controls.Add(menuButtonImage);

				menuPlaceHolder.Controls.Add(menuButton);
			} else {
				// menu button already exists, so just update the handlers
				menuButton.Attributes["onclick"] = onMenuShowHandler;
				menuButton.Attributes["onblur"] = onMenuHideHandler;
			}
		}

		/// <summary>
		/// Removes the menu.
		/// </summary>
		public void RemoveMenu() {
			if (!isEditMode)
				return;

			// The image is detached before the button, and both fields are nulled so PreRender
			// skips them and a later UpdateMenuReferences builds a fresh button.
			if ((menuButton != null) && (menuButtonImage != null)) {
				menuButton.Controls.Remove(menuButtonImage);
				menuButtonImage = null;
			}

			if (menuButton != null) {
				menuPlaceHolder.Controls.Remove(menuButton);
				menuButton = null;
			}
		}

		/// <summary>
		/// Called by the system just before the control is rendered.
		/// Loads the images.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HnTableRow_PreRender(object sender, EventArgs e) {
			if (twistieImage != null)
				twistieImage.Src = String.Format("{0}/images/TPlus.png", Page.Request.ApplicationPath.TrimEnd('/'));

			if (menuButtonImage != null)
				menuButtonImage.Src = String.Format("{0}/images/{1}MenuIcon.png", Page.Request.ApplicationPath.TrimEnd('/'), this.hnCss.IndentCss);
		}
	}
}
