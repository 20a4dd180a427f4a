using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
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
        private const string ChenVendor = "80000001-1700000001";
        private const string SmithCustomer = "80000002-1700000002";
        private readonly string lastRun = DateTime.Now.AddMinutes(-1).ToString("s");
        private readonly QBVendors vendors = new QBVendors();

        #region Vendors

        [Fact]
        public void VendorIsAddedThenUpdatedByListIdAndFoundByName()
        {
            MdlParty wright = QueuedName("n9");
            MdlNameExternalLink added = vendors.QBAddUpdateVendor(wright, "", Worker, 0);
            wright.Addresses[0].City = "Chatham";
            MdlNameExternalLink updated = vendors.QBAddUpdateVendor(wright, added.ExternalObjectId, Worker, 0);

            XElement vendor = Assert.Single(Company("Vendor"), v => (string)v.Element("Name") == "Wright, Thomas J");
            Assert.Equal(added.ExternalObjectId, (string)vendor.Element("ListID"));
            Assert.Equal(added.ExternalObjectId, updated.ExternalObjectId);
            Assert.Equal("n9", added.NameId);
            Assert.Equal((int)LinkType.Vendor, added.LinkType);
            Assert.Equal("Chatham", vendor.Element("VendorAddress").Element("City").Value);
            Assert.Equal("Wright Investigations", vendor.Element("CompanyName").Value);
            Assert.Equal(added.ExternalObjectId, vendors.GetVendorByName("Wright, Thomas J").QBRecordID);
        }

        [Fact]
        public void NameInUseGetsTheRetryNames()
        {
            MdlParty smith = QueuedName("n2");

            vendors.QBAddUpdateVendor(smith, "", Worker, 0);
            vendors.QBAddUpdateVendor(smith, "", Worker, 0);

            Assert.Equal(new[] { "Smith, Robert (1002)", "Smith, Robert (1002) (1002)" },
                Company("Vendor").Select(v => (string)v.Element("Name")).Where(n => n.StartsWith("Smith")));
        }

        #endregion

        #region Checks, deposits and customers

        [Fact]
        public void CheckWithMissingAccountsCreatesThemAndLands()
        {
            MdlCheckPayload check = QueuedCheck("cq4");
            check.CreditAccountCode = "Client Trust";

            MdlValueExternalLink link = new QBChecks().QBAddUpdateCheck(check, Lines(check), "", Worker, 0);

            Assert.Equal("vp4", link.ValuePayment);
            Assert.Equal("Bank", CompanyRecord("Account", "Client Trust").Element("AccountType").Value);
            Assert.Equal("Expense", CompanyRecord("Account", "Filing Fees").Element("AccountType").Value);
            XElement saved = Assert.Single(Company("Check"));
            Assert.Equal(link.ExternalObjectId, saved.Element("TxnID").Value);
            Assert.Equal("Client Trust", saved.Element("AccountRef").Element("FullName").Value);
            Assert.Equal("Sangamon County Clerk of Court", saved.Element("PayeeEntityRef").Element("FullName").Value);
            XElement line = Assert.Single(saved.Elements("ExpenseLineRet"));
            Assert.Equal("Filing Fees", line.Element("AccountRef").Element("FullName").Value);
            Assert.Equal("402.00", line.Element("Amount").Value);
            Assert.Equal("Garcia, Maria:1003", line.Element("CustomerRef").Element("FullName").Value);
            Assert.Contains(ApiList("NameLinks"), l => (string)l["NameId"] == "n5" && (int)l["LinkType"] == 2);
        }

        [Fact]
        public void CombinedCheckHasALinePerRequest()
        {
            MdlCheckPayload first = QueuedCheck("cq1");

            new QBChecks().QBAddUpdateCheck(first, Lines(first).Concat(Lines(QueuedCheck("cq2"))).ToList(), "", Worker, 0);

            XElement saved = Assert.Single(Company("Check"));
            Assert.Equal("625.50", saved.Element("Amount").Value);
            Assert.Equal("Deposition transcript", saved.Element("Memo").Value);
            Assert.Equal(new[] { "Doe, Jane A:1001", "Smith, Robert:1002" }, saved.Elements("ExpenseLineRet").Select(l => l.Element("CustomerRef").Element("FullName").Value));
        }

        [Fact]
        public void DepositWithoutTheCheckPaymentMethodCreatesItAndLands()
        {
            MdlValueExternalLink link = new QBDeposits().QBAddUpdateDeposit(QueuedDeposit("dq1"), "", Worker, 0);

            Assert.Equal("vp11", link.ValuePayment);
            Assert.Equal((int)LinkType.Deposit, link.LinkType);
            Assert.NotNull(CompanyRecord("PaymentMethod", "Check"));
            XElement saved = Assert.Single(Company("Deposit"));
            Assert.Equal(link.ExternalObjectId, saved.Element("TxnID").Value);
            XElement line = Assert.Single(saved.Elements("DepositLineRet"));
            Assert.Equal("Check", line.Element("PaymentMethodRef").Element("FullName").Value);
            Assert.Equal("Doe, Jane A:1001", line.Element("EntityRef").Element("FullName").Value);
            Assert.Equal("Legal Fee Income", line.Element("AccountRef").Element("FullName").Value);
            Assert.Equal("25000.00", line.Element("Amount").Value);
            Assert.Equal("5521", line.Element("CheckNumber").Value);
        }

        [Fact]
        public void DepositWithAMissingAccountCreatesItWithItsType()
        {
            new QBDeposits().QBAddUpdateDeposit(QueuedDeposit("dq2"), "", Worker, 0);

            Assert.Equal("Income", CompanyRecord("Account", "Reimbursed Costs").Element("AccountType").Value);
            Assert.Equal("Reimbursed Costs", Assert.Single(Company("DepositLine")).Element("AccountRef").Element("FullName").Value);
        }

        [Fact]
        public void PartyWithACaseBecomesCustomerAndJob()
        {
            QBAPIResponse job = new QBCustomers().QBAddUpdateCustomer(QueuedCheck("cq1").CheckRequest.Party.Name, "1001", Worker, 0);

            Assert.Equal("Doe, Jane A:1001", job.FullName);
            XElement saved = CompanyRecord("Customer", "Doe, Jane A:1001");
            Assert.Equal(job.QBRecordID, saved.Element("ListID").Value);
            Assert.Equal("Doe, Jane A", saved.Element("ParentRef").Element("FullName").Value);
            string customerId = CompanyRecord("Customer", "Doe, Jane A").Element("ListID").Value;
            Assert.Contains(ApiList("NameLinks"), l => (string)l["NameId"] == "n1" && (string)l["ExternalObjectId"] == customerId && (int)l["LinkType"] == 1);
            Assert.DoesNotContain(ApiList("NameQueue"), q => (string)q["NameId"] == "n1");
        }

        [Fact]
        public void LinkedCustomerGetsTheJobWhateverItsName()
        {
            EditCompany(d => Record(d, "Customer", SmithCustomer).SetElementValue("Name", "Smith, Bob"));

            QBAPIResponse job = new QBCustomers().QBAddUpdateCustomer(QueuedCheck("cq2").CheckRequest.Party.Name, "1002", Worker, 0);

            Assert.Equal("Smith, Bob:1002", job.FullName);
            Assert.Equal(2, Company("Customer").Count);
        }

        [Fact]
        public void GetQBNameIdFindsCustomerJobAndVendor()
        {
            EditCompany(d => d.Root.Element("Customers").Add(new XElement("CustomerRet", new XElement("Name", "1002"), new XElement("ParentRef", new XElement("FullName", "Smith, Robert")))));
            MdlTransactionNames smith = QueuedCheck("cq2").CheckRequest.Party.Name;
            QBEntity entity = new QBEntity();

            Assert.Equal(SmithCustomer, entity.GetQBNameId(smith, "Customer", "", Worker, 0).ListID);
            Assert.Equal("Smith, Robert:1002", entity.GetQBNameId(smith, "Customer", "1002", Worker, 0).FullName);
            Assert.Equal(ChenVendor, entity.GetQBNameId(QueuedCheck("cq3").CheckRequest.Payee, "Vendor", "", Worker, 0).ListID);
        }

        #endregion

        #region Back from QuickBooks

        [Fact]
        public void VoidedCheckReachesItsPayment()
        {
            PostedCheck("C1-1700000100", "vp1");
            EditCompany(d => Record(d, "Check", "C1-1700000100").SetElementValue("Amount", "0.00"));

            Assert.Equal(1, new QBChecks().QBCheckQuery(lastRun));

            JObject payment = ApiRecord("Payments", "vp1");
            Assert.Equal("VOID", (string)payment["CheckNumber"]);
            Assert.True((bool)payment["IsVoided"]);
            Assert.Equal(0m, (decimal)payment["Amount"]);
        }

        [Fact]
        public void DeletedCheckReachesItsPayment()
        {
            PostedCheck("C2-1700000200", "vp2");
            EditCompany(d => Record(d, "Check", "C2-1700000200").Remove());

            new QBChecks().GetDeletedChecks(lastRun);

            JObject payment = ApiRecord("Payments", "vp2");
            Assert.Equal("DELETED", (string)payment["CheckNumber"]);
            Assert.True((bool)payment["IsDeleted"]);
            Assert.DoesNotContain(ApiList("CheckQueue"), q => (string)q["Id"] == "cq2");
        }

        [Fact]
        public void RenamedVendorUpdatesTheLinkedName()
        {
            EditCompany(d =>
            {
                XElement chen = Record(d, "Vendor", ChenVendor);
                chen.SetElementValue("Name", "Chen, Emma R");
                chen.SetElementValue("FirstName", "Emma");
            });

            Assert.Equal(1, vendors.VendorQuery(lastRun));

            JObject name = ApiRecord("Names", "n4");
            Assert.Equal("Emma", (string)name["FirstName"]);
            Assert.Equal("Chen", (string)name["LastName"]);
        }

        [Fact]
        public void InactiveVendorIsUnlinked()
        {
            EditCompany(d => Record(d, "Vendor", ChenVendor).SetElementValue("IsActive", "false"));

            vendors.VendorQuery(lastRun);

            Assert.Equal(new[] { "l2" }, ApiList("NameLinks").Select(l => (string)l["Id"]));
        }

        [Fact]
        public void ChangedCustomerUpdatesTheLinkedName()
        {
            EditCompany(d =>
            {
                XElement smith = Record(d, "Customer", SmithCustomer);
                smith.SetElementValue("LastName", "Smyth");
                smith.SetElementValue("Phone", "(217) 555-0199");
            });

            Assert.Equal(1, new QBCustomers().CustomerQuery(lastRun));

            JObject name = ApiRecord("Names", "n2");
            Assert.Equal("Smyth", (string)name["LastName"]);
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

        private MdlDepositPayload QueuedDeposit(string id)
        {
            return new Transactions().GetDepositQueue("", Worker).Single(c => c.Id == id);
        }

        /// <summary> The expense line of a check request, as the main window builds it. </summary>
        private static List<MdlQBExpenseLines> Lines(MdlCheckPayload check)
        {
            MdlCheckRequest rq = check.CheckRequest;
            return new List<MdlQBExpenseLines> { new MdlQBExpenseLines { ExpenseAccount = rq.DebitAccount, Amount = rq.Amount, Memo = Convert.ToString(rq.ValueItem["Memo"]), Customer = rq.QBPartyFullName, Party = rq.Party.Name, CaseNumber = rq.CaseNumber } };
        }

        private static XElement Record(XDocument company, string kind, string id)
        {
            return company.Descendants(kind + "Ret").Single(r => (string)r.Element(kind == "Check" ? "TxnID" : "ListID") == id);
        }

        /// <summary>
        /// Changes the company file as a person would, then lets QuickBooks (the stand-in) read it.
        /// </summary>
        private void EditCompany(Action<XDocument> edit)
        {
            XDocument company = XDocument.Load(CompanyFile);
            edit(company);
            company.Save(CompanyFile);
            File.SetLastWriteTimeUtc(CompanyFile, File.GetLastWriteTimeUtc(CompanyFile).AddSeconds(2));
            QBConnection.ProcessRequest("<?xml version=\"1.0\"?><?qbxml version=\"13.0\"?><QBXML><QBXMLMsgsRq onError=\"stopOnError\"><CompanyQueryRq /></QBXMLMsgsRq></QBXML>");
        }

        /// <summary> A check of 350.00 in the company file, linked to the payment in the web service. </summary>
        private void PostedCheck(string txnId, string paymentId)
        {
            EditCompany(d => d.Root.Element("Checks").Add(new XElement("CheckRet", new XElement("TxnID", txnId), new XElement("TxnDate", "2024-03-04"),
                new XElement("AccountRef", new XElement("FullName", "Checking")), new XElement("Amount", "350.00"))));
            lock (Api.Data)
            {
                ((JArray)Api.Data["ValueLinks"]).Add(JObject.FromObject(new MdlValueExternalLink { LinkType = 3, ValuePayment = paymentId, ExternalObjectId = txnId, ExtProgramType = 1, ExtProgramId = "Demo Law Firm" }));
            }
        }

        #endregion
    }
}
