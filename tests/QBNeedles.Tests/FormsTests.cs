/*
 * UI tests that drive the application's Windows Forms through helpers inherited from UiTests. They
 * set fields, click buttons or call handlers by name, then check grid rows, labels, list views,
 * shown messages, saved settings and the API and company-file records the forms change. Several
 * tests first change that data with EditApi or EditCompany so that a search or post has something
 * specific to find. Each dialog answer is set up with Answer or AnswerMessage before the action
 * that opens the dialog. Forms a test opens itself are kept in disposables and disposed in Dispose
 * before the base cleanup.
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
    public class FormsTests : UiTests
    {
        [Fact]
        public void TheNamesTabPagesThroughTheQueueWithTypeAndListId()
        {
            // With a page size of 3 and five queued names, the first page holds rows 1 to 3 and
            // the second holds rows 4 and 5.
            Common.Settings.PageSize = 3;
            OpenMain();
            // Tab index 2 is the one whose lstNames grid is read below.
            Field<TabControl>(Main, "tbMain").SelectedIndex = 2;
            // An empty third part means the name has no list id yet; only one of the three rows on
            // this page already carries one.
            Assert.Equal(new[] { "Doe, Jane A|Party|", "Acme Court Reporting LLC|Provider|", "Chen, Emily R|Provider|80000001-1700000001" },
                Rows<MdlNameView>("lstNames").Select(n => n.FullName + "|" + n.Type + "|" + n.QBListID));
            Assert.Equal("Showing record No. 1 to 3", Label("lblNamesTotal"));

            Click(Main, "btnNameNext");
            var names = Rows<MdlNameView>("lstNames");
            // The last page has two rows, so btnNameNext must be disabled, since a further page
            // would be empty.
            Assert.Equal(new[] { "Smith, Robert|Party|80000002-1700000002", "Wright, Thomas J|Provider|" }, names.Select(n => n.FullName + "|" + n.Type + "|" + n.QBListID));
            Assert.Equal("Wright Investigations| 19 Court Square|Springfield", string.Join("|", names[1].CompanyName, names[1].Address, names[1].City));
            Assert.Equal("Showing record No. 4 to 5", Label("lblNamesTotal"));
            Assert.False(Field<Button>(Main, "btnNameNext").Enabled);
        }

        [Fact]
        public void PostingNamesAddsVendorsAndCustomersAndUpdatesLinkedOnes()
        {
            // These edits change the cities of the two names that already have list ids, so the
            // post must carry the new cities onto the existing vendor and customer records rather
            // than add new ones.
            EditApi(d =>
            {
                d["Names"][3]["Addresses"][0]["City"] = "Evanston";
                d["Names"][1]["Addresses"][0]["City"] = "Peoria";
            });
            OpenMain();
            Field<TabControl>(Main, "tbMain").SelectedIndex = 2;
            // Selecting every row makes the post cover all five names, which the confirmation text
            // echoes as the count.
            Rows<MdlNameView>("lstNames").ForEach(n => n.IsSelected = true);
            string question = null;
            AnswerMessage(DialogResult.OK);
            // The Post callback keeps the confirmation form's lblMessage text; the OK queued just
            // above answers a shown message.
            Post(f => question = Field<Label>(f, "lblMessage").Text);

            Assert.Equal("Post 5 name(s) to QuickBooks?", question);
            Assert.Equal("5 record(s) successfully posted.", Messages.Single());
            Assert.Equal("Evanston", Of(CompanyRecord("Vendor", "Chen, Emily R"), "VendorAddress/City"));
            Assert.Equal("Peoria", Of(CompanyRecord("Customer", "Smith, Robert"), "BillAddress/City"));
            Assert.NotNull(CompanyRecord("Customer", "Doe, Jane A"));
            // Skip(2) drops the two links that existed before the post, leaving only those it
            // created: one each for the three names that had no list id.
            var links = ApiList("NameLinks").Skip(2).ToDictionary(l => (string)l["NameId"]);
            Assert.Equal(new[] { "n1", "n3", "n9" }, links.Keys.OrderBy(k => k));
            // In these assertions LinkType 1 goes with a customer's ListID and LinkType 2 with a
            // vendor's.
            Assert.Equal("1|" + Of(CompanyRecord("Customer", "Doe, Jane A"), "ListID"), links["n1"]["LinkType"] + "|" + links["n1"]["ExternalObjectId"]);
            Assert.Equal("2|" + Of(CompanyRecord("Vendor", "Acme Court Reporting LLC"), "ListID"), links["n3"]["LinkType"] + "|" + links["n3"]["ExternalObjectId"]);
            Assert.Equal("2|" + Of(CompanyRecord("Vendor", "Wright, Thomas J"), "ListID"), links["n9"]["LinkType"] + "|" + links["n9"]["ExternalObjectId"]);
            // A successful post empties both the API's NameQueue and the grid.
            Assert.Empty(ApiList("NameQueue"));
            Assert.Empty(Rows<MdlNameView>("lstNames"));
        }

        [Fact]
        public void NameLinkingFindsNamesByNameAndByCaseWithTheirLinks()
        {
            frmNameLinking form = OpenNameLinking();
            // Search-by index 0 matches on the name and index 1 on the case number.
            Search(form, 0, "Chen");
            Assert.Equal(new[] { "Chen, Emily R|Vendor|80000001-1700000001" }, Listed(form, "lvNames"));

            Search(form, 1, "1002");
            Assert.Equal(new[] { "Smith, Robert|Customer|80000002-1700000002" }, Listed(form, "lvNames"));

            // After the case numbers are changed, the case search must find the name through the
            // new value; the empty type and id columns show that name has no link.
            EditApi(d => { d["Cases"][1]["CaseNumber"] = "BC #1002"; d["Cases"][2]["CaseNumber"] = "BC #1003"; });
            Search(form, 1, "BC #1003");
            Assert.Equal(new[] { "Garcia, Maria||" }, Listed(form, "lvNames"));
        }

        [Fact]
        public void NameLinkingLinksUpdatesAndUnlinksAName()
        {
            // The added vendor has only a Name, so the test reads its ListID back from the company
            // record below instead of fixing it.
            EditCompany(c => c.Root.Element("Vendors").Add(new XElement("VendorRet", new XElement("Name", "Acme Reporting"))));
            frmNameLinking form = OpenNameLinking();
            Search(form, 0, "Acme");
            Field<TextBox>(form, "txtQBSearch").Text = "Acme";
            Click(form, "btnQBSearch");
            string vendorId = Of(CompanyRecord("Vendor", "Acme Reporting"), "ListID");
            Assert.Equal(new[] { "Acme Reporting|" + vendorId }, Listed(form, "lvQBRecords"));
            Pick(form, "lvNames", 0);
            Pick(form, "lvQBRecords", 0);
            Click(form, "btnLink");
            var link = ApiList("NameLinks").Last();
            // The new link is stored on the API with all seven fields shown.
            Assert.Equal("n3|2|" + vendorId + "|1|Demo Law Firm|1|0", Of(link, "NameId", "LinkType", "ExternalObjectId", "ExtProgramType", "ExtProgramId", "SyncOption", "SyncStatus"));
            Assert.Equal(new[] { "Acme Court Reporting LLC|Vendor|" + vendorId }, Listed(form, "lvNames"));

            // Type index 1 lists customers, so relinking the same name stores LinkType 1 and the
            // customer's ListID.
            Field<ComboBox>(form, "cboQBType").SelectedIndex = 1;
            Field<TextBox>(form, "txtQBSearch").Text = "Smith";
            Click(form, "btnQBSearch");
            Pick(form, "lvNames", 0);
            Pick(form, "lvQBRecords", 0);
            Click(form, "btnLink");
            // The existing link, looked up by its Id, is changed in place, so the count stays at
            // three: the two earlier links plus this one.
            Assert.Equal("1|80000002-1700000002", Of(ApiRecord("NameLinks", (string)link["Id"]), "LinkType", "ExternalObjectId"));
            Assert.Equal(3, ApiList("NameLinks").Count);

            Pick(form, "lvNames", 0);
            Click(form, "btnUnlink");
            // Unlinking deletes the link record, leaving only the two earlier ones, and the name's
            // row loses its type and id columns.
            Assert.Equal(new[] { "l1", "l2" }, ApiList("NameLinks").Select(l => (string)l["Id"]));
            Assert.Equal(new[] { "Acme Court Reporting LLC||" }, Listed(form, "lvNames"));
        }

        [Fact]
        public void SavedSettingsRestartTheTimerWithTheNewInterval()
        {
            Main = new frmPendingTransaction();
            Answer<frmSettings>(f =>
            {
                // An interval of 5 becomes a timer interval of 5 × 60 × 1000 = 300000 ms.
                Field<NumericUpDown>(f, "nudSyncTimeInterval").Value = 5;
                Field<CheckBox>(f, "chkAutoSyncChecks").Checked = true;
                Field<CheckBox>(f, "chkCombinePayee").Checked = true;
                Field<NumericUpDown>(f, "nudPageSize").Value = 10;
                Click(f, "btnSave");
            });
            // The callback is already set up, so it can fill and save the settings dialog this
            // handler opens.
            Press("tsBtnSettings_Click");
            Timer timer = Field<Timer>(Main, "timer");
            Assert.True(timer.Enabled);
            Assert.Equal(300000, timer.Interval);
            var saved = SavedSettings();
            Assert.Equal("5|True|True|10", Of(saved, "SyncTimeInterval", "AutuSyncChecks", "QBTransactionCombinePayee", "PageSize"));

            Answer<frmSettings>(f =>
            {
                // Saving an interval of 0 must stop the timer while still saving the value.
                Field<NumericUpDown>(f, "nudSyncTimeInterval").Value = 0;
                Click(f, "btnSave");
            });
            Press("tsBtnSettings_Click");
            Assert.False(timer.Enabled);
            Assert.Equal("0", Of(SavedSettings(), "SyncTimeInterval"));
        }

        [Fact]
        public void LogOutShowsTheSignInWindowAndSigningInShowsTheMainWindowAgain()
        {
            OpenMain();
            // Starting at true means the check below fails unless the sign-in callback ran and saw
            // the main form hidden.
            bool shownWhileSigningIn = true;
            Answer<frmSettings>(f => Click(f, "btnLogOut"));
            Answer<frmLogin>(f =>
            {
                shownWhileSigningIn = Main.Visible;
                Field<TextBox>(f, "txtUserName").Text = "demo";
                Field<TextBox>(f, "txtPassword").Text = "wrong";
                Field<TextBox>(f, "txtCompanyId").Text = "7";
                Click(f, "btnSignIn");
                Field<TextBox>(f, "txtPassword").Text = "demo123";
                Click(f, "btnSignIn");
            });
            AnswerMessage(DialogResult.OK);
            // Resetting the user here means the authenticated state checked below can only come
            // from the sign-in this handler leads to.
            Common.NeedleApiUser = new MdlLogin();
            Press("tsBtnSettings_Click");

            Assert.False(shownWhileSigningIn);
            Assert.Equal(new[] { "User and/or password are incorrect" }, Messages);
            Assert.True(Main.Visible);
            Assert.True(Common.NeedleApiUser.IsAuthenticated);
            Assert.Equal("7", Of(SavedSettings(), "NEOSCompanyId"));
        }

        [Fact]
        public void TheSignInWindowKeepsARefusedUserAndOpensTheMainWindowForTheSeedUser()
        {
            // A fresh MdlLogin ensures no earlier sign-in counts.
            Common.NeedleApiUser = new MdlLogin();
            frmLogin login = new frmLogin();
            disposables.Add(login);
            login.Show();
            Field<TextBox>(login, "txtUserName").Text = "demo";
            Field<TextBox>(login, "txtPassword").Text = "wrong";
            // The OK is queued before the click so the refusal message can be answered and
            // recorded.
            AnswerMessage(DialogResult.OK);
            Click(login, "btnSignIn");
            Assert.Equal(new[] { "User and/or password are incorrect" }, Messages);
            Assert.True(login.Visible);
            Assert.Empty(Application.OpenForms.OfType<frmPendingTransaction>());

            Field<TextBox>(login, "txtPassword").Text = "demo123";
            Click(login, "btnSignIn");
            Main = Application.OpenForms.OfType<frmPendingTransaction>().Single();
            // Pump keeps processing until the label shows the loaded range of six checks, so the
            // remaining assertions see the finished load.
            Pump(() => Label("lblCheckTotal") == "Showing record No. : 1 to 6");
            Assert.False(login.Visible);
            Assert.True(Main.Visible);
            Assert.Equal("1001", Common.NeedleApiUser.UserId);
            Assert.Equal(6, Rows<MdlCheckView>("lstChecks").Count);
        }

        [Fact]
        public void OnFirstRunTheSetupWizardSavesTheCompanyFileAndTheChecksLoad()
        {
            // The settings come from MdlSettings.Load before the main form is built.
            Common.Settings = MdlSettings.Load();
            Main = new frmPendingTransaction();
            Answer<frmSetupWizard>(f =>
            {
                Field<TextBox>(f, "txtFile").Text = CompanyFile;
                Click(f, "btnFinish");
            });
            // The main form is shown through RunWorker with the bgWorker field, so the checks have
            // loaded before the assertions run.
            RunWorker("bgWorker", Main.Show);

            Assert.Equal(CompanyFile + "|Demo Law Firm|True", Of(SavedSettings(), "QuickBooksFile", "QBCompanyName", "QBSetupWizard"));
            Assert.Equal("Connected To : Demo Law Firm", Label("lblFileName"));
            // The grid must be bound to the very list instance held in lstChecks, not to a copy.
            Assert.Same(Rows<MdlCheckView>("lstChecks"), Field<DevExpress.XtraGrid.GridControl>(Main, "grdChecks").DataSource);
            Assert.Equal(6, Rows<MdlCheckView>("lstChecks").Count);
        }

        /// <summary>
        /// Shows a new name-linking form and adds it to disposables so Dispose releases it.
        /// </summary>
        private frmNameLinking OpenNameLinking()
        {
            frmNameLinking form = new frmNameLinking();
            form.Show();
            disposables.Add(form);
            return form;
        }

        /// <summary>
        /// Holds forms a test created itself, so that they are released when the test ends.
        /// </summary>
        private readonly List<Form> disposables = new List<Form>();

        /// <summary>
        /// The tracked forms are disposed first, then the base class cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            disposables.ForEach(f => f.Dispose());
            base.Dispose();
        }

        /// <summary>
        /// Picks the search mode by combo index, enters the text and runs the name search.
        /// </summary>
        private static void Search(frmNameLinking form, int searchBy, string text)
        {
            Field<ComboBox>(form, "cboSearchBy").SelectedIndex = searchBy;
            Field<TextBox>(form, "txtNameSearch").Text = text;
            Click(form, "btnNameSearch");
        }

        /// <summary>
        /// Marks one item as selected without clearing any other selection.
        /// </summary>
        private static void Pick(Form form, string list, int index)
        {
            Field<ListView>(form, list).Items[index].Selected = true;
        }

        /// <summary>
        /// Joins every subitem's text with "|", so empty columns stay visible, as in "Name||" for a
        /// name with no link.
        /// </summary>
        private static IEnumerable<string> Listed(Form form, string list)
        {
            return Field<ListView>(form, list).Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
        }
    }
}
