/*
 * Drives the main form, a frmPendingTransaction, through its controls and private handlers, and
 * checks both what it shows and what reaches the web-service data and the QuickBooks company file.
 * Each test sets settings or data first, because the first page of checks and deposits is loaded
 * when the form opens. It then acts through clicks, cell clicks and key events. Answers to dialogs
 * are registered with AnswerMessage or Answer before the action that raises them. The seed data
 * gives six queued checks, cq1 to cq6, and three queued deposits, dq1 to dq3; posting and syncing
 * take entries off these queues and add value links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using QBNeedles.Needles;
using Xunit;

namespace QBNeedles.Tests
{
    /// <summary>
    /// Row indexes given to ClickCell follow the list's current order, so in the default order
    /// index 0 is cq1 (Acme, 350.00), 1 is cq2 (Acme, 275.50), 2 is cq3 (Chen, 1500.00), 3 is cq4
    /// (Sangamon County, 402.00) and 4 is cq5 (Metro Medical Center).
    /// </summary>
    public class MainWindowTests : UiTests
    {
        [Fact]
        public void FirstLoadExportsTheAccountsAndShowsTheFirstPageOfChecks()
        {
            // Clearing the party of the second check request must leave that row's Party null
            // rather than failing the load, as the assert on rows[1] shows.
            EditApi(d => d["CheckRequests"][1]["PartyNameId"] = null);
            OpenMain();

            // Single also proves that opening the form sends exactly one accounts export.
            var export = ApiList("Accounts").Single();
            Assert.Equal("Demo Law Firm", (string)export["CompanyId"]);
            Assert.Equal("1001", (string)export["StaffPerson"]);
            // The codes are sorted before comparing, so the order in which the export lists them
            // is not part of the test.
            Assert.Equal(new[] { "Case Costs", "Checking", "Legal Fee Income" }, export["AccountCodes"].Select(a => (string)a).OrderBy(a => a));
            var rows = Rows<MdlCheckView>("lstChecks");
            // The grid must be bound to the very list the form keeps in lstChecks, not to a copy.
            Assert.Same(rows, Field<DevExpress.XtraGrid.GridControl>(Main, "grdChecks").DataSource);
            Assert.Equal(new[] { "cq1", "cq2", "cq3", "cq4", "cq5", "cq6" }, rows.Select(r => r.Id));
            Assert.Equal("Showing record No. : 1 to 6", Label("lblCheckTotal"));
            Assert.Equal("Connected To : Demo Law Firm", Label("lblFileName"));
            Assert.Null(rows[1].Party);
            MdlCheckView first = rows[0];
            // The first row carries payee, party, case number and id, payment id, staff and value
            // code, both accounts, amount and memo, all taken from cq1 and its request.
            Assert.Equal(new object[] { "Acme Court Reporting LLC", "Doe, Jane A", "1001", "c1", "vp1", "JS", "COURTREP", "Checking", "Case Costs", 350.0, "Deposition transcript" },
                new object[] { first.Payee, first.Party, first.CaseNumber, first.CaseId, first.ValuePaymentId, first.StaffCode, first.ValueCode, first.CreditAccount, first.DebitAccount, first.Amount, first.Memo });
        }

        [Fact]
        public void SearchFiltersAndSortsTheChecks()
        {
            OpenMain();
            // The staff filter "JS" keeps cq1, cq3 and cq5.
            Field<TextBox>(Main, "txtChkStaffName").Text = "JS";
            Field<ComboBox>(Main, "cmbChkSortBy").SelectedItem = "Amount";
            // Sort order index 1 puts the larger amount first, so cq3 (1500.00) comes before cq1
            // (350.00).
            Field<ComboBox>(Main, "cmbChkSortOrder").SelectedIndex = 1;
            Click(Main, "btnChkSearch");

            Assert.Equal(new[] { "cq3", "cq1", "cq5" }, Rows<MdlCheckView>("lstChecks").Select(r => r.Id));
            Assert.Equal("Showing record No. : 1 to 3", Label("lblCheckTotal"));
        }

        [Fact]
        public void DepositTabFiltersOnEnterAndTotalsTheTickedRows()
        {
            OpenMain();
            // Selecting the second tab is what loads the deposit list.
            Field<TabControl>(Main, "tbMain").SelectedIndex = 1;
            Assert.Equal(new[] { "dq1", "dq2", "dq3" }, Rows<MdlDepositView>("lstDeposit").Select(r => r.Id));

            Field<TextBox>(Main, "txtDptPayee").Text = "Liberty";
            Field<ComboBox>(Main, "cmbDptSortBy").SelectedItem = "RequestDate";
            Field<ComboBox>(Main, "cmbDptSortOrder").SelectedIndex = 1;
            // The filter runs on the Enter key, so the handler is called directly with an Enter
            // KeyEventArgs instead of pressing Search.
            Call(Main, "txtDptFilter_KeyDown", Field<TextBox>(Main, "txtDptPayee"), new KeyEventArgs(Keys.Enter));
            var rows = Rows<MdlDepositView>("lstDeposit");
            Assert.Equal(new[] { "dq3", "dq1" }, rows.Select(r => r.Id));
            Assert.Equal(new[] { "Liberty Insurance Company", "5530", "Checking", "Legal Fee Income" }, new[] { rows[0].Payor, rows[0].CheckNo, rows[0].DebitAccount, rows[0].CreditAccount });

            // Ticking dq3 and dq1 gives 32500.00; with dq1 at 25000.00, dq3 is 7500.00.
            ClickCell("grdDeposit", 0, "IsSelected");
            ClickCell("grdDeposit", 1, "IsSelected");
            Assert.Equal("Total Amount : $32500.00", Label("lblDepositSelectedTotalAmount"));
        }

        [Fact]
        public void PrevAndNextPageThroughTheChecks()
        {
            // The page size must be set before OpenMain, because the first page is read when the
            // form opens.
            Common.Settings.PageSize = 4;
            OpenMain();
            // With 6 checks and 4 per page, page one shows 1 to 4 and page two shows 5 to 6, so
            // Prev is off on the first page and Next on the last.
            Assert.Equal("Showing record No. 1 to 4", Label("lblCheckTotal"));
            Assert.False(Field<Button>(Main, "btnCheckPrev").Enabled);

            Click(Main, "btnCheckNext");
            Assert.Equal(new[] { "cq5", "cq6" }, Rows<MdlCheckView>("lstChecks").Select(r => r.Id));
            Assert.Equal("Showing record No. 5 to 6", Label("lblCheckTotal"));
            Assert.False(Field<Button>(Main, "btnCheckNext").Enabled);

            Click(Main, "btnCheckPrev");
            Assert.Equal("cq1", Rows<MdlCheckView>("lstChecks")[0].Id);
            Assert.Equal("Showing record No. 1 to 4", Label("lblCheckTotal"));
        }

        [Fact]
        public void AnAccountLinkReplacesBothAccountsShown()
        {
            // Links are keyed by value code; COURTREP matches cq1 and cq2, and SETTLE matches the
            // first deposit.
            Common.Settings.AccountLinks.Add(new MdlAccount { ValueCode = "COURTREP", CreditAccount = "Trust Account", DebitAccount = "Court Reporters" });
            Common.Settings.AccountLinks.Add(new MdlAccount { ValueCode = "SETTLE", CreditAccount = "Settlements", DebitAccount = "Trust Account" });
            OpenMain();
            var checks = Rows<MdlCheckView>("lstChecks");
            // Each link replaces both accounts of a matching row, while cq3, with no link, keeps
            // Checking and Case Costs:Expert Fees.
            Assert.Equal(new[] { "Trust Account", "Court Reporters", "Trust Account", "Court Reporters", "Checking", "Case Costs:Expert Fees" },
                checks.Take(3).SelectMany(r => new[] { r.CreditAccount, r.DebitAccount }));

            Field<TabControl>(Main, "tbMain").SelectedIndex = 1;
            var deposits = Rows<MdlDepositView>("lstDeposit");
            // Only the first deposit gets the SETTLE accounts; the second keeps Reimbursed Costs
            // and Checking.
            Assert.Equal(new[] { "Settlements", "Trust Account", "Reimbursed Costs", "Checking" }, deposits.Take(2).SelectMany(r => new[] { r.CreditAccount, r.DebitAccount }));
        }

        [Fact]
        public void TickingChecksShowsTheirTotal()
        {
            OpenMain();
            // Ticking rows 0 and 1 adds 350.00 and 275.50 to give 625.50; unticking row 0 leaves
            // 275.50.
            ClickCell("grdChecks", 0, "IsSelected");
            ClickCell("grdChecks", 1, "IsSelected");
            Assert.Equal("Total Amount : $625.50", Label("lblCheckSelectedTotalAmount"));

            ClickCell("grdChecks", 0, "IsSelected");
            Assert.Equal("Total Amount : $275.50", Label("lblCheckSelectedTotalAmount"));
            // The ticks are also written to the rows' IsSelected values, not only shown in the
            // grid.
            Assert.Equal(new[] { false, true }, Rows<MdlCheckView>("lstChecks").Take(2).Select(r => r.IsSelected));
        }

        [Fact]
        public void TheTrashCellTakesTheCheckOffTheQueue()
        {
            OpenMain();
            // The Yes answer is queued before the click because the confirmation shows while the
            // cell click is handled.
            AnswerMessage(DialogResult.Yes);
            ClickCell("grdChecks", 1, "Delete");

            Assert.Equal("Do you want to delete selected record?", Messages.Single());
            var payment = ApiRecord("Payments", "vp2");
            // Deleting zeroes the payment and marks it DELETED and IsDeleted, then drops cq2 from
            // the queue and reloads the list with the five left.
            Assert.Equal(new object[] { 0.0, "DELETED", true }, new object[] { (double)payment["Amount"], (string)payment["CheckNumber"], (bool)payment["IsDeleted"] });
            Assert.DoesNotContain(ApiList("CheckQueue"), q => (string)q["Id"] == "cq2");
            Assert.Equal(new[] { "cq1", "cq3", "cq4", "cq5", "cq6" }, Rows<MdlCheckView>("lstChecks").Select(r => r.Id));
            Assert.Equal("Showing record No. : 1 to 5", Label("lblCheckTotal"));
        }

        [Fact]
        public void PostingSendsOneCheckPerRowAndReportsBackToTheWebService()
        {
            OpenMain();
            // Rows 0 and 3 are cq1 (350.00) and cq4 (402.00), so the question reports 2 checks
            // totalling 752.00.
            ClickCell("grdChecks", 0, "IsSelected");
            ClickCell("grdChecks", 3, "IsSelected");
            string question = null;
            AnswerMessage(DialogResult.OK);
            // The callback reads the question on the post form before the post goes ahead.
            Post(f => question = Field<Label>(f, "lblMessage").Text);

            Assert.Equal("Post 2 check(s) totalling $752.00 to QuickBooks?", question);
            Assert.Equal("2 record(s) successfully posted.", Messages.Single());
            var checks = Company("Check");
            // Each check holds payee, amount, bank account, expense account and customer:job, the
            // job being the case number.
            Assert.Equal(new[] { "Acme Court Reporting LLC|350.00|Checking|Case Costs|Doe, Jane A:1001", "Sangamon County Clerk of Court|402.00|Checking|Filing Fees|Garcia, Maria:1003" },
                checks.Select(c => Of(c, "PayeeEntityRef/FullName", "Amount", "AccountRef/FullName", "ExpenseLineRet/AccountRef/FullName", "ExpenseLineRet/CustomerRef/FullName")));
            // Filing Fees was not in the company file, so posting created it as an Expense
            // account.
            Assert.Equal("Expense", Of(CompanyRecord("Account", "Filing Fees"), "AccountType"));
            // Each posted payment gets a value link to its check's TxnID with link type 3 and the
            // company as program id.
            Assert.Equal(new[] { "vp1|" + Of(checks[0], "TxnID") + "|3|Demo Law Firm", "vp4|" + Of(checks[1], "TxnID") + "|3|Demo Law Firm" },
                ApiList("ValueLinks").Select(l => l["ValuePayment"] + "|" + l["ExternalObjectId"] + "|" + l["LinkType"] + "|" + l["ExtProgramId"]));
            Assert.Equal(new[] { "cq2", "cq3", "cq5", "cq6" }, ApiList("CheckQueue").Select(q => (string)q["Id"]));
            // The request records the company it was posted to and the accounts used.
            Assert.Equal("Demo Law Firm|Checking|Filing Fees", Of(ApiRecord("CheckRequests", "cr4"), "PostedCompanyId", "CreditAccount", "DebitAccount"));
            Assert.Equal(new[] { "cq2", "cq3", "cq5", "cq6" }, Rows<MdlCheckView>("lstChecks").Select(r => r.Id));
            // After a post the total label reads "Total Records : 4" rather than the record range.
            Assert.Equal("Total Records : 4", Label("lblCheckTotal"));
        }

        [Fact]
        public void CombinedPayeePostsOneCheckPerPayeeWithALinePerRow()
        {
            // With QBTransactionCombinePayee on, rows sharing a payee become one check with one
            // expense line per row.
            Common.Settings.QBTransactionCombinePayee = true;
            OpenMain();
            ClickCell("grdChecks", 0, "IsSelected");
            ClickCell("grdChecks", 1, "IsSelected");
            ClickCell("grdChecks", 2, "IsSelected");
            AnswerMessage(DialogResult.OK);
            Post();

            var checks = Company("Check");
            // Acme's two rows give one check of 350.00 + 275.50 = 625.50 with two lines; Chen's
            // single row gives 1500.00.
            Assert.Equal(new[] { "Acme Court Reporting LLC|625.50|350.00,275.50", "Chen, Emily R|1500.00|1500.00" },
                checks.Select(c => Of(c, "PayeeEntityRef/FullName", "Amount") + "|" + string.Join(",", c.Elements("ExpenseLineRet").Select(l => (string)l.Element("Amount")))));
            var links = ApiList("ValueLinks").ToDictionary(l => (string)l["ValuePayment"], l => (string)l["ExternalObjectId"]);
            Assert.Equal(new[] { "vp1", "vp2", "vp3" }, links.Keys.OrderBy(k => k));
            // vp1 and vp2 both link to the one Acme check.
            Assert.Equal(new[] { Of(checks[0], "TxnID"), Of(checks[0], "TxnID"), Of(checks[1], "TxnID") }, new[] { links["vp1"], links["vp2"], links["vp3"] });
            Assert.Equal(new[] { "cq4", "cq5", "cq6" }, ApiList("CheckQueue").Select(q => (string)q["Id"]));
            Assert.Equal(new[] { "cq4", "cq5", "cq6" }, Rows<MdlCheckView>("lstChecks").Select(r => r.Id));
        }

        [Fact]
        public void OverrideAccountsAndOrderApplyToThePostOnly()
        {
            OpenMain();
            // Rows 3 and 4 are cq4 (Sangamon County) and cq5 (Metro Medical Center).
            ClickCell("grdChecks", 3, "IsSelected");
            ClickCell("grdChecks", 4, "IsSelected");
            AnswerMessage(DialogResult.OK);
            Post(f =>
            {
                Field<CheckBox>(f, "chkOverrideAccount").Checked = true;
                Field<TextBox>(f, "txtCreditAccount").Text = "Trust Account";
                Field<TextBox>(f, "txtDebitAccount").Text = "Case Costs";
                // Ordering by Payee posts Metro before Sangamon, the reverse of their order in the
                // list.
                Field<ComboBox>(f, "cboOrderBy").SelectedItem = "Payee";
            });

            Assert.Equal(new[] { "Metro Medical Center|Trust Account|Case Costs", "Sangamon County Clerk of Court|Trust Account|Case Costs" },
                Company("Check").Select(c => Of(c, "PayeeEntityRef/FullName", "AccountRef/FullName", "ExpenseLineRet/AccountRef/FullName")));
            // The override credit account was missing, so it was created as a Bank account.
            Assert.Equal("Bank", Of(CompanyRecord("Account", "Trust Account"), "AccountType"));
            // The override replaced cq4's Filing Fees, so that account was never created.
            Assert.Null(CompanyRecord("Account", "Filing Fees"));
            // The override accounts are written back to the request even though none is kept as an
            // account link.
            Assert.Equal("Trust Account|Case Costs", Of(ApiRecord("CheckRequests", "cr4"), "CreditAccount", "DebitAccount"));
            Assert.Empty(SavedSettings()["AccountLinks"]);
        }

        [Fact]
        public void ARowQuickBooksRefusesStaysWithItsResponse()
        {
            // An account name QuickBooks has no record of makes it refuse cq2 while cq1 still
            // posts.
            EditApi(d => d["CheckQueue"][1]["CreditAccountCode"] = "Client Trust Account - Settlements");
            OpenMain();
            ClickCell("grdChecks", 0, "IsSelected");
            ClickCell("grdChecks", 1, "IsSelected");
            AnswerMessage(DialogResult.OK);
            Post();

            Assert.Equal("1 record(s) successfully posted.", Messages.Single());
            MdlCheckView refused = Rows<MdlCheckView>("lstChecks")[0];
            // The refused row stays in the list, now first, holding QuickBooks' error text in
            // PostResponse.
            Assert.Equal("cq2", refused.Id);
            Assert.Contains("There is an invalid reference to QuickBooks Account \"Client Trust Account - Settlements\"", refused.PostResponse);
            Assert.Equal("Acme Court Reporting LLC", Of(Company("Check").Single(), "PayeeEntityRef/FullName"));
            // Only the posted payment is linked, and cq2 stays queued for a later post.
            Assert.Equal(new[] { "vp1" }, ApiList("ValueLinks").Select(l => (string)l["ValuePayment"]));
            Assert.Contains(ApiList("CheckQueue"), q => (string)q["Id"] == "cq2");
        }

        [Fact]
        public void PostingDepositsCreatesTheMissingPaymentMethodAndAccount()
        {
            OpenMain();
            Field<TabControl>(Main, "tbMain").SelectedIndex = 1;
            // Rows 0 and 1 are dq1 and dq2, totalling 25000.00 + 300.00 = 25,300.00.
            ClickCell("grdDeposit", 0, "IsSelected");
            ClickCell("grdDeposit", 1, "IsSelected");
            string question = null;
            AnswerMessage(DialogResult.OK);
            Post(f => question = Field<Label>(f, "lblMessage").Text);

            Assert.Equal("Post 2 deposit(s) totalling $25,300.00 to QuickBooks?", question);
            Assert.Equal("2 record(s) successfully posted.", Messages.Single());
            var deposits = Company("Deposit");
            // Deposits post in value-code order: REIMB before SETTLE.
            Assert.Equal(new[] { "Checking|300.00|Reimbursed Costs|Check", "Checking|25000.00|Legal Fee Income|Check" },
                deposits.Select(d => Of(d, "DepositToAccountRef/FullName", "DepositTotal", "DepositLineRet/AccountRef/FullName", "DepositLineRet/PaymentMethodRef/FullName")));
            // The Check payment method was missing, so posting created it.
            Assert.NotNull(CompanyRecord("PaymentMethod", "Check"));
            // The links follow the post order, so vp12 (REIMB) comes before vp11 (SETTLE).
            Assert.Equal(new[] { "vp12|" + Of(deposits[0], "TxnID"), "vp11|" + Of(deposits[1], "TxnID") }, ApiList("ValueLinks").Select(l => l["ValuePayment"] + "|" + l["ExternalObjectId"]));
            Assert.Equal(new[] { "dq3" }, ApiList("DepositQueue").Select(q => (string)q["Id"]));
            Assert.Equal("Demo Law Firm", Of(ApiRecord("DepositRequests", "dr2"), "PostedCompanyId"));
            Assert.Equal(new[] { "dq3" }, Rows<MdlDepositView>("lstDeposit").Select(r => r.Id));
        }

        [Fact]
        public void ABankAccountChosenForTheValueCodeIsKeptByTheNextPost()
        {
            // A second Bank account gives the credit-account lookup two entries.
            EditCompany(c => c.Root.Element("Accounts").Add(new XElement("AccountRet", new XElement("Name", "Trust Account"), new XElement("AccountType", "Bank"))));
            OpenMain();
            List<string> listed = null;
            // The lookup and the follow-up Yes are both answered before the cell click that opens
            // them.
            Answer<frmQBEntityLookup>(f => { listed = Choose(f, "Trust Account"); });
            // Answering Yes keeps the chosen account for the value code COURTREP, as the saved
            // AccountLinks show.
            AnswerMessage(DialogResult.Yes);
            ClickCell("grdChecks", 0, "CreditAccount");
            // The credit lookup lists Checking and Trust Account only, leaving out Case Costs and
            // Legal Fee Income.
            Assert.Equal(new[] { "Checking", "Trust Account" }, listed);
            Assert.Equal("Trust Account", Rows<MdlCheckView>("lstChecks")[0].CreditAccount);

            ClickCell("grdChecks", 0, "IsSelected");
            AnswerMessage(DialogResult.OK);
            Post();
            Assert.Equal("Trust Account", Of(Company("Check").Single(), "AccountRef/FullName"));
            // The saved link keeps the new credit account and the row's existing debit account
            // Case Costs.
            Assert.Equal("COURTREP|Trust Account|Case Costs", Of((Newtonsoft.Json.Linq.JObject)SavedSettings()["AccountLinks"].Single(), "ValueCode", "CreditAccount", "DebitAccount"));
        }

        [Fact]
        public void AnAccountChosenForOneRowOnlyIsNotKept()
        {
            OpenMain();
            List<string> listed = null;
            Answer<frmQBEntityLookup>(f => { listed = Choose(f, "Case Costs"); });
            // Answering No applies the account to this row only.
            AnswerMessage(DialogResult.No);
            ClickCell("grdChecks", 3, "DebitAccount");
            // The debit lookup lists every account in the company file, not only bank accounts.
            Assert.Equal(new[] { "Case Costs", "Checking", "Legal Fee Income" }, listed);

            ClickCell("grdChecks", 3, "IsSelected");
            AnswerMessage(DialogResult.OK);
            Post();
            Assert.Equal("Case Costs", Of(Company("Check").Single(), "ExpenseLineRet/AccountRef/FullName"));
            Assert.Empty(SavedSettings()["AccountLinks"]);
        }

        [Fact]
        public void APayeeQuickBooksKnowsByNameIsAddedAnewWhenTheUserSaysSo()
        {
            // A vendor with Acme's name already exists but is not linked, so posting asks which
            // one to use.
            EditCompany(c => c.Root.Element("Vendors").Add(new XElement("VendorRet", new XElement("Name", "Acme Court Reporting LLC"))));
            OpenMain();
            ClickCell("grdChecks", 0, "IsSelected");
            string question = null;
            Answer<frmQBNameConfirmation>(f =>
            {
                question = Field<Label>(f, "lblMessage").Text;
                // Ticking create-new makes posting add a second vendor instead of reusing the one
                // of the same name.
                Field<CheckBox>(f, "chkCreateNewRecord").Checked = true;
                Click(f, "btnOK");
            });
            AnswerMessage(DialogResult.OK);
            Post();

            Assert.Equal("A vendor named \"Acme Court Reporting LLC\" already exists in QuickBooks. Use it, or create a new record?", question);
            var acme = Company("Vendor").Where(v => Of(v, "FullName").StartsWith("Acme")).ToList();
            Assert.Equal(2, acme.Count);
            // The check's payee is the second Acme vendor, the one just added.
            Assert.Equal(Of(acme[1], "ListID"), Of(Company("Check").Single(), "PayeeEntityRef/ListID"));
        }

        [Fact]
        public void TheSyncButtonPostsQueuedNamesChecksAndDeposits()
        {
            // The spelling AutuSyncChecks is the setting's real name; all three flags are needed
            // for one sync to post names, checks and deposits.
            Common.Settings.AutoSyncNames = Common.Settings.AutuSyncChecks = Common.Settings.AutoSyncDeposit = true;
            SyncNow();

            Assert.Empty(ApiList("NameQueue"));
            // Subset is used, so other name links may also exist.
            Assert.Subset(new HashSet<string>(ApiList("NameLinks").Select(l => l["NameId"] + "|" + l["LinkType"])), new HashSet<string> { "n1|1", "n3|2", "n9|2" });
            Assert.NotNull(CompanyRecord("Vendor", "Wright, Thomas J"));
            // Every queued check and deposit is posted, 6 and 3.
            Assert.Equal(6, Company("Check").Count);
            Assert.Equal(3, Company("Deposit").Count);
            Assert.Empty(ApiList("CheckQueue"));
            Assert.Empty(ApiList("DepositQueue"));
            // Ordinal order puts "vp11" before "vp2".
            Assert.Equal(new[] { "vp1", "vp11", "vp12", "vp13", "vp2", "vp3", "vp4", "vp5", "vp6" }, ApiList("ValueLinks").Select(l => (string)l["ValuePayment"]).OrderBy(p => p, StringComparer.Ordinal));
            Assert.Equal(4, Common.NeedleNamePrefixes.Count);
            // The sync saves its time as LastNameSync, so it must fall within the last two
            // minutes.
            Assert.InRange((DateTime)SavedSettings()["LastNameSync"], DateTime.Now.AddMinutes(-2), DateTime.Now);
        }

        [Fact]
        public void TheSyncButtonBringsAVoidedCheckAndARenamedVendorBack()
        {
            Common.Settings.AutuSyncChecks = true;
            SyncNow();
            string txnId = (string)ApiList("ValueLinks").Single(l => (string)l["ValuePayment"] == "vp3")["ExternalObjectId"];
            EditCompany(c =>
            {
                XElement check = c.Descendants("CheckRet").Single(r => (string)r.Element("TxnID") == txnId);
                // Setting the check and its only line to 0.00 is what the next sync reads back as
                // a void.
                check.Element("Amount").Value = check.Element("ExpenseLineRet").Element("Amount").Value = "0.00";
                XElement vendor = c.Descendants("VendorRet").Single(r => (string)r.Element("Name") == "Chen, Emily R");
                vendor.Element("Name").Value = "Chen-Park, Emily R";
                vendor.Element("LastName").Value = "Chen-Park";
            });
            // Check posting is turned off, yet the second sync still brings the void and the
            // rename back.
            Common.Settings.AutuSyncChecks = false;
            SyncNow();

            var voided = ApiRecord("Payments", "vp3");
            // The voided payment is zeroed and marked VOID and IsVoided, and vp1 is left alone.
            Assert.Equal(new object[] { 0.0, "VOID", true }, new object[] { (double)voided["Amount"], (string)voided["CheckNumber"], (bool)voided["IsVoided"] });
            Assert.False((bool)ApiRecord("Payments", "vp1")["IsVoided"]);
            Assert.Equal("Chen-Park", Of(ApiRecord("Names", "n4"), "LastName"));
        }

        [Fact]
        public void ACheckDeletedInQuickBooksReachesItsPaymentOnTheNextSync()
        {
            OpenMain();
            ClickCell("grdChecks", 1, "IsSelected");
            AnswerMessage(DialogResult.OK);
            Post();
            string txnId = (string)ApiList("ValueLinks").Single()["ExternalObjectId"];
            // Removing the check from the company file is what the sync reads as a deletion.
            EditCompany(c => c.Descendants("CheckRet").Single(r => (string)r.Element("TxnID") == txnId).Remove());
            SyncNow();

            var deleted = ApiRecord("Payments", "vp2");
            // The payment of the removed check is zeroed and marked DELETED and IsDeleted, while
            // vp1 is untouched.
            Assert.Equal(new object[] { 0.0, "DELETED", true }, new object[] { (double)deleted["Amount"], (string)deleted["CheckNumber"], (bool)deleted["IsDeleted"] });
            Assert.False((bool)ApiRecord("Payments", "vp1")["IsDeleted"]);
        }

        [Fact]
        public void SyncWithCombinedPayeeLinksEachPaymentToItsPayeesCheck()
        {
            Common.Settings.AutuSyncChecks = Common.Settings.QBTransactionCombinePayee = true;
            SyncNow();

            var acme = Company("Check").Single(c => Of(c, "PayeeEntityRef/FullName") == "Acme Court Reporting LLC");
            Assert.Equal(new[] { "350.00", "275.50" }, acme.Elements("ExpenseLineRet").Select(l => (string)l.Element("Amount")));
            // Six payments give five checks, since Acme's two share one check.
            Assert.Equal(5, Company("Check").Count);
            var links = ApiList("ValueLinks").ToDictionary(l => (string)l["ValuePayment"], l => (string)l["ExternalObjectId"]);
            Assert.Equal(new[] { "vp1", "vp2", "vp3", "vp4", "vp5", "vp6" }, links.Keys.OrderBy(k => k));
            Assert.Equal(new[] { Of(acme, "TxnID"), Of(acme, "TxnID") }, new[] { links["vp1"], links["vp2"] });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SyncLeavesEntriesMissingTheirRequestAnAccountOrAPaymentQueued(bool combinePayee)
        {
            EditApi(d =>
            {
                // Each edit blocks one entry: cq1 gets no credit account, cq6's request loses its
                // payment, and cq4's request is removed.
                d["CheckQueue"][0]["CreditAccountCode"] = "";
                d["CheckRequests"][5]["PaymentId"] = null;
                d["CheckRequests"][3].Remove();
            });
            Common.Settings.AutuSyncChecks = true;
            Common.Settings.QBTransactionCombinePayee = combinePayee;
            SyncNow();

            // The three blocked entries stay queued in both modes while the other three post.
            Assert.Equal(new[] { "cq1", "cq4", "cq6" }, ApiList("CheckQueue").Select(q => (string)q["Id"]));
            Assert.Equal(new[] { "vp2", "vp3", "vp5" }, ApiList("ValueLinks").Select(l => (string)l["ValuePayment"]).OrderBy(p => p));
            // With cq1 held back, Acme's check carries only cq2's 275.50, even when payees are
            // combined.
            Assert.Equal("Checking|275.50", Of(Company("Check").Single(c => Of(c, "PayeeEntityRef/FullName") == "Acme Court Reporting LLC"), "AccountRef/FullName", "Amount"));
            // cq6 is Wright's check, so no check for Wright may appear.
            Assert.DoesNotContain(Company("Check"), c => Of(c, "PayeeEntityRef/FullName") == "Wright, Thomas J");
        }

        [Fact]
        public void SyncUnlinksAVendorMadeInactive()
        {
            // The company file holds one vendor, so Single finds the one to make inactive.
            EditCompany(c => c.Descendants("VendorRet").Single().Element("IsActive").Value = "false");
            SyncNow();

            // The inactive vendor's name link is removed, leaving only l2.
            Assert.Equal(new[] { "l2" }, ApiList("NameLinks").Select(l => (string)l["Id"]));
        }

        /// <summary> Presses Sync now (btnSyncNow) and waits for the sync to end. </summary>
        private void SyncNow()
        {
            // Sync tests may never call OpenMain, so a form is created here when none exists.
            Main = Main ?? new frmPendingTransaction();
            // The handler runs on the timer worker, and RunWorker waits for it to finish.
            RunWorker("bgWorkerTimer", () => Press("btnSyncNow_Click"));
        }

        /// <summary> Picks an account in the lookup as a user does; returns the accounts it listed. </summary>
        private static List<string> Choose(frmQBEntityLookup lookup, string account)
        {
            ListView list = Field<ListView>(lookup, "lvRecords");
            // First throws if the lookup does not list the account.
            list.Items.Cast<ListViewItem>().First(i => i.Text == account).Selected = true;
            // The names are read before OK so the caller gets every account the lookup offered.
            List<string> listed = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
            Click(lookup, "btnOK");
            return listed;
        }
    }
}
