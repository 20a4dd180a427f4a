using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace QBNeedles
{
    partial class frmPendingTransaction
    {
        /// <summary>
        /// Creates the toolbar, the connection header, the Checks, Deposit and Names tabs, the Sync now bar,
        /// the tray icon with its Exit menu and the three workers, and wires every handler of the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.SuspendLayout();

            // tsMain
            this.tsBtnPost = new ToolStripButton("Post");
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.tsBtnRefresh = new ToolStripButton("Refresh");
            this.tsBtnLink = new ToolStripButton("Link names");
            this.toolStripSeparator6 = new ToolStripSeparator();
            this.tsBtnSettings = new ToolStripButton("Settings");
            this.tsbtnClose = new ToolStripButton("Close");
            this.tsBtnPost.Click += new System.EventHandler(this.tsBtnPost_Click);
            this.tsBtnRefresh.Click += new System.EventHandler(this.tsBtnRefresh_Click);
            this.tsBtnLink.Click += new System.EventHandler(this.tsBtnLink_Click);
            this.tsBtnSettings.Click += new System.EventHandler(this.tsBtnSettings_Click);
            this.tsbtnClose.Click += new System.EventHandler(this.tsbtnClose_Click);
            this.tsMain = new ToolStrip();
            this.tsMain.Items.AddRange(new ToolStripItem[] { this.tsBtnPost, this.toolStripSeparator2, this.tsBtnRefresh, this.tsBtnLink, this.toolStripSeparator6, this.tsBtnSettings, this.tsbtnClose });

            // panel1: the connected company
            this.panel1 = new Panel() { Dock = DockStyle.Top, Height = 30 };
            this.picIcon = new PictureBox() { Location = new Point(8, 7), Size = new Size(16, 16) };
            this.lblFileName = new Label() { AutoSize = true, Location = new Point(30, 8), Text = "Connected To : " };
            this.panel1.Controls.AddRange(new Control[] { this.picIcon, this.lblFileName });

            // panel2: sync now
            this.panel2 = new Panel() { Dock = DockStyle.Bottom, Height = 36 };
            this.label2 = new Label() { AutoSize = true, Location = new Point(8, 11), Text = "Sync names, checks and deposits with QuickBooks now:" };
            this.btnSyncNow = new Button() { Location = new Point(330, 6), Size = new Size(90, 25), Text = "Sync now" };
            this.btnSyncNow.Click += new System.EventHandler(this.btnSyncNow_Click);
            this.panel2.Controls.AddRange(new Control[] { this.label2, this.btnSyncNow });
            this.toolTip1 = new ToolTip(this.components);
            this.toolTip1.SetToolTip(this.btnSyncNow, "Posts the queues and reads QuickBooks changes back, as the timer does");

            // repository items of the grids
            this.chkSelectItemCheckEdit = new RepositoryItemCheckEdit();
            this.dptSelectItemCheckEdit = new RepositoryItemCheckEdit();
            this.btnChkCreditAcct = new RepositoryItemButtonEdit();
            this.btnChkDebitAcct = new RepositoryItemButtonEdit();
            this.btnDptCreditAcct = new RepositoryItemButtonEdit();
            this.btnDptDebitAcct = new RepositoryItemButtonEdit();
            this.btnChkDelete = new RepositoryItemButtonEdit();
            this.repositoryItemButtonEdit3 = new RepositoryItemButtonEdit();
            this.repositoryItemButtonEdit4 = new RepositoryItemButtonEdit();
            this.chkCaseHyperLink = new RepositoryItemHyperLinkEdit();
            this.DptCaseHyperLink = new RepositoryItemHyperLinkEdit();
            this.chkSelectItemCheckEdit.CheckedChanged += new System.EventHandler(this.chkSelectItemCheckEdit_CheckedChanged);
            this.dptSelectItemCheckEdit.CheckedChanged += new System.EventHandler(this.dptSelectItemCheckEdit_CheckedChanged);
            this.btnChkCreditAcct.ButtonClick += new ButtonPressedEventHandler(this.btnChkCreditAcct_ButtonClick);
            this.btnChkDebitAcct.ButtonClick += new ButtonPressedEventHandler(this.btnChkDebitAcct_ButtonClick);
            this.btnDptCreditAcct.ButtonClick += new ButtonPressedEventHandler(this.btnDptCreditAcct_ButtonClick);
            this.btnDptDebitAcct.ButtonClick += new ButtonPressedEventHandler(this.btnDptDebitAcct_ButtonClick);
            this.btnChkDelete.ButtonClick += new ButtonPressedEventHandler(this.btnChkDelete_ButtonClick);
            this.chkCaseHyperLink.Click += new System.EventHandler(this.chkCaseHyperLink_Click);
            this.DptCaseHyperLink.Click += new System.EventHandler(this.DptCaseHyperLink_Click);

            // Checks tab
            this.tbPgChecks = new TabPage();
            this.grdChecks = new GridControl();
            this.gridViewChecks = new GridView();
            this.gridViewChecks.Columns.AddRange(new GridColumn[] {
                Col(out this.gridColumn28, "IsSelected", "Select", 45, this.chkSelectItemCheckEdit),
                Col(out this.colChkCompany, "CompanyId", "Company", 80),
                Col(out this.colChkStaffCode, "StaffCode", "Staff", 60),
                Col(out this.colChkCaseNo, "CaseNumber", "Case No", 70, this.chkCaseHyperLink),
                Col(out this.colChkValueCode, "ValueCode", "Value Code", 90),
                Col(out this.colChkReqDate, "RequestDate", "Request Date", 90),
                Col(out this.colChkPayee, "Payee", "Payee", 140),
                Col(out this.colChkParty, "Party", "Party", 130),
                Col(out this.colChkCreditAcct, "CreditAccount", "Credit Account", 140, this.btnChkCreditAcct),
                Col(out this.colChkDebitAcct, "DebitAccount", "Debit Account", 140, this.btnChkDebitAcct),
                Col(out this.colChkAmount, "Amount", "Amount", 70),
                Col(out this.colChkMemo, "Memo", "Memo", 120),
                Col(out this.colChkPostResponse, "PostResponse", "Post Response", 220),
                Col(out this.colChkDelete, null, "Delete", 50, this.btnChkDelete) });
            this.gridViewChecks.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridViewChecks_SelectionChanged);
            Panel chkFilters = new Panel();
            KeyEventHandler chkKeyDown = new KeyEventHandler(this.txtChkFilter_KeyDown);
            AddFilter(chkFilters, this.label18 = new Label(), "Company", this.txtChkCompany = new TextBox(), 6, 8, chkKeyDown);
            AddFilter(chkFilters, this.label1 = new Label(), "Staff", this.txtChkStaffName = new TextBox(), 210, 8, chkKeyDown);
            AddFilter(chkFilters, this.label3 = new Label(), "Case No", this.txtChkCaseNo = new TextBox(), 414, 8, chkKeyDown);
            AddFilter(chkFilters, this.label4 = new Label(), "Value Code", this.txtChkValueCode = new TextBox(), 618, 8, chkKeyDown);
            AddFilter(chkFilters, this.label6 = new Label(), "Payee", this.txtChkPayee = new TextBox(), 822, 8, chkKeyDown);
            AddFilter(chkFilters, this.label5 = new Label(), "Party", this.txtChkParty = new TextBox(), 6, 36, chkKeyDown);
            AddFilter(chkFilters, this.label7 = new Label(), "Amount", this.txtChkAmount = new TextBox(), 210, 36, chkKeyDown);
            AddFilter(chkFilters, this.label8 = new Label(), "Memo", this.txtChkMemo = new TextBox(), 414, 36, chkKeyDown);
            AddSort(chkFilters, this.label9 = new Label(), this.cmbChkSortBy = new ComboBox(), this.cmbChkSortOrder = new ComboBox(), this.btnChkSearch = new Button(), "Payee");
            this.btnChkSearch.Click += new System.EventHandler(this.btnSearchChecks_Click);
            this.btnCheckPrev = new Button();
            this.btnCheckNext = new Button();
            this.lblCheckTotal = new Label();
            this.lblCheckSelectedTotalAmount = new Label();
            this.btnCheckPrev.Click += new System.EventHandler(this.btnCheckPrev_Click);
            this.btnCheckNext.Click += new System.EventHandler(this.btnCheckNext_Click);
            LayoutTab(this.tbPgChecks, "Checks", chkFilters, this.grdChecks, this.gridViewChecks, this.btnCheckPrev, this.btnCheckNext, this.lblCheckTotal, this.lblCheckSelectedTotalAmount);

            // Deposit tab
            this.tbPgDeposit = new TabPage();
            this.grdDeposit = new GridControl();
            this.gridViewDeposit = new GridView();
            this.gridViewDeposit.Columns.AddRange(new GridColumn[] {
                Col(out this.gridColumn29, "IsSelected", "Select", 45, this.dptSelectItemCheckEdit),
                Col(out this.gridColumn2, "CompanyId", "Company", 80),
                Col(out this.gridColumn23, "StaffCode", "Staff", 60),
                Col(out this.gridColumn3, "CaseNumber", "Case No", 70, this.DptCaseHyperLink),
                Col(out this.gridColumn4, "ValueCode", "Value Code", 90),
                Col(out this.gridColumn6, "Payor", "Payor", 140),
                Col(out this.gridColumn8, "Party", "Party", 130),
                Col(out this.gridColumn5, "CreditAccount", "Credit Account", 140, this.btnDptCreditAcct),
                Col(out this.gridColumn7, "DebitAccount", "Debit Account", 140, this.btnDptDebitAcct),
                Col(out this.gridColumn9, "Amount", "Amount", 70),
                Col(out this.gridColumn10, "Memo", "Memo", 120),
                Col(out this.gridColumn11, "PostResponse", "Post Response", 220) });
            this.gridViewDeposit.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridViewDeposit_SelectionChanged);
            Panel dptFilters = new Panel();
            KeyEventHandler dptKeyDown = new KeyEventHandler(this.txtDptFilter_KeyDown);
            AddFilter(dptFilters, this.label19 = new Label(), "Company", this.txtDptCompany = new TextBox(), 6, 8, dptKeyDown);
            AddFilter(dptFilters, this.label17 = new Label(), "Staff", this.txtDptStaffName = new TextBox(), 210, 8, dptKeyDown);
            AddFilter(dptFilters, this.label16 = new Label(), "Case No", this.txtDptCaseNo = new TextBox(), 414, 8, dptKeyDown);
            AddFilter(dptFilters, this.label15 = new Label(), "Value Code", this.txtDptValueCode = new TextBox(), 618, 8, dptKeyDown);
            AddFilter(dptFilters, this.label13 = new Label(), "Payor", this.txtDptPayee = new TextBox(), 822, 8, dptKeyDown);
            AddFilter(dptFilters, this.label14 = new Label(), "Party", this.txtDptParty = new TextBox(), 6, 36, dptKeyDown);
            AddFilter(dptFilters, this.label12 = new Label(), "Amount", this.txtDptAmount = new TextBox(), 210, 36, dptKeyDown);
            AddFilter(dptFilters, this.label11 = new Label(), "Memo", this.txtDptMemo = new TextBox(), 414, 36, dptKeyDown);
            AddSort(dptFilters, this.label10 = new Label(), this.cmbDptSortBy = new ComboBox(), this.cmbDptSortOrder = new ComboBox(), this.btnDepositSearch = new Button(), "Payor");
            this.btnDepositSearch.Click += new System.EventHandler(this.btnDepositSearch_Click);
            this.btnDepositPrev = new Button();
            this.btnDepositNext = new Button();
            this.lblDepositTotal = new Label();
            this.lblDepositSelectedTotalAmount = new Label();
            this.btnDepositPrev.Click += new System.EventHandler(this.btnDepositPrev_Click);
            this.btnDepositNext.Click += new System.EventHandler(this.btnDepositNext_Click);
            LayoutTab(this.tbPgDeposit, "Deposit", dptFilters, this.grdDeposit, this.gridViewDeposit, this.btnDepositPrev, this.btnDepositNext, this.lblDepositTotal, this.lblDepositSelectedTotalAmount);

            // Names tab
            this.tbPgNames = new TabPage();
            this.grdName = new GridControl();
            this.gridViewNames = new GridView();
            this.gridViewNames.Columns.AddRange(new GridColumn[] {
                Col(out this.gridColumn13, "IsSelected", "Select", 45, new RepositoryItemCheckEdit()),
                Col(out this.gridColumn14, "Type", "Type", 70),
                Col(out this.gridColumn15, "FullName", "Name", 160),
                Col(out this.gridColumn16, "CompanyName", "Company", 140),
                Col(out this.gridColumn17, "CaseNumber", "Case No", 70),
                Col(out this.gridColumn18, "Phone", "Phone", 100),
                Col(out this.gridColumn19, "Email", "Email", 140),
                Col(out this.gridColumn20, "Address", "Address", 160),
                Col(out this.gridColumn21, "City", "City", 90),
                Col(out this.gridColumn22, "State", "State", 50),
                Col(out this.gridColumn24, "ZipCode", "Zip", 60),
                Col(out this.gridColumn25, "QBListID", "QuickBooks List Id", 120),
                Col(out this.gridColumn26, "PostResponse", "Post Response", 220),
                Col(out this.gridColumn27, "Id", "Id", 60) });
            this.gridColumn27.Visible = false;
            this.btnNamePrev = new Button();
            this.btnNameNext = new Button();
            this.lblNamesTotal = new Label();
            this.btnNamePrev.Click += new System.EventHandler(this.btnNamePrev_Click);
            this.btnNameNext.Click += new System.EventHandler(this.btnNameNext_Click);
            LayoutTab(this.tbPgNames, "Names", null, this.grdName, this.gridViewNames, this.btnNamePrev, this.btnNameNext, this.lblNamesTotal, null);

            // tbMain
            this.tbMain = new TabControl() { Dock = DockStyle.Fill };
            this.tbMain.TabPages.AddRange(new TabPage[] { this.tbPgChecks, this.tbPgDeposit, this.tbPgNames });
            this.tbMain.SelectedIndexChanged += new System.EventHandler(this.tbMain_SelectedIndexChanged);

            // tray icon and its menu
            this.exitToolStripMenuItem = new ToolStripMenuItem("Exit");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.contextMenuStrip1.Items.Add(this.exitToolStripMenuItem);
            this.notifyIcon1 = new NotifyIcon(this.components);
            this.notifyIcon1.Icon = Properties.Resources.TrayIcon;
            this.notifyIcon1.Text = "QBNeedles";
            this.notifyIcon1.BalloonTipText = "QBNeedles keeps running here; double-click to open it.";
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.MouseDoubleClick += new MouseEventHandler(this.notifyIcon1_MouseDoubleClick);

            // workers
            this.bgWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            this.bgWorker.DoWork += new DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.ProgressChanged += new ProgressChangedEventHandler(this.bgWorker_ProgressChanged);
            this.bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            this.bgWorkerQBPost = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            this.bgWorkerQBPost.DoWork += new DoWorkEventHandler(this.bgWorkerQBPost_DoWork);
            this.bgWorkerQBPost.ProgressChanged += new ProgressChangedEventHandler(this.bgWorkerQBPost_ProgressChanged);
            this.bgWorkerQBPost.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgWorkerQBPost_RunWorkerCompleted);
            this.bgWorkerTimer = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            this.bgWorkerTimer.DoWork += new DoWorkEventHandler(this.bgWorkerTimer_DoWork);
            this.bgWorkerTimer.ProgressChanged += new ProgressChangedEventHandler(this.bgWorkerTimer_ProgressChanged);
            this.bgWorkerTimer.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgWorkerTimer_RunWorkerCompleted);

            // frmPendingTransaction: the fill control first, so the docked bars keep their place
            this.ClientSize = new Size(1200, 680);
            this.Controls.Add(this.tbMain);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tsMain);
            this.Icon = Properties.Resources.TrayIcon;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.frmPendingTransaction_Load);
            this.FormClosing += new FormClosingEventHandler(this.frmPendingTransaction_FormClosing);
            this.Resize += new System.EventHandler(this.frmPendingTransaction_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Creates a grid column bound to a row property, with an optional in-place editor.
        /// </summary>
        private static GridColumn Col(out GridColumn column, string fieldName, string caption, int width, RepositoryItem edit = null)
        {
            column = new GridColumn() { FieldName = fieldName, Caption = caption, Width = width, ColumnEdit = edit };
            return column;
        }

        /// <summary>
        /// Places a filter label and its text box, Enter in the box running the search.
        /// </summary>
        private static void AddFilter(Panel panel, Label label, string text, TextBox box, int x, int y, KeyEventHandler keyDown)
        {
            label.Text = text;
            label.Location = new Point(x, y + 3);
            label.Size = new Size(66, 20);
            box.Location = new Point(x + 66, y);
            box.Size = new Size(130, 20);
            box.KeyDown += keyDown;
            panel.Controls.Add(label);
            panel.Controls.Add(box);
        }

        /// <summary>
        /// Places the sort-by combo (the view's sortable fields), the order combo and the Search button.
        /// </summary>
        private static void AddSort(Panel panel, Label label, ComboBox sortBy, ComboBox sortOrder, Button search, string nameField)
        {
            label.Text = "Sort by";
            label.Location = new Point(618, 39);
            label.Size = new Size(66, 20);
            sortBy.DropDownStyle = ComboBoxStyle.DropDownList;
            sortBy.Items.AddRange(new object[] { "CompanyId", "StaffCode", "CaseNumber", "ValueCode", nameField, "Party", "Amount", "Memo", "RequestDate" });
            sortBy.Location = new Point(684, 36);
            sortBy.Size = new Size(130, 21);
            sortOrder.DropDownStyle = ComboBoxStyle.DropDownList;
            sortOrder.Items.AddRange(new object[] { "Ascending", "Descending" });
            sortOrder.SelectedIndex = 0;
            sortOrder.Location = new Point(822, 36);
            sortOrder.Size = new Size(100, 21);
            search.Text = "Search";
            search.Location = new Point(930, 34);
            search.Size = new Size(80, 25);
            panel.Controls.AddRange(new Control[] { label, sortBy, sortOrder, search });
        }

        /// <summary>
        /// Lays out a tab: filters (if any) on top, the grid filling the page, and a bottom bar with Prev,
        /// Next, the records label and the selected total (if any).
        /// </summary>
        private static void LayoutTab(TabPage page, string text, Panel filters, GridControl grid, GridView view, Button prev, Button next, Label total, Label selectedTotal)
        {
            Panel bottom = new Panel() { Dock = DockStyle.Bottom, Height = 34 };
            prev.Text = "< Prev";
            prev.Location = new Point(6, 5);
            prev.Size = new Size(75, 25);
            prev.Enabled = false;
            next.Text = "Next >";
            next.Location = new Point(86, 5);
            next.Size = new Size(75, 25);
            next.Enabled = false;
            total.AutoSize = true;
            total.Location = new Point(170, 10);
            bottom.Controls.AddRange(new Control[] { prev, next, total });
            if (selectedTotal != null)
            {
                selectedTotal.AutoSize = true;
                selectedTotal.Location = new Point(520, 10);
                selectedTotal.Text = "Total Amount : $0.00";
                bottom.Controls.Add(selectedTotal);
            }
            grid.Dock = DockStyle.Fill;
            grid.MainView = view;
            page.Text = text;
            page.Padding = new Padding(3);
            page.Controls.Add(grid);
            page.Controls.Add(bottom);
            if (filters != null)
            {
                filters.Dock = DockStyle.Top;
                filters.Height = 66;
                page.Controls.Add(filters);
            }
        }
    }
}
