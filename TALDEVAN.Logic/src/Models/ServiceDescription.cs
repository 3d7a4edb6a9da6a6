/*
 * Catalogue entry describing a service with its default amount, filed under a header type.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class ServiceDescription
    {
        [JsonProperty(PropertyName = "ServDescID")]
        public int ServiceDescriptionId { get; set; }

        [JsonProperty(PropertyName = "Descrip")]
        public string Description { get; set; }

        /// <summary>
        /// The "HeaderType" key holds only the id; the Header object below is filled separately and
        /// stays null otherwise.
        /// </summary>
        [JsonProperty(PropertyName = "HeaderType")]
        public int HeaderTypeId { get; set; }

        public HeaderType Header { get; set; }

        /// <summary>
        /// This is a double, as is ServiceItem.Charge.
        /// </summary>
        [JsonProperty(PropertyName = "DfltAmount")]
        public double DefaultAmount { get; set; }
    }
}
