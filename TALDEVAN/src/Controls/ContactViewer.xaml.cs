/*
 * Shows a Contact with a heading inside a reusable view, exposing both as bindable properties
 * whose CLR wrappers only read and write the stored values.
 */
using TALDEVAN.Logic.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactViewer : ContentView
    {
        /// <summary>
        /// Both default to two-way binding, so values changed through the view's own bindings flow
        /// back to the bound source; Contact starts as null.
        /// </summary>
        public static readonly BindableProperty ContactProperty = BindableProperty.Create(nameof(Contact), typeof(Contact), typeof(ContactViewer), null, BindingMode.TwoWay);
        public static readonly BindableProperty ContactTitleProperty = BindableProperty.Create(nameof(ContactTitle), typeof(string), typeof(ContactViewer), "Contact:", BindingMode.TwoWay);

        public ContactViewer()
        {
            InitializeComponent();
        }

        public string ContactTitle
        {
            get => (string)GetValue(ContactTitleProperty); set => SetValue(ContactTitleProperty, value);
        }

        public Contact Contact
        {
            get => (Contact)GetValue(ContactProperty); set => SetValue(ContactProperty, value);
        }
    }
}
