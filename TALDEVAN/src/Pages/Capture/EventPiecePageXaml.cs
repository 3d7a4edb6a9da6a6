/*
 * Ties the capture base page to EventPieceViewModel as its view model type.
 */
using TALDEVAN.ViewModels.Capture;

namespace TALDEVAN.Pages.Capture
{
	public class EventPiecePageXaml : CaptureBasePage<EventPieceViewModel>
	{
	}
}
