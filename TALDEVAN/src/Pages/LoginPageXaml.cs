/*
 * Declares a login page on BaseContentPage typed with LoginViewModel, adding no behaviour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TALDEVAN.ViewModels.Authentication;

namespace TALDEVAN.Pages
{
    public class LoginPageXaml : BaseContentPage<LoginViewModel>
    {
        public LoginPageXaml()
        {
        }
    }
}
