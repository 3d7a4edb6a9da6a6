/*
 * Generic base for capture pages that shows the view model's attachments as a row of tappable
 * thumbnail images in a stack supplied by the subclass. On first appearance it inserts thumbnails
 * for the attachments already present, then subscribes to collection changes, and DetachPage
 * removes that subscription. Each change removes or inserts images, matching them to attachments
 * through an Id stored in ClassId. Tapping a thumbnail opens a signature viewer for signatures, or
 * a shared redlining pad for other attachments. The pad's validate and delete events feed back
 * into the view model.
 */
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Tools;
using TALDEVAN.Views;
using Xamarin.Forms;
using System.Linq;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System;
using System.IO;
using TALDEVAN.i18n;
using TALDEVAN.ViewModels.Capture;


namespace TALDEVAN.Pages.Capture
{
    public class CaptureBasePage<T> : BaseContentPage<T> where T : CaptureBaseViewModel, new()
    {
        private SignaturePadFormView _signaturePadFormView;
        /// <summary>
        /// Built lazily on first access, and its events are hooked only then, so the handlers are
        /// attached once for the page's lifetime.
        /// </summary>
        protected SignaturePadFormView SignaturePadFormView
        {
            get
            {
                if (_signaturePadFormView != null)
                {
                    return _signaturePadFormView;
                }

                _signaturePadFormView = new SignaturePadFormView();
                _signaturePadFormView.RedliningDeleted += SignaturePadFormView_RedliningDeleted;
                _signaturePadFormView.RedliningValidated += SignaturePadFormView_RedliningValidated;
                return _signaturePadFormView;
            }
        }

        /// <summary>
        /// Subclasses must override this, because any thumbnail rendering or removal goes through
        /// it and the base getter throws.
        /// </summary>
        protected virtual StackLayout StackAttachments { get  { throw new NotSupportedException("StackAttachments must be implemented"); } }

        private bool _firstAppear = true;
        private bool _isRefreshingAttachments = false;


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Guards against reappearing, which would otherwise insert duplicate thumbnails and
            // subscribe AttachmentsChanged a second time.
            if (_firstAppear)
            {
                // Not awaited, so OnAppearing returns before the thumbnails are built.
                InitAttachmentsAsync();
                _firstAppear = false;
            }
        }

        public override void DetachPage()
        {
            base.DetachPage();
            ViewModel.Attachments.CollectionChanged -= AttachmentsChanged;
        }

        private async void InitAttachmentsAsync()
        {
            for (int i = 0; i < ViewModel.Attachments.Count; i++)
            {
                var a = ViewModel.Attachments[i];
                await AddAttachmentThumbnail(a, i);
            }

            ViewModel.Attachments.CollectionChanged += AttachmentsChanged;

        }

        protected async void AttachmentsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Polls every 100 ms so handler invocations run one after another; the flag is cleared
            // in finally, including on early return or error.
            while (_isRefreshingAttachments)
            {
                // wait the end of the previous refresh before doing a second in the same time
                await Task.Delay(100);
            }

            _isRefreshingAttachments = true;
            ViewModel.IsRenderingAttachments = true;
            try
            {
                // Replace is handled as a removal of the old items followed by an addition of the
                // new ones.
                if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    foreach (AttachmentModel item in e.OldItems)
                    {
                        // The cancel request is consumed here, so it stops only the current
                        // render; finally still resets both flags.
                        if (ViewModel.CancelAttachmentsRendering)
                        {
                            ViewModel.CancelAttachmentsRendering = false;
                            return;
                        }

                        // Images are matched by the ClassId set to the attachment Id in
                        // AddAttachmentThumbnail.
                        var itemToRemove = StackAttachments.Children.FirstOrDefault(img => img.ClassId == item.Id.ToString());
                        if (itemToRemove != null)
                        {
                            await TaskHelper.RunOnMainThread(() => StackAttachments.Children.Remove(itemToRemove));
                        }
                    }
                }

                if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    if (ViewModel.CancelAttachmentsRendering)
                    {
                        ViewModel.CancelAttachmentsRendering = false;
                        return;
                    }

