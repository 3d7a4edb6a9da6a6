/*
 * Declares a shipment page that adds nothing of its own to BaseContentPage specialised for
 * GetShipmentViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TALDEVAN.ViewModels;

namespace TALDEVAN.Pages
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public class GetShipmentXaml : BaseContentPage< GetShipmentViewModel>
	{
		public GetShipmentXaml()
		{

		}
	}
}
