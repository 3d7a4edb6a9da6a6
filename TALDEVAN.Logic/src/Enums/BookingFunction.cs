/*
 * Lists the kinds of booked function. Unknown is zero, so it is the default value.
 */
namespace TALDEVAN.Logic.Enums
{
    public enum BookingFunction
    {
        Unknown = 0,
        Breakfast = 1,
        AnniversaryParty = 2,
        BirthdayParty = 3
    }
}
