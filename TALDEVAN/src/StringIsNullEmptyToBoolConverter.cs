/*
 * Value converters for Xamarin.Forms bindings that turn strings, lists, booleans, enums and event
 * models into booleans, display chars, text, numbers, colours and styles. Most of them expose a
 * static Instance so XAML can share one converter object; BooleanToObjectConverter has no Instance
 * and is configured through its TrueValue and FalseValue properties. Colours and styles are looked
 * up by key in App.Current.Resources on every call, so those keys must exist in the application
 * resources. Many ConvertBack methods throw NotSupportedException or return null, so bindings that
 * use those converters should be one-way.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace TALDEVAN
{
    /// <summary>
    /// Returns true when the bound string is null or empty. A whitespace-only string such as " "
    /// gives false, and a non-null value that is not a string makes the (string) cast throw
    /// InvalidCastException.
    /// </summary>
    public class StringIsNullEmptyToBoolConverter : IValueConverter
    {
        public static StringIsNullEmptyToBoolConverter Instance = new StringIsNullEmptyToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null || (string)value == string.Empty;
        }

        /// <summary>
        /// Applies the same null-or-empty test in the reverse direction, so a two-way binding gets
        /// a boolean back rather than the original string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null || (string)value == string.Empty;
        }
    }

    /// <summary>
    /// The exact negation of StringIsNullEmptyToBoolConverter: true only for a string with at least
    /// one character, with the same cast rule for non-string input.
    /// </summary>
    public class StringNotIsNullEmptyToBoolConverter : IValueConverter
    {
        public static StringNotIsNullEmptyToBoolConverter Instance = new StringNotIsNullEmptyToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && (string)value != string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && (string)value != string.Empty;
        }
    }

    /// <summary>
    /// Reports whether the bound IList has any items; passing "inverse" as the ConverterParameter
    /// flips the result.
    /// </summary>
    public class IsNotEmptyConverter : IValueConverter
    {
        public static IsNotEmptyConverter Instance = new IsNotEmptyConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var list = value as System.Collections.IList;
            // The parameter is compared through ToString, so a null parameter means normal mode,
            // and only the exact lowercase text "inverse" inverts the result.
            var isInverse = parameter?.ToString() == "inverse";

            // A null value or one that is not an IList counts as empty: it gives false normally
            // and true when inverted.
            if (list == null)
            {
                return isInverse;
            }

            // Example: a list of 3 items gives true normally and false with "inverse"; an empty
            // list gives the opposite.
            return isInverse ? list.Count == 0 : list.Count > 0;
        }

        /// <summary>
        /// Ignores the parameter, so an inverted binding converts back with the non-inverted test.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var list = value as System.Collections.IList;

            if (list == null)
            {
                return false;
            }

            return list.Count > 0;
        }
    }

    public class BooleanToObjectConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType,
                               object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a boxed bool, null included, yields null rather than either
            // configured value.
            if (!(value is bool))
                return null;
            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType,
                                   object parameter, System.Globalization.CultureInfo culture)
        {
            // Only string input can map back; any other value gives false.
            string stringValue = value as string;

            if (stringValue == null)
                return false;
            // string.Equals(object) is true only when TrueValue is itself a string with the same
            // characters, so a TrueValue of any other type always converts back to false.
            return stringValue.Equals(TrueValue);
        }

    }

    /// <summary>
    /// Maps a BarCodeType to a single display char, and a char back to a BarCodeType.
    /// </summary>
    public class ScanTypetoIconConverter : IValueConverter
    {
        static ScanTypetoIconConverter _instance;
        /// <summary>
        /// The initializer runs once during static initialization, while _instance is still null,
        /// so Instance and _instance end up referring to the same new object.
        /// </summary>
        public static ScanTypetoIconConverter Instance = _instance ?? (_instance = new ScanTypetoIconConverter());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast to a nullable enum yields null for a null value or one of any other
            // type, and that returns an empty string.
            var barCodeType = value as Models.BarCodeType?;
            if (!barCodeType.HasValue)
                return "";

            if(barCodeType.HasValue){
                switch(barCodeType.GetValueOrDefault()){
                    case Models.BarCodeType.Manual:
                        return '\uF040';
                    // Code128 and Code39 share one char, and QR and Datamatrix share another, so
                    // the reverse conversion cannot tell them apart.
                    case Models.BarCodeType.Code128:
                        return '\uF02A';
                    case Models.BarCodeType.Code39:
                        return '\uF02A';
                    case Models.BarCodeType.QR:
                        return '\uF029';
                    case Models.BarCodeType.Datamatrix:
                        return '\uF029';
                }
            }
            // BarCodeType values without a case also give an empty string, so the result is either
            // a char or a string.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed char is mapped back; any other input gives null.
            var barCodeType = value as char?;
            if (!barCodeType.HasValue)
                return null;

            if(barCodeType.HasValue){
                switch(barCodeType.GetValueOrDefault()){
                    case '\uF040':
                        return Models.BarCodeType.Manual;
                    // The shared char comes back as Code128, so a Code39 value does not survive a
                    // round trip; in the same way, Datamatrix comes back as QR.
                    case '\uF02A':
                        return Models.BarCodeType.Code128;
                    case '\uF029':
                        return Models.BarCodeType.QR;
                }
            }
            // A char without a case returns an empty string instead of a BarCodeType.
            return "";
        }
    }

    /// <summary>
    /// Chooses WarningColor for an event that is submitted but not yet completed, and BaseTextColor
    /// for everything else, including null or a value that is not an EventSubmitModel.
    /// </summary>
    public class EventHistoryIsPartialSubmitColor : IValueConverter
    {
        static EventHistoryIsPartialSubmitColor _instance;
        public static EventHistoryIsPartialSubmitColor Instance = _instance ?? (_instance = new EventHistoryIsPartialSubmitColor());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Models.EventModel.EventSubmitModel eventSubmit && eventSubmit.IsSubmitted && !eventSubmit.IsCompleted)
            {
                return App.Current.Resources["WarningColor"];
            }
            return App.Current.Resources["BaseTextColor"];
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Chooses WarningColor when the status flags of an event or piece include
    /// MissingDamageImageSoftMandatory.
    /// </summary>
    public class DamageIconNoPictureColor : IValueConverter
    {
        static DamageIconNoPictureColor _instance;
        public static DamageIconNoPictureColor Instance = _instance ?? (_instance = new DamageIconNoPictureColor());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Kept as is when the value is neither an EventSubmitModel nor an EventPieceModel.
            var eventStatus = Models.EventModel.MandatoryFieldsStatus.MandatoryOk;

            if (value is Models.EventModel.EventSubmitModel eventSubmit)
            {
                // OR-ing the event's own status with its pieces' status lets a flag set in either
                // one drive the colour.
                eventStatus = eventSubmit.MandatoriesStatus | eventSubmit.PiecesMandatoryStatus;
            }

            if (value is Models.EventModel.EventPieceModel eventPieceModel)
            {
                eventStatus = eventPieceModel.MandatoriesStatus;
            }

            // HasFlag is true only when every bit of MissingDamageImageSoftMandatory is set in the
            // combined status.
            if (eventStatus.HasFlag(Models.EventModel.MandatoryFieldsStatus.MissingDamageImageSoftMandatory))
            {
                return App.Current.Resources["WarningColor"];
            }
            return App.Current.Resources["BaseTextColor"];
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Works like DamageIconNoPictureColor but warns for any missing soft or hard mandatory field,
    /// and for an EventSubmitModel it checks the submitted state first.
    /// </summary>
    public class EventToPieceMandatoryColor : IValueConverter
    {
        static EventToPieceMandatoryColor _instance;
        public static EventToPieceMandatoryColor Instance = _instance ?? (_instance = new EventToPieceMandatoryColor());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var eventStatus = Models.EventModel.MandatoryFieldsStatus.MandatoryOk;

            if (value is Models.EventModel.EventSubmitModel eventSubmit)
            {
                // Submitted events return before the flags are read: not completed gives
                // WarningColor and completed gives BaseTextColor, so the mandatory flags matter
                // only for unsubmitted events.
                if (eventSubmit.IsSubmitted && !eventSubmit.IsCompleted)
                {
                    return App.Current.Resources["WarningColor"];
                }
                else if (eventSubmit.IsSubmitted && eventSubmit.IsCompleted)
                {
                    return App.Current.Resources["BaseTextColor"];
                }
                eventStatus = eventSubmit.MandatoriesStatus | eventSubmit.PiecesMandatoryStatus;
            }

            if (value is Models.EventModel.EventPieceModel eventPieceModel)
            {
                eventStatus = eventPieceModel.MandatoriesStatus;
            }

            // Unlike HasFlag, this mask test is true when the status shares at least one bit with
            // MissingAnySoftAndHardMandatories.
            if ((eventStatus & Models.EventModel.MandatoryFieldsStatus.MissingAnySoftAndHardMandatories) != 0)
            {
                return App.Current.Resources["WarningColor"];
            }
            return App.Current.Resources["BaseTextColor"];
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns true only when piece information is missing, the event is not completed, and there
    /// is no validation reason.
    /// </summary>
    public class EventShowPieceMandatoryMising : IValueConverter
    {
        static EventShowPieceMandatoryMising _instance;
        public static EventShowPieceMandatoryMising Instance = _instance ?? (_instance = new EventShowPieceMandatoryMising());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Models.EventModel.EventSubmitModel eventSubmit && eventSubmit.IsPieceInformationMissing && !eventSubmit.IsCompleted)
            {
                // The null-conditional makes a null ValidationModel count as having no reason, as
                // does a reason that is empty or whitespace only; any real reason gives false.
                if (string.IsNullOrWhiteSpace(eventSubmit.ValidationModel?.Reason))
                {
                    return true;
                }
            }
            return false;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }




    /// <summary>
    /// Maps an EventStatus to a display char. Several statuses share one char, so the char alone
    /// does not identify the status.
    /// </summary>
    public class SyncStatustoIconConverter : IValueConverter
    {
        static SyncStatustoIconConverter _instance;
        public static SyncStatustoIconConverter Instance = _instance ?? (_instance = new SyncStatustoIconConverter());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed directly, so it must be a boxed EventStatus; a null value makes
            // the unboxing throw NullReferenceException.
            switch ((Models.EventModel.EventStatus)value)
            {
                case Models.EventModel.EventStatus.None:
                case Models.EventModel.EventStatus.ContainerSelectionPending:
                    return '\uF040';

                case Models.EventModel.EventStatus.Offline:
                case Models.EventModel.EventStatus.ReadyForValidation:
                case Models.EventModel.EventStatus.Validating:
                    return '\uF021';

                case Models.EventModel.EventStatus.ReadyForTransmit:
                    return '\uF00C';

                case Models.EventModel.EventStatus.Transmiting:
                    return '\uF0C7';

                case Models.EventModel.EventStatus.Transmited:
                    return '\uF00C';

                case Models.EventModel.EventStatus.ReadyForAttachmentsUpload:
                    return '\uF0EE';

                case Models.EventModel.EventStatus.AttachmentsInUpload:
                    return '\uF0EE';

                case Models.EventModel.EventStatus.AttachmentsCompleted:
                    return '\uF00C';

                case Models.EventModel.EventStatus.ValidationFailed:
                case Models.EventModel.EventStatus.TransmissionFailed:
                case Models.EventModel.EventStatus.AttachmentsUploadFailed:
                    return '\uF071';
                // Any status without a case yields an empty string, so the result is either a char
                // or a string.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // not used
            return null;
        }
    }

    /// <summary>
    /// Colours an EventSubmitModel by its sync status: failures get ErrorColor, a pending container
    /// selection gets WarningColor, and finished transmission or attachments get OkColor.
    /// </summary>
    public class SyncStatustoColorConverter : IValueConverter
    {
        static SyncStatustoColorConverter _instance;
        public static SyncStatustoColorConverter Instance = _instance ?? (_instance = new SyncStatustoColorConverter());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is a direct cast: null is allowed and handled next, but a value of any other
            // type throws InvalidCastException.
            var eventSubmit = (Models.EventModel.EventSubmitModel)value;
            if (eventSubmit == null)
            {
                return App.Current.Resources["BaseTextColor"];
            }
            var eventStatus = eventSubmit.Status;
            switch (eventStatus)
            {
                case Models.EventModel.EventStatus.ValidationFailed:
                case Models.EventModel.EventStatus.TransmissionFailed:
                case Models.EventModel.EventStatus.AttachmentsUploadFailed:
                    return App.Current.Resources["ErrorColor"];

                case Models.EventModel.EventStatus.ContainerSelectionPending:
                    return App.Current.Resources["WarningColor"];

                case Models.EventModel.EventStatus.Transmited:
                case Models.EventModel.EventStatus.AttachmentsCompleted:
                    return App.Current.Resources["OkColor"];

                // An event with status None is coloured by its combined mandatory flags instead of
                // its sync state.
                case Models.EventModel.EventStatus.None:
                    var mandatoryStatus = eventSubmit.MandatoriesStatus | eventSubmit.PiecesMandatoryStatus;
                    // The hard-mandatory check comes first, so a status with that flag yields
                    // ErrorColor even if it also matches the soft-and-hard mask below.
                    if (mandatoryStatus.HasFlag(Models.EventModel.MandatoryFieldsStatus.MissingHardMandatory))
                    {
                        return App.Current.Resources["ErrorColor"];
                    }
                    else if ((mandatoryStatus & Models.EventModel.MandatoryFieldsStatus.MissingAnySoftAndHardMandatories) != 0)
                    {
                        return App.Current.Resources["WarningColor"];
                    }
                    return App.Current.Resources["BaseTextColor"];

                default:
                    // The remaining statuses, such as Validating or Transmiting, keep the base
                    // text colour.
                    return App.Current.Resources["BaseTextColor"];
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // not used
            return null;
        }
    }

    /// <summary>
    /// Shortens an event code to at most three characters following its first underscore; a code
    /// without an underscore passes through unchanged.
    /// </summary>
    public class EventCodeConverter : IValueConverter
    {
        static EventCodeConverter _instance;
        public static EventCodeConverter Instance = _instance ?? (_instance = new EventCodeConverter());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var code = value as string;
            if (string.IsNullOrEmpty(code))
            {
                return string.Empty;
            }

            if (code.Contains("_"))
            {
                // Example: "AB_CDEFG" has its underscore at index 2, so start is 3 and the length
                // is Math.Min(3, 5) = 3, giving "CDE". "X_Y" gives Math.Min(3, 1) = 1 character,
                // "Y".
                var start = code.IndexOf("_") + 1;
                // Math.Min keeps Substring within bounds when fewer than three characters follow.
                // A trailing underscore, as in "ABC_", gives length 0 and an empty string.
                code = code.Substring(start, Math.Min(3, code.Length - start));
            }

            return code;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null; // Not used
        }
    }

    /// <summary>
    /// Formats an EventSubmitModel as its RefType and RefNumber joined by " - "; null or a value of
    /// any other type yields null.
    /// </summary>
    public class EventRefCodeNumberConverter : IValueConverter
    {
        public static EventRefCodeNumberConverter Instance = new EventRefCodeNumberConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var scan = value as Models.EventModel.EventSubmitModel;
            if (scan == null)
            {
                return null;
            }
            return $"{scan.RefType} - {scan.RefNumber}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Produces the same "RefType - RefNumber" text as EventRefCodeNumberConverter, under another
    /// name.
    /// </summary>
    public class EventSubmitModelConverter : IValueConverter
    {
        public static EventSubmitModelConverter Instance = new EventSubmitModelConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var scan = value as Models.EventModel.EventSubmitModel;
            if (scan == null)
            {
                return null;
            }
            return $"{scan.RefType} - {scan.RefNumber}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Turns a StateColorEnum into a colour resource, or into Transparent when there is nothing to
    /// show.
    /// </summary>
    public class StateColorToColorConverter : IValueConverter
    {
        static StateColorToColorConverter _instance;
        public static StateColorToColorConverter Instance = _instance ?? (_instance = new StateColorToColorConverter());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var scolor = value as ViewModels.StateColorEnum?;
            // Null, a value that is not a StateColorEnum, and the enum value whose integer is 0
            // all give Color.Transparent before the switch is reached.
            if (!scolor.HasValue || (int)scolor.Value == 0)
            {
                return Color.Transparent;
            }
            switch (scolor.Value)
            {
                case ViewModels.StateColorEnum.Filled:
                    return App.Current.Resources["BaseTextColor"];
                case ViewModels.StateColorEnum.Ok:
                    return App.Current.Resources["OkColor"];
                case ViewModels.StateColorEnum.Warning:
                    return App.Current.Resources["WarningColor"];
                case ViewModels.StateColorEnum.Error:
                    return App.Current.Resources["ErrorColor"];

            }

            // Any non-zero value outside the four named cases falls back to the FacebookColor
            // resource.
            return App.Current.Resources["FacebookColor"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // not used
            return null;
        }
    }
    /// <summary>
    /// Picks a validation entry style resource for a MandatoryFieldsStatus, or returns null.
    /// </summary>
    public class MandatoryStatusToStyleConverter : IValueConverter
    {
        static MandatoryStatusToStyleConverter _instance;
        public static MandatoryStatusToStyleConverter Instance = _instance ?? (_instance = new MandatoryStatusToStyleConverter());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var mandatoryStatus = value as Models.EventModel.MandatoryFieldsStatus?;
            if (!mandatoryStatus.HasValue)
            {
                return null;
            }
            // The switch compares whole values, not individual flags, so a status equal to none of
            // the three cases, such as another flag combination, returns null.
            switch (mandatoryStatus.Value)
            {
                case Models.EventModel.MandatoryFieldsStatus.MissingSoftMandatory:
                    return App.Current.Resources["ValidationEntryWarningStyle"];
                case Models.EventModel.MandatoryFieldsStatus.MissingHardMandatory:
                case Models.EventModel.MandatoryFieldsStatus.MissingAnySoftAndHardMandatories:
                    return App.Current.Resources["ValidationEntryErrorStyle"];
                    
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // not used
            return null;
        }
    }

    /// <summary>
    /// Maps the HandlingCode values View and Secure to display chars and back; any other code gives
    /// an empty string.
    /// </summary>
    public class HandlingTypetoIconConverter : IValueConverter
    {
        static HandlingTypetoIconConverter _instance;
        public static HandlingTypetoIconConverter Instance = _instance ?? (_instance = new HandlingTypetoIconConverter());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var handlingType = value as Models.EventModel.HandlingCode?;
            if (!handlingType.HasValue)
                return "";

            if(handlingType.HasValue){
                switch(handlingType.GetValueOrDefault()){
                    case Models.EventModel.HandlingCode.View:
                        return '\uF06E';
                    case Models.EventModel.HandlingCode.Secure:
                        return '\uF132';
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-char value gives null, while a char without a case falls through to
            // HandlingCode.None.
            var barCodeType = value as char?;
            if (!barCodeType.HasValue)
                return null;

            if (barCodeType.HasValue)
            {
                switch (barCodeType.GetValueOrDefault())
                {
                    case '\uF06E':
                        return Models.EventModel.HandlingCode.View;
                    case '\uF132':
                        return Models.EventModel.HandlingCode.Secure;
                }
            }
            return Models.EventModel.HandlingCode.None;
        }
    }

    /// <summary>
    /// Shows the number of processed pieces against the expected total, in the form
    /// "entered/total".
    /// </summary>
    public class EventPieceCountConverter : IValueConverter
    {
        static EventPieceCountConverter _instance;
        public static EventPieceCountConverter Instance = _instance ?? (_instance = new EventPieceCountConverter());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var eventSubmit = value as Models.EventModel.EventSubmitModel;
            if (eventSubmit == null)
            {
                return null;
            }
            var entered = eventSubmit.PiecesProcessed;
            // Taking the larger number keeps the total from being shown below the processed count,
            // and a missing ValidationModel counts as 0 expected pieces.
            int total = Math.Max(eventSubmit.ValidationModel?.TotalPieces ?? 0, eventSubmit.PiecesProcessed);

            // Example: 5 processed of 12 gives "5/12". 120 processed with no ValidationModel gives
            // a total of 120 and, because a number exceeds 99, "120 / 120" with spaces around the
            // slash.
            bool ToBig = (entered > 99 || total > 99 ) ? true : false;

            return $"{entered}{(ToBig ?" / " : "/")}{total}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns a rotation of 180 for right-to-left flow direction and 0 for anything else, null
    /// included, as a boxed int.
    /// </summary>
    public class ArabicRotationConverter : IValueConverter
    {
        static ArabicRotationConverter _instance;
        public static ArabicRotationConverter Instance = _instance ?? (_instance = new ArabicRotationConverter());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var flowDirection = value as FlowDirection?;
            return (flowDirection.HasValue && flowDirection.Value == FlowDirection.RightToLeft) ? 180 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
