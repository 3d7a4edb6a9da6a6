using TALDEVAN.Views.Controls;
using Xunit;

namespace TALDEVAN.Tests.Capture
{
    public class ContainerNumberEntryTests
    {
        [Theory]
        [InlineData("csqu3054383", "CSQU3054383", false)]
        [InlineData("CSQU3054383-9", "CSQU3054383", false)]   // the rest after 7 digits is cut
        [InlineData("CSQU3054384", "CSQU3054384", true)]      // wrong check digit
        [InlineData("CSQU30", "CSQU30", true)]                // not yet 11 characters
        [InlineData("CSQX305", "CSQ", true)]                  // no category letter U, J or Z
        [InlineData("", "", false)]
        public void CleansAndChecksTheContainerNumber(string typed, string text, bool invalid)
        {
            var entry = new LimitedEntry { IsReference = true, IsContainerNumber = true };
            entry.Text = typed;
            Assert.Equal(text, entry.Text);
            Assert.Equal(invalid, entry.IsContainerNumberInvalid);
        }
    }
}
