using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utils.Dialog
{
    /// <summary>
    /// Asks for a signature drawn with the mouse; OK is enabled once something is drawn.
    /// </summary>
    public class AskSignature : DialogBase
    {
        private readonly RegDoc.SignPad pad_ = new RegDoc.SignPad();

        public AskSignature() : base("Sign", new Size(420, 170))
        {
            pad_.Dock = DockStyle.Fill;
            pad_.Changed += delegate { OkButton.Enabled = !pad_.IsEmpty; };
            Body.Controls.Add(pad_);

            Button clear = new Button();
            clear.Text = "Clear";
            clear.Click += delegate { pad_.Clear(); };
            OkButton.Parent.Controls.Add(clear);
            OkButton.Enabled = false;
        }

        /// <summary>
        /// The drawn strokes in SignPad's text form (no commas); "" when nothing is drawn.
        /// </summary>
        public string Signature
        {
            get { return pad_.Signature; }
        }
    }
}
