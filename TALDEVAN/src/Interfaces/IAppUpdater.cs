/*
 * Contract for one asynchronous UpdateApp call that yields a boolean result.
 */
using System.Threading.Tasks;

namespace TALDEVAN.Interfaces
{
    public interface IAppUpdater
    {
        Task<bool> UpdateApp();
    }
}
