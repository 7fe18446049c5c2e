/*
 * Shows one attribute of an element as a radio list. In edit mode it builds a one-row table of
 * labelled radio buttons whose clicks call the page script ccUpdateRadio; otherwise it shows the
 * selected item's value as text. The base class supplies the row, the attribute lookup and the
 * input span that receives either form.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using HNFieldMappingAdmin.Model;

namespace HNFieldMappingAdmin.Controls
{
    public class HnTableRowRadioList : HnTableRowInput
    {
        private HtmlInputRadioButton[] radioButtons;

        public HtmlInputRadioButton[] RadioButtons
        {
            get { return this.radioButtons; }
        }

        /// <summary>
        /// Both YesNo helpers build a new instance on each call, so callers may change what they
        /// get; these keys match the values of PredefinedList_YesNo.
        /// </summary>
        public static StringCollection PredefinedListKeys_YesNo
        {
            get
            {
                StringCollection list = new StringCollection();
                list.AddRange(new string[] { "true", "false" });
                return list;
            }
        }

        public static ListItem[] PredefinedList_YesNo
        {
            get
            {
                ListItem[] list = new ListItem[2];
                list[0] = new ListItem("Yes", "true");
                list[1] = new ListItem("No", "false");
                return list;
            }
        }

        public HnTableRowRadioList(
            HNElement hnElement,
            string attributeName,
            HnCss hnCss,
            bool isEditMode,
            ListItem[] radioListItems,
            int selectedIndex) : base(
                hnElement,
                attributeName,
                hnCss,
                attributeName,
                isEditMode)
        {
            if (this.isEditMode)
            {
                Table table = new Table();
                table.ID = this.baseId;
                TableRow tableRow = new TableRow();

                // In edit mode radioListItems must not be null; there is one button per item, at
                // the same index.
                this.radioButtons = new HtmlInputRadioButton[radioListItems.Length];

                for (int i = 0, n = radioListItems.Length; i < n; i++)
                {
                    TableCell cell = new TableCell();

                    this.radioButtons[i] = new HtmlInputRadioButton();
                    // IDs run baseId_0, baseId_1 and so on, and each label's for attribute points
                    // at them; the shared Name puts all buttons in one group, so the browser keeps
                    // only one checked.
                    this.radioButtons[i].ID = String.Format("{0}_{1}", this.baseId, i);
                    this.radioButtons[i].Name = this.baseId;
                    this.radioButtons[i].Value = radioListItems[i].Value;
                    // A selectedIndex outside 0 to Length-1, such as -1, leaves every button
                    // unchecked.
                    this.radioButtons[i].Checked = i == selectedIndex;
                    this.radioButtons[i].Attributes["onclick"] = string.Format(
                        "ccUpdateRadio('{0}', '{1}');",
                        this.baseId,
                        radioListItems[i].Value);
                    cell.Controls.Add(this.radioButtons[i]);
                    
                    HtmlGenericControl label = new HtmlGenericControl("label");
                    label.Attributes["for"] = this.radioButtons[i].ID;
                    label.Controls.Add(new LiteralControl(radioListItems[i].Text));
                    cell.Controls.Add(label);
                    
                    tableRow.Cells.Add(cell);
                }
                
                table.Rows.Add(tableRow);

                this.inputSpan.Controls.Add(table);
            }
            else
            {
                string value = "";
                try
                {
                    // The read-only view shows the item's Value, not its Text, e.g. "true" rather
                    // than "Yes". A null list or an out-of-range index is swallowed and leaves
                    // value empty, which renders as a non-breaking space.
                    value = radioListItems[selectedIndex].Value;
                }
                catch {}

                HtmlGenericControl nobr = new HtmlGenericControl("nobr");
                HtmlGenericControl valueSpan = new HtmlGenericControl("span");
                valueSpan.Attributes["class"] = "Value";
                valueSpan.Controls.Add(
                    new LiteralControl(
                        value == null || value == ""
                            ? "&nbsp;"
                            : value));
                nobr.Controls.Add(valueSpan);

                this.inputSpan.Controls.Add(nobr);
            }
        }
    }
}
