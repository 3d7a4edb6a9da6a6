/*
 * Hosts a modal drawing screen in one of two modes: a signature over a repeated watermark, or
 * redlining drawn over an existing attachment image. SetSignatureMode or SetRedliningMode sets the
 * device orientation and the state that GetBackground reads: CurrentMode, Watermark,
 * ImageBackground and _attachment. ValidateSignature merges the drawn bytes with that background
 * and raises SignatureValidated or RedliningValidated. It then dismisses the modal page in a
 * finally block. Dismiss clears ImageBackground and _attachment, so a mode setter must be called
 * again before the view is reused.
 */
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using SkiaSharp;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Framework;

namespace TALDEVAN.Views
{
    public class SignaturePadFormView : View
    {
        /// <summary>
        /// Set only by SetRedliningMode. ValidateSignature overwrites its bytes and passes it to
        /// RedliningValidated, and DeleteRedlining passes it to RedliningDeleted. It is null after
        /// Dismiss.
        /// </summary>
        private AttachmentModel _attachment;
        private IPhotoHelper _photoHelper;
        private IOrientationService _orientationService;
        /// <summary>
        /// These defaults are read from ESPResource once, when the static fields are initialised,
        /// and are not read again afterwards.
        /// </summary>
        public static readonly BindableProperty SaveButtonTextProperty =
            BindableProperty.Create("SaveButtonText", typeof(string), typeof(SignaturePadFormView), ESPResource.ok, BindingMode.OneWay);

        public static readonly BindableProperty CancelButtonTextProperty =
            BindableProperty.Create("CancelButtonText", typeof(string), typeof(SignaturePadFormView), ESPResource.cancel, BindingMode.OneWay);

        public static readonly BindableProperty SignatureLabelTextProperty =
            BindableProperty.Create("SignatureLabelText", typeof(string), typeof(SignaturePadFormView), ESPResource.captureEventPageSignHere, BindingMode.OneWay);

        public string Watermark { get; private set; }

        public byte[] ImageBackground { get; private set; }

        public event EventHandler<byte[]> SignatureValidated;
        public event EventHandler<AttachmentModel> RedliningValidated;
        public event EventHandler<AttachmentModel> RedliningDeleted;

        public Mode CurrentMode { get; private set; }

        public string SaveButtonText
        {
            get => (string)GetValue(SaveButtonTextProperty);
            set => SetValue(SaveButtonTextProperty, value);
        }

        public string CancelButtonText
        {
            get => (string)GetValue(CancelButtonTextProperty);
            set => SetValue(CancelButtonTextProperty, value);
        }

        public string SignatureLabelText
        {
            get => (string)GetValue(SignatureLabelTextProperty);
            set => SetValue(SignatureLabelTextProperty, value);
        }

        public SignaturePadFormView()
        {
            _photoHelper = DependencyService.Get<IPhotoHelper>();
            _orientationService = DependencyService.Get<IOrientationService>();
        }

        /// <summary>
        /// Clears ImageBackground, so in this mode ValidateSignature's pass-through check depends
        /// only on whether the watermark is empty.
        /// </summary>
        public void SetSignatureMode(string watermark)
        {
            _orientationService.SetLandscape();
            CurrentMode = Mode.Signature;
            SignatureLabelText = ESPResource.captureEventPageSignHere;
            ImageBackground = null;
            Watermark = watermark;
        }

        /// <summary>
        /// The orientation follows the image's shape. A 600x800 image sets portrait, while 800x600
        /// or a square image sets landscape. ImageBackground is assigned only after the size lookup
        /// has been awaited.
        /// </summary>
        public async Task SetRedliningMode(AttachmentModel attachment)
        {
            CurrentMode = Mode.Redlining;
            _attachment = attachment;
            SignatureLabelText = null;

            var size = await _photoHelper.GetImageSizeAsync(attachment.BytesArray);

            if (size.Height > size.Width)
            {
                _orientationService.SetPortrait();
            }
            else
            {
                _orientationService.SetLandscape();
            }

            ImageBackground = attachment.BytesArray;
            Watermark = null;
        }

        /// <summary>
        /// The height and width are used only for the watermark. In redlining mode the raw
        /// attachment bytes are returned in a new stream, and the caller disposes it.
        /// </summary>
        public Stream GetBackground(int height, int width)
        {
            if (CurrentMode == Mode.Redlining)
            {
                return new MemoryStream(ImageBackground);
            }
            else
            {
                return SkiaSharpHelper.GetRepeatedWatermarkBackground(Watermark, height, width);
            }
        }

        protected void OnRedliningValidated(AttachmentModel attachment)
        {
            RedliningValidated?.Invoke(this, attachment);
        }

        protected void OnSignatureValidated(byte[] s)
        {
            SignatureValidated?.Invoke(this, s);
        }

