/*
 * Holds application-wide values as compile-time constants or static fields, grouped by use:
 * colours, server hosts and limits, messaging keys, page keys, cache keys and claim names. Code
 * refers to values by member, but matching at run time happens on the strings themselves, which in
 * several places differ from the member name. Const members are copied into referencing code when
 * it is compiled, so changing one requires rebuilding everything that uses it.
 */
namespace TALDEVAN
{
    /// <summary>
    /// Colours built from byte components in red, green, blue, alpha order, each 0 to 255.
    /// </summary>
    public static class ExportedColors
    {
        public static readonly Xamarin.Forms.Color AccentColor      = Xamarin.Forms.Color.FromRgba(217, 4, 21, 255);
        public static readonly Xamarin.Forms.Color InverseTextColor = Xamarin.Forms.Color.FromRgba(255, 255, 255, 255);
        public static readonly Xamarin.Forms.Color CopyPrimary      = Xamarin.Forms.Color.FromRgba(102, 102, 102, 255);
        /// <summary>
        /// Alpha 68 of 255 gives black at roughly 27 percent opacity over underlying content.
        /// </summary>
        public static readonly Xamarin.Forms.Color TranslucidBlack  = Xamarin.Forms.Color.FromRgba(0, 0, 0, 68);
        /// <summary>
        /// Alpha 34 of 255 gives white at roughly 13 percent opacity.
        /// </summary>
        public static readonly Xamarin.Forms.Color TranslucidWhite  = Xamarin.Forms.Color.FromRgba(255, 255, 255, 34);
    }

    /// <summary>
    /// Pure constant values
    /// </summary>
    public class Constants
    {
        public const string Version          = "2.2.96";
        public const string FireBaseSenderId = "YOUR_FIREBASE_SENDER_ID";
        /// <summary>
        /// A static array rather than a const, since arrays cannot be constants; its first entry
        /// refers to Remote before that member's declaration, which works because Remote is a const
        /// fixed at compile time. Being a mutable array, any code holding it can replace entries
        /// for every reader.
        /// </summary>
        public static string[] Remotes = new[]
        {
            Remote,
            "api.esp-uat.example",
            "api.esp2.example",
            "api.esp260.example",
            "api.esp261.example",
            "192.168.1.35",
            "192.168.1.6",
            "devserver.example"
        };

        public const string Remote = "api.esp.example";

        /// <summary>
        /// Names used for a SignalR hub connection: the hub name and the name of one message on it.
        /// </summary>
        public class SignalR
        {
            public class AccountHub
            {
                public const string HubName = "AccountHub";

                public const string AccountMoved = "AccountMoved";
            }
        }

        /// <summary>
        /// Pixel caps for images; the capturing cap is the largest and the mobile cap is half the
        /// Wi-Fi one.
        /// </summary>
        public const int DefaultImageMaxPixelsCapturing      = 2560;
        public const int DefaultImageMaxPixelsWifi           = 2048;
        public const int DefaultImageMaxPixelsMobile         = 1024;
        public const float AttachmentQuality                 = 0.5f;
        public const int MaxPerson                           = 2;
        public const int MaxPictures                         = 6;
        /// <summary>
        /// Size limit in megabytes held as a float, so fractional limits such as 1.5 are possible.
        /// </summary>
        public const float MaxAttachmentMbSize               = 1.5f;
        public const int LogMaxQueueSize                     = 50;
        public const int ClientBinaryUploadTimeoutMinutes    = 15;
        /// <summary>
        /// Declared double, unlike its int neighbours, so fractional hours can be set without
        /// changing the type.
        /// </summary>
        public const double SyncRetryFailedForXHours         = 24;
        /// <summary>
        /// Cleanup thresholds mix units: submitted history is measured in hours, errored history in
        /// days, and a separate count caps deprecated submitted entries at 100.
        /// </summary>
        public const int HistoryClearSubmittedAfterXHours    = 4;
        public const int HistoryCleanErrorAfterXDays         = 5;
        public const int HistoryMaxDeprecatedSubmitted       = 100;
        public const int DelayConnectivityChange             = 1000;
        public const string ExternalReferenceKey             = "EXT";
        public const string PrivacyUrl                       = "https://esp.example/privacy";
        public const string TermsUrl                         = "https://esp.example/terms";
    }

