/*
 * Shows three queues of pending items (checks, deposits and names) in tabbed DevExpress grids and
 * hands posting and timed sync work to background workers. Each Fill method asks a Needles queue
 * class for one page, turns each queued item into a view row, and binds the new list to its grid.
 * For checks and deposits, the filter comes from the tab's text boxes, and a matching entry in
 * Common.Settings.AccountLinks replaces the row's accounts. Load either starts the timer and the
 * first background load or runs the setup wizard first. The posting worker reports back a row
 * index and a message, which ProgressChanged appends to that row on the tab recorded in
 * selectedTabIndex.
 */
#region NameSpace

using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

#endregion

namespace QBNeedles
{
    public partial class frmPendingTransaction : Form
    {
        /// <summary>
        /// View rows bound as the grids' DataSources; bgWorkerQBPost_ProgressChanged indexes into
        /// them by row, so their order must match the grid rows. A null or empty list makes the tab
        /// refetch the next time it is selected.
        /// </summary>
        List<Needles.MdlCheckView> lstChecks;
        List<Needles.MdlDepositView> lstDeposit;
        List<Needles.MdlNameView> lstNames;

        /// <summary>
        /// Updated on every tab change and read when progress is reported, to choose the list that
        /// gets a post message: 0 checks, 1 deposits, 2 names.
        /// </summary>
        int selectedTabIndex = 0;
        bool UpdateUserPreference = false;
        /// <summary>
        /// Page index passed to the queue call; the matching total is filled by that call's out
        /// parameter. Load resets each index to 0 and each total to 1 before the first fetch.
        /// </summary>
        int checkPageIndex;
        int checkTotalPages;
        int depositPageIndex;
        int depositTotalPages;
        int namePageIndex;
        int nameTotalPages;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread. Load sets its interval in minutes
        /// times 60000 ms.
        /// </summary>
        Timer timer;

        #region Controls

