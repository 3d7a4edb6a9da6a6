/*
 * Bundles a memory stream with a height and width; disposing releases the stream when one is set.
 */
using System;
using System.IO;

namespace TALDEVAN.Interfaces
{
    public class Thumbnail : IDisposable
    {
        public MemoryStream Stream { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }

        public void Dispose()
        {
            Stream?.Dispose();
        }
    }
}
