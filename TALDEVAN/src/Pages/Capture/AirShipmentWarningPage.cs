/*
 * Code-behind for a compiled XAML page that, once built, adds its event-type picker to a
 * collection inherited from its base page.
 */
namespace TALDEVAN.Pages.Capture
{
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirShipmentWarningPage : AirShipmentWarningPageXaml
    {
        public AirShipmentWarningPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because EventTypePicker is only assigned when
            // the XAML is loaded.
            this._pickersToDetach.Add(this.EventTypePicker);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
