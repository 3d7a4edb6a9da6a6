/*
 * Booking repeat intervals. None is 1 and the rest count up to EveryThreeYears, which is 8.
 */
namespace TALDEVAN.Logic.Enums
{
    public enum Frequency
    {
        None = 1,
        Annual,
        SemiAnnual,
        Daily,
        Weekly,
        Monthly,
        EveryTwoYears,
        EveryThreeYears
    }
}
