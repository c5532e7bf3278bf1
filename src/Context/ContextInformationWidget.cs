/*
 * Shows a flattened tree of context lines as scrollable rows of title and value. Reset flattens
 * the lines depth first into lines_, and Relayout turns each line not marked Hidden into a Row
 * with its vertical position, then works out the title column, the preferred width and the scroll
 * height. OnPaint and OnMouseDown both read the rows_ and titleColumn_ that Relayout leaves
 * behind. Relayout must therefore run after any change to the lines, styles, font or collapse
 * state, or painting and clicks use stale positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RegDoc;

namespace Context
{
    /// <summary>
    /// Shows context lines as a tree: title and value, indented by level. A click on a line with
    /// children collapses or expands it; lines under a collapsed line are hidden.
    /// </summary>
    public class ContextInformationWidget : UserControl
    {
        /// <summary>
        /// A line's title starts at 4 + Level * Indent + Glyph + 4 pixels; at level 2 that is 4 +
        /// 28 + 10 + 4 = 46.
        /// </summary>
        private const int Indent = 14;
        private const int Glyph = 10;
        private const int Gap = 8;
        /// <summary>
        /// MinWidth and MaxWidth clamp the preferred width that Relayout computes.
        /// </summary>
        private const int MinWidth = 160;
        private const int MaxWidth = 420;

        /// <summary>
        /// One row per visible line; Bounds carries only Y and Height, because the width is taken
        /// from the client area at paint time.
        /// </summary>
        private class Row
        {
            public ContextInformation.Line Line;
            public Rectangle Bounds;
            public int TitleWidth;
        }

        /// <summary>
        /// This field is not readonly because the Styles setter replaces the whole dictionary.
        /// </summary>
        private Dictionary<int, ContextInformation.Style> styles_ = new Dictionary<int, ContextInformation.Style>();
        private readonly List<ContextInformation.Line> lines_ = new List<ContextInformation.Line>();
        private readonly List<Row> rows_ = new List<Row>();
        /// <summary>
        /// The x position where values start, shared by every row; Relayout sets it and OnPaint
        /// reads it.
        /// </summary>
        private int titleColumn_ = 0;
        private int preferredWidth_ = MinWidth;

        public ContextInformationWidget()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            AutoScroll = true;
            BorderStyle = BorderStyle.FixedSingle;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // The widget keeps MinWidth until the first Relayout measures real content.
            Width = preferredWidth_;
        }

        /// <summary>
        /// Look of each level; a level with no entry uses the control's font and colours.
        /// </summary>
        public Dictionary<int, ContextInformation.Style> Styles
        {
            get { return styles_; }
            set
            {
                // A null value becomes an empty dictionary. Relayout runs because level fonts
                // change row heights and the title column.
                styles_ = value ?? new Dictionary<int, ContextInformation.Style>();
                Relayout();
            }
        }

        /// <summary>
        /// Shows these lines and their children, depth first.
        /// </summary>
        public void Reset(ContextInformation.Line[] lines)
        {
            lines_.Clear();
            // Every line and all its descendants are kept whatever their Collapsed flag; only
            // Hidden, checked in Relayout, keeps a line out of the rows.
            foreach (ContextInformation.Line l in lines) Add(l);
            // A new set of lines is shown from the top.
            AutoScrollPosition = new Point(0, 0);
            Relayout();
        }

        private void Add(ContextInformation.Line l)
        {
            lines_.Add(l);
            // Children directly follow their parent: A with children B and C, where B has D, gives
            // A, B, D, C.
            foreach (ContextInformation.Line c in l.Items) Add(c);
        }

        private ContextInformation.Style StyleOf(int level)
        {
            ContextInformation.Style st;
            // Gives null for a level with no entry, and callers then fall back to the control's
            // own look.
            return styles_ != null && styles_.TryGetValue(level, out st) ? st : null;
        }

        private Font FontOf(int level)
        {
            ContextInformation.Style st = StyleOf(level);
            return st != null && st.Font != null ? st.Font : Font;
        }

        private void Relayout()
        {
            rows_.Clear();
            int y = 0;
            int titleColumn = 0;
            int valueColumn = 0;
            foreach (ContextInformation.Line l in lines_)
            {
                // A hidden line gets no row, so it takes no height and cannot be clicked.
                if (l.Hidden) continue;
                Font f = FontOf(l.Level);
                Size title = TextRenderer.MeasureText(l.Title ?? "", f);
                Size value = TextRenderer.MeasureText(l.Value ?? "", f);
                // The row is as tall as the taller of title and value, plus 4 pixels.
                int h = Math.Max(title.Height, value.Height) + 4;
                Row r = new Row();
                r.Line = l;
                r.Bounds = new Rectangle(0, y, 0, h);
                r.TitleWidth = title.Width;
                rows_.Add(r);
                // For a level-1 line whose title is 60 wide this gives 4 + 14 + 10 + 4 + 60 = 92;
                // the widest such value plus Gap becomes titleColumn_, here 100.
                titleColumn = Math.Max(titleColumn, 4 + l.Level * Indent + Glyph + 4 + title.Width);
                valueColumn = Math.Max(valueColumn, value.Width);
                y += h;
            }
            titleColumn_ = titleColumn + Gap;
            int vscroll = SystemInformation.VerticalScrollBarWidth + 4;
            // Example: a title column of 100, a widest value of 150 and a 17-pixel scroll bar give
            // 100 + 150 + 8 + 21 = 279, which stays within 160..420.
            preferredWidth_ = Math.Max(MinWidth, Math.Min(MaxWidth, titleColumn_ + valueColumn + Gap + vscroll));
            // A zero width allows only vertical scrolling; the height is the sum of all row
            // heights.
            AutoScrollMinSize = new Size(0, y);
            Invalidate();
            // The column holding the widget sizes to its preferred width, or to its own width
            // when the host has turned AutoSize off.
            if (Width != preferredWidth_) Width = preferredWidth_;
            // The parent is asked to lay out again because the preferred size may have changed.
            if (Parent != null) Parent.PerformLayout(this, "PreferredSize");
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            // The height is at least the proposed height, so the widget can fill its slot while
            // still reporting its full content height.
            return new Size(preferredWidth_, Math.Max(proposedSize.Height, AutoScrollMinSize.Height));
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // Levels without their own style font use the control's Font, so their sizes change
            // with it.
            Relayout();
        }

        /// <summary>
        /// Collapses a line with children that is expanded, and expands it when collapsed.
        /// </summary>
        private void Toggle(ContextInformation.Line line)
        {
            // A line without children has nothing to collapse, so a click on it does nothing.
            if (line.Items.Length == 0) return;
            line.Collapsed = !line.Collapsed;
            Relayout();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            // AutoScrollPosition.Y is zero or negative, so subtracting it turns a client y into a
            // content y: a click at 10 while scrolled 50 pixels down gives 60.
            int y = e.Y - AutoScrollPosition.Y;
            foreach (Row r in rows_)
            {
                // A click anywhere in a row's height toggles that row, not only a click on its
                // box.
                if (y >= r.Bounds.Top && y < r.Bounds.Bottom)
                {
                    Toggle(r.Line);
                    break;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            // AutoScrollMinSize.Width is zero, so in practice the rows are as wide as the client
            // area.
            int width = Math.Max(ClientSize.Width, AutoScrollMinSize.Width);
            // Rows are shifted up by the scrolled distance.
            int dy = AutoScrollPosition.Y;
            foreach (Row r in rows_)
            {
                Rectangle b = new Rectangle(0, r.Bounds.Y + dy, width, r.Bounds.Height);
                // Rows outside the area being repainted are skipped.
                if (!b.IntersectsWith(e.ClipRectangle)) continue;
                int level = r.Line.Level;
                ContextInformation.Style st = StyleOf(level);
                Font f = FontOf(level);
                // A styled level uses its own colours and gets a filled background; an unstyled
                // level uses ForeColor on the cleared BackColor.
                Color fore = st != null ? st.Forecolor : ForeColor;
                if (st != null)
                {
                    using (Brush back = new SolidBrush(st.Backcolor))
                        g.FillRectangle(back, b);
                }
                int x = 4 + level * Indent;
                if (r.Line.Items.Length > 0)
                {
                    // A box with "+" when collapsed, "-" when expanded.
                    Rectangle box = new Rectangle(x, b.Y + (b.Height - Glyph) / 2, Glyph, Glyph);
                    using (Pen pen = new Pen(fore))
                    {
                        g.DrawRectangle(pen, box);
                        int cy = box.Y + Glyph / 2;
                        g.DrawLine(pen, box.X + 2, cy, box.Right - 2, cy);
                        // The vertical bar is added only when collapsed, which turns "-" into "+".
                        if (r.Line.Collapsed)
                            g.DrawLine(pen, box.X + Glyph / 2, box.Y + 2, box.X + Glyph / 2, box.Bottom - 2);
                    }
                }
                x += Glyph + 4;
                TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix |
                    TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
                // The title is cut with an ellipsis at the title column.
                TextRenderer.DrawText(g, r.Line.Title ?? "", f,
                    new Rectangle(x, b.Y, Math.Max(0, titleColumn_ - x), b.Height), fore, flags);
                // The value runs from the title column to 2 pixels short of the right edge.
                TextRenderer.DrawText(g, r.Line.Value ?? "", f,
                    new Rectangle(titleColumn_, b.Y, Math.Max(0, width - titleColumn_ - 2), b.Height), fore, flags);
            }
        }
    }
}
