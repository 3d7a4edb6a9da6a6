/*
 * Hosts a drawing pad that either captures a signature over a text watermark or lets the user draw
 * on top of an existing image attachment. SetSignatureMode or SetRedliningMode picks the mode
 * first: it sets the screen orientation and stores the watermark or background bytes that
 * GetBackground and ValidateSignature read. ValidateSignature takes the drawn strokes as encoded
 * image bytes, composites them with the watermark or attachment through SkiaSharp, encodes the
 * result and raises SignatureValidated or RedliningValidated. It ends by calling Dismiss, which
 * pops the modal page, restores portrait orientation and clears the stored background and
 * attachment.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Tools;
using SkiaSharp;
using Xamarin.Forms;

namespace TALDEVAN.Views.Controls
{
    public class SignaturePadFormView : View
    {
        /// <summary>
        /// Signature draws over a generated watermark; Redlining draws over an attachment's image
        /// bytes.
        /// </summary>
        public enum Mode
        {
            Signature,
            Redlining
        }

        /// <summary>
        /// The bindable button and label texts default to localized resource strings.
        /// </summary>
        public static readonly BindableProperty SaveButtonTextProperty =
            BindableProperty.Create(nameof(SaveButtonText), typeof(string), typeof(SignaturePadFormView),
                ESPResource.ok);

        public static readonly BindableProperty CancelButtonTextProperty =
            BindableProperty.Create(nameof(CancelButtonText), typeof(string), typeof(SignaturePadFormView),
                ESPResource.cancel);

        public static readonly BindableProperty SignatureLabelTextProperty =
            BindableProperty.Create(nameof(SignatureLabelText), typeof(string), typeof(SignaturePadFormView),
                ESPResource.captureEventPageSignHere);

        /// <summary>
        /// Attachment being redlined: set by SetRedliningMode, given the composed bytes on
        /// validation, and cleared by Dismiss.
        /// </summary>
        private AttachmentModel _attachment;
        private IPhotoHelper _photoHelper;
        private IOrientationService _orientationService;
        /// <summary>
        /// Guards ValidateSignature against overlapping calls, such as a second save tap while the
        /// first composition is still awaiting.
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// SignatureValidated carries encoded image bytes; the redlining events carry the
        /// attachment, which already holds the new bytes in the validated case.
        /// </summary>
        public event EventHandler<byte[]> SignatureValidated;
        public event EventHandler<AttachmentModel> RedliningValidated;
        public event EventHandler<AttachmentModel> RedliningDeleted;


        public string Watermark { get; private set; }
        public byte[] ImageBackground { get; private set; }

        public Mode CurrentMode { get; private set; }

        public string SaveButtonText { get { return (string)GetValue(SaveButtonTextProperty); } set { SetValue(SaveButtonTextProperty, value); } }
        public string CancelButtonText { get { return (string)GetValue(CancelButtonTextProperty); } set { SetValue(CancelButtonTextProperty, value); } }
        public string SignatureLabelText { get { return (string)GetValue(SignatureLabelTextProperty); } set { SetValue(SignatureLabelTextProperty, value); } }

        /// <summary>
        /// Resolves the platform photo and orientation services once; every mode switch and
        /// dismissal depends on them.
        /// </summary>
        public SignaturePadFormView()
        {
            _photoHelper = DependencyService.Get<IPhotoHelper>();
            _orientationService = DependencyService.Get<IOrientationService>();
        }      

        /// <summary>
        /// Signature pads are forced to landscape, and clearing ImageBackground makes GetBackground
        /// and ValidateSignature take the watermark path.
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
        /// Orientation follows the attachment's aspect: an image 1000 wide and 2000 high gets
        /// portrait, while a square or wider one gets landscape. The background and watermark are
        /// only set after the size lookup completes.
        /// </summary>
        public async Task SetRedliningMode(AttachmentModel attachment)
        {
            CurrentMode = Mode.Redlining;
            _attachment = attachment;
            SignatureLabelText = null;
            Size attachmentSize = await _photoHelper.GetImageSizeAsync(attachment.BytesArray);
            if (attachmentSize.Height > attachmentSize.Width)
            {
                _orientationService.SetPortrait();
            } else
            {
                _orientationService.SetLandscape();
            }
            ImageBackground = attachment.BytesArray;
            Watermark = null;
        }

        /// <summary>
        /// Redlining returns the attachment bytes as a fresh stream on each call; signature mode
        /// renders the watermark at the requested size, with height passed before width.
        /// </summary>
        public Stream GetBackground(int height, int width)
        {
            if (CurrentMode == Mode.Redlining)
            {
                return new MemoryStream(ImageBackground);
            }
            else
            {
                return SkiaSharpHelper.GetWatermarkBackground(Watermark, height, width);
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
        /// Composes the final image from the pad output, or returns at once while a previous call
        /// is still running.
        /// </summary>
        public async Task ValidateSignature(byte[] signature)
        {
            if (_isBusy)
            {
                return;
            }

            // Set before the first await, so a second call that arrives during composition sees
            // it.
            _isBusy = true;
            try
            {
                // With neither a watermark nor a background, the raw pad bytes are passed on
                // unchanged.
                if (string.IsNullOrEmpty(Watermark) && ImageBackground == null)
                {
                    OnSignatureValidated(signature);
                }
                else
                {
                    // The pad output's size sets the surface size in signature mode and the
                    // mapping area in redlining mode.
                    Size signatureSize = await _photoHelper.GetImageSizeAsync(signature);
                    int signatureWidth = (int)signatureSize.Width;
                    int signatureHeight = (int)signatureSize.Height;

                    SKImage image = null;

                    if (CurrentMode == Mode.Signature)
                    {
                        // A transparent surface the size of the pad; the watermark is drawn first
                        // so the strokes land on top of it.
                        using (SKSurface surface = SKSurface.Create(signatureWidth, signatureHeight, SKImageInfo.PlatformColorType, SKAlphaType.Premul))
                        {
                            SKCanvas canvas = surface.Canvas;
                            canvas.Clear(SKColors.Transparent);

                            if (!string.IsNullOrEmpty(Watermark))
                            {
                                // The watermark is regenerated at the pad's exact size and drawn
                                // into the full rectangle.
                                using (var stream = new SKManagedStream(SkiaSharpHelper.GetWatermarkBackground(Watermark, signatureHeight, signatureWidth)))
                                using (var bitmap = SKBitmap.Decode(stream))
                                using (var paint = new SKPaint())
                                {
                                    canvas.DrawBitmap(bitmap, SKRect.Create(signatureWidth, signatureHeight), paint);
                                }
                            }

                            using (var stream = new MemoryStream(signature))
                            using (var sskstream = new SKManagedStream(stream))
                            using (var bitmap = SKBitmap.Decode(sskstream))
                            using (var paint = new SKPaint())
                            {
                                canvas.DrawBitmap(bitmap, SKRect.Create(signatureWidth, signatureHeight), paint);
                            }

                            canvas.Save();

                            image = surface.Snapshot();
                        }
                    }
                    else
                    {
                        // The output keeps the attachment's own resolution rather than the pad's.
                        Size attachmentSize = await _photoHelper.GetImageSizeAsync(ImageBackground);
                        int redliningWidth = (int)attachmentSize.Width;
                        int redliningHeight = (int)attachmentSize.Height;

                        using (SKSurface surface = SKSurface.Create(redliningWidth, redliningHeight, SKImageInfo.PlatformColorType, SKAlphaType.Premul))
                        {
                            SKCanvas canvas = surface.Canvas;
                            canvas.Clear(SKColors.Transparent);
                            using (var paint = new SKPaint())
                            {
                                using (SKBitmap backgroundBitmap = SKBitmap.Decode(ImageBackground))
                                {
                                    canvas.DrawBitmap(backgroundBitmap, SKRect.Create(redliningWidth, redliningHeight), paint);
                                }


                                using (var stream = new MemoryStream(signature))
                                using (var sskstream = new SKManagedStream(stream))
                                using (var bitmap = SKBitmap.Decode(sskstream))
                                {
                                    // When wider than tall, the attachment is taken as fitted to
                                    // the pad's height and centred horizontally, and that region
                                    // of the strokes is mapped onto the whole attachment. For a
                                    // 2000x1000 attachment on an 800x600 pad, factor is 0.6,
                                    // newWidth is 1200 and the source rectangle starts at x =
                                    // -200.
                                    if (redliningWidth > redliningHeight)
                                    {
                                        var factor = signatureHeight / (float)redliningHeight;
                                        var newWidth = redliningWidth * factor;
                                        canvas.DrawBitmap(bitmap,
                                            SKRect.Create(((signatureWidth - newWidth) / 2), 0, newWidth, signatureHeight),
                                            SKRect.Create(0, 0, redliningWidth, redliningHeight), paint);
                                    }
                                    else
                                    {
                                        // Otherwise the attachment is taken as fitted to the pad's
                                        // width and centred vertically: 1000x2000 on a 600x800 pad
                                        // gives factor 0.6, newHeight 1200 and a source starting
                                        // at y = -200.
                                        var factor = signatureWidth / (float)redliningWidth;
                                        var newHeight = redliningHeight * factor;
                                        canvas.DrawBitmap(bitmap,
                                            SKRect.Create(0, ((signatureHeight - newHeight) / 2), signatureWidth, newHeight),
                                            SKRect.Create(0, 0, redliningWidth, redliningHeight), paint);
                                    }
                                }
                            }

                            var maxSize = Math.Max(redliningWidth, redliningHeight);

                            if (maxSize > 1024)
                            {
                                // Integer division truncates the factor: a 3000-pixel longest side
                                // gives 2, and 2047 gives 1.
                                var factor = (int)(maxSize / 1024);
                                canvas.Scale(factor, factor);
                            }

                            canvas.Save();

                            image = surface.Snapshot();
                        }
                    }

                    if (image != null)
                    {
                        SKData data;

                        // Signatures and all iOS output use SkiaSharp's default encoding;
                        // redlining output on other platforms is JPEG at quality 50.
                        if (CurrentMode == Mode.Signature || Device.OS == TargetPlatform.iOS)
                        {
                            data = image.Encode();
                        }
                        else
                        {
                            data = image.Encode(SKImageEncodeFormat.Jpeg, 50);
                        }

                        // Copied through a MemoryStream so that listeners receive a plain byte
                        // array.
                        using (var result = data.AsStream())
                        using (var ms = new MemoryStream())
                        {
                            await result.CopyToAsync(ms);
                            if (CurrentMode == Mode.Redlining)
                            {
                                // Updates the caller's attachment in place before raising the
                                // event, so the handler receives the same object carrying the new
                                // bytes.
                                _attachment.BytesArray = ms.ToArray();
                                OnRedliningValidated(_attachment);
                            }
                            else
                            {
                                OnSignatureValidated(ms.ToArray());
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on success and on exceptions alike, so the modal page closes and the busy
                // flag resets either way.
                await Dismiss();
                _isBusy = false;
            }
        }

        public void DeleteRedlining()
        {
            // Hands the current attachment to listeners; after Dismiss it is null.
            RedliningDeleted?.Invoke(this, _attachment);
        }

        /// <summary>
        /// Orientation is set to portrait both before and after the pop, and the stored background
        /// and attachment are cleared only once the pop completes.
        /// </summary>
        public async Task Dismiss()
        {
            _orientationService.SetPortrait();
            await Navigation.PopModalAsync();
            ImageBackground = null;
            _attachment = null;
            _orientationService.SetPortrait();
        }
    }
}
