/*
 * Provides an equality rule for submitted events, which treats two events as equal when their
 * reference number and type match, plus a sort key for their scan code type.
 */
using System.Collections.Generic;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;

namespace TALDEVAN.Tools
{
    /// <summary>
    /// used for duplicated event checking and displaying list of events
    /// </summary>
    public class EventSortingHelper : IEqualityComparer<EventSubmitModel>
    {
        /// <summary>
        /// Null events, events with no scan result and QR codes all share key -2; Datamatrix gets
        /// -1; every other symbology uses its enum value.
        /// </summary>
        public static int GetScanCodeTypeIndex(EventSubmitModel eventModel)
        {
            if (eventModel == null || eventModel.ScanResult == null)
                return -2;

            BarCodeType barcodeType = eventModel.ScanResult.BarCodeType;

            switch (barcodeType)
            {
                case BarCodeType.QR: return -2;
                case BarCodeType.Datamatrix: return -1;
                default: return (int)barcodeType;
            }
        }

        public bool Equals(EventSubmitModel x, EventSubmitModel y)
        {
            return x.RefNumber == y.RefNumber && x.RefType == y.RefType;
        }

        public int GetHashCode(EventSubmitModel obj)
        {
            return base.GetHashCode();
        }
    }
}
