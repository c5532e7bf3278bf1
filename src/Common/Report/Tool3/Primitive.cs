using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Common.Report.Tool3
{
    /// <summary>
    /// One drawable item of a page: a text, a rectangle or an image placed in a box given in
    /// source units (e.g. the pixels of a page image) and drawn at a scale.
    /// </summary>
    public class Primitive
    {
        public enum Types
        {
            Text,
            Rectangle,
            Image,
        }

        public Types Type = Types.Text;
        /// <summary>
        /// The box in source units; a field, so callers can move it in place.
        /// </summary>
        public Rectangle Rect = Rectangle.Empty;
        /// <summary>
        /// Text colour and rectangle outline; Empty draws text in black and no outline.
        /// </summary>
        public Color Color = Color.Empty;
        /// <summary>
        /// Rectangle fill; Empty leaves it unfilled.
        /// </summary>
        public Color Fill = Color.Empty;
        public string Text = null;
        public Image Image = null;
        /// <summary>
        /// Shrinks or grows the font so the whole text fits the box.
        /// </summary>
        public bool AdjustFont = false;
        /// <summary>
        /// Stretches the image to the box; when false the image keeps its aspect ratio and is
        /// fitted inside the box.
        /// </summary>
        public bool AdjustImage = true;
        public bool XCentralize = false;
        public bool YCentralize = false;

        public Primitive()
        {
        }

        public Primitive(Types type)
        {
            Type = type;
        }

        /// <summary>
        /// Draws the item at Rect times scale, in the page units of the graphics.
        /// </summary>
        public void Draw(Graphics g, PointF scale)
        {
            RectangleF r = new RectangleF(Rect.X * scale.X, Rect.Y * scale.Y, Rect.Width * scale.X, Rect.Height * scale.Y);
            if (r.Width <= 0 || r.Height <= 0) return;
            switch (Type)
            {
                case Types.Rectangle:
                    DrawRectangle(g, r);
                    break;
                case Types.Text:
                    DrawText(g, r);
                    break;
                case Types.Image:
                    DrawImage(g, r);
                    break;
            }
        }

        private void DrawRectangle(Graphics g, RectangleF r)
        {
            if (Fill != Color.Empty)
            {
                using (Brush b = new SolidBrush(Fill))
                    g.FillRectangle(b, r);
            }
            if (Color != Color.Empty)
            {
                using (Pen p = new Pen(Color))
                    g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);
            }
        }

        private const float ProbeSize = 100f;

        /// <summary>
        /// Text is drawn as a filled outline path: its size and place then follow the world
        /// coordinates of the graphics exactly, on a screen bitmap and on a printer alike.
        /// </summary>
        private void DrawText(Graphics g, RectangleF r)
        {
            if (string.IsNullOrEmpty(Text)) return;
            string[] lines = Text.Replace("\r\n", "\n").Split('\n');
            FontFamily family = FontFamily.GenericSansSerif;
            float lineHeight = ProbeSize * family.GetLineSpacing(FontStyle.Regular) / family.GetEmHeight(FontStyle.Regular);

            using (GraphicsPath path = new GraphicsPath())
            {
                // The lines are laid out at a probe size from the origin, then scaled and moved.
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Trim() == "") continue;
                    path.AddString(lines[i], family, (int)FontStyle.Regular, ProbeSize,
                        new PointF(0, i * lineHeight), StringFormat.GenericDefault);
                }
                if (path.PointCount == 0) return;
                RectangleF ink = path.GetBounds();
                float logical = lines.Length * lineHeight;

                float k;
                if (AdjustFont)
                {
                    // Grows or shrinks so the text fills the box in the tighter direction.
                    float w = XCentralize ? ink.Width : ink.Right;
                    float h = YCentralize ? ink.Height : Math.Max(ink.Bottom, logical);
                    k = 0.9f * Math.Min(w > 0 ? r.Width / w : float.MaxValue, h > 0 ? r.Height / h : float.MaxValue);
                }
                else
                {
                    // One line takes most of the box height; several lines share it.
                    k = Math.Min(r.Height * 0.8f / ProbeSize, r.Height / logical);
                }
                if (k <= 0 || float.IsInfinity(k) || k == float.MaxValue) return;

                float dx = XCentralize ? r.X + (r.Width - ink.Width * k) / 2 - ink.X * k : r.X;
                float dy = YCentralize ? r.Y + (r.Height - ink.Height * k) / 2 - ink.Y * k : r.Y;
                using (Matrix m = new Matrix())
                {
                    m.Translate(dx, dy);
                    m.Scale(k, k);
                    path.Transform(m);
                }

                GraphicsState st = g.Save();
                // A printer's graphics may report an empty visible clip; clipping to the box
                // there would hide the text.
                if (!g.IsVisibleClipEmpty) g.IntersectClip(r);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (Brush b = new SolidBrush(Color == Color.Empty ? Color.Black : Color))
                    g.FillPath(b, path);
                g.Restore(st);
            }
        }

        private void DrawImage(Graphics g, RectangleF r)
        {
            if (Image == null || Image.Width <= 0 || Image.Height <= 0) return;
            RectangleF dest = r;
            if (!AdjustImage)
            {
                float k = Math.Min(r.Width / Image.Width, r.Height / Image.Height);
                float w = Image.Width * k;
                float h = Image.Height * k;
                float x = XCentralize ? r.X + (r.Width - w) / 2 : r.X;
                float y = YCentralize ? r.Y + (r.Height - h) / 2 : r.Y;
                dest = new RectangleF(x, y, w, h);
            }
            g.DrawImage(Image, dest);
        }
    }
}
