/*
 * Code-behind for a history list that passes reload taps, pull-to-refresh and item selection to
 * the view model, and asks for confirmation before the back button leaves the app.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TALDEVAN.i18n;
using TALDEVAN.Tools;

namespace TALDEVAN.Pages.Capture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : HistoryPageXaml
    {
        public HistoryPage()
        {
            InitializeComponent();
        }
        async void OnReloadTapped(object sender, EventArgs e)
        {
            await ViewModel.Synchronize();
            return;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with null, and this return
            // keeps that second call from opening anything.
            if (e.SelectedItem == null)
                return;

            ((ListView)sender).SelectedItem = null;
            ViewModel.OpenEventCommand.Execute(e.SelectedItem);
        }

        async void OnRefresh(object sender, EventArgs e)
        {
            ListView list = (ListView)sender;

            await ViewModel.InitViewModel();

            // The refresh spinner is turned off only after the reload finishes.
            list.IsRefreshing = false;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true handles the press and keeps the page open, so the normal back action
            // runs only when ConfirmAppQuit returns true.
            return !this.ConfirmAppQuit();
        }
    }
}
