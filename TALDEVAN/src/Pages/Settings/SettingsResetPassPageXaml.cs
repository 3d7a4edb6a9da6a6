/*
 * Settings page for password reset, typed to SettingsResetPassViewModel through BaseContentPage.
 */
using TALDEVAN.ViewModels.Settings;

namespace TALDEVAN.Pages.Settings
{
    public class SettingsResetPassPageXaml : BaseContentPage<SettingsResetPassViewModel>
    {
        public SettingsResetPassPageXaml()
        {
        }
    }
}
