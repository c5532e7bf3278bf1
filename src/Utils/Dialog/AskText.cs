using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utils.Dialog
{
    /// <summary>
    /// Asks for one line of text; hints, when given, are offered in the dropdown.
    /// </summary>
    public class AskText : DialogBase
    {
        private readonly ComboBox box_ = new ComboBox();

        public AskText() : base("Enter text", new Size(360, 44))
        {
            box_.DropDownStyle = ComboBoxStyle.DropDown;
            box_.Dock = DockStyle.Top;
            Body.Controls.Add(box_);
            ActiveControl = box_;
        }

        public string Value
        {
            get { return box_.Text; }
            set { box_.Text = value ?? ""; }
        }

        /// <summary>
        /// Offers the hints to pick from; picking one replaces the text.
        /// </summary>
        public void AddHint(string[] hints)
        {
            if (hints == null) return;
            string text = box_.Text;
            foreach (string h in hints)
            {
                if (h != null && !box_.Items.Contains(h)) box_.Items.Add(h);
            }
            box_.Text = text;
        }
    }
}
