/*
 * License plate page with XAML compiled at build time; it builds its layout when constructed and
 * prepares the view model whenever it is shown.
 */
using TALDEVAN.i18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensePlateFirstTimePage : LicensePlateFirstTimePageXaml
    {
        public LicensePlateFirstTimePage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after base.OnAppearing and again each time the page reappears, not only on
            // first display.
            ViewModel.Init();
        }
    }
}
