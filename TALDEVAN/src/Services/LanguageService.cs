/*
 * Chooses, applies and saves the app's UI culture. At startup SetLanguageOnStart reads the stored
 * "CultureInfo" record. If there is none and the platform is not UWP, it matches the device
 * culture from ILocalize against Language.AvailableLanguages, falling back to "en", and hands the
 * code to SetLanguage. SetLanguage switches resource and thread cultures, records LanguageCode,
 * stores the code and sets the layout direction. GetLanguage works out the same kind of code but
 * applies nothing.
 */
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using TALDEVAN.ViewModels;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;

namespace TALDEVAN.Services
{
    public class LanguageService
    {
        static LanguageService _instance;
        public string LanguageCode { get; private set; }

        public static LanguageService Instance
        {
            get
            {
                return _instance ?? (_instance = new LanguageService());
            }
        }
        public LanguageService() { }

        public async Task SetLanguageOnStart()
        {
            try
            {
                var culture = await LocalStoreService.Instance.GetRecordOrDefault<string>("CultureInfo");

                // On UWP with nothing stored, neither branch runs, so no culture is set here.
                if (culture == null && Xamarin.Forms.Device.RuntimePlatform != Device.UWP)
                {
                    var locale = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

                    // The full name is tried first, then the two-letter code, so a device locale
                    // "fr-CA" matches a "fr-CA" key if one exists and otherwise a "fr" key.
                    var lang = Language.AvailableLanguages.Find(l => l.Key == locale.ToString()) ?? Language.AvailableLanguages.Find(l => l.Key == locale.TwoLetterISOLanguageName);
                    if (lang != null)
                    {
                        SingletonBase<ViewModelLocator>.Instance.ApplicationViewModel.FlowDirection = Language.IsArabic(lang.Key) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                        await SetLanguage(lang.Key);
                    }
                    else
                        await SetLanguage("en");
                }
                else if (culture != null)
                    await SetLanguage(culture, true);
            }
            catch (Exception exp)
            {
                AsyncErrorHandler.HandleException(exp);
            }
        }

        public async Task SetLanguage(string value, bool onStart = false)
        {
            // Null, empty or one-character codes return without changing anything.
            if (value == null || value.Length < 2) return;
            try
            {
                // An unknown culture name throws here, so nothing below runs and the exception
                // goes to the "Warning" message instead of being rethrown.
                var ci = new System.Globalization.CultureInfo(value);
                TALDEVANResource.Culture = ci;
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = ci;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = ci;

                LanguageCode = value;

                // Saving the code means the next SetLanguageOnStart takes the stored-value branch.
                await LocalStoreService.Instance.PutRecord<string>("CultureInfo", value, ExpireDate.CacheInfinite);

                if (!onStart)
                    await EventListService.Instance.LoadLists();

                SingletonBase<ViewModelLocator>.Instance.ApplicationViewModel.FlowDirection = Language.IsArabic(value) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            }
            catch (Exception exp)
            {
                MessagingCenter.Send(exp, "Warning");
            }
        }

        public async Task<string> GetLanguage()
        {
            var cultureStored = await LocalStoreService.Instance.GetRecordOrDefault<string>("CultureInfo");
            if (cultureStored == null)
            {
                if (Xamarin.Forms.Device.RuntimePlatform != Device.UWP)
                {
                    var locale = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                    // Only an exact full-name match counts here, yet the two-letter code is
                    // returned, so "fr-FR" in the list yields "fr".
                    if (Language.AvailableLanguages.Find(l => l.Key == locale.ToString()) != null)
                        return locale.TwoLetterISOLanguageName;
                }
                return "en";
            }
            else
                return cultureStored;
        }
    }
}
