using TALDEVAN.Services.WebApi;
using Xunit;

namespace TALDEVAN.Tests.Capture
{
    public class AuthenticationTests
    {
        [Theory]
        [InlineData("Secret#12", true)]
        [InlineData("aB_cdefg", true)]      // an underscore counts as the symbol
        [InlineData("Secret#1", true)]      // 8 characters is enough
        [InlineData("Secr#1", false)]       // too short
        [InlineData("secret#12", false)]    // no upper case
        [InlineData("SECRET#12", false)]    // no lower case
        [InlineData("Secret123", false)]    // no symbol
        [InlineData(null, false)]
        public void PasswordPolicy(string password, bool ok)
        {
            Assert.Equal(ok, AuthenticationService.Instance.PasswordPolicyCheck(password));
        }
    }
}
