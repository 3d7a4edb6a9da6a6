/*
 * Builds a process selection page whose buttons are created in code from the view model's process
 * list the first time the page appears. Each button passes its process to the view model's select
 * command. A flag stops later appearances from adding the buttons a second time.
 */
using static TALDEVAN.Models.EventModel;
using TALDEVAN.ViewModels.ProcessDriven;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    /// <summary>
    /// Process selection xaml page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventProcessSelectionPage : EventProcessSelectionPageXaml
    {
        /// <summary>
        /// Set only after a non-null list has been rendered, so a null list lets the next
        /// appearance try again.
        /// </summary>
        private bool _renderingDone;

        public EventProcessSelectionPage()
        {
            InitializeComponent();

            Title = ViewModel.Title;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            RenderButtons();
        }

        private void RenderButtons()
        {
            if (_renderingDone)
            {
                return;
            }

            var processes = ViewModel.EventProcessCodesList;

            if (processes == null)
            {
                return;
            }

            foreach (var process in processes)
            {
                if (process == null)
                {
                    continue;
                }

                var button = new Button
                {
                    Text = process.Value,
                    Command = ViewModel.SelectEventProcessCommand,
                    CommandParameter = process,
                    IsEnabled = process.Steps.Count > 0
                };

                // A label longer than 24 characters, for example one of 30, gets a taller button
                // of 65 units.
                if (button.Text.Length > 24)
                {
                    button.HeightRequest = 65;
                }

                // After this binding, the button's enabled state follows IsOnline.
                button.SetBinding(VisualElement.IsEnabledProperty, "IsOnline");

                ActionButtonsPanel.Children.Add(button);
            }

            _renderingDone = true;
        }

        public override void DetachPage()
        {
            base.DetachPage();
            // Removes the title and online-label bindings when the page is detached.
            this.RemoveBinding(TitleProperty);

            LblIsOnline.RemoveBinding(IsVisibleProperty);
        }
    }

    /// <summary>
    /// Gives the partial page a non-generic base that is tied to its view model.
    /// </summary>
    public class EventProcessSelectionPageXaml : BaseContentPage<EventProcessSelectionViewModel>
    {
        public EventProcessSelectionPageXaml()
        {
        }
    }
}
