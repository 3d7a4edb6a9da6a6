/*
 * Adds nothing to NavigationPage; both constructors pass straight through, with or without a root
 * page.
 */
using Xamarin.Forms;

namespace TALDEVAN
{
    public class ThemedNavigationPage : NavigationPage
    {
        public ThemedNavigationPage()
        {
        }

        public ThemedNavigationPage(ContentPage root) : base(root)
        {
        }
    }
}
