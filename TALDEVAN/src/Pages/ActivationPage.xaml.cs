namespace TALDEVAN.Pages
{
    using System;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivationPage : ActivationPageXaml
    {
        private string oldvalue;
        public ActivationPage()
        {
            // Construction goes through the overridden Initialize instead of calling
            // InitializeComponent directly.
            this.Initialize();
        }

        protected override void Initialize()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Async void is required by the event handler signature, and this handler does not catch
        /// exceptions thrown by Activate.
        /// </summary>
        private async void SubmitClicked(object sender, EventArgs e)
        {
            await this.ViewModel.Activate();

        }
    }
}
