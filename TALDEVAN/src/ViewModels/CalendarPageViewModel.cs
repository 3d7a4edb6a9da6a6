/*
 * Loads one day's bookings from the booking service and shows them as entries for a Syncfusion
 * calendar. Setting SelectedDay starts LoadDay. OnNavigatedTo picks today only while no entries
 * are loaded, so coming back to the page keeps the day already shown. LoadDay uses IsBusy to skip
 * overlapping loads and shows a loading dialog. When the result is null it shows an alert and
 * keeps the old entries. Otherwise it replaces Functions with one inline event per booking item.
 */
using System;
using Acr.UserDialogs;
using TALDEVAN.Logic.Models;
using TALDEVAN.Logic.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;

namespace TALDEVAN.ViewModels
{
    public class CalendarPageViewModel : ViewModelBase
    {
        /// <summary>
        /// The loaded day's entries; each load replaces them.
        /// </summary>
        public CalendarEventCollection Functions { get; } = new CalendarEventCollection();
        private readonly IBookingService _bookingService;

        public CalendarPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IBookingService bookingService) :
   base(navigationService, eventAggregator)
        {
            _bookingService = bookingService;
        }

        DateTime? _selectedDay;
        public DateTime? SelectedDay
        {
            get
            {
                return _selectedDay;
            }
            set
            {
                // SetProperty returns false when the new value equals the current one, so picking
                // the same day again does not reload it.
                if (SetProperty(ref _selectedDay, value))
                {
                    LoadDay(_selectedDay);
                }
            }
        }

        public DelegateCommand UpdateCommand => new DelegateCommand(() => { });

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (Functions.Count > 0)
            {
                return;
            }

            
            // Assigning through the property, not the field, is what makes the first load happen.
            SelectedDay = DateTime.Now;
        }

        public async void LoadDay(DateTime? date)
        {
            if (!date.HasValue)
            {
                return;
            }

            // A call made while another load runs returns at once, so the entries for that date
            // are not fetched even though SelectedDay may already hold it.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            UserDialogs.Instance.ShowLoading("Updating bookings...");

            var result = await _bookingService.GetDayFunctions(date.Value);
            if (result == null)
            {
                IsBusy = false;
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync("Can't load day functions.", "Ooops, something went wrong!");
                return;
            }
            
            Functions.Clear();
            foreach (var i in result)
            {
                // The start date's day is combined with each time of day, so a 09:30 start and an
                // 11:00 end give that date at 09:30 and 11:00. The end also uses the start date.
                var fn = new CalendarInlineEvent
                {
                    StartTime = i.StartDate.Date + i.StartTime,
                    EndTime = i.StartDate.Date + i.EndTime,
                    Subject = i.Name
                };
                Functions.Add(fn);
            }

            IsBusy = false;
            UserDialogs.Instance.HideLoading();
        }
    }
}
