using System;
using TALDEVAN.Interfaces;
using System.Globalization;

[assembly: Xamarin.Forms.Dependency(typeof(TALDEVAN.Droid.Providers.Localize_Android))]

namespace TALDEVAN.Droid.Providers
{
    /// <summary>
    /// Maps the Java default locale to a .NET culture.
    /// </summary>
    public class Localize_Android : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            try
            {
                var androidLocale = Java.Util.Locale.Default;
                // Java writes "en_US"; .NET expects "en-US".
                var netLanguage = androidLocale.ToString().Replace("_", "-");
                switch (netLanguage)
                {
                    case "zh-TW":
                        // The Chinese regions that use traditional script map to the neutral
                        // zh-Hant culture.
                        netLanguage = "zh-Hant";
                        break;
                    case "zh-MO":
                        netLanguage = "zh-Hant";
                        break; // best we can do
                    case "zh-HK":
                        netLanguage = "zh-Hant";
                        break; // same
                        
                }

                return new CultureInfo(netLanguage);
            }
            catch
            {
                // A little extra safety never hurts.  We know that en-GB will work on 
                // all versions of Android so play it safe.
                return new CultureInfo("en-GB");
            }
        }

        public System.Globalization.Calendar GetGregorianCalendar()
        {
            return new GregorianCalendar();
        }
    }
}
