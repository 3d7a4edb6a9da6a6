/*
 * Declares a compiled-XAML content page whose generic base class is bound to
 * ValidateHomeViewModel.
 */
using TALDEVAN.ViewModels.Validate;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Validate {
[XamlCompilation(XamlCompilationOptions.Compile)]
public class ValidateHomePageXaml : BaseContentPage<ValidateHomeViewModel> {
  public ValidateHomePageXaml() {
  }
}
}
