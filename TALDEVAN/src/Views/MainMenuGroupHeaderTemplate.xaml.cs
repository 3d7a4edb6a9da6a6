/*
 * Code-behind for a compiled XAML view; the constructor only loads its markup through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuGroupHeaderTemplate : ContentView
    {
        public MainMenuGroupHeaderTemplate()
        {
            InitializeComponent();
        }
    }
}
