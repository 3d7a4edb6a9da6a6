/*
 * Xamarin.Forms page whose layout comes entirely from its XAML.
 */
using Xamarin.Forms;
using Syncfusion.SfCalendar.XForms;
using Prism.Mvvm;

namespace TALDEVAN.Views
{
    public partial class CalendarPage : ContentPage
    {
        public CalendarPage()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
