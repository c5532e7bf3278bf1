using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace Common.Report.Tool3
{
    /// <summary>
    /// A printable report: Create fills its pages, each page a table, and Preview shows them.
    /// </summary>
    public abstract class Document
    {
        private readonly List<Page> pages_ = new List<Page>();

        public virtual string Name
        {
            get
            {
                return "report";
            }
        }

        public bool Landscape { get; set; }

        public List<Page> Pages
        {
            get
            {
                return pages_;
            }
        }

        /// <summary>
        /// Fills the pages; called by Preview.
        /// </summary>
        public abstract void Create();

        public Page AddPage()
        {
            var page = new Page();
            pages_.Add(page);
            return page;
        }

        /// <summary>
        /// Creates the pages afresh and shows them in the print preview dialog.
        /// </summary>
        public void Preview()
        {
            pages_.Clear();
            Create();
            using (var print = new PrintJob(this))
            using (var dlg = new CoolPrintPreview.CoolPrintPreviewDialog())
            {
                dlg.Document = print;
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Prints the pages of a report, one table a page.
        /// </summary>
        public class PrintJob : PrintDocument
        {
            private readonly Document report_;
            private int page_ = 0;

            public Document Report
            {
                get
                {
                    return report_;
                }
            }

            public PrintJob(Document report)
            {
                report_ = report;
                DocumentName = report.Name;
                DefaultPageSettings.Landscape = report.Landscape;
            }

            protected override void OnBeginPrint(PrintEventArgs e)
            {
                page_ = 0;
                base.OnBeginPrint(e);
            }

            protected override void OnPrintPage(PrintPageEventArgs e)
            {
                base.OnPrintPage(e);
                var pages = report_.Pages;
                if (page_ < pages.Count)
                {
                    // The margins are taken from the page as it is drawn: a preview may keep the
                    // page upright while its margin bounds were worked out for landscape.
                    Margins m = e.PageSettings.Margins;
                    var bounds = new RectangleF(e.PageBounds.Left + m.Left, e.PageBounds.Top + m.Top,
                        e.PageBounds.Width - m.Left - m.Right, e.PageBounds.Height - m.Top - m.Bottom);
                    pages[page_].Table.Draw(e.Graphics, bounds);
                }
                page_++;
                e.HasMorePages = page_ < pages.Count;
            }
        }
    }
}
