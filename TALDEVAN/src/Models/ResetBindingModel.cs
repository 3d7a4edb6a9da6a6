/*
 * Holds a device id, password, token, receiver pair and SMS validation code for resetting a
 * binding.
 */
using System.Collections.Generic;

namespace TALDEVAN.Models
{
    public class ResetBindingModel
    {
        public string DeviceId { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public KeyValuePair<string, string> Receiver { get; set; }
        public string SmsCodeValidation { get; set; }
    }
}
