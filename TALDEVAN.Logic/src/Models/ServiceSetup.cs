/*
 * Maps a service item from the backend JSON field names. ServiceType has no JsonProperty, so it
 * binds by its own name. Here "ServType" carries an integer id.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class ServiceSetup
    {
        #region Properties

        [JsonProperty(PropertyName = "ServItemID")] public int ServiceSetupId { get; set; }

        [JsonProperty(PropertyName = "ServType")] public int ServiceTypeId { get; set; }

        public ServiceType ServiceType { get; set; }

        [JsonProperty(PropertyName = "ServItemName")] public string Description { get; set; }

        [JsonProperty(PropertyName = "ServItemChrg")] public double Charge { get; set; }

        [JsonProperty(PropertyName = "TaxID")] public int TaxId { get; set; }

        #endregion
    }
}
