/*
 * Calls the QuickBooks classes directly against the company file, feeding them names and requests
 * read from the web-service queues through Names and Transactions. It then checks the records left
 * in the company file and in the web-service data. The Arrange helpers fetch one queued entry by
 * id, run code under a decimal-comma culture, and find a company record by ListID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json.Linq;
using QBNeedles.Needles;
using QBNeedles.QuickBooks;
using Xunit;

namespace QBNeedles.Tests
{
    /// <summary>
    /// The QuickBooks classes against the company-file stand-in, with the names and requests of the web-service
    /// stand-in's seed data, and the pulls from the company file back to the web service.
    /// </summary>
    public class QuickBooksTests : StandIns
    {
        /// <summary>
        /// ListIDs of the seeded Chen vendor and Smith customer that tests look up or expect.
        /// </summary>
        private const string ChenVendor = "80000001-1700000001";
        private const string SmithCustomer = "80000002-1700000002";
        /// <summary>
        /// One minute ago in sortable "s" format, so records changed in a test count as changed
        /// since the last run.
        /// </summary>
        private readonly string lastRun = DateTime.Now.AddMinutes(-1).ToString("s");
        private readonly QBVendors vendors = new QBVendors();

        #region Vendors

        [Fact]
        public void NameInUseGetsTheRetryNames()
        {
            MdlParty smith = QueuedName("n2");

            // Each add finds the name taken and appends " (1002)" once more, giving two Smith
            // vendors.
            vendors.QBAddUpdateVendor(smith, "", Worker, 0);
            vendors.QBAddUpdateVendor(smith, "", Worker, 0);

            Assert.Equal(new[] { "Smith, Robert (1002)", "Smith, Robert (1002) (1002)" },
                Company("Vendor").Select(v => (string)v.Element("Name")).Where(n => n.StartsWith("Smith")));
        }

        [Fact]
        public void APayeeWhoseLinkIsRefusedStaysInTheNameQueue()
        {
            MdlTransactionNames wright = QueuedCheck("cq6").CheckRequest.Payee;
            // Removing n9 from Names makes the web service refuse the link after QuickBooks has
            // added the vendor.
            EditApi(d => d["Names"].Single(n => (string)n["Id"] == "n9").Remove());

            // Status 0 with the vendor created shows that the refusal leaves n9 queued instead of
            // failing the add.
            Assert.Equal(0, vendors.QBAddUpdateVendor(wright, Worker, 0).StatusCode);
            Assert.NotNull(CompanyRecord("Vendor", "Wright, Thomas J"));
            Assert.Contains(ApiList("NameQueue"), q => (string)q["NameId"] == "n9");
        }

        #endregion

        #region Checks and deposits

        [Fact]
        public void ACheckPostedAgainByItsTxnIdIsModifiedWithAPointAmountThoughAnAccountIsMissing()
        {
            MdlCheckPayload check = QueuedCheck("cq1");
            var lines = new List<MdlQBExpenseLines> { new MdlQBExpenseLines { ExpenseAccount = "Case Costs", Amount = 350, Party = check.CheckRequest.Party.Name, CaseNumber = "1001" } };
            QBChecks checks = new QBChecks();
            // Under de-DE, 350 would be written 350,00, so the asserted 350.00 proves the amount
            // is written with a point.
            InCommaCulture(() =>
            {
                MdlValueExternalLink added = checks.QBAddUpdateCheck(check, lines, "", Worker, 0);
                // The second call passes the first TxnID and a new expense account, so it must
                // modify the check, not add one.
                lines[0].ExpenseAccount = "Court Reporters";
                Assert.Equal(added.ExternalObjectId, checks.QBAddUpdateCheck(check, lines, added.ExternalObjectId, Worker, 0).ExternalObjectId);
            });

            XElement posted = Company("Check").Single();
            Assert.Equal("Court Reporters|350.00", posted.XPathSelectElement("ExpenseLineRet/AccountRef/FullName").Value + "|" + (string)posted.Element("Amount"));
        }

        [Fact]
        public void ADepositPostedAgainByItsTxnIdIsModifiedWithAPointAmountThoughAnAccountIsMissing()
        {
            MdlDepositPayload deposit = new Transactions().GetDepositQueue("", Worker).Single(d => d.Id == "dq2");
            QBDeposits deposits = new QBDeposits();
            InCommaCulture(() =>
            {
                MdlValueExternalLink added = deposits.QBAddUpdateDeposit(deposit, "", Worker, 0);
                deposit.DepositRequest.CreditAccount = "Costs Recovered";
                // Posting again with the TxnID modifies the deposit, so the company file still
                // holds a single deposit.
                Assert.Equal(added.ExternalObjectId, deposits.QBAddUpdateDeposit(deposit, added.ExternalObjectId, Worker, 0).ExternalObjectId);
            });

            XElement posted = Company("Deposit").Single();
            Assert.Equal("Costs Recovered|300.00", posted.XPathSelectElement("DepositLineRet/AccountRef/FullName").Value + "|" + (string)posted.Element("DepositTotal"));
        }

        #endregion

        #region Customers

        [Fact]
        public void LinkedCustomerGetsTheJobWhateverItsName()
        {
            // Renaming the linked customer shows the job is found through the link, not by name.
            EditCompany(d => Record(d, "Customer", SmithCustomer).SetElementValue("Name", "Smith, Bob"));

            QBAPIResponse job = new QBCustomers().QBAddUpdateCustomer(QueuedCheck("cq2").CheckRequest.Party.Name, "1002", Worker, 0);

            Assert.Equal("Smith, Bob:1002", job.FullName);
            // Two customers: the renamed parent and the new job 1002 under it.
            Assert.Equal(2, Company("Customer").Count);
        }

        [Fact]
        public void GetQBNameIdFindsCustomerJobAndVendor()
        {
            EditCompany(d => d.Root.Element("Customers").Add(new XElement("CustomerRet", new XElement("Name", "1002"), new XElement("ParentRef", new XElement("FullName", "Smith, Robert")))));
            MdlTransactionNames smith = QueuedCheck("cq2").CheckRequest.Party.Name;
            QBEntity entity = new QBEntity();

            // With no job the customer's ListID comes back; with job "1002" the job's full name,
            // parent:job.
            Assert.Equal(SmithCustomer, entity.GetQBNameId(smith, "Customer", "", Worker, 0).ListID);
            Assert.Equal("Smith, Robert:1002", entity.GetQBNameId(smith, "Customer", "1002", Worker, 0).FullName);
            Assert.Equal(ChenVendor, entity.GetQBNameId(QueuedCheck("cq3").CheckRequest.Payee, "Vendor", "", Worker, 0).ListID);
        }

        #endregion

        #region Back from QuickBooks

        [Fact]
        public void ChangedCustomerUpdatesTheLinkedName()
        {
            EditCompany(d =>
            {
                XElement smith = Record(d, "Customer", SmithCustomer);
                smith.SetElementValue("LastName", "Smyth");
                smith.SetElementValue("Phone", "(217) 555-0199");
            });

            // One customer changed since lastRun, so one linked name is updated.
            Assert.Equal(1, new QBCustomers().CustomerQuery(lastRun));

            JObject name = ApiRecord("Names", "n2");
            Assert.Equal("Smyth", (string)name["LastName"]);
            // The phone is stored as digits only, titled Home.
            Assert.Contains(name["Phones"], p => (string)p["Number"] == "2175550199" && (string)p["Title"] == "Home");
        }

        #endregion

        #region Arrange

        private MdlParty QueuedName(string nameId)
        {
            return new Names().GetNameQueue("Demo Law Firm", Worker).First(q => q.NameBasicWithProvider.Id == nameId).NameBasicWithProvider;
        }

        private MdlCheckPayload QueuedCheck(string id)
        {
            return new Transactions().GetCheckQueue("", Worker).Single(c => c.Id == id);
        }

        /// <summary> Runs act as on a machine whose culture writes a decimal comma. </summary>
        private static void InCommaCulture(Action act)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                act();
            }
            finally
            {
                // The culture is restored even if act throws, so later tests run in the original
                // culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        private static XElement Record(XDocument company, string kind, string id)
        {
            // Single throws unless exactly one record of that kind has the ListID.
            return company.Descendants(kind + "Ret").Single(r => (string)r.Element("ListID") == id);
        }

        #endregion
    }
}
