/*
 * Code-behind for a capture page bound to the locator's ReferenceViewModel. It turns list
 * selection, taps, menu items and button clicks into view-model calls such as PieceSelected,
 * ToggleDamage, AddAttachment, SubmitPiece and DeletePieceCommand. The piece list gets its items
 * only on the first appearance, and DetachPage drops the submit button's bindings.
 */
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.ViewModels;
using TALDEVAN.ViewModels.Capture;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Capture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferencePage : ReferencePageXaml
    {
        protected override StackLayout StackAttachments
        {
            get
            {
                return _stackAttachments;
            }
        }

        /// <summary>
        /// Lets OnAppearing assign the piece list's ItemsSource only once per page instance; later
        /// appearances keep the same collection.
        /// </summary>
        private bool _isFirstAppearing = true;

        public ReferencePage()
        {
            InitializeComponent();

            // DamagePicker is added to _pickersToDetach, a list held by the base page.
            _pickersToDetach.Add(DamagePicker);

            BindingContext = SingletonBase<ViewModelLocator>.Instance.ReferenceViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // We should not handle the items assignement in the ViewModelBase Page Appearing because every VM is not the same
            // One should have a list of items that he will show at the first appearance of the page
            if (_isFirstAppearing)
            {
                _isFirstAppearing = false;

                PiecesLstView.ItemsSource = this.ViewModel.PiecesItemsVm;
            }
        }

        public override void DetachPage()
        {
            base.DetachPage();

            // Both bindings are removed so the button stops following the view model once the page
            // is detached.
            btnSubmitPieces.RemoveBinding(VisualElement.IsEnabledProperty);
            btnSubmitPieces.RemoveBinding(VisualElement.IsVisibleProperty);
        }

        private async void OnPieceItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this handler again with null, which this return
            // absorbs; clearing it lets the same piece be tapped again.
            if (e.SelectedItem == null)
            {
                return;
            }

            (sender as ListView).SelectedItem = null;

            var pieceItem = e.SelectedItem as EventPieceItemViewModel;
            await ViewModel.PieceSelected(pieceItem.Piece);
        }

        private void OnDamageTapped(object sender, EventArgs e)
        {
            this.ViewModel.ToggleDamage();
        }

        private async void OnAddPhotoCargo(object sender, EventArgs e)
        {
            if (!this.ViewModel.CanAddPhoto)
                return;

            // The sheet returns the chosen button's text, so cancelling or dismissing matches
            // neither branch and nothing is added.
            string action = await DisplayActionSheet(ESPResource.captureEventPagePhotoTitle, ESPResource.cancel, null, ESPResource.captureEventPagePhotoCargo, ESPResource.captureEventPagePhotoGallery);
            if (action == ESPResource.captureEventPagePhotoGallery)
            {
                await this.ViewModel.AddAttachment(AttachmentModel.AttachmentType.Photo, true);
            }
            else if (action == ESPResource.captureEventPagePhotoCargo)
            {
                await this.ViewModel.AddAttachment(AttachmentModel.AttachmentType.Photo, false);
            }
        }

        private async void OnSubmitClicked(object sender, EventArgs e)
        {
            // A second tap while a submit is running returns here; Busy is disposed when the using
            // block ends, even if SubmitPiece throws.
            if (ViewModel.IsBusy)
            {
                return;
            }

            using (Busy busy = new Busy(ViewModel))
            {
                bool isPiecesSubmitted = await this.ViewModel.SubmitPiece();
                // The page is popped only when SubmitPiece reports success; otherwise the user
                // stays here.
                if (isPiecesSubmitted)
                {
                    await SingletonBase<NavigationService>.Instance.PopAsync();
                }
            }
        }

        private void DeletePieceClicked(object sender, EventArgs e)
        {
            var menuItem = ((MenuItem)sender);
            // The null check and type pattern skip menu items whose BindingContext is not a piece
            // row.
            if (menuItem?.BindingContext is EventPieceItemViewModel pieceItem)
            {
                ViewModel.DeletePieceCommand.Execute(pieceItem.Piece);
            }
        }

        protected new void OnSealTapped(object sender, EventArgs e)
        {
            // Hides the base handler with new and forwards to it unchanged.
            base.OnSealTapped(sender, e);
        }

        private async void OnShowShipmentTapped(object sender, EventArgs e)
        {
            // Pushes the details page with the page's own Navigation, not NavigationService as the
            // submit handler does.
            await Navigation.PushAsync(new ShipmentDetails(ViewModel.SelectedEvent));
        }
    }
}
