/*
 * A compiled-XAML page whose base type is BaseContentPage, parameterized with
 * LabelValidationViewModel, adding no behavior of its own.
 */
using Xamarin.Forms;
using TALDEVAN.ViewModels;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class LabelValidationPageXaml : BaseContentPage<LabelValidationViewModel>
    {
        public LabelValidationPageXaml()
        {
        }
    }
}