        Panel panel1;
        TabControl tbMain;
        TabPage tbPgChecks;
        TabPage tbPgDeposit;
        TabPage tbPgNames;
        BackgroundWorker bgWorkerQBPost;
        Label lblFileName;
        Label lblCheckTotal;
        Label lblDepositTotal;
        Label lblNamesTotal;
        PictureBox picIcon;
        GridControl grdChecks;
        GridView gridViewChecks;
        GridColumn colChkCompany;
        GridColumn colChkCaseNo;
        GridColumn colChkValueCode;
        GridColumn colChkCreditAcct;
        GridColumn colChkPayee;
        GridColumn colChkDebitAcct;
        GridColumn colChkParty;
        GridColumn colChkAmount;
        GridColumn colChkMemo;
        GridColumn colChkPostResponse;
        RepositoryItemButtonEdit btnChkCreditAcct;
        RepositoryItemButtonEdit btnChkDebitAcct;
        GridControl grdDeposit;
        GridView gridViewDeposit;
        GridColumn gridColumn2;
        GridColumn gridColumn3;
        GridColumn gridColumn4;
        GridColumn gridColumn7;
        RepositoryItemButtonEdit btnDptDebitAcct;
        GridColumn gridColumn6;
        GridColumn gridColumn8;
        GridColumn gridColumn5;
        RepositoryItemButtonEdit btnDptCreditAcct;
        GridColumn gridColumn23;
        GridColumn gridColumn9;
        GridColumn gridColumn10;
        GridColumn gridColumn11;
        GridControl grdName;
        GridView gridViewNames;
        GridColumn gridColumn13;
        GridColumn gridColumn15;
        GridColumn gridColumn14;
        GridColumn gridColumn17;
        GridColumn gridColumn19;
        GridColumn gridColumn22;
        GridColumn gridColumn16;
        GridColumn gridColumn18;
        GridColumn gridColumn20;
        GridColumn gridColumn21;
        GridColumn gridColumn24;
        GridColumn gridColumn25;
        GridColumn gridColumn26;
        GridColumn gridColumn27;
        RepositoryItemButtonEdit repositoryItemButtonEdit3;
        RepositoryItemButtonEdit repositoryItemButtonEdit4;
        ToolStrip tsMain;
        ToolStripButton tsbtnClose;
        ToolStripButton tsBtnPost;
        ToolStripButton tsBtnSettings;
        ToolStripSeparator toolStripSeparator6;
        ToolStripSeparator toolStripSeparator2;
        ToolStripButton tsBtnRefresh;
        ToolStripButton tsBtnLink;
        ContextMenuStrip contextMenuStrip1;
        ToolStripMenuItem exitToolStripMenuItem;
        NotifyIcon notifyIcon1;
        ToolTip toolTip1;
        BackgroundWorker bgWorkerTimer;
        BackgroundWorker bgWorker;
        Button btnSyncNow;
        Button btnCheckNext;
        Button btnCheckPrev;
        Button btnDepositPrev;
        Button btnDepositNext;
        Button btnNamePrev;
        Button btnNameNext;
        Label label2;
        Panel panel2;
        GridColumn colChkStaffCode;
        GridColumn gridColumn28;
        RepositoryItemCheckEdit chkSelectItemCheckEdit;
        Label lblCheckSelectedTotalAmount;
        RepositoryItemCheckEdit dptSelectItemCheckEdit;
        Label lblDepositSelectedTotalAmount;
        GridColumn colChkDelete;
        RepositoryItemButtonEdit btnChkDelete;
        GridColumn colChkReqDate;
        GridColumn gridColumn29;
        RepositoryItemHyperLinkEdit chkCaseHyperLink;
        RepositoryItemHyperLinkEdit DptCaseHyperLink;
        ComboBox cmbChkSortOrder;
        ComboBox cmbChkSortBy;
        Label label9;
        TextBox txtChkMemo;
        Label label8;
        TextBox txtChkAmount;
        Label label7;
        TextBox txtChkPayee;
        Label label6;
        TextBox txtChkParty;
        Label label5;
        TextBox txtChkValueCode;
        Label label4;
        TextBox txtChkCaseNo;
        Label label3;
        TextBox txtChkStaffName;
        Label label1;
        Button btnChkSearch;
        Button btnDepositSearch;
        ComboBox cmbDptSortOrder;
        ComboBox cmbDptSortBy;
        Label label10;
        TextBox txtDptMemo;
        Label label11;
        TextBox txtDptAmount;
        Label label12;
        TextBox txtDptPayee;
        Label label13;
        TextBox txtDptParty;
        Label label14;
        TextBox txtDptValueCode;
        Label label15;
        TextBox txtDptCaseNo;
        Label label16;
        TextBox txtDptStaffName;
        Label label17;
        TextBox txtChkCompany;
        Label label18;
        TextBox txtDptCompany;
        Label label19;
        IContainer components = null;

        #endregion

        public frmPendingTransaction()
        {
            // The trash glyph replaces the delete column's default button look. The timer is
            // created here, but its Tick handler is attached only in Load, once settings are known
            // to be usable.
            InitializeComponent();
            this.Text = Common.ApplicationName + " Ver " + Common.CurrentVersion;
            btnChkDelete.Buttons[0].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            btnChkDelete.Buttons[0].Image = Properties.Resources.Trash_16;
            timer = new Timer();
        }

        private void tbMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Recorded before any fetch so post progress is routed to the tab now on screen.
                selectedTabIndex = tbMain.SelectedIndex;
                
