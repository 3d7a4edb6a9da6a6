// Stand-in for Syncfusion's SfSchedule (not served): a day view in plain Forms views, the day with
// "<" / ">" buttons (which raise VisibleDatesChangedCommand) and the day's appointments as a list;
// selecting one is the tap on its cell (SelectedDate, CellTapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public enum ScheduleView
    {
        DayView
    }

    public class ScheduleAppointment
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject { get; set; }
        public override string ToString() => $"{StartTime:HH:mm}-{EndTime:HH:mm} {Subject}";
    }

    public class CellTappedEventArgs : EventArgs
    {
        public object Appointment { get; set; }
    }

    public class VisibleDatesChangedEventArgs : EventArgs
    {
        public List<DateTime> VisibleDates { get; set; }
    }

    public class SfSchedule : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource),
            typeof(IEnumerable), typeof(SfSchedule), null, propertyChanged: OnDataSourceChanged);

        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate),
            typeof(DateTime?), typeof(SfSchedule), null, BindingMode.TwoWay);

        public static readonly BindableProperty VisibleDatesChangedCommandProperty = BindableProperty.Create(nameof(VisibleDatesChangedCommand),
            typeof(ICommand), typeof(SfSchedule));

        readonly Label _day = new Label();
        readonly ListView _appointments = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };
        DateTime _shown = DateTime.Today;

        public SfSchedule()
        {
            _appointments.ItemTemplate.SetBinding(TextCell.TextProperty, ".");
            _appointments.ItemSelected += (s, e) =>
            {
                if (e.SelectedItem is ScheduleAppointment appointment)
                {
                    _appointments.SelectedItem = null;
                    SelectedDate = appointment.StartTime;
                    CellTapped?.Invoke(this, new CellTappedEventArgs { Appointment = appointment });
                }
            };
            var previous = new Button { Text = "<" };
            var next = new Button { Text = ">" };
            previous.Clicked += (s, e) => MoveTo(_shown.AddDays(-1));
            next.Clicked += (s, e) => MoveTo(_shown.AddDays(1));
            Content = new StackLayout { Children = { new StackLayout { Orientation = StackOrientation.Horizontal, Children = { previous, _day, next } }, _appointments } };
            Show();
        }

        public event EventHandler<CellTappedEventArgs> CellTapped;

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public ICommand VisibleDatesChangedCommand
        {
            get => (ICommand)GetValue(VisibleDatesChangedCommandProperty);
            set => SetValue(VisibleDatesChangedCommandProperty, value);
        }

        /// <summary>
        /// Only a day view exists here, and this value is stored and ignored, whereas Syncfusion's
        /// schedule also switches to its week, work-week and month views.
        /// </summary>
        public ScheduleView ScheduleView { get; set; }

        static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var schedule = (SfSchedule)bindable;
            if (newValue is INotifyCollectionChanged appointments)
            {
                appointments.CollectionChanged += (s, e) => schedule.Show();
            }
            schedule.Show();
        }

        void MoveTo(DateTime day)
        {
            _shown = day;
            Show();
            VisibleDatesChangedCommand?.Execute(new VisibleDatesChangedEventArgs { VisibleDates = new List<DateTime> { day } });
        }

        void Show()
        {
            _day.Text = _shown.ToString("dddd dd MMMM yyyy");
            // Only ScheduleAppointment items that start on the shown day are listed. Any other
            // item in DataSource is skipped.
            _appointments.ItemsSource = DataSource?.OfType<ScheduleAppointment>().Where(a => a.StartTime.Date == _shown).OrderBy(a => a.StartTime).ToList();
        }
    }
}