        /// <summary>
        /// Guards against re-entry. A call made while an earlier one is still awaiting returns at
        /// once, without raising events and without dismissing.
        /// </summary>
        private bool _isBusy;
        public async Task ValidateSignature(byte[] signature)
        {
            if (_isBusy)
            {
                return;
            }

            _isBusy = true;

            try
            {
                // When there is no watermark and no background, the drawn bytes are passed on
                // unchanged and nothing is re-encoded.
                if (string.IsNullOrEmpty(Watermark) && ImageBackground == null)
                {
                    OnSignatureValidated(signature);
                }
                else
                {
                    var signatureSize = await _photoHelper.GetImageSizeAsync(signature);
                    SKImage skImage;

                    if (CurrentMode == Mode.Signature)
                    {
                        skImage = SkiaSharpHelper.AddWatermarkBackground(signature, signatureSize, Watermark);
                    }
                    else
                    {
                        // For redlining, the canvas is sized to the background's original pixels.
                        // The background is drawn to fill it, then a centred crop of the pad image
                        // with the background's aspect ratio is stretched over the whole canvas.
                        var signatureWidth = (int)signatureSize.Width;
                        var signatureHeight = (int)signatureSize.Height;

                        var backgroundSize = await _photoHelper.GetImageSizeAsync(ImageBackground);
                        var originalBackgroundWidth = (int)backgroundSize.Width;
                        var originalBackgroundHeight = (int)backgroundSize.Height;

                        using (var surface = SKSurface.Create(new SKImageInfo(originalBackgroundWidth, originalBackgroundHeight, SKImageInfo.PlatformColorType, SKAlphaType.Premul)))
                        {
                            var canvas = surface.Canvas;
                            canvas.Clear(SKColors.Transparent);
                            using (var paint = new SKPaint())
                            {
                                using (var background = SKBitmap.Decode(ImageBackground))
                                {
                                    canvas.DrawBitmap(background, SKRect.Create(originalBackgroundWidth, originalBackgroundHeight), paint);
                                }

                                using (var stream = new MemoryStream(signature))
                                using (var skStream = new SKManagedStream(stream))
                                using (var signatureBitmap = SKBitmap.Decode(skStream))
                                {
                                    // Example of the landscape branch: a 4000x3000 background and
                                    // a 1200x800 pad give ratio 0.267 and newWidth 1067. The
                                    // source rectangle therefore starts at x 67, is 1067 wide and
                                    // 800 high, and is scaled up to 4000x3000.
                                    if (originalBackgroundWidth > originalBackgroundHeight)
                                    {
                                        var ratio = signatureHeight / (float)originalBackgroundHeight;
                                        var newWidth = originalBackgroundWidth * ratio;
                                        canvas.DrawBitmap(
                                            signatureBitmap,
                                            SKRect.Create((signatureWidth - newWidth) / 2, 0, newWidth, signatureHeight),
                                            SKRect.Create(0, 0, originalBackgroundWidth, originalBackgroundHeight),
                                            paint);
                                    }
                                    else
                                    {
                                        // Example of this branch, which also takes square
                                        // backgrounds: a 3000x4000 background and an 800x1200 pad
                                        // give ratio 0.267 and newHeight 1067. The crop starts at
                                        // y 67 and is 1067 high.
                                        var ratio = signatureWidth / (float)originalBackgroundWidth;
                                        var newHeight = originalBackgroundHeight * ratio;
                                        canvas.DrawBitmap(
                                            signatureBitmap,
                                            SKRect.Create(0, (signatureHeight - newHeight) / 2, signatureWidth, newHeight),
                                            SKRect.Create(0, 0, originalBackgroundWidth, originalBackgroundHeight),
                                            paint);
                                    }
                                }
                            }

                            canvas.Save();

                            skImage = surface.Snapshot();
                        }
                    }

                    // Returning here still runs the finally block, so the page is dismissed with
                    // no event raised.
                    if (skImage is null)
                    {
                        return;
                    }

                    SKData skdata;
                    // Signatures keep the default encoding, while redlined photos are re-encoded
                    // as JPEG at quality 50.
                    if (CurrentMode == Mode.Signature)
                    {
                        skdata = skImage.Encode();
                    }
                    else
                    {
                        skdata = skImage.Encode(SKEncodedImageFormat.Jpeg, 50);
                    }

                    skImage.Dispose();

                    using (var stream = skdata.AsStream())
                    using (var newStream = new MemoryStream())
                    {
                        await stream.CopyToAsync(newStream);

                        // The attachment's bytes are replaced in place, and RedliningValidated
                        // receives that same object.
                        if (CurrentMode == Mode.Redlining)
                        {
                            _attachment.BytesArray = newStream.ToArray();
                            OnRedliningValidated(_attachment);
                            return;
                        }

                        OnSignatureValidated(newStream.ToArray());
                    }
                }
            }
            finally
            {
                // Runs after success, after the null-image return and after an exception, so the
                // modal page is popped in each of these cases. The busy flag is cleared only after
                // Dismiss completes.
                await Dismiss();

                _isBusy = false;
            }
        }

        /// <summary>
        /// Raises the event with the current attachment and does not dismiss the page or clear any
        /// state. After Dismiss, the argument is null.
        /// </summary>
        public void DeleteRedlining()
        {
            RedliningDeleted?.Invoke(this, _attachment);
        }

        /// <summary>
        /// Pops the top modal page through the NavigationService singleton, then clears the
        /// redlining state. Watermark and CurrentMode keep their values.
        /// </summary>
        public async Task Dismiss()
        {
            _orientationService.SetPortrait();
            await SingletonBase<NavigationService>.Instance.PopModalAsync();
            ImageBackground = null;
            _attachment = null;
            _orientationService.SetPortrait();
        }

        /// <summary>
        /// Selects the background that GetBackground supplies, the composition branch and the
        /// output encoding in ValidateSignature.
        /// </summary>
        public enum Mode
        {
            Signature,
            Redlining,
        }
    }
}
