/*
 * Two transport modes, Road and Rail; Road is zero, the default.
 */
namespace TALDEVAN.Models.TransportBooking
{
    public enum TransportMode
    {
        Road,
        Rail
    }
}