                    foreach (AttachmentModel attach in e.NewItems)
                    {
                        var view = StackAttachments.Children.FirstOrDefault(img => img.ClassId == attach.Id.ToString());
                        // Skipping existing Ids avoids a duplicate image when a thumbnail is
                        // already shown.
                        if (view == null)
                        {
                            // Every new item uses NewStartingIndex, and AddAttachmentThumbnail
                            // clamps an index past the end to an append.
                            await AddAttachmentThumbnail(attach, e.NewStartingIndex);
                        }
                    }
                }

                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    // Reset clears every image without rebuilding any.
                    await TaskHelper.RunOnMainThread(() => StackAttachments.Children.Clear());
                }

            }
            catch (Exception ex)
            {
                // Errors are reported instead of escaping an async void handler.
                AppCenterManager.Report(ex, AppCenterManager.Severity.Error);
            }
            finally
            {
                ViewModel.IsRenderingAttachments = false;
                _isRefreshingAttachments = false;
            }
        }

        protected async Task AddAttachmentThumbnail(AttachmentModel attachment, int index)
        {
            // An attachment with no entry in Thumbnails gets no image and no error.
            if (ViewModel.Thumbnails.ContainsKey(attachment.Id))
            {
                Interfaces.Thumbnail thumbnail = ViewModel.Thumbnails[attachment.Id];

                thumbnail.Stream.Position = 0L;

                await TaskHelper.RunOnMainThread(() =>
                {
                    // With 3 children and index 5, index becomes 3 and the image is appended.
                    if (index >= StackAttachments.Children.Count)
                    {
                        index = StackAttachments.Children.Count;
                    }

                    // Height is fixed at 80 and width keeps the aspect ratio, so a 400 by 300
                    // thumbnail gets a width of about 106. The stream factory copies the bytes, so
                    // each load reads a fresh stream.
                    StackAttachments.Children.Insert(index, new Image
                    {
                        Aspect = Aspect.AspectFit,
                        Source = ImageSource.FromStream(() => new MemoryStream(thumbnail.Stream.ToArray())),
                        HeightRequest = 80,
                        WidthRequest = 80 * thumbnail.Width / thumbnail.Height,
                        ClassId = attachment.Id.ToString(),
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = new Command(() => OpenPhotoExecuted(attachment))
                            }
                        }
                    });
                });
            }
        }

        protected async void OpenPhotoExecuted(AttachmentModel attachment)
        {
            // A tap can come from an image whose attachment has since left the view model, so it
            // is ignored.
            if (ViewModel.Attachments.All(a => a.Id != attachment.Id))
            {
                return;
            }

            if (attachment.Type == AttachmentModel.AttachmentType.Signature)
            {
                SignatureViewerPage signatureViewer = new SignatureViewerPage();
                signatureViewer.SetViewerSource(attachment);
                await Navigation.PushAsync(signatureViewer);
            }
            else
            {
                // Non-signature attachments are loaded into the single shared pad, which is shown
                // modally.
                await SignaturePadFormView.SetRedliningMode(attachment);
                await Navigation.PushModalAsync(new ContentPage
                {
                    Content = SignaturePadFormView
                });
            }
        }

        private void SignaturePadFormView_RedliningValidated(object sender, AttachmentModel e)
        {
            ViewModel.ReplaceAttachment(e);
        }

        private async void SignaturePadFormView_RedliningDeleted(object sender, AttachmentModel e)
        {
            // Declining leaves the attachment and the pad untouched.
            bool result = await DisplayAlert(ESPResource.signaturePageAlertDeleteTitle, ESPResource.signaturePageAlertDeleteQuestion, ESPResource.yes, ESPResource.no);
            if (!result)
            {
                return;
            }

            // Deletion and dismissing the pad both run inside the Busy scope.
            using (new Busy(ViewModel))
            {
                ViewModel.DeleteAttachment(e, null);
                await SignaturePadFormView.Dismiss();
            }
        }

        protected void OnSealTapped(object sender, EventArgs e)
        {
            ViewModel.ToggleSeal();
        }
    }
}
