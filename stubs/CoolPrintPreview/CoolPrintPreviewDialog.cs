// A stand-in for the third-party CoolPrintPreview preview dialog, handing the work on to the WinForms PrintPreviewDialog.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CoolPrintPreview
{
    /// <summary>
    /// Print preview of a PrintDocument, shown over its parent form when one is given.
    /// </summary>
    public class CoolPrintPreviewDialog : PrintPreviewDialog
    {
        private readonly Form parent_;

        public CoolPrintPreviewDialog() : this(null)
        {
        }

        public CoolPrintPreviewDialog(Form parent)
        {
            parent_ = parent;
            UseAntiAlias = true;
            StartPosition = parent == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
            Size = new Size(900, 700);
        }

        /// <summary>
        /// Shows the preview modally, owned by the parent given to the constructor.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            return parent_ == null ? base.ShowDialog() : base.ShowDialog(parent_);
        }
    }
}
