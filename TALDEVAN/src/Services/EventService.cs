/*
 * Turns shipment data fetched from the platform's IInteractive implementation into a
 * ShipmentDetailModel. GetDHLiShipment copies the header fields one by one. It then builds an
 * EventStatus list from the status entries and parses the local date text into a DateTime.
 * Although it is declared async, it contains no await, so it runs to completion on the caller's
 * thread.
 */
using TALDEVAN.Interfaces;
using static TALDEVAN.Models.EventModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALDEVAN.Services
{
    public class EventService : BaseViewModel
    {
        private static EventService _instance;
        public static EventService Instance => _instance ?? (_instance = new EventService());

        public async Task<ShipmentDetailModel> GetDHLiShipment(string referenceNumber)
        {
            var details = new ShipmentDetailModel();

            // The service is resolved as a global instance, so each call reuses the same platform
            // object.
            var iis = DependencyService.Get<IInteractive>(DependencyFetchTarget.GlobalInstance).GetDHLiShipment(referenceNumber);

            // When the lookup is not valid, the method returns an empty model with default fields
            // rather than null.
            if (iis.valid)
            {
                details.DestinationCity = iis.destinationCity;
                details.DestinationCode = iis.destinationCode;
                details.DestinationCountry = iis.destinationCountry;
                details.Housebill = iis.housebill;
                details.HousebillOriginal = iis.housebillOriginal;
                details.LatestStatCode = iis.latestStatCode;
                details.LatestStatDate = iis.latestStatDate;
                details.OriginCity = iis.originCity;
                details.OriginCode = iis.originCode;
                details.OriginCountry = iis.originCountry;
                details.ShipmentId = iis.shipmentId;
                details.ShipmentType = iis.shipmentType;
                details.TotalPieces = iis.totalPieces;
                details.TotalVolume = iis.totalVolume;
                details.TotalWeight = iis.totalWeight;

                var eventstats = new List<ShipmentDetailModel.EventStatus>();
                // The list keeps the order of the incoming status entries.
                foreach (var f in iis.statusses)
                {
                    var eventstat = new ShipmentDetailModel.EventStatus();

                    eventstat.FlightNumber = f.flightNumber;
                    eventstat.Location = f.location;
                    eventstat.StatusGmtDate = f.statusGmtDate;


                    DateTime gmtdate;
                    DateTime.TryParse(f.statusGmtDate, out gmtdate);
                    eventstat.StatusGmtDate = f.statusGmtDate;

                    DateTime localdate;
                    // TryParse uses the current culture; for text it cannot parse, localdate stays
                    // DateTime.MinValue and that value is stored.
                    DateTime.TryParse(f.statusLocalDate, out localdate);
                    eventstat.StatusLocalDate = localdate;

                    eventstat.StatusName = f.statusName;

                    eventstats.Add(eventstat);
                }

                details.Statusses = eventstats;
            }

            return details;
        }
    }
}
