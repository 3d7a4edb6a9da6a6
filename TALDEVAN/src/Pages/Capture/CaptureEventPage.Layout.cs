/*
 * Builds the capture page's view tree in code: an event form, an attachments header with tappable
 * icons, and an event item list, all bound by property name to the page's binding context.
 */
using TALDEVAN.Services;
using TALDEVAN.Views.Controls;
using TALDEVAN.ViewModels;
using TALDEVAN.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using TALDEVAN.i18n;
using SkiaSharp;

namespace TALDEVAN.Pages.Capture
{
    public partial class CaptureEventPage : CaptureEventPageXaml
    {
        private CaptureEventPage root;
        private Picker EventTypePicker;
        private DatePicker SelectDate;
        private TimePicker SelectTime;
        private Button btnSubmit;
        private StackLayout AttachmentsStk;
        private Label _lblDriverPicture;
        private ScrollView _attachScroll;
        private StackLayout _stackAttachments;
        private ListView EventItemsLv;

        /// <summary>
        /// The page Content is set only at the end, once the whole tree is assembled.
        /// </summary>
        private void InitializeComponent()
        {
            var eventRequiredColorConverter = new EventToPieceMandatoryColor();
            var mandatoryStatusToStyleConverter = new MandatoryStatusToStyleConverter();
            var switchesColor = (Color)Application.Current.Resources["SwitchesColor"];
            var fontIconStyle = (Style)Application.Current.Resources["FontIcon"];
            var lineStyle = (Style)Application.Current.Resources["Horizontal1ptLineStyle"];
            var requiredLabelMargin = Device.RuntimePlatform == Device.Android ? new Thickness(4, -8, 4, 0) : new Thickness(0);

            root = this;
            Title = ESPResource.captureEventPageTitle;
            Resources = new ResourceDictionary
            {
                { "_eventRequiredColorConverter", eventRequiredColorConverter },
                { "_mandatoryStatusToColorConverter", mandatoryStatusToStyleConverter }
            };

            var contentStack = new StackLayout();
            var contentScroll = new ScrollView { Content = contentStack };

            // Event form
            var formGrid = new Grid
            {
                Margin = new Thickness(20, 10, 20, 0),
                ColumnSpacing = 8,
                RowSpacing = Device.RuntimePlatform == Device.iOS ? 10 : 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            formGrid.Children.Add(new Label { Text = ESPResource.captureEventPageEventType, VerticalOptions = LayoutOptions.Center }, 0, 1);

            EventTypePicker = new Picker { AutomationId = "EventTypePicker", ItemDisplayBinding = new Binding("Value") };
            EventTypePicker.SetBinding(Picker.ItemsSourceProperty, "EventTypes", BindingMode.OneWay);
            EventTypePicker.SetBinding(Picker.SelectedItemProperty, "SelectedEventType");
            EventTypePicker.SizeChanged += EventTypePicker_OnSizeChanged;

            var eventTypeRequiredLabel = new Label { Text = ESPResource.fieldIsRequired, Margin = requiredLabelMargin };
            eventTypeRequiredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsEventTypeRequiredRequiredVisible");
            eventTypeRequiredLabel.SetDynamicResource(VisualElement.StyleProperty, "ValidationEntryErrorStyle");

            var eventTypeStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children = { EventTypePicker, eventTypeRequiredLabel }
            };
            formGrid.Children.Add(eventTypeStack, 1, 1);

            formGrid.Children.Add(new Label { Text = ESPResource.captureEventPageEventDate, VerticalOptions = LayoutOptions.Center }, 0, 2);
            SelectDate = new DatePicker();
            SelectDate.SetBinding(DatePicker.DateProperty, "EventDate");
            SelectDate.SetBinding(DatePicker.MaximumDateProperty, "MaxEventDate");
            SelectDate.SetBinding(DatePicker.MinimumDateProperty, "MinEventDate");
            formGrid.Children.Add(SelectDate, 1, 2);

            formGrid.Children.Add(new Label { Text = ESPResource.captureEventPageEventTime, VerticalOptions = LayoutOptions.Center }, 0, 3);
            SelectTime = new TimePicker();
            SelectTime.SetBinding(TimePicker.TimeProperty, "EventTime");
            formGrid.Children.Add(SelectTime, 1, 3);

            formGrid.Children.Add(new Label { Text = ESPResource.captureEventPageEventRemark, VerticalOptions = LayoutOptions.Center }, 0, 4);
            var remarkEntry = new LimitedEntry { MaxLength = 35, AllowSpecialCharacters = true };
            remarkEntry.SetBinding(Entry.TextProperty, "Remark");
            formGrid.Children.Add(remarkEntry, 1, 4);

            formGrid.Children.Add(new Label { Text = ESPResource.captureEventPageSignedBy, VerticalOptions = LayoutOptions.Center }, 0, 5);
            var signedByEntry = new LimitedEntry { MaxLength = 35, AllowSpecialCharacters = true };
            signedByEntry.SetBinding(Entry.TextProperty, "SignedBy");

            var signedByRequiredLabel = new Label { Text = ESPResource.fieldIsRequired, Margin = requiredLabelMargin };
            signedByRequiredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSignedByRequiredVisible");
            signedByRequiredLabel.SetBinding(VisualElement.StyleProperty, new Binding("SignedByMandatoryStatus", converter: mandatoryStatusToStyleConverter));

            var signedByStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { signedByEntry, signedByRequiredLabel }
            };
            formGrid.Children.Add(signedByStack, 1, 5);

