using QBNeedles.Needles;
using Xunit;

namespace QBNeedles.Tests
{
    public class SignInTests : StandIns
    {
        [Fact]
        public void SignInReadsTheUserFromTheAccessToken()
        {
            MdlLogin user = NeedleRestAPI.APISignIn("demo", "demo123", "7");

            Assert.True(user.IsAuthenticated);
            Assert.Equal("7", user.CompanyId);
            Assert.Equal("1001", user.UserId);
            Assert.Equal("F100", user.FirmId);
            Assert.Equal("demo", user.UserName);
            Assert.False(string.IsNullOrEmpty(user.AccessToken));
        }

        [Fact]
        public void RefusedPasswordIsNotAuthenticated()
        {
            MdlLogin user = NeedleRestAPI.APISignIn("demo", "wrong", "7");

            Assert.False(user.IsAuthenticated);
            Assert.Equal("User and/or password are incorrect", user.Message);
            Assert.Null(user.AccessToken);
        }
    }
}
