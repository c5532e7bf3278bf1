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

        /// <summary>
        /// Shown without an owner, the dialog still centres over the window that was active.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Form parent = Owner;
            // Without an owner: the active window, else the newest other window shown.
            if (parent == null) parent = Form.ActiveForm != this ? Form.ActiveForm : null;
            for (int i = Application.OpenForms.Count - 1; parent == null && i >= 0; i--)
            {
                if (Application.OpenForms[i] != this && Application.OpenForms[i].Visible) parent = Application.OpenForms[i];
            }
            if (parent != null && StartPosition == FormStartPosition.CenterParent)
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(parent.Left + (parent.Width - Width) / 2, parent.Top + (parent.Height - Height) / 2);
            }
        }
    }
}
