/*
 * Lists booking states numbered from one. No member has the default value zero.
 */
namespace TALDEVAN.Logic.Enums
{
    public enum BookingStatus
    {
        Confirmed = 1,
        Tentative = 2,
        Inquiry = 3,
        LostBusiness = 4,
        ShoppingCart = 5
    }
}
