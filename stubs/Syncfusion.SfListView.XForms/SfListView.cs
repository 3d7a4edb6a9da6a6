// Stand-in for Syncfusion's SfListView (not served): its items drawn one under the other from the
// item template (a Forms bindable layout), with the selection calls the pages make.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        Height
    }

    public enum Orientation
    {
        Vertical
    }

    public class SwipeEndedEventArgs : EventArgs
    {
    }

    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(SfListView), null, propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(((SfListView)b).Content, (IEnumerable)n));

        public SfListView()
        {
            Content = new StackLayout();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => BindableLayout.GetItemTemplate(Content);
            set => BindableLayout.SetItemTemplate(Content, value);
        }

        public AutoFitMode AutoFitMode { get; set; }

        public Orientation Orientation { get; set; }

        /// <summary>
        /// Tapping an item selects nothing in this stub, so SelectedItems changes only through
        /// SelectAll or the caller; Syncfusion's list view selects an item when it is tapped.
        /// </summary>
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public void SelectAll()
        {
            foreach (var item in ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                SelectedItems.Add(item);
            }
        }
    }
}
