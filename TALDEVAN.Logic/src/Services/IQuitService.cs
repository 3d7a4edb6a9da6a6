/*
 * Contract with a single member, for ending the running application.
 */
namespace TALDEVAN.Logic.Services
{
    public interface IQuitService
    {
        void QuitApplication();
    }
}
