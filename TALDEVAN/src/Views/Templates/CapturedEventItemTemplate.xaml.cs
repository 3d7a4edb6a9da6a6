/*
 * Shows one captured event as a view bound to its EventSubmitModel, and passes remove taps to an
 * optional handler supplied by the caller, along with the bound model.
 */
using static TALDEVAN.Models.EventModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CapturedEventItemTemplate : ContentView
    {
        public EventHandler<EventSubmitModel> RemoveClicked;
        public CapturedEventItemTemplate(EventSubmitModel evtModel, EventHandler<EventSubmitModel> removeItemClicked = null)
        {
            // The model is set before the XAML loads, so bindings resolve against it from the
            // start.
            BindingContext = evtModel;
            InitializeComponent();
            RemoveClicked = removeItemClicked;
        }
        void OnRemoveItemClicked(object sender, EventArgs e)
        {
            // With no handler the tap does nothing.
            RemoveClicked?.Invoke(sender, (EventSubmitModel)BindingContext);
        }


    }
}
