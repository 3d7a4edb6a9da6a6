/*
 * Fixes the generic page base to the container selection view model.
 */
using TALDEVAN.ViewModels.Capture;

namespace TALDEVAN.Pages
{
	public class ContainerSelectionPageXaml : BaseContentPage<ContainerSelectionViewModel>
    {
        public ContainerSelectionPageXaml()
        {
        }
    }
}
