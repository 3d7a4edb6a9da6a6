/*
 * Checks the localized string classes: no ESPResource string may be empty, and a culture set on
 * TALDEVANResource also applies to ESPResource.
 */
using System.Globalization;
using System.Linq;
using TALDEVAN.i18n;
using Xunit;

namespace TALDEVAN.Tests.Capture
{
    public class ResourceTests
    {
        [Fact]
        public void EveryStringHasItsEnglishText()
        {
            // Reads every public string property of ESPResource as a static one, in the current
            // culture.
            var empty = typeof(ESPResource).GetProperties()
                .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name);
            Assert.Empty(empty);
            Assert.Equal("Pick-up & Delivery", ESPResource.firstStartPickDelQuestionTitle);
        }

        [Fact]
        public void CultureSetThroughTaldevanResourceReachesEspResource()
        {
            TALDEVANResource.Culture = new CultureInfo("de");
            try
            {
                Assert.Equal("de", ESPResource.Culture.Name);
                // No German strings ship, so both names fall back to the English text.
                Assert.Equal("Information", ESPResource.aboutPageTitle);
                Assert.Equal("License Plates", TALDEVANResource.licensePlatePageTitle);
            }
            finally
            {
                // Resets the shared culture so that later tests read the default strings.
                TALDEVANResource.Culture = null;
            }
        }
    }
}
