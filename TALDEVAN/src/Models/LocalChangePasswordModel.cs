/*
 * Holds the old and new password for a change-password request.
 */
namespace TALDEVAN.Models
{
    public class LocalChangePasswordModel
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
