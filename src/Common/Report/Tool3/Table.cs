using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Common.Report.Tool3
{
    /// <summary>
    /// A table of rows of cells. A cell may span several columns; auto columns are as wide as
    /// their widest single-column cell and fixed columns share the width that is left equally.
    /// </summary>
    public class Table
    {
        public class Cell
        {
            public string Text { get; set; }
            /// <summary>
            /// The cell's style; null draws it with the table's default style.
            /// </summary>
            public Style Style { get; set; }
            public int Span { get; set; }

            public Cell(string text, Style style, int span)
            {
                Text = text;
                Style = style;
                Span = span;
            }
        }

        public class Row
        {
            private readonly List<Cell> cells_ = new List<Cell>();

            public List<Cell> Cells
            {
                get
                {
                    return cells_;
                }
            }
        }

        public class Column
        {
            public enum SizePolicy
            {
                /// <summary>
                /// As wide as the widest cell of the column.
                /// </summary>
                Auto,
                /// <summary>
                /// An equal share of the width the auto columns leave, whatever the content.
                /// </summary>
                Fixed,
            }

            public SizePolicy Policy { get; set; }
        }

        /// <summary>
        /// Space around the text of a cell, in hundredths of an inch: small enough that a title, a
        /// header and 30 rows fit a landscape page.
        /// </summary>
        public const float Padding = 2f;

        private readonly List<Row> rows_ = new List<Row>();
        private readonly List<Column> columns_ = new List<Column>();
        private readonly Style default_ = new Style();

        public List<Row> Rows
        {
            get
            {
                return rows_;
            }
        }

        /// <summary>
        /// Adds a row. Each cell is a text, optionally followed by its Style and then by an int
        /// column span: Append("Title", bold, 5) or Append("A", bold, "B", bold) or Append(a, b).
        /// A null text gives an empty cell.
        /// </summary>
        public void Append(params object[] cells)
        {
            var row = new Row();
            int i = 0;
            while (i < cells.Length)
            {
                object text = cells[i++];
                Style style = null;
                int span = 1;
                if (i < cells.Length && cells[i] is Style)
                {
                    style = (Style)cells[i++];
                }
                if (i < cells.Length && cells[i] is int)
                {
                    span = (int)cells[i++];
                }
                row.Cells.Add(new Cell(text == null ? "" : text.ToString(), style, span));
            }
            rows_.Add(row);
        }

        /// <summary>
        /// Sets the size policy of the given columns.
        /// </summary>
        public void SetColumnWidth(Column.SizePolicy policy, params int[] columns)
        {
            foreach (int c in columns)
            {
                while (columns_.Count <= c)
                {
                    columns_.Add(new Column());
                }
                columns_[c].Policy = policy;
            }
        }

        /// <summary>
        /// Widths of the columns for a table drawn width wide.
        /// </summary>
        private float[] ColumnWidths(Graphics g, float width)
        {
            int count = Math.Max(rows_.Count == 0 ? 0 : rows_.Max(r => r.Cells.Sum(c => c.Span)), columns_.Count);
            var widths = new float[count];
            var isFixed = new bool[count];
            for (int c = 0; c < count; c++)
            {
                isFixed[c] = c < columns_.Count && columns_[c].Policy == Column.SizePolicy.Fixed;
            }

            foreach (var row in rows_)
            {
                int c = 0;
                foreach (var cell in row.Cells)
                {
                    if (cell.Span == 1 && !isFixed[c])
                    {
                        float w = g.MeasureString(cell.Text, (cell.Style ?? default_).Font).Width + 2 * Padding;
                        widths[c] = Math.Max(widths[c], w);
                    }
                    c += cell.Span;
                }
            }

            int fixedCount = isFixed.Count(f => f);
            if (fixedCount > 0)
            {
                float share = Math.Max(0, width - widths.Sum()) / fixedCount;
                for (int c = 0; c < count; c++)
                {
                    if (isFixed[c])
                    {
                        widths[c] = share;
                    }
                }
            }
            return widths;
        }

        /// <summary>
        /// Draws the text as a filled outline path: a printer's graphics draws a string in other
        /// units than its lines and clip, while a path follows the page units as lines do. The path
        /// is laid out ten times larger and drawn at a tenth, so the outline its fill adds stays thin.
        /// </summary>
        private static void DrawText(Graphics g, string text, Font font, RectangleF box, StringFormat format)
        {
            const float k = 10f;
            FontFamily family = font.FontFamily;
            using (var path = new GraphicsPath())
            {
                path.AddString(text, family, (int)font.Style, k * font.GetHeight(g) * family.GetEmHeight(font.Style) / family.GetLineSpacing(font.Style),
                    new RectangleF(box.X * k, box.Y * k, box.Width * k, box.Height * k), format);
                GraphicsState st = g.Save();
                // A printer's graphics may report an empty visible clip; clipping there would hide the text.
                if (!g.IsVisibleClipEmpty) g.IntersectClip(box);
                g.ScaleTransform(1 / k, 1 / k);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillPath(Brushes.Black, path);
                g.Restore(st);
            }
        }

        /// <summary>
        /// Draws the table from the top left of bounds, a row under the other; text that does
        /// not fit its cell is cut. Returns the height drawn.
        /// </summary>
        public float Draw(Graphics g, RectangleF bounds)
        {
            float[] widths = ColumnWidths(g, bounds.Width);
            float y = bounds.Top;
            using (var format = new StringFormat(StringFormatFlags.NoWrap))
            {
                format.Trimming = StringTrimming.EllipsisCharacter;
                format.LineAlignment = StringAlignment.Center;
                foreach (var row in rows_)
                {
                    float height = 0;
                    foreach (var cell in row.Cells)
                    {
                        height = Math.Max(height, (cell.Style ?? default_).Font.GetHeight(g) + 2 * Padding);
                    }

                    float x = bounds.Left;
                    int c = 0;
                    foreach (var cell in row.Cells)
                    {
                        float w = 0;
                        for (int k = c; k < c + cell.Span && k < widths.Length; k++)
                        {
                            w += widths[k];
                        }
                        var style = cell.Style ?? default_;
                        var box = new RectangleF(x + Padding, y, Math.Max(0, w - 2 * Padding), height);
                        DrawText(g, cell.Text, style.Font, box, format);
                        x += w;
                        c += cell.Span;
                    }
                    y += height;
                    g.DrawLine(Pens.Gray, bounds.Left, y, bounds.Left + widths.Sum(), y);
                }
            }
            return y - bounds.Top;
        }
    }
}
