/*
 * A sales person record referenced by Booking and Function through SalesPersonId, with contact
 * numbers taken from the renamed keys.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class SalesPerson
    {
        [JsonProperty(PropertyName = "SalesID")]
        public int SalesPersonId { get; set; }

        [JsonProperty(PropertyName = "GroupID")]
        public int GroupId { get; set; }
        /// <summary>
        /// The name, title and IsActive fields have no JsonProperty and are read from keys with the
        /// same names.
        /// </summary>
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// Phone and Fax come from the "ReachMePhone" and "ReachMeFax" keys.
        /// </summary>
        [JsonProperty(PropertyName = "ReachMePhone")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName = "ReachMeFax")]
        public string Fax { get; set; }
    }
}
