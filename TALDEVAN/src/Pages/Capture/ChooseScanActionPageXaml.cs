/*
 * Page typed to ChooseScanActionViewModel through BaseContentPage; its constructor adds no setup
 * of its own.
 */
using TALDEVAN.ViewModels.Scanning;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Capture
{
  public class ChooseScanActionPageXaml : BaseContentPage<ChooseScanActionViewModel>
  {
    public ChooseScanActionPageXaml()
    {
    }
  }
}
