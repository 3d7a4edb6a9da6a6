/*
 * Contract with one feedback method that takes a flag named enableBeep.
 */
namespace TALDEVAN.Services
{
    public interface IVibrationService
    {
        void BeepOrVibrate(bool enableBeep);
    }
}
