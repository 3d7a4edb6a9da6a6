/*
 * Maps a scheduled service slot from the backend JSON. StartTime and EndTime are read as TimeSpan
 * values. Description, Header and ServiceNotes have no JsonProperty, so they bind by property
 * name. Each id sits alongside its related object.
 */
using System;
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class ServiceTime
    {
        #region Properties

        [JsonProperty(PropertyName = "ServTimeID")] public int ServiceTimeId { get; set; }

        [JsonProperty(PropertyName = "FunctID")] public int FunctionId { get; set; }

        [JsonProperty(PropertyName = "ServDescID")] public int ServiceDesctiptionId { get; set; }

        public ServiceDescription Description { get; set; }

        [JsonProperty(PropertyName = "HeaderType")] public int HeaderTypeId { get; set; }

        public HeaderType Header { get; set; }

        [JsonProperty(PropertyName = "ServTime")] public TimeSpan StartTime { get; set; }

        [JsonProperty(PropertyName = "ServEndTime")] public TimeSpan EndTime { get; set; }

        public string ServiceNotes { get; set; }

        #endregion
    }
}
