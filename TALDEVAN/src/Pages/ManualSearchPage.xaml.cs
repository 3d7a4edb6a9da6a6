/*
 * Code-behind for the manual search page, shown as a modal. The search control's click and the
 * force-reference button pass the work to the view model. Going back closes the modal and then
 * restarts scanning.
 */
using System;
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using TALDEVAN.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualSearchPage : ManualSearchPageXaml
    {
        public ManualSearchPage()
        {
            InitializeComponent();
            ManualSearchCtl.SearchClicked += ManualReference;
        }

        private async void BackClicked(object sender, EventArgs e)
        {
            await NavigationService.Instance.PopModalAsync(animated: false);
            // Scanning restarts only after the awaited pop has finished.
            ScanManager.Instance.ResumeScanning();
        }

        private async void ManualReference(object sender, EventArgs eventArgs)
        {
            await ViewModel.ManualSearch();
        }

        private async void ForceReferenceClicked(object sender, EventArgs eventArgs)
        {
            await ViewModel.ForceReferenceClicked();
        }
    }
}
