/*
 * A customer's contact person, linked to its customer through CustomerId and read from JSON with
 * renamed keys.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class Contact
    {
        [JsonProperty(PropertyName = "ContactID")]
        public int ContactId { get; set; }

        [JsonProperty(PropertyName = "CustID")]
        public int CustomerId { get; set; }

        [JsonProperty(PropertyName = "FirstName")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "LastName")]
        public string LastName { get; set; }

        /// <summary>
        /// There is no JsonProperty here, so the value is read from a "City" key.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// The value comes from "EmailAddress", not "Email".
        /// </summary>
        [JsonProperty(PropertyName = "EmailAddress")]
        public string Email { get; set; }
    }
}
