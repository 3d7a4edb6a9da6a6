// Stand-in for Plugin.Media.Abstractions (not served here): the options the app passes and the
// photo file it gets back.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class MediaFile : IDisposable
    {
        bool _disposed;

        public MediaFile(string path) => Path = path;

        public string Path { get; }

        /// <summary>A new stream on the file; streams already handed out stay open after Dispose.</summary>
        public Stream GetStream() => _disposed ? throw new ObjectDisposedException(nameof(MediaFile)) : File.OpenRead(Path);

        public void Dispose() => _disposed = true;
    }
}
