/*
 * Renders one attribute as a choice among caller-supplied list items. In edit mode this is a
 * single-row table of radio buttons sharing one group name; in read-only mode it is a span showing
 * the selected item's value. selectedIndex picks the item in both modes. The static members supply
 * two log-level item sets, each with a key collection in matching order for finding that index.
 */
using System.Collections.Specialized;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace HNConfiguration.Controls
{
	// <summary>
	/// RadioButtonList element for HN Administration web application.
	/// </summary>
	public class HnTableRowRadioList : HnTableRowInput
	{
		/// <summary>
		/// Null in read-only mode; in edit mode it holds one button per list item, in list order.
		/// </summary>
		private HtmlInputRadioButton [] radioButtons;

		public HtmlInputRadioButton [] RadioButtons
		{
			get
			{
				return radioButtons;
			}
		}
    

		/// <summary>
		/// Keys match the item values below in order, so IndexOf of a stored value gives
		/// selectedIndex; for example "2" gives 3. Each get builds a new collection.
		/// </summary>
		public static StringCollection PredefinedListKeys_EventLogLevelWithDefault
		{
			get
			{
				StringCollection returnValue = new StringCollection();
				returnValue.AddRange(new string[] { "", "0", "1", "2", "3", "4" });
				return returnValue;
			}
		}

		public static ListItem [] PredefinedList_EventLogLevelWithDefault
		{
			get
			{
				return new ListItem[]
					{
						new ListItem("Default", ""),
						new ListItem("Off",     "0"),
						new ListItem("Error",   "1"),
						new ListItem("Warning", "2"),
						new ListItem("Info",    "3"),
						new ListItem("Verbose", "4")
					};
			}
		}


		/// <summary>
		/// Same keys without the empty default, so "2" gives index 2 here.
		/// </summary>
		public static StringCollection PredefinedListKeys_EventLogLevelWithoutDefault
		{
			get
			{
				StringCollection returnValue = new StringCollection();
				returnValue.AddRange(new string[] { "0", "1", "2", "3", "4" });
				return returnValue;
			}
		}

		public static ListItem [] PredefinedList_EventLogLevelWithoutDefault
		{
			get
			{
				return new ListItem[]
					{
						new ListItem("Off",     "0"),
						new ListItem("Error",   "1"),
						new ListItem("Warning", "2"),
						new ListItem("Info",    "3"),
						new ListItem("Verbose", "4")
					};
			}
		}


		/// <summary>
		/// radioListItems must not be null in edit mode, where its Length is read directly.
		/// </summary>
		public HnTableRowRadioList(HNConfiguration.Model.HNElement hnElement,
			string attributeName,
			HnCss hnCss,
			bool isEditMode,
			ListItem [] radioListItems,
			int selectedIndex) : 
			base(hnElement, attributeName, hnCss, attributeName, isEditMode)
		{
			if (this.isEditMode)
			{
				Table valueTable = new Table();
				valueTable.ID = baseId;

				TableRow valueTableRow = new TableRow();

				radioButtons = new HtmlInputRadioButton[radioListItems.Length];
				for (int i = 0, k = radioListItems.Length; i < k; i++)
				{
					TableCell valueTableCell = new TableCell();

					radioButtons[i] = new HtmlInputRadioButton();
					// IDs are numbered by position; a baseId of "Level" with three items gives
					// Level_0, Level_1 and Level_2.
					radioButtons[i].ID = string.Format("{0}_{1}", baseId, i);
					// A shared Name makes the browser treat the buttons as one group, so only one
					// can be checked at a time.
					radioButtons[i].Name = baseId;
					radioButtons[i].Value = radioListItems[i].Value;
					// A selectedIndex outside the list, such as -1, leaves every button unchecked.
					radioButtons[i].Checked = (i == selectedIndex);
					radioButtons[i].Attributes["onclick"] = string.Format("ccUpdateRadio('{0}', '{1}');", baseId, radioListItems[i].Value);

					valueTableCell.Controls.Add(radioButtons[i]);

					HtmlGenericControl label = new HtmlGenericControl("label");
					// Pointing the label at the button id lets a click on the text select the
					// button.
					label.Attributes["for"] = radioButtons[i].ID;
					label.Controls.Add(new LiteralControl(radioListItems[i].Text));

					valueTableCell.Controls.Add(label);

					valueTableRow.Cells.Add(valueTableCell);
				}

				valueTable.Rows.Add(valueTableRow);

				inputSpan.Controls.Add(valueTable);
			}
			else
			{
				string selectedValue = "";

				try
				{
					// An out-of-range index or a null list throws here; the empty catch leaves
					// selectedValue as "", so the span shows &nbsp;.
					selectedValue = radioListItems[selectedIndex].Value;
				}
				catch
				{
				}

				HtmlGenericControl nobr = new HtmlGenericControl("nobr");

				HtmlGenericControl span = new HtmlGenericControl("span");
				span.Attributes["class"] = "Value";
				// Shows the item's Value rather than its Text, so a level list displays "2", not
				// "Warning". An empty value renders as &nbsp; to keep the cell from collapsing.
				span.Controls.Add(new LiteralControl((selectedValue == null || selectedValue == "") ? "&nbsp;" : selectedValue));
				nobr.Controls.Add(span);

				inputSpan.Controls.Add(nobr);
			}
		}
	}
}
