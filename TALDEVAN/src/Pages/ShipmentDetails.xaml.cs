/*
 * Builds an event query payload, from either the capture manager's last scan or a submitted event,
 * and passes it to the view model's Init when the page appears. If neither source has data, the
 * payload stays null and Init is never called.
 */
using System;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShipmentDetails : ShipmentDetailsXaml
	{
		public const double EventRowHeight = 50;


		private EventQueryPayloadModel _payload;


		public ShipmentDetails()
		{
			InitializeComponent();

            // A missing last result or a missing scan result both yield null here, so the page
            // shows without a query.
            var scanResult = SingletonBase<CaptureEventManager>.Instance.LastResult?.ScanResult;
			if(scanResult == null) return;
            // The scanned reference becomes the only entry, marked Original.
            _payload = new EventQueryPayloadModel
            {
                RefType = scanResult.RefType,
                RefNumber = scanResult.RefNumber,
                References = new System.Collections.Generic.List<ReferenceType> {
                    new ReferenceType { Kind = ReferenceKind.Original,Type = scanResult.RefType,Number = scanResult.RefNumber}
                }
            };


        }

		public ShipmentDetails(TALDEVAN.Models.EventModel.EventSubmitModel eventSubmitModel)
		{
			InitializeComponent();
			if(eventSubmitModel == null) return;
			_payload = new EventQueryPayloadModel {
				RefType = eventSubmitModel.RefType,
				RefNumber = eventSubmitModel.RefNumber,
				References = eventSubmitModel.References
			};
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			if (_payload != null)
				await ViewModel.Init(_payload);
		}
	}
}
