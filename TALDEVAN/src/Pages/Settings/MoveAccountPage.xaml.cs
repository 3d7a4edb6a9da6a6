/*
 * Page built from compiled XAML that, when it disappears, awaits the view model's
 * StopMovingAccount before running base handling.
 */
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveAccountPage
    {
        public MoveAccountPage()
        {
            InitializeComponent();
        }

        protected override async void OnDisappearing()
        {
            // Base handling runs only after this await finishes.
            await ViewModel.StopMovingAccount();

            base.OnDisappearing();
        }
    }
}
