/*
 * Drives the home page: on each arrival it refreshes the signed-in company and user name, then
 * loads this week's booking counts and today's bookings from the booking service and splits the
 * days around today. A busy flag and a loading dialog bracket the two service calls, and a null
 * result from either shows an alert instead of replacing the lists. Its commands navigate to the
 * calendar or schedule page, or sign out and restart navigation at the sign-in page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using TALDEVAN.Logic.BindableModels;
using TALDEVAN.Logic.Models;
using TALDEVAN.Logic.Services;

namespace TALDEVAN.ViewModels
{
    public class HomePageViewModel : ViewModelBase
    {
        private readonly IAuthService _authService;
        private readonly IBookingService _bookingService;
        private ObservableCollection<BindableBookingDay> _pastDays;
        private ObservableCollection<BindableBookingDay> _upcomingDays;
        private ObservableCollection<BookingListItem> _dayBookings;

        public HomePageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IAuthService authService, IBookingService bookingService) :
            base(navigationService, eventAggregator)
        {
            _authService = authService;
            _bookingService = bookingService;
            Title = "Home";
            LogoutCommand = new DelegateCommand(Logout);
            ViewCalendarCommand = new DelegateCommand(async () => await NavigationService.NavigateAsync("CalendarPage"));
            ViewScheduleCommand = new DelegateCommand(async () => await NavigationService.NavigateAsync("SchedulePage"));
        }

        public string Company => _authService.Company;

        public string UserName => _authService.UserName;

        /// <summary>
        /// This week's days before today ("Complete") and from today on ("Coming"), with their bookings.
        /// </summary>
        public ObservableCollection<BindableBookingDay> PastDays
        {
            get => _pastDays;
            set => SetProperty(ref _pastDays, value);
        }

        public ObservableCollection<BindableBookingDay> UpcomingDays
        {
            get => _upcomingDays;
            set => SetProperty(ref _upcomingDays, value);
        }

        /// <summary>
        /// Today's bookings.
        /// </summary>
        public ObservableCollection<BookingListItem> DayBookings
        {
            get => _dayBookings;
            set => SetProperty(ref _dayBookings, value);
        }

        public DelegateCommand LogoutCommand { get; }

        public DelegateCommand ViewCalendarCommand { get; }

        public DelegateCommand ViewScheduleCommand { get; }

        /// <summary>
        /// Company and UserName only pass through to the auth service, so they are re-raised here
        /// to pick up a user who signed in since the page was last shown.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            RaisePropertyChanged(nameof(Company));
            RaisePropertyChanged(nameof(UserName));
            Update();
        }

        protected override async void Update()
        {
            // An arrival while a load is running is ignored instead of starting a second load.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            UserDialogs.Instance.ShowLoading("Updating bookings...");

            var today = DateTime.Today;
            // DayOfWeek counts from Sunday as 0, so on a Wednesday this goes back 3 days and the
            // range runs from Sunday to Saturday.
            var weekStart = today.AddDays(-(int)today.DayOfWeek);
            var counts = await _bookingService.CountBookings(weekStart, weekStart.AddDays(6));
            var bookings = await _bookingService.GetDayBookings(today);

            // Cleared before the null check, so both the failure path and the success path leave
            // the page idle.
            IsBusy = false;
            UserDialogs.Instance.HideLoading();
            if (counts == null || bookings == null)
            {
                await UserDialogs.Instance.AlertAsync("Can't load this week's bookings.", "Ooops, something went wrong!");
                return;
            }

            // Days come from the keys of the counts in date order, so a day the service returned
            // no count for gets no entry.
            var days = counts.OrderBy(c => c.Key).Select(c => new BindableBookingDay { Date = c.Key, BookingsAmount = c.Value }).ToList();
            PastDays = new ObservableCollection<BindableBookingDay>(days.Where(d => d.Date < today));
            UpcomingDays = new ObservableCollection<BindableBookingDay>(days.Where(d => d.Date >= today));
            DayBookings = new ObservableCollection<BookingListItem>(bookings);
        }

        private async void Logout()
        {
            _authService.SignOut();
            // The leading slash makes Prism reset the navigation stack, so Back cannot return to
            // this page.
            await NavigationService.NavigateAsync("/NavigationPage/SignInPage");
        }
    }
}
