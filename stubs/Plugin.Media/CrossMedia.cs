// Stand-in for Plugin.Media's CrossMedia (not served here): TakePhotoAsync draws a camera frame
// and PickPhotoAsync takes the newest image of the gallery ($DEVICE_HOME/DCIM; none = the user
// cancelled, null); both save a JPEG scaled to PhotoSize in the app-data folder.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Xamarin.Essentials;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        const int SensorWidth = 2592, SensorHeight = 1944;

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            using var frame = new SKBitmap(SensorWidth, SensorHeight);
            using (var canvas = new SKCanvas(frame))
            using (var paint = new SKPaint { IsAntialias = true })
            {
                paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, SensorHeight),
                    new[] { SKColors.LightSkyBlue, SKColors.DimGray }, SKShaderTileMode.Clamp);
                canvas.DrawRect(0, 0, SensorWidth, SensorHeight, paint);
                paint.Shader = null;
                paint.Color = SKColors.Peru;
                canvas.DrawRect(SensorWidth / 4, SensorHeight / 3, SensorWidth / 2, SensorHeight / 2, paint);
                paint.Color = SKColors.White;
                canvas.DrawRect(SensorWidth * 3 / 8, SensorHeight / 2, SensorWidth / 4, SensorHeight / 8, paint);
                paint.Color = SKColors.Black;
                paint.TextSize = 96;
                canvas.DrawText("camera " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), 60, SensorHeight - 80, paint);
            }
            Console.WriteLine("[device] camera: photo taken");
            return Task.FromResult(Save(frame, options.PhotoSize));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var gallery = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(FileSystem.AppDataDirectory), "DCIM"));
            var newest = gallery.Exists
                ? gallery.GetFiles().Where(f => new[] { ".jpg", ".jpeg", ".png" }.Contains(f.Extension.ToLowerInvariant()))
                    .OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()
                : null;
            Console.WriteLine("[device] gallery: " + (newest == null ? "no image, picking cancelled" : "picked " + newest.Name));
            if (newest == null)
                return Task.FromResult<MediaFile>(null);
            using var image = SKBitmap.Decode(newest.FullName);
            return Task.FromResult(Save(image, options?.PhotoSize ?? PhotoSize.Full));
        }

        static MediaFile Save(SKBitmap image, PhotoSize size)
        {
            // PhotoSize.Custom and MaxWidthHeight fall through to full size here; the real plugin
            // scales by CustomPhotoSize or fits MaxWidthHeight.
            var scale = size == PhotoSize.Small ? .25 : size == PhotoSize.Medium ? .5 : size == PhotoSize.Large ? .75 : 1;
            using var scaled = image.Resize(new SKImageInfo((int)(image.Width * scale), (int)(image.Height * scale)), SKFilterQuality.High);
            var folder = Path.Combine(FileSystem.AppDataDirectory, "Pictures");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg");
            // Quality is fixed at 90 and the name and folder come from the clock; the real plugin
            // uses the options' CompressionQuality, Directory and Name.
            using (var data = scaled.Encode(SKEncodedImageFormat.Jpeg, 90))
            using (var file = File.Create(path))
                data.SaveTo(file);
            return new MediaFile(path);
        }
    }
}
