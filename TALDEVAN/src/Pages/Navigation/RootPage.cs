/*
 * Root master/detail shell: the constructor installs the menu and a plain grey placeholder detail.
 * The first OnAppearing replaces both, choosing the home page from login status and activated
 * modules, and hands the detail's navigation to NavigationService. It also opens a login modal
 * when online with an expired login. The menu-coordinator subscription is added on every
 * appearance and removed on every disappearance, so only the one-time setup sits behind the
 * _initialized flag.
 */
using System;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Pages.Capture;
using TALDEVAN.Pages.Validate;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.ViewModels.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPage : MasterDetailPage
    {

        public RootPage() {
            
            InitializeComponent();

            MasterBehavior = MasterBehavior.Popover;
            Master = new MainMenu {Title = "ESP"};

            var BgPage = new ContentPage {BackgroundColor = Color.FromRgb(220, 220, 220)};

            // Links the branded NavPage to the Detail of RootPage
            var brandedNavPage = new NavigationPage(BgPage)
            {
                BarBackgroundColor = ExportedColors.AccentColor,
                BarTextColor = ExportedColors.InverseTextColor
            };

            Detail = brandedNavPage;

            MasterBehavior = MasterBehavior.Popover;
        }

        /// <summary>
        /// Set only at the end of the first OnAppearing, after any login modal push has been
        /// awaited.
        /// </summary>
        private bool _initialized;

        protected override async void OnAppearing() {
            base.OnAppearing();
            // Placed before the guard so re-appearing pages resubscribe, matching the unsubscribe
            // in OnDisappearing.
            MenuCoordinator.SelectedMenuItemChanged += MenuCoordinator_SelectedMenuItemChanged;


            if (_initialized)
            {
                return;
            }

            AuthenticationService.LoginStatus status = AuthenticationService.Instance.AuthenticationStatus;
            AuthenticationService.AppModules modules = AuthenticationService.Instance.ActivatedModules;

            Master = new MainMenu();

            // Uses exact equality on modules, so the validate home is chosen only when EspValidate
            // is the sole activated value and the login is current.
            if (status == AuthenticationService.LoginStatus.Current && modules == AuthenticationService.AppModules.EspValidate)
            {
                Detail = new NavigationPage(new ValidateHomePage());
            }
            else
            {
                Detail = new NavigationPage(new HomePage());
            }

            // Must follow the Detail assignment so the service drives the final detail stack, not
            // the placeholder.
            NavigationService.Instance.Init(Detail.Navigation);

            if (App.IsOnline && status == AuthenticationService.LoginStatus.Expired)
                try
                {
                    await Navigation.PushModalAsync(new NavigationPage(new LoginPage()));
                }
                catch
                {
                    // On failure, waits two seconds and retries through NavigationService, which
                    // now holds the detail navigation.
                    await Task.Delay(2000);
                    NavigationService.Instance.PushModalAsync(typeof(LoginPage));
                }


            _initialized = true;
        }

        /// <summary>
        /// Whatever branch runs, IsPresented ends false, so the menu closes after a selection.
        /// </summary>
        private void MenuCoordinator_SelectedMenuItemChanged(object sender, MenuEventArgs e)
        {
            if (e.MainMenuItem.PageType == typeof(RootPage))
            {
                IsPresented = true;
            }

            IsPresented = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MenuCoordinator.SelectedMenuItemChanged -= MenuCoordinator_SelectedMenuItemChanged;
        }
    }
}
