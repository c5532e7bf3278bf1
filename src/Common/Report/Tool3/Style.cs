using System.Drawing;

namespace Common.Report.Tool3
{
    /// <summary>
    /// How a table cell is drawn: its font and colour. Bold and Resize give changed copies, so a
    /// shared style is never altered.
    /// </summary>
    public class Style
    {
        public const string DefaultFamily = "Arial";
        public const float DefaultSize = 9f;

        public Font Font { get; private set; }
        public Color Color { get; private set; }

        public Style()
            : this(new Font(DefaultFamily, DefaultSize), Color.Black)
        {
        }

        public Style(Font font, Color color)
        {
            Font = font;
            Color = color;
        }

        /// <summary>
        /// A copy of this style with a bold font.
        /// </summary>
        public Style Bold
        {
            get
            {
                return new Style(new Font(Font, Font.Style | FontStyle.Bold), Color);
            }
        }

        /// <summary>
        /// A copy of this style whose font is n points larger (smaller for a negative n).
        /// </summary>
        public Style Resize(int n)
        {
            float size = Font.SizeInPoints + n;
            if (size < 1)
            {
                size = 1;
            }
            return new Style(new Font(Font.FontFamily, size, Font.Style, GraphicsUnit.Point), Color);
        }
    }
}
