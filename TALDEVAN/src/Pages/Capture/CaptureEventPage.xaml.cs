/*
 * Code-behind for the event capture page. It takes its view model from the locator, wires the
 * signature pad callback and an "EventsCollectionModified" subscription in the constructor, and
 * routes taps to the view model for submitting, signatures, driver pictures and GPS. A visibility
 * flag, set in OnAppearing and cleared in OnDisappearing, decides whether collection messages
 * resize the event list. DetachPage runs the base detach and then strips bindings from named
 * controls.
 */
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using TALDEVAN.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Capture
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CaptureEventPage : CaptureEventPageXaml
    {
        /// <summary>
        /// True between OnAppearing and OnDisappearing; while false, collection-change messages are
        /// ignored.
        /// </summary>
        private bool _isVisible;
        public TextAlignment TextAlignment { get; set; }
        protected override StackLayout StackAttachments
        {
            get => _stackAttachments;
        }
        

        public CaptureEventPage()
        {
            // Assigned before InitializeComponent, so the view model already exists when the XAML
            // loads.
            ViewModel = ViewModelLocator.Instance.CaptureEventViewModel;

            InitializeComponent();

            _pickersToDetach.Add(EventTypePicker);

            // The pad's signed result comes back as bytes through
            // SignaturePadFormView_SignatureValidated.
            SignaturePadFormView.SignatureValidated += SignaturePadFormView_SignatureValidated;

            // The message payload is not used; the handler reads ViewModel.AllEventItems instead.
            MessagingCenter.Subscribe<ObservableCollection<EventSubmitModel>>(this, "EventsCollectionModified",
                EventsCollectionChanged);
        }
        /// <summary>
        /// The parameter is unused, which is why OnAppearing can pass null.
        /// </summary>
        private async void EventsCollectionChanged(ObservableCollection<EventSubmitModel> events)
        {
            if (!_isVisible)
            {
                return;
            }
            await TaskHelper.RunOnMainThread(() =>
            {
                // Marshalled to the main thread because it changes a view. The list is sized to
                // fit every row: a RowHeight of 40 with 3 items gives 120.
                EventItemsLv.HeightRequest = EventItemsLv.RowHeight * ViewModel.AllEventItems.Count;
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _isVisible = true;
            // Recomputes the height on each appearance, which covers changes that arrived while
            // the page was hidden and were dropped.
            EventsCollectionChanged(null);
        }
        protected override void OnDisappearing()
        {
            _isVisible = false;
            base.OnDisappearing();
        }
        private async void OnSubmitClicked(object sender, EventArgs e)
        {
            // Ignores taps while a submit is still running.
            if (ViewModel.IsBusy)
            {
                return;
            }

            // Busy is disposed at the end of the block, even if Submit throws.
            using (new Busy(ViewModel))
            {
                bool result = await ViewModel.Submit();
                if (result)
                {
                    // Returns to the root page only on success; a false result leaves the user on
                    // this page.
                    await SingletonBase<NavigationService>.Instance.PopToRootAsync();
                }
            }
        }
        private async void OnAddSignature(object sender, EventArgs e)
        {
            if (!ViewModel.CanAddSignature)
            {
                return;
            }

            string result;
            // The sign-on-glass choice is offered only when it is allowed; otherwise taking a
            // photo is the only option.
            if (ViewModel.IsSignOnGlassAllowed)
            {
                result = await DisplayActionSheet(ESPResource.captureEventPageSignTitle, ESPResource.cancel, null, ESPResource.captureEventPageSignOnGlass, ESPResource.captureEventPageSignTakePhoto);
            }
            else
            {
                result = await DisplayActionSheet(ESPResource.captureEventPageSignTitle, ESPResource.cancel, null, ESPResource.captureEventPageSignTakePhoto);
            }

            // Cancel or a dismissed sheet matches neither option, so nothing happens.
            if (result == ESPResource.captureEventPageSignOnGlass)
            {
                // Example: key "PU" with refs A1 and A2 gives "PU / <now> / A1 / A2 / ". A null
                // event type leaves the key empty.
                string title = ViewModel.SelectedEventType?.Key + " / " + DateTime.Now + " / ";

                foreach (EventSubmitModel eventSubmitModel in ViewModel.AllEventItems)
                {
                    title = title + eventSubmitModel.RefNumber + " / ";
                }

                SignaturePadFormView.SetSignatureMode(title);

                // The shared pad is shown inside a new modal page.
                await Navigation.PushModalAsync(new ContentPage { Content = SignaturePadFormView });
            }
            else if (result == ESPResource.captureEventPageSignTakePhoto)
            {
                await ViewModel.AddAttachment(AttachmentModel.AttachmentType.Signature);
            }
        }
        private async void OnAddDriverPicture(object sender, EventArgs e)
        {
            if (!ViewModel.CanAddDriverPicture)
            {
                return;
            }

            string result = await DisplayActionSheet(ESPResource.captureEventPageDriverPictureTitle, ESPResource.cancel, null, ESPResource.captureEventPagePersonTakePhoto, ESPResource.captureEventPagePhotoGallery);

            // The extra true argument is passed only for the gallery choice.
            if (result == ESPResource.captureEventPagePhotoGallery)
            {
                await ViewModel.AddAttachment(AttachmentModel.AttachmentType.Person, true);
            }
            else if (result == ESPResource.captureEventPagePersonTakePhoto)
            {
                await ViewModel.AddAttachment(AttachmentModel.AttachmentType.Person);
            }
        }
        private async void OnUpdateGpsPosition(object sender, EventArgs e)
        {
            if (!ViewModel.IsGpsAllowed)
            {
                return;
            }

            // With no position yet, the menu is skipped and a position is requested directly.
            if (!ViewModel.HasGpsPositionData)
            {
                ViewModel.UpdateGpsPosition(true);
                return;
            }

            string result = await DisplayActionSheet(ESPResource.gpsTitle, ESPResource.cancel, null, ESPResource.gpsUpdatePosition, ESPResource.gpsDisplayPositionOnMap);

            if (result == ESPResource.gpsDisplayPositionOnMap)
            {
                try
                {
                    // Commas are replaced so that decimal-comma cultures produce "48.2,16.3"
                    // rather than "48,2,16,3", which would be ambiguous.
                    var location = ViewModel.GeoPosition.Latitude.ToString().Replace(",", ".") + "," + ViewModel.GeoPosition.Longitude.ToString().Replace(",", ".");
                    // On any other platform nothing is opened.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            await Launcher.TryOpenAsync(new Uri("http://maps.apple.com/?q=" + WebUtility.UrlEncode(location)));
                            break;
                        case Device.Android:
                            await Launcher.TryOpenAsync(new Uri("geo:0,0?q=" + WebUtility.UrlEncode(location)));
                            break;
                        case Device.UWP:
                            await Launcher.TryOpenAsync(new Uri("bingmaps:?where=" + Uri.EscapeDataString(location)));
                            break;
                    }
                }
                catch
                {
                }
            }
            else if (result == ESPResource.gpsUpdatePosition)
            {
                ViewModel.UpdateGpsPosition(true);
            }
        }
        private void SignaturePadFormView_SignatureValidated(object sender, byte[] e)
        {
            ViewModel.AddSignature(e);
        }
        private void OnScannedItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            ListView listView = (ListView)sender;
            ViewModel.OnOpenPiecesCommand.Execute(e.SelectedItem);
            // Clearing the selection lets the same row be tapped again. Because this raises the
            // event again with null, the guard above is needed.
            listView.SelectedItem = null;
        }
        private double _minEventTypePickerHeight = 39;
        private void EventTypePicker_OnSizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform != Device.Android)
            {
                return;
            }

            // Android only. Example: a picker height of 60 pushes the attachments down by a 21 top
            // margin; at 39 or below, the margin is zero.
            if (EventTypePicker.Height - _minEventTypePickerHeight > 0)
            {
                AttachmentsStk.Margin = new Thickness(0, EventTypePicker.Height - _minEventTypePickerHeight, 0, 0);
            }
            else
            {
                AttachmentsStk.Margin = new Thickness(0);
            }
        }

        public override void DetachPage()
        {
            // Runs the base detach first, then removes the bindings; any failure while removing
            // them is ignored.
            base.DetachPage();
            try
            {
                btnSubmit.RemoveBinding(VisualElement.IsEnabledProperty);
                EventItemsLv.RemoveBinding(ItemsView<Cell>.ItemsSourceProperty);
                EventTypePicker.RemoveBinding(Picker.ItemsSourceProperty);
                EventTypePicker.RemoveBinding(Picker.SelectedItemProperty);
                _attachScroll.RemoveBinding(VisualElement.IsVisibleProperty);
                _lblDriverPicture.RemoveBinding(VisualElement.OpacityProperty);
            }
            catch
            {
            }
        }
    }
}
