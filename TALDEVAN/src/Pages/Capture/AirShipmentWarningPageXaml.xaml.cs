/*
 * Ties an otherwise empty page to the air shipment warning view model.
 */
using Xamarin.Forms;
using TALDEVAN.ViewModels.Capture;


namespace TALDEVAN.Pages.Capture
{
    public class AirShipmentWarningPageXaml : BaseContentPage<AirShipmentWarningViewModel>
    {
        public AirShipmentWarningPageXaml()
        {
        }
    }
}
