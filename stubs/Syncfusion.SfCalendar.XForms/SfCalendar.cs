// Stand-in for Syncfusion's SfCalendar (not served): plain Forms views showing the month with
// "<" / ">" buttons, its days as a list to pick from (a * per event), and the picked day's inline events.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class CalendarInlineEvent
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject { get; set; }
    }

    public class CalendarEventCollection : ObservableCollection<CalendarInlineEvent>
    {
    }

    public class SfCalendar : ContentView
    {
        class Day
        {
            public DateTime Date { get; set; }
            public string Text { get; set; }
            public override string ToString() => Text;
        }

        public static readonly BindableProperty NullableSelectedDateProperty = BindableProperty.Create(nameof(NullableSelectedDate),
            typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfCalendar)b).Show((DateTime?)n ?? DateTime.Today));

        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource),
            typeof(CalendarEventCollection), typeof(SfCalendar), null, propertyChanged: OnDataSourceChanged);

        readonly Label _month = new Label();
        readonly ListView _days = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };
        readonly StackLayout _events = new StackLayout();
        DateTime _shown = DateTime.Today;

        public SfCalendar()
        {
            _days.ItemTemplate.SetBinding(TextCell.TextProperty, nameof(Day.Text));
            _days.ItemSelected += (s, e) =>
            {
                if (e.SelectedItem is Day day && day.Date != NullableSelectedDate?.Date)
                {
                    NullableSelectedDate = day.Date;
                }
            };
            var previous = new Button { Text = "<" };
            var next = new Button { Text = ">" };
            previous.Clicked += (s, e) => Show(_shown.AddMonths(-1));
            next.Clicked += (s, e) => Show(_shown.AddMonths(1));
            Content = new StackLayout { Children = { new StackLayout { Orientation = StackOrientation.Horizontal, Children = { previous, _month, next } }, _days, _events } };
            Show(_shown);
        }

        public DateTime? NullableSelectedDate
        {
            get => (DateTime?)GetValue(NullableSelectedDateProperty);
            set => SetValue(NullableSelectedDateProperty, value);
        }

        public CalendarEventCollection DataSource
        {
            get => (CalendarEventCollection)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        /// <summary>
        /// A plain property here, so it cannot be bound and changing it redraws nothing until Show
        /// runs again, unlike SfCalendar's bindable ShowInlineEvents.
        /// </summary>
        public bool ShowInlineEvents { get; set; }

        static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var calendar = (SfCalendar)bindable;
            if (newValue is CalendarEventCollection events)
            {
                events.CollectionChanged += (s, e) => calendar.Show(calendar._shown);
            }
            calendar.Show(calendar._shown);
        }

        void Show(DateTime month)
        {
            _shown = month;
            _month.Text = month.ToString("MMMM yyyy");
            var events = DataSource?.ToList() ?? new System.Collections.Generic.List<CalendarInlineEvent>();
            var first = new DateTime(month.Year, month.Month, 1);
            var days = Enumerable.Range(0, DateTime.DaysInMonth(month.Year, month.Month)).Select(i => first.AddDays(i))
                .Select(d => new Day { Date = d, Text = d.ToString("ddd dd") + new string('*', events.Count(e => e.StartTime.Date == d)) }).ToList();
            _days.ItemsSource = days;
            var selected = NullableSelectedDate?.Date;
            _days.SelectedItem = days.FirstOrDefault(d => d.Date == selected);
            _events.Children.Clear();
            foreach (var e in events.Where(e => ShowInlineEvents && e.StartTime.Date == selected).OrderBy(e => e.StartTime))
            {
                _events.Children.Add(new Label { Text = $"{e.StartTime:HH:mm}-{e.EndTime:HH:mm} {e.Subject}" });
            }
        }
    }
}
