using TALDEVAN.Framework;
using TALDEVAN.Managers;
using TALDEVAN.Tools;
using TALDEVAN.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Capture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : HomePageXaml
    {
        public HomePage()
        {
            InitializeComponent();
            
            BtnLastReference.GestureRecognizers.Add(new TapGestureRecognizer
            {
	            Command = new Command(async view =>
	            {
		            if (ViewModel.IsBusy)
			            return;

		            ViewModel.IsBusy = true;
		            // IsBusy is set before the push so a second tap during navigation returns
		            // early; it is cleared only after PushAsync completes, and an exception there
		            // would leave it set.
		            await Navigation.PushAsync(new ChooseScanActionPage());
		            ViewModel.IsBusy = false;
	            }),
	            NumberOfTapsRequired = 1
            });
        }

        /// <summary>
        /// Constructor to launch scan barcode screen directly after homepage appears
        /// </summary>
        /// <param name="directScan"></param>
        public HomePage(bool directScan) : this()
        {
            // This runs after the default constructor, so the page's controls and the tap
            // recognizer exist before the scan command executes.
            if (directScan)
            {
                ViewModel.ScanBarcodeCommand.Execute(null);
            }
        }

        protected override async void OnAppearing()
        {
            // Init is awaited before base.OnAppearing, so the base call and the reset below wait
            // until initialisation finishes.
            await ViewModel.Init();
            base.OnAppearing();
            
            // Clear view model
            ViewModelLocator.Instance.CaptureEventViewModel.ClearViewModel();

            // Display reference button if last scan completed
            ViewModel.HasLastScan = CaptureEventManager.Instance.HasLastScan;
        }

        private async void EnterManually(object sender, System.EventArgs eventArgs)
        {
	        await ViewModel.EnterManually();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true cancels the back press, so back is consumed whenever quitting is not
            // confirmed.
            return !this.ConfirmAppQuit();
        }
    }
}
