/*
 * A picker for one QuickBooks record. On load it opens a QuickBooks session and reads the whole
 * list for QBType once: accounts narrowed by SearchType, or all vendors or customers. It then ends
 * the session and shows the list filtered by SearchWord. Typing filters that cached list in memory
 * and does not query QuickBooks again. OK or a double-click stores the selected row's record in
 * SelectedRecord and sets DialogResult.OK, so QBType, SearchWord and SearchType must be set before
 * the form is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using QBNeedles.Needles;
using QBNeedles.QuickBooks;

namespace QBNeedles
{
    /// <summary>
    /// Lists QuickBooks accounts, vendors or customers (QBType) to pick one; OK returns it in
    /// SelectedRecord.
    /// </summary>
    public partial class frmQBEntityLookup : Form
    {
        /// <summary>(int)Needles.QBType of the records listed.</summary>
        public int QBType { get; set; }
        /// <summary>Text the list starts narrowed by.</summary>
        public string SearchWord { get; set; }
        /// <summary>Account type to list (e.g. "Bank"); empty for all.</summary>
        public string SearchType { get; set; }
        /// <summary>The record chosen with OK.</summary>
        public MdlQBEntity SelectedRecord { get; set; }

        /// <summary>
        /// Filled only in Load; if the read throws, it stays empty and the list shows nothing.
        /// </summary>
        private List<MdlQBEntity> records = new List<MdlQBEntity>();

        public frmQBEntityLookup()
        {
            InitializeComponent();
        }

        private void frmQBEntityLookup_Load(object sender, EventArgs e)
        {
            this.Text = "QuickBooks " + ((Needles.QBType)QBType).ToString() + (string.IsNullOrEmpty(SearchType) ? "" : " (" + SearchType + ")");
            try
            {
                this.Cursor = Cursors.WaitCursor;
                QBConnection.StartQBSession(Common.Settings.QuickBooksFile);
                // Any other QBType value leaves records empty.
                if (QBType == (int)Needles.QBType.Account)
                    records = new QBAccounts().GetAccountList(SearchType).Select(a => new MdlQBEntity { EntityType = "Account", Name = a, FullName = a }).ToList();
                else if (QBType == (int)Needles.QBType.Vendor)
                    records = new QBVendors().SearchVendor("");
                else if (QBType == (int)Needles.QBType.Customer)
                    records = new QBCustomers().SearchCustomer("");
                QBConnection.EndQBSession();
                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                // The session is ended on failure too, so it is not left open.
                QBConnection.EndQBSession();
                this.Cursor = Cursors.Default;
                Common.ExceptionHandler(ex);
            }
            txtSearch.Text = SearchWord;
            FillList();
        }

        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            FillList();
        }

        private void FillList()
        {
            // An empty word matches every record, because IndexOf("") returns 0.
            string word = txtSearch.Text.Trim();
            lvRecords.BeginUpdate();
            lvRecords.Items.Clear();
            // Case-insensitive substring match, so "ban" lists "Bank Checking"; records with a
            // null FullName are never shown.
            foreach (MdlQBEntity record in records.Where(r => r.FullName != null && r.FullName.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(r => r.FullName))
                lvRecords.Items.Add(new ListViewItem(record.FullName) { Tag = record });
            lvRecords.EndUpdate();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (lvRecords.SelectedItems.Count == 0)
            {
                MessageBox.Show("Choose a record.", Common.ApplicationName);
                return;
            }
            // The Tag holds the MdlQBEntity attached in FillList.
            SelectedRecord = (MdlQBEntity)lvRecords.SelectedItems[0].Tag;
            this.DialogResult = DialogResult.OK;
        }
    }
}
