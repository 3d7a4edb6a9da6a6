/*
 * Shows a single submitted event as a compiled XAML view that binds directly to the event model it
 * is given.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static TALDEVAN.Models.EventModel;

namespace TALDEVAN.Pages.Capture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaptureEventItem : ContentView
    {
        public CaptureEventItem(EventSubmitModel eventItem)
        {
            InitializeComponent();

            // Set after InitializeComponent so the child elements built from XAML inherit this
            // model as their binding source.
            BindingContext = eventItem;
        }
    }
}
