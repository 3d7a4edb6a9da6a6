/*
 * A compact booking row for lists, deserialized from the same keys as Booking, with two computed
 * properties that are never serialized. DaysAmount truncates the span between the end and start
 * values to whole days and falls back to 1 only when the two are exactly equal. For example, start
 * 00:00 and end 00:00 two days later gives 2, while start 00:00 and end 12:00 on the same day
 * gives 0, because 0.5 is truncated. An end value before the start gives a negative count.
 */
using TALDEVAN.Logic.Enums;
using Humanizer;
using Newtonsoft.Json;
using System;

namespace TALDEVAN.Logic.Models
{
    public class BookingListItem
    {
        [JsonProperty(PropertyName = "EvtID")]
        public int BookingId { get; set; }

        [JsonProperty(PropertyName = "EvtName")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "EvtStart")]
        public DateTime StartDate { get; set; }

        [JsonProperty(PropertyName = "EvtEnd")]
        public DateTime EndDate { get; set; }

        [JsonProperty(PropertyName = "ConfDate")]
        public DateTime? ConfirmationDate { get; set; }

        [JsonProperty(PropertyName = "EvtStatus")]
        public BookingStatus Status { get; set; }

        /// <summary>
        /// Humanizer turns the enum value into readable words for display; JsonIgnore keeps it out
        /// of JSON.
        /// </summary>
        [JsonIgnore]
        public string StatusString => Status.Humanize();

        /// <summary>
        /// A suggested amount of days for this booking
        /// </summary>
        [JsonIgnore]
        public int DaysAmount => EndDate != StartDate ? (int)(EndDate - StartDate).TotalDays : 1;
    }
}