                if (tbMain.SelectedTab == tbPgChecks)
                {
                    
                    // Loads a tab only when it has no rows yet. Visiting a tab again keeps its
                    // current page and filter results, while a tab whose last fetch returned
                    // nothing fetches again on each visit.
                    if (lstChecks == null || lstChecks.Count() == 0)
                        FillChecks();
                }
                else if (tbMain.SelectedTab == tbPgDeposit)
                {
                    
                    if (lstDeposit == null || lstDeposit.Count() == 0)
                        FillDeposit();
                }
                else if (tbMain.SelectedTab == tbPgNames)
                {
                    if (lstNames == null || lstNames.Count() == 0)
                        FillNames();
                }
            }
            catch (Exception ex)
            {
                Common.ExceptionHandler(ex);
            }
        }

        #region Fill Checks,Deposit,Names

        /// <summary>
        /// Rebuilds lstChecks from the current checkPageIndex and the filter boxes. The bound list
        /// is replaced rather than updated, so any row selection and post responses from before are
        /// gone after a refill.
        /// </summary>
        private void FillChecks()
        {
            try
            {
                
                Cursor = Cursors.WaitCursor;
                lstChecks = new List<Needles.MdlCheckView>();
                Needles.Transactions transaction = new Needles.Transactions();
               Needles.MdlQueueFilter filter = new Needles.MdlQueueFilter();
                // Each empty box becomes null, so that field is left out of the filter instead of
                // matching an empty string.
                filter.CompanyId = string.IsNullOrEmpty(txtChkCompany.Text) ? null : txtChkCompany.Text;
                filter.StaffName = string.IsNullOrEmpty(txtChkStaffName.Text) ? null : txtChkStaffName.Text;
                filter.CaseNumber = string.IsNullOrEmpty(txtChkCaseNo.Text) ? null : txtChkCaseNo.Text;
                filter.ValueCode = string.IsNullOrEmpty(txtChkValueCode.Text) ? null : txtChkValueCode.Text;
                filter.Payee = string.IsNullOrEmpty(txtChkPayee.Text) ? null : txtChkPayee.Text;
                filter.Party = string.IsNullOrEmpty(txtChkParty.Text) ? null : txtChkParty.Text;
                filter.Amount = string.IsNullOrEmpty(txtChkAmount.Text) ? null : txtChkAmount.Text;
                filter.Memo = string.IsNullOrEmpty(txtChkMemo.Text) ? null : txtChkMemo.Text;
                // Sorting is sent only when a sort-by item is chosen. Order index 1 means
                // descending; any other index, including no selection (-1), means ascending.
                if (cmbChkSortBy.SelectedItem != null)
                {
                    filter.SortBy = cmbChkSortBy.Text;
                    if (cmbChkSortOrder.SelectedIndex == 1)
                        filter.IsAscendingOrder = false;
                    else
                        filter.IsAscendingOrder = true;
                }
                // checkTotalPages is overwritten by the call, so navigation reflects the filtered
                // result, not the unfiltered queue.
                var pendingTransactions = transaction.GetCheckQueue(checkPageIndex, out checkTotalPages, filter);
                foreach (var pendingTransaction in pendingTransactions)
                {
                    // Items without a CheckRequest produce no row, so a page can show fewer rows
                    // than the queue returned.
                    if (pendingTransaction.CheckRequest != null)
                    {
                        Needles.MdlCheckView chk = new Needles.MdlCheckView();
                        chk.Id = pendingTransaction.Id;
                        chk.CompanyId = pendingTransaction.CompanyId;
                        chk.CreditAccount = pendingTransaction.CreditAccountCode;
                        chk.Payee = pendingTransaction.CheckRequest.Payee.FullName;
                        chk.DebitAccount = pendingTransaction.CheckRequest.DebitAccount;
                        chk.Amount = pendingTransaction.CheckRequest.Amount;
                        // A missing party or party name gives a null Party rather than an
                        // exception.
                        chk.Party = pendingTransaction.CheckRequest.Party?.Name?.FullName;
                        // The full queued item travels with the row, which keeps the data needed
                        // for later posting.
                        chk.CheckPayload = pendingTransaction;
                        chk.RequestDate = pendingTransaction.CheckRequest.RequestedDate;
						if (pendingTransaction.CheckRequest.ValueItem != null) 
                        {
                            chk.Memo = pendingTransaction.CheckRequest.ValueItem.ContainsKey("Memo") ? Convert.ToString(pendingTransaction.CheckRequest.ValueItem["Memo"]) : "";
                        }
                        if (pendingTransaction.CheckRequest.ValueItem != null)
                        {
                            // The Case entry holds JSON text, which is parsed into a string
                            // dictionary to read its Id. When the key is missing the text is
                            // empty, and the null check on objCase covers a parse that returns
                            // nothing.
                            string ValCaseData = pendingTransaction.CheckRequest.ValueItem.ContainsKey("Case") ? Convert.ToString(pendingTransaction.CheckRequest.ValueItem["Case"]) : "";
                            var objCase = Newtonsoft.Json.JsonConvert.DeserializeObject<IDictionary<string, string>>(ValCaseData);
                            if (objCase != null)
                            {
                                chk.CaseId = objCase.ContainsKey("Id") ? Convert.ToString(objCase["Id"]) : "";
                            }
                        }
                        if (pendingTransaction.CheckRequest.ValuePayment != null)
                        {
                            // The value payment Id is read only when ValuePayment is present;
                            // otherwise ValuePaymentId keeps its default.
                            chk.ValuePaymentId = pendingTransaction.CheckRequest.ValuePayment.ContainsKey("Id") ? Convert.ToString(pendingTransaction.CheckRequest.ValuePayment["Id"]) : "";
                        }
                        if (pendingTransaction.StaffPerson != null)
                        {
                            chk.StaffCode = pendingTransaction.StaffPerson.ContainsKey("StaffCode") ? Convert.ToString(pendingTransaction.StaffPerson["StaffCode"]) : "";
                        }
                        if (pendingTransaction.CheckRequest.CaseNumber!=null)
                        {
                            chk.CaseNumber = pendingTransaction.CheckRequest.CaseNumber;
                        }
                        if (pendingTransaction.CheckRequest.ValueCode != null)
                        {
                            // The value code's Title is both the displayed code and the key used
                            // to look up account links.
                            chk.ValueCode = pendingTransaction.CheckRequest.ValueCode.ContainsKey("Title") ? Convert.ToString(pendingTransaction.CheckRequest.ValueCode["Title"]) : "";
                            if (Common.Settings.AccountLinks != null)  
                            {
                                // The first link whose ValueCode equals the title wins. For
                                // example, with links for titles A and B, a row titled B takes B's
                                // credit and debit accounts. When nothing matches, the queue's
                                // credit account code and the request's debit account stay.
                                var objAcc = Common.Settings.AccountLinks.Where(st => st.ValueCode == chk.ValueCode).FirstOrDefault();
                                if (objAcc != null)
                                {
                                    chk.CreditAccount = objAcc.CreditAccount;
                                    chk.DebitAccount = objAcc.DebitAccount;
                                }
                            }                           
                           
                        }
                        lstChecks.Add(chk);
                    }
                }
                // Binding happens only after the whole page is mapped, so the grid never shows a
                // partly built list.
                grdChecks.DataSource = lstChecks;
                SetCheckNavigation();
                // The selected total restarts at zero because the new rows have no selection;
                // "###0.00" turns 0 into "0.00" and would turn 1234.5 into "1234.50".
                lblCheckSelectedTotalAmount.Text = "Total Amount : $" + 0.ToString("###0.00");
                Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                // The cursor is reset in both paths so a failed fetch does not leave the wait
                // cursor showing.
                Cursor = Cursors.Default;
                Common.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Mirrors FillChecks for deposits: the filter comes from the Dpt boxes, depositPageIndex
        /// and depositTotalPages handle paging, and only items with a DepositRequest become rows.
        /// </summary>
        private void FillDeposit()
        {
            try
            {
                
                Cursor = Cursors.WaitCursor;
                lstDeposit = new List<Needles.MdlDepositView>();
                Needles.Transactions transaction = new Needles.Transactions();
                Needles.MdlQueueFilter filter = new Needles.MdlQueueFilter();
                filter.CompanyId = string.IsNullOrEmpty(txtDptCompany.Text) ? null : txtDptCompany.Text;
                filter.StaffName = string.IsNullOrEmpty(txtDptStaffName.Text) ? null : txtDptStaffName.Text;
                filter.CaseNumber = string.IsNullOrEmpty(txtDptCaseNo.Text) ? null : txtDptCaseNo.Text;
                filter.ValueCode = string.IsNullOrEmpty(txtDptValueCode.Text) ? null : txtDptValueCode.Text;
                filter.Payee = string.IsNullOrEmpty(txtDptPayee.Text) ? null : txtDptPayee.Text;
                filter.Party = string.IsNullOrEmpty(txtDptParty.Text) ? null : txtDptParty.Text;
                filter.Amount = string.IsNullOrEmpty(txtDptAmount.Text) ? null : txtDptAmount.Text;
                filter.Memo = string.IsNullOrEmpty(txtDptMemo.Text) ? null : txtDptMemo.Text;
                if (cmbDptSortBy.SelectedItem != null)
                {
                    filter.SortBy = cmbDptSortBy.Text;
                    if (cmbDptSortOrder.SelectedIndex == 1)
                        filter.IsAscendingOrder = false;
                    else
                        filter.IsAscendingOrder = true;
                }
                var pendingTransactions = transaction.GetDepositQueue(depositPageIndex, out depositTotalPages, filter);
                foreach (var pendingTransaction in pendingTransactions)
                {
                    if (pendingTransaction.DepositRequest != null)
                    {
                        Needles.MdlDepositView dpt = new Needles.MdlDepositView();
                        // The starting accounts come the other way round from checks: the queue
                        // supplies the debit account code and the request supplies the credit
                        // account.
                        dpt.DebitAccount = pendingTransaction.DebitAccountCode;
                        dpt.Payor = pendingTransaction.DepositRequest.Payor.FullName;
                        dpt.Party = pendingTransaction.DepositRequest.Party.Name.FullName;
                        dpt.Memo = pendingTransaction.DepositRequest != null ? pendingTransaction.DepositRequest.Memo : "";
                        // The request's credit account goes through Common.Truncate with a limit
                        // of 159 before display; a matching account link below replaces it.
                        dpt.CreditAccount = Common.Truncate(pendingTransaction.DepositRequest.CreditAccount, 159);
                        dpt.Amount = pendingTransaction.DepositRequest.Amount;
                        // Deposits also carry the check number, which check rows do not.
                        dpt.CheckNo = pendingTransaction.DepositRequest.CheckNumber;
                        dpt.CompanyId = pendingTransaction.CompanyId;
                        dpt.Id = pendingTransaction.Id;
                        dpt.DepositPayload = pendingTransaction;
                        dpt.RequestDate = pendingTransaction.DepositRequest.RequestedDate;
                        if (pendingTransaction.StaffPerson != null)
                        {
                            dpt.StaffCode = pendingTransaction.StaffPerson.ContainsKey("StaffCode") ? Convert.ToString(pendingTransaction.StaffPerson["StaffCode"]) : "";
                        }
                        if (pendingTransaction.DepositRequest.CaseNumber!=null)
                        {
                            dpt.CaseNumber = pendingTransaction.DepositRequest.CaseNumber;
                        }
                        if (pendingTransaction.DepositRequest.ValueItem != null)
                        {
                            string ValCaseData = pendingTransaction.DepositRequest.ValueItem.ContainsKey("Case") ? Convert.ToString(pendingTransaction.DepositRequest.ValueItem["Case"]) : "";
                            // As in FillChecks, the Case entry is JSON text whose Id gives CaseId;
                            // a missing key yields empty text and the null check handles an empty
                            // parse.
                            var objCase = Newtonsoft.Json.JsonConvert.DeserializeObject<IDictionary<string, string>>(ValCaseData);
                            if (objCase != null)
                            {
                                dpt.CaseId = objCase.ContainsKey("Id")? Convert.ToString(objCase["Id"]) : "";
                            }
                        }
                        if (pendingTransaction.DepositRequest.ValueCode != null)
                        {
                            dpt.ValueCode = pendingTransaction.DepositRequest.ValueCode.ContainsKey("Title") ? Convert.ToString(pendingTransaction.DepositRequest.ValueCode["Title"]) : "";
                            if (Common.Settings.AccountLinks != null)
                            {
                                // The first account link whose ValueCode matches the title sets
                                // both accounts. When no link matches, the truncated request
                                // credit account and the queue debit account stay.
                                var objAcc = Common.Settings.AccountLinks.Where(st => st.ValueCode == dpt.ValueCode).FirstOrDefault();
                                if (objAcc != null)
                                {
                                    dpt.CreditAccount = objAcc.CreditAccount;
                                    dpt.DebitAccount = objAcc.DebitAccount;
                                }
                            }
                        }
                        lstDeposit.Add(dpt);
                    }
                }
                grdDeposit.DataSource = lstDeposit;
                SetDepositNavigation();
                // The selected deposit total restarts at "0.00" because the new list has no
                // selection.
                lblDepositSelectedTotalAmount.Text = "Total Amount : $" + 0.ToString("###0.00");
                Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                Common.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Loads one page of queued names with no filter or sort, and maps each name that has
        /// NameBasicWithProvider into a row. The row's type, list id, phone, company and address
        /// are derived from the party and its external link.
        /// </summary>
        private void FillNames()
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                lstNames = new List<Needles.MdlNameView>();
                Needles.Names name = new Needles.Names();
                // nameTotalPages is set by the call for SetNameNavigation.
                var pendingNames = name.GetNameQueue(namePageIndex, out nameTotalPages);
                foreach (var pendingName in pendingNames)
                {
                    Needles.MdlNameView nameView = new Needles.MdlNameView();
                    if(pendingName.CaseBasic!=null)
                    {
                        // Names without a CaseBasic keep an unset CaseNumber; this also drives the
                        // Provider/Party choice below when no external link exists.
                        nameView.CaseNumber = pendingName.CaseBasic.CaseNumber.ToString();
                    }
                    if (pendingName.NameBasicWithProvider != null)
                    {
                        Needles.MdlParty party = pendingName.NameBasicWithProvider;
                        nameView.FullName = party.FullName;
                        nameView.Prefix = party.Prefix;
                        nameView.FirstName = party.FirstName;
                        nameView.MiddleName = party.MiddleName;
                        nameView.LastName = party.LastName;
                        // This formatted first phone is a fallback; when Phones is present it is
                        // replaced by Common.GetFirstNumber, which receives whether the party is a
                        // person.
                        nameView.Phone = party.FirstPhoneFormatNumber;
                        nameView.Email = party.FirstEmailAccount;
                                nameView.Id = pendingName.Id;
                                nameView.NamePayload = pendingName;
                                if (party.Phones != null)
                                {
                                    nameView.Phone = Common.GetFirstNumber(party.IsPerson,party.Phones);
                                }
                                // Without an external link, the type comes from case membership: a
                                // name with no case is a Provider and one tied to a case is a
                                // Party.
                                if(pendingName.NameExternalLink==null)
                                {
                                    
                                    if(pendingName.CaseBasic==null)
                                    {
                                        nameView.Type = "Provider";
                                    }
                                    else
                                    {
                                        nameView.Type = "Party";
                                    }
                                }
                                else
                                {
                                    // With a link, only a non-empty ExternalObjectId sets
                                    // anything. Customer links give Party, Vendor links give
                                    // Provider, and any other link type or an empty id leaves Type
                                    // unset.
                                    if (!string.IsNullOrEmpty(pendingName.NameExternalLink.ExternalObjectId))
                                    {
                                        if (pendingName.NameExternalLink.LinkType == (int)Needles.LinkType.Customer)
                                            nameView.Type = "Party";
                                        else if (pendingName.NameExternalLink.LinkType == (int)Needles.LinkType.Vendor)
                                            nameView.Type = "Provider";
                                        // The external id becomes QBListID only when the link
                                        // belongs to the company named in settings, so links to
                                        // other companies are not shown as this company's list id.
                                        if (pendingName.NameExternalLink.ExtProgramId == Common.Settings.QBCompanyName)
                                            nameView.QBListID = pendingName.NameExternalLink.ExternalObjectId;
                                    }
                                }
                                // Address choice: the default address, else the first of
                                // Addresses, else null. An empty Addresses list counts as none.
                                Needles.MdlAddress address = party.DefaultAddress != null ? party.DefaultAddress : ((party.Addresses != null && party.Addresses.Count() > 0) ? party.Addresses[0] : null);
                               // People show their address's Company (empty text when there is no
                               // address); other parties show their last-first full name as the
                               // company.
                               if (party.IsPerson)
                            {
                               nameView.CompanyName = address!=null ? Convert.ToString(address.Company) : "";
                            }
                            else
                            {
                                nameView.CompanyName = party.LastFirstFullName;
                            }
                            if (address != null)
                            {
                                // Each non-empty line is appended with a leading space. Starting
                                // from an empty Address, lines "A" and "B" give " A B", and with
                                // only Address2 set the result is " B".
                                nameView.Address += string.IsNullOrEmpty(address.Address1) ? "" : " " + address.Address1;
                                nameView.Address += string.IsNullOrEmpty(address.Address2) ? "" : " " + address.Address2;
                                nameView.City = address.City;
                                nameView.State = address.State;
                                nameView.ZipCode = address.Zipcode;
                            }
                            lstNames.Add(nameView);
                    }
                }
                grdName.DataSource = lstNames;
                SetNameNavigation();
                Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                Common.ExceptionHandler(ex);
            }
        }

        #endregion

        #region Other Events
        private void frmPendingTransaction_Load(object sender, EventArgs e)
        {
            try
            {

                // Missing settings end the application at once. Settings that exist but have not
                // finished setup send the user through the setup wizard first.
                if (Common.Settings != null)
                {
                    if (Common.Settings.QBSetupWizard)
                    {
                        // Paging starts on the first page. Totals start at 1 so navigation has a
                        // valid range before the first fetch reports real counts.
                        checkPageIndex = 0;
                        checkTotalPages = 1;
                        depositPageIndex = 0;
                        depositTotalPages = 1;
                        namePageIndex = 0;
                        nameTotalPages = 1;
                        lblFileName.Text = "Connected To : " + Common.Settings.QBCompanyName;
                        ToolTip toolTip = new ToolTip();
                        toolTip.Active = true;
                        toolTip.AutoPopDelay = 4000;
                        toolTip.InitialDelay = 600;
                        toolTip.IsBalloon = true;
                        // The balloon is shown against the form for the duration passed to Show.
                        toolTip.Show("Name should start with Capital letter", this, 30);
                        // Tick is always attached, but the timer runs only for a positive
                        // SyncTimeInterval. Zero or a negative value leaves automatic sync off.
                        // For example, 5 gives an interval of 300000 ms.
                        timer.Tick += timer_Tick;
                        if (Common.Settings.SyncTimeInterval > 0)
                        {
                            timer.Interval = 60000 * Common.Settings.SyncTimeInterval;
                            timer.Enabled = true;
                            timer.Start();
                        }
                        // The wait cursor and loading text cover the initial load that bgWorker
                        // starts here.
                        Cursor = Cursors.WaitCursor;
                        lblCheckTotal.Text = "Loading Checks..........";
                        bgWorker.RunWorkerAsync();

                    }
                    else
                    {
                        // The wizard is modal. Only an OK result continues into the normal start;
                        // the page fields then keep their default values.
                        frmSetupWizard frm = new frmSetupWizard();
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            lblFileName.Text = "Connected To : " + Common.Settings.QBCompanyName;
                            // This path attaches the tick handler, starts the timer and starts
                            // the initial bgWorker load, as a configured start does.
                            timer.Tick += timer_Tick;
                            if (Common.Settings.SyncTimeInterval > 0)
                            {
                                timer.Interval = 60000 * Common.Settings.SyncTimeInterval;
                                timer.Enabled = true;
                                timer.Start();
                            }
                            bgWorker.RunWorkerAsync();
                        }
                        else
                        {
                            // The tray icon is hidden before exiting so it does not stay in the
                            // notification area after the process ends.
                            notifyIcon1.Visible = false;
                            if (System.Windows.Forms.Application.MessageLoop)
                            {
                                // WinForms app
                                System.Windows.Forms.Application.Exit();
                            }
                            else
                            {
                                // Console app
                                System.Environment.Exit(0);
                            }
                        }
                    }
                }
                else
                {
                    notifyIcon1.Visible = false;
                    if (System.Windows.Forms.Application.MessageLoop)
                    {
                        // WinForms app
                        System.Windows.Forms.Application.Exit();
                    }
                    else
                    {
                        // Console app
                        System.Environment.Exit(0);
                    }
                    // Returning here skips the label update below, which needs Settings.
                    return;
                }

                // Runs after either settings branch and reads the company name again, which picks
                // up a name the wizard may have just saved.
                lblFileName.Text = "Connected To : " + Common.Settings.QBCompanyName;

            }
            catch (Exception ex)
            {
                Common.ExceptionHandler(ex);
                
            }
        }

        /// <summary>
        /// Starts one timed sync run per tick at most. A tick that arrives while a run is active is
        /// dropped rather than queued.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                //Sync thread is not started or already completed.
                if (!bgWorkerTimer.IsBusy)
                {
                    // Auto sync needs an authenticated Needles API user and StopAutoSync left off;
                    // when either check fails, the tick does nothing and the next tick checks
                    // again.
                    if (Common.NeedleApiUser.IsAuthenticated && !Common.StopAutoSync)
                    {
                        //Start the asynchronous operation.
                        bgWorkerTimer.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged instead of shown, and the timer stops, so no further ticks
                // fire from this timer unless it is started again.
                Cursor = Cursors.Default;
                Common.ApplicationLog(ex.Message, ex.StackTrace, "System Error");
                timer.Stop();
            }
        }

        /// <summary>
        /// Any exception from PostSelected is logged and reported as a cancelled run through e.Cancel.
        /// </summary>
        private void bgWorkerQBPost_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on a worker thread, so row updates reach the UI through ReportProgress and
                // the ProgressChanged handler below rather than by touching controls here.
                this.PostSelected(e);                
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                Common.Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs on the thread that owns the worker, so it may change the bound view rows.
        /// ProgressPercentage is used as a row index, not a percentage, and UserState carries the
        /// message text.
        /// </summary>
        private void bgWorkerQBPost_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                
                // For example, a report of 3 with "Posted" on the checks tab adds "Posted" and a
                // newline to lstChecks[3].PostResponse, after any earlier text.
                int RowIndex = e.ProgressPercentage;
                // selectedTabIndex is read when each report arrives, so the row is looked up in
                // the list of the tab shown at that moment. An index past the end of that list
                // throws and goes to ExceptionHandler.
                if (this.selectedTabIndex == 0)
                {
                    Needles.MdlCheckView chk = lstChecks[RowIndex];
                    chk.PostResponse = chk.PostResponse + (string)e.UserState + Environment.NewLine;
                }
                
                if (this.selectedTabIndex == 1)
                {
                    Needles.MdlDepositView dpt = lstDeposit[RowIndex];
                    dpt.PostResponse = dpt.PostResponse + (string)e.UserState + Environment.NewLine;
                }
                else if (this.selectedTabIndex == 2)
                {
                    Needles.MdlNameView name = lstNames[RowIndex];
                    name.PostResponse = name.PostResponse + (string)e.UserState + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                Common.ExceptionHandler(ex);
            }
        }
        #endregion
    }
}
