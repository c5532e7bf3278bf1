using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utils.Dialog
{
    /// <summary>
    /// A fixed dialog with OK and Cancel buttons at the bottom and a body panel above them.
    /// </summary>
    public class DialogBase : Form
    {
        protected readonly Panel Body = new Panel();
        protected readonly Button OkButton = new Button();
        protected readonly Button CancelButton_ = new Button();

        public DialogBase(string title, Size bodySize)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 36;
            buttons.Padding = new Padding(4);

            OkButton.Text = "OK";
            OkButton.DialogResult = DialogResult.OK;
            CancelButton_.Text = "Cancel";
            CancelButton_.DialogResult = DialogResult.Cancel;
            buttons.Controls.Add(CancelButton_);
            buttons.Controls.Add(OkButton);

            Body.Dock = DockStyle.Fill;
            Body.Padding = new Padding(8);

            Controls.Add(Body);
            Controls.Add(buttons);
            AcceptButton = OkButton;
            CancelButton = CancelButton_;
            ClientSize = new Size(bodySize.Width, bodySize.Height + buttons.Height);
        }
    }
}
