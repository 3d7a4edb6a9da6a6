/*
 * Login request body and token response for an OAuth password-grant token exchange.
 */
using System;
using Newtonsoft.Json;

namespace TALDEVAN.Models
{
    public class LocalLoginModel
    {
        public string username { get; set; }
        public string password { get; set; }
        /// <summary>
        /// This is a public field, not a property, but Json.NET still serializes it, so it always
        /// sends "password".
        /// </summary>
        public string grant_type = "password";
    }

    public class TokenResponseModel
    {
        public string userName { get; set; }
        public string access_token { get; set; }
        [JsonProperty(PropertyName = ".expires")]
        public DateTime expires { get; set; }
    }
}
