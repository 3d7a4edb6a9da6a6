/*
 * Extends Xamarin.Forms navigation with push and modal push by string page key, unanimated by
 * default.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALDEVAN.Interfaces
{
    public interface INavigation : Xamarin.Forms.INavigation
    {
        Task PushAsync(string pageKey, bool animated = false);
        Task PushModalAsync(string pageKey, bool animated = false);
    }
}
