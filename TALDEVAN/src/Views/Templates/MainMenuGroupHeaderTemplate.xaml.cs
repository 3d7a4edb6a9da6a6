/*
 * View with no code-behind logic; the constructor only loads the layout defined in its compiled
 * XAML.
 */
namespace TALDEVAN.Views.Templates
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuGroupHeaderTemplate : ContentView
    {
        public MainMenuGroupHeaderTemplate()
        {
            this.InitializeComponent();
        }
    }
}
