/*
 * Sizes the container list to fit all its rows when the page appears, and clears each row
 * selection right after it happens so no row stays selected.
 */
using TALDEVAN.Tools;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContainerSelectionPage : TALDEVAN.Pages.ContainerSelectionPageXaml
    {
        public ContainerSelectionPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await TaskHelper.RunOnMainThread(() =>
            {
                // Example: 5 containers with a RowHeight of 40 request a height of 200.
                ContainerListView.HeightRequest = ContainerListView.RowHeight * ViewModel.ContainersList.Count;
            });
        }

        private void ContainerListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with null, and this check ends
            // that second call.
            if (e.SelectedItem == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;
        }
    }
}
