/*
 * Code-behind for a XAML-defined Xamarin.Forms page, compiled at build time and loaded at
 * construction.
 */
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Capture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditContainerNumberPage : EditContainerNumberPageXaml
    {
        public EditContainerNumberPage()
        {
            // Builds the XAML-declared controls, so named elements are null until this call
            // returns.
            InitializeComponent();
        }
    }
}
