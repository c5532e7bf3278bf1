/*
 * Prints a filled record onto scanned page forms. Each printed page draws the form image stretched
 * into the margin area, then draws each field of the record at the rectangles that the page's form
 * and mapping name for it. Init must be called before printing to supply the fields, forms,
 * mappings and record. A page counter, reset in OnBeginPrint and advanced in OnPrintPage, selects
 * the form and mapping that every lookup uses.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Printing;

using Common.Report.Tool3;

using CMN;

namespace RegDoc
{
    public class DocPrint : System.Drawing.Printing.PrintDocument
    {
        private CMN.Record doc_ = null;

        private DocTypeField.Dict_t fields_ = null;
        private PageForm[] pages_ = null;
        private PageMapping[] maps_ = null;

        
        /// <summary>
        /// Expects at least one page, since orientation comes from the first form image: wider than
        /// tall prints landscape, any other shape portrait.
        /// </summary>
        public void Init(DocTypeField.Dict_t fields, PageForm[] pages, PageMapping[] maps, CMN.Record doc)
        {
            doc_ = doc;
            fields_ = fields;
            maps_ = maps;
            pages_ = pages;
            if (pages_[0].IMG.Width > pages_[0].IMG.Height)
            {
                DefaultPageSettings.Landscape = true;
            }
            else
            {
                DefaultPageSettings.Landscape = false;
            }
        }

        public DocPrint()
        {
            // Printer defaults are 300 dpi, margins of 50 hundredths of an inch on each side, and
            // no colour.
            DefaultPageSettings.PrinterResolution.X = 300;
            DefaultPageSettings.PrinterResolution.Y = 300;

            DefaultPageSettings.Margins = new Margins(50, 50, 50, 50);
            DefaultPageSettings.Color = false;
            
        }

        private int curpage_ = 0;
        protected override void OnBeginPrint(System.Drawing.Printing.PrintEventArgs e)
        {
            // Pages count from 1, so every array access subtracts one; resetting here lets the
            // same document be printed again.
            curpage_ = 1;
            base.OnBeginPrint(e);
        }

        private string[] PlacesForField(string name)
        {
            // A page with no mapping entry yields no places, so none of its fields are drawn.
            if (maps_.Length <= curpage_ - 1) return null;

            PageMapping map = maps_[curpage_ - 1];
            PageForm pg = pages_[curpage_ - 1];
            // A mapping entry lists the form rectangles a field goes to; without one, a form
            // rectangle with the field's own name is used.
            if (map.ContainsKey(name)) return map[name];
            else if (pg.ContainsKey(name)) return new string[] { name};
            else return null;
        }
        protected override void OnPrintPage(System.Drawing.Printing.PrintPageEventArgs e)
        {

            PageForm p = pages_[curpage_-1];

            Image bitmap = p.IMG;
            e.Graphics.DrawImage(bitmap, e.MarginBounds);

            SizeF area = e.MarginBounds.Size;
            SizeF imageSize = bitmap.Size;

            // Ratio per axis from image pixels to the margin area, e.g. a 750-unit-wide area over
            // a 2500-pixel-wide image gives 0.3.
            PointF scale = new PointF(area.Width / imageSize.Width, area.Height / imageSize.Height);

            foreach (DocTypeField f in fields_.Values)
            {
                string[] places = PlacesForField(f.Name);
                if (places == null) continue;

                if (doc_ != null)
                {
                    DisplayField(e.Graphics, scale, f, p, e.MarginBounds.Location);
                }
             }

            // Asks for another page until the counter reaches the number of forms: with 3 forms,
            // pages 1 and 2 set HasMorePages and page 3 ends the job.
            if (curpage_ < pages_.Length)
            {
                e.HasMorePages = true;
            }
            curpage_ ++;
        }

        private void DisplayField(Graphics gr, PointF scale, DocTypeField f, PageForm pg, Point location)
        {
            string[] places = PlacesForField(f.Name);
            if (places == null) return;

            List<Rectangle> rc = new List<Rectangle>();
            foreach (string place in places)
            {
                if (pg.ContainsKey(place)) rc.Add(pg[place]);
            }
            // Mapped names missing from this form are dropped; if none remain, nothing is drawn
            // and the record is not read.
            if (rc.Count == 0) return;

            object value = doc_.get(f.Name);

            for (int k = 0; k < rc.Count; k++)
            {
                // The index k and the several-places flag let the field type's processor split one
                // value over several rectangles; a null primitive skips that rectangle.
                Primitive p = DocTypeFieldProcessor.Processor(f.Type).DisplayFieldOnForm(f, value, k, rc.Count > 1);
                if(p == null) continue;

                p.Color = Color.Black;
                p.Rect = rc[k];
                // The margin offset is divided by the scale to put it in image units like the
                // rectangle: a 50-unit margin at scale 0.5 adds 100.
                p.Rect.X += (int)(location.X / scale.X);
                p.Rect.Y += (int)(location.Y / scale.Y);

                p.Draw(gr, scale);
            }
        }
    }
}
