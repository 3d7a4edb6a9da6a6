/*
 * Declares a page typed to SettingsChangePassViewModel through the generic BaseContentPage base,
 * adding no behavior of its own.
 */
using TALDEVAN.ViewModels.Settings;
using Xamarin.Forms;

namespace TALDEVAN.Pages.Settings
{
    public class SettingsChangePassPageXaml : BaseContentPage<SettingsChangePassViewModel>
    {
        public SettingsChangePassPageXaml()
        {
        }
    }

}
