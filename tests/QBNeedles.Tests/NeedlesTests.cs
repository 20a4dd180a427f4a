using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using QBNeedles.Needles;
using Xunit;

namespace QBNeedles.Tests
{
    /// <summary>
    /// The web-service calls of Names, Transactions and NeedleRestAPI against the stand-in's seed data.
    /// </summary>
    public class NeedlesTests : StandIns
    {
        private readonly Names names = new Names();

        #region Name queue and search

        [Fact]
        public void NameQueuePageHoldsPageSizeNamesWithTheirCase()
        {
            Common.Settings.PageSize = 2;
            int totalPages;
            List<MdlNameQueuePayload> page = names.GetNameQueue(1, out totalPages);

            Assert.Equal(3, totalPages);
            Assert.Equal(new[] { "q3", "q4" }, page.Select(q => q.Id));
            Assert.Equal("Chen", page[0].NameBasicWithProvider.LastName);
            Assert.Equal("1002", page[1].CaseBasic.CaseNumber);
        }

        [Fact]
        public void NameQueueOfACompanyWalksEveryPageWithTheCompanysLinks()
        {
            lock (Api.Data)
            {
                for (int i = 0; i < 55; i++)
                    ((JArray)Api.Data["NameQueue"]).Add(new JObject(new JProperty("Id", "x" + i), new JProperty("NameId", "n5"), new JProperty("CaseId", JValue.CreateNull())));
            }

            List<MdlNameQueuePayload> all = names.GetNameQueue("Demo Law Firm", Worker);

            Assert.Equal(60, all.Select(q => q.Id).Distinct().Count());
            Assert.Equal("80000001-1700000001", all.Single(q => q.Id == "q3").NameExternalLink.ExternalObjectId);
            Assert.Null(all.Single(q => q.Id == "q1").NameExternalLink);
        }

        [Fact]
        public void SearchByNameGivesEachNameWithItsLinks()
        {
            MdlParty chen = Assert.Single(names.SearchProviders("Demo Law Firm", "name", "Chen"));

            Assert.Equal("n4", chen.Id);
            Assert.Equal("80000001-1700000001", Assert.Single(chen.NameExternalLink).ExternalObjectId);
        }

        [Fact]
        public void SearchByCaseGivesTheCasePartiesWithTheirLinks()
        {
            MdlParty smith = Assert.Single(names.SearchProviders("Demo Law Firm", "case", "1002"));

            Assert.Equal("Smith, Robert", smith.FullName);
            MdlNameExternalLink link = Assert.Single(smith.NameExternalLink);
            Assert.Equal("80000002-1700000002", link.ExternalObjectId);
            Assert.Equal((int)LinkType.Customer, link.LinkType);
        }

        [Fact]
        public void DeleteNameQueueTakesTheNamesOffTheQueue()
        {
            Assert.True(names.DeleteNameQueue(new List<string> { "q1", "q2" }));

            Assert.Equal(new[] { "q3", "q4", "q5" }, ApiList("NameQueue").Select(q => (string)q["Id"]));
        }

        [Fact]
        public void MiniDirectoryGivesThePrefixes()
        {
            List<MdlPrefix> prefixes = names.GetMiniDirectories("Prefix");

            Assert.Equal(new[] { "Mr.", "Ms.", "Mrs.", "Dr." }, prefixes.Select(p => p.Title));
            Assert.Equal("p4", prefixes[3].Id);
        }

        #endregion

        #region Name links and names

        [Fact]
        public void AddNameLinkStoresTheLink()
        {
            MdlNameExternalLink link = new MdlNameExternalLink { NameId = "n9", LinkType = 2, ExternalObjectId = "8000000A-1", ExtProgramType = 1, ExtProgramId = "Demo Law Firm", SyncOption = 1 };

            Assert.Equal(HttpStatusCode.OK, names.AddNameLink(new MdlPostNewNameLink { nameExternalLinks = new List<MdlNameExternalLink> { link } }).StatusCode);

            JObject stored = ApiList("NameLinks").Single(l => (string)l["NameId"] == "n9");
            Assert.Equal("8000000A-1", (string)stored["ExternalObjectId"]);
            Assert.Equal("Demo Law Firm", (string)stored["ExtProgramId"]);
        }

