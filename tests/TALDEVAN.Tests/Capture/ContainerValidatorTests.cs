using TALDEVAN.Tools;
using Xunit;

namespace TALDEVAN.Tests.Capture
{
    public class ContainerValidatorTests
    {
        [Theory]
        [InlineData("CSQU3054383", true)]      // ISO 6346 check digit 3
        [InlineData(" csqu 305438 3 ", true)]  // case and blanks are ignored
        [InlineData("CSQU3054384", false)]     // wrong check digit
        [InlineData("CSQU305438", false)]      // too short
        [InlineData("CS?U3054383", false)]     // a character with no value
        [InlineData("CSQU305438X", false)]     // check digit not a number
        [InlineData("TEST0000090", true)]      // weighted sum % 11 is 10: the check digit is 0
        [InlineData("TEST0000091", false)]
        public void ChecksTheIsoCheckDigit(string code, bool valid)
        {
            Assert.Equal(valid, ContainerValidator.IsValid(code));
        }
    }
}
