/*
 * Page that shows event check results: it sets its view model's IsVisible flag on appearing and
 * disappearing, clears list selection, and forwards taps on item views to each item's edit
 * command.
 */
using System;
using System.Threading.Tasks;
using static TALDEVAN.ViewModels.ProcessDriven.CheckEventsResultViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckEventsResultPage
    {
        public CheckEventsResultPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Yielding returns control to the caller first, so IsVisible is set only after
            // OnAppearing has returned.
            await Task.Yield();
            ViewModel.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsVisible = false;
        }

        private void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps rows from staying highlighted.
            resultLstV.SelectedItem = null;
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            if (!(sender is View view)) return;
            // The cast throws if the tapped view's BindingContext is not an
            // EventCheckListItemViewModel.
            var vm = (EventCheckListItemViewModel) view.BindingContext;
            vm.EditEventCommand.Execute(null);
        }
    }
}
