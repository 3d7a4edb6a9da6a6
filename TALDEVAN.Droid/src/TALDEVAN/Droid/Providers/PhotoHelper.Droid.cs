/*
 * Android implementation of the photo helper, resolved through Xamarin.Forms DependencyService,
 * that captures the window as a JPEG, reads image dimensions and re-encodes or shrinks images.
 * Reading size, recompressing and making thumbnails all start with a bounds-only decode that fills
 * the dimensions into a BitmapFactory.Options. CalculateInSampleSize then picks a power-of-two
 * downscale from those dimensions. The same options object is reused for the full decode, with
 * InJustDecodeBounds turned off.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using Android.Graphics;
using Xamarin.Forms;
using TALDEVAN.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(TALDEVAN.Droid.Providers.PhotoHelper_Droid))]

namespace TALDEVAN.Droid.Providers
{
    public class PhotoHelper_Droid : IPhotoHelper
    {
        public async Task<MemoryStream> TakeScreenshotAsync()
        {
            var view = MainActivity.Instance.Window.DecorView.RootView;
            // The bitmap takes the root view's current laid-out width and height, and the capture
            // is encoded as a JPEG at quality 50.
            using (var screenshot = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888))
            {
                var canvas = new Canvas(screenshot);

                view.Draw(canvas);

                var resultStream = new MemoryStream();

                await screenshot.CompressAsync(Bitmap.CompressFormat.Jpeg, 50, resultStream);

                return resultStream;
            }
        }

        public async Task<Size> GetImageSizeAsync(byte[] imageBytes)
        {
            using (var options = await GetBitmapOptionsOfImageAsync(imageBytes))
            {
                return new Size(options.OutWidth, options.OutHeight);
            }
        }

        public async Task<MemoryStream> CompressImageAsync(Stream imageStream, float quality, int maxSize, float? maxMbSize = null)
        {
            using (var options = await GetBitmapOptionsOfImageAsync(imageStream))
            {
                options.InSampleSize = CalculateInSampleSize(options, maxSize);
                options.InJustDecodeBounds = false;

                // The bounds pass has already read the stream, so it is rewound before the real
                // decode, which needs a seekable stream.
                imageStream.Position = 0;
                using (var bm = await BitmapFactory.DecodeStreamAsync(imageStream, null, options))
                {
                    // A null bitmap means the data could not be decoded, and the caller gets null
                    // instead of a stream.
                    if (bm == null)
                    {
                        return null;
                    }

                    var outputStream = new MemoryStream();
                    // Quality is a fraction from 0 to 1, scaled to JPEG's range of 0 to 100, so
                    // 0.8 becomes 80.
                    await bm.CompressAsync(Bitmap.CompressFormat.Jpeg, (int)(100 * quality), outputStream);
                    return outputStream;
                }
            }
        }

        public async Task<Thumbnail> LoadThumbnailBitmapAsync(byte[] imageBytes, int miniatureSize)
        {
            var result = new Thumbnail();

            using (var options = await GetBitmapOptionsOfImageAsync(imageBytes))
            {
                options.InSampleSize = CalculateInSampleSize(options, miniatureSize);
                // The reported size uses integer division, so 1025 pixels with a sample size of 2
                // gives 512.
                result.Width = options.OutWidth / options.InSampleSize;
                result.Height = options.OutHeight / options.InSampleSize;

                options.InJustDecodeBounds = false;

                using (var bitmap = await BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options))
                {
                    result.Stream = new MemoryStream();
                    // PNG is lossless, so quality 0 costs no fidelity. The stream is rewound so
                    // callers read it from the start.
                    await bitmap.CompressAsync(Bitmap.CompressFormat.Png, 0, result.Stream);
                    result.Stream.Position = 0;
                }
            }

            return result;
        }

        #region Private Methods

        private async Task<BitmapFactory.Options> GetBitmapOptionsOfImageAsync(byte[] imageBytes)
        {
            // With InJustDecodeBounds set, the decoder returns no bitmap and only fills OutWidth
            // and OutHeight, which callers read from the returned options.
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            using (var bm = await BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options))
            {
                return options;
            }
        }

        private async Task<BitmapFactory.Options> GetBitmapOptionsOfImageAsync(Stream stream)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            using (var bm = await BitmapFactory.DecodeStreamAsync(stream, null, options))
            {
                return options;
            }
        }

        /// <summary>
        /// Doubles the sample size while both half-dimensions, divided by it, stay above maxSize.
        /// For 4000x3000 with maxSize 1000, the halves are 2000 and 1500, and at 2 the height half
        /// reaches 1000, so the result is 2.
        /// </summary>
        public int CalculateInSampleSize(BitmapFactory.Options options, int maxSize)
        {
            float height = options.OutHeight;
            float width = options.OutWidth;
            double inSampleSize = 1;

            if (height > maxSize || width > maxSize)
            {
                int halfHeight = (int)(height / 2);
                int halfWidth = (int)(width / 2);

                while ((halfHeight / inSampleSize) > maxSize && (halfWidth / inSampleSize) > maxSize)
                {
                    inSampleSize *= 2;
                }
            }

            return (int)inSampleSize;
        }

        #endregion
    }
}
