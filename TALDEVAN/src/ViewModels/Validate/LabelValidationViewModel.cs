/*
 * Lets the user attach a photo to the label last scanned, read from
 * ValidateEventManager.Instance.LastResult, and queue it for upload. OnAppearing starts a fresh
 * EspValidateUpload whenever that scan changes. TakePicture fills it with a one-time screenshot of
 * the page in image2 and a compressed camera or gallery photo in image1. Submit hands the whole
 * object to TransmitPhotoService and navigates back, while network changes update IsOnline, which
 * ShowDirection and AllowGetShipment combine with their own conditions.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TALDEVAN.Interfaces;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Models.Validate;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi.TaldevanValidate;
using TALDEVAN.Tools;
using Xamarin.Forms;
namespace TALDEVAN.ViewModels.Validate
{
    public class LabelValidationViewModel : BaseViewModel
    {
        #region Members

        /// <summary>
        /// Scan result seen on the last OnAppearing, compared by reference to detect that a new
        /// scan arrived.
        /// </summary>
        private IScanCodeResult _lastScanResult;

        private bool _noValidReference;

        private bool _showDirection;

        private bool _allowGetShipment = true;

        private bool _isSubmitEnabled;

        private bool _isSubmitVisible;

        private bool _isRetakePictureVisible;

        private string _lblErrorCheckReference;

        private byte[] _photoMiniature;

        private string _lblError;

        /// <summary>
        /// Upload data built across TakePicture calls; it lives until OnAppearing replaces it for a
        /// new scan, so leaving and returning with the same scan keeps the photo.
        /// </summary>
        private EspValidateUpload _validateUpload = new EspValidateUpload();
        #endregion

        #region Properties


        public bool NoValidReference
        {
            get
            {
                return _noValidReference;
            }
            set
            {
                SetPropertyChanged(ref _noValidReference, value);
            }
        }


        public bool ShowDirection
        {
            get
            {
                // Always false while offline, whatever value was stored.
                return _showDirection && IsOnline;
            }
            set
            {
                SetPropertyChanged(ref _showDirection, value);
            }
        }

        public bool AllowGetShipment
        {
            get
            {
                // The getter ignores _allowGetShipment and recomputes from the last scan on every
                // read; the setter only stores the field and notifies.
                if (ValidateEventManager.Instance.LastResult == null)
                    return false;
                // The pattern is unanchored and case-sensitive, so any reference containing an H
                // followed by at least one uppercase letter or digit passes: "XH7Q" matches, while
                // "H" and "h12" do not.
                var r = new
                    Regex("H([A-Z0-9]{1,12})");
                return r.IsMatch(ValidateEventManager.Instance.LastResult.RefNumber) && IsOnline;
            }
            set
            {
                SetPropertyChanged(ref _allowGetShipment, value);
            }
        }

        public bool IsSubmitEnabled
        {
            get
            {
                return _isSubmitEnabled;
            }
            set
            {
                SetPropertyChanged(ref _isSubmitEnabled, value);
            }
        }

        public bool IsSubmitVisible
        {
            get
            {
                return _isSubmitVisible;
            }
            set
            {
                SetPropertyChanged(ref _isSubmitVisible, value);
            }
        }

        public bool IsRetakePictureVisible
        {
            get
            {
                return _isRetakePictureVisible;
            }
            set
            {
                SetPropertyChanged(ref _isRetakePictureVisible, value);
            }
        }

        public string LblErrorCheckReference
        {
            get
            {
                return _lblErrorCheckReference;
            }
            set
            {
                SetPropertyChanged(ref _lblErrorCheckReference, value);
            }
        }


        /// <summary>
        ///     Gets and sets the Picture Miniature
        /// </summary>
        public byte[] PhotoMiniature
        {
            get
            {
                return _photoMiniature;
            }
            set
            {
                SetPropertyChanged(ref _photoMiniature, value);
            }
        }



        public string LblError
        {
            get
            {
                return _lblError;
            }
            set
            {
                SetPropertyChanged(ref _lblError, value);
            }
        }
        #endregion

        #region Command
        #endregion

        #region Constructor



        #endregion

        #region Methods

        protected override void OnAppearing()
        {

            // Resets when there is no scan or the scan object differs from the one seen last time;
            // ValidateHomeViewModel creates a new object per scan, so rescanning the same label
            // still counts as new.
            if (ValidateEventManager.Instance.LastResult == null || _lastScanResult != ValidateEventManager.Instance.LastResult)
            {
                _validateUpload = new EspValidateUpload();
                IsSubmitEnabled = false;
                IsSubmitVisible = false;
                IsRetakePictureVisible = false;
                PhotoMiniature = null;
            }
            // Recorded even when null, so every visit without a scan resets again.
            _lastScanResult = ValidateEventManager.Instance.LastResult;

            base.OnAppearing();
        }

        /// <summary>
        /// Charges the information of the network being turned on or off
        /// </summary>
        /// <param name="isConnected">get or set is connected</param>
        /// <param name="app">get or set the app</param>
        protected override void OnNetworkChangedOccurred(App app, bool isConnected)
        {
            IsOnline = isConnected;
            // AllowGetShipment is computed and depends on IsOnline, so it is re-announced by name
            // after IsOnline changes.
            SetPropertyChanged("AllowGetShipment");
        }

        /// <summary>
        ///     Takes a picture using the camera or the gallery and prepares it for upload
        /// </summary>
        /// <returns>An asynchronous task</returns>
        public async Task TakePicture(bool fromGallery = false)
        {
            try
            {
                IPhotoHelper photoHelper = DependencyService.Get<IPhotoHelper>();
                byte[] screenshot = null;


                // The screenshot is taken only for the first picture of an upload, before the
                // camera or gallery opens, so retakes keep the original one.
                if (_validateUpload.image2 == null)
                {
                    // This is my screenshot
                    using (MemoryStream ms = await photoHelper.TakeScreenshotAsync())
                    {
                        // ToArray is called twice, giving screenshot and image2 separate byte
                        // arrays.
                        screenshot = ms.ToArray();
                        _validateUpload.image2 = ms.ToArray();
                    }
                }
                else
                {
                    screenshot = _validateUpload.image2;
                }
                // This is the normal image
                Stream pictureToUpload;
                if (fromGallery)
                    pictureToUpload = await MediaService.Instance.PickPhotoAsync();
                else
                    pictureToUpload = await MediaService.Instance.TakePhotoAsync("Attachments");
                // The using disposes the picked or captured stream once compression is done.
                using (pictureToUpload)
                {
                    using (MemoryStream ms =
                        await photoHelper.CompressImageAsync(pictureToUpload, 0.5f, 1024, 1024))
                    {
                        // A successful compression makes image1 the miniature and shows and
                        // enables both submit and retake.
                        _validateUpload.image1 = ms.ToArray();
                        PhotoMiniature = _validateUpload.image1;
                        IsSubmitEnabled = true;
                        IsSubmitVisible = true;
                        IsRetakePictureVisible = true;
                    }
                }
                pictureToUpload = null;
                // Leaves image2 holding the screenshot taken or kept above.
                if (screenshot != null) //Set the screenshot back to the original image
                    _validateUpload.image2 = screenshot;
            }
            catch (Exception exception)
            {
                // Any failure leaves the flags and images already set as they were.
                AsyncErrorHandler.HandleException(exception);
            }
        }

        /// <summary>
        ///     Deletes the current picture
        /// </summary>
        public void DeletePicture()
        {
            // Only image1 and the enabled flag change; the miniature and the submit and retake
            // buttons stay visible, and image2 keeps the screenshot.
            _validateUpload.image1 = null;
            IsSubmitEnabled = false;
        }

        /// <summary>
        ///     Queues the evidence for upload and navigates back
        /// </summary>
        /// <returns>A Task for syncronizate the proccess</returns>
        public async Task Submit()
        {

            using (new Busy(this))
            {
                try
                {

                    // The upload object is queued as it stands; navigation back happens only after
                    // queueing succeeds, so a failure keeps the user on this page with the photo.
                    await SingletonBase<TransmitPhotoService>.Instance.AddToQueue(_validateUpload, true);
                    await NavigationService.Instance.PopAsync();

                }

                catch (Exception exception)
                {
                    AsyncErrorHandler.HandleException(exception);
                }
            }
        }

        #endregion
    }
}
