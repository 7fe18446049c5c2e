/*
 * Builds a hidden, absolutely positioned panel of menu items and turns a click on one of them into
 * a MenuItemClick event on the server. On Load it registers resources/Menu.js and adds, for each
 * item, a div holding a postback anchor and a plain span with the same text. GetMenuShowReference
 * and GetMenuHideReference return script call strings for mShow and mHide that a page attaches to
 * other elements. A click posts back an argument of the form sourceId::itemText, and
 * RaisePostBackEvent splits it and raises the event. The items are fixed at construction, because
 * Load builds the child controls from them.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;

namespace HNFieldMappingAdmin.Controls
{
    /// <summary>
    /// Custom menu control.
    /// *Since the menu is dynamic, it is recommend that the ViewState is disabled.
    /// </summary>
    public class HnMenu : Panel, IPostBackEventHandler
    {
        public const string ReferredIdExtension = "MenuButton";
        /// <summary>
        /// Backing delegate for the MenuItemClick event; the explicit add and remove accessors
        /// combine handlers into it.
        /// </summary>
        private HnMenuItemClickEventHandler menuItemClickEventHandler = null;
        private string cssPrefix;
        private string[] menuItems;
        public event HnMenuItemClickEventHandler MenuItemClick
        {
            add
            {
                menuItemClickEventHandler += value;
            }
            remove
            {
                menuItemClickEventHandler -= value;
            }
        }
        public string[] MenuItems
        {
            get { return menuItems; }
        }
        /// <summary>
        /// An empty prefix gives the CSS classes "Menu" and "MenuItem".
        /// </summary>
        public HnMenu(string id, string[] menuItems) : this(id, "", menuItems) { }
        public HnMenu(string id, string cssPrefix, string[] menuItems)
            : base()
        {
            ID = id;
            this.cssPrefix = cssPrefix;
            this.menuItems = menuItems;

            // The prefix is prepended to each class name; for example, the prefix "Nav" gives the
            // panel "NavMenu" and its items "NavMenuItem".
            this.CssClass = cssPrefix + "Menu";
            Attributes["style"] = "position:absolute; left:0px; top:0px; visibility:hidden";
            Load += new EventHandler(HnMenu_Load);
        }
        public HnMenu(string id, StringCollection menuItems) : this(id, "", menuItems) { }
        public HnMenu(string id, string cssPrefix, StringCollection menuItems)
            : base()
        {
            ID = id;
            this.cssPrefix = cssPrefix;
            // The items are copied into a new array, so later changes to the passed collection do
            // not alter the menu.
            this.menuItems = new string[menuItems.Count];
            menuItems.CopyTo(this.menuItems, 0);

            this.CssClass = cssPrefix + "Menu";
            Attributes["style"] = "position:absolute; left:0px; top:0px; visibility:hidden";
            Load += new EventHandler(HnMenu_Load);
        }
        public string GetMenuShowReference(string sourceId, string[] disabledItems)
        {
            // A null or empty array becomes an empty collection, so the Contains call in the other
            // overload always has a collection to search.
            StringCollection newDisabledItems = new StringCollection();
            if (disabledItems != null && disabledItems.Length > 0)
            {
                newDisabledItems.AddRange(disabledItems);
            }
            return GetMenuShowReference(sourceId, newDisabledItems);
        }
        public string GetMenuShowReference(string sourceId, StringCollection disabledItems)
        {
            StringBuilder enabledItems = new StringBuilder();
            // This collects the indexes of enabled items, each followed by ';'.
            // For example, with three items and the second disabled, the result is "0;2;".
            for (int i = 0, iLen = menuItems.Length; i < iLen; i++)
            {
                if (!disabledItems.Contains(menuItems[i]))
                {
                    enabledItems.Append(i).Append(";");
                }
            }
            // For example, with ClientID "m1", source "row3", three items and the second disabled,
            // this returns mShow('m1','row3',3,'0;2;').
            return String.Format("mShow('{0}','{1}',{2},'{3}')", ClientID, sourceId, menuItems.Length, enabledItems.ToString());
        }
        public string GetMenuHideReference()
        {
            return String.Format("mHide('{0}')", ClientID);
        }

        private void HnMenu_Load(object sender, EventArgs e)
        {
            // With null or no items, nothing is registered or built, so the panel renders empty.
            if (menuItems == null)
            {
                return;
            }
            if (menuItems.Length == 0)
            {
                return;
            }

            // Register needed client JavaScript source.
            Page.RegisterClientScriptBlock("mMenu", String.Format(@"<script language='javascript' src='{0}/resources/Menu.js'></script>", Page.Request.ApplicationPath.TrimEnd('/')));

            // Create an exec server-side JavaScript function.
            string postBack = Page.GetPostBackClientHyperlink(this, "::{0}");
            // The index points one character before "::{0}", at the quote that opens the event
            // argument; IndexOf returning -1 gives -2 and skips the insertion.
            int separatorPos = postBack.IndexOf("::{0}") - 1;
            if (separatorPos > 0)
            {
                // This turns ...,'::{0}') into ...,mSourceId+'::{0}'), so the posted argument
                // starts with the client variable mSourceId followed by "::" and the item text.
                postBack = postBack.Substring(0, separatorPos) + "mSourceId+" + postBack.Substring(separatorPos);
            }

            // Add option items.
            HtmlGenericControl div;
            HtmlGenericControl span;
            HtmlAnchor a;
            for (int i = 0, iLen = menuItems.Length; i < iLen; i++)
            {
                // Create option container.
                div = new HtmlGenericControl("div");
                // Child IDs derive from the menu ID and item index; for example, item 2 of menu
                // "m1" gets div "m1_2", anchor "m1_2e" and span "m1_2d".
                div.ID = String.Format("{0}_{1}", ID, i.ToString());

                // Create text option container
                a = new HtmlAnchor();
                a.ID = div.ID + "e";
                a.Attributes["class"] = cssPrefix + "MenuItem";
                // While the pointer is over an item, the client variable mCancel is true; leaving
                // the item sets it back to false.
                a.Attributes["onmouseover"] = "mCancel=true;";
                a.Attributes["onmouseout"] = "mCancel=false;";
                // The item text fills the {0} left in the postback script.
                a.HRef = String.Format(postBack, menuItems[i]);
                a.InnerText = menuItems[i];
                div.Controls.Add(a);

                //Create label option container
                span = new HtmlGenericControl("span");
                span.ID = div.ID + "d";
                span.Attributes["class"] = cssPrefix + "MenuItem";
                span.Controls.Add(new LiteralControl(menuItems[i]));
                div.Controls.Add(span);

                Controls.Add(div);
            }
        }
       
        /// <summary>
        /// The event is raised only when at least one handler is attached.
        /// </summary>
        protected virtual void OnMenuItemClick(HnMenuItemClickEventInfo e)
        {
            if (menuItemClickEventHandler != null)
            {
                menuItemClickEventHandler(this, e);
            }
        }

        // Post back event processing.
        public void RaisePostBackEvent(string eventArgument)
        {
            // For example, "row3::Delete" splits into the referred ID "row3" and the item
            // "Delete".
            int separatorPos = eventArgument.IndexOf("::");
            if (separatorPos < 0)
            {
                return;  // Invalid event argument.
            }

            string referredId = eventArgument.Substring(0, separatorPos);
            string menuItem = eventArgument.Substring(separatorPos + 2);
            for (int i = 0, iLen = menuItems.Length; i < iLen; i++)
            {
                // Only an exact match against a configured item raises the event, so any other
                // text posted back is ignored.
                if (menuItems[i] == menuItem)
                {
                    OnMenuItemClick(new HnMenuItemClickEventInfo(referredId, menuItem));
                    // Setting i to iLen ends the loop, so a name listed twice raises the event
                    // once.
                    i = iLen;
                }
            }
        }
    }
}
