/*
 * Captures the screen as a JPEG and reads, downsamples and re-encodes images with Android bitmap
 * decoding. Each image method first decodes only the bounds to learn the pixel size.
 * CalculateInSampleSize then picks a power-of-two reduction, so the full decode allocates fewer
 * pixels. Each returned MemoryStream is new and belongs to the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.Graphics;
using Android.Views;
using Android.OS;
using Java.IO;
using Xamarin.Forms;

using TALDEVAN.Interfaces;

namespace TALDEVAN.Droid.Helpers {
	public class PhotoHelper_Droid : IPhotoHelper {
		public async Task<MemoryStream> TakeScreenshotAsync() {
			Android.Views.View v = MainActivity.Instance.Window.DecorView.RootView;
			// The bitmap matches the root view's current laid-out size.
			using (Bitmap screenshot = Bitmap.CreateBitmap(v.Width, v.Height, Bitmap.Config.Argb8888)) {
				Canvas c = new Canvas(screenshot);
				v.Draw(c);
			
				MemoryStream resultStream = new MemoryStream();
				// JPEG at quality 50.
				await screenshot.CompressAsync(Bitmap.CompressFormat.Jpeg, 50, resultStream);

				return resultStream;
			}
		}

		public async Task<Size> GetImageSizeAsync(byte[] imageBytes) {
			using(var options = await GetBitmapOptionsOfImageAsync(imageBytes)) {
				return new Size(options.OutWidth, options.OutHeight);
			}
		}

		public async Task<MemoryStream> CompressImageAsync(Stream imageStream, float quality, int reqWidth, int reqHeight) {
			using(var options = await GetBitmapOptionsOfImageAsync(imageStream)) {
				options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

				options.InJustDecodeBounds = false;
				// The bounds pass has read the stream, so it is rewound before the real decode,
				// which requires a seekable stream.
				imageStream.Position = 0;
				using(var bm = await BitmapFactory.DecodeStreamAsync(imageStream, null, options)) {
					if(bm == null) {
						return null;
					}
					var outputStream = new MemoryStream();
					// Quality is a 0–1 fraction scaled to the 0–100 range, e.g. 0.8 gives 80.
					await bm.CompressAsync(Bitmap.CompressFormat.Jpeg, (int)(100 * quality), outputStream);
					return outputStream;
				}
			}
		}

		public async Task<Thumbnail> LoadThumbnailBitmapAsync(byte[] imageBytes, int reqWidth, int reqHeight) {
			var result = new Thumbnail();
			using(BitmapFactory.Options options = await GetBitmapOptionsOfImageAsync(imageBytes)) {
				options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
				// Predicted size after subsampling, e.g. 4000 px at sample size 4 gives 1000.
				result.Width = options.OutWidth / options.InSampleSize;
				result.Height = options.OutHeight / options.InSampleSize;
				options.InJustDecodeBounds = false;

				var resultStream = new MemoryStream();
				using(Bitmap bitmap = await BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options)) {
					// PNG is lossless, so the quality argument has no effect.
					await bitmap.CompressAsync(Bitmap.CompressFormat.Png, 0, resultStream);
					// Rewound so the caller reads from the start.
					resultStream.Position = 0L;
					result.Stream = resultStream;

				}
			}
			return result;
		}

		#region Utilities

		/// <summary>
		/// With InJustDecodeBounds set, decoding fills OutWidth and OutHeight without allocating
		/// pixels, and no bitmap is returned.
		/// </summary>
		private async Task<BitmapFactory.Options> GetBitmapOptionsOfImageAsync(byte[] imageBytes) {
			var options = new Android.Graphics.BitmapFactory.Options {
				InJustDecodeBounds = true
			};
			using(var bitmap = await BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options)) {
				return options;
			}
		}
		private async Task<BitmapFactory.Options> GetBitmapOptionsOfImageAsync(Stream stream) {
			var options = new Android.Graphics.BitmapFactory.Options {
				InJustDecodeBounds = true
			};
			using(var bitmap = await BitmapFactory.DecodeStreamAsync(stream, null, options)) {
				return options;
			}
		}

		/// <summary>
		/// Returns the largest power of two that keeps both halved dimensions above the request.
		/// For 4000x3000 with a request of 1000x750, the halves are 2000 and 1500. At 1 both exceed
		/// the request, so the value becomes 2. At 2, 1500/2 = 750 is not above 750, so the loop
		/// stops and the result is 2.
		/// </summary>
		public int CalculateInSampleSize(Android.Graphics.BitmapFactory.Options options, int reqWidth, int reqHeight) {
			float height = options.OutHeight, width = options.OutWidth;
			double inSampleSize = 1D;

			// An image already within the requested size is decoded at full resolution, with a
			// sample size of 1.
			if(height > reqHeight || width > reqWidth) {
				int halfHeight = (int)(height / 2);
				int halfWidth = (int)(width / 2);

				while((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth) {
					inSampleSize *= 2;
				}
			}

			return (int)inSampleSize;
		}

		#endregion
	}
}
