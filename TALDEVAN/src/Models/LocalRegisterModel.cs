/*
 * Holds a device id, phone number, password and access token for registration.
 */
namespace TALDEVAN.Models
{
    public class LocalRegisterModel
    {
        public string DeviceId { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public string AccessToken { get; set; }
    }
}
