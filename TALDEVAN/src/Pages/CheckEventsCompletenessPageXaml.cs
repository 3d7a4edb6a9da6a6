/*
 * Page typed to CheckEventsCompletenessViewModel through BaseContentPage, adding no behavior
 * itself.
 */
using TALDEVAN.ViewModels.ProcessDriven;

namespace TALDEVAN.Pages
{
	public class CheckEventsCompletenessPageXaml : BaseContentPage<CheckEventsCompletenessViewModel>
	{
		public CheckEventsCompletenessPageXaml()
		{
		}
	}
}
