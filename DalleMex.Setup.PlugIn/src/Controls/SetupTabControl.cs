/*
 * Custom-paints a tab control whose colors, border and images can be set as properties. Each color
 * field holds Color.Empty to mean unset, and its getter then falls back: tab background to
 * BackColor, BackColor to the parent's color or the default, border to black. Every setter
 * invalidates, so OnPaint redraws everything. OnPaint fills the control, frames the selected page
 * with a border, then draws each tab header with a border, a fill or image, and centered text that
 * is rotated for side-aligned tabs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace DalleMex.Setup.PlugIn.Controls
{
    public class SetupTabControl : TabControl
    {
        private Image tabBackgroundImage;
        private Image backgroundImage;
        /// <summary>
        /// Empty means unset, and the TabBackgroundColor getter then returns BackColor.
        /// </summary>
        private Color tabBackgroundColor = Color.Empty;
        /// <summary>
        /// While this is Empty, BackColor follows the parent's BackColor.
        /// </summary>
        private Color backColor = Color.Empty;
        private Color borderColor = Color.Empty;

        #region Public Properties
        [Description("The background image of the tabs."), Browsable(true)]
        public Image TabBackgroundImage
        {
            get
            {
                return tabBackgroundImage;
            }
            set
            {
                tabBackgroundImage = value;
                this.Invalidate();
            }
        }

        [Browsable(true), Description("The background color of the tabs.")]
        public Color TabBackgroundColor
        {
            get
            {
                return (this.tabBackgroundColor.Equals(Color.Empty) ? this.BackColor : this.tabBackgroundColor);
            }
            set
            {
                if (!this.tabBackgroundColor.Equals(value))
                {
                    this.tabBackgroundColor = value;
                    this.Invalidate();
                    // BackColorChanged is raised here too, so its listeners also hear of tab color
                    // changes.
                    this.OnBackColorChanged(EventArgs.Empty);
                }
            }
        }

        [Browsable(true), Description("The background image of this control.")]
        public override Image BackgroundImage
        {
            get
            {
                return backgroundImage;
            }
            set
            {
                backgroundImage = value;
                this.Invalidate();
            }
        }

        [Description("The background color used to display text and graphics in a control."), Browsable(true)]
        public override Color BackColor
        {
            get
            {
                // The fallback order is the explicit value, then the parent's BackColor, then
                // Control.DefaultBackColor when there is no parent.
                return (this.backColor.Equals(Color.Empty) ? (this.Parent == null ? Control.DefaultBackColor : this.Parent.BackColor) : this.backColor);
            }
            set
            {
                if (!this.backColor.Equals(value))
                {
                    this.backColor = value;
                    this.Invalidate();
                    this.OnBackColorChanged(EventArgs.Empty);
                }
            }
        }

        [Description("The background color used to display text and graphics in a control."), Browsable(true)]
        public Color BorderColor
        {
            get
            {
                return (this.borderColor.Equals(Color.Empty) ? Color.Black : this.borderColor);
            }
            set
            {
                if (!this.borderColor.Equals(value))
                {
                    this.borderColor = value;
                    this.Invalidate();
                }
            }
        }
        #endregion region

        public SetupTabControl()
        {
            // UserPaint hands all drawing to OnPaint, ResizeRedraw repaints on every resize, and
            // SupportsTransparentBackColor allows Color.Transparent as BackColor.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the tab image is disposed here, so an image given to TabBackgroundImage
                // must not be shared or disposed elsewhere.
                if (tabBackgroundImage != null)
                {
                    tabBackgroundImage.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer persists BackColor only when it was set explicitly, and ResetBackColor
        /// returns it to the inherited color.
        /// </summary>
        public bool ShouldSerializeBackColor()
        {
            return !this.backColor.Equals(Color.Empty);
        }

        public override void ResetBackColor()
        {
            this.backColor = Color.Empty;
            this.Invalidate();
        }

        protected override void OnParentBackColorChanged(EventArgs e)
        {
            base.OnParentBackColorChanged(e);
            // A repaint is needed because an unset BackColor reads the parent's color.
            this.Invalidate();
        }

        #region Draw Methods
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            if (!this.BackColor.Equals(Color.Empty))
            {
                // With a Transparent color, Clear is skipped and the base background painting
                // stays visible.
                if (!this.BackColor.Equals(Color.Transparent))
                {
                    g.Clear(this.BackColor);
                }
            }

            if (backgroundImage != null)
            {
                // The image is stretched to the clip bounds, which may cover only the invalidated
                // area.
                g.DrawImage(backgroundImage, g.ClipBounds);
            }

            // With no tabs there is no selected page to frame, so only the background is drawn.
            if (this.TabCount < 1)
            {
                return;
            }
            TabPage tp = this.TabPages[this.SelectedIndex];
            //important colors for drawing
            SolidBrush br = new SolidBrush(tp.BackColor);
            SolidBrush borderBrush = new SolidBrush(this.BorderColor);
            SolidBrush tabBackgroundBrush = new SolidBrush(this.TabBackgroundColor);

            Pen borderPen = new Pen(Color.Red);
            Rectangle r = tp.Bounds;

            // For example, a 100x50 page at (10,30) becomes 106x56 at (7,27); after Inflate(-1,-1)
            // the tab color fills 104x54 and leaves a 1px border ring.
            r.Inflate(3, 3);

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            g.DrawLine(borderPen, r.X, r.Y, r.Width, r.Height);
            g.FillRectangle(borderBrush, r);

            r.Inflate(-1, -1);
            g.FillRectangle(tabBackgroundBrush, r);

            for (int i = 0; i < this.TabCount; i++)
            {
                tp = this.TabPages[i];
                r = this.GetTabRect(i);

                // For the selected tab at (10,2,60,20): it grows to (9,1,62,22), moves up to y 0
                // and is border-filled, its inner area is (10,1,60,20), and then its height
                // becomes 21. The extra pixel covers the bottom border so the tab joins the page.
                if (i == this.SelectedIndex)
                {
                    r.Inflate(1, 1);
                }

                // The same brush first fills the tab and is later recolored for the text.
                br.Color = this.TabBackgroundColor;
                if (i == this.SelectedIndex)
                {
                    r.Y -= 1;
                }
                g.FillRectangle(borderBrush, r);
                r.Inflate(-1, -1);

                if (i == this.SelectedIndex)
                {
                    r.Height += 1;
                    g.FillRectangle(br, r);
                }
                else
                {
                    if (tabBackgroundImage != null)
                    {
                        g.DrawImage(tabBackgroundImage, r);
                    }
                    else
                    {
                        g.FillRectangle(br, r);
                    }
                }
                br.Color = tp.ForeColor;
                if (this.Alignment == TabAlignment.Left || this.Alignment == TabAlignment.Right)
                {
                    // Right-aligned tabs rotate the text 90 degrees and left-aligned tabs 270, so
                    // it runs along the tab.
                    float Angle = 90;
                    if (this.Alignment == TabAlignment.Left)
                    {
                        Angle = 270;
                    }

                    PointF centerpoint = new PointF(r.Left + (r.Width >> 1), r.Top + (r.Height >> 1));
                    g.TranslateTransform(centerpoint.X, centerpoint.Y);
                    g.RotateTransform(Angle);
                    // After rotation about the tab center, the rectangle is rebuilt around the
                    // origin with width and height swapped, for example a 20x80 tab gives
                    // (-40,-10,80,20).
                    r = new Rectangle(-(r.Height >> 1), -(r.Width >> 1), r.Height, r.Width);
                }
                g.DrawString(tp.Text, this.Font, br, r, sf);
                // Resetting keeps this tab's rotation from adding to the next tab's.
                g.ResetTransform();
            }
            tabBackgroundBrush.Dispose();
            borderBrush.Dispose();
            br.Dispose();
        }
        #endregion
    }
}
