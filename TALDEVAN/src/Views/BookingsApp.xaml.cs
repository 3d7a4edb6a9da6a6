/*
 * Starts the bookings viewer as a Prism application. RegisterTypes creates one shared auth service
 * and one booking service for all view models and registers each page under its class name.
 * OnInitialized then opens the splash page inside a NavigationPage.
 */
using Prism;
using Prism.Ioc;
using TALDEVAN.Logic.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Views
{
    /// <summary>
    /// The bookings viewer's start: its services, its pages by name, and the splash first.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingsApp : PrismApplication
    {
        protected override async void OnInitialized()
        {
            InitializeComponent();
            // The URI is relative, and its names must match the registrations below; a name that
            // was not registered makes navigation fail.
            await NavigationService.NavigateAsync("NavigationPage/SplashScreenPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IAuthService, AuthService>();
            containerRegistry.RegisterSingleton<IBookingService, BookingService>();
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<SplashScreenPage>();
            containerRegistry.RegisterForNavigation<SignInPage>();
            containerRegistry.RegisterForNavigation<HomePage>();
            containerRegistry.RegisterForNavigation<CalendarPage>();
            containerRegistry.RegisterForNavigation<SchedulePage>();
            containerRegistry.RegisterForNavigation<FunctionDetailsPage>();
        }
    }
}
