/*
 * Turns a raw scanner result into a scan-code model chosen by symbology. Code 128, Code 39 and
 * Datamatrix contents become a ScanBarcodeSimple, QR contents become a ScanBarcodeQR, and any
 * other symbology yields null. Each parser picks a reference type and number out of the text,
 * either by pattern or by splitting on separators, and then records them again as an Original
 * entry in References. When the text does not name a type, Code 128 and Code 39 fall back to a
 * default type that is resolved once from the event list service and cached in a static field. QR
 * parse failures are published as an ExceptionOccurred message instead of being thrown.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services.WebApi;
using TALDEVAN.i18n;
using Xamarin.Forms;
using TALDEVAN.Managers;
using System;

namespace TALDEVAN.Tools
{
    public static class BarcodeConverter
    {
        /// <summary>
        /// Cached result of GetDefaultEventType; it stays null until first needed and is then fixed
        /// for the life of the process.
        /// </summary>
        private static string _defaultEventType;

        public static IScanCodeResult ConvertBarcode(BarcodeScannerResultModel barcodeScannerResult)
        {
            if (barcodeScannerResult.Symbology == BarCodeType.Code128)
                return ConvertScanResult2Code128(barcodeScannerResult.Data);

            if (barcodeScannerResult.Symbology == BarCodeType.Code39)
                return ConvertScanResult2Code39(barcodeScannerResult.Data);

            if (barcodeScannerResult.Symbology == BarCodeType.QR)
                return ConvertScanResult2QRcode(barcodeScannerResult.Data);

            if (barcodeScannerResult.Symbology == BarCodeType.Datamatrix)
                return ConvertScanResult2Datamatrix(barcodeScannerResult.Data);

            // Symbologies other than the four handled above produce no result.
            return null;
        }

        private static IScanCodeResult ConvertScanResult2Code128(string barcodeContent)
        {
            ScanBarcodeSimple eventModel;
            // Tested first: sixteen consecutive digits anywhere in the content, so content
            // matching both this and the H-prefixed pattern is read as BOLN.
            var numBOLN = new Regex("([0-9]{16})").Match(barcodeContent);
            // Matches an H, then 1 to 16 letters, digits or hyphens, a plus, one letter, four
            // digits and a plus.
            var numHBN = new Regex("^H([A-Z0-9\\-]{1,16}\\+[A-Z][0-9]{4}\\+)").Match(barcodeContent);
            // regex for ALLEVENT:  ^(\^)(\w)*(=)([A-Za-z0-9.\-\/])*
            var numAll = new Regex("^(\\^){1}(\\w)*(=){1}([A-Za-z0-9.\\-\\/])*").Match(barcodeContent);
            string strParsedNum = "";
            int? intPieceNumber = null;

            if (numBOLN.Success)
            {
                // Example: 1234567890123456 gives RefNumber 123-45678901, and its last four digits
                // 3456 give piece 3456; the digit at index 11 is dropped, and a piece of 0000
                // becomes null.
                strParsedNum = numBOLN.Value.Substring(0, 3) + "-" + numBOLN.Value.Substring(3, 8);
                intPieceNumber = int.Parse(numBOLN.Value.Substring(12, 4));
                if (intPieceNumber == 0)
                    intPieceNumber = null;

                eventModel = new TALDEVAN.Models.EventModel.ScanBarcodeSimple
                {
                    BarCodeType = BarCodeType.Code128,
                    RefType = "BOLN",
                    RefNumber = strParsedNum,
                    PieceNumber = intPieceNumber
                };
            }
            else if (numHBN.Success)
            {
                // The greedy match stops at the first plus, and Substring(1) drops the leading H,
                // so HAB-12+P0003+ gives AB-12.
                var regex = new Regex("^H([A-Z0-9\\-]{1,16})");
                strParsedNum = regex.Match(barcodeContent).Value.Substring(1);
                // The piece number is read only when the content ends with plus, letter, four
                // digits, plus; for HAB-12+P0003+ it is 3, while any text after the last plus
                // leaves it null.
                regex = new Regex(".*\\+[A-Z]([0-9]{4})\\+$");
                var matchList = regex.Match(barcodeContent);
                if (matchList.Success && matchList.Groups.Count > 1)
                {
                    intPieceNumber = int.Parse(matchList.Groups[1].ToString());
                    if (intPieceNumber == 0)
                        intPieceNumber = null;
                }

                eventModel = new TALDEVAN.Models.EventModel.ScanBarcodeSimple
                {
                    BarCodeType = BarCodeType.Code128,
                    RefType = "HBN",
                    RefNumber = strParsedNum,
                    PieceNumber = intPieceNumber
                };
            }
            else if (numAll.Success)
            {
                // The content starts with a caret, so element 0 is empty: ^XDS=ABC1;rest gives
                // RefType XDS and RefNumber ABC1.
                var splitResult = barcodeContent.Split('^', '=', ';');
                eventModel = new TALDEVAN.Models.EventModel.ScanBarcodeSimple
                {
                    BarCodeType = BarCodeType.Code128,
                    RefType = splitResult[1],
                    RefNumber = splitResult[2]
                };
            }
            else
            {
                // Unrecognized Code 128 content is kept whole as the number, under the default
                // type.
                eventModel = new TALDEVAN.Models.EventModel.ScanBarcodeSimple()
                {
                    BarCodeType = BarCodeType.Code128,
                    RefType = GetDefaultEventType(),
                    RefNumber = barcodeContent
                };
            }

            // Every Code 128 result carries its own type and number again as an Original
            // reference.
            eventModel.References.Add(new ReferenceType()
            {
                Kind = ReferenceKind.Original,
                Type = eventModel.RefType,
                Number = eventModel.RefNumber
            });

            return eventModel;
        }

        private static IScanCodeResult ConvertScanResult2Code39(string barcodeContent)
        {
            //split the 2 parts of string
            //"code 39" with 2 elements => "your event typ"+" "+"the number"
            var eventInfos = barcodeContent.Split(' ');
            // Content with more than one space yields null; with exactly one space, the text
            // before it is ignored and the text after it becomes an HBN number, so X 4711 gives
            // HBN 4711.
            if (eventInfos.Count() > 2)
                return null;

            TALDEVAN.Models.EventModel.ScanBarcodeSimple eventModel;
            if (eventInfos.Count() == 2)
            {
                eventModel = new TALDEVAN.Models.EventModel.ScanBarcodeSimple()
                {
                    BarCodeType = BarCodeType.Code39,
                    RefType = "HBN",
                    RefNumber = eventInfos[1]
                };
            }
            else
            {
                // Without a space, the whole content becomes the number under the default type,
                // even when that content is empty.
                eventModel = new TALDEVAN.Models.EventModel.ScanBarcodeSimple()
                {
                    BarCodeType = BarCodeType.Code39,
                    RefType = GetDefaultEventType(),
                    RefNumber = barcodeContent
                };
            }

            eventModel.References.Add(new ReferenceType()
            {
                Kind = ReferenceKind.Original,
                Type = eventModel.RefType,
                Number = eventModel.RefNumber
            });

            return eventModel;
        }

        private static IScanCodeResult ConvertScanResult2QRcode(string barcodeContent)
        {
            try
            {
                // Text that is not a JSON object throws here and ends in the catch below.
                var barcodeModel = JObject.Parse(barcodeContent);
                var type = barcodeModel["Type"];
                var version = barcodeModel["Ver"];
                var data = barcodeModel["data"];
                var eventModel = new ScanBarcodeQR();

                if (barcodeModel != null)
                {
                    // Type and Ver are joined, so Type docCode with Ver 1.1 selects the case
                    // below. A missing Type or Ver throws on ToString and is handled by the catch.
                    // Any other combination returns an empty ScanBarcodeQR with no references.
                    switch (type.ToString() + version.ToString())
                    {
                        case "docCode1.0":
                        case "docCode1.1":
                            // If data does not deserialize to a document code, the model is
                            // returned with only its defaults.
                            var jsonDocCode = JsonHelper.DeserializeObjectSafe<docCodeQRv10>(data.ToString());
                            if (jsonDocCode != null)
                            {
                                eventModel.DocType = jsonDocCode.DocTyp;
                                eventModel.DocTS = jsonDocCode.DocTS;
                                eventModel.DocFile = jsonDocCode.DocFile;
                                eventModel.RefType = jsonDocCode.RefTyp;
                                eventModel.RefNumber = jsonDocCode.Ref1;
                                eventModel.RefNumber2 = jsonDocCode.Ref2;

                                eventModel.References.Add(new ReferenceType()
                                {
                                    Kind = ReferenceKind.Original,
                                    Type = eventModel.RefType,
                                    Number = eventModel.RefNumber
                                });

                                string addressType = "";
                                // DocTyp decides which BP entry type is kept and which event place
                                // is set; HB and any unlisted DocTyp keep only entries whose Typ
                                // is empty, and an unlisted one leaves EventPlace untouched.
                                switch (jsonDocCode.DocTyp)
                                {
                                    case "DELIV":
                                        addressType = "CCNE";
                                        eventModel.EventPlace = "D";
                                        break;
                                    case "PICKUP":
                                        addressType = "SHIP";
                                        eventModel.EventPlace = "O";
                                        break;
                                    case "HB":
                                        addressType = "";
                                        eventModel.EventPlace = null;
                                        break;
                                }

                                // When several BP entries share the wanted Typ, the last one wins;
                                // a null BP list throws and ends in the catch.
                                foreach (var address in jsonDocCode.BP)
                                {
                                    if (address.Typ == addressType)
                                    {
                                        var addressItem = new ScanBarcodeQR.Address
                                        {
                                            Street = address.St,
                                            ZIP = address.ZIP,
                                            City = address.City,
                                            Country = address.Cntry
                                        };
                                        eventModel.Adress = addressItem;
                                    }
                                }
                            }

                            break;
                    }

                    return eventModel;
                }
            }
            catch (Exception)
            {
                // Any failure above, including a JSON or null-value throw, is sent as an
                // ExceptionOccurred message carrying the invalid-QR text, and the method then
                // returns null.
                MessagingCenter.Send<Exception>(new Exception(ESPResource.barcodeScannerInvalidQR), "ExceptionOccurred");
            }
            return null;
        }

        private static IScanCodeResult ConvertScanResult2Datamatrix(string barcodeContent)
        {
            // Expects exactly five underscore-separated fields; field 2 holds the HBN and field 3
            // the BOLN, and the other fields are not read.
            var infos = barcodeContent.Split('_');
            if (infos.Count() != 5)
                return null;

            var datamatrixRefBoln = infos[3];
            // When field 3 starts with eleven digits, a hyphen is inserted after the third
            // character and the rest is kept, so 12345678901 becomes 123-45678901.
            var matches = Regex.IsMatch(datamatrixRefBoln, "^[0-9]{11}");
            if (matches)
                datamatrixRefBoln = datamatrixRefBoln.Substring(0, 3) + "-" + datamatrixRefBoln.Substring(3);

            ScanBarcodeSimple eventModel = null;
            // An HBN takes priority and carries the formatted BOLN, possibly empty, as RefNumber2.
            // A non-empty field 3 produces a BOLN result only when field 2 is empty. With both
            // fields empty the method returns null.
            if (infos[2].Length > 0)
            {
                //first priority matrix code :hb
                eventModel = new TALDEVAN.Models.EventModel.ScanBarcodeSimple()
                {
                    BarCodeType = BarCodeType.Datamatrix,
                    RefType = "HBN",
                    RefNumber = infos[2],
                    RefNumber2 = datamatrixRefBoln
                };
            }
            if (infos[2].Length == 0 && infos[3].Length > 0)
            {
                //second priority matrix code :boln
                eventModel = new TALDEVAN.Models.EventModel.ScanBarcodeSimple()
                {
                    BarCodeType = BarCodeType.Datamatrix,
                    RefType = "BOLN",
                    RefNumber = datamatrixRefBoln,
                    RefNumber2 = ""
                };
            }

            if (eventModel == null)
                return null;

            eventModel.References.Add(new ReferenceType()
            {
                Kind = ReferenceKind.Original,
                Type = eventModel.RefType,
                Number = eventModel.RefNumber
            });

            // The Secondary BOLN reference is added only for an HBN result with a non-blank BOLN
            // field; for example, a_b_HB1_12345678901_e gives HBN HB1 plus BOLN 123-45678901.
            if (!String.IsNullOrWhiteSpace(eventModel.RefNumber2))
            {
                eventModel.References.Add(new ReferenceType()
                {
                    Kind = ReferenceKind.Secondary,
                    Type = "BOLN",
                    Number = datamatrixRefBoln
                });
            }

            return eventModel;
        }

        private static string GetDefaultEventType()
        {
            // Resolved once: HBN, unless the event list service offers an XDS reference type;
            // later changes to that list are not picked up.
            if (_defaultEventType == null)
            {
                _defaultEventType = "HBN";
                if (EventListService.Instance.ReferenceTypes.Any(x => x.Key == "XDS"))
                    _defaultEventType = "XDS";
            }

            return _defaultEventType;
        }
    }
}
