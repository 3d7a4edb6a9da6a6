/*
 * Resets a receiver's password from a settings page. Appearing loads the view model, tapping a
 * receiver asks it to reset that password and shows any returned message, and cancel closes the
 * page.
 */
using System;
using System.Collections.Generic;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsResetPassPage : SettingsResetPassPageXaml
	{
		public SettingsResetPassPage ()
		{
			InitializeComponent ();
		}

		private async void CancelBtn_Clicked(object sender, EventArgs e)
		{
			// A non-empty modal stack means the page can be closed as a modal; otherwise
			// navigation returns to the root page.
			if (NavigationService.Instance.ModalStack.Count > 0) {
				await NavigationService.Instance.PopModalAsync ();
			} else {
				await NavigationService.Instance.PopToRootAsync ();
			}
		}

		async void ReceiverItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection below raises this handler again with a null item, which this
			// guard ignores.
			if (e.SelectedItem == null) {
				return;
			}

			var pair = (KeyValuePair<string, string>)e.SelectedItem;

			// Reset password for the receiver
			var result = await ViewModel.ResetForReceiver (pair);
			if (!string.IsNullOrEmpty (result)) {
				// Double quotes are removed from the returned message before it is shown.
				await App.Current.MainPage.DisplayAlert (TALDEVANResource.settingsPagePasswordResetTitle, result.Replace("\"",  ""), TALDEVANResource.ok);
			}

			// Deselect the selected item
			ReceiverLstView.SelectedItem = null;
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing ();
			// Init runs every time the page appears.
			await ViewModel.Init ();
		}
	}
}
