/*
 * Builds a blank divider row by reusing the base row with a generated ID, no label and edit mode
 * off. It then replaces each cell's content with a span classed Css wrapping a span classed
 * IndentCss plus "Separator" that holds a non-breaking space. The look of the divider comes from
 * those classes alone.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace HNFieldMappingAdmin.Controls
{
    public class HnTableRowSeparator : HnTableRow
    {
        protected TableCell centerCell;
        
        public TableCell CenterCell
        {
        	get { return centerCell; }
        }
             
        public HnTableRowSeparator(HnCss hnCss) : base("", hnCss, "", false)
        {
            // Clearing drops what the base constructor added; for the left cell this includes the
            // label span and the menu placeholder, so a separator never shows a menu.
            this.indentCell.Controls.Clear();
            HtmlGenericControl span = new HtmlGenericControl("span");
            span.Attributes["class"] = hnCss.Css;            
            HtmlGenericControl indentSpan = new HtmlGenericControl("span");
            indentSpan.Attributes["class"] = this.hnCss.IndentCss + "Separator";
            indentSpan.Controls.Add(new LiteralControl("&nbsp;"));            
            span.Controls.Add(indentSpan);            
            this.indentCell.Controls.Add(span);

            this.leftCell.Controls.Clear();
            span = new HtmlGenericControl("span");
            span.Attributes["class"] = hnCss.Css;
            indentSpan = new HtmlGenericControl("span");
            indentSpan.Attributes["class"] = this.hnCss.IndentCss + "Separator";
            indentSpan.Controls.Add(new LiteralControl("&nbsp;"));            
            span.Controls.Add(indentSpan);            
            this.leftCell.Controls.Add(span);
            
            if (this.centerCell != null)
            {
                this.centerCell.Controls.Clear();
                span = new HtmlGenericControl("span");
                span.Attributes["class"] = hnCss.Css;
                indentSpan = new HtmlGenericControl("span");
                indentSpan.Attributes["class"] = this.hnCss.IndentCss + "Separator";
                indentSpan.Controls.Add(new LiteralControl("&nbsp;"));            
                span.Controls.Add(indentSpan);            
                this.centerCell.Controls.Add(span);
            }
            
            // The right cell gets the same nested spans as the other cells.
            this.rightCell.Controls.Clear();
            span = new HtmlGenericControl("span");
            span.Attributes["class"] = hnCss.Css;
            indentSpan = new HtmlGenericControl("span");
            indentSpan.Attributes["class"] = this.hnCss.IndentCss + "Separator";
            indentSpan.Controls.Add(new LiteralControl("&nbsp;"));            
            span.Controls.Add(indentSpan);            
            this.rightCell.Controls.Add(span);
        }
    }
}
