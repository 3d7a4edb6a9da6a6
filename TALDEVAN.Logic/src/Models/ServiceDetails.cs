/*
 * One detail line of a function's service, tied to a function and a service item by id and to a
 * setup entry by ServiceDetailsSetupId.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class ServiceDetails
    {
        [JsonProperty(PropertyName = "ServDetID")]
        public int ServiceDetailsId { get; set; }

        [JsonProperty(PropertyName = "FunctID")]
        public int FunctionId { get; set; }

        [JsonProperty(PropertyName = "ServItemID")]
        public int ServiceItemId { get; set; }

        [JsonProperty(PropertyName = "ServDetName")]
        public string Description { get; set; }

        /// <summary>
        /// There is no JsonProperty, so this is read from a "DisplayIDX" key; ServiceItem has a
        /// field of the same name.
        /// </summary>
        public int DisplayIDX { get; set; }

        [JsonProperty(PropertyName = "ServDetSetupID")]
        public int ServiceDetailsSetupId { get; set; }

        /// <summary>
        /// Details is filled independently of ServiceDetailsSetupId and stays null unless the
        /// payload has a "Details" object.
        /// </summary>
        public ServiceDetailsSetup Details { get; set; }
    }
}
