using Newtonsoft.Json;
using System;

namespace TALDEVAN.Models
{
    /// <summary>
    /// Each symbology is a distinct bit so accepted types can be combined, e.g. Code128 | QR =
    /// 0x06.
    /// </summary>
    [Flags]
    public enum BarCodeType
    {
        /// <summary>
        /// Unknown or indefinite.
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        /// Manual typed barcode.
        /// </summary>
        Manual = 0x01,

        /// <summary>
        /// Code 128.
        /// </summary>
        Code128 = 0x02,

        /// <summary>
        /// QR barcode.
        /// </summary>
        QR = 0x04,

        /// <summary>
        /// Code 39 barcode.
        /// </summary>
        Code39 = 0x08,

        /// <summary>
        /// Datamatrix barcode.
        /// </summary>
        Datamatrix = 0x10,

        /// <summary>
        /// EAN-13 barcode.
        /// </summary>
        Ean13 = 0x20,

        /// <summary>
        /// EAN-8 barcode.
        /// </summary>
        Ean8 = 0x40,

        /// <summary>
        /// UPC-A barcode.
        /// </summary>
        Upca = 0x80,

        /// <summary>
        /// UPC-E barcode.
        /// </summary>
        Upce = 0x100,

        /// <summary>
        /// ITF/I2of5 barcode.
        /// </summary>
        ITF = 0x200,

        /// <summary>
        /// Gs1 Databar (Rss14, RssExpanded).
        /// </summary>
        Gs1Databar = 0x400,

        Codabar = 0x800,

        Pdf417 = 0x1000,

        Aztec = 0x2000,

        Maxicode = 0x4000,

        /// <summary>
        /// Code 93 and MicroPDF417 barcodes, which both scanners of the Android head read.
        /// </summary>
        Code93 = 0x8000,
        MicroPdf417 = 0x10000,

        /// <summary>
        /// -1 sets every bit, so All covers any symbology added later without changes here.
        /// </summary>
        All = -1,

    }
}
