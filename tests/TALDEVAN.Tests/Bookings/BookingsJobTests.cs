using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Syncfusion.SfSchedule.XForms;
using TALDEVAN.Controls;
using TALDEVAN.Logic.Helpers;
using TALDEVAN.Logic.Services;
using TALDEVAN.ViewModels;
using TALDEVAN.Views;
using Xamarin.Forms;
using Xunit;
using static TALDEVAN.Tests.Bookings.BookingsHost;

namespace TALDEVAN.Tests.Bookings
{
    /// <summary>
    /// The bookings viewer's jobs against the server stand-in's bookings.json (dates as days from today).
    /// </summary>
    [Collection("Bookings")]
    public class BookingsJobTests
    {
        [Fact]
        public async Task SignInRefusesAWrongPasswordThenOpensHome()
        {
            var app = await Start();
            SignIn(Top(app), "tide41");
            // A wrong password leaves the app on the sign-in page and raises one alert, which the
            // host's handler records.
            await Until(() => Alerts.LastOrDefault() == "Sign in failed: Wrong company, user or password.");
            Assert.IsType<SignInPage>(Top(app));

            SignIn(Top(app), "tide42");
            await Until(() => Top(app) is HomePage);
            // The sign-in is kept, so a new AuthService also sees it.
            Assert.True(await new AuthService().IsSignedIn());
        }

        [Fact]
        public async Task HomeShowsThisWeeksChartAndTodaysBookingsRefreshesAndSignsOut()
        {
            var app = await StartSignedIn();
            var home = (HomePageViewModel)Top(app).BindingContext;
            var today = DateTime.Today;
            // Booking days are offsets from today in the data file. Offset 0 appears twice, so
            // today expects two bookings, and offset 2 appears not at all, so that day expects
            // none.
            int Booked(int day) => new[] { -2, 0, 0, 1, 3, 4, 5 }.Count(d => d == day);
            Assert.Equal(("Harbour Hall", "Anna Berg"), (home.Company, home.UserName));
            Assert.All(home.PastDays, d => Assert.True(d.Date < today));
            Assert.All(home.UpcomingDays, d => Assert.True(d.Date >= today));
            var week = home.PastDays.Concat(home.UpcomingDays).ToList();
            // Past and upcoming days together make one seven-day week.
            Assert.Equal(7, week.Count);
            Assert.All(week, d => Assert.Equal(Booked((d.Date - today).Days), d.BookingsAmount));
            // The Board Meeting is not confirmed: its "0000-00-00" date must not lose the list.
            Assert.Equal(new[] { "Spring Gala", "Board Meeting" }, home.DayBookings.Select(b => b.Title));
            // The unparseable date reads as DateTime.MinValue instead of failing the load.
            Assert.Equal(DateTime.MinValue, home.DayBookings[1].ConfirmationDate);

            var shown = home.DayBookings;
            home.UpdateCommand.Execute(null);
            // A refresh shows up as a new list instance that holds the same two bookings.
            await Until(() => home.DayBookings != shown && home.DayBookings.Count == 2);

            home.LogoutCommand.Execute(null);
            await Until(() => Top(app) is SignInPage);
            Assert.False(await new AuthService().IsSignedIn());
        }

        [Fact]
        public async Task CalendarShowsThePickedDaysFunctions()
        {
            var app = await StartSignedIn();
            ((HomePageViewModel)Top(app).BindingContext).ViewCalendarCommand.Execute(null);
            await Until(() => Top(app) is CalendarPage);
            var calendar = (CalendarPageViewModel)Top(app).BindingContext;
            // The calendar opens on today, which has two functions.
            await Until(() => calendar.Functions.Count == 2 && !calendar.IsBusy);
            Assert.Equal(new[] { "Welcome dinner", "Board lunch" }, calendar.Functions.Select(f => f.Subject));

            calendar.SelectedDay = DateTime.Today.AddDays(1);
            // Picking tomorrow reloads the list, which then holds one function at 8:00.
            await Until(() => !calendar.IsBusy && calendar.Functions.Count == 1);
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(8), calendar.Functions.Single().StartTime);
        }

        [Fact]
        public async Task ScheduleShowsTheDayAndATapOpensTheFunction()
        {
            var app = await StartSignedIn();
            ((HomePageViewModel)Top(app).BindingContext).ViewScheduleCommand.Execute(null);
            await Until(() => Top(app) is SchedulePage);
            var schedule = (SchedulePageViewModel)Top(app).BindingContext;
            await Until(() => schedule.Functions.Count == 2);

            // Showing the day two days back loads that day's single function.
            schedule.DateChangedCommand.Execute(new VisibleDatesChangedEventArgs { VisibleDates = new() { DateTime.Today.AddDays(-2) } });
            await Until(() => schedule.Functions.Select(f => f.Subject).SequenceEqual(new[] { "Graduation lunch" }));

            // Selecting the list row is what opens the details page.
            All(Top(app)).OfType<ListView>().Single().SelectedItem = schedule.Functions[0];
            await Until(() => Top(app) is FunctionDetailsPage);
            var details = (FunctionDetailsPageViewModel)Top(app).BindingContext;
            await Until(() => details.Function != null);
            Assert.Equal((201, 2), (details.Function.FunctionId, details.Function.BookingId));
        }

        [Fact]
        public async Task FunctionDetailsShowItsPeopleAndServiceItemsAndStayOnComingBack()
        {
            var app = await StartSignedIn();
            ((HomePageViewModel)Top(app).BindingContext).NavigateToPageCommand.Execute("FunctionDetailsPage?bookingId=1&functionId=101");
            await Until(() => Top(app) is FunctionDetailsPage && ((FunctionDetailsPageViewModel)Top(app).BindingContext).Function != null);
            var page = Top(app);
            // The views are filled on the thread that set Function, after it is set.
            await Until(() => All(page).OfType<ServiceItemViewer>().Count() == 2);
            Assert.Equal("Tom", All(page).OfType<SalesPersonViewer>().Single().SalesPerson.FirstName);
            Assert.Equal("Nordic Events", All(page).OfType<CustomerViewer>().Single().Customer.Name);
            Assert.Equal(new[] { "Lars", "Ingrid" }, All(page).OfType<ContactViewer>().Select(v => v.Contact.FirstName));
            Assert.Equal(new[] { "Sparkling wine", "Three-course dinner" }, All(page).OfType<ServiceItemViewer>().Select(v => v.Item.Name));

            ((FunctionDetailsPageViewModel)page.BindingContext).NavigateToPageCommand.Execute("HomePage");
            await Until(() => Top(app) is HomePage);
            await app.MainPage.Navigation.PopAsync();
            // Gives any reload that the page starts on reappearing time to finish, so the asserts
            // below would catch it.
            await Task.Delay(500);
            // Popping back shows the same page instance, still holding function 101.
            Assert.Same(page, Top(app));
            Assert.Equal(101, ((FunctionDetailsPageViewModel)page.BindingContext).Function.FunctionId);
        }

        [Fact]
        public async Task ATimedOutCallSwitchesTheServiceToTheReserveServer()
        {
            await Start();
            // Accepts connections but never answers, so calls to this backend time out.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            ApiHelper.BackendUrl = $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/api";
            var service = new BookingService();

            Assert.Null(await service.GetDayFunctions(DateTime.Today));
            Assert.Equal(2, (await service.GetDayFunctions(DateTime.Today)).Count);
            silent.Stop();
        }
    }
}
