/*
 * Non-generic base that ties the manual search page to ManualSearchViewModel.
 */
using TALDEVAN.Framework;
using TALDEVAN.ViewModels.Capture;

namespace TALDEVAN.Pages
{
    public class ManualSearchPageXaml : BaseContentPage<ManualSearchViewModel>
    {
    }
}
