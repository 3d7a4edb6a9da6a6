/*
 * A Xamarin.Forms view that exposes one ServiceItem through a bindable Item property, so a page
 * can set or bind the item the view shows.
 */
using TALDEVAN.Logic.Models;
using Xamarin.Forms;

namespace TALDEVAN.Controls
{
    public partial class ServiceItemViewer : ContentView
    {
        /// <summary>
        /// It is registered with no default value or change callback, so Item stays null until it
        /// is set or bound.
        /// </summary>
        public static readonly BindableProperty ItemProperty =
            BindableProperty.Create(
                nameof(Item),
                typeof(ServiceItem),
                typeof(ServiceItemViewer));

        public ServiceItem Item
        {
            get { return (ServiceItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }



        public ServiceItemViewer()
        {
            InitializeComponent();
        }
    }
}
