/*
 * A capture page tied to ReferenceViewModel through its generic base; its constructor adds
 * nothing.
 */
using System.Runtime.CompilerServices;
using TALDEVAN.ViewModels.Capture;
using Xamarin.Forms;

namespace TALDEVAN.Pages.Capture
{
    public class ReferencePageXaml : CaptureBasePage<ReferenceViewModel>
    {
        public ReferencePageXaml()
        {
        }
    }
}
