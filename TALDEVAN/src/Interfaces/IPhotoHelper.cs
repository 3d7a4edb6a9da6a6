/*
 * Image contract: take a screenshot, read an image's size from bytes, compress a stream by quality
 * and max size with an optional megabyte cap, and load a thumbnail.
 */
using System.IO;
using Xamarin.Forms;

using System.Threading.Tasks;

namespace TALDEVAN.Interfaces
{
    public interface IPhotoHelper
    {
        Task<MemoryStream> TakeScreenshotAsync();
        Task<Size> GetImageSizeAsync(byte[] imageBytes);
        Task<MemoryStream> CompressImageAsync(Stream imageStream, float quality, int maxSize, float? maxMbSize = null);
        Task<Thumbnail> LoadThumbnailBitmapAsync(byte[] imageBytes, int miniatureSize);
    }
}
