/*
 * Ties a page type to SettingsViewModel through BaseContentPage; its constructor does nothing.
 */
using TALDEVAN.ViewModels.Settings;
using Xamarin.Forms;

namespace TALDEVAN.Pages.Settings
{
    public class SettingsPageXaml : BaseContentPage<SettingsViewModel>
    {
        public SettingsPageXaml()
        {
            
        }
    }
}
