/*
 * Declares a page typed to CheckEventsResultViewModel through BaseContentPage, adding no members
 * of its own.
 */
using TALDEVAN.ViewModels.ProcessDriven;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    public class CheckEventsResultPageXaml : BaseContentPage<CheckEventsResultViewModel>
    {
        /// <summary>
        /// Only the base class's parameterless constructor runs.
        /// </summary>
        public CheckEventsResultPageXaml()
        {

        }
    }
}
