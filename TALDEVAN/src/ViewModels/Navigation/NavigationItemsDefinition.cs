/*
 * Builds the side menu from the modules AuthenticationService.Instance reports as activated:
 * capture adds two pages, validation adds one, and settings is always added last. All entries go
 * into one category with an empty name and a transparent background. That category is exposed
 * three ways: by name, as a flat list, and as groups for a grouped list. The three properties stay
 * null until InitializeNavigationItems runs, and each call rebuilds all of them from the current
 * modules.
 */
using System.Collections.Generic;
using System.Linq;
using TALDEVAN.i18n;
using TALDEVAN.Services.WebApi;
using Xamarin.Forms;
using static TALDEVAN.Services.WebApi.AuthenticationService;

namespace TALDEVAN.ViewModels.Navigation
{
    /// <summary>
    /// The side menu: the top-level pages of the activated modules, then the settings.
    /// </summary>
    public static class NavigationItemsDefinition
    {
        public static Dictionary<string, NavigationCategory> NavigationItemsCategories { get; private set; }
        public static List<MainMenuItem> AllNavigationItems { get; private set; }
        public static List<NavigationGroup> NavigationItemsGroupedByCategory { get; private set; }

        public static void InitializeNavigationItems()
        {
            var modules = AuthenticationService.Instance.ActivatedModules;
            var items = new List<MainMenuItem>();
            if (modules.HasFlag(AppModules.EspCapture))
            {
                items.Add(new MainMenuItem(ESPResource.getShipmentPageTitle, typeof(Pages.Capture.HomePage), null));
                items.Add(new MainMenuItem(ESPResource.historyPageTitle, typeof(Pages.Capture.HistoryPage), null));
            }
            if (modules.HasFlag(AppModules.EspValidate))
                items.Add(new MainMenuItem(ESPResource.validationPageTitle, typeof(Pages.Validate.ValidateHomePage), null));
            items.Add(new MainMenuItem(ESPResource.settingsPageTitle, typeof(Pages.Settings.SettingsPage), null));

            // With a single category the dictionary has one key, the empty string, so
            // NavigationItemsGroupedByCategory always holds exactly one group.
            var category = new NavigationCategory { Name = string.Empty, BackgroundColor = Color.Transparent, PageList = items };
            NavigationItemsCategories = new Dictionary<string, NavigationCategory> { { category.Name, category } };
            AllNavigationItems = items;
            NavigationItemsGroupedByCategory = NavigationItemsCategories.Values.Select(c =>
            {
                var group = new NavigationGroup(c.Name);
                group.AddRange(c.PageList);
                return group;
            }).ToList();
        }
    }
}
