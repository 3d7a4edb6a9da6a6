/*
 * Code-behind for a piece capture page. It sizes the custom-reference list to fit its rows, and
 * while the page is visible it listens for view-model messages that the list changed. Photo,
 * damage, seal and entry-completion events are forwarded to the view model or the base page.
 * Subscribing on appear and unsubscribing on disappear limits message handling to the time the
 * page is shown.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALDEVAN.Tools;
using TALDEVAN.i18n;
using TALDEVAN.ViewModels.Capture;

namespace TALDEVAN.Pages.Capture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventPiecePage : EventPiecePageXaml
    {
        protected override StackLayout StackAttachments => _stackAttachments;

        public EventPiecePage()
        {
            InitializeComponent();
            // Adds the damage picker to the base page's _pickersToDetach collection.
            _pickersToDetach.Add(DamagePicker);
        }

        #region Lifecycle
        protected override async void OnAppearing()
        {
            await TaskHelper.RunOnMainThread(() =>
            {
                // Height is the reference count times the row height, e.g. 3 references at 40
                // gives 120, so every row fits.
                CustomReferenceLst.HeightRequest = ViewModel.CustomReferences.Count * CustomReferenceLst.RowHeight;
            });
            MessagingCenter.Subscribe<EventPieceViewModel>(this, "PieceCustomReferenceChanged", OnPieceCustomReferenceChanged);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EventPieceViewModel>(this, "PieceCustomReferenceChanged");
        }
        #endregion

        #region Handlers
        async void OnPieceCustomReferenceChanged(object obj)
        {
            await TaskHelper.RunOnMainThread(() =>
            {
                CustomReferenceLst.HeightRequest = ViewModel.CustomReferences.Count * CustomReferenceLst.RowHeight;
            });
        }
        async void OnAddPhotoPiece(object sender, EventArgs e)
        {
            if(!ViewModel.CanAddPicture)
            {
                return;
            }

            // The returned string is compared with the resource texts; cancel or dismissal matches
            // neither branch, so nothing happens.
            var result = await DisplayActionSheet(ESPResource.eventPiecePagePiecePictureTitle,
                                                  ESPResource.cancel,
                                                  null,
                                                  ESPResource.eventPiecePageTakePiecePhoto,
                                                  ESPResource.captureEventPagePhotoGallery);

            if(result == ESPResource.captureEventPagePhotoGallery)
            {
                await ViewModel.PickPhotoPiece();
            }
            else if(result == ESPResource.eventPiecePageTakePiecePhoto)
            {
                await ViewModel.TakePhotoPiece();
            }
        }

        void OnDamageTapped(object sender, EventArgs e)
        {
            ViewModel.ToggleDamage();
        }

        /// <summary>
        /// Hides the base member with new and only calls it, so the behaviour stays the base
        /// page's.
        /// </summary>
        protected new void OnSealTapped(object sender, EventArgs e)
        {
            base.OnSealTapped(sender, e);
        }
        #endregion

        #region Events References
        void CustomReferenceCompleted(object sender, EventArgs e)
        {
            // Completing the entry runs the add command with a null parameter.
            ViewModel.AddCustomReferenceCommand.Execute(null);
        }
        #endregion
    }
}
