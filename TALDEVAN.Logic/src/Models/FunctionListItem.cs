/*
 * The function row returned by the day and range queries in BookingService. It uses the same keys
 * as Function, so it can be read from a function payload that has no details.
 */
using Newtonsoft.Json;
using System;

namespace TALDEVAN.Logic.Models
{
    public class FunctionListItem
    {
        [JsonProperty(PropertyName = "functid")]
        public int FunctionId { get; set; }

        [JsonProperty(PropertyName = "evtid")]
        public int BookingId { get; set; }

        [JsonProperty(PropertyName = "functname")]
        public string Name { get; set; }

        /// <summary>
        /// The date and the times are kept apart, so the full start is StartDate.Date plus
        /// StartTime, and the full end is StartDate.Date plus EndTime.
        /// </summary>
        [JsonProperty(PropertyName = "startdate")]
        public DateTime StartDate { get; set; }

        [JsonProperty(PropertyName = "starttime")]
        public TimeSpan StartTime { get; set; }

        [JsonProperty(PropertyName = "endtime")]
        public TimeSpan EndTime { get; set; }
    }
}
