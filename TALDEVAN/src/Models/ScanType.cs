using System;

namespace TALDEVAN.Models
{
    /// <summary>
    /// Both equals Code1D | Code2D; keep it in step if a new bit is added.
    /// </summary>
    [Flags]
    public enum ScanType
    {
        /// <summary>
        /// Refers to the UPC/EAN family, as well as Code 128, Code 93, and Code 39.
        /// </summary>
        Code1D = 1,
        /// <summary>
        /// Symbology types include Data Matrix, PDF417, QR code, and Aztec.
        /// </summary>
        Code2D = 2,
        /// <summary>
        /// Value 3 is the bitwise union of 1 and 2.
        /// </summary>
        Both = 3
    }
}
