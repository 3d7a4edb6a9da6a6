/*
 * Carries one scan's outcome: the symbology read, the decoded data and any error text.
 */
namespace TALDEVAN.Models
{
    public class BarcodeScannerResultModel
    {
        public BarCodeType Symbology { get; set; }
        public string Data { get; set; }
        public string Error { get; set; }
    }
}
