/*
 * Code-behind for a page with two button handlers: one leaves the page and resumes continuous
 * scanning, the other pops the modal.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorScanningScanningPage : ErrorScanningPageXaml
	{
		public ErrorScanningScanningPage () : base()
		{
			// Uses the shared view model from the locator instead of creating a new one.
			ViewModel = Views.ViewModelLocator.Instance.ErrorScanningViewModel;
			InitializeComponent();
		}

		async void ResumeScanningClicked(object sender, EventArgs e)
		{
			// The pop is awaited first, so scanning resumes only after this page has left the
			// navigation stack.
			await Services.NavigationService.Instance.PopAsync();
			ViewModel.ResumeContinuousScanning();
		}

		async void StopScanClicked(object sender, EventArgs e)
		{
			// Only pops the modal, and scanning is not resumed here.
			await Services.NavigationService.Instance.PopModalAsync();
		}
	}
}
