/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using TALDEVAN.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Views.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainMenuItemTemplate : ContentView
	{

        public MainMenuItemTemplate()
        {
            // Builds the child elements declared in the paired XAML; without this call the view
            // stays empty.
            InitializeComponent();
        }

    }
}
