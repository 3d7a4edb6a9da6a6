/*
 * Builds the page's UI in code: a pieces list or a processed-count counter, switched by
 * IsPieceEnabled, then a submit button and an attachments section, all bound to the binding
 * context.
 */
using TALDEVAN.i18n;
using TALDEVAN.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TALDEVAN.Pages.Capture
{
    public partial class ReferencePage : ReferencePageXaml
    {
        private ListView PiecesLstView;
        private Button btnSubmitPieces;
        private StackLayout _stackAttachments;
        private Picker DamagePicker;
        private ReferencePage root;
        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            PiecesLstView = new ListView(ListViewCachingStrategy.RecycleElement);
            btnSubmitPieces = new Button();
            _stackAttachments = new StackLayout();
            DamagePicker = new Picker();
            root = this;

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("root", this);
            nameScope.RegisterName("PiecesLstView", PiecesLstView);
            nameScope.RegisterName("btnSubmitPieces", btnSubmitPieces);
            nameScope.RegisterName("_stackAttachments", _stackAttachments);
            nameScope.RegisterName("DamagePicker", DamagePicker);

            var contentStack = new StackLayout();
            var piecesStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d
            };

            this.SetBinding(Page.TitleProperty, "Title");

            var showShipmentItem = new ToolbarItem { Text = ESPResource.captureEventPiecesShowShipToolbarBtn };
            showShipmentItem.Clicked += OnShowShipmentTapped;
            ToolbarItems.Add(showShipmentItem);

            // Pieces header
            var piecesLabel = new Label
            {
                Text = ESPResource.captureEventPagePieces,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };

            var addPieceIcon = new Label
            {
                FontSize = 36,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "\uF055",
                TextColor = FindStaticResource<Color>("SwitchesColor"),
                Style = FindStaticResource<Style>("FontIcon")
            };
            addPieceIcon.SetBinding(VisualElement.IsVisibleProperty, "IsPieceEnabled");
            var addPieceTap = new TapGestureRecognizer();
            addPieceTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddNewPieceCommand");
            addPieceIcon.GestureRecognizers.Add(addPieceTap);

            var switchModeIcon = new Label
            {
                FontSize = 28,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "\uF1B3",
                TextColor = FindStaticResource<Color>("SwitchesColor"),
                Style = FindStaticResource<Style>("FontIcon")
            };
            switchModeIcon.SetBinding(VisualElement.IsVisibleProperty, "IsIsSwitchToPieceModeVisible");
            var switchModeTap = new TapGestureRecognizer();
            switchModeTap.SetBinding(TapGestureRecognizer.CommandProperty, "SwitchToPieceModeCommand");
            switchModeIcon.GestureRecognizers.Add(switchModeTap);

            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(20, 0)
            };
            headerStack.Children.Add(piecesLabel);
            headerStack.Children.Add(addPieceIcon);
            headerStack.Children.Add(switchModeIcon);
            piecesStack.Children.Add(headerStack);

            var headerLine = new BoxView { Style = FindStaticResource<Style>("Horizontal1ptLineStyle") };
            piecesStack.Children.Add(headerLine);

            // Pieces list
            PiecesLstView.RowHeight = 50;
            PiecesLstView.HasUnevenRows = false;
            PiecesLstView.ItemSelected += OnPieceItemSelected;
            PiecesLstView.SetBinding(VisualElement.IsVisibleProperty, "IsPieceEnabled");
            PiecesLstView.VerticalOptions = LayoutOptions.FillAndExpand;

            var listLabelStyle = new Style(typeof(Label));
            listLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            listLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            var listResources = new ResourceDictionary();
            listResources.Add(listLabelStyle);
            PiecesLstView.Resources = listResources;

            PiecesLstView.ItemTemplate = CreatePieceTemplate();
            piecesStack.Children.Add(PiecesLstView);

            // Pieces counter
            var piecesCounterStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            piecesCounterStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPieceEnabled", converter: InverseBoolConverter.Instance));

            var amountLabel = new Label
            {
                Text = ESPResource.captureEventPiecesAmount,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 80, 0, -5)
            };
            piecesCounterStack.Children.Add(amountLabel);

            var counterRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var decreaseIcon = new Label
            {
                FontSize = 48,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "\uF056",
                TextColor = FindStaticResource<Color>("SwitchesColor"),
                Style = FindStaticResource<Style>("FontIcon"),
                Margin = new Thickness(0, 0, 20, 0)
            };
            decreaseIcon.SetBinding(VisualElement.OpacityProperty, new Binding("IsDecreasePieceProcessedEnabled", converter: Bool2OpacityConverter.Instance));
            var decreaseTap = new TapGestureRecognizer();
            decreaseTap.SetBinding(TapGestureRecognizer.CommandProperty, "DecreasePieceProcessedCommand");
            decreaseIcon.GestureRecognizers.Add(decreaseTap);
            counterRow.Children.Add(decreaseIcon);

            var processedEntry = new LimitedEntry
            {
                Keyboard = Keyboard.Numeric,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 50d
            };
            processedEntry.SetValue(LimitedEntry.MaxLengthProperty, 4);
            processedEntry.SetBinding(Entry.TextProperty, new Binding("PiecesProcessed", BindingMode.TwoWay));
            counterRow.Children.Add(processedEntry);

            var totalLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            totalLabel.SetBinding(Label.TextProperty, new Binding("TotalPieces", stringFormat: " / {0}"));
            counterRow.Children.Add(totalLabel);

            var increaseIcon = new Label
            {
                FontSize = 48,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "\uF055",
                TextColor = FindStaticResource<Color>("SwitchesColor"),
                Style = FindStaticResource<Style>("FontIcon"),
                Margin = new Thickness(20, 0, 0, 0)
            };
            increaseIcon.SetBinding(VisualElement.OpacityProperty, new Binding("IsIncreasePieceProcessedEnabled", converter: Bool2OpacityConverter.Instance));
            var increaseTap = new TapGestureRecognizer();
            increaseTap.SetBinding(TapGestureRecognizer.CommandProperty, "IncreasePieceProcessedCommand");
            increaseIcon.GestureRecognizers.Add(increaseTap);
            counterRow.Children.Add(increaseIcon);

            piecesCounterStack.Children.Add(counterRow);
            piecesStack.Children.Add(piecesCounterStack);
            contentStack.Children.Add(piecesStack);

            // Submit
            btnSubmitPieces.Text = ESPResource.eventPiecesListSubmitPieceDetails;
            btnSubmitPieces.SetDynamicResource(VisualElement.StyleProperty, "MainButtonStyle");
            btnSubmitPieces.Margin = new Thickness(10);
            btnSubmitPieces.Clicked += OnSubmitClicked;
            btnSubmitPieces.SetBinding(VisualElement.IsVisibleProperty, "IsSubmitPiecesVisible");
            btnSubmitPieces.SetBinding(VisualElement.IsEnabledProperty, "IsSubmitPiecesEnabled");
            contentStack.Children.Add(btnSubmitPieces);

            var submitLine = new BoxView
            {
                Style = FindStaticResource<Style>("Horizontal1ptLineStyle"),
                VerticalOptions = LayoutOptions.End
            };
            submitLine.SetBinding(VisualElement.IsVisibleProperty, "IsSubmitPiecesVisible");
            contentStack.Children.Add(submitLine);

            // Attachments
            var attachmentsSection = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 10),
                Orientation = StackOrientation.Vertical,
                Spacing = 0d,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End
            };

            var attachmentsHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(20, 0)
            };

            var attachmentsLabel = new Label
            {
                Text = ESPResource.captureEventPageAttachments,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            attachmentsHeader.Children.Add(attachmentsLabel);

            var damageIcon = new Label
            {
                FontSize = 32,
                Text = "\uF071",
                TextColor = FindStaticResource<Color>("SwitchesColor"),
                Style = FindStaticResource<Style>("FontIcon"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0)
            };
            damageIcon.SetBinding(VisualElement.OpacityProperty, new Binding("HasDamage", converter: Bool2OpacityConverter.Instance));
            var damageTap = new TapGestureRecognizer();
            damageTap.Tapped += OnDamageTapped;
            damageIcon.GestureRecognizers.Add(damageTap);
            attachmentsHeader.Children.Add(damageIcon);

            var sealIcon = new Label
            {
                FontSize = 34,
                Text = "\uF023",
                TextColor = FindStaticResource<Color>("SwitchesColor"),
                Style = FindStaticResource<Style>("FontIcon"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0)
            };
            sealIcon.SetBinding(VisualElement.OpacityProperty, new Binding("HasSeal", converter: Bool2OpacityConverter.Instance));
            var sealTap = new TapGestureRecognizer();
            sealTap.Tapped += OnSealTapped;
            sealIcon.GestureRecognizers.Add(sealTap);
            attachmentsHeader.Children.Add(sealIcon);

            var photoIcon = new Label
            {
                FontSize = 32,
                Text = "\uF030",
                TextColor = FindStaticResource<Color>("SwitchesColor"),
                Style = FindStaticResource<Style>("FontIcon"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            photoIcon.SetBinding(VisualElement.OpacityProperty, new Binding("HasPhoto", converter: Bool2OpacityConverter.Instance));
            var photoTap = new TapGestureRecognizer();
            photoTap.Tapped += OnAddPhotoCargo;
            photoIcon.GestureRecognizers.Add(photoTap);
            attachmentsHeader.Children.Add(photoIcon);

            attachmentsSection.Children.Add(attachmentsHeader);

            var attachmentsLine = new BoxView { Style = FindStaticResource<Style>("Horizontal1ptLineStyle") };
            attachmentsSection.Children.Add(attachmentsLine);

            var damagePhotoRequiredLabel = new Label
            {
                Margin = new Thickness(20, 0),
                Text = ESPResource.captureEventPageDamagePhotoRequiredLbl
            };
            damagePhotoRequiredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsDamagePhotoRequiredVisible");
            damagePhotoRequiredLabel.SetDynamicResource(VisualElement.StyleProperty, "ValidationEntryWarningStyle");
            attachmentsSection.Children.Add(damagePhotoRequiredLabel);

            var attachmentsScroll = new ScrollView
            {
                Padding = new Thickness(20, 5, 20, 0),
                HeightRequest = 80d,
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            };
            attachmentsScroll.SetBinding(VisualElement.IsVisibleProperty, "HasAttachments");
            _stackAttachments.Orientation = StackOrientation.Horizontal;
            attachmentsScroll.Content = _stackAttachments;
            attachmentsSection.Children.Add(attachmentsScroll);

            // Damage and seal details
            var detailsGrid = new Grid { Margin = new Thickness(20, 5, 20, 0) };
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var damageLabel = new Label
            {
                Text = ESPResource.captureEventPageDamage,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(damageLabel, 0);
            Grid.SetColumn(damageLabel, 0);
            damageLabel.SetBinding(VisualElement.IsVisibleProperty, "HasDamage");
            detailsGrid.Children.Add(damageLabel);

            Grid.SetRow(DamagePicker, 0);
            Grid.SetColumn(DamagePicker, 1);
            DamagePicker.SetBinding(VisualElement.IsVisibleProperty, "HasDamage");
            DamagePicker.ItemDisplayBinding = new Binding("Value");
            DamagePicker.SetBinding(Picker.ItemsSourceProperty, "Damages");
            DamagePicker.SetBinding(Picker.SelectedItemProperty, "SelectedDamage");
            detailsGrid.Children.Add(DamagePicker);

            var sealReferenceLabel = new Label
            {
                Text = ESPResource.sealReferenceLbl,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(sealReferenceLabel, 1);
            Grid.SetColumn(sealReferenceLabel, 0);
            sealReferenceLabel.SetBinding(VisualElement.IsVisibleProperty, "HasSeal");
            detailsGrid.Children.Add(sealReferenceLabel);

            var sealReferenceEntry = new LimitedEntry { HorizontalOptions = LayoutOptions.Fill };
            Grid.SetRow(sealReferenceEntry, 1);
            Grid.SetColumn(sealReferenceEntry, 1);
            sealReferenceEntry.SetBinding(VisualElement.IsVisibleProperty, "HasSeal");
            sealReferenceEntry.SetBinding(Entry.TextProperty, "SealReference");
            detailsGrid.Children.Add(sealReferenceEntry);

            var scanSealIcon = new Label
            {
                Text = "\uF02A",
                Style = FindStaticResource<Style>("FontIcon"),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 32,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetRow(scanSealIcon, 1);
            Grid.SetColumn(scanSealIcon, 2);
            scanSealIcon.SetBinding(VisualElement.IsVisibleProperty, "HasSeal");
            var scanSealTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            scanSealTap.SetBinding(TapGestureRecognizer.CommandProperty, "ScanSealReferenceCommand");
            scanSealIcon.GestureRecognizers.Add(scanSealTap);
            detailsGrid.Children.Add(scanSealIcon);

            attachmentsSection.Children.Add(detailsGrid);
            contentStack.Children.Add(attachmentsSection);

            Content = contentStack;
        }

        /// <summary>
        /// Checks the page's own Resources first, then falls back to the application's dictionary,
        /// whose indexer throws if the key is missing there too.
        /// </summary>
        private T FindStaticResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }
            return (T)Application.Current.Resources[key];
        }
    }
}
