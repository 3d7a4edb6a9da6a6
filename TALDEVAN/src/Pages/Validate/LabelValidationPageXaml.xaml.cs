/*
 * Declares a page bound to LabelValidationViewModel through the generic BaseContentPage; its
 * constructor adds nothing.
 */
using TALDEVAN.ViewModels.Validate;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Validate
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class LabelValidationPageXaml : BaseContentPage<LabelValidationViewModel>
	{
		public LabelValidationPageXaml()
		{
		}
	}
}
