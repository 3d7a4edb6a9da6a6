/*
 * Page with no code-behind logic; its content comes only from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutHeader : ContentPage
    {
        public FlyoutHeader()
        {
            this.InitializeComponent();
        }
    }
}