    public class Keys
    {
        public const string EvsanixKey = "YOUR_EVSANIX_LICENSE_KEY";
    }

    /// <summary>
    /// Message names for MessagingCenter; senders and subscribers must use the same string, and
    /// using the same member on both sides keeps them paired.
    /// </summary>
    public class MessageKeys
    {
        public const string DisplayingUserDialog            = "DisplayingUserDialog";
        public const string IncomingPayloadReceived         = "IncomingPayloadReceived";
        public const string ExceptionOccurred               = "ExceptionOccurred";
        public const string Warning                         = "Warning";
        public const string RegistrationComplete            = "RegistrationComplete";
        public const string UserAuthenticationChanged       = "UserAuthenticationChanged";
        public const string UserAuthenticationProgress      = "UserAuthenticationProgress";
        public const string AuthenticationRequired          = "AuthenticationRequired";
        public const string ConnectivityChanged             = "ConnectivityChanged";
        public const string NewCheckEventResult             = "NewCheckEventResult";
        public const string Server500ExceptionOccured       = "Server500ExceptionOccured";
        public const string EnsureAttachments               = "EnsureAttachments";
        public const string EventListsLoaded                = "EventListsLoaded";
        public const string ScanItemValidated               = "ScanItemValidated";
        public const string ScanStartNewSession             = "ScanStartNewSession";
        public const string ScanError                       = "ScanError";
        public const string ManualScanError                 = "ManualScanError";
        /// <summary>
        /// The value differs from the member name, so only the literal "UpdateBadge" matches this
        /// key.
        /// </summary>
        public const string UpdateUploadBadge               = "UpdateBadge";
        public const string NavigateToStore                 = "NavigateToStore";
        public const string PieceCustomReferenceChanged     = "PieceCustomReferenceChanged";
        public const string EventSubmitModelUpdated         = "EventSubmitModelUpdated";
        public const string AttachmentUpdated               = "AttachmentUpdated";
        /// <summary>
        /// The string sent is "EventSubmitModelDuplicated" rather than the member name, so code
        /// matching by literal must use that text.
        /// </summary>
        public const string EventsUpdated                   = "EventSubmitModelDuplicated";
        public const string EventsCollectionModified        = "EventsCollectionModified";
        public const string EventSyncTaskStart              = "EventSyncTaskStart";
        public const string EventSyncTaskCompleted          = "EventSyncTaskCompleted";
        public const string UploadTaskStart                 = "UploadTaskStart";
        public const string TransferInstructionMessage      = "TransferInstructionMessage";
        /// <summary>
        /// Static fields, not const: they can be reassigned at run time and cannot appear where a
        /// constant is required, such as a case label or attribute argument.
        /// </summary>
        public static string TransferProgressMessage        = "TransferProgressMessage";
        public static string TransferFinishedMessage        = "TransferFinishedMessage";
    }
    
    /// <summary>
    /// Keys that identify pages for navigation; each value repeats its member name except
    /// ErrorScanningPage.
    /// </summary>
    public class NavigationPageKey
    {
        public const string RegisterEspCapturePage      = "RegisterEspCapturePage";
        public const string CaptureLoginPage            = "CaptureLoginPage";
        public const string CaptureEventPage            = "CaptureEventPage";
        public const string ChooseScanActionPage        = "ChooseScanActionPage";
        public const string ManualSearchPage            = "ManualSearchPage";
        public const string EventProcessSelectionPage   = "EventProcessSelectionPage";
        public const string CheckEventsCompletenessPage = "CheckEventsCompletenessPage";
        public const string CheckEventsResultPage       = "CheckEventsResultPage";
        public const string ErrorScanningPage           = "ErrorScanningScanningPage";
        public const string ResetPasswordPage           = "ResetPasswordPage";
        public const string DefinePasswordPage          = "DefinePasswordPage";
        public const string ReferencePage               = "ReferencePage";
        public const string EventPiecePage              = "EventPiecePage";
        public const string AirShipmentWarningPage      = "AirShipmentWarningPage";
        public const string MoveAccountPage             = "MoveAccountPage";
        public const string LabelValidationPage         = "LabelValidationPage";
        public const string ContainerSelectionPage      = "ContainerSelectionPage";
        public const string EditContainerNumberPage     = "EditContainerNumberPage";
        public const string HistoryPage                 = "HistoryPage";
    }

