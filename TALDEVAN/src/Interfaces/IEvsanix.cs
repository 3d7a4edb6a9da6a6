namespace TALDEVAN.Interfaces
{
    /// <summary>
    /// The camera barcode picker (Evsanix SDK).
    /// </summary>
    public interface IEvsanix : IBarcodeScanner
    {
    }
}
