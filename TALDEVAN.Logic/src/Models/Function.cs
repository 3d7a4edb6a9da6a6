/*
 * A single function within a booking, read from lowercase JSON keys by BookingService.GetFunction.
 * It links back to its booking, sales person, on-site contact and setup, and owns a collection of
 * service items. Each of these links is stored both as an id and as an optional object, and
 * nothing here keeps the two in step. The date comes from StartDate, and the times of day come
 * from the separate StartTime and EndTime values.
 */
using TALDEVAN.Logic.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TALDEVAN.Logic.Models
{
    public class Function
    {
        [JsonProperty(PropertyName = "functid")]
        public int FunctionId { get; set; }

        [JsonProperty(PropertyName = "evtid")]
        public int BookingId { get; set; }

        /// <summary>
        /// This back-reference and Booking.Functions can form an object cycle when both are filled.
        /// </summary>
        public Booking Booking { get; set; }

        [JsonProperty(PropertyName = "spid")]
        public int SalesPersonId { get; set; }

        public SalesPerson SalesPerson { get; set; }

        [JsonProperty(PropertyName = "functname")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "postfunctas")]
        public string PosFunctionAs { get; set; }

        [JsonProperty(PropertyName = "offsitelocation")]
        public string OfficialSiteLocation { get; set; }

        [JsonProperty(PropertyName = "functRoomId")]
        public int RoomId { get; set; }

        /// <summary>
        /// These three counts are independent integers, and nothing checks how they relate to one
        /// another.
        /// </summary>
        [JsonProperty(PropertyName = "functexpnumppl")]
        public int PeopleExpected { get; set; }

        [JsonProperty(PropertyName = "functgtdnumppl")]
        public int PeopleGuaranteed { get; set; }

        [JsonProperty(PropertyName = "functactnumppl")]
        public int PeopleAttended { get; set; }

        // Config ids
        [JsonProperty(PropertyName = "setuptype")]
        public int SetupId { get; set; }

        /// <summary>
        /// The Setup object is filled separately from SetupId; ServiceDetails is a single object
        /// here.
        /// </summary>
        public ServiceSetup Setup { get; set; }
        public ServiceDetails ServiceDetails { get; set; }

        /// <summary>
        /// Zero dates are rewritten before parsing, so these come back as DateTime.MinValue; they
        /// are null only when the key is missing or null.
        /// </summary>
        [JsonProperty(PropertyName = "functinitdate")]
        public DateTime? InitialDate { get; set; }

        [JsonProperty(PropertyName = "functconfdate")]
        public DateTime? ConfirmedDate { get; set; }

        [JsonProperty(PropertyName = "startdate")]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// This TimeSpan is read from a time-of-day value; StartDate.Date plus StartTime gives the
        /// full start moment.
        /// </summary>
        [JsonProperty(PropertyName = "starttime")]
        public TimeSpan StartTime { get; set; }

        [JsonProperty(PropertyName = "endtime")]
        public TimeSpan EndTime { get; set; }

        [JsonProperty(PropertyName = "timestat")]
        public int TimeStat { get; set; }

        [JsonProperty(PropertyName = "renttype")]
        public RentType RentType { get; set; }

        [JsonProperty(PropertyName = "setuptime")]
        public double SetupTimeFactor { get; set; }

        [JsonProperty(PropertyName = "knockdowntime")]
        public double KnockdownTimeFactor { get; set; }

        [JsonProperty(PropertyName = "onsitecontact")]
        public int OnSiteContactId { get; set; }

        /// <summary>
        /// This reads the "Contact" key, which is separate from the "onsitecontact" id above.
        /// </summary>
        [JsonProperty(PropertyName = "Contact")]
        public Contact OnSiteContact { get; set; }

        /// <summary>
        /// The items point back through ServiceItem.FunctionId; the collection stays null when the
        /// payload has no "ServiceItems".
        /// </summary>
        public ICollection<ServiceItem> ServiceItems { get; set; }
    }
}
