// A stand-in for the third-party CoolPrintPreview preview dialog, handing the work on to the WinForms PrintPreviewDialog.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace CoolPrintPreview
{
    /// <summary>
    /// Print preview of a PrintDocument, shown over its parent form when one is given; its Print
    /// button prints the document.
    /// </summary>
    public class CoolPrintPreviewDialog : PrintPreviewDialog
    {
        private readonly Form parent_;
        private PrintController own_;

        public CoolPrintPreviewDialog() : this(null)
        {
        }

        public CoolPrintPreviewDialog(Form parent)
        {
            parent_ = parent;
            UseAntiAlias = true;
            StartPosition = parent == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
            Size = new Size(900, 700);
            // Mono's own Print button does not print.
            Controls.OfType<ToolBar>().First().ButtonClick += (s, e) =>
            {
                if (e.Button.ToolTipText == "Print") PrintOwn();
            };
        }

        /// <summary>
        /// Prints through the document's own controller, as it would print without the preview.
        /// </summary>
        private void PrintOwn()
        {
            var preview = Document.PrintController;
            Document.PrintController = own_;
            try { Document.Print(); }
            finally { Document.PrintController = preview; }
        }

        /// <summary>
        /// Shows the preview modally, owned by the parent given to the constructor. Mono's preview
        /// renders through the document's controller when a print left a status-dialog one there,
        /// so the preview gets a plain one and the document's own is put back on closing.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            own_ = Document.PrintController;
            Document.PrintController = new StandardPrintController();
            try { return parent_ == null ? base.ShowDialog() : base.ShowDialog(parent_); }
            finally { Document.PrintController = own_; }
        }
    }
}
