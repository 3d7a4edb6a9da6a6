/*
 * Maps a service category from the JSON. Here "ServType" carries the text description, not the
 * integer id it holds in ServiceSetup.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class ServiceType
    {
        #region Properties

        [JsonProperty(PropertyName = "ServTypeID")] public int ServiceTypeId { get; set; }

        [JsonProperty(PropertyName = "ServType")] public string Description { get; set; }

        [JsonProperty(PropertyName = "ServTypeOrder")] public int OrderNo { get; set; }

        [JsonProperty(PropertyName = "HeaderType")] public int HeaderTypeId { get; set; }

        public HeaderType Header { get; set; }

        #endregion
    }
}
