namespace RegDoc
{
    partial class DocNativeForm
    {

        private System.Windows.Forms.TabControl tab;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocNativeForm));
            this.tab = new System.Windows.Forms.TabControl();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.toolEdit = new System.Windows.Forms.ToolStrip();
            this.saveToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPageWidth = new System.Windows.Forms.ToolStripButton();
            this.btnFullPage = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPrintDocument = new System.Windows.Forms.ToolStripButton();
            this.btnPreview = new System.Windows.Forms.ToolStripButton();
            this.btnPageSetup = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnUndo = new System.Windows.Forms.ToolStripButton();
            this.btnRedo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnContext = new System.Windows.Forms.ToolStripButton();
            tableLayoutPanel1.SuspendLayout();
            this.toolEdit.SuspendLayout();
            SuspendLayout();
            // 
            // tab
            // 
            this.tab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tab.Location = new System.Drawing.Point(3, 35);
            this.tab.Name = "tab";
            this.tab.SelectedIndex = 0;
            this.tab.Size = new System.Drawing.Size(1277, 413);
            this.tab.TabIndex = 0;
            this.tab.SelectedIndexChanged += new System.EventHandler(this.tab_SelectedIndexChanged);
            this.tab.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tab_KeyDown);
            this.tab.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tab_KeyPress);
            this.tab.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tab_KeyUp);
            this.tab.Leave += new System.EventHandler(this.tab_Leave);
            this.tab.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tab_MouseClick);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.tab, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.toolEdit, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1283, 451);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // toolEdit
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.toolEdit, 2);
            this.toolEdit.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolEdit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripButton,
            this.toolStripSeparator1,
            this.btnPageWidth,
            this.btnFullPage,
            this.toolStripSeparator2,
            this.btnPrintDocument,
            this.btnPreview,
            this.btnPageSetup,
            this.toolStripSeparator3,
            this.btnUndo,
            this.btnRedo,
            this.toolStripSeparator4,
            this.btnContext});
            this.toolEdit.Location = new System.Drawing.Point(0, 0);
            this.toolEdit.Name = "toolEdit";
            this.toolEdit.Size = new System.Drawing.Size(1283, 32);
            this.toolEdit.TabIndex = 3;
            this.toolEdit.Text = "toolStrip1";
            // 
            // saveToolStripButton
            // 
            this.saveToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripButton.Image")));
            this.saveToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveToolStripButton.Name = "saveToolStripButton";
            this.saveToolStripButton.Size = new System.Drawing.Size(36, 29);
            this.saveToolStripButton.Text = "Save & Close";
            this.saveToolStripButton.ToolTipText = "Save & Close";
            this.saveToolStripButton.Click += new System.EventHandler(this.saveToolStripButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 32);
            // 
            // btnPageWidth
            // 
            this.btnPageWidth.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPageWidth.Image = ((System.Drawing.Image)(resources.GetObject("btnPageWidth.Image")));
            this.btnPageWidth.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPageWidth.Name = "btnPageWidth";
            this.btnPageWidth.Size = new System.Drawing.Size(36, 29);
            this.btnPageWidth.ToolTipText = "Fit to Page Width";
            this.btnPageWidth.Click += new System.EventHandler(this.btnPageWidth_Click);
            // 
            // btnFullPage
            // 
            this.btnFullPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnFullPage.Image = ((System.Drawing.Image)(resources.GetObject("btnFullPage.Image")));
            this.btnFullPage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFullPage.Name = "btnFullPage";
            this.btnFullPage.Size = new System.Drawing.Size(36, 29);
            this.btnFullPage.Text = "Full Page";
            this.btnFullPage.ToolTipText = "Full Page";
            this.btnFullPage.Click += new System.EventHandler(this.btnFullPage_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 32);
            // 
            // btnPrintDocument
            // 
            this.btnPrintDocument.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPrintDocument.Image = ((System.Drawing.Image)(resources.GetObject("btnPrintDocument.Image")));
            this.btnPrintDocument.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPrintDocument.Name = "btnPrintDocument";
            this.btnPrintDocument.Size = new System.Drawing.Size(36, 29);
            this.btnPrintDocument.Text = "toolStripButton2";
            this.btnPrintDocument.ToolTipText = "Print Document";
            this.btnPrintDocument.Click += new System.EventHandler(this.btnPrintDocument_Click);
            // 
            // btnPreview
            // 
            this.btnPreview.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPreview.Image = ((System.Drawing.Image)(resources.GetObject("btnPreview.Image")));
            this.btnPreview.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new System.Drawing.Size(36, 29);
            this.btnPreview.ToolTipText = "Preview Document";
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            // 
            // btnPageSetup
            // 
            this.btnPageSetup.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPageSetup.Image = ((System.Drawing.Image)(resources.GetObject("btnPageSetup.Image")));
            this.btnPageSetup.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPageSetup.Name = "btnPageSetup";
            this.btnPageSetup.Size = new System.Drawing.Size(36, 29);
            this.btnPageSetup.Text = "Page Setup";
            this.btnPageSetup.Click += new System.EventHandler(this.btnPageSetup_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 32);
            // 
            // btnUndo
            // 
            this.btnUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnUndo.Image = ((System.Drawing.Image)(resources.GetObject("btnUndo.Image")));
            this.btnUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnUndo.Name = "btnUndo";
            this.btnUndo.Size = new System.Drawing.Size(36, 29);
            this.btnUndo.Text = "toolStripButton6";
            this.btnUndo.ToolTipText = "Undo Last Action";
            this.btnUndo.Click += new System.EventHandler(this.btnUndo_Click);
            // 
            // btnRedo
            // 
            this.btnRedo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRedo.Image = ((System.Drawing.Image)(resources.GetObject("btnRedo.Image")));
            this.btnRedo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRedo.Name = "btnRedo";
            this.btnRedo.Size = new System.Drawing.Size(36, 29);
            this.btnRedo.Text = "toolStripButton7";
            this.btnRedo.ToolTipText = "Redo Last Action";
            this.btnRedo.Click += new System.EventHandler(this.btnRedo_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 32);
            // 
            // btnContext
            // 
            this.btnContext.CheckOnClick = true;
            this.btnContext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnContext.Image = ((System.Drawing.Image)(resources.GetObject("btnContext.Image")));
            this.btnContext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnContext.Name = "btnContext";
            this.btnContext.Size = new System.Drawing.Size(36, 29);
            this.btnContext.Text = "toolStripButton6";
            this.btnContext.ToolTipText = "Open Additional Information";
            this.btnContext.CheckedChanged += new System.EventHandler(this.btnContext_CheckedChanged);
            this.btnContext.Click += new System.EventHandler(this.btnContext_Click);
            // 
            // DocNativeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1283, 451);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "DocNativeForm";
            this.Text = "DocNativeForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DocNativeForm_FormClosing);
            this.Load += new System.EventHandler(this.DocNativeForm_Load);
            this.Resize += new System.EventHandler(this.DocNativeForm_Resize);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            this.toolEdit.ResumeLayout(false);
            this.toolEdit.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ToolStrip toolEdit;
        private System.Windows.Forms.ToolStripButton btnFullPage;
        private System.Windows.Forms.ToolStripButton btnPrintDocument;
        private System.Windows.Forms.ToolStripButton btnPageSetup;
        private System.Windows.Forms.ToolStripButton btnPreview;
        private System.Windows.Forms.ToolStripButton saveToolStripButton;
        private System.Windows.Forms.ToolStripButton btnPageWidth;
        private System.Windows.Forms.ToolStripButton btnUndo;
        private System.Windows.Forms.ToolStripButton btnRedo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btnContext;
    }
}