            btnSubmit = new Button { Text = ESPResource.captureEventPageSUBMIT, Margin = new Thickness(0, 5, 0, 0) };
            btnSubmit.SetDynamicResource(VisualElement.StyleProperty, "MainButtonStyle");
            btnSubmit.Clicked += OnSubmitClicked;
            btnSubmit.SetBinding(VisualElement.IsEnabledProperty, "IsSubmitButtonEnabled");
            formGrid.Children.Add(btnSubmit, 0, 6);
            Grid.SetColumnSpan(btnSubmit, 2);

            contentStack.Children.Add(formGrid);

            // Attachments
            AttachmentsStk = new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.Fill };

            var attachmentsHeader = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(20, 0) };
            attachmentsHeader.Children.Add(new Label
            {
                Text = ESPResource.captureEventPageAttachments,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.Bold
            });

            var sealIcon = new Label
            {
                FontSize = 34,
                Text = "\uF023",
                TextColor = switchesColor,
                Style = fontIconStyle,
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

            var gpsIcon = new Label
            {
                FontSize = 32,
                Text = "\uF124",
                TextColor = switchesColor,
                Style = fontIconStyle,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0)
            };
            gpsIcon.SetBinding(VisualElement.OpacityProperty, new Binding("HasGpsPositionData", converter: Bool2OpacityConverter.Instance));
            gpsIcon.SetBinding(VisualElement.IsVisibleProperty, "IsGpsAllowed");
            var gpsTap = new TapGestureRecognizer();
            gpsTap.Tapped += OnUpdateGpsPosition;
            gpsIcon.GestureRecognizers.Add(gpsTap);
            attachmentsHeader.Children.Add(gpsIcon);

            var signatureIcon = new Label
            {
                FontSize = 34,
                Text = "\uF14B",
                TextColor = switchesColor,
                Style = fontIconStyle,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            signatureIcon.SetBinding(VisualElement.OpacityProperty, new Binding("CanAddSignature", converter: Bool2OpacityConverter.Instance, converterParameter: "inverse"));
            signatureIcon.SetBinding(VisualElement.IsVisibleProperty, "IsSignatureAllowed");
            var signatureTap = new TapGestureRecognizer();
            signatureTap.Tapped += OnAddSignature;
            signatureIcon.GestureRecognizers.Add(signatureTap);
            attachmentsHeader.Children.Add(signatureIcon);

            _lblDriverPicture = new Label
            {
                FontSize = 34,
                Text = "\uF007",
                TextColor = switchesColor,
                Style = fontIconStyle,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            _lblDriverPicture.SetBinding(VisualElement.OpacityProperty, new Binding("HasDriverPicture", converter: Bool2OpacityConverter.Instance));
            _lblDriverPicture.SetBinding(VisualElement.IsVisibleProperty, "IsAddDriverPictureAllowed");
            var driverPictureTap = new TapGestureRecognizer();
            driverPictureTap.Tapped += OnAddDriverPicture;
            _lblDriverPicture.GestureRecognizers.Add(driverPictureTap);
            attachmentsHeader.Children.Add(_lblDriverPicture);

            AttachmentsStk.Children.Add(attachmentsHeader);
            AttachmentsStk.Children.Add(new BoxView { Style = lineStyle });

            var signatureRequiredLabel = new Label { Margin = new Thickness(20, 0), VerticalOptions = LayoutOptions.Start };
            signatureRequiredLabel.SetBinding(Label.TextProperty, new Binding(".", stringFormat: " {0}", source: ESPResource.captureEventPageSignatureIsRequired));
            signatureRequiredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSignatureAttachmentRequiredVisible");
            signatureRequiredLabel.SetBinding(VisualElement.StyleProperty, new Binding("SignatureAttachmentMandatoryStatus", converter: mandatoryStatusToStyleConverter));
            AttachmentsStk.Children.Add(signatureRequiredLabel);

            var driverPictureRequiredLabel = new Label { Margin = new Thickness(20, 0), VerticalOptions = LayoutOptions.Start };
            driverPictureRequiredLabel.SetBinding(Label.TextProperty, new Binding(".", stringFormat: " {0}", source: ESPResource.captureEventPageDriverPictureIsRequired));
            driverPictureRequiredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsDriverPictureRequiredVisible");
            driverPictureRequiredLabel.SetBinding(VisualElement.StyleProperty, new Binding("DriverPictureMandatoryStatus", converter: mandatoryStatusToStyleConverter));
            AttachmentsStk.Children.Add(driverPictureRequiredLabel);

            var gpsRequiredLabel = new Label { Margin = new Thickness(20, 0), VerticalOptions = LayoutOptions.Start };
            gpsRequiredLabel.SetBinding(Label.TextProperty, new Binding(".", stringFormat: " {0}", source: ESPResource.captureEventPageGpsIsRequired));
            gpsRequiredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsGpsDataRequiredVisible");
            gpsRequiredLabel.SetBinding(VisualElement.StyleProperty, new Binding("GpsDataMandatoryStatus", converter: mandatoryStatusToStyleConverter));
            AttachmentsStk.Children.Add(gpsRequiredLabel);

            var gpsMustBeEnabledLabel = new Label { Margin = new Thickness(20, 0), VerticalOptions = LayoutOptions.Start };
            gpsMustBeEnabledLabel.SetBinding(Label.TextProperty, new Binding(".", stringFormat: " {0}", source: ESPResource.gpsGeolocationMustBeEnabled));
            gpsMustBeEnabledLabel.SetBinding(VisualElement.IsVisibleProperty, "IsGpsMustBeActivatedErrorVisible");
            gpsMustBeEnabledLabel.SetDynamicResource(VisualElement.StyleProperty, "ValidationEntryWarningStyle");
            AttachmentsStk.Children.Add(gpsMustBeEnabledLabel);

            _stackAttachments = new StackLayout { Orientation = StackOrientation.Horizontal };
            _attachScroll = new ScrollView
            {
                Padding = new Thickness(20, 5, 20, 0),
                HeightRequest = 80,
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Content = _stackAttachments
            };
            _attachScroll.SetBinding(VisualElement.IsVisibleProperty, "HasAttachments");
            AttachmentsStk.Children.Add(_attachScroll);

            var sealStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 5)
            };
            sealStack.SetBinding(VisualElement.IsVisibleProperty, "HasSeal");
            sealStack.Children.Add(new Label
            {
                Text = ESPResource.sealReferenceLbl,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            });

            var sealReferenceEntry = new LimitedEntry { HorizontalOptions = LayoutOptions.FillAndExpand };
            sealReferenceEntry.SetBinding(Entry.TextProperty, "SealReference");
            sealStack.Children.Add(sealReferenceEntry);

            var scanSealIcon = new Label
            {
                Text = "\uF02A",
                Style = fontIconStyle,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 32,
                Margin = new Thickness(5, 0, 0, 0)
            };
            var scanSealTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            scanSealTap.SetBinding(TapGestureRecognizer.CommandProperty, "ScanSealReferenceCommand");
            scanSealIcon.GestureRecognizers.Add(scanSealTap);
            sealStack.Children.Add(scanSealIcon);

            AttachmentsStk.Children.Add(sealStack);
            contentStack.Children.Add(AttachmentsStk);

            // Scanned items
            var eventsStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0
            };

            var referenceHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 0, 0, 0),
                VerticalOptions = LayoutOptions.End
            };
            referenceHeader.Children.Add(new Label
            {
                Text = ESPResource.captureEventPageReferenceTitle,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 5, 0, 0)
            });

            var addBarcodesStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            var addBarcodesTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addBarcodesTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddOtherBarcodesCommand");
            addBarcodesStack.GestureRecognizers.Add(addBarcodesTap);
            addBarcodesStack.Children.Add(new Label
            {
                FontSize = 32,
                Margin = new Thickness(0, 5, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "\uF055",
                TextColor = switchesColor,
                Style = fontIconStyle
            });
            referenceHeader.Children.Add(addBarcodesStack);

            eventsStack.Children.Add(referenceHeader);
            eventsStack.Children.Add(new BoxView { Style = lineStyle });

            EventItemsLv = new ListView
            {
                RowHeight = 50,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Resources = new ResourceDictionary
                {
                    new Style(typeof(Label))
                    {
                        Setters =
                        {
                            new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                            new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                        }
                    }
                }
            };
            EventItemsLv.ItemSelected += OnScannedItemSelected;
            EventItemsLv.SetBinding(ListView.ItemsSourceProperty, "AllEventItems");

            var eventItemTemplate = new DataTemplate();
            var eventItemTemplateLoader = new EventItemTemplateLoader
            {
                parentValues = new object[] { eventItemTemplate, EventItemsLv, eventsStack, contentStack, contentScroll, this },
                root = this
            };
            ((IDataTemplate)eventItemTemplate).LoadTemplate = eventItemTemplateLoader.LoadDataTemplate;
            EventItemsLv.ItemTemplate = eventItemTemplate;
            eventsStack.Children.Add(EventItemsLv);

            var noScanItemsLabel = new Label
            {
                Margin = new Thickness(20, 0),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            noScanItemsLabel.SetBinding(Label.TextProperty, new Binding(".", stringFormat: " {0}", source: ESPResource.capturePageShipmentRequired));
            noScanItemsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsNoScanItemsRequiredVisible");
            noScanItemsLabel.SetDynamicResource(VisualElement.StyleProperty, "ValidationEntryErrorStyle");
            eventsStack.Children.Add(noScanItemsLabel);

            contentStack.Children.Add(eventsStack);

            Content = contentScroll;
        }
    }
}
