/*
 * Holds the settings for a barcode scan screen, with localized defaults for the button and label
 * texts. The two-argument constructor sets the allowed symbologies and asks GetAllowedScanType
 * which scan type they permit. It keeps the requested scan type only if that value is defined and
 * its flags are contained in the allowed type. Otherwise it falls back to the allowed type.
 */
using TALDEVAN.i18n;
using System;


namespace TALDEVAN.Models
{
    public class BarcodeScannerConfigModel
    {
        public string InfoText { get; set; }



        /// <summary>
        /// This is get-only, so only a constructor can change it, and the parameterless constructor
        /// leaves it as QR.
        /// </summary>
        public BarCodeType AllowedBarCodeTypes { get; } = BarCodeType.QR;
        public ScanType SelectedScanType { get; set; } = ScanType.Both;

        public bool BeepEnabled { get; set; }
        public bool VibrateEnabled { get; set; } = true;



        public bool ScanContinuous { get; set; } = false;
        public bool DuplicateFilter { get; set; } = true;
        public string ScanButtonText { get; set; } = ESPResource.btnScan;
        public string DoneButtonText { get; set; } = ESPResource.done;


        public string CountingItemText { get; set; } = ESPResource.barcodeScannerCountingItemsLabel;

        public string CameraNotSupported { get; set; } = ESPResource.cameraNotSupported;

    
        public bool AllowManualEntry { get; set; } = false;


        public BarcodeScannerConfigModel() { }

        public BarcodeScannerConfigModel(BarCodeType allowedBarCodes, ScanType selectedType)
        {
            this.AllowedBarCodeTypes = allowedBarCodes;

            var allowedScanType = this.GetAllowedScanType();

            // An undefined value, such as a cast integer, skips the HasFlag check and takes the
            // allowed type directly.
            if(Enum.IsDefined(typeof(ScanType), selectedType))
            {
                
                if(allowedScanType.HasFlag(selectedType))
                {
                    this.SelectedScanType = selectedType;
                }
                else
                {
                    this.SelectedScanType = allowedScanType;
                }
            }
            else
            {
                this.SelectedScanType = allowedScanType;
            }                
        }

        public ScanType GetAllowedScanType()
        {
            // Code128 and Code39 count as 1D, and QR and Datamatrix as 2D. Any other allowed flag
            // counts toward neither group.
            bool codeBarValid = this.AllowedBarCodeTypes.HasFlag(BarCodeType.Code128) || this.AllowedBarCodeTypes.HasFlag(BarCodeType.Code39);
            bool qrCodeValid = this.AllowedBarCodeTypes.HasFlag(BarCodeType.QR) || this.AllowedBarCodeTypes.HasFlag(BarCodeType.Datamatrix);

            if (codeBarValid && qrCodeValid)
            {
                return ScanType.Both;
            }

            else
            {
                // If neither group is present, qrCodeValid is false, so the result is Code1D
                // rather than an error.
                if (!qrCodeValid)
                {
                    return ScanType.Code1D;
                }

                return ScanType.Code2D;
            }
        }
    }
}
