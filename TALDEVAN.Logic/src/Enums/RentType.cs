/*
 * Lists rental pricing modes. OverRide carries a Description that EnumHelper.GetAttributeOfType
 * can read.
 */
using System.ComponentModel;

namespace TALDEVAN.Logic.Enums
{
    public enum RentType
    {
        Hourly = 1,
        QuarterDay = 2,
        HalfDay = 3,
        FullDay = 4,
        [Description("over-ride")]
        OverRide = 5,
        InPackage = 6
    }
}
