using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utils.Dialog
{
    /// <summary>
    /// Asks for text of several lines; Enter starts a new line, Ctrl+Enter or OK accepts.
    /// </summary>
    public class AskLongText : DialogBase
    {
        private readonly TextBox box_ = new TextBox();

        public AskLongText(string text) : base("Enter text", new Size(420, 220))
        {
            box_.Multiline = true;
            box_.AcceptsReturn = true;
            box_.ScrollBars = ScrollBars.Vertical;
            box_.WordWrap = true;
            box_.Dock = DockStyle.Fill;
            box_.KeyDown += box_KeyDown;
            Body.Controls.Add(box_);
            Value = text;
            ActiveControl = box_;
        }

        void box_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// The text with "\n" line ends.
        /// </summary>
        public string Value
        {
            get { return box_.Text.Replace("\r\n", "\n"); }
            set { box_.Text = (value ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n"); }
        }
    }
}
