/*
 * A charge header category with a description and a tax id. ServiceItem and ServiceDescription
 * refer to it through HeaderTypeId.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class HeaderType
    {
        [JsonProperty(PropertyName = "HeaderTypeID")]
        public int HeaderTypeId { get; set; }

        [JsonProperty(PropertyName = "HeaderDesc")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "TaxID")]
        public int TaxId { get; set; }
    }
}
