/*
 * Builds the piece-capture page's view tree in code, binding controls to view-model properties by
 * name and wiring tap handlers. Four elements are registered in the page's name scope and stored
 * in fields, and PlatformValue picks per-platform sizes, margins and spacing.
 */
using System.Diagnostics.CodeAnalysis;
using TALDEVAN.Models;
using TALDEVAN.i18n;
using TALDEVAN.Services;
using TALDEVAN.Views.Controls;
using Microsoft.AppCenter.Crashes;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace TALDEVAN.Pages.Capture
{
    public partial class EventPiecePage : EventPiecePageXaml
    {
        private EventPiecePage root;
        private StackLayout _stackAttachments;
        private Picker DamagePicker;
        private ListView CustomReferenceLst;
        private void InitializeComponent()
        {
            var mainStack = new StackLayout();
            var scrollView = new ScrollView();
            var contentStack = new StackLayout();
            var pieceGrid = new Grid();
            var weightStack = new StackLayout();
            var weightRequiredStack = new StackLayout();
            var attachmentsStack = new StackLayout();
            var attachmentsHeader = new StackLayout();
            var requiredMessagesStack = new StackLayout();
            var attachmentsGrid = new Grid();
            var attachmentsScroll = new ScrollView();
            var attachmentsContent = new StackLayout();
            var detailsGrid = new Grid();
            var damagePicker = new Picker();
            var referenceListStack = new StackLayout();
            var customReferenceList = new ListView();
            var footerStack = new StackLayout();
            var navigationGrid = new Grid();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("root", this);
            if (StyleId == null)
                StyleId = "root";
            nameScope.RegisterName("_stackAttachments", attachmentsContent);
            if (attachmentsContent.StyleId == null)
                attachmentsContent.StyleId = "_stackAttachments";
            nameScope.RegisterName("DamagePicker", damagePicker);
            if (damagePicker.StyleId == null)
                damagePicker.StyleId = "DamagePicker";
            nameScope.RegisterName("CustomReferenceLst", customReferenceList);
            if (customReferenceList.StyleId == null)
                customReferenceList.StyleId = "CustomReferenceLst";

            root = this;
            _stackAttachments = attachmentsContent;
            DamagePicker = damagePicker;
            CustomReferenceLst = customReferenceList;

            var scrollResources = new ResourceDictionary();
            var centeredLabelStyle = new Style(typeof(Label));
            centeredLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            scrollResources.Add(centeredLabelStyle);

            var listResources = new ResourceDictionary();
            var listLabelStyle = new Style(typeof(Label));
            listLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            listLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            listResources.Add(listLabelStyle);

            this.SetBinding(Page.TitleProperty, "Title");

            mainStack.Orientation = StackOrientation.Vertical;
            mainStack.VerticalOptions = LayoutOptions.FillAndExpand;

            scrollView.VerticalOptions = LayoutOptions.FillAndExpand;
            scrollView.Resources = scrollResources;

            contentStack.Padding = new Thickness(0);
            contentStack.Spacing = 0;
            contentStack.Orientation = StackOrientation.Vertical;
            contentStack.VerticalOptions = LayoutOptions.FillAndExpand;

            // Piece number and weight
            pieceGrid.Padding = new Thickness(20, 20, 20, 0);
            pieceGrid.VerticalOptions = LayoutOptions.Start;
            pieceGrid.ColumnSpacing = 8;
            pieceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pieceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pieceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pieceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            pieceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pieceGrid.RowSpacing = PlatformValue(10d, 0d);

            var pieceLabel = new Label { Text = ESPResource.eventPiecePagePieceLbl };
            Grid.SetRow(pieceLabel, 0);
            Grid.SetColumn(pieceLabel, 0);
            pieceGrid.Children.Add(pieceLabel);

            var pieceNumberEntry = new LimitedEntry();
            Grid.SetRow(pieceNumberEntry, 0);
            Grid.SetColumn(pieceNumberEntry, 1);
            pieceNumberEntry.SetValue(LimitedEntry.MaxLengthProperty, 4);
            pieceNumberEntry.Keyboard = Keyboard.Numeric;
            pieceNumberEntry.SetBinding(VisualElement.IsEnabledProperty, "CanChangePieceNumber");
            pieceNumberEntry.SetBinding(Entry.TextProperty, "PieceNumber");
            pieceNumberEntry.HorizontalOptions = LayoutOptions.Fill;
            pieceGrid.Children.Add(pieceNumberEntry);

            var weightLabel = new Label { Text = ESPResource.eventPiecePageWeightLbl };
            Grid.SetRow(weightLabel, 1);
            Grid.SetColumn(weightLabel, 0);
            pieceGrid.Children.Add(weightLabel);

            Grid.SetRow(weightStack, 1);
            Grid.SetColumn(weightStack, 1);
            weightStack.Orientation = StackOrientation.Horizontal;
            weightStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            weightStack.Spacing = 0;
            weightStack.Padding = new Thickness(0);

            var weightEntry = new LimitedEntry();
            weightEntry.SetValue(LimitedEntry.MaxLengthProperty, 9);
            weightEntry.SetBinding(Entry.TextProperty, "Weight");
            weightEntry.Keyboard = Keyboard.Numeric;
            weightEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            weightEntry.VerticalOptions = LayoutOptions.Center;
            weightEntry.HeightRequest = -1;
            weightStack.Children.Add(weightEntry);

            weightRequiredStack.Orientation = StackOrientation.Vertical;
            weightRequiredStack.HorizontalOptions = LayoutOptions.Fill;
            weightRequiredStack.Spacing = 0;
            weightRequiredStack.Padding = new Thickness(0);

            var weightRequiredLabel = new Label { Text = ESPResource.fieldIsRequired };
            weightRequiredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsWeightRequiredVisible");
            weightRequiredLabel.SetDynamicResource(VisualElement.StyleProperty, "ValidationEntryWarningStyle");
            weightRequiredLabel.Margin = PlatformValue(new Thickness(0), new Thickness(4, -8, 4, 0));
            weightRequiredStack.Children.Add(weightRequiredLabel);
            weightStack.Children.Add(weightRequiredStack);

            var weightUnitButton = new Button();
            weightUnitButton.Margin = new Thickness(8, 0, 0, 0);
            weightUnitButton.SetBinding(Button.TextProperty, "WeightUnit");
            weightUnitButton.SetDynamicResource(Button.FontSizeProperty, "BaseFontSize");
            weightUnitButton.VerticalOptions = LayoutOptions.CenterAndExpand;
            weightUnitButton.HorizontalOptions = LayoutOptions.End;
            weightUnitButton.SetBinding(Button.CommandProperty, "ChangeWeightUnitCommand");
            weightUnitButton.WidthRequest = PlatformValue(50d, -1d);
            weightUnitButton.HeightRequest = PlatformValue(30d, 40d);
            weightStack.Children.Add(weightUnitButton);
            pieceGrid.Children.Add(weightStack);

            contentStack.Children.Add(pieceGrid);

            // Attachments, damage, seal and references
            attachmentsStack.Orientation = StackOrientation.Vertical;
            attachmentsStack.Padding = new Thickness(0, 5, 0, 0);
            attachmentsStack.Spacing = 0;
            attachmentsStack.HorizontalOptions = LayoutOptions.Fill;
            attachmentsStack.VerticalOptions = LayoutOptions.Start;

            attachmentsHeader.Orientation = StackOrientation.Horizontal;
            attachmentsHeader.Margin = new Thickness(20, 0);

            var attachmentsLabel = new Label
            {
                Text = ESPResource.captureEventPageAttachments,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            attachmentsHeader.Children.Add(attachmentsLabel);

            var damageIcon = new Label();
            damageIcon.FontSize = 32;
            damageIcon.Text = "\uF071";
            damageIcon.TextColor = (Color)Application.Current.Resources["SwitchesColor"];
            damageIcon.Style = (Style)Application.Current.Resources["FontIcon"];
            damageIcon.HorizontalOptions = LayoutOptions.End;
            damageIcon.VerticalOptions = LayoutOptions.Center;
            damageIcon.HorizontalTextAlignment = TextAlignment.Center;
            damageIcon.VerticalTextAlignment = TextAlignment.Center;
            damageIcon.SetBinding(VisualElement.OpacityProperty, "HasDamage", converter: Bool2OpacityConverter.Instance);
            damageIcon.Margin = new Thickness(5, 0);
            var damageTap = new TapGestureRecognizer();
            damageTap.Tapped += OnDamageTapped;
            damageIcon.GestureRecognizers.Add(damageTap);
            attachmentsHeader.Children.Add(damageIcon);

            var sealIcon = new Label();
            sealIcon.FontSize = 34;
            sealIcon.Text = "\uF023";
            sealIcon.TextColor = (Color)Application.Current.Resources["SwitchesColor"];
            sealIcon.Style = (Style)Application.Current.Resources["FontIcon"];
            sealIcon.HorizontalOptions = LayoutOptions.End;
            sealIcon.VerticalOptions = LayoutOptions.Center;
            sealIcon.HorizontalTextAlignment = TextAlignment.Center;
            sealIcon.VerticalTextAlignment = TextAlignment.Center;
            sealIcon.SetBinding(VisualElement.OpacityProperty, "HasSeal", converter: Bool2OpacityConverter.Instance);
            sealIcon.Margin = new Thickness(5, 0);
            var sealTap = new TapGestureRecognizer();
            sealTap.Tapped += OnSealTapped;
            sealIcon.GestureRecognizers.Add(sealTap);
            attachmentsHeader.Children.Add(sealIcon);

            var photoIcon = new Label();
            photoIcon.FontSize = 32;
            photoIcon.Text = "\uF030";
            photoIcon.TextColor = (Color)Application.Current.Resources["SwitchesColor"];
            photoIcon.Style = (Style)Application.Current.Resources["FontIcon"];
            photoIcon.HorizontalOptions = LayoutOptions.End;
            photoIcon.VerticalOptions = LayoutOptions.Center;
            photoIcon.HorizontalTextAlignment = TextAlignment.Start;
            photoIcon.VerticalTextAlignment = TextAlignment.Center;
            photoIcon.SetBinding(VisualElement.OpacityProperty, "HasPhoto", converter: Bool2OpacityConverter.Instance);
            photoIcon.Margin = new Thickness(5, 0, 0, 0);
            var photoTap = new TapGestureRecognizer();
            photoTap.Tapped += OnAddPhotoPiece;
            photoIcon.GestureRecognizers.Add(photoTap);
            attachmentsHeader.Children.Add(photoIcon);

            attachmentsStack.Children.Add(attachmentsHeader);

            var attachmentsLine = new BoxView { Style = (Style)Application.Current.Resources["Horizontal1ptLineStyle"] };
            attachmentsStack.Children.Add(attachmentsLine);

            requiredMessagesStack.Padding = new Thickness(20, 0);
            requiredMessagesStack.Orientation = StackOrientation.Vertical;
            requiredMessagesStack.Spacing = 0;

            var cargoPictureRequiredLabel = new Label();
            cargoPictureRequiredLabel.SetBinding(Label.TextProperty, "CargoPictureRequiredMessage");
            cargoPictureRequiredLabel.VerticalOptions = LayoutOptions.Start;
            cargoPictureRequiredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCargoPictureRequiredVisible");
            cargoPictureRequiredLabel.SetBinding(VisualElement.StyleProperty, "CargoPictureMandatoryStatus", converter: MandatoryStatusToStyleConverter.Instance);
            requiredMessagesStack.Children.Add(cargoPictureRequiredLabel);

            var damagePhotoRequiredLabel = new Label { Text = ESPResource.eventPiecePageDamagePhotoRequiredLbl };
            damagePhotoRequiredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsDamagePhotoRequiredVisible");
            damagePhotoRequiredLabel.SetDynamicResource(VisualElement.StyleProperty, "ValidationEntryWarningStyle");
            requiredMessagesStack.Children.Add(damagePhotoRequiredLabel);

            attachmentsStack.Children.Add(requiredMessagesStack);

            attachmentsScroll.Padding = new Thickness(20, 5, 20, 0);
            attachmentsScroll.HeightRequest = 80;
            attachmentsScroll.SetBinding(VisualElement.IsVisibleProperty, "HasAttachments");
            attachmentsScroll.Orientation = ScrollOrientation.Horizontal;
            attachmentsScroll.HorizontalOptions = LayoutOptions.Fill;
            attachmentsContent.Orientation = StackOrientation.Horizontal;
            attachmentsScroll.Content = attachmentsContent;
            attachmentsGrid.Children.Add(attachmentsScroll);

            var attachmentsLoading = new ActivityIndicator();
            attachmentsLoading.Color = (Color)Application.Current.Resources["BaseTextColor"];
            attachmentsLoading.IsRunning = true;
            attachmentsLoading.SetBinding(VisualElement.IsVisibleProperty, "IsLoadingAttachments", BindingMode.OneWay);
            attachmentsLoading.HeightRequest = 32;
            attachmentsLoading.WidthRequest = 32;
            attachmentsLoading.VerticalOptions = LayoutOptions.Center;
            attachmentsLoading.HorizontalOptions = LayoutOptions.Center;
            attachmentsGrid.Children.Add(attachmentsLoading);

            attachmentsStack.Children.Add(attachmentsGrid);

            detailsGrid.Margin = new Thickness(20, 5, 20, 0);
            detailsGrid.VerticalOptions = LayoutOptions.Start;
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowSpacing = PlatformValue(10d, 0d);

            var damageLabel = new Label();
            damageLabel.SetBinding(VisualElement.IsVisibleProperty, "HasDamage");
            Grid.SetRow(damageLabel, 0);
            Grid.SetColumn(damageLabel, 0);
            damageLabel.Text = ESPResource.captureEventPageDamage;
            damageLabel.VerticalTextAlignment = TextAlignment.Center;
            damageLabel.Margin = new Thickness(0, 0, 5, 0);
            damageLabel.VerticalOptions = LayoutOptions.Center;
            detailsGrid.Children.Add(damageLabel);

            damagePicker.SetBinding(VisualElement.IsVisibleProperty, "HasDamage");
            Grid.SetRow(damagePicker, 0);
            Grid.SetColumn(damagePicker, 1);
            Grid.SetColumnSpan(damagePicker, 2);
            damagePicker.ItemDisplayBinding = new Binding("Value");
            damagePicker.SetBinding(Picker.ItemsSourceProperty, "Damages");
            damagePicker.SetBinding(Picker.SelectedItemProperty, "SelectedDamage");
            detailsGrid.Children.Add(damagePicker);

            var sealReferenceLabel = new Label();
            sealReferenceLabel.SetBinding(VisualElement.IsVisibleProperty, "HasSeal");
            Grid.SetRow(sealReferenceLabel, 1);
            Grid.SetColumn(sealReferenceLabel, 0);
            sealReferenceLabel.Text = ESPResource.sealReferenceLbl;
            sealReferenceLabel.VerticalTextAlignment = TextAlignment.Center;
            sealReferenceLabel.VerticalOptions = LayoutOptions.Center;
            detailsGrid.Children.Add(sealReferenceLabel);

            var sealReferenceEntry = new LimitedEntry();
            sealReferenceEntry.SetBinding(VisualElement.IsVisibleProperty, "HasSeal");
            Grid.SetRow(sealReferenceEntry, 1);
            Grid.SetColumn(sealReferenceEntry, 1);
            Grid.SetColumnSpan(sealReferenceEntry, 2);
            sealReferenceEntry.SetBinding(Entry.TextProperty, "SealReference");
            sealReferenceEntry.HorizontalOptions = LayoutOptions.Fill;
            detailsGrid.Children.Add(sealReferenceEntry);

            var scanSealIcon = new Label();
            scanSealIcon.SetBinding(VisualElement.IsVisibleProperty, "HasSeal");
            Grid.SetRow(scanSealIcon, 1);
            Grid.SetColumn(scanSealIcon, 3);
            scanSealIcon.Text = "\uF02A";
            scanSealIcon.Style = (Style)Application.Current.Resources["FontIcon"];
            scanSealIcon.VerticalTextAlignment = TextAlignment.Center;
            scanSealIcon.VerticalOptions = LayoutOptions.Center;
            scanSealIcon.FontSize = 32;
            scanSealIcon.Margin = new Thickness(5, 0, 0, 0);
            var scanSealTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            scanSealTap.SetBinding(TapGestureRecognizer.CommandProperty, "ScanSealReferenceCommand");
            scanSealIcon.GestureRecognizers.Add(scanSealTap);
            detailsGrid.Children.Add(scanSealIcon);

            var referenceLabel = new Label();
            Grid.SetRow(referenceLabel, 2);
            Grid.SetColumn(referenceLabel, 0);
            referenceLabel.Text = ESPResource.eventPiecePageReferenceLbl;
            referenceLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            referenceLabel.VerticalOptions = LayoutOptions.Center;
            referenceLabel.FontAttributes = FontAttributes.Bold;
            detailsGrid.Children.Add(referenceLabel);

            var customReferenceEntry = new LimitedEntry();
            Grid.SetRow(customReferenceEntry, 2);
            Grid.SetColumn(customReferenceEntry, 1);
            customReferenceEntry.SetBinding(Entry.TextProperty, "CustomReferenceToAdd");
            customReferenceEntry.HorizontalOptions = LayoutOptions.Fill;
            customReferenceEntry.Completed += CustomReferenceCompleted;
            customReferenceEntry.HeightRequest = PlatformValue(33d, -1d);
            customReferenceEntry.VerticalOptions = PlatformValue(LayoutOptions.Center, LayoutOptions.Fill);
            detailsGrid.Children.Add(customReferenceEntry);

            var addReferenceIcon = new Label();
            addReferenceIcon.FontSize = 36;
            Grid.SetRow(addReferenceIcon, 2);
            Grid.SetColumn(addReferenceIcon, 2);
            addReferenceIcon.HorizontalOptions = LayoutOptions.End;
            addReferenceIcon.VerticalOptions = LayoutOptions.Center;
            addReferenceIcon.HorizontalTextAlignment = TextAlignment.Center;
            addReferenceIcon.VerticalTextAlignment = TextAlignment.Center;
            addReferenceIcon.Text = "\uF055";
            addReferenceIcon.Margin = new Thickness(6, 0);
            addReferenceIcon.SetBinding(VisualElement.OpacityProperty, new Binding("CustomReferenceToAdd", converter: Bool2OpacityConverter.Instance, converterParameter: "notNull"));
            addReferenceIcon.TextColor = (Color)Application.Current.Resources["SwitchesColor"];
            addReferenceIcon.Style = (Style)Application.Current.Resources["FontIcon"];
            var addReferenceTap = new TapGestureRecognizer();
            addReferenceTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddCustomReferenceCommand");
            addReferenceIcon.GestureRecognizers.Add(addReferenceTap);
            detailsGrid.Children.Add(addReferenceIcon);

            var scanReferenceIcon = new Label();
            Grid.SetRow(scanReferenceIcon, 2);
            Grid.SetColumn(scanReferenceIcon, 3);
            scanReferenceIcon.Text = "\uF02A";
            scanReferenceIcon.Style = (Style)Application.Current.Resources["FontIcon"];
            scanReferenceIcon.VerticalTextAlignment = TextAlignment.Center;
            scanReferenceIcon.VerticalOptions = LayoutOptions.Center;
            scanReferenceIcon.FontSize = 32;
            scanReferenceIcon.Margin = new Thickness(5, 0, 0, 0);
            var scanReferenceTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            scanReferenceTap.SetBinding(TapGestureRecognizer.CommandProperty, "ScanCustomReferenceCommand");
            scanReferenceIcon.GestureRecognizers.Add(scanReferenceTap);
            detailsGrid.Children.Add(scanReferenceIcon);

            attachmentsStack.Children.Add(detailsGrid);
            contentStack.Children.Add(attachmentsStack);

            // Custom references list
            referenceListStack.Orientation = StackOrientation.Vertical;
            referenceListStack.Padding = new Thickness(0, 5);
            referenceListStack.HorizontalOptions = LayoutOptions.Fill;
            referenceListStack.VerticalOptions = LayoutOptions.StartAndExpand;
            referenceListStack.Spacing = 0;

            var referencesLine = new BoxView();
            referencesLine.Style = (Style)Application.Current.Resources["Horizontal1ptLineStyle"];
            referencesLine.VerticalOptions = LayoutOptions.Start;
            referenceListStack.Children.Add(referencesLine);

            customReferenceList.SetBinding(ListView.ItemsSourceProperty, "CustomReferences");
            customReferenceList.HasUnevenRows = false;
            customReferenceList.RowHeight = 50;
            customReferenceList.VerticalOptions = LayoutOptions.FillAndExpand;
            customReferenceList.SelectionMode = ListViewSelectionMode.None;
            customReferenceList.Resources = listResources;
            customReferenceList.ItemTemplate = CreateCustomReferenceTemplate();
            referenceListStack.Children.Add(customReferenceList);

            contentStack.Children.Add(referenceListStack);
            scrollView.Content = contentStack;
            mainStack.Children.Add(scrollView);

            var footerLine = new BoxView();
            footerLine.Style = (Style)Application.Current.Resources["Horizontal1ptLineStyle"];
            footerLine.HeightRequest = 1;
            mainStack.Children.Add(footerLine);

            // Footer with scanning and piece navigation
            footerStack.Orientation = StackOrientation.Vertical;
            footerStack.Margin = new Thickness(20, 10);
            footerStack.VerticalOptions = LayoutOptions.End;

            var resumeScanningButton = new Button { Text = ESPResource.barcodeScannerBtnResumeScanning };
            resumeScanningButton.SetBinding(VisualElement.IsVisibleProperty, "IsResumeScanningVisible");
            resumeScanningButton.SetBinding(Button.CommandProperty, "ResumeScanningCommand");
            footerStack.Children.Add(resumeScanningButton);

            navigationGrid.SetBinding(VisualElement.IsVisibleProperty, "IsResumeScanningVisible", converter: InverseBoolConverter.Instance);
            navigationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            navigationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

            var piecePositionLabel = new Label();
            Grid.SetColumn(piecePositionLabel, 0);
            Grid.SetColumnSpan(piecePositionLabel, 3);
            Grid.SetRow(piecePositionLabel, 0);
            piecePositionLabel.Margin = new Thickness(10, 0, 10, -5);
            piecePositionLabel.SetBinding(Label.TextProperty, "CurrentPiecePosition");
            piecePositionLabel.VerticalOptions = LayoutOptions.End;
            piecePositionLabel.HorizontalOptions = LayoutOptions.Center;
            piecePositionLabel.HorizontalTextAlignment = TextAlignment.Center;
            navigationGrid.Children.Add(piecePositionLabel);

            var previousPieceButton = new Button();
            Grid.SetColumn(previousPieceButton, 0);
            Grid.SetRow(previousPieceButton, 1);
            previousPieceButton.SetDynamicResource(VisualElement.StyleProperty, "SecondaryActionButtonStyle");
            previousPieceButton.Text = ESPResource.eventPiecePagePreviousPieceBtn;
            previousPieceButton.SetBinding(Button.CommandProperty, "NavigateToPreviousPieceCommand");
            previousPieceButton.SetBinding(VisualElement.IsEnabledProperty, "IsPreviousButtonEnabled");
            previousPieceButton.VerticalOptions = LayoutOptions.Center;
            navigationGrid.Children.Add(previousPieceButton);

            var addPieceIcon = new Label();
            Grid.SetColumn(addPieceIcon, 1);
            Grid.SetRow(addPieceIcon, 1);
            addPieceIcon.Margin = new Thickness(10, 0);
            addPieceIcon.FontSize = 48;
            addPieceIcon.VerticalOptions = LayoutOptions.Center;
            addPieceIcon.HorizontalOptions = LayoutOptions.Center;
            addPieceIcon.HorizontalTextAlignment = TextAlignment.Center;
            addPieceIcon.Text = "\uF055";
            addPieceIcon.TextColor = (Color)Application.Current.Resources["SwitchesColor"];
            addPieceIcon.Style = (Style)Application.Current.Resources["FontIcon"];
            var addPieceTap = new TapGestureRecognizer();
            addPieceTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddNewPieceCommand");
            addPieceIcon.GestureRecognizers.Add(addPieceTap);
            navigationGrid.Children.Add(addPieceIcon);

            var nextPieceButton = new Button();
            Grid.SetColumn(nextPieceButton, 2);
            Grid.SetRow(nextPieceButton, 1);
            nextPieceButton.SetDynamicResource(VisualElement.StyleProperty, "SecondaryActionButtonStyle");
            nextPieceButton.Text = ESPResource.eventPiecePageNextPieceBtn;
            nextPieceButton.SetBinding(Button.CommandProperty, "NavigateToNextPieceCommand");
            nextPieceButton.SetBinding(VisualElement.IsEnabledProperty, "IsNextButtonEnabled");
            nextPieceButton.VerticalOptions = LayoutOptions.Center;
            navigationGrid.Children.Add(nextPieceButton);

            footerStack.Children.Add(navigationGrid);
            mainStack.Children.Add(footerStack);

            Content = mainStack;
        }

        /// <summary>
        /// Any platform other than iOS or Android gets default(T), so a double request becomes 0.
        /// </summary>
        private static T PlatformValue<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return default(T);
            }
        }
    }
}
