using System;
using System.Windows.Forms;

namespace QBNeedles
{
    /// <summary>
    /// Says that a vendor or customer of this name is already in QuickBooks and asks whether to use
    /// it or create a new record. OK closes with Yes.
    /// </summary>
    public partial class frmQBNameConfirmation : Form
    {
        /// <summary>True for a vendor, false for a customer.</summary>
        public bool IsVendor { get; set; }
        /// <summary>The name found in QuickBooks.</summary>
        public string QBName { get; set; }
        /// <summary>The user's choice: true to add a new record, false to use the existing one.</summary>
        public bool CreateNewRecord { get; set; }

        public frmQBNameConfirmation()
        {
            InitializeComponent();
        }

        private void frmQBNameConfirmation_Load(object sender, EventArgs e)
        {
            lblMessage.Text = "A " + (IsVendor ? "vendor" : "customer") + " named \"" + QBName
                + "\" already exists in QuickBooks. Use it, or create a new record?";
            chkCreateNewRecord.Checked = CreateNewRecord;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            CreateNewRecord = chkCreateNewRecord.Checked;
            this.DialogResult = DialogResult.Yes;
        }
    }
}