    /// <summary>
    /// Keys for cached entries; the value, not the member name, is the key, so
    /// ScanSettingContinuous reads and writes under the value shown, and changing any value would
    /// leave entries stored under the old one out of reach.
    /// </summary>
    public class CacheKeys
    {
        public const string Token                     = "Token";
        public const string Claims                    = "Claims";
        public const string LastScanResult            = "LastScanResult";
        public const string CultureInfo               = "CultureInfo";
        public const string ActivatedModules          = "ActivatedModules";
        public const string WeightUnit                = "WeightUnit";
        public const string EventTypes                = "EventTypes";
        public const string ReferenceTypes            = "ReferenceTypes";
        public const string Damages                   = "Damages";
        public const string EventProcesses            = "EventProcesses";
        public const string CheckEventTypeList        = "CheckEventTypeList";
        public const string EventMandatoryFields      = "EventMandatoryFields";
        public const string CheckEventsAutoClose      = "CheckEventsAutoClose";
        public const string CheckEventsShowResult     = "CheckEventsShowResult";
        public const string ScanSettingVibrate        = "ScanSettingVibrate";
        public const string ScanSettingBeep           = "ScanSettingBeep";
        public const string ScanSettingContinuous     = "ScanSettingContinuos";
        public const string ScanSelectedScanType      = "ScanSelectedScanType";
        public const string SelectedReferenceType     = "SelectedReferenceType";
        public const string IsProcessDrivenStartPage  = "IsProcessDrivenStartPage";
        public const string Remote = "Remote";
    }

    /// <summary>
    /// Values of role claims; most share the App_ prefix, but ProcessDrivenEnabled and Proc_Check
    /// do not, so filtering on that prefix would miss them.
    /// </summary>
    public class RoleClaimKeys
    {
        public const string GpsForce                    = "App_GUI_GPS_Force";
        public const string GpsHide                     = "App_GUI_GPS_Hide";
        public const string SignatureForce              = "App_GUI_Signature_Force";
        public const string SignatureHide               = "App_GUI_Signature_Hide";
        public const string SignOnGlassDisable          = "App_GUI_SignatureOnGlass_Disable";
        public const string InternationalUse            = "App_InternationalUse";
        public const string BarcodeCode128Disable       = "App_GUI_Barcode_Code128_Disable";
        public const string BarcodeCode39Disable        = "App_GUI_Barcode_Code39_Disable";
        public const string BarcodeDatamatrixDisable    = "App_GUI_Barcode_Datamatrix_Disable";
        public const string BarcodeQrDisable            = "App_GUI_Barcode_QR_Disable";
        public const string PieceCountAlertDisable      = "App_GUI_PieceCount_Alert_Disable";
        public const string PieceModeDisable            = "App_GUI_PieceMode_Disable";
        public const string ProcessDrivenEnabled        = "ProcessDrivenEnabled";
        public const string CheckEventCompleteness      = "Proc_Check";
    }

    /// <summary>
    /// Claim type names where case is part of each value: imageMaxPixelsWifi starts lower-case
    /// while ImageMaxPixelsMobile does not, and an ordinal comparison treats any other casing as a
    /// different claim.
    /// </summary>
    public class ClaimTypeKeys
    {
        public const string Role                        = "role";
        public const string SignatureEvent              = "signatureEvent";
        public const string RomanizeLanguage            = "romanizeLanguage";
        public const string AppLog                      = "applog";
        public const string ImageMaxPixelsMobile        = "ImageMaxPixelsMobile";
        public const string ImageMaxPixelsWifi          = "imageMaxPixelsWifi";
        public const string ImageMaxCountReference      = "ImageMaxCountReference";
        public const string ImageMaxCountPiece          = "ImageMaxCountPiece";
        public const string ImageMaxCountPerson         = "ImageMaxCountPerson";
    }
}
