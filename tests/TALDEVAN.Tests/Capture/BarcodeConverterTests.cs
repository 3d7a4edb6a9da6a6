/*
 * Feeds one scanned code per case through BarcodeConverter and compares the result with the
 * expected text. The result is flattened to its type, its number, its second number and an extra
 * field.
 */
using TALDEVAN.Models;
using TALDEVAN.Tools;
using Xunit;
using static TALDEVAN.Models.EventModel;

namespace TALDEVAN.Tests.Capture
{
    public class BarcodeConverterTests
    {
        /// <summary>
        /// VER is replaced with each case's version, so both QR versions parse the same document.
        /// </summary>
        const string Qr = "{\"Type\":\"docCode\",\"Ver\":\"VER\",\"data\":{\"DocTyp\":\"DELIV\",\"RefTyp\":\"HBN\",\"Ref1\":\"H77\",\"Ref2\":\"R2\","
            + "\"BP\":[{\"Typ\":\"SHIP\",\"City\":\"A\"},{\"Typ\":\"CCNE\",\"City\":\"Basel\"}]}}";

        /// <summary>
        /// Code 128, Code 39 and Datamatrix codes that fit no pattern give null. A Datamatrix code
        /// with an empty fourth underscore field falls back to a bill number.
        /// </summary>
        [Theory]
        [InlineData(BarCodeType.Code128, "1234567890120005", "BOLN|123-45678901||5")]
        [InlineData(BarCodeType.Code128, "xx1234567890120000", "BOLN|123-45678901||")]
        [InlineData(BarCodeType.Code128, "HAB-12+P0003+", "HBN|AB-12||3")]
        [InlineData(BarCodeType.Code128, "^MAWB=020-123", "MAWB|020-123||")]
        [InlineData(BarCodeType.Code39, "H 4711", "HBN|4711||")]
        [InlineData(BarCodeType.Code39, "A B C", null)]
        [InlineData(BarCodeType.QR, "1.0", "HBN|H77|R2|D Basel")]
        [InlineData(BarCodeType.QR, "1.1", "HBN|H77|R2|D Basel")]
        [InlineData(BarCodeType.Datamatrix, "a_b_HB9_12345678901_c", "HBN|HB9|123-45678901|")]
        [InlineData(BarCodeType.Datamatrix, "a_b__12345678901_c", "BOLN|123-45678901||")]
        [InlineData(BarCodeType.Datamatrix, "a_b_c", null)]
        public void ParsesEachSymbology(BarCodeType type, string data, string expected)
        {
            if (type == BarCodeType.QR)
                data = Qr.Replace("VER", data);
            var r = BarcodeConverter.ConvertBarcode(new BarcodeScannerResultModel { Symbology = type, Data = data });
            // The extra field is the event place and address city for a QR code, or else the piece
            // count, and a missing count prints as nothing. The city is Basel, from the CCNE
            // party, not the SHIP one.
            var extra = r is ScanBarcodeQR qr ? qr.EventPlace + " " + qr.Adress?.City : (r as ScanBarcodeSimple)?.PieceNumber?.ToString();
            Assert.Equal(expected, r == null ? null : $"{r.RefType}|{r.RefNumber}|{r.RefNumber2}|{extra}");
            // A parsed code also lists its main number first among its references.
            if (r != null)
                Assert.Equal(r.RefNumber, r.References[0].Number);
        }
    }
}
