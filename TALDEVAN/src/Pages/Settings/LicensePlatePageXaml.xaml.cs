/*
 * Page whose generic BaseContentPage base binds it to LicensePlateViewModel.
 */
using TALDEVAN.ViewModels.Settings;

namespace TALDEVAN.Pages.Settings
{
    public class LicensePlatePageXaml : BaseContentPage<LicensePlateViewModel>
    {
        public LicensePlatePageXaml()
        {
        }
    }
}
