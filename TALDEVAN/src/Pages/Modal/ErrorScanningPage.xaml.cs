/*
 * Code-behind for a modal page that takes its view model from the shared locator instance and
 * hands three button clicks to that view model's async resume, stop and force-reference
 * operations.
 */
using TALDEVAN.Framework;
using TALDEVAN.ViewModels;
using System;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorScanningPage : ErrorScanningPageXaml
    {
        public ErrorScanningPage()
        {
            ViewModel = SingletonBase<ViewModelLocator>.Instance.ErrorScanningViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Event handlers must return void, so a failure in the awaited call is rethrown on the UI
        /// context.
        /// </summary>
        async void ResumeScanningClicked(object sender, EventArgs e)
        {
            await ViewModel.ResumeScanning();
        }

        async void StopScanClicked(object sender, EventArgs e)
        {
            await ViewModel.StopScan();
        }

        async void ForceReferenceClicked(object sender, EventArgs e)
        {
            await ViewModel.ForceReferenceUsage();
        }
    }
}
