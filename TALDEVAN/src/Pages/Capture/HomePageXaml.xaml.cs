/*
 * Declares a page typed to HomeViewModel through its generic base class, adding only an empty
 * constructor.
 */
using TALDEVAN.Services;
using TALDEVAN.ViewModels.Capture;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Capture
{
    public class HomePageXaml : BaseContentPage<HomeViewModel>
    {
        public HomePageXaml()
        {
        }
    }
}
