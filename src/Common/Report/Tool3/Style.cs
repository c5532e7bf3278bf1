using System.Drawing;

namespace Common.Report.Tool3
{
    /// <summary>
    /// How a table cell is drawn: its font. Bold and Resize give changed copies, so a shared style
    /// is never altered.
    /// </summary>
    public class Style
    {
        private const string DefaultFamily = "Arial";
        private const float DefaultSize = 9f;

        public Font Font { get; private set; }

        public Style()
            : this(new Font(DefaultFamily, DefaultSize))
        {
        }

        private Style(Font font)
        {
            Font = font;
        }

        /// <summary>
        /// A copy of this style with a bold font.
        /// </summary>
        public Style Bold
        {
            get
            {
                return new Style(new Font(Font, Font.Style | FontStyle.Bold));
            }
        }

        /// <summary>
        /// A copy of this style whose font is n points larger (smaller for a negative n).
        /// </summary>
        public Style Resize(int n)
        {
            return new Style(new Font(Font.FontFamily, Font.SizeInPoints + n, Font.Style, GraphicsUnit.Point));
        }
    }
}
