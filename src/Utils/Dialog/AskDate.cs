using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utils.Dialog
{
    /// <summary>
    /// Asks for a date; with UseEmpty the date can be left out (its box unchecked), giving null.
    /// </summary>
    public class AskDate : DialogBase
    {
        private readonly DateTimePicker picker_ = new DateTimePicker();
        private bool empty_ = false;

        public AskDate() : base("Enter date", new Size(260, 44))
        {
            picker_.Format = DateTimePickerFormat.Custom;
            picker_.CustomFormat = "MM/dd/yyyy";
            picker_.Dock = DockStyle.Top;
            picker_.Value = DateTime.Today;
            picker_.KeyDown += picker_KeyDown;
            Body.Controls.Add(picker_);
            ActiveControl = picker_;
        }

        void picker_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                DialogResult = DialogResult.OK;
            }
        }

        public bool UseEmpty
        {
            get { return picker_.ShowCheckBox; }
            set
            {
                picker_.ShowCheckBox = value;
                if (value) picker_.Checked = !empty_;
            }
        }

        /// <summary>
        /// The chosen day, or null when UseEmpty is on and the date is left out.
        /// </summary>
        public DTime Date
        {
            get
            {
                if (UseEmpty && !picker_.Checked) return null;
                return new DTime(picker_.Value.Date);
            }
            set
            {
                empty_ = value == null;
                picker_.Value = value == null ? DateTime.Today : value.Date;
                if (UseEmpty) picker_.Checked = !empty_;
            }
        }
    }
}
