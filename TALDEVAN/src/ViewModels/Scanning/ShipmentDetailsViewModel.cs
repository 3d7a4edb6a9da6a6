/*
 * Loads one shipment's details for display and derives, from its status list, the height needed
 * for the status rows.
 */
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Managers;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services.WebApi;

namespace TALDEVAN.ViewModels.Scanning
{
    public class ShipmentDetailsViewModel : BaseViewModel
    {
        public const double EventRowHeight = 50.0;

        private ShipmentDetailModel _shipment;
        private int _statusRowcount;

        public ShipmentDetailModel Shipment
        {
            get => _shipment;
            set
            {
                SetPropertyChanged(ref _shipment, value);
                // A null status list counts as zero rows.
                StatusRowcount = value.Statusses == null ? 0 : value.Statusses.Count();
            }
        }

        public int StatusRowcount
        {
            // Returns a height rather than a count, so 3 statuses give 3 * 50 = 150.
            get => _statusRowcount * (int) EventRowHeight;
            set => SetPropertyChanged(ref _statusRowcount, value);
        }
        
        public async Task Init(EventQueryPayloadModel search)
        {
            // While a load is in progress, further calls return at once.
            if (IsBusy)
            {
                return;
            }

            using (new Busy(this))
            {
                ShipmentDetailModel shipment = await EventService.Instance.GetShipmentData(search);
                // A null result leaves the shipment already shown in place.
                if (shipment != null)
                    Shipment = shipment;
            }
        }
    }
}
