/*
 * Menu page shown as the master pane: it binds to a NavigationViewModel, and when an item is
 * picked it either shows a notice (for the root entry) or lets the item navigate itself, then
 * clears the selection. The close button pops the current navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALDEVAN.ViewModels.Navigation;
using Xamarin.Essentials;

namespace TALDEVAN.Pages.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenu : ContentPage
    {
        public MainMenu()
        {
            InitializeComponent();
            BindingContext = new NavigationViewModel();
        }
         
        /// <summary>
        /// Clearing the selection at the end raises this handler again with a null SelectedItem,
        /// which the type check skips, so that second call does nothing.
        /// </summary>
        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (NavigationListView.SelectedItem is MainMenuItem item)
            {
                if (item.PageType == typeof(RootPage))
                {
                    await DisplayAlert("Hey", $"You are already here, on sample {item.Name}.", "OK");
                }
                else
                {
                    item.NavigateToMenuItem();
                }
                // Resetting the selection lets the same row be tapped again.
                NavigationListView.SelectedItem = null;
            }
        }

        private async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }
    }
}
