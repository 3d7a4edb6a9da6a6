/*
 * Builds a grid of event-type rows and keeps two option switches in step with the view model. Each
 * appearance reloads the check list; the rows are built only on the first one. Each row pairs a
 * label with a switch, and that switch selects or unselects its event type through the view
 * model's commands.
 */
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckEventsCompletenessPage : CheckEventsCompletenessPageXaml
    {
        /// <summary>
        /// Set after the first OnAppearing, so later appearances reload the list without adding
        /// duplicate rows.
        /// </summary>
        private bool _isInitialized;
        public CheckEventsCompletenessPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ViewModel.LoadCheckList();

            if (!_isInitialized)
            {
                int rowIndex = 0;
                foreach (var checkEventType in ViewModel.EventCheckList)
                {
                    CheckEventTypeGrid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });

                    var eventTypeLabel = new Label
                    {
                        Text = checkEventType.Value,
                    };
                    Grid.SetRow(eventTypeLabel, rowIndex);
                    Grid.SetColumn(eventTypeLabel, 0);

                    CheckEventTypeGrid.Children.Add(eventTypeLabel);

                    var eventTypeSwitch = new Switch();
                    Grid.SetRow(eventTypeSwitch, rowIndex);
                    Grid.SetColumn(eventTypeSwitch, 1);
                    // The handler captures this switch and the current entry, so each row's toggle
                    // acts only on its own event type.
                    eventTypeSwitch.Toggled += (o, e) =>
                    {
                        if (eventTypeSwitch.IsToggled)
                        {
                            ViewModel.SelectEventTypeCommand.Execute(checkEventType);
                        }
                        else
                        {
                            ViewModel.UnselectEventTypeCommand.Execute(checkEventType);
                        }
                    };

                    await TaskHelper.RunOnMainThread(() =>
                    {
                        CheckEventTypeGrid.Children.Add(eventTypeSwitch);
                    });

                    // Turning the switch on raises Toggled, so every event type starts out
                    // selected through SelectEventTypeCommand as its row is added.
                    await TaskHelper.RunOnMainThread(() =>
                   {
                       eventTypeSwitch.IsToggled = true;
                   });

                    rowIndex++;
                }

                // Set after the rows are built, so the page shows the values the view model
                // already holds.
                SwShowResult.IsToggled = ViewModel.IsShowResultViewActivated;
                SwAutoClose.IsToggled = ViewModel.IsAutoCloseResultActivated;
            }

            _isInitialized = true;
        }

        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            if (sender.Equals(SwShowResult))
            {
                ViewModel.IsShowResultViewActivated = e.Value;
                // Re-reads the auto-close value after the show-result value is written, so that
                // switch shows what the view model then holds.
                SwAutoClose.IsToggled = ViewModel.IsAutoCloseResultActivated;
            }
            if (sender.Equals(SwAutoClose))
            {
                ViewModel.IsAutoCloseResultActivated = e.Value;
            }
        }
    }
}
