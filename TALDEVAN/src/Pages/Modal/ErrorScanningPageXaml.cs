/*
 * Defines a page deriving from BaseContentPage over ErrorScanningViewModel, adding no members of
 * its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALDEVAN.ViewModels.Scanning;

namespace TALDEVAN.Pages.Modal {

    public class ErrorScanningPageXaml : BaseContentPage<ErrorScanningViewModel> {

        public ErrorScanningPageXaml() {
        }
    }
}
