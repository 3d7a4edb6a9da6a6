/*
 * Contract that supplies the current CultureInfo and a Gregorian calendar to shared code.
 */
using System.Globalization;

namespace TALDEVAN.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        System.Globalization.Calendar GetGregorianCalendar();
    }
}
