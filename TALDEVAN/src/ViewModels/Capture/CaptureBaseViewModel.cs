/*
 * Shared base for capture screens that hold photo attachments and a seal reference. A new
 * attachment comes from the camera or the gallery and is compressed. It then gets a thumbnail,
 * joins both the full event list and the bound Attachments collection, and is linked by Id to a
 * container before Save is awaited. Replace and delete follow the same mark-dirty, refresh, save
 * order. An "AttachmentUpdated" message swaps in updated copies by Id. The seal is toggled by hand
 * or filled from a single barcode scan.
 */
using TALDEVAN.Framework;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Capture
{
    public abstract class CaptureBaseViewModel : BaseViewModel
    {
        private bool _hasSeal;
        private string _sealReference;

        private bool _isLoadingAttachments;

        private IPhotoHelper _photoHelper;

        /// <summary>
        /// Re-entry guard for AddAttachment. It is cleared in the finally block, so a failed or
        /// cancelled add does not block later ones.
        /// </summary>
        private bool _isAttachingPhoto;

        /// <summary>
        /// Supplied by subclasses; DeleteAttachment falls back to it when no container is passed.
        /// </summary>
        public abstract EventSubmitModel FirstEventOrDefault { get; }

        public bool HasPhoto => Attachments?.Count(a => a.Type == AttachmentModel.AttachmentType.Photo) > 0;

        public bool HasDriverPicture => Attachments?.Count(a => a.Type == AttachmentModel.AttachmentType.Person) > 0;

        public bool HasSeal
        {
            get => _hasSeal;
            set => SetPropertyChanged(ref _hasSeal, value);
        }

        public string SealReference
        {
            get => _sealReference;
            set => SetPropertyChanged(ref _sealReference, value, true);
        }

        public Command ScanSealReferenceCommand { get; set; }

        public bool IsRenderingAttachments { get; set; }

        public bool IsLoadingAttachments { get => _isLoadingAttachments; set => SetPropertyChanged(ref _isLoadingAttachments, value); }

        public bool CancelAttachmentsRendering { get; set; } = false;

        public bool HasAttachments => Attachments?.Count > 0;

        public CaptureBaseViewModel()
        {
            ScanSealReferenceCommand = new Command(OnScanSealReferenceCommandExecuted);
            _photoHelper = DependencyService.Get<IPhotoHelper>();

            // Event subscription
            MessagingCenter.Subscribe<AttachmentModel>(this, "AttachmentUpdated", a =>
            {
                var existingAttachment = Attachments.FirstOrDefault(vmAtt => vmAtt.Id == a.Id);

                if (existingAttachment == null) { return; }

                var indexOf = Attachments.IndexOf(existingAttachment);
                Attachments[indexOf] = a;
            });
        }

        /// <summary>
        /// Holds every attachment of the event, while Attachments is the bound view. Add, replace
        /// and delete keep the two in step.
        /// </summary>
        protected List<AttachmentModel> _allEventAttachments = new List<AttachmentModel>();
        public ObservableCollection<AttachmentModel> Attachments { get; } = new ObservableCollection<AttachmentModel>();

        /// <summary>
        /// Keyed by attachment Id; LoadThumbnail adds or overwrites the entry for that Id.
        /// </summary>
        public Dictionary<Guid, Thumbnail> Thumbnails { get; set; } = new Dictionary<Guid, Thumbnail>();

        public async Task AddAttachment(AttachmentModel.AttachmentType attachmentType, bool fromGallery = false,
            IAttachmentContainer attachmentContainer = null)
        {
            try
            {
                // A second call made while the first is still awaiting the camera or gallery
                // returns here and does nothing.
                if (_isAttachingPhoto) { return; }
                _isAttachingPhoto = true;

                using (new Busy(this))
                {
                    var attachment = new AttachmentModel();

                    attachment.Type = attachmentType;

                    Stream takenPhotoStream;

                    if (fromGallery)
                    {
                        // Pick from gallery
                        takenPhotoStream = await MediaService.Instance.PickPhotoAsync();
                    }
                    else
                    {
                        // New photo
                        takenPhotoStream = await MediaService.Instance.TakePhotoAsync("Attachments");
                    }

                    // we have something comming in
                    if (takenPhotoStream != null)
                    {
                        // Both streams are disposed on leaving this block. If compression yields
                        // null, the return exits before anything is added or saved, and the
                        // finally block still clears the guard.
                        using (takenPhotoStream)
                        using (var photoOutStream = await _photoHelper.CompressImageAsync(takenPhotoStream, Constants.AttachmentQuality, Constants.DefaultImageMaxPixelsCapturing))
                        {
                            if (photoOutStream == null)
                                return;

                            attachment.BytesArray = photoOutStream.ToArray();
                        }
                        // clear references
                        takenPhotoStream = null;

                        LogManager.Instance.TrackEvent("Capture Event Form",
                            $"Attachment {attachment.Id} from type {attachment.Type} added to IAttachmentContainer {attachmentContainer?.Id} type: {attachmentContainer?.GetType()}");

                        // The thumbnail is loaded before the item enters Attachments, so it is
                        // already in Thumbnails when the item appears.
                        await LoadThumbnail(attachment);

                        _allEventAttachments.Add(attachment);
                        Attachments.Add(attachment);
                        // The container records only the attachment's Id, not the model.
                        attachmentContainer?.AttachmentLst.Add(attachment.Id);

                        IsDirty = true;
                        // Re-raises HasAttachments, HasPhoto and HasDriverPicture, which are
                        // computed from Attachments and have no backing fields.
                        RefreshAttachmentsRights();

                        await Save("AddAttachment");
                    }

                    attachment = null;
                    // clear references again
                    takenPhotoStream = null;

                }
            }
            catch (Exception ex)
            {
                // Failures from the camera, compression, thumbnailing or Save are reported rather
                // than rethrown.
                AppCenterManager.Report(ex);
            }
            finally
            {
                _isAttachingPhoto = false;
            }
        }

        /// <summary>
        /// Matches by Id, then puts the given model in place of the old one at the same index.
        /// Because the method is async void, callers cannot await it.
        /// </summary>
        public async void ReplaceAttachment(AttachmentModel attachmentModel)
        {
            var itemToReplace = Attachments.FirstOrDefault(a => a.Id == attachmentModel.Id);
            if (itemToReplace == null)
                return;

            using (new Busy(this))
            {
                // Because the new model shares the old Id, this overwrites the old thumbnail
                // entry.
                await LoadThumbnail(attachmentModel);

                var index = Attachments.IndexOf(itemToReplace);

                _allEventAttachments.Remove(itemToReplace);
                Attachments.RemoveAt(index);

                AttachmentModel newAttachment = new AttachmentModel()
                {
                    BytesArray = attachmentModel.BytesArray,
                    Type = attachmentModel.Type
                };
                await LoadThumbnail(newAttachment);


                _allEventAttachments.Add(attachmentModel);
                // Inserting at the saved index keeps the order the user sees.
                Attachments.Insert(index, attachmentModel);

                IsDirty = true;
                RefreshAttachmentsRights();

                await Save("ReplaceAttachment");
            }
        }

        /// <summary>
        /// The thumbnail is dropped even when the attachment is not found in Attachments, in which
        /// case nothing else changes and no save happens.
        /// </summary>
        public virtual async void DeleteAttachment(AttachmentModel attachmentToDelete, IAttachmentContainer attachmentContainer)
        {
            using (new Busy(this))
            {
                // Remove thumbnail from dictionary
                if (Thumbnails.ContainsKey(attachmentToDelete.Id))
                    Thumbnails.Remove(attachmentToDelete.Id);

                var attachment = Attachments.FirstOrDefault(a => a.Id == attachmentToDelete.Id);

                if (attachment == null)
                    return;

                // With no container given, the Id is removed from FirstEventOrDefault, which may
                // itself be null.
                if (attachmentContainer == null)
                    attachmentContainer = FirstEventOrDefault;

                LogManager.Instance.TrackEvent("Capture Event Form",
                            $"Attachment {attachmentToDelete.Id} removed for IAttachmentContainer {attachmentContainer?.Id} type: {attachmentContainer?.GetType()}");

                attachmentContainer?.AttachmentLst.Remove(attachment.Id);
                Attachments.Remove(attachment);

                if (_allEventAttachments.Contains(attachment))
                    _allEventAttachments.Remove(attachment);

                IsDirty = true;
                RefreshAttachmentsRights();

                await Save("DeleteAttachment");
            }
        }

        /// <summary>
        /// Virtual, so subclasses can raise more computed properties after any attachment change.
        /// </summary>
        protected virtual void RefreshAttachmentsRights()
        {
            SetPropertyChanged(nameof(HasAttachments));
            SetPropertyChanged(nameof(HasPhoto));
            SetPropertyChanged(nameof(HasDriverPicture));
        }

        public async Task LoadThumbnail(AttachmentModel attachment)
        {
            var iconSize = Device.RuntimePlatform.Equals("Android") ? 80 : 200; // have to put it as it is rendering wrongly in Android, So have to resize it.

            var thumbnail = await _photoHelper.LoadThumbnailBitmapAsync(attachment.BytesArray, iconSize);

            // Adds the entry or overwrites it, so calling this again for the same Id just
            // refreshes the thumbnail.
            if (Thumbnails.ContainsKey(attachment.Id))
                Thumbnails[attachment.Id] = thumbnail;
            else
                Thumbnails.Add(attachment.Id, thumbnail);
        }

        public void OnOpenPhotoCommandExecuted()
        {
        }

        /// <summary>
        /// Turning the seal off clears the reference; turning it on leaves the reference empty
        /// until it is typed or scanned.
        /// </summary>
        public void ToggleSeal()
        {
            HasSeal = !HasSeal;

            if (!HasSeal)
                SealReference = null;
        }

        private void OnScanSealReferenceCommandExecuted(object obj)
        {
            // Blocks repeated taps. IsBusy is released by ReleaseIsBusyAfterDelay(1000) rather
            // than by the scan callback.
            if (IsBusy == true)
                return;

            IsBusy = true;

            ScanManager.Instance.BeginSingleScanning(OnSealItemScanned);

            ReleaseIsBusyAfterDelay(1000);
        }

        /// <summary>
        /// The reference is always overwritten with the scanned data, even when that data is empty.
        /// HasSeal is only ever set to true here, never to false.
        /// </summary>
        private void OnSealItemScanned(BarcodeScannerResultModel obj)
        {
            SealReference = obj.Data;
            if (!string.IsNullOrEmpty(SealReference))
                HasSeal = true;
        }
    }
}
