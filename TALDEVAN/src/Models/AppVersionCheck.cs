/*
 * Carries a version check result: a force-update flag and a message.
 */
namespace TALDEVAN.Models
{
    public class AppVersionCheck
    {
        public bool ForceUpdate { get; set; }
        public string Message { get; set; }
    }
}
