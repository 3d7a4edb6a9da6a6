/*
 * Settings page typed to MoveAccountViewModel through BaseContentPage; it adds no behavior of its
 * own.
 */
using TALDEVAN.ViewModels.Settings;

namespace TALDEVAN.Pages.Settings
{
    public class MoveAccountPageXaml : BaseContentPage<MoveAccountViewModel>
    {
        public MoveAccountPageXaml()
        {
        }
    }
}
