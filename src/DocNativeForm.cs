/*
 * Shows each page of a form as a tab holding a picture box, draws the page image scaled into it,
 * overlays a translucent rectangle for every field place, and renders field values from the
 * current record, falling back to the old record's values in blue. Places are picked by mouse
 * click or arrow keys and edited by double-click, Enter or Space; each edit goes through a
 * field-type processor and is recorded in an undo list walked by a cursor. Resizing, tab switching
 * and the zoom buttons all rebuild the displayed bitmap through OnResize, which then redraws
 * through UpdateImage. The blocking flag suppresses event handlers while setup code changes
 * controls that would raise them. Printing, preview and page setup share one lazily created
 * DocPrint that is re-initialised with the current record before each use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using Common.Report.Tool3;
using CoolPrintPreview;

namespace RegDoc
{
  public partial class DocNativeForm : Form
  {
    /// <summary>
    /// One undo entry: the field name given to doc_.set plus the values before and after the edit.
    /// </summary>
    private class ChangeAction
    {
        public string Name;
        public object OldValue = null;
        public object NewValue = null;
    }
    /// <summary>
    /// Called after every change to the undo list or cursor so the toolbar buttons match CanUndo
    /// and CanRedo.
    /// </summary>
    private void doc_changed()
    {
        btnRedo.Enabled = CanRedo;
        btnUndo.Enabled = CanUndo;
    }
    /// <summary>
    /// The cursor counts applied entries, so undo needs at least one entry before it; the initial
    /// -1 also reads as nothing to undo.
    /// </summary>
    public bool CanUndo
    {
        get 
        {
            return changes_.Count > 0 && currentChange_ > 0;
        }
    }

    /// <summary>
    /// Redo is possible while entries past the cursor remain, e.g. three entries with the cursor at
    /// 1 leave entries 1 and 2 to replay.
    /// </summary>
    public bool CanRedo
    {
        get
        {
            return changes_.Count > 0 && currentChange_ < changes_.Count;
        }
    }

    /// <summary>
    /// Reverts the entry just before the cursor by writing its old value back, then steps the
    /// cursor down; e.g. cursor 2 reverts entry 1 and leaves cursor 1.
    /// </summary>
    public void Undo()
    {
        if (CanUndo)
        {
            ChangeAction a = changes_[currentChange_ - 1];
            doc_.set(a.Name, a.OldValue);
            currentChange_--;
            doc_changed();
            UpdateImage();
        }
    }

    /// <summary>
    /// Reapplies the entry at the cursor with its new value and steps forward, the inverse of Undo.
    /// </summary>
    public void Redo()
    {
        if (CanRedo)
        {
            ChangeAction a = changes_[currentChange_];
            doc_.set(a.Name, a.NewValue);
            currentChange_++;
            
            doc_changed();
            UpdateImage();
        }
    }

    /// <summary>
    /// Records an edit that has already been written to doc_; the cursor ends at the list end, so
    /// after it CanRedo is false.
    /// </summary>
    private void change(string name, object newValue, object oldValue)
    {
        ChangeAction c = new ChangeAction();
        c.Name = name;
        c.NewValue = newValue;
        c.OldValue = oldValue;
        // A new edit drops the undone entries after the cursor, so redo cannot replay them.
        if (currentChange_ >= 0) changes_.RemoveRange(currentChange_, changes_.Count - currentChange_);
        changes_.Add(c);
        currentChange_ = changes_.Count;
        doc_changed();
    }

    /// <summary>
    /// Record being edited; all edits and undo steps write to it through set.
    /// </summary>
    private CMN.Record doc_ = null;
    /// <summary>
    /// Earlier record used as a fallback when displaying values and as the source of right-click
    /// suggestions; may be null.
    /// </summary>
    private CMN.Record old_ = null;
    /// <summary>
    /// Undo cursor: number of applied entries, -1 before the first edit; FormClosing treats a value
    /// above zero as unsaved changes.
    /// </summary>
    private int currentChange_ = -1;
    private List<ChangeAction> changes_ = new List<ChangeAction>();
    /// <summary>
    /// When true, mouse and keyboard editing and suggestions are skipped, though places can still
    /// be selected with the keys.
    /// </summary>
    public bool ReadOnly = false;

    private DocTypeField.Dict_t fields_ = null;
    /// <summary>
    /// Indexed in parallel with maps_ and the tab pages, so tab.SelectedIndex picks the page's form
    /// and mapping.
    /// </summary>
    PageForm[] pages_ = null;
    PageMapping[] maps_ = null;
    private Context.ContextInformationWidget context_ = null;
    public ContextInformation.Factory ContextFactory = null;
    /// <summary>
    /// Picture box of each tab page, created once in Make.
    /// </summary>
    private Dictionary<TabPage, PictureBox> pics_ = new Dictionary<TabPage, PictureBox>();
    /// <summary>
    /// Name of the selected place, drawn in red and used by keyboard navigation and editing.
    /// </summary>
    string currentPlace_ = null;

    /// <summary>
    /// Set while code changes controls or sizes, so resize, selection and checked-state handlers
    /// return early instead of re-entering.
    /// </summary>
    bool blocking = false;
    private Image real = null;
    private Dictionary<string, Primitive> figures_ = new Dictionary<string, Primitive>();
    /// <summary>
    /// PageWidth fits the picture to the tab width and may need scrolling; FullPage fits the whole
    /// page inside the tab.
    /// </summary>
    private enum Sizes
    {
        PageWidth,
        FullPage,
    }

    public DocNativeForm(
        DocTypeField.Dict_t fields, PageForm[] pages, PageMapping[] maps, CMN.Record doc, 
        CMN.Record old = null
        )
        {
        // Held until the tabs exist, because OnResize indexes pics_ and pages_ by the selected
        // tab.
        blocking = true;
        InitializeComponent();
        doc_ = doc;
        old_ = old;
        fields_ = fields;
        maps_ = maps;
        pages_ = pages;
        context_ = new Context.ContextInformationWidget();
        // The context widget sits in column 1 beside the tabs; ResetContext later sizes that
        // column to show or hide it.
        tableLayoutPanel1.Controls.Add(context_, 1, 1);
        context_.Dock = DockStyle.Fill;
        Make();
        tab.TabIndexChanged += new EventHandler(tab_TabIndexChanged);
        blocking = false;
        // Both buttons start disabled since the undo list is empty.
        doc_changed();
    }

    /// <summary>
    /// Creates one tab per page with a picture box whose bitmap has the page image's size until
    /// OnResize replaces it with one matching the on-screen size.
    /// </summary>
    void Make()
    {
        for (int iPage = 0; iPage < pages_.Length; iPage++)
        {
            //create page
            tab.TabPages.Add("Page " + (iPage + 1));
            PictureBox pic = new PictureBox();
            pics_[tab.TabPages[iPage]] = pic;
            tab.TabPages[iPage].Controls.Add(pic);
            pic.SizeMode = PictureBoxSizeMode.StretchImage;
            pic.Image = new Bitmap(pages_[iPage].IMG.Width, pages_[iPage].IMG.Height);
            tab.TabPages[iPage].AutoScroll = true;
            pic.BackColor = Color.Red;
            pic.MouseClick += new MouseEventHandler(pic_MouseClick);
            pic.MouseDoubleClick += new MouseEventHandler(pic_MouseDoubleClick);
        }
        tab.Focus();
    }

    /// <summary>
    /// Returns the first place on the current page whose rectangle contains the point in page-image
    /// coordinates, or null when none does.
    /// </summary>
    private string PlaceByPoint(Point p)
    {
        PageForm form = pages_[tab.SelectedIndex];
        foreach (string key in form.Keys)
        {
            if (form[key].Contains(p))
                return key;
        }
        return null;
    }

    /// <summary>
    /// A field is found through the page mapping first; if the mapping lacks it, a place with the
    /// field's own name stands for it alone; otherwise the field is not on this page.
    /// </summary>
    private string[] PlacesForField(string name)
    {
        PageMapping map = maps_[tab.SelectedIndex];
        PageForm form = pages_[tab.SelectedIndex];
        if (map.ContainsKey(name))
            return map[name];
        if (form.ContainsKey(name))
            return new string[] { name };
        return null;
    }

    /// <summary>
    /// A click outside every place gives null, which BeginEdit ignores.
    /// </summary>
    void pic_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (ReadOnly) return;
        //read value
        string place = PlaceByPoint(Client2Image(e.Location));
        BeginEdit(place);
    }

    void pic_MouseClick(object sender, MouseEventArgs e)
    {
        if (ReadOnly) return;
        string place = PlaceByPoint(Client2Image(e.Location));
        if (place != null)
        {
            // Right-click offers suggestions for every field that uses the clicked place rather
            // than selecting it.
            if (e.Button == MouseButtons.Right)
            {
                //suggest value
                foreach (string field in fields_.Keys)
                {
                    string[] ps = PlacesForField(field);
                    if (ps == null || ps.Length == 0) continue;
                    //about place?
                    int i = Array.IndexOf(ps, place);
                    if (i < 0) continue;
                    SuggestField(field, ps, i);
                }
                return;
            }
            // The title shows the place's position in the page's Sorted order, -1 if it is not
            // listed.
            Text = TabIndex(place).ToString();
            currentPlace_ = place;
            UpdateImage();
        }
    }
    /// <summary>
    /// Position of a place in the current page's Sorted array, -1 when absent or null; keyboard
    /// navigation steps through this order.
    /// </summary>
    public int TabIndex(string place)
    {
        PageForm form = pages_[tab.SelectedIndex];
        int index = Array.IndexOf(form.Sorted, place);
        return index;
    }
    void tab_TabIndexChanged(object sender, EventArgs e)
    {
        if (blocking) return;
    }

    /// <summary>
    /// Maps page-image pixels to picture-box pixels with integer math, multiplying before dividing
    /// to keep precision; e.g. image width 2000, box width 1000, X 600 gives 300.
    /// </summary>
    public Point Image2Client(Point p)
    {
        Size client = pics_[tab.SelectedTab].ClientRectangle.Size;
        Size img = pages_[tab.SelectedIndex].IMG.Size;
        return new Point(
            p.X * client.Width / img.Width,
            p.Y * client.Height / img.Height
            );
    }
    /// <summary>
    /// Inverse of Image2Client; e.g. box width 1000, image width 2000, click at X 300 gives 600,
    /// which PlaceByPoint tests against place rectangles.
    /// </summary>
    public Point Client2Image(Point p)
    {
        Size client = pics_[tab.SelectedTab].ClientRectangle.Size;
        Size img = pages_[tab.SelectedIndex].IMG.Size;
        return new Point(
            p.X * img.Width / client.Width,
            p.Y * img.Height / client.Height
            );
    }

    /// <summary>
    /// Resizes the current picture box to 90% of the tab's client area according to sizeMode, then
    /// swaps in a bitmap of the new size and redraws.
    /// </summary>
    void OnResize()
    {
        if (blocking) return;
        blocking = true;
        PictureBox pic = pics_[tab.SelectedTab];
        PageForm form = pages_[tab.SelectedIndex];

        int maxw = (int)(tab.SelectedTab.ClientSize.Width * 0.9);
        int maxh = (int)(tab.SelectedTab.ClientSize.Height * 0.9);
        // A minimized form leaves no room, and a bitmap needs a positive size.
        if (maxw <= 0 || maxh <= 0) { blocking = false; return; }
        switch (sizeMode)
        {
            // Example: maxw 900 and a 1000x1400 bitmap give 900x1260, taller than the tab, so the
            // page scrolls via AutoScroll.
            case Sizes.PageWidth:
                pic.Width = maxw;
                pic.Height = pic.Width * pic.Image.Height / pic.Image.Width;
                break;
            // Example: maxh 600 with a 1000x1400 bitmap gives height 600 and width 428; a wide
            // page over maxw is scaled down again to fit the width.
            case Sizes.FullPage:
                pic.Height = maxh;
                pic.Width = pic.Height * pic.Image.Width / pic.Image.Height;
                if (pic.Width > maxw)
                {
                    pic.Height = pic.Height * maxw / pic.Width;
                    pic.Width = maxw;
                }
                break;
        }
        // UpdateImage draws into pic.Image, so it needs a bitmap exactly the box's size; the
        // replaced bitmap is disposed after it is no longer shown.
        Image previous = pic.Image;
        pic.Image = new Bitmap(pic.Width, pic.Height);
        previous.Dispose();
        UpdateImage();
        blocking = false;
    }

    private void DocNativeForm_Resize(object sender, EventArgs e)
    {
        OnResize();
    }
    /// <summary>
    /// Allocates a blank bitmap the size of the current page image, then redraws.
    /// </summary>
    void Reset()
    {
        PageForm form = pages_[tab.SelectedIndex];
        real = new Bitmap(form.IMG.Width, form.IMG.Height);
        UpdateImage();
    }

    void RedrawFields()
    {
    }
    private void DocNativeForm_Load(object sender, EventArgs e)
    {
        // Guarded so setting Checked here does not run ResetContext through the CheckedChanged
        // handler; it is called once explicitly below.
        blocking = true;
        btnContext.Visible = ContextFactory != null;
        if (ContextFactory != null)
            btnContext.Checked = true;
        blocking = false;
        ResetContext();
        OnResize();
        Reset();
    }

    /// <summary>
    /// Shows the context column at its natural size and fills it from the factory when the button
    /// is checked and a factory exists; otherwise collapses the column to zero width.
    /// </summary>
    void ResetContext()
    {
        if (btnContext.Checked && ContextFactory != null && context_ != null)
        {
            tableLayoutPanel1.ColumnStyles[1] = new ColumnStyle(SizeType.AutoSize);
            
            context_.Styles = ContextFactory.Styles;
            context_.Reset(ContextFactory.Create());
        }
        else
        {
            context_.AutoSize = false;
            tableLayoutPanel1.ColumnStyles[1] = new ColumnStyle(SizeType.Absolute, 0);
        }
    }

    private void tab_MouseClick(object sender, MouseEventArgs e)
    {
    }
    /// <summary>
    /// Horizontal and vertical ratios of picture-box size to page-image size, in floating point,
    /// used to draw page-coordinate primitives on the scaled bitmap.
    /// </summary>
    PointF scale
    {
        get
        {
            SizeF client = pics_[tab.SelectedTab].ClientSize;
            SizeF img = pages_[tab.SelectedIndex].IMG.Size;
            return new PointF(client.Width / img.Width, client.Height / img.Height);
        }
    }
    /// <summary>
    /// Repaints the current tab's bitmap: white background, the page image stretched to the box,
    /// the figures, a translucent rectangle for each field place, then field values.
    /// </summary>
    void UpdateImage()
    {
        if (tab.TabCount == 0) return;
        PictureBox pic = pics_[tab.SelectedTab];
        Graphics gr = Graphics.FromImage(pic.Image);
        gr.PageUnit = GraphicsUnit.Pixel;
        PageForm form = pages_[tab.SelectedIndex];
        PageMapping map = maps_[tab.SelectedIndex];
        gr.Clear(Color.White);
        gr.DrawImage(form.IMG, pic.ClientRectangle,
            new Rectangle(0, 0, form.IMG.Width, form.IMG.Height), GraphicsUnit.Pixel);
        foreach (var p in figures_.Values)
            p.Draw(gr, scale);
        foreach (DocTypeField field in fields_.Values)
        {
            string[] places = PlacesForField(field.Name);
            if (places == null)
                continue;
            foreach (string place in places)
            {
                if (!form.ContainsKey(place))
                    continue;
                Primitive p = new Primitive();
                p.Type = Primitive.Types.Rectangle;
                p.Rect = form[place];
                // Alpha 70 keeps the page text readable under the overlay; the selected place is
                // red, others blue.
                p.Fill = Color.FromArgb(70, currentPlace_ == place ? Color.Red : Color.Blue);
                p.Draw(gr, scale);
            }
            if (doc_ != null)
            {
                DisplayField(gr, scale, field);
            }
        }

        // Invalidate plus Update repaints the box at once, since drawing into its bitmap does not
        // notify it.
        gr.Dispose();
        pic.Invalidate();
        pic.Update();
    }
    /// <summary>
    /// Draws a field's value into each of its places on the current page; the processor gets the
    /// place index and whether the field spans several places.
    /// </summary>
    void DisplayField(Graphics gr, PointF scale, DocTypeField f)
    {
        string[] places = PlacesForField(f.Name);
        if (places == null) return;
        List<Rectangle> rects = new List<Rectangle>();
        foreach (string place in places)
        {
            if (pages_[tab.SelectedIndex].ContainsKey(place))
                rects.Add(pages_[tab.SelectedIndex][place]);
        }
        if (rects.Count == 0) return;
        object value = doc_.get(f.Name);
        Color color = Color.Red;
        object old = old_ == null ? null : old_.get(f.Name);
        if (value == null && old == null)
            return;
        // With no current value the old record's value is shown in blue, while current values stay
        // red.
        if (value == null)
        {
            color = Color.Blue;
            value = old;
        }
        for (int index = 0; index < rects.Count; index++)
        {
            Primitive p = DocTypeFieldProcessor.Processor(f.Type).DisplayFieldOnForm(
                f, value, index, rects.Count > 1);

            if (p != null)
            {
                p.Rect = rects[index];
                p.Color = color;
                p.Draw(gr, scale);
            }
        }
    }
    /// <summary>
    /// Lets the field's processor edit the value for one place; only when it reports success is the
    /// record updated, an undo entry added and the page redrawn.
    /// </summary>
    void EditField(string field, string[] places, int index)
    {
        DocTypeField f = fields_[field];
        object oldValue = doc_.get(f.Name);
        object r;
        if (DocTypeFieldProcessor.Processor(f.Type).EditField(f, doc_.get(f.Name), index, out r, places.Length > 1,
            ContextFactory)
            )
        {
            doc_.set(f.Name, r);
            // The new value is re-read from the record so the undo entry holds whatever set
            // stored.
            change(f.Name, doc_.get(f.Name), oldValue);
            UpdateImage();
        }
    }
    /// <summary>
    /// Shows a one-item context menu at the mouse when the old record has a value and the processor
    /// returns a non-empty message; the tag carries field, places and index for the click handler.
    /// </summary>
    void SuggestField(string field, string[] places, int index)
    {
        DocTypeField f = fields_[field];
        if (old_ != null && old_.get(f.Name) != null)
        {
            ContextMenu m = new ContextMenu();
            string suggest = DocTypeFieldProcessor.Processor(f.Type).SuggestFieldMessage(f, old_.get(f.Name), index, places.Length > 1);
            if (suggest != "")
            {
                MenuItem item = new MenuItem(suggest);
                item.Tag = new object[] { f, places, index };
                m.MenuItems.Add(item);
                item.Click += new EventHandler(SuggestedField_Click);
                m.Show(pics_[tab.SelectedTab], pics_[tab.SelectedTab].PointToClient(Control.MousePosition));
            }
        }
    }
    /// <summary>
    /// Unpacks the tag in the order SuggestField built it and lets the processor combine old and
    /// current values, recording the result like an ordinary edit.
    /// </summary>
    void SuggestedField_Click(object sender, EventArgs e)
    {
        object[] parms = (sender as MenuItem).Tag as object[];
        DocTypeField f = parms[0] as DocTypeField;
        string[] places = parms[1] as string[];
        int index = (int)parms[2];

        if (old_ != null)
        {
            object r = DocTypeFieldProcessor.Processor(f.Type).ApplySuggestedValue(f,
                old_.get(f.Name), doc_.get(f.Name), index, places.Length > 1);
            object before = doc_.get(f.Name);
            doc_.set(f.Name, r);
            change(f.Name, doc_.get(f.Name), before);
            UpdateImage();
        }
    }
    Sizes sizeMode = Sizes.PageWidth;
    private void btnPageWidth_Click(object sender, EventArgs e)
    {
        sizeMode = Sizes.PageWidth;
        OnResize();
    }

    private void btnFullPage_Click(object sender, EventArgs e)
    {
        sizeMode = Sizes.FullPage;
        OnResize();
    }

    private void btnPrint_Click(object sender, EventArgs e)
    {
    }
    DocPrint print_ = null;
    private void button3_Click(object sender, EventArgs e)
    {
        
    }

    /// <summary>
    /// print_ is created once and shared with printing and preview; Init runs every time so it uses
    /// the record's current values.
    /// </summary>
    private void btnPageSetup_Click(object sender, EventArgs e)
    {
        if (print_ == null)
        {
            print_ = new DocPrint();
        }
        print_.Init(fields_, pages_, maps_, doc_);
        using (PageSetupDialog psd = new PageSetupDialog())
        {
            psd.Document = print_;
            psd.ShowDialog(this);
        }
    }

    private void btnPrintDocument_Click(object sender, EventArgs e)
    {
        if (print_ == null)
        {
            print_ = new DocPrint();
        }
        print_.Init(fields_, pages_, maps_, doc_);
        using (PrintDialog dlg = new PrintDialog())
        {
            dlg.AllowSomePages = true;
            dlg.AllowSelection = true;
            dlg.UseEXDialog = true;
            dlg.Document = print_;
            // The range dialog covers pages 1 through the number of form pages.
            dlg.PrinterSettings.FromPage = dlg.PrinterSettings.MinimumPage = 1;
            dlg.PrinterSettings.ToPage = dlg.PrinterSettings.MaximumPage = pages_.Length;
            dlg.AllowCurrentPage = true;
            dlg.AllowSomePages = true;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                dlg.Document.Print();
            }
        }
    }

    private void btnPreview_Click(object sender, EventArgs e)
    {
        if (print_ == null)
        {
            print_ = new DocPrint();
        }
        print_.Init(fields_, pages_, maps_, doc_);
        using (CoolPrintPreviewDialog dlg = new CoolPrintPreviewDialog(this))
        {
            dlg.Document = print_;
            dlg.ShowDialog();
        }
    }

    private void button1_Click(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Ignore marks a save from this button; FormClosing turns it into OK without asking.
    /// </summary>
    private void saveToolStripButton_Click(object sender, EventArgs e)
    {
        DialogResult = System.Windows.Forms.DialogResult.Ignore;
        Close();
    }

    private void btnUndo_Click(object sender, EventArgs e)
    {
        Undo();
    }

    private void btnRedo_Click(object sender, EventArgs e)
    {
        Redo();
    }

    /// <summary>
    /// Only prompts when the cursor shows applied edits; undoing everything back to zero closes
    /// without a prompt. Yes maps to OK, No to Cancel, and Cancel or any other answer keeps the
    /// form open.
    /// </summary>
    private void DocNativeForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (currentChange_ > 0)
        {
            if (DialogResult == DialogResult.Ignore)
            {
                e.Cancel = false;
                DialogResult = System.Windows.Forms.DialogResult.OK;
                return;
            }

            switch (MessageBox.Show("Document has been changed. Would you like save it before closing?", "Save",
                MessageBoxButtons.YesNoCancel))
            {
                case System.Windows.Forms.DialogResult.Cancel:
                    e.Cancel = true;
                    break;
                case System.Windows.Forms.DialogResult.Yes:
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                    break;
                case System.Windows.Forms.DialogResult.No:
                    DialogResult = DialogResult.Cancel;
                    break;
                default:
                    e.Cancel = true;
                    break;
            }
        }
    }

    private void tab_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (blocking) return;
        OnResize();
    }

    private void btnContext_Click(object sender, EventArgs e)
    {

    }

    private void btnContext_CheckedChanged(object sender, EventArgs e)
    {
        if (blocking) return;
        ResetContext();
    }

    /// <summary>
    /// Swallowed so typed characters do not drive the tab control's own handling; navigation
    /// happens in KeyDown.
    /// </summary>
    private void tab_KeyPress(object sender, KeyPressEventArgs e)
    {
        e.Handled = true;
    }

    /// <summary>
    /// Any index outside the Sorted range falls back to the first place; e.g. Right on the last
    /// place, or Left with nothing selected (index -2), lands on place 0.
    /// </summary>
    private void MoveToPlace(int index)
    {
        PageForm form = pages_[tab.SelectedIndex];
        string[] places = form.Sorted;
        string place = null;
        if (index < 0 || index >= places.Length)
        {
            place = places[0];
        }
        else
            place = places[index];
        currentPlace_ = place;
        UpdateImage();
    }

    private void tab_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Left)
        {
            e.Handled = true;
            MoveToPlace(TabIndex(currentPlace_) - 1);
        }
        else
        if (e.KeyCode == Keys.Right)
        {
            e.Handled = true;
            MoveToPlace(TabIndex(currentPlace_) + 1);
        }
        else
        if (e.KeyCode == Keys.Down)
        {
            e.Handled = true;
            PageForm form = pages_[tab.SelectedIndex];
            // FindDown and FindUp return null when there is no place in that direction, leaving
            // the selection unchanged.
            string place = form.FindDown(currentPlace_);
            if (place != null)
            {
                currentPlace_ = place;
                UpdateImage();
            }
        }
        else
        if (e.KeyCode == Keys.Up)
        {
            e.Handled = true;
            PageForm form = pages_[tab.SelectedIndex];
            string place = form.FindUp(currentPlace_);
            if (place != null)
            {
                currentPlace_ = place;
                UpdateImage();
            }
        }
        else
        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
        {
            if (currentPlace_ != null)
            {
                e.Handled = true;
                if (ReadOnly) return;
                //read value
                string place = currentPlace_;
                BeginEdit(place);
            }
        }
        else
        if (e.KeyCode == Keys.Next)
        {
            // Page Down moves the scroll position by one large step, capped at the maximum;
            // PerformLayout makes the tab page apply it.
            int value = tab.SelectedTab.VerticalScroll.Value + tab.SelectedTab.VerticalScroll.LargeChange;
            value = Math.Min(value, tab.SelectedTab.VerticalScroll.Maximum);
            tab.SelectedTab.VerticalScroll.Value = value;
            tab.SelectedTab.PerformLayout();
        }
        else
        if (e.KeyCode == Keys.Prior)
        {
            int value = tab.SelectedTab.VerticalScroll.Value - tab.SelectedTab.VerticalScroll.LargeChange;
            value = Math.Max(value, tab.SelectedTab.VerticalScroll.Minimum);
            tab.SelectedTab.VerticalScroll.Value = value;
            tab.SelectedTab.PerformLayout();
        }
    }

    /// <summary>
    /// Every field whose places include this place is edited in turn, each told which of its places
    /// was chosen.
    /// </summary>
    private void BeginEdit(string place)
    {
        if (place != null)
        {
            if (doc_ != null)
            {
                foreach (string field in fields_.Keys)
                {
                    string[] ps = PlacesForField(field);
                    if (ps == null || ps.Length == 0) continue;
                    //about place?
                    int i = Array.IndexOf(ps, place);
                    if (i < 0) continue;
                    EditField(field, ps, i);
                }
            }
        }

    }

    private void tab_KeyUp(object sender, KeyEventArgs e)
    {
        e.Handled = true;
    }

    /// <summary>
    /// Taking focus back keeps the arrow, Enter and paging keys reaching tab_KeyDown.
    /// </summary>
    private void tab_Leave(object sender, EventArgs e)
    {
        tab.Focus();
    }
  }
}
