using System;
using System.Linq;
using System.Windows.Forms;
using QBNeedles.Needles;

namespace QBNeedles
{
    /// <summary>
    /// Asks before posting the selected rows: shows their count and total, and takes optional
    /// override accounts and the order to post in. Post closes with Yes, Cancel with No.
    /// </summary>
    public partial class frmQBPostConfirm : Form
    {
        /// <summary>Number of selected rows.</summary>
        public int TransactionCount { get; set; }
        /// <summary>Sum of the selected rows' amounts (0 for names).</summary>
        public double TotalAmount { get; set; }
        /// <summary>True for checks, false for deposits.</summary>
        public bool IsCheckDeposit { get; set; }
        /// <summary>True for the Names tab: count only, no accounts or order.</summary>
        public bool IsNameRecord { get; set; }
        /// <summary>True when the accounts below replace the rows' own.</summary>
        public bool OverrideAccount { get; set; }
        public string CreditAccount { get; set; }
        public string DebitAccount { get; set; }
        /// <summary>Empty, or the row property to post in order of (e.g. Payee, Amount).</summary>
        public string OrderBy { get; set; }

        public frmQBPostConfirm()
        {
            InitializeComponent();
        }

        private void frmQBPostConfirm_Load(object sender, EventArgs e)
        {
            if (IsNameRecord)
            {
                lblMessage.Text = "Post " + TransactionCount + " name(s) to QuickBooks?";
                this.Controls.OfType<Control>().Where(c => c != lblMessage && c != btnPost && c != btnCancel).ToList().ForEach(c => c.Visible = false);
                return;
            }
            lblMessage.Text = "Post " + TransactionCount + (IsCheckDeposit ? " check(s)" : " deposit(s)")
                + " totalling $" + TotalAmount.ToString("N2") + " to QuickBooks?";
            Type rowType = IsCheckDeposit ? typeof(MdlCheckView) : typeof(MdlDepositView);
            cboOrderBy.Items.Add("");
            cboOrderBy.Items.AddRange(new[] { "Payee", "Payor", "Amount", "CaseNumber", "ValueCode", "RequestDate" }
                .Where(p => rowType.GetProperty(p) != null).ToArray<object>());
            cboOrderBy.SelectedIndex = 0;
            chkOverrideAccount_CheckedChanged(null, null);
        }

        private void chkOverrideAccount_CheckedChanged(object sender, EventArgs e)
        {
            txtCreditAccount.Enabled = btnCreditAccount.Enabled = chkOverrideAccount.Checked;
            txtDebitAccount.Enabled = btnDebitAccount.Enabled = chkOverrideAccount.Checked;
        }

        private void btnCreditAccount_Click(object sender, EventArgs e)
        {
            // A check is paid from a bank account.
            PickAccount(txtCreditAccount, IsCheckDeposit ? "Bank" : null);
        }

        private void btnDebitAccount_Click(object sender, EventArgs e)
        {
            // A deposit goes into a bank account.
            PickAccount(txtDebitAccount, IsCheckDeposit ? null : "Bank");
        }

        private void PickAccount(TextBox target, string accountType)
        {
            frmQBEntityLookup frm = new frmQBEntityLookup();
            frm.QBType = (int)QBType.Account;
            frm.SearchWord = string.Empty;
            frm.SearchType = accountType;
            if (frm.ShowDialog() == DialogResult.OK && frm.SelectedRecord != null)
                target.Text = frm.SelectedRecord.FullName;
        }

        private void btnPost_Click(object sender, EventArgs e)
        {
            OverrideAccount = chkOverrideAccount.Checked;
            CreditAccount = OverrideAccount ? txtCreditAccount.Text.Trim() : string.Empty;
            DebitAccount = OverrideAccount ? txtDebitAccount.Text.Trim() : string.Empty;
            OrderBy = Convert.ToString(cboOrderBy.SelectedItem);
            this.DialogResult = DialogResult.Yes;
        }
    }
}
