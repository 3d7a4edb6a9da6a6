/*
 * Code-behind for a view compiled from XAML; the constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MainMenuItemTemplate : ContentView
	{
		public MainMenuItemTemplate ()
		{
			InitializeComponent ();
		}
	}
}
