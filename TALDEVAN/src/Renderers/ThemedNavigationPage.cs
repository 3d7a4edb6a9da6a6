/*
 * Subclasses NavigationPage, adding only constructors that forward to the base class.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace TALDEVAN.Renderers
{
    public class ThemedNavigationPage : NavigationPage {
        public ThemedNavigationPage() { }
        /// <summary>
        /// The given page becomes the navigation root.
        /// </summary>
        public ThemedNavigationPage(ContentPage root) : base(root) { }
    }
}
