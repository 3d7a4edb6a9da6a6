/*
 * One charged line under a function, linked by id to its function, header type, service time,
 * setup and service type, each with an optional navigation object.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class ServiceItem
    {
        [JsonProperty(PropertyName = "ServItemID")]
        public int ServiceItemId { get; set; }

        [JsonProperty(PropertyName = "FunctID")]
        public int FunctionId { get; set; }

        [JsonProperty(PropertyName = "HeaderTypeID")]
        public int HeaderTypeId { get; set; }

        public HeaderType HeaderType { get; set; }

        [JsonProperty(PropertyName = "ServTimeID")]
        public int ServiceTimeId { get; set; }

        public ServiceTime ServiceTime { get; set; }

        [JsonProperty(PropertyName = "ServItemName")]
        public string Name { get; set; }

        /// <summary>
        /// Charge and Quantity are kept separately as doubles; nothing in this model multiplies
        /// them into a line total.
        /// </summary>
        [JsonProperty(PropertyName = "ServItemChrg")]
        public double Charge { get; set; }

        [JsonProperty(PropertyName = "ServItemQty")]
        public double Quantity { get; set; }

        public int DisplayIDX { get; set; }

        /// <summary>
        /// This item carries its own TaxId next to HeaderType.TaxId, and nothing here picks one
        /// over the other.
        /// </summary>
        [JsonProperty(PropertyName = "TaxID")]
        public int TaxId { get; set; }

        /// <summary>
        /// Service setup refers to a header (i.e. Head Table, Service type)
        /// </summary>
        [JsonProperty(PropertyName = "ItemSetupID")]
        public int ServiceSetupId { get; set; }

        public ServiceSetup ServiceSetup { get; set; }

        /// <summary>
        /// This is null when the item has no service type; ServiceTypeDescription is flattened text
        /// that may be present without the ServiceType object.
        /// </summary>
        [JsonProperty(PropertyName = "ServType")]
        public int? ServiceTypeId { get; set; }

        public ServiceType ServiceType { get; set; }

        [JsonProperty(PropertyName = "ServTypeDesc")]
        public string ServiceTypeDescription { get; set; }
    }
}
