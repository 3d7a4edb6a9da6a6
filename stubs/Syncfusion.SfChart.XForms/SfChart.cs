// Stand-in for Syncfusion's SfChart (not served): the chart's look is kept as set, and each series
// is written as a line of text, "Label: x = y, ...", redrawn when its points change.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum DateTimeIntervalType
    {
        Days
    }

    public class ChartTitle
    {
    }

    public class ChartAxisTitle
    {
    }

    public class ChartLineStyle
    {
        public Color StrokeColor { get; set; }
    }

    public class ChartAxisLabelStyle
    {
        public Color TextColor { get; set; }
    }

    public class ChartLegendLabelStyle
    {
        public Color TextColor { get; set; }
        public Thickness Margin { get; set; }
        public double FontSize { get; set; }
    }

    public class ChartLegend
    {
        public bool IsIconVisible { get; set; }
        public double IconHeight { get; set; }
        public double IconWidth { get; set; }
        public ChartLegendLabelStyle LabelStyle { get; set; }
    }

    public class ChartAxis
    {
        public ChartAxisTitle Title { get; set; }
        public ChartLineStyle AxisLineStyle { get; set; }
        public ChartAxisLabelStyle LabelStyle { get; set; }
        public double Interval { get; set; }
    }

    public class DateTimeCategoryAxis : ChartAxis
    {
        public DateTimeIntervalType IntervalType { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
    }

    public class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(ChartSeries), null, propertyChanged: OnItemsSourceChanged);

        internal event EventHandler PointsChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Color Color { get; set; }
        public string Label { get; set; }
        public bool EnableAnimation { get; set; }
        public double AnimationDuration { get; set; }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }

        internal string Text => $"{Label}: " + string.Join(", ", (ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            .Select(point => $"{Format(Value(point, XBindingPath))} = {Value(point, YBindingPath)}"));

        static object Value(object point, string path) => point.GetType().GetProperty(path).GetValue(point);

        static object Format(object x) => x is DateTime day ? day.ToString("ddd dd") : x;

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var series = (ChartSeries)bindable;
            if (newValue is INotifyCollectionChanged points)
            {
                points.CollectionChanged += (s, e) => series.PointsChanged?.Invoke(series, EventArgs.Empty);
            }
            series.PointsChanged?.Invoke(series, EventArgs.Empty);
        }
    }

    public class StackingColumnSeries : ChartSeries
    {
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public class SfChart : ContentView
    {
        readonly StackLayout _lines = new StackLayout();

        public SfChart()
        {
            Content = _lines;
            Series.CollectionChanged += (s, e) =>
            {
                foreach (ChartSeries series in e.NewItems ?? new ChartSeries[0])
                {
                    SetInheritedBindingContext(series, BindingContext);
                    series.PointsChanged += (o, a) => Draw();
                }
                Draw();
            };
        }

        /// <summary>
        /// These look settings are only stored and Draw never reads them, whereas Syncfusion's
        /// SfChart paints its plot area, title, legend and axes from them.
        /// </summary>
        public Color AreaBackgroundColor { get; set; }
        public Color AreaBorderColor { get; set; }
        public double AreaBorderWidth { get; set; }
        public ChartTitle Title { get; set; }
        public ChartLegend Legend { get; set; }
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var series in Series)
            {
                SetInheritedBindingContext(series, BindingContext);
            }
        }

        void Draw()
        {
            _lines.Children.Clear();
            foreach (var series in Series)
            {
                // A stacking column series is written as the same line of text as any other series
                // here; Syncfusion's chart stacks its columns over one another.
                _lines.Children.Add(new Label { Text = series.Text });
            }
        }
    }
}
