/*
 * Drives a Syncfusion schedule of booking functions. LoadRange fetches a date range's functions
 * from IBookingService and turns each into a ScheduleAppointment, and a private map links every
 * appointment back to its function. Scrolling runs DateChangedCommand with the first and last
 * visible dates, the first navigation loads only when nothing is shown, and Update reloads the
 * last range. Tapping an appointment opens FunctionDetailsPage with its booking and function ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Syncfusion.SfSchedule.XForms;
using TALDEVAN.Logic.Models;
using TALDEVAN.Logic.Services;

namespace TALDEVAN.ViewModels
{
    public class SchedulePageViewModel : ViewModelBase
    {
        private readonly IBookingService _bookingService;
        /// <summary>
        /// Keyed by the appointment objects LoadRange creates, and cleared and refilled together
        /// with Functions, so every shown appointment has an entry.
        /// </summary>
        private readonly Dictionary<ScheduleAppointment, FunctionListItem> _functions = new Dictionary<ScheduleAppointment, FunctionListItem>();
        /// <summary>
        /// _start and _end hold the last requested range, today to today at first, so Update and
        /// the first navigation reload the same days.
        /// </summary>
        private DateTime _start = DateTime.Today;
        private DateTime _end = DateTime.Today;
        private DateTime? _selectedTimeSlot;
        private ScheduleAppointment _selectedAppointment;

        public SchedulePageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IBookingService bookingService) :
            base(navigationService, eventAggregator)
        {
            _bookingService = bookingService;
            Title = "Schedule";
            DateChangedCommand = new DelegateCommand<VisibleDatesChangedEventArgs>(e => LoadRange(e.VisibleDates.First(), e.VisibleDates.Last()));
        }

        /// <summary>
        /// The visible days' functions.
        /// </summary>
        public ObservableCollection<ScheduleAppointment> Functions { get; } = new ObservableCollection<ScheduleAppointment>();

        public DateTime? SelectedTimeSlot
        {
            get => _selectedTimeSlot;
            set => SetProperty(ref _selectedTimeSlot, value);
        }

        /// <summary>
        /// A tapped appointment opens its function's details.
        /// </summary>
        public ScheduleAppointment SelectedAppointment
        {
            get => _selectedAppointment;
            set
            {
                SetProperty(ref _selectedAppointment, value);
                // A cleared selection (null) or an appointment missing from the map only sets the
                // property.
                if (value != null && _functions.TryGetValue(value, out var function))
                {
                    NavigationService.NavigateAsync($"FunctionDetailsPage?bookingId={function.BookingId}&functionId={function.FunctionId}");
                }
            }
        }

        public DelegateCommand<VisibleDatesChangedEventArgs> DateChangedCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (Functions.Count == 0)
            {
                LoadRange(_start, _end);
            }
        }

        protected override void Update()
        {
            LoadRange(_start, _end);
        }

        private async void LoadRange(DateTime start, DateTime end)
        {
            // A range requested while a load is running is dropped, not queued, and _start and
            // _end keep the earlier range.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            UserDialogs.Instance.ShowLoading("Updating schedule...");
            _start = start;
            _end = end;

            var result = await _bookingService.GetRangeFunctions(start, end);
            IsBusy = false;
            UserDialogs.Instance.HideLoading();
            // On a null result the previous appointments stay on screen.
            if (result == null)
            {
                await UserDialogs.Instance.AlertAsync("Can't load the functions.", "Ooops, something went wrong!");
                return;
            }

            Functions.Clear();
            _functions.Clear();
            foreach (var i in result)
            {
                // Both times are time-of-day offsets added to the start date's midnight, so
                // StartTime 09:30 and EndTime 11:00 give 09:30 to 11:00 on StartDate's day.
                var appointment = new ScheduleAppointment
                {
                    StartTime = i.StartDate.Date + i.StartTime,
                    EndTime = i.StartDate.Date + i.EndTime,
                    Subject = i.Name
                };
                _functions[appointment] = i;
                Functions.Add(appointment);
            }
        }
    }
}
