/*
 * Declares a page typed on EditContainerNumberViewModel through the generic BaseContentPage; it
 * adds no members of its own.
 */
using TALDEVAN.ViewModels.Capture;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Capture
{
    public class EditContainerNumberPageXaml : BaseContentPage<EditContainerNumberViewModel>
    {

        public EditContainerNumberPageXaml()
        {
        }

    }
}
