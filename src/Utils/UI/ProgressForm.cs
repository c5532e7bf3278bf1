using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utils.UI
{
    /// <summary>
    /// A small modeless window telling what a long task is doing. It does not pump messages
    /// itself: the caller calls Application.DoEvents between steps.
    /// </summary>
    public class ProgressForm : Form
    {
        private readonly Label label_ = new Label();
        private readonly ProgressBar bar_ = new ProgressBar();

        public ProgressForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 76);

            label_.SetBounds(12, 12, 356, 22);
            label_.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            label_.AutoEllipsis = true;
            bar_.SetBounds(12, 44, 356, 18);
            bar_.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            bar_.Style = ProgressBarStyle.Marquee;
            Controls.Add(label_);
            Controls.Add(bar_);
        }

        public void SetTitle(string title)
        {
            Text = title;
        }

        public void SetText(string text)
        {
            label_.Text = text;
            if (Visible) label_.Refresh();
        }

        /// <summary>
        /// Closes the window; calling it again does nothing.
        /// </summary>
        public void Stop()
        {
            if (!IsDisposed) Close();
        }
    }
}
