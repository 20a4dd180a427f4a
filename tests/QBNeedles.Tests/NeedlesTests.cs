/*
 * Calls the Names and NeedleRestAPI web-service methods directly, with no form, and checks their
 * answers against the seeded data, editing that data first where a test needs more.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using QBNeedles.Needles;
using Xunit;

namespace QBNeedles.Tests
{
    /// <summary>
    /// The web-service calls of Names and NeedleRestAPI against the stand-in's seed data.
    /// </summary>
    public class NeedlesTests : StandIns
    {
        private readonly Names names = new Names();

        #region Name queue

        [Fact]
        public void NameQueueOfACompanyWalksEveryPageWithTheCompanysLinks()
        {
            EditApi(d =>
            {
                // Adds 55 queue entries for n5 with a null case, so the queue has to span several
                // pages.
                for (int i = 0; i < 55; i++)
                    ((JArray)d["NameQueue"]).Add(new JObject(new JProperty("Id", "x" + i), new JProperty("NameId", "n5"), new JProperty("CaseId", JValue.CreateNull())));
            });

            List<MdlNameQueuePayload> all = names.GetNameQueue("Demo Law Firm", Worker);

            // The 5 seeded entries plus the 55 added give 60, a count reached only if every page
            // is read with no page counted twice.
            Assert.Equal(60, all.Select(q => q.Id).Distinct().Count());
            // q3's name is linked in the company, so its link carries that id, while q1 has no
            // link.
            Assert.Equal("80000001-1700000001", all.Single(q => q.Id == "q3").NameExternalLink.ExternalObjectId);
            Assert.Null(all.Single(q => q.Id == "q1").NameExternalLink);
        }

        #endregion

        #region Sign-in

        [Fact]
        public void SignInAndLoginTakeAPasswordWithAQuoteAndABackslash()
        {
            // A quote and a backslash are characters that must be escaped inside a quoted string.
            const string password = "de\"mo\\123";
            EditApi(d => d["Users"][0]["Password"] = password);

            Assert.True(NeedleRestAPI.APISignIn("demo", password, "1").IsAuthenticated);
            Assert.Equal("1001", NeedleRestAPI.GetLogin("demo", password).UserId);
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
            // A wrong password gives null rather than an unauthenticated login.
            Assert.Null(NeedleRestAPI.GetLogin("demo", "wrong"));
        }

        [Fact]
        public void EnableIntegrationIsRecorded()
        {
            Assert.Equal(HttpStatusCode.OK, NeedleRestAPI.EnableIntegration(Common.NeedleApiUser.AccessToken).StatusCode);

            // The data is read under the lock held on Api.Data itself.
            lock (Api.Data)
            {
                Assert.Single(Api.Data["EnabledIntegrations"]);
            }
        }

        #endregion
    }
}
