using System;
using System.Collections.Specialized;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace HNConfiguration.Controls
{
	/// <summary>
	/// HnMenu represents an HTML element used as a menu.
	/// </summary>
	public class HnMenu : Panel, IPostBackEventHandler
	{
		/// <summary>
		/// Suffix appended to a row's base id to form the id of its menu button; HnTableRow builds
		/// the same id from the literal "MenuButton".
		/// </summary>
		public const string ReferredIdExtension = "MenuButton";

		public event HnMenuItemClickEventHandler MenuItemClick;

		private string cssPrefix;
		private string[] menuItems;
		private StringDictionary menuItemsHrefOverride;

		public StringDictionary MenuItemsHrefOverride {
			get { return menuItemsHrefOverride; }
			set { menuItemsHrefOverride = value; }
		}

		/// <summary>
		/// Constructor that only takes an id and an array of 
		/// representing the menu items .
		/// </summary>
		/// <param name="id"></param>
		/// <param name="menuItems"></param>
		public HnMenu(string id, string[] menuItems) : this(id, "", menuItems) {
		}

		/// <summary>
		/// Constructor for a menu of one item.
		/// </summary>
		public HnMenu(string id, string menuItem) : this(id, new string[] { menuItem }) {
		}

		/// <summary>
		/// Constructor that takes an id, an array of
		/// menu items, and a css prefix.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="cssPrefix"></param>
		/// <param name="menuItems"></param>
		public HnMenu(string id, string cssPrefix, string[] menuItems) {
			// The id set here is what ClientID is derived from, and ClientID prefixes every item
			// div and anchor id and is passed to mShow and mHide.
			ID = id;
			this.cssPrefix = cssPrefix;
			this.menuItems = menuItems;
			// Never null after construction, so the Load handler can call ContainsKey without a
			// check; callers may replace it through the property.
			menuItemsHrefOverride = new StringDictionary();

			CssClass = this.cssPrefix + "Menu";
			// Starts hidden at the top-left corner; mShow is expected to move it and make it
			// visible.
			Attributes["style"] = "position:absolute; left:0px; top:0px; visibility:hidden";
			Load += new EventHandler(HnMenu_Load);
		}

		/// <summary>
		/// Generates the javascript necessary for showing and hiding the menu
		/// element. This method overloads the other GetMenuReferences method;
		/// it sets string values to the correct format for passing as arguments
		/// to the javascript function Menu.show().
		/// </summary>
		/// <returns></returns>
		public string GetMenuShowReference(string sourceId, string[] enabledItems) {
			StringCollection se = new StringCollection();
			// A null or empty array gives an empty collection, so the shown menu lists no enabled
			// items rather than throwing.
			if ((enabledItems != null) && (enabledItems.Length > 0)) {
				se.AddRange(enabledItems);
			}

			return (GetMenuShowReference(sourceId, se));
		}

		/// <summary>
		/// Shows the menu with one item enabled.
		/// </summary>
		public string GetMenuShowReference(string sourceId, string enabledItem) {
			return GetMenuShowReference(sourceId, new string[] { enabledItem });
		}

		/// <summary>
		/// Generates the javascript necessary for showing and hiding the menu
		/// element. This is the main GetMenuReferences method; it sets string 
		/// values to the correct format for passing as arguments to the javascript 
		/// function Menu.show().
		/// </summary>
		/// <returns></returns>
		public string GetMenuShowReference(string sourceId, StringCollection enabledItems) {
			StringBuilder sbem = new StringBuilder();

			// go through all the menu items
			for (int i = 0, len = this.menuItems.Length; i < len; i++) {
				// add only the menu items that are enabled
				if (enabledItems.Contains(this.menuItems[i])) {
					// Items are sent by position, not by name. For items {"Add","Delete","Edit"}
					// with "Add" and "Edit" enabled, the string is "0;2;".
					sbem.Append(i).Append(";");
				}
			}

			// Item names are never embedded here, only the count and indexes, so quotes in names
			// cannot break this script string.
			return (String.Format("mShow('{0}','{1}',{2},'{3}')", this.ClientID, sourceId, this.menuItems.Length, sbem.ToString()));
		}

		/// <summary>
		/// Generates the javascript necessary for hiding the menu element.
		/// </summary>
		/// <returns></returns>
		public string GetMenuHideReference() {
			return (String.Format("mHide('{0}')", this.ClientID));
		}

		/// <summary>
		/// Called by the system as the control is loading.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HnMenu_Load(object sender, EventArgs e) {
			// With no items, no script is registered and no child elements are created, so the
			// menu renders as an empty hidden panel.
			if (menuItems == null)
				return;
			if (menuItems.Length == 0)
				return;

			// Registered under the fixed key "mMenu", so several menus on one page include Menu.js
			// only once.
			Page.RegisterClientScriptBlock("mMenu",
				String.Format("<script language='javascript' src='{0}/resources/Menu.js'></script>",
				Page.Request.ApplicationPath.TrimEnd('/'))
				);

			// create post back link for the menu items, i.e, 
			// these are <a> tags that post back the clicked menu item's name
			// as the event argument (see RaisePostBackEvent below)
			string linkFormat = Page.GetPostBackClientHyperlink(this, "::{0}");

			// Points at the quote that opens the "::{0}" argument. Inserting "mSourceId+" there
			// makes the client send its current source id in front of "::", which
			// RaisePostBackEvent later splits off.
			int separatorPos = linkFormat.IndexOf("::{0}") - 1;
			// If the placeholder is not found, IndexOf returns -1, separatorPos becomes -2, and the link
			// format is left unchanged.
			if (separatorPos > 0) {
				linkFormat = linkFormat.Substring(0, separatorPos) + "mSourceId+" + linkFormat.Substring(separatorPos);
			}

			HtmlGenericControl div;

			// first, for each menu item, create an <a>
			// element inside a <div> element html element
			HtmlAnchor a;
			for (int i = 0, len = menuItems.Length; i < len; i++) {
				div = new HtmlGenericControl("div");
				// The item index in the id matches the positions that GetMenuShowReference sends,
				// which is how the script finds the enabled items.
				div.ID = String.Format("{0}_{1}", this.ID, i.ToString());

				// create the front row
				a = new HtmlAnchor();
				a.ID = div.ID + "e";
				a.Attributes["class"] = cssPrefix + "MenuItem";
				// These flags let the script tell whether the pointer is over an item, so that the
				// button's onblur hide can be cancelled while a click is in progress.
				a.Attributes["onmouseover"] = "mCancel=true;";
				a.Attributes["onmouseout"] = "mCancel=false;";
				// An entry in the override table replaces the postback link entirely, so clicking
				// that item raises no MenuItemClick.
				a.HRef = (menuItemsHrefOverride.ContainsKey(menuItems[i]) ?
					menuItemsHrefOverride[menuItems[i]]
					: String.Format(linkFormat, menuItems[i]));
				a.InnerText = menuItems[i];
				div.Controls.Add(a);

				// create the back row
				HtmlGenericControl span = new HtmlGenericControl("span");
				// The "e" anchor and "d" span hold the same text, presumably the enabled and
				// disabled forms of one item, chosen by the script.
				span.ID = div.ID + "d";
				span.Attributes["class"] = cssPrefix + "MenuItem";
				span.Controls.Add(new LiteralControl(menuItems[i]));
				div.Controls.Add(span);

				Controls.Add(div);
			}
		}

		/// <summary>
		/// OnMenuItem event fires when a menu item is clicked.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnMenuItemClick(HnMenuItemClickEventInfo e) {
			if (MenuItemClick != null)
				MenuItemClick(this, e);
		}

		/// <summary>
		/// Process raised postbacks for the control.
		/// </summary>
		/// <param name="eventArgument"></param>
		public void RaisePostBackEvent(string eventArgument) {
			// The expected argument is "<sourceId>::<item>". Only the first "::" splits it, so an
			// item name may itself contain "::".
			int separatorPos = eventArgument.IndexOf("::");

			// An argument without "::" is ignored and raises no event.
			if (separatorPos < 0)
				return;

			string sourceId = eventArgument.Substring(0, separatorPos);
			string menuItem = eventArgument.Substring(separatorPos + 2);

			// find what menu item was clicked in this menu; if such menu item is found,
			// create event information and raise the event MenuItemClick
			for (int i = 0, len = this.menuItems.Length; i < len; i++)
				if (this.menuItems[i] == menuItem) {
					OnMenuItemClick(new HnMenuItemClickEventInfo(sourceId, menuItem));

					// stop looping since we already found the match
					i = len;
				}
		}
	}
}
