/*
 * Records mouse strokes on a pad and turns them into text and back into an image. A left press
 * starts a new point list in strokes_ and points current_ at it; moves then append clipped points
 * to it until the button is released. The release and Clear raise Changed. Signature writes the
 * strokes out as text, and the static Load parses that text with Parse and redraws the strokes
 * with the same DrawStrokes used for painting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace RegDoc
{
    /// <summary>
    /// A pad to sign on with the mouse. The signature is kept as text with no commas:
    /// "WxH" (the pad size) followed by one ";"-separated stroke each, a stroke being
    /// space-separated "x:y" points, e.g. "300x100;10:20 11:22 15:30;40:40 42:45".
    /// </summary>
    public class SignPad : Control
    {
        /// <summary>
        /// Each stroke holds client-coordinate points, already clipped to the pad.
        /// </summary>
        private readonly List<List<Point>> strokes_ = new List<List<Point>>();
        /// <summary>
        /// While the left button is held this is the last list in strokes_; null otherwise, which
        /// makes moves and releases be ignored.
        /// </summary>
        private List<Point> current_ = null;

        /// <summary>
        /// Raised when a stroke is added or the pad is cleared.
        /// </summary>
        public event EventHandler Changed;

        public SignPad()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            Cursor = Cursors.Cross;
        }

        public bool IsEmpty
        {
            // A stroke counts as soon as the button goes down, even one with a single point.
            get { return strokes_.Count == 0; }
        }

        public void Clear()
        {
            strokes_.Clear();
            // Clearing current_ ends any stroke in progress, so later moves add nothing.
            current_ = null;
            Invalidate();
            OnChanged();
        }

        /// <summary>
        /// The strokes as text; "" when nothing is drawn.
        /// </summary>
        public string Signature
        {
            get
            {
                if (IsEmpty) return "";
                StringBuilder sb = new StringBuilder();
                // The size is read when Signature is read, not when the points were drawn; each
                // side is at least 1, so Parse's positive check accepts it.
                sb.Append(Math.Max(1, ClientSize.Width)).Append('x').Append(Math.Max(1, ClientSize.Height));
                foreach (List<Point> s in strokes_)
                {
                    // Strokes (10,20),(11,22) and (40,40) on a 300 by 100 pad give "300x100;10:20
                    // 11:22;40:40".
                    sb.Append(';');
                    for (int i = 0; i < s.Count; i++)
                    {
                        if (i > 0) sb.Append(' ');
                        sb.Append(s[i].X).Append(':').Append(s[i].Y);
                    }
                }
                return sb.ToString();
            }
        }

        private void OnChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            // The stroke is added at once, so a single click leaves a dot.
            current_ = new List<Point>();
            current_.Add(Clip(e.Location));
            strokes_.Add(current_);
            // Capture keeps mouse events coming to the pad when the pointer leaves it, so the
            // release still ends the stroke.
            Capture = true;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (current_ == null) return;
            Point p = Clip(e.Location);
            // Repeated points are skipped, so holding the mouse still adds nothing.
            if (current_[current_.Count - 1] != p)
            {
                current_.Add(p);
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (current_ == null) return;
            // Changed is raised once per stroke on release, not for each point.
            current_ = null;
            Capture = false;
            OnChanged();
        }

        private Point Clip(Point p)
        {
            // Clamps each point into 0..size-1: on a pad 300 wide, x = 320 gives 299 and x = -5
            // gives 0.
            return new Point(Math.Max(0, Math.Min(p.X, ClientSize.Width - 1)),
                Math.Max(0, Math.Min(p.Y, ClientSize.Height - 1)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            using (Pen guide = new Pen(Color.LightGray))
            {
                // A light guide line sits at three quarters of the height, 10 pixels in from each
                // side.
                int y = ClientSize.Height * 3 / 4;
                e.Graphics.DrawLine(guide, 10, y, ClientSize.Width - 10, y);
            }
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            DrawStrokes(e.Graphics, strokes_, Color.Black, 2f);
        }

        private static void DrawStrokes(Graphics g, List<List<Point>> strokes, Color color, float width)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(color, width))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;
                foreach (List<Point> s in strokes)
                {
                    // DrawLines needs at least two points, so a one-point stroke is drawn as a
                    // filled circle of the pen's width.
                    if (s.Count == 1)
                        g.FillEllipse(Brushes.Black, s[0].X - width / 2, s[0].Y - width / 2, width, width);
                    else if (s.Count > 1)
                        g.DrawLines(pen, s.ToArray());
                }
            }
        }

        private static bool Parse(string signature, out Size size, out List<List<Point>> strokes)
        {
            size = Size.Empty;
            strokes = new List<List<Point>>();
            // Null or empty text gives false with an empty size.
            if (string.IsNullOrEmpty(signature)) return false;
            string[] parts = signature.Split(';');
            string[] wh = parts[0].Split('x');
            int w, h;
            // NumberStyles.None rejects signs and spaces, and the size must be positive on both
            // sides.
            if (wh.Length != 2 || !int.TryParse(wh[0], NumberStyles.None, CultureInfo.InvariantCulture, out w) ||
                !int.TryParse(wh[1], NumberStyles.None, CultureInfo.InvariantCulture, out h) || w <= 0 || h <= 0)
                return false;
            size = new Size(w, h);
            for (int i = 1; i < parts.Length; i++)
            {
                List<Point> s = new List<Point>();
                // Runs of spaces are tolerated, and point coordinates may carry a leading sign.
                foreach (string pt in parts[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] xy = pt.Split(':');
                    int x, y;
                    // One malformed point rejects the whole signature.
                    if (xy.Length != 2 || !int.TryParse(xy[0], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out x) ||
                        !int.TryParse(xy[1], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out y))
                        return false;
                    s.Add(new Point(x, y));
                }
                // Empty strokes, as in ";;", are dropped.
                if (s.Count > 0) strokes.Add(s);
            }
            // A size with no strokes counts as failure, so Load gives null for it.
            return strokes.Count > 0;
        }

        /// <summary>
        /// Renders a signature back to a transparent image of the pad's size; null when the text
        /// cannot be parsed or holds no stroke.
        /// </summary>
        public static Image Load(string signature)
        {
            Size size;
            List<List<Point>> strokes;
            if (!Parse(signature, out size, out strokes)) return null;
            // The image has the stored pad size, and points are drawn at their stored coordinates
            // without scaling.
            Bitmap bmp = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                DrawStrokes(g, strokes, Color.Black, 2f);
            }
            // The caller owns the returned bitmap.
            return bmp;
        }
    }
}
