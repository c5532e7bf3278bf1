/*
 * Tests build a two-page form definition on disk for code ed_f. Each test then saves documents,
 * opens the editor, preview or a field processor on an STA thread, and scripts the windows from
 * timer callbacks. Sta runs a body on its own STA thread and rethrows whatever it or a When
 * callback raised. When polls the open forms and runs an action on the first matching visible one.
 * That action drives private handlers and fields by reflection and checks colour tints by counting
 * pixels. The static failure_ and saved_ are shared across tests, so these tests depend on xUnit
 * running a class's tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using CMN;
using Utils.Dialog;
using Xunit;
using Record = CMN.Record;

namespace RegDoc.Tests
{
    // Editor, dialogs, printing and field processors; form ed_f, clients ed_c and 500.
    public class EditorTests
    {
        /// <summary>
        /// Form code used for the definition directory, the saved documents and the
        /// default-information registration.
        /// </summary>
        const string Code = "ed_f";
        /// <summary>
        /// Boxes in page-image pixels (pages are 850x1100). They are written into page1.frm and
        /// reused to click at and measure the same places, e.g. Name spans x 110..510, y 100..160.
        /// </summary>
        static readonly Rectangle Name = new Rectangle(110, 100, 400, 60), Phone1 = new Rectangle(100, 200, 180, 60),
            Male = new Rectangle(105, 300, 40, 40), Sex = new Rectangle(300, 300, 100, 40);
        /// <summary>
        /// First exception caught inside a When callback; Sta clears it before starting and
        /// rethrows it after the join.
        /// </summary>
        static Exception failure_;
        /// <summary>
        /// Return value of SecuredDoc.Edit, written on the STA thread and read after Sta has joined
        /// it.
        /// </summary>
        static bool saved_;

        /// <summary>
        /// Context factory for tests: Create gives Client with a nested DOB child plus Visits, so
        /// three titles show when expanded and two once Client collapses; Hint returns h1 and h2
        /// for any name.
        /// </summary>
        class Factory : ContextInformation.Factory
        {
            public Factory() { Styles[1] = new ContextInformation.Style(); }
            public override object Hint(string name) { return new[] { "h1", "h2" }; }
            public override ContextInformation.Line[] Create()
            {
                var c = new ContextInformation.Line("Client", "Ann", null, "c");
                c.Add(new ContextInformation.Line("DOB", "01/02/1950", null, "d"));
                return new[] { c, new ContextInformation.Line("Visits", "2", null, "v") };
            }
        }

        /// <summary>
        /// xUnit builds a new instance per test, so the definition files are rewritten before each
        /// one. page1.map splits field phone over places phone1 and phone2, and page2.map puts
        /// field sign on sig and sigdate.
        /// </summary>
        public EditorTests()
        {
            var dir = XMLStorage.CodePath(Code) + "\\";
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "doc.xml", "<fields><field name='name' type='string'>N</field>" +
                "<field name='phone' type='string'>P</field><field name='male' type='boolean'>M</field>" +
                "<field name='sex' type='combo' more='items' items='M:Male;F:Female'>S</field>" +
                "<field name='sign' type='signature'>G</field></fields>");
            File.WriteAllText(dir + "page1.frm", "<page>" + Pos("name", Name) + Pos("phone1", Phone1) +
                Pos("phone2", new Rectangle(320, 200, 180, 60)) + Pos("male", Male) + Pos("sex", Sex) + "</page>");
            File.WriteAllText(dir + "page1.map", "<mapping><field name='phone'>phone1,phone2</field></mapping>");
            File.WriteAllText(dir + "page2.frm", "<page><pos name='sig'>100,100,300,100</pos><pos name='sigdate'>100,250,300,40</pos></page>");
            File.WriteAllText(dir + "page2.map", "<mapping><field name='sign'>sig,sigdate</field></mapping>");
            // Blank 850x1100 PNG backgrounds, the size the Name, Phone1, Male and Sex boxes are
            // measured against.
            foreach (var p in new[] { "page1.png", "page2.png" })
                using (var fs = File.Create(dir + p))
                    new Bitmap(850, 1100).Save(fs, ImageFormat.Png);
            // A user already set elsewhere is kept; one is created only when none exists.
            if (User.Current == null) User.Current = new User(1, "ed");
        }

        /// <summary>
        /// Writes x,y,width,height, e.g. Name gives &lt;pos
        /// name='name'&gt;110,100,400,60&lt;/pos&gt;.
        /// </summary>
        static string Pos(string name, Rectangle r)
        {
            return string.Format("<pos name='{0}'>{1},{2},{3},{4}</pos>", name, r.X, r.Y, r.Width, r.Height);
        }

        static void Sta(Action a)
        {
            Exception ex = null;
            failure_ = null;
            // The body's own exception is kept in ex; it wins over failure_ when both are set.
            var t = new Thread(() => { try { a(); } catch (Exception e) { ex = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // A two-minute limit, so a dialog that never closes fails the test instead of hanging
            // it.
            Assert.True(t.Join(120000));
            // ExceptionDispatchInfo rethrows with the original stack trace rather than one
            // starting here.
            if ((ex = ex ?? failure_) != null) ExceptionDispatchInfo.Capture(ex).Throw();
        }

        // Runs act on the first shown form of type T (that passes which), from a timer of this thread's message loop.
        static void When<T>(Action<T> act, Func<T, bool> which = null) where T : Form
        {
            // The timer belongs to the calling thread, so When must be called before the code that
            // shows the form; its ticks then run inside that form's modal loop.
            var t = new System.Windows.Forms.Timer { Interval = 50 };
            t.Tick += delegate
            {
                // which picks among forms of one type, e.g. the Print dialog by its title.
                var f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible && (which == null || which(x)));
                if (f == null) return;
                // Stopped before acting, so the action runs only once even if it opens further
                // dialogs.
                t.Stop();
                try { act(f); }
                catch (Exception e)
                {
                    // Only the first failure is kept; later ones from the same run are dropped.
                    failure_ = failure_ ?? e;
                    // On a failure the form is closed with Abort so the modal call returns and Sta
                    // can report the error. currentChange_ is zeroed first, and only on forms that
                    // have such a field.
                    f.GetType().GetField("currentChange_", All)?.SetValue(f, 0);
                    f.DialogResult = DialogResult.Abort;
                    f.Close();
                }
            };
            t.Start();
        }

        /// <summary>
        /// Reaches both private handlers like pic_MouseClick and public members by name.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        static void Call(object o, string name, params object[] args)
        {
            // Lookup is by name alone; the TargetInvocationException wrapper is unwrapped so
            // asserts see the handler's own exception.
            try { o.GetType().GetMethod(name, All).Invoke(o, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        /// <summary>
        /// Runs a button handler directly with a null sender.
        /// </summary>
        static void Click(DocNativeForm ui, string b) { Call(ui, b, null, EventArgs.Empty); }
        static T Get<T>(object o, string name) { return (T)o.GetType().GetField(name, All).GetValue(o); }
        static TabControl Tab(DocNativeForm ui) { return Get<TabControl>(ui, "tab"); }
        /// <summary>
        /// Sends the key to tab_KeyDown as though the tab control raised it.
        /// </summary>
        static void Key(DocNativeForm ui, Keys k) { Call(ui, "tab_KeyDown", Tab(ui), new KeyEventArgs(k)); }
        /// <summary>
        /// Reads the editor's in-memory record, not the saved file, so it shows edits before any
        /// save.
        /// </summary>
        static object Value(DocNativeForm ui, string f) { return Get<Record>(ui, "doc_").get(f); }
        static string Place(DocNativeForm ui) { return Get<string>(ui, "currentPlace_"); }
        /// <summary>
        /// Picture box of the selected tab page; it changes when SelectedIndex changes.
        /// </summary>
        static PictureBox Pic(DocNativeForm ui) { return Get<Dictionary<TabPage, PictureBox>>(ui, "pics_")[Tab(ui).SelectedTab]; }

        static void Mouse(DocNativeForm ui, string handler, Rectangle box)
        {
            // Clicks the box centre after mapping it to picture-box coordinates, e.g. Male
            // (105,300,40,40) gives image point (125,320).
            var p = ui.Image2Client(new Point(box.X + box.Width / 2, box.Y + box.Height / 2));
            Call(ui, handler, Pic(ui), new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }

        /// <summary>
        /// Maps the box corners to client coordinates and counts matching pixels of the shown
        /// bitmap in between. It depends on the bitmap's pixels lining up with the picture box's
        /// client area.
        /// </summary>
        static int Count(DocNativeForm ui, Rectangle box, Func<Color, bool> test)
        {
            var bmp = (Bitmap)Pic(ui).Image;
            Point a = ui.Image2Client(box.Location), b = ui.Image2Client(new Point(box.Right, box.Bottom));
            int n = 0;
            for (int x = a.X; x < b.X; x++)
                for (int y = a.Y; y < b.Y; y++)
                    if (test(bmp.GetPixel(x, y))) n++;
            return n;
        }
        /// <summary>
        /// Strong red with weak green and blue, e.g. (200,50,50) passes and (200,120,50) does not.
        /// </summary>
        static bool Red(Color c) { return c.R > 180 && c.G < 90 && c.B < 90; }
        /// <summary>
        /// Swaps red and blue and reuses Red, so (50,50,200) counts as blue.
        /// </summary>
        static bool Blue(Color c) { return Red(Color.FromArgb(c.B, c.G, c.R)); }

        // SecuredDoc.Edit over a document (name) with a previous one (phone) beside it.
        static FileInfo EditFile(Action<DocNativeForm> drive, ContextInformation.Factory factory = null)
        {
            // A fresh directory per call keeps documents from earlier tests out of the
            // previous-value lookup.
            var dir = Path.Combine(Path.GetTempPath(), "ed_docs_" + Guid.NewGuid().ToString("N"));
            var err = "";
            var prev = new SecuredDoc(Code, "ed_c");
            prev.Data.set("phone", "111,222");
            Assert.True(prev.Save(ref err, dir), err);
            // Over a second apart, so the two saves fall in different seconds and the phone
            // document is the older one.
            Thread.Sleep(1100);
            var doc = new SecuredDoc(Code, "ed_c");
            doc.Data.set("name", "New");
            Assert.True(doc.Save(ref err, dir), err);
            var fi = new FileInfo(doc.FullPath(dir));
            // When is registered before Edit so its timer fires inside Edit's loop; saved_ keeps
            // what Edit returned.
            Sta(() => { When(drive); saved_ = SecuredDoc.Edit(fi, factory); });
            return fi;
        }

        /// <summary>
        /// Reads the file back as stored on disk; null when it cannot be loaded.
        /// </summary>
        static Record Saved(FileInfo fi)
        {
            var back = new SecuredDoc("ed_c");
            return back.Load(fi) ? back.Data : null;
        }

        [Fact]
        public void PagesShowColouredBoxesAndValuesAndClickKeysAndZoomMove()
        {
            EditFile(ui =>
            {
                Assert.Equal(2, Tab(ui).TabCount);
                // The name box is red before any click, so the editor opens with the first place
                // selected.
                Assert.True(Count(ui, Name, Red) > 20);
                Assert.True(Count(ui, Phone1, Blue) > 20);
                Mouse(ui, "pic_MouseClick", Male);
                Assert.Equal("male", Place(ui));
                // The selected box is tinted red, the others blue.
                Assert.True(Count(ui, Male, c => c.R > c.B + 40) > Count(ui, Male, c => true) / 2);
                Assert.True(Count(ui, Sex, c => c.B > c.R + 40) > Count(ui, Sex, c => true) / 2);
                // Two Right presses from male land on name, so stepping past the last place wraps
                // to the first.
                Key(ui, Keys.Right);
                Key(ui, Keys.Right);
                Assert.Equal("name", Place(ui));
                Key(ui, Keys.Down);
                Assert.Equal("phone1", Place(ui));
                Key(ui, Keys.Right);
                Key(ui, Keys.Right);
                Assert.Equal("male", Place(ui));
                Key(ui, Keys.Up);
                Key(ui, Keys.Left);
                Assert.Equal("name", Place(ui));
                var page = Tab(ui).SelectedTab;
                // Next and Prior are Page Down and Page Up; they scroll the page and return it to
                // the top.
                Key(ui, Keys.Next);
                Assert.True(page.VerticalScroll.Value > 0);
                Key(ui, Keys.Prior);
                Assert.Equal(0, page.VerticalScroll.Value);
                // Shrunk to no room for a page, as when minimized, then back: the page is sized again.
                Tab(ui).Dock = DockStyle.None;
                Tab(ui).Size = new Size(10, 10);
                Click(ui, "btnFullPage_Click");
                Tab(ui).Dock = DockStyle.Fill;
                Click(ui, "btnFullPage_Click");
                // Full page fits the picture to 90% of the page's client height, truncated to int.
                Assert.Equal((int)(page.ClientSize.Height * 0.9), Pic(ui).Height);
                Click(ui, "btnPageWidth_Click");
                Assert.Equal((int)(page.ClientSize.Width * 0.9), Pic(ui).Width);
                // The aspect is kept: Height*850/Width stays near 1100, allowing for rounding in
                // both sizes.
                Assert.InRange(Pic(ui).Height * 850 / Pic(ui).Width, 1090, 1110);
                ui.Close();
            });
            // Closing without a save makes Edit report false.
            Assert.False(saved_);
        }

        [Fact]
        public void KeysAndDoubleClickEditByTypeWithUndoRedoAndSaveAndClose()
        {
            var fi = EditFile(ui =>
            {
                Mouse(ui, "pic_MouseClick", Male);
                // Space on the null boolean sets it to 1.
                Key(ui, Keys.Space);
                Assert.Equal(1, Value(ui, "male"));
                Mouse(ui, "pic_MouseClick", Sex);
                // Return picks the first item (M), and the double click then steps it on to F.
                Key(ui, Keys.Return);
                Mouse(ui, "pic_MouseDoubleClick", Sex);
                Assert.Equal("F", Value(ui, "sex"));
                ui.Undo();
                Assert.Equal("M", Value(ui, "sex"));
                ui.Redo();
                // Registered before the double click that opens the text dialog; it checks the
                // current value New before replacing it.
                When<AskText>(d => { Assert.Equal("New", d.Value); d.Value = "Ann Lee"; d.DialogResult = DialogResult.OK; });
                Mouse(ui, "pic_MouseDoubleClick", Name);
                Click(ui, "saveToolStripButton_Click");
            });
            Assert.True(saved_);
            var data = Saved(fi);
            // All three edits reach the file: the text, the toggled boolean and the redone combo
            // value.
            Assert.Equal(new object[] { "Ann Lee", 1, "F" }, new[] { "name", "male", "sex" }.Select(k => data.get(k)));
        }

        [Fact]
        public void RightClickAppliesThePreviousValueAndUndoingAllClosesUnsaved()
        {
            var fi = EditFile(ui =>
            {
                // Reads the field description of phone from the form's private dictionary.
                var f = Get<DocTypeField.Dict_t>(ui, "fields_")["phone"];
                // The menu item a right click on phone1 offers, chosen.
                var item = new MenuItem(DocTypeFieldProcessor.Processor(f.Type).SuggestFieldMessage(f, "111,222", 0, true));
                Assert.Equal("111", item.Text);
                // The Tag carries the field, its two places and the place index, as the click
                // handler unpacks them.
                item.Tag = new object[] { f, new[] { "phone1", "phone2" }, 0 };
                Call(ui, "SuggestedField_Click", item, EventArgs.Empty);
                // Only the first part of the previous value is applied to the empty field, so
                // phone becomes 111.
                Assert.Equal("111", Value(ui, "phone"));
                Assert.True(Count(ui, Phone1, Red) > 20);
                ui.Undo();
                Assert.Null(Value(ui, "phone"));
                Assert.False(ui.CanUndo);
                // An edit after an undo drops the undone change.
                Mouse(ui, "pic_MouseDoubleClick", Male);
                ui.Undo();
                Assert.False(ui.CanUndo);
                ui.Close();
            });
            // After undoing every change and closing, nothing is saved and the file keeps no phone
            // value.
            Assert.False(saved_);
            Assert.Null(Saved(fi).get("phone"));
        }

        [Fact]
        public void SignatureIsDrawnOnThePadAndShownWithItsDate()
        {
            var fi = EditFile(ui =>
            {
                // Page two holds the sig and sigdate places.
                Tab(ui).SelectedIndex = 1;
                When<AskSignature>(d =>
                {
                    // The pad sits one container below the dialog's own controls.
                    var pad = d.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<SignPad>().Single();
                    // A three-point stroke: down at (10,60), through (60,10), up at (110,60).
                    Call(pad, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 60, 0));
                    foreach (var p in new[] { new Point(60, 10), new Point(110, 60) })
                        Call(pad, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y, 0));
                    Call(pad, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 110, 60, 0));
                    d.DialogResult = DialogResult.OK;
                });
                var sig = new Rectangle(100, 100, 300, 100);
                Mouse(ui, "pic_MouseDoubleClick", sig);
                // Dark ink in the sig box shows the drawn signature is painted over the page.
                Assert.True(Count(ui, sig, c => c.GetBrightness() < 0.3) > 20);
                Assert.True(Count(ui, new Rectangle(100, 250, 300, 40), Red) > 20);
                Click(ui, "saveToolStripButton_Click");
            });
            // The stored value is the signature followed by a time UID, joined by a comma, one
            // part per place.
            var parts = Saved(fi).getString("sign").Split(',');
            Assert.Equal(2, parts.Length);
            Assert.NotNull(SignPad.Load(parts[0]));
            Assert.Equal(DateTime.Today, DTime.FromTimeUID(parts[1]).Date);
            // A malformed signature string loads as null rather than throwing.
            Assert.Null(SignPad.Load("12x"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ContextPanelShowsTheFactoryLinesCollapsibleOrIsHidden(bool withFactory)
        {
            var factory = withFactory ? new Factory() : null;
            // MaleByDefault fills male with 1; it is registered for this code only for the length
            // of the test.
            ContextInformation.Factory.Defaults[Code] = new MaleByDefault();
            EditFile(ui =>
            {
                // The default fill shows only when a factory is passed: male is 1 with one and
                // null without.
                Assert.Equal(withFactory ? (object)1 : null, Value(ui, "male"));
                var w = Get<Context.ContextInformationWidget>(ui, "context_");
                var columns = Get<TableLayoutPanel>(ui, "tableLayoutPanel1").GetColumnWidths();
                Assert.Equal(withFactory, Get<ToolStripButton>(ui, "btnContext").Visible);
                if (withFactory)
                {
                    Assert.Same(factory.Styles, w.Styles);
                    Assert.Equal(new[] { "Client", "DOB", "Visits" }, Shown(w));
                    // The context column is at least as wide as the widget's preferred width,
                    // which exceeds 150.
                    Assert.True(columns[1] >= w.PreferredSize.Width && w.PreferredSize.Width > 150);
                    // A click near the top-left of the first row collapses Client and hides its
                    // DOB child.
                    Call(w, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 20, 3, 0));
                    Assert.Equal(new[] { "Client", "Visits" }, Shown(w));
                }
                else Assert.Equal(0, columns[1]);
                ui.Close();
            }, factory);
            // Removed so other tests on ed_f see no default information.
            ContextInformation.Factory.Defaults.Remove(Code);
        }

        // The titles of the lines the widget shows now, top to bottom.
        static string[] Shown(Context.ContextInformationWidget w)
        {
            // Reads the private rows_ list and each row's public Line field to get the titles.
            return Get<System.Collections.IList>(w, "rows_").Cast<object>()
                .Select(r => ((ContextInformation.Line)r.GetType().GetField("Line").GetValue(r)).Title).ToArray();
        }

        class MaleByDefault : DefaultInformation
        {
            public override void Fill(SecuredDoc doc) { doc.Data.set("male", 1); }
        }

        static PreviewPageInfo[] Render(PrintDocument doc)
        {
            // The preview controller renders the pages to images instead of sending them to a
            // printer.
            doc.PrintController = new PreviewPrintController();
            doc.Print();
            return ((PreviewPrintController)doc.PrintController).GetPreviewPageInfo();
        }

        [Theory]
        [InlineData(850, 1100)]
        [InlineData(1100, 850)]
        public void DocPrintDrawsEveryPageWithItsValuesAndOrientation(int w, int h)
        {
            // Page one places name in the Name box; page two is empty, yet it must still be
            // printed.
            var pages = new[] { new PageForm { { "name", Name } }, new PageForm() };
            foreach (var p in pages) p.IMG = new Bitmap(w, h);
            var print = new DocPrint();
            print.Init(new DocTypeField.Dict_t { { "name", new DocTypeField("name", "N") } }, pages,
                new[] { new PageMapping(), new PageMapping() }, new Record { { "name", "Ann" } });
            var shown = Render(print);
            Assert.Equal(2, shown.Length);
            // Landscape follows the image shape: true for 1100x850, false for 850x1100.
            Assert.Equal(w > h, print.DefaultPageSettings.Landscape);
            // The box on the sheet: margins of 50 and the image stretched over the rest. Mono
            // previews a landscape page on an upright sheet, so only its scale is used.
            var img = (Bitmap)shown[0].Image;
            // m is the sheet size turned to match the image, e.g. an 850x1100 sheet stays 850x1100
            // for an 850x1100 image.
            Size z = shown[0].PhysicalSize, m = w > h ? new Size(Math.Max(z.Width, z.Height), Math.Min(z.Width, z.Height)) : z;
            // s converts sheet hundredths of an inch to preview pixels; kx and ky scale image
            // pixels into the sheet minus 50 on each side. For an 850x1100 image on an 850x1100
            // sheet, kx = 750/850 and ky = 1000/1100.
            float s = img.Width / (float)z.Width, kx = (m.Width - 100f) / w, ky = (m.Height - 100f) / h;
            int dark = 0;
            // The Name box maps to x from 50+110*kx to 50+510*kx and y from 50+100*ky to
            // 50+160*ky, all times s.
            for (int x = (int)((50 + Name.X * kx) * s); x < (50 + Name.Right * kx) * s; x++)
                for (int y = (int)((50 + Name.Y * ky) * s); y < (50 + Name.Bottom * ky) * s; y++)
                    if (img.GetPixel(x, y).GetBrightness() < 0.5) dark++;
            Assert.True(dark > 10);
        }

        /// <summary>
        /// Printed PDFs are counted as the files in the PDF folder under HOME.
        /// </summary>
        static readonly string PdfDir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
        internal static int Pdfs() { return Directory.Exists(PdfDir) ? Directory.GetFiles(PdfDir).Length : 0; }

        // Waits for more than before PDFs and gives the text read off the newest one's first page; null when none lands.
        internal static string NewPdf(int before)
        {
            // Up to 60 rounds with a 500 ms pause after each, about 30 seconds in all; the pause
            // sits in the loop step so it follows a continue too.
            for (int i = 0; i < 60; i++, Thread.Sleep(500))
            {
                if (Pdfs() <= before) continue;
                var file = new DirectoryInfo(PdfDir).GetFiles().OrderBy(f => f.LastWriteTime).Last();
                // Renders the first page in grayscale at 200 dpi and pipes it to text recognition,
                // reading the text from standard output.
                var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sh",
                    "-c \"pdftoppm -r 200 -gray -singlefile '" + file.FullName + "' | tesseract - -\"")
                    { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                var text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // A failed conversion is tried again on the next round until the time runs out.
                if (p.ExitCode == 0) return text;
            }
            return null;
        }

        // Presses the preview's Print button, the first of its tool bar.
        internal static void PrintButton(PrintPreviewDialog d)
        {
            // Finds the preview's single ToolBar and raises a click on its first button.
            var bar = d.Controls.OfType<ToolBar>().Single();
            Call(bar, "OnButtonClick", new ToolBarButtonClickEventArgs(bar.Buttons[0]));
        }

        // The preview shows a page: white paper over much of the control.
        static void AssertPageShown(PrintPreviewDialog d)
        {
            var c = d.PrintPreviewControl;
            using (var bmp = new Bitmap(c.Width, c.Height))
            {
                c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
                int white = 0;
                // Samples every fourth pixel each way, about W*H/16 samples, e.g. 30000 for an
                // 800x600 control.
                for (int x = 0; x < bmp.Width; x += 4)
                    for (int y = 0; y < bmp.Height; y += 4)
                        if (bmp.GetPixel(x, y).GetBrightness() > 0.95) white++;
                // More than a fifth of the samples must be near white, e.g. 6000 of 30000.
                Assert.True(white > bmp.Width * bmp.Height / 16 / 5, "no page in the preview");
            }
        }

        [Fact]
        public void PrintAndPreviewsShowThePagesAndThePreviewPrintsAsPdf()
        {
            DocPrint shown = null;
            int before = Pdfs();
            // Keeps the previewed document so it can be rendered again after the dialog has
            // closed.
            Action<CoolPrintPreview.CoolPrintPreviewDialog> look = d => { shown = (DocPrint)d.Document; AssertPageShown(d); d.Close(); };
            var fi = EditFile(ui =>
            {
                // The dialog titled Print is confirmed through its accept button.
                When<Form>(f => f.AcceptButton.PerformClick(), f => f.Text == "Print");
                Click(ui, "btnPrintDocument_Click");
                // The PDF's text must hold the document's name value New.
                Assert.Contains("New", NewPdf(before));
                // Previews after a print show the page each time and print nothing.
                for (int i = 0; i < 2; i++)
                {
                    // Registered before each click, since each When acts once.
                    When(look);
                    Click(ui, "btnPreview_Click");
                }
                ui.Close();
            });
            Thread.Sleep(3000);
            // The three-second wait lets any stray print land; exactly one new PDF means the
            // previews printed nothing.
            Assert.Equal(before + 1, Pdfs());

            // Viewing the saved file opens a preview; pressing its print button must produce a
            // second PDF.
            Sta(() => { When<CoolPrintPreview.CoolPrintPreviewDialog>(d => { PrintButton(d); look(d); }); SecuredDoc.View(fi); });
            Assert.Contains("New", NewPdf(before + 1));
            // The captured document still renders both pages after its dialog has closed.
            Assert.Equal(2, Render(shown).Length);
        }

        [Fact]
        public void StoredRecordIsEditedSavedAndViewed()
        {
            var conn = Adapt.Open;
            string err = "";
            // Clears earlier records for this client, so the two created next are the only ones.
            DB.Command("delete from secureddocs where clientuid='ed_c'", conn).ExecuteNonQuery();
            foreach (var kv in new[] { new[] { "phone", "9,8" }, new[] { "name", "Rec" } })
            {
                var sd = new SecuredDoc(Code, "ed_c");
                sd.Data.set(kv[0], kv[1]);
                // Two records, phone then name; the later one, with the larger id, is the one
                // edited.
                Assert.True(SecuredDocRecord.Create(conn, sd, ref err), err);
            }
            var rec = new SecuredDocRecord();
            // The largest id for the client picks the name record, the later of the two.
            rec.set("id", Convert.ToUInt32(DB.Command("select max(id) from secureddocs where clientuid='ed_c'", conn).ExecuteScalar()));
            Assert.True(rec.Load(conn));
            Sta(() =>
            {
                When<DocNativeForm>(ui =>
                {
                    // The earlier record's phone shows as a blue previous value in the phone1 box.
                    Assert.True(Count(ui, Phone1, Blue) > 20);
                    Mouse(ui, "pic_MouseDoubleClick", Male);
                    Click(ui, "saveToolStripButton_Click");
                });
                saved_ = SecuredDoc.Edit(rec, null);
            });
            Assert.True(saved_);
            var back = new SecuredDocRecord();
            back.set("id", rec.Id);
            Assert.True(back.Load(conn));
            // The record saved back keeps its name and gains the male value from the double click.
            Assert.Equal(new object[] { "Rec", 1 }, new[] { "name", "male" }.Select(k => back.Data.get(k)));

            DocPrint shown = null;
            Sta(() => { When<CoolPrintPreview.CoolPrintPreviewDialog>(d => { shown = (DocPrint)d.Document; d.Close(); }); SecuredDoc.View(back); });
            Assert.Equal(2, Render(shown).Length);
        }

        [Theory]
        [InlineData("d", "2031-02-03")]
        [InlineData("s", "typed")]
        [InlineData("b", "1")]
        [InlineData("c", "X_X")]
        public void EditEntryAsksByTypeAndSavesTheField(string field, string expected)
        {
            var conn = Adapt.Open;
            var err = "";
            // Recreates type ed_type with four fields of different kinds and removes client 500's
            // documents.
            DB.Command("delete from regdocs where client=500; delete from regdoc_types where code='ed_type';" +
                "insert into regdoc_types(code,title,fields) values('ed_type','Ed',@f)", conn, null, "f",
                "<field name='d' type='date'>D</field><field name='s' type='string'>S</field>" +
                "<field name='b' type='bool'>B</field><field name='c' type='checklist'>C</field>").ExecuteNonQuery();
            // Reloads the type cache so ed_type and its fields can be found.
            Assert.True(DocType.Load(conn));
            var doc = new Document(new DateTime(2031, 1, 1), 500, DocType.Get("ed_type")[0].Id);
            Assert.True(doc.DBCreate(conn, null, ref err), err);
            // Starts c as X__ so the checklist dialog opens with item 0 set.
            Assert.True(doc.DBUpdateField(conn, "c", "X__"));
            bool ok = false;
            Sta(() =>
            {
                // All three dialog handlers are set, but only the one for the field's type
                // appears; b opens none and toggles from null to 1.
                When<AskDate>(d => { d.Date = new DTime(new DateTime(2031, 2, 3)); d.DialogResult = DialogResult.OK; });
                When<AskText>(d => { d.Value = "typed"; d.DialogResult = DialogResult.OK; });
                // Item 0 was checked, so it stays checked.
                When<AskCheckList>(d => { var list = Get<CheckedListBox>(d, "list_"); list.SetItemChecked(0, false); list.SetItemChecked(2, true); d.DialogResult = DialogResult.OK; });
                ok = doc.EditEntry(field);
            });
            Assert.True(ok);
            var list = new Document.List_t();
            // Reads the document back from the database, not from memory, to prove EditEntry saved
            // it.
            Assert.True(Document.LoadList(DB.Command("select * from regdocs where id=@id", conn, null, "id", doc.Id), list));
            var v = list[0].Data.get(field);
            // Dates compare by day in yyyy-MM-dd; other values compare by their string form.
            Assert.Equal(expected, v is DTime ? ((DTime)v).Value.ToString("yyyy-MM-dd") : Record.asString(v));
        }

        static DocTypeField F(string type, string more = "")
        {
            var d = new DocTypeField.Dict_t();
            // Items a:A and b:B have titles and c has none. Record and table types get sub-fields
            // a (string) and b (boolean) as their columns.
            DocTypeField.Parse(d, "<field name='x' type='" + type + "' length='2' title='X' more='items,hint' items='a:A;b:B;c' hint='k' " +
                more + ">" + (type == "record" || type == "table" ? "<fields><field name='a' type='string'>A</field>" +
                "<field name='b' type='boolean'>B</field></fields>" : "X") + "</field>");
            return d["x"];
        }
        static DocTypeFieldProcessor P(string type) { return DocTypeFieldProcessor.Processor(type); }
        static byte[] Pack(params object[] v) { return CMN.Utils.PackTypeObjectList(v); }
        static object[] Unpack(object v) { return CMN.Utils.UnpackTypeObjectList((byte[])v); }

        [Theory]
        [InlineData("boolean", null, 0, 1)]
        [InlineData("bool", 1, 0, 0)]
        [InlineData("checklist", "010", 0, "110")]
        [InlineData("checklist", "010", 1, "000")]
        [InlineData("radiolist", "010", 2, "001")]
        [InlineData("radio", 2, 1, 0)]
        [InlineData("combo", "a", 0, "b")]
        [InlineData("combo", "c", 0, null)]
        [InlineData("combo", null, 0, "a")]
        public void TogglesAndCyclesChangeWithoutADialog(string type, object value, int index, object expected)
        {
            object r;
            // Each case edits in place, e.g. checklist 010 at index 0 flips to 110, and a combo on
            // c, the last item, goes back to null.
            Assert.True(P(type).EditField(F(type), value, index, out r, true));
            Assert.Equal(expected, r);
        }

        [Fact]
        public void TextIsSplitOverPlacesAndEditedThroughTheDialogs()
        {
            var f = F("string");
            // Text is split at commas by place: a,b gives b at index 1 and nothing at index 2.
            Assert.Equal("b", P("string").DisplayFieldOnForm(f, "a,b", 1, true).Text);
            Assert.Null(P("string").DisplayFieldOnForm(f, "a,b", 2, true));
            object line = null, multi = null, hinted = null;
            Sta(() =>
            {
                When<AskText>(d => { d.Value = "x"; d.DialogResult = DialogResult.OK; });
                // Editing place 3 of a,b pads the empty places, giving a,b,,x.
                Assert.True(P("string").EditField(f, "a,b", 3, out line, true));
                When<AskLongText>(d => { d.Value = "l1\nl2"; d.DialogResult = DialogResult.OK; });
                Assert.True(P("string").EditField(F("string", "multi='yes'"), "a", 0, out multi, false));
                // The hint box lists the factory's h1 and h2, not the field's own hint; Cancel
                // makes EditField return false with a null result.
                When<AskText>(d => { Assert.Equal(new[] { "h1", "h2" }, Get<ComboBox>(d, "box_").Items.Cast<string>()); d.DialogResult = DialogResult.Cancel; });
                Assert.False(P("text").EditField(F("text"), "v", 0, out hinted, false, new Factory()));
            });
            Assert.Equal(new object[] { "a,b,,x", "l1\nl2", null }, new[] { line, multi, hinted });
        }

        [Fact]
        public void RecordAndTableCellsUseTheirSubFieldTypes()
        {
            DocTypeField rec = F("record"), tab = F("table");
            object v;
            // Record cells follow the sub-fields: cell 0 is the string A1 and cell 1 the boolean.
            Assert.Equal("A1", P("record").DisplayFieldOnForm(rec, Pack("A1", 0), 0, true).Text);
            Assert.True(P("record").EditField(rec, Pack("A1", 0), 1, out v, true));
            Assert.Equal(new object[] { "A1", 1 }, Unpack(v));
            // A suggestion for one cell keeps the others.
            Assert.Equal(new object[] { "old", 0 }, Unpack(P("record").ApplySuggestedValue(rec, Pack("old", 1), Pack("now", 0), 0, true)));
            // Cells go row by row: cell 3 is row 2 of the boolean column.
            Assert.Equal("y", P("table").DisplayFieldOnForm(tab, Pack("x", 0, "y", 1), 2, true).Text);
            // A value whose last row is short (five cells over two columns) is not displayed.
            Assert.Null(P("table").DisplayFieldOnForm(tab, Pack("x", 0, "y", 1, "z"), 2, true));
            Assert.True(P("table").EditField(tab, Pack("x", 0), 3, out v, true));
            // Editing cell 3 on a one-row value adds a row, fills cell 2 with null and toggles the
            // boolean to 1.
            Assert.Equal(new object[] { "x", 0, null, 1 }, Unpack(v));
            // Only cell 3 is taken from the old value (1); the current c,0 row is kept and cell 2
            // is padded with null.
            Assert.Equal(new object[] { "c", 0, null, 1 }, Unpack(P("table").ApplySuggestedValue(tab, Pack("o", 1, "o2", 1), Pack("c", 0), 3, true)));
            // A check field with no value gets one cell per item, three here, with only index 2
            // set.
            Assert.True(P("check").EditField(F("check"), null, 2, out v, true));
            Assert.Equal(new object[] { 0, 0, 1 }, Unpack(v));
        }

        [Theory]
        [InlineData("string", "p1,p2", "c1,c2", 0, "p1", "p1,c2")]
        [InlineData("checklist", "10", "01", 0, "Checked", "11")]
        [InlineData("checklist", "10", "01", 1, "", "00")]
        [InlineData("combo", "b", "a", 0, "B", "b")]
        [InlineData("combo", null, "a", 0, "", null)]
        [InlineData("boolean", 1, null, 0, "Checked", 1)]
        public void SuggestionsOfferAndApplyThePreviousValue(string type, object old, object now, int index, string message, object applied)
        {
            // The message shows the previous value at that place, e.g. combo b shows its title B;
            // a clear checklist bit or a null value gives an empty message.
            Assert.Equal(message, P(type).SuggestFieldMessage(F(type), old, index, true));
            // Applying copies only that place, e.g. p1 into c1,c2 gives p1,c2, and the clear bit
            // at index 1 turns 01 into 00.
            Assert.Equal(applied, P(type).ApplySuggestedValue(F(type), old, now, index, true));
        }
    }
}
