/*
 * Hosts a XAML-defined view that exposes a bindable Customer property, so a page can bind a
 * customer to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALDEVAN.Logic.Models;

namespace TALDEVAN.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerViewer : ContentView
    {
        public CustomerViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with no default or change callback, so Customer starts null.
        /// </summary>
        public static readonly BindableProperty CustomerProperty =
            BindableProperty.Create("Customer", typeof(Customer), typeof(CustomerViewer));

        public Customer Customer
        {
            get
            {
                // Reads through the bindable store, so values set by bindings are returned here.
                return (Customer)GetValue(CustomerProperty);
            }
            set
            {
                SetValue(CustomerProperty, value);
            }
        }
    }
}
