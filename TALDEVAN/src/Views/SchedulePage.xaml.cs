/*
 * Code-behind for a schedule page that passes a tapped cell's appointment to the page's view model
 * as its selected appointment.
 */
using Syncfusion.SfSchedule.XForms;
using TALDEVAN.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace TALDEVAN.Views
{
    public partial class SchedulePage : ContentPage
    {
        public SchedulePage()
        {
            InitializeComponent();
        }

        private void Handle_CellTapped(object sender, CellTappedEventArgs e)
        {
            // A tapped object that is not a ScheduleAppointment becomes null through the as cast.
            var selectedItem = e.Appointment;
            (BindingContext as SchedulePageViewModel).SelectedAppointment = selectedItem as ScheduleAppointment;
        }
    }
}
