/*
 * Result of a barcode scan: the detected symbology, the decoded data and any error text.
 */
namespace TALDEVAN.Models
{
	public enum Symbology
	{
		/// <summary>
		/// Unknown is the first member, so it is the value an unset Symbology property holds.
		/// </summary>
		Unknown,
		EAN13,
		UPC12,
		UPCE,
		Code39,
		PDF417,
		Datamatrix,
		QR,
		ITF,
		Code128,
		Code93,
		MSIPlessey,
		GS1Databar,
		GS1DatabarExpanded,
		Codabar,
		EAN8,
		Aztec,
		TwoDigitAddOn,
		FiveDigitAddOn,
		Code11,
		MaxiCode,
		GS1DatabarLimited
	}

	public class ScanResultModel
	{
		public Symbology Symbology { get; set; }
		public string Data { get; set; }
		public string Error { get; set; }

	}
}
