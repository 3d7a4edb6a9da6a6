/*
 * Setup entry that gives a detail line its description and a sort order.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class ServiceDetailsSetup
    {
        /// <summary>
        /// This reads "ServDetID", the same key ServiceDetails uses for its own id.
        /// </summary>
        [JsonProperty(PropertyName = "ServDetID")]
        public int ServiceDetailsSetupId { get; set; }

        [JsonProperty(PropertyName = "ServOrder")]
        public int Order { get; set; }

        public string Description { get; set; }
    }
}
