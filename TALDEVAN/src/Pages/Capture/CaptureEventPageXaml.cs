/*
 * Declares a capture page typed to CaptureEventViewModel through its generic base, adding no
 * members.
 */
using TALDEVAN.Interfaces;
using TALDEVAN.ViewModels.Capture;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Capture
{
    public class CaptureEventPageXaml : CaptureBasePage<CaptureEventViewModel>
    {
        /// <summary>
        /// The implicit parameterless base constructor runs before this empty body.
        /// </summary>
        public CaptureEventPageXaml()
        {


        }
    }
}
