/*
 * Two custom statuses, Bonded and Unbonded; Bonded is zero, the default.
 */
namespace TALDEVAN.Models.TransportBooking
{
    public enum CustomStatus
    {
        Bonded,
        Unbonded
    }
}
