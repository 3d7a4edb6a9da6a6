/*
 * Page code-behind that reinitializes its view model on each appearance and copies a tapped list
 * row's text into the view model.
 */
using TALDEVAN.i18n;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensePlatePage : LicensePlatePageXaml
    {
        public LicensePlatePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.Init();
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with a null item, which this
            // check ignores.
            if (e.SelectedItem == null)
            {
                return;
            }

            ViewModel.SelectedPlateNumber = e.SelectedItem.ToString();
            // Deselecting lets the same row be tapped again.
            PlateNumberList.SelectedItem = null;
        }
    }
}