        [Fact]
        public void UpdateNameLinkChangesTheLink()
        {
            MdlNameExternalLink link = new MdlNameExternalLink { Id = "l1", NameId = "n4", LinkType = 2, ExternalObjectId = "8000000B-2", ExtProgramType = 1, ExtProgramId = "Demo Law Firm", SyncOption = 1 };

            names.UpdateNameLink(new MdlPostUpdateNameLink { ItemsToUpdate = new List<MdlNameExternalLink> { link }, ItemsToDelete = new List<string>() });

            Assert.Equal("8000000B-2", (string)ApiRecord("NameLinks", "l1")["ExternalObjectId"]);
        }

        [Fact]
        public void UnlinkNameRemovesTheLink()
        {
            Assert.Equal(HttpStatusCode.OK, names.UnlinkName("l2").StatusCode);

            Assert.Equal(new[] { "l1" }, ApiList("NameLinks").Select(l => (string)l["Id"]));
        }

        [Fact]
        public void UpdateNameChangesTheLinkedName()
        {
            MdlName name = new MdlName { Id = "n4", IsPerson = true, FirstName = "Emma", MiddleName = "R", LastName = "Chen", Phones = new List<MdlPhone> { new MdlPhone { Title = "Business", Number = "3125550399" } } };

            Assert.Equal(HttpStatusCode.OK, names.UpdateName(new MdlNameUpdate { Name = name }, "80000001-1700000001", "Demo Law Firm").StatusCode);

            JObject chen = ApiRecord("Names", "n4");
            Assert.Equal("Emma", (string)chen["FirstName"]);
            Assert.Equal("3125550399", (string)Assert.Single(chen["Phones"])["Number"]);
        }

        #endregion

        #region Checks

        [Fact]
        public void CheckQueuePageIsFilteredSortedAndPaged()
        {
            Common.Settings.PageSize = 2;
            MdlQueueFilter filter = new MdlQueueFilter { StaffName = "JS", SortBy = "Amount", IsAscendingOrder = false };
            int totalPages;

            List<MdlCheckPayload> first = new Transactions().GetCheckQueue(0, out totalPages, filter);
            List<MdlCheckPayload> second = new Transactions().GetCheckQueue(1, out totalPages, filter);

            Assert.Equal(2, totalPages);
            Assert.Equal(new[] { "cq3", "cq1" }, first.Select(c => c.Id));
            Assert.Equal(1500.0, first[0].CheckRequest.Amount);
            Assert.Equal("cq5", Assert.Single(second).Id);
        }

        [Fact]
        public void CheckDeletedByPaymentIdLeavesTheQueue()
        {
            Dictionary<string, object> fields = new Dictionary<string, object> { { "Amount", 0 }, { "CheckNumber", "DELETED" }, { "IsDeleted", true } };

            Assert.True(new Transactions().UpdateCheck(fields, "vp3", "Demo Law Firm"));

            JObject payment = ApiRecord("Payments", "vp3");
            Assert.Equal("DELETED", (string)payment["CheckNumber"]);
            Assert.True((bool)payment["IsDeleted"]);
            Assert.Equal(0m, (decimal)payment["Amount"]);
            Assert.DoesNotContain(ApiList("CheckQueue"), q => (string)q["Id"] == "cq3");
        }

        #endregion

        #region Calls no screen makes

        [Fact]
        public void GetLoginAnswersTheUserOrNothing()
        {
            MdlLogin login = NeedleRestAPI.GetLogin("demo", "demo123");

            Assert.True(login.IsAuthenticated);
            Assert.Equal("1001", login.UserId);
            Assert.False(string.IsNullOrEmpty(login.AccessToken));
            Assert.Null(NeedleRestAPI.GetLogin("demo", "wrong"));
        }

        [Fact]
        public void EnableIntegrationIsRecorded()
        {
            Assert.Equal(HttpStatusCode.OK, NeedleRestAPI.EnableIntegration(Common.NeedleApiUser.AccessToken).StatusCode);

            lock (Api.Data)
            {
                Assert.Single(Api.Data["EnabledIntegrations"]);
            }
        }

        #endregion
    }
}
