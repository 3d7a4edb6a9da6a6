/*
 * Gives the license plate page a non-generic base class bound to LicensePlateViewModel.
 */
using TALDEVAN.ViewModels.Settings;

namespace TALDEVAN.Pages.Settings
{
    public class LicensePlateFirstTimePageXaml : BaseContentPage<LicensePlateViewModel> { }
}
