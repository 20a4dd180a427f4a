/*
 * Searches web-service names (by name or by case number) and QuickBooks vendors or customers, then
 * links a selected name to a selected QuickBooks record, repoints an existing link, or removes it.
 * Links are scoped per QuickBooks company: GetLink only picks the link whose ExtProgramId equals
 * the configured company name, and only that link is shown, changed or removed. After each link
 * change, ShowResult reruns the last name search so the list reflects the web service. The
 * QuickBooks search sets qbVendors, which Link then uses as the link type, so that search must run
 * before Link.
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
    /// Links names of the web service to QuickBooks vendors or customers of this company file, or
    /// changes or removes those links.
    /// </summary>
    public partial class frmNameLinking : Form
    {
        /// <summary>The last name search ("name" or "case" and its text), run again after each change.</summary>
        private string searchType;
        /// <summary>
        /// Both stay null until the first name search. Link and Unlink need a selected name, and
        /// names only appear after a search, so FillNames always gets a search to rerun.
        /// </summary>
        private string searchText;
        /// <summary>True when the QuickBooks list holds vendors, false for customers.</summary>
        private bool qbVendors;

        public frmNameLinking()
        {
            InitializeComponent();
        }

        private void frmNameLinking_Load(object sender, EventArgs e)
        {
            // Without these defaults, SelectedIndex would be -1. The click handlers would then
            // treat that as a name search and a customer list, because only index 1 means case
            // search and only index 0 means vendors.
            cboSearchBy.SelectedIndex = 0;
            cboQBType.SelectedIndex = 0;
        }

        private void txtNameSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the box runs the same search as the button.
            if (e.KeyCode == Keys.Enter) btnNameSearch_Click(sender, e);
        }

        private void txtQBSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) btnQBSearch_Click(sender, e);
        }

        private void btnNameSearch_Click(object sender, EventArgs e)
        {
            // Blank or whitespace-only text does nothing and keeps the previous list and
            // remembered search.
            if (string.IsNullOrEmpty(txtNameSearch.Text.Trim()))
                return;
            // Index 1 ("Case number") gives "case"; any other index gives "name".
            searchType = cboSearchBy.SelectedIndex == 1 ? "case" : "name";
            searchText = txtNameSearch.Text.Trim();
            FillNames();
        }

        /// <summary>
        /// Shows the names found with their QuickBooks link for this company, if any.
        /// </summary>
        private void FillNames()
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // A null result counts as no matches, so the list is cleared instead of the
                // foreach throwing.
                List<MdlParty> names = new Names().SearchProviders(Common.Settings.QBCompanyName, searchType, searchText) ?? new List<MdlParty>();
                // BeginUpdate and EndUpdate stop repainting while the rows are rebuilt.
                lvNames.BeginUpdate();
                lvNames.Items.Clear();
                foreach (MdlParty party in names)
                {
                    MdlNameExternalLink link = GetLink(party);
                    // The party is kept in Tag so Link and Unlink can read it back from the
                    // selected row.
                    ListViewItem item = new ListViewItem(party.FullName) { Tag = party };
                    // The column shows "Customer" only for LinkType.Customer; any other link type
                    // shows "Vendor". It is blank when the party has no link for this company.
                    item.SubItems.Add(link == null ? "" : (link.LinkType == (int)LinkType.Customer ? "Customer" : "Vendor"));
                    item.SubItems.Add(link == null ? "" : link.ExternalObjectId);
                    lvNames.Items.Add(item);
                }
                lvNames.EndUpdate();
                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                Common.ExceptionHandler(ex);
            }
        }

        private static MdlNameExternalLink GetLink(MdlParty party)
        {
            // Returns null when the party has no links or none for this company. If several match,
            // the first one wins.
            return party.NameExternalLink == null ? null : party.NameExternalLink.FirstOrDefault(l => l.ExtProgramId == Common.Settings.QBCompanyName);
        }

        private void btnQBSearch_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Index 0 is "Vendor".
                qbVendors = cboQBType.SelectedIndex == 0;
                // The session is opened only for this one search and is closed both after the
                // search and in the catch, so a failed search does not leave it open.
                QBConnection.StartQBSession(Common.Settings.QuickBooksFile);
                List<MdlQBEntity> records = qbVendors ? new QBVendors().SearchVendor(txtQBSearch.Text) : new QBCustomers().SearchCustomer(txtQBSearch.Text);
                QBConnection.EndQBSession();
                lvQBRecords.BeginUpdate();
                lvQBRecords.Items.Clear();
                foreach (MdlQBEntity record in records)
                {
                    // The record is kept in Tag so Link can read its ListID.
                    ListViewItem item = new ListViewItem(record.FullName) { Tag = record };
                    item.SubItems.Add(record.ListID);
                    lvQBRecords.Items.Add(item);
                }
                lvQBRecords.EndUpdate();
                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                QBConnection.EndQBSession();
                this.Cursor = Cursors.Default;
                Common.ExceptionHandler(ex);
            }
        }

        private void btnLink_Click(object sender, EventArgs e)
        {
            // Linking needs one row selected in each list.
            if (lvNames.SelectedItems.Count == 0 || lvQBRecords.SelectedItems.Count == 0)
            {
                MessageBox.Show("Choose a name and a QuickBooks record to link it to.", Common.ApplicationName);
                return;
            }
            MdlParty party = (MdlParty)lvNames.SelectedItems[0].Tag;
            MdlQBEntity record = (MdlQBEntity)lvQBRecords.SelectedItems[0].Tag;
            try
            {
                Names names = new Names();
                NeedleAPIResponse response;
                MdlNameExternalLink link = GetLink(party);
                // If the name has no link for this company, a new link is added; otherwise the
                // existing link is repointed.
                if (link == null)
                {
                    // The new link ties the party's Id to the record's ListID under this company
                    // name, with the type taken from the last QuickBooks search.
                    link = new MdlNameExternalLink
                    {
                        LinkType = qbVendors ? (int)LinkType.Vendor : (int)LinkType.Customer,
                        EditSequenceKey = "",
                        SyncOption = 1,
                        NameId = party.Id,
                        ExternalObjectId = record.ListID,
                        ExtProgramType = (int)ExtProgramType.QBSDK,
                        ExtProgramId = Common.Settings.QBCompanyName,
                        SyncStatus = (int)SyncStatus.Success
                    };
                    response = names.AddNameLink(new MdlPostNewNameLink { nameExternalLinks = new List<MdlNameExternalLink> { link } });
                }
                else
                {
                    // The existing link object is changed in place and sent as an update with
                    // nothing to delete.
                    link.LinkType = qbVendors ? (int)LinkType.Vendor : (int)LinkType.Customer;
                    link.ExternalObjectId = record.ListID;
                    response = names.UpdateNameLink(new MdlPostUpdateNameLink { ItemsToUpdate = new List<MdlNameExternalLink> { link }, ItemsToDelete = new List<string>() });
                }
                ShowResult(response);
            }
            catch (Exception ex)
            {
                Common.ExceptionHandler(ex);
            }
        }

        private void btnUnlink_Click(object sender, EventArgs e)
        {
            // No selected name and a name with no link for this company both lead to the same
            // message.
            MdlNameExternalLink link = lvNames.SelectedItems.Count == 0 ? null : GetLink((MdlParty)lvNames.SelectedItems[0].Tag);
            if (link == null)
            {
                MessageBox.Show("Choose a name that is linked to this QuickBooks company.", Common.ApplicationName);
                return;
            }
            try
            {
                // The link is removed by its own Id, not by the name's Id.
                ShowResult(new Names().UnlinkName(link.Id));
            }
            catch (Exception ex)
            {
                Common.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Tells a refused change, then shows the names again as the web service now has them.
        /// </summary>
        private void ShowResult(NeedleAPIResponse response)
        {
            // A refused change shows its status code and message. The names are reloaded either
            // way, so the list always shows what the web service holds.
            if (!response.IsSuccessStatusCode)
                MessageBox.Show("The web service refused the change: " + (int)response.StatusCode + " " + response.StatusMessage, Common.ApplicationName);
            FillNames();
        }
    }
}
