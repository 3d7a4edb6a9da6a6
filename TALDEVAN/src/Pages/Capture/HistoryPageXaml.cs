/*
 * Declares a page typed to HistoryViewModel through BaseContentPage; its constructor adds nothing.
 */
using TALDEVAN.ViewModels.Capture;


namespace TALDEVAN.Pages.Capture
{
	public class HistoryPageXaml : BaseContentPage<HistoryViewModel>
	{
		public HistoryPageXaml ()
		{
		}
	}
}
