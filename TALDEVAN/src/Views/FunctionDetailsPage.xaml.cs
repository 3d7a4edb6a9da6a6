/*
 * Page code that, whenever its view model reports FunctionLoaded, briefly selects every row of
 * ServiceItemsList and then clears that selection.
 */
using TALDEVAN.Logic.Models;
using TALDEVAN.ViewModels;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using TALDEVAN.Controls;

namespace TALDEVAN.Views
{
    public partial class FunctionDetailsPage
    {
        private FunctionDetailsPageViewModel _viewModel;
        public FunctionDetailsPage()
        {
            InitializeComponent();
            // The handler is attached only if InitializeComponent has already set a
            // FunctionDetailsPageViewModel as the binding context; otherwise _viewModel stays null
            // and nothing is subscribed.
            if(this.BindingContext is FunctionDetailsPageViewModel viewModel)
            {
                _viewModel = viewModel;
                _viewModel.FunctionLoaded += async (sender, e) =>
                {
                    await Task.Delay(200);
                    ServiceItemsList.SelectAll();
                    await Task.Delay(50);
                    // After the 200 ms and 50 ms waits, the list is left with no row selected.
                    ServiceItemsList.SelectedItems.Clear();
                };
            }
        }

        private async void OnSwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            await Task.Delay(500);
        }
    }
}
