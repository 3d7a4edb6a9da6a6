/*
 * Customer record read from JSON. It carries a display name built from its name parts and an
 * optional list of contacts.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class Customer
    {
        [JsonProperty(PropertyName = "CustID")]
        public int CustomerId { get; set; }

        [JsonProperty(PropertyName = "CustName")]
        public string Name { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Alias { get; set; }

        /// <summary>
        /// NotMapped keeps this computed value out of database mapping, and JsonIgnore keeps it out
        /// of JSON. A null part becomes empty: FirstName "A", LastName "B" and a null Alias give "A
        /// B ()".
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public string FullName => $"{FirstName} {LastName} ({Alias})";

        [JsonProperty(PropertyName = "CustPhone")]
        public string Phone { get; set; }
        public string Email { get; set; }
        
        /// <summary>
        /// This stays null unless the payload has a "Contacts" array; each Contact refers back by
        /// CustomerId.
        /// </summary>
        public IEnumerable<Contact> Contacts { get; set; }
    }
}
