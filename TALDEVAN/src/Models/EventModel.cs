/*
 * Defines the data shapes for recording shipment events on a device. A scanned code, either a
 * simple barcode or a QR, plus an optional validation result are turned into an EventSubmitModel.
 * That model resolves its primary, secondary and original references, may create its first piece,
 * and then collects pieces, attachment ids, position and device limits. Status enums and the
 * computed Is* properties sort an event into error, submitted, ready and processing groups, while
 * IsFilled methods say which mandatory fields count as present. Several types hook Json.NET's
 * OnError so a bad timestamp is replaced instead of failing the whole read; the remaining classes
 * are request and response shapes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace TALDEVAN.Models
{
    using TALDEVAN.Managers;
    using TALDEVAN.Tools;

    using static TALDEVAN.Models.EventModel.AttachmentModel;
    using static TALDEVAN.Models.EventModel.EventSubmitModel;

    /// <summary>
    /// Acts only as a container: every model, enum and interface for events is nested inside it, so
    /// outside code refers to them as EventModel.X.
    /// </summary>
    public class EventModel
    {
        public const string ValmeriaAll = "VALMERIA_ALL";
        public const string ValmeriaPod = "VALMERIA_POD";

        /// <summary>
        /// Bits are powers of two so several limits combine in one value, e.g. NoInternet |
        /// NoCamera is 9. EventSubmitModel.IsFilled tests NoCamera and NoGpsSignal to treat
        /// pictures, signature and position as satisfied.
        /// </summary>
        [Flags]
        public enum DeviceStatus
        {
            None = 0,
            NoInternet = 1,
            NoGpsHardware = 2,
            NoGpsSignal = 4,
            NoCamera = 8,
        }

        /// <summary>
        /// Values are implicit and run from 0 to 13, so Offline is 1 and ReadyForValidation is 2.
        /// They don't line up with PieceSubmitStatus, where ReadyForValidation is 1, so casting
        /// between the two enums by number shifts every state.
        /// </summary>
        public enum EventStatus
        {
            None = 0,
            Offline,
            ReadyForValidation,
            Validating,
            ValidationFailed,
            ContainerSelectionPending,
            ReadyForTransmit,
            Transmiting,
            TransmissionFailed,
            Transmited,
            ReadyForAttachmentsUpload,
            AttachmentsInUpload,
            AttachmentsUploadFailed,
            AttachmentsCompleted
        }

        /// <summary>
        /// Request shape naming one reference and the event codes to look up for it.
        /// </summary>
        public class EventCheckPayloadModel
        {
            public string RefType { get; set; }
            public string RefNumber { get; set; }
            public List<string> Codes2Check { get; set; }
        }

        /// <summary>
        /// Answer shape for such a check: validity of the reference, whether the service was
        /// reachable, and one EventCheckList row per code with its time, whether it may still be
        /// added and its sort position.
        /// </summary>
        public class EventCheckModel
        {
            public string RefType { get; set; }
            public string RefNumber { get; set; }
            public bool ValidationServiceDown { get; set; }
            public bool ValidReference { get; set; }
            public string ErrorText { get; set; }
            public bool IsCompleted { get; set; }
            public List<EventCheckList> Events { get; set; }
            public class EventCheckList
            {
                public string EventCode { get; set; }
                public string EventName { get; set; }
                public DateTime? EventDateTime { get; set; }
                public bool AddAllowed { get; set; }
                public int Order { get; set; }
            }

        }

        /// <summary>
        /// Both lists start empty rather than null, so callers can add ids straight away.
        /// </summary>
        public class AttachmentLists
        {
            public List<Guid> EventAttachments { get; set; } = new List<Guid>();
            public List<Guid> PieceAttachments { get; set; } = new List<Guid>();
        }

        public class Position
        {
            /// <summary>
            /// Used by deserialization; Timestamp stays at DateTimeOffset's default until the JSON
            /// sets it.
            /// </summary>
            public Position()
            {
            }
            /// <summary>
            /// Stamps the fix with the local time of construction; Accuracy is left at 0.
            /// </summary>
            public Position(double latitude, double longitude)
            {
                Latitude = latitude;
                Longitude = longitude;
                Timestamp = DateTimeOffset.Now;
            }
            public DateTimeOffset Timestamp { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public double Accuracy { get; set; }

            /// <summary>
            /// Json.NET calls this for any member of a Position that fails to read. A bad Timestamp
            /// becomes the current time, other members keep whatever they held, and every failure
            /// is reported through AppCenterManager with Error severity. Setting Handled lets the
            /// rest of the object load instead of throwing.
            /// </summary>
            [OnError]
            internal void OnError(StreamingContext context, ErrorContext errorContext)
            {
                if (object.Equals(errorContext.Member, nameof(Timestamp)))
                {
                    Timestamp = DateTimeOffset.Now;
                }
                AppCenterManager.Report(new Exception($"{GetType()} deserialization failed for field {errorContext.Member} \nError:{errorContext.Error}\nPath:{errorContext.Path}"), AppCenterManager.Severity.Error);
                errorContext.Handled = true;
            }
        }

        /// <summary>
        /// The event being captured. It is built from a scan, gathers pieces and attachment ids,
        /// and its Status drives the grouping properties below; as an IAttachmentContainer it also
        /// holds event-level attachment ids.
        /// </summary>
        public class EventSubmitModel : BaseModel<EventSubmitModel>, IAttachmentContainer
        {
            /// <summary>
            /// Gets a fresh Guid per instance; a stored value read from JSON replaces it.
            /// </summary>
            public Guid EventsSubmitGroupId { get; set; } = Guid.NewGuid();
            /// <summary>
            /// Names accepted by IsFilled; any other string makes IsFilled throw.
            /// </summary>
            public class FieldName
            {
                public const string Driver = nameof(Driver);
                public const string SignedBy = nameof(SignedBy);
                public const string Signature = nameof(Signature);
                public const string GPS = nameof(GPS);
            }
            /// <summary>
            /// Each reference is taken from scanResult.References by Kind first and falls back to
            /// the scan's own fields, so scanResult and its References list must not be null, while
            /// validationModel may be. For a simple barcode with a piece number the first piece is
            /// created here; Pieces is already set by its field initializer when this body runs.
            /// </summary>
            public EventSubmitModel(IScanCodeResult scanResult, ShipmentValidationModel validationModel)
            {
                EventType = validationModel?.EventType;
                RefType = scanResult.References.FirstOrDefault(x => x.Kind == ReferenceKind.Primary)?.Type ?? scanResult.RefType;
                RefNumber = scanResult.References.FirstOrDefault(x => x.Kind == ReferenceKind.Primary)?.Number ?? scanResult.RefNumber;
                RefNumber2 = scanResult.References.FirstOrDefault(x => x.Kind == ReferenceKind.Secondary)?.Number ?? scanResult.RefNumber2;
                // Falls back to the RefType resolved just above, so this line must stay after that
                // assignment.
                RefTypeOriginal = scanResult.References.FirstOrDefault(x => x.Kind == ReferenceKind.Original)?.Type ?? RefType;  //in case if original not found, original = primary
                RefNumberOriginal = scanResult.References.FirstOrDefault(x => x.Kind == ReferenceKind.Original)?.Number ?? RefNumber;
                References = scanResult.References;
                ScanResult = scanResult;
                ValidationModel = validationModel;
                if (scanResult is ScanBarcodeQR qr)
                    DocFile = qr.DocFile;
                else if (scanResult is ScanBarcodeSimple simple && simple.PieceNumber != null)
                    TryAddPiece(simple);
                // Goes to the backing field; while PiecesEnabled is true the getter reports
                // Pieces.Count() instead. With TotalPieces 5 and pieces off the value read back is
                // 5; with no validation model it is 1.
                PiecesProcessed = validationModel?.TotalPieces ?? 1;
            }
            /// <summary>
            /// Parameterless form for deserialization and for callers that fill properties
            /// themselves.
            /// </summary>
            public EventSubmitModel()
            {
            }

            public Guid? PreviousId { get; set; }
            public List<ReferenceType> References { get; set; } = new List<ReferenceType>();

            public ShipmentValidationModel ValidationModel { get; set; }
            /// <summary>
            /// HBL
            /// </summary>
            public string RefType { get; set; }
            public string RefNumber { get; set; }
            public string RefTypeOriginal { get; set; }
            public string RefNumberOriginal { get; set; }
            public string RefNumber2 { get; set; }
            public string DocFile { get; set; }
            public string EventType { get; set; }
            public string DamageKey { get; set; }
            /// <summary>
            /// Defaults to the creation time; deserialization overwrites it.
            /// </summary>
            public DateTimeOffset EventDateTimeOffset { get; set; } = DateTimeOffset.Now;
            public string GroupSealReference { get; set; }

            public string SealReference { get; set; }
            public string EventRemark { get; set; }
            public string EventSignedBy { get; set; }
            public IScanCodeResult ScanResult { get; set; }
            public DateTimeOffset TimeStampOffset { get; set; } = DateTimeOffset.Now;          //events QR belonging to the same delivery request shiparre to get the same Timestamp
            public DateTimeOffset? SubmitTimeStampOffset { get; set; }                       //when event was submitted, captured at VM.SubmitAsync
            public DateTimeOffset? SyncTimeStampOffset { get; set; }
            /// <summary>
            /// The failed states are exactly ValidationFailed, TransmissionFailed and
            /// AttachmentsUploadFailed.
            /// </summary>
            public bool IsError => Status == EventStatus.ValidationFailed || Status == EventStatus.TransmissionFailed || Status == EventStatus.AttachmentsUploadFailed;
            public bool IsSubmitted => Status == EventStatus.Transmited || Status == EventStatus.AttachmentsCompleted;
            public bool IsReadyState => Status == EventStatus.ReadyForValidation || Status == EventStatus.ReadyForTransmit || Status == EventStatus.ReadyForAttachmentsUpload;
            /// <summary>
            /// Works by exclusion: besides error and submitted states, ContainerSelectionPending
            /// and None are left out, so Offline, the three Ready states, Validating, Transmiting
            /// and AttachmentsInUpload count as processing.
            /// </summary>
            public bool IsProcessing => !(IsError || IsSubmitted || Status == EventStatus.ContainerSelectionPending || Status == EventStatus.None);
            /// <summary>
            /// True from the moment attachment upload is queued until it completes; a failed upload
            /// still counts as a candidate.
            /// </summary>
            public bool IsAttachmentUploadCandidate => Status == EventStatus.ReadyForAttachmentsUpload || Status == EventStatus.AttachmentsInUpload || Status == EventStatus.AttachmentsUploadFailed;
            public bool IsCompleted { get; set; } = true;
            /// <summary>
            /// Holds Constants.Version at creation; a stored value replaces it on load.
            /// </summary>
            public string Version { get; set; } = Constants.Version;
            public EventStatus Status { get; set; }
            public DeviceStatus DeviceStatus { get; set; }
            public List<Guid> AttachmentLst { get; set; } = new List<Guid>();
            /// <summary>
            /// Read only while PiecesEnabled is false.
            /// </summary>
            private int _piecesProcessed = 1;
            public int PiecesProcessed
            {
                get
                {
                    // Example: PiecesEnabled with three entries in Pieces gives 3, whatever was
                    // assigned.
                    return PiecesEnabled ? Pieces.Count() : _piecesProcessed;
                }
                set { _piecesProcessed = value; }
            }

            public int PhotosCount { get; set; }
            /// <summary>
            /// Computed on each read and left out of JSON. Example: pieces holding 2 and 1
            /// attachment ids plus PhotosCount 3 give 6; piece ids are counted whatever their
            /// attachment type.
            /// </summary>
            [JsonIgnore]
            public int PhotosCountTotal => Pieces.Sum(x => x.AttachmentLst.Count()) + PhotosCount;
            public Position GeoPosition { get; set; }
            public string AttachmentsWatermarkText { get; set; }
            public bool PiecesEnabled { get; set; }
            /// <summary>
            /// Pieces is read and written through FixPiecesJsonConverter.
            /// </summary>
            [JsonConverter(typeof(FixPiecesJsonConverter))]
            public List<EventPieceModel> Pieces { get; set; } = new List<EventPieceModel>();
            public bool HasDriverPicture { get; set; }
            public bool HasSignature { get; set; }
            public MandatoryFieldsStatus MandatoriesStatus { get; set; }
            /// <summary>
            /// Single-bit test on value 2.
            /// </summary>
            public bool IsHardMandatoryMissing => MandatoriesStatus.HasFlag(MandatoryFieldsStatus.MissingHardMandatory);
            /// <summary>
            /// Masks with MissingSoftAndHardMandatories (3), so the damage-image bit alone doesn't
            /// count: a status of 4 gives false, 5 gives true.
            /// </summary>
            public bool IsReferenceInformationMissing => (MandatoriesStatus & MandatoryFieldsStatus.MissingSoftAndHardMandatories) != 0;
            /// <summary>
            /// Same mask applied to the pieces' combined status.
            /// </summary>
            public bool IsPieceInformationMissing => (PiecesMandatoryStatus & MandatoryFieldsStatus.MissingSoftAndHardMandatories) != 0;
            public MandatoryFieldsStatus PiecesMandatoryStatus { get; set; }
            public bool HasDamage
            {
                // A damage key on the event itself wins; otherwise any piece with a non-empty
                // DamageKey makes this true.
                get { return String.IsNullOrEmpty(DamageKey) ? Pieces.Any(p => !string.IsNullOrEmpty(p.DamageKey)) : true; }
            }


            /// <summary>
            /// Answers whether a mandatory field counts as present. A device without a camera
            /// satisfies both the driver picture and the signature, and a missing GPS signal
            /// satisfies GPS, while NoGpsHardware alone doesn't. Example: no signature attachment
            /// with DeviceStatus NoCamera gives true for Signature.
            /// </summary>
            public bool IsFilled(string fieldName)
            {
                switch (fieldName)
                {
                    case FieldName.Driver:
                        return this.HasDriverPicture || this.DeviceStatus.HasFlag(DeviceStatus.NoCamera);
                    case FieldName.SignedBy:
                        return !string.IsNullOrWhiteSpace(EventSignedBy);
                    case FieldName.Signature:
                        return this.HasSignature || this.DeviceStatus.HasFlag(DeviceStatus.NoCamera);
                    case FieldName.GPS:
                        return this.GeoPosition != null || this.DeviceStatus.HasFlag(DeviceStatus.NoGpsSignal);
                    default:
                        break;

                }
                // Reached for any name not listed in FieldName, null included.
                throw new NotSupportedException($"Property {fieldName} is not supported");
            }

            /// <summary>
            /// Same "type - number" text as the scan results produce.
            /// </summary>
            public override string ToString()
            {
                return RefType + " - " + RefNumber;
            }

            /// <summary>
            /// Looks up a piece by number and returns it if present, leaving Pieces unchanged;
            /// otherwise it creates one from the scan and appends it. Non-simple scans are looked
            /// up as piece 1, while a simple scan is looked up with its own PieceNumber, which may
            /// be null.
            /// </summary>
            public EventPieceModel TryAddPiece(IScanCodeResult barCode)
            {
                int? pieceNumber = 1;
                if (barCode is ScanBarcodeSimple r)
                {
                    pieceNumber = r.PieceNumber;
                }
                var found = Pieces.FirstOrDefault(p => p.PieceNumber == pieceNumber);
                if (found != null) return found;
                // The new piece records this event's Id as its EventSubmitModelId.
                var retval = new EventPieceModel(this, barCode);
                Pieces.Add(retval);
                return retval;
            }
            /// <summary>
            /// Same lookup by number, but a missing piece is created as a manual entry carrying
            /// this event's reference.
            /// </summary>
            public EventPieceModel TryAddPiece(int pieceNumber)
            {
                var found = Pieces.FirstOrDefault(p => p.PieceNumber == pieceNumber);
                if (found != null) return found;
                var retval = new EventPieceModel(this, pieceNumber);
                Pieces.Add(retval);
                return retval;
            }

            /// <summary>
            /// Recomputes only the flags whose bit is set in types and leaves the others untouched;
            /// the Piece bit has no effect here. Example: types Photo | Signature with three photos
            /// and no signature gives PhotosCount 3 and HasSignature false, while HasDriverPicture
            /// keeps its old value.
            /// </summary>
            public void UpdateAttachmentFlags(IList<AttachmentModel> attachments, AttachmentType types)
            {
                if (types.HasFlag(AttachmentType.Person))
                    this.HasDriverPicture = attachments.Any(a => a.Type == AttachmentType.Person);
                if (types.HasFlag(AttachmentType.Photo))
                    this.PhotosCount = attachments.Count(a => a.Type == AttachmentType.Photo);
                if (types.HasFlag(AttachmentType.Signature))
                    this.HasSignature = attachments.Any(a => a.Type == AttachmentType.Signature);
            }
            /// <summary>
            /// Searches the event's own list first, then each piece's list.
            /// </summary>
            public bool HasAttachment(Guid attachmentId)
            {
                return AttachmentLst.Contains(attachmentId) ||
                    Pieces.Any(p => p.AttachmentLst.Contains(attachmentId));
            }
            /// <summary>
            /// Starts from a copy of the event's list, so changing the result doesn't touch
            /// AttachmentLst, then appends each piece's ids in list order; an id present twice is
            /// returned twice.
            /// </summary>
            public List<Guid> GetAllAttachmentIds()
            {
                var retval = AttachmentLst.ToList();
                foreach (var item in Pieces)
                {
                    retval.AddRange(item.AttachmentLst);
                }
                return retval;
            }

            /// <summary>
            /// Runs when a member fails to deserialize. For SyncTimeStampOffset it substitutes the
            /// current time, or eight hours earlier when the event reads as submitted; a failure
            /// inside that patch is reported rather than thrown. Every error, patched or not, is
            /// then passed to the base handler.
            /// </summary>
            [OnError]
            protected void OnError(StreamingContext context, ErrorContext errorContext)
            {
                if (object.Equals(errorContext.Member, nameof(SyncTimeStampOffset)))
                {
                    try
                    {
                        SyncTimeStampOffset = DateTimeOffset.Now;
                        // Status is only known here if it was read before this member, so the
                        // errorContext's OriginalObject is checked as well.
                        if (IsSubmitted || ((errorContext.OriginalObject as EventSubmitModel)?.IsSubmitted == true))
                            SyncTimeStampOffset = DateTimeOffset.Now.AddHours(-8);
                    }
                    catch
                    {
                        AppCenterManager.Report(new Exception($"Deserialization patch failed for field {errorContext.Member} \nError:{errorContext.Error}\nPath:{errorContext.Path}"), AppCenterManager.Severity.Error);
                    }
                }
                base.OnError(context, errorContext);
            }
        }

        /// <summary>
        /// One attachment stored with its raw bytes and the ids of the events it belongs to.
        /// </summary>
        public class AttachmentModel : BaseModel<AttachmentModel>
        {
            /// <summary>
            /// Flag values so UpdateAttachmentFlags can be asked about several types at once.
            /// </summary>
            [Flags]
            public enum AttachmentType
            {
                None = 0,
                Signature = 1,
                Photo = 2,
                Person = 4,
                Piece = 8
            }
            public List<Guid> RelatedEvents { get; set; } = new List<Guid>();
            public AttachmentType Type { get; set; }
            public string Remark { get; set; }
            public DateTimeOffset TimeStampOffset { get; set; } = DateTimeOffset.Now;
            public DateTimeOffset? SyncTimeStampOffset { get; set; } //Time Stamp del envio al servidor
            /// <summary>
            /// Any stored sync time, even one patched in by OnError, counts as submitted.
            /// </summary>
            public bool IsSubmitted { get { return SyncTimeStampOffset.HasValue; } }
            /// <summary>
            /// Set by any non-empty UploadError.
            /// </summary>
            public bool IsError => !string.IsNullOrEmpty(UploadError);
            public string UploadError { get; set; }

            public byte[] BytesArray { get; set; }

            /// <summary>
            /// A SyncTimeStampOffset that fails to read becomes the current time, which makes
            /// IsSubmitted true; all errors then go to the base handler.
            /// </summary>
            [OnError]
            protected void OnError(StreamingContext context, ErrorContext errorContext)
            {
                if (object.Equals(errorContext.Member, nameof(SyncTimeStampOffset)))
                {
                    SyncTimeStampOffset = DateTimeOffset.Now;
                }
                base.OnError(context, errorContext);
            }
        }

        /// <summary>
        /// One piece of an event, linked back by EventSubmitModelId and holding its own attachment
        /// ids, weight, damage and submit state.
        /// </summary>
        public class EventPieceModel : BaseModel<EventPieceModel>, IAttachmentContainer
        {
            public Guid EventSubmitModelId { get; set; }
            public Guid? PreviousId { get; set; }
            public class FieldName
            {
                public const string Weight = nameof(Weight);
                public const string Picture = nameof(Picture);
            }
            /// <summary>
            /// Both constructors leave a value here, defaulting to 1; null only arrives by direct
            /// assignment or deserialization.
            /// </summary>
            public int? PieceNumber { get; set; }
            public IScanCodeResult ScanResult { get; set; }
            public string SealReference { get; set; }
            public string AttachmentsWatermarkText { get; set; }
            public List<Guid> AttachmentLst { get; set; } = new List<Guid>();
            public DateTimeOffset TimeStampOffset { get; set; } = DateTimeOffset.Now;
            public DateTimeOffset? SyncTimeStampOffset { get; set; } //Time Stamp del ultimo envio al servidor
            public string Error { get; set; } //Ultimo error de envio al servidor
            public bool IsSubmitted { get { return SyncTimeStampOffset.HasValue; } }
            public bool IsError { get { return !String.IsNullOrEmpty(Error); } }
            public double? Weight { get; set; }
            /// <summary>
            /// Copied from the static WeightUnit_Static when the piece is created, so changing that
            /// field affects only later pieces.
            /// </summary>
            public string WeightUnit { get; set; } = WeightUnit_Static;
            public List<string> CustomReferences { get; set; } = new List<string>();
            public string DamageKey { get; set; }
            public PieceSubmitStatus SubmitStatus { get; set; }
            public MandatoryFieldsStatus MandatoriesStatus { get; set; }


            public EventPieceModel()
            {
            }
            /// <summary>
            /// Takes the piece number from a simple barcode; any other scan, or a simple one
            /// without a number, becomes piece 1. eventSubmitModel must not be null, since its Id
            /// is read.
            /// </summary>
            public EventPieceModel(EventSubmitModel eventSubmitModel, IScanCodeResult bar)
            {
                this.EventSubmitModelId = eventSubmitModel.Id;
                ScanResult = bar;
                if (bar is ScanBarcodeSimple simple)
                    this.PieceNumber = simple.PieceNumber;
                if (PieceNumber == null)
                    PieceNumber = 1;
            }

            /// <summary>
            /// Builds a manual scan result carrying the event's reference, with an Original entry
            /// in References, so the piece still has a reference and IsManualPieceNumber reports
            /// true for it.
            /// </summary>
            public EventPieceModel(EventSubmitModel eventSubmitModel, int pieceNumber)
            {
                if (eventSubmitModel == null)
                    throw new NotSupportedException("Event Submit Model cannot be null");
                this.EventSubmitModelId = eventSubmitModel.Id;
                ScanResult = new ScanBarcodeSimple() { BarCodeType = BarCodeType.Manual, RefType = eventSubmitModel.RefType, RefNumber = eventSubmitModel.RefNumber };
                ScanResult.References.Add(new ReferenceType()
                {
                    Kind = ReferenceKind.Original,
                    Type = eventSubmitModel.RefType,
                    Number = eventSubmitModel.RefNumber
                });
                PieceNumber = pieceNumber;
            }
            /// <summary>
            /// Weight counts once any value is set, zero included. Picture needs at least
            /// field.Amount attachment ids on this piece, or an event whose device lacks a camera:
            /// with Amount 2 and one id the result is false unless evt has NoCamera. Unknown field
            /// names throw.
            /// </summary>
            public bool IsFilled(EventMandatoryFieldsMatrix.MandatoryField field, EventSubmitModel evt)
            {
                switch (field.FieldName)
                {
                    case FieldName.Weight:
                        return Weight.HasValue;
                    case FieldName.Picture:
                        return this.AttachmentLst.Count >= field.Amount || evt.DeviceStatus.HasFlag(DeviceStatus.NoCamera);

                    default:
                        break;

                }
                throw new NotSupportedException($"Property {field.FieldName} is not supported");
            }
            /// <summary>
            /// Mutable and shared by all pieces.
            /// </summary>
            public static string WeightUnit_Static = "KGS";
            /// <summary>
            /// True when ScanResult is not a simple barcode, was entered manually, or has no piece
            /// number.
            /// </summary>
            public bool IsManualPieceNumber()
            {
                var tmp = ScanResult as ScanBarcodeSimple;
                return tmp?.BarCodeType == BarCodeType.Manual || tmp == null || tmp.PieceNumber == null;
            }

            public override string ToString()
            {
                return $"Piece n°{PieceNumber}";
            }

            /// <summary>
            /// Same patch as AttachmentModel: a failed SyncTimeStampOffset becomes now, so the
            /// piece reads as submitted.
            /// </summary>
            [OnError]
            protected void OnError(StreamingContext context, ErrorContext errorContext)
            {
                if (object.Equals(errorContext.Member, nameof(SyncTimeStampOffset)))
                {
                    SyncTimeStampOffset = DateTimeOffset.Now;
                }
                base.OnError(context, errorContext);
            }
        }

        /// <summary>
        /// Bits combine, and the two composite members are masks: MissingSoftAndHardMandatories is
        /// 3 and MissingAnySoftAndHardMandatories is 7, the latter also covering the damage-image
        /// bit.
        /// </summary>
        [Flags]
        public enum MandatoryFieldsStatus
        {
            MandatoryOk = 0, //Mandatory Ok
            MissingSoftMandatory = 1, //Missing one or more Soft Mandatory 
            MissingHardMandatory = 2, //Missing one or more Hard Mandatory
            MissingDamageImageSoftMandatory = 4, //Missing one or more Soft Mandatory due to damageImage
            MissingSoftAndHardMandatories = MissingSoftMandatory + MissingHardMandatory,
            MissingAnySoftAndHardMandatories = MissingSoftMandatory + MissingHardMandatory + MissingDamageImageSoftMandatory,
        }
        /// <summary>
        /// Explicit numbers 0 to 11 with no Offline state, so the names match EventStatus but the
        /// values differ.
        /// </summary>
        public enum PieceSubmitStatus
        {
            None = 0,
            ReadyForValidation,
            Validating = 2,
            ValidationFailed = 3,
            ReadyForTransmit = 4,
            Transmiting = 5,
            TransmissionFailed = 6,
            Transmited = 7,
            ReadyForAttachmentsUpload = 8,
            AttachmentsInUpload = 9,
            AttachmentsUploadFailed = 10,
            AttachmentsCompleted = 11
        }

        /// <summary>
        /// Separate from the string WeightUnit property on EventPieceModel, which defaults to
        /// WeightUnit_Static.
        /// </summary>
        public enum WeightUnit
        {
            Kg,
            Lbs
        }

        /// <summary>
        /// Named list types that add nothing to List&lt;T&gt;.
        /// </summary>
        public class ListEventTypesModel : List<EventTypeModel>
        {
        }

        /// <summary>
        /// Extends the key/value pair with the reference codes it applies to and its place.
        /// </summary>
        public class EventTypeModel : GenericModel.KeyValue
        {
            public bool IsEstimate { get; set; }
            public List<string> ReferenceCodeList { get; set; } = new List<string>();
            public string EventPlace { get; set; }
        }

        public class ListReferenceTypesModel : List<ReferenceTypeModel>
        {
        }

        public class ReferenceTypeModel : GenericModel.KeyValue
        {
        }

        public class ListDamagesModel : List<DamageModel>
        {
        }

        public class DamageModel : GenericModel.KeyValue
        {
        }

        /// <summary>
        /// A node in a tree of process steps; each copied step points back to its Parent.
        /// </summary>
        public class EventProcessCode : GenericModel.KeyValue
        {
            /// <summary>
            /// CheckEvents key is a mode by passing the QR reading process during pickup process when security requires a 
            /// supervisor pass ID to be read and validated 
            /// </summary>
            public const string CheckEventsKey = "Event_Proc_Check";
            /// <summary>
            /// Settable only inside this class, so only the constructor below assigns it.
            /// </summary>
            public EventModel.EventProcessCode Parent { get; private set; }
            public List<EventModel.EventProcessCode> Steps { get; private set; }
            /// <summary>
            /// Determines if after the step is selected, ContainerSelectionUI is required
            /// </summary>
            public bool ContainerSelectionRequired { get; set; }
            public EventProcessCode()
            {
                Steps = new List<EventProcessCode>();
            }
            /// <summary>
            /// Copies the given children recursively through this same constructor, so the new tree
            /// shares no nodes with the input and each copied step has Parent set to its new owner.
            /// Only Key, Value and Steps are carried into the copies; null children leave Steps
            /// empty.
            /// </summary>
            public EventProcessCode(string key, string value, List<EventModel.EventProcessCode> children) : this()
            {
                this.Key = key;
                this.Value = value;
                if (children == null) return;
                foreach (var child in children)
                {
                    var c = new EventModel.EventProcessCode(child.Key, child.Value, child.Steps);
                    c.Parent = this;
                    Steps.Add(c);
                }
            }
        }

        /// <summary>
        /// Lets event and piece models be handled alike where only their attachment id lists
        /// matter.
        /// </summary>
        public interface IAttachmentContainer : IBaseModel
        {
            List<Guid> AttachmentLst { get; set; }
        }

        /// <summary>
        /// Common shape of scan results; EventSubmitModel reads References by Kind and falls back
        /// to RefType, RefNumber and RefNumber2.
        /// </summary>
        public interface IScanCodeResult
        {
            BarCodeType BarCodeType { get; set; }
            string RefNumber { get; set; }
            string RefNumber2 { get; set; }
            string RefType { get; set; }
            List<ReferenceType> References { get; set; }
            string ToString();
        }


        /// <summary>
        /// A single barcode; unlike the QR form it can carry a PieceNumber, which EventSubmitModel
        /// and EventPieceModel read.
        /// </summary>
        public class ScanBarcodeSimple : IScanCodeResult
        {
            public new BarCodeType BarCodeType { get; set; }
            public string RefType { get; set; } = "HBN";
            public string RefNumber { get; set; }

            public string RefNumber2 { get; set; } = "";
            public string RefTypeOriginal { get; set; }
            public string RefNumberOriginal { get; set; }
            public int? PieceNumber { get; set; }

            public List<ReferenceType> References { get; set; } = new List<ReferenceType>();
            public override string ToString()
            {
                return RefType + " - " + RefNumber;
            }
        }
        /// <summary>
        /// A QR scan; EventSubmitModel copies DocFile from it.
        /// </summary>
        public class ScanBarcodeQR : IScanCodeResult
        {
            public new BarCodeType BarCodeType { get; set; } = BarCodeType.QR;
            public string DocType { get; set; }
            public string DocFile { get; set; }
            public DateTime DocTS { get; set; }
            public string RefType { get; set; }
            public string RefNumber { get; set; }
            public string RefNumber2 { get; set; }
            public string RefTypeOriginal { get; set; }
            public string RefNumberOriginal { get; set; }
            public string EventPlace { get; set; }
            public List<ReferenceType> References { get; set; } = new List<ReferenceType>();
            public Address Adress { get; set; }
            public class Address
            {
                public string Street { get; set; }
                public string ZIP { get; set; }
                public string City { get; set; }
                public string Country { get; set; }
            }
            public override string ToString()
            {
                return RefType + " - " + RefNumber;
            }
        }
        /// <summary>
        /// Adds Mot to the fields of docCodeQRv10.
        /// </summary>
        public class docCodeQRv11 : docCodeQRv10
        {
            public string Mot { get; set; }
        }
        /// <summary>
        /// Short member names as they appear in the QR document; BP holds any number of addresses,
        /// each with its own Typ.
        /// </summary>
        public class docCodeQRv10
        {
            public string DocTyp { get; set; }
            public string DocFile { get; set; }
            public DateTime DocTS { get; set; }
            public string RefTyp { get; set; }
            public string Ref1 { get; set; }
            public string Ref2 { get; set; }
            public Address[] BP { get; set; }

            public class Address
            {
                public string Typ { get; set; }
                public string Name { get; set; }
                public string St { get; set; }
                public string ZIP { get; set; }
                public string City { get; set; }
                public string Cntry { get; set; }
            }
        }

        /// <summary>
        /// Query shape for looking up events of one type on a reference.
        /// </summary>
        public class EventQueryPayloadModel
        {
            /// <summary>
            /// HBL
            /// </summary>
            public string RefType { get; set; }
            public string RefNumber { get; set; }
            public List<ReferenceType> References { get; set; } = new List<ReferenceType>();
            public string EventType { get; set; }
        }

        /// <summary>
        /// Server answer about whether events may be captured for a reference.
        /// </summary>
        public class ShipmentValidationModel
        {
            public bool ValidReference { get; set; }
            public bool EventCaptureAllowed { get; set; }
            public string Reason { get; set; }
            [Obsolete]
            public string Reference2 { get; set; }
            public string EventPlace { get; set; }
            public HandlingCode Handling { get; set; }
            public int? TotalPieces { get; set; }
            [Obsolete]
            public string[] ContainerNumbers { get; set; }
            /// <summary>
            /// False when ContainerSelection is null; otherwise true if there is at least one
            /// container or manual entry is allowed.
            /// </summary>
            public bool IsContainerSelectionEnabled => ContainerSelection != null ? ContainerSelection.Containers.Count > 0 || ContainerSelection.IsManualAllowed : false;
            public ContainerSelection ContainerSelection { get; set; }
            public List<EventProcessCode> ProcessCodesList { get; set; } = new List<EventProcessCode>();

            public string EventType { get; set; }
            public bool ValidationServiceDown { get; set; }
            /// <summary>
            /// ServerException is not serialized, so after a JSON round trip this is false.
            /// </summary>
            public bool IsServerUnavailable => ServerException != null;
            [JsonIgnore]
            public Exception ServerException { get; set; }

            /// <summary>
            /// Returns the number as text, or the localized unknown-pieces resource when
            /// TotalPieces is null.
            /// </summary>
            public string GetPiecesCount()
            {
                return TotalPieces?.ToString() ?? TALDEVAN.i18n.ESPResource.pieceNumberUnknown;
            }
        }

        /// <summary>
        /// Options for choosing containers under a file reference.
        /// </summary>
        public class ContainerSelection
        {
            public ReferenceType FileReference { get; set; }
            public List<ReferenceType> Containers { get; set; } = new List<ReferenceType>();
            [Obsolete]
            public List<string> ContainerNumbers { get; set; }
            public bool IsManualAllowed { get; set; }
            public bool IsMasterVisible { get; set; }
            public bool ForceContainerSelection { get; set; }
            public bool AllowMultiContainerSelection { get; set; }
            public bool MaintainPrimaryReferenceWhenSelected { get; set; }
        }

        public enum HandlingCode
        {
            None = 0,
            View = 1,
            Secure = 2,
        }
        /// <summary>
        /// Shipment details with typed local dates and PascalCase names.
        /// </summary>
        public class ShipmentDetailModel
        {
            public class EventStatus
            {
                public string StatusName { get; set; }
                public DateTime StatusLocalDate { get; set; }
                public string StatusGmtDate { get; set; }
                public string Location { get; set; }
                public string FlightNumber { get; set; }
            }
            public IList<EventStatus> Statusses { get; set; }
            public int ShipmentId { get; set; }
            public string ShipmentType { get; set; }
            public string Housebill { get; set; }
            public string HousebillOriginal { get; set; }
            public string OriginCode { get; set; }
            public string OriginCity { get; set; }
            public string OriginCountry { get; set; }
            public string DestinationCode { get; set; }
            public string DestinationCity { get; set; }
            public string DestinationCountry { get; set; }
            public int TotalPieces { get; set; }
            public double TotalWeight { get; set; }
            public double TotalVolume { get; set; }
            public string LatestStatCode { get; set; }
            public string LatestStatDate { get; set; }


            private bool IsValidShipment { get;  set; }
            
            private string ErrorMessage { get; set; }
        }

        /// <summary>
        /// A shipment as the platform's IInteractive lookup returns it.
        /// </summary>
        public class InteractiveModel
        {
            /// <summary>
            /// Dates stay as strings here, unlike ShipmentDetailModel.EventStatus.
            /// </summary>
            public class Status
            {
                public string statusName { get; set; }
                public string statusLocalDate { get; set; }
                public string statusGmtDate { get; set; }
                public string location { get; set; }
                public string flightNumber { get; set; }
            }
            public bool valid { get; set; }
            public IList<Status> statusses { get; set; }
            public int shipmentId { get; set; }
            public string shipmentType { get; set; }
            public string housebill { get; set; }
            public string housebillOriginal { get; set; }
            public string originCode { get; set; }
            public string originCity { get; set; }
            public string originCountry { get; set; }
            public string destinationCode { get; set; }
            public string destinationCity { get; set; }
            public string destinationCountry { get; set; }
            public int totalPieces { get; set; }
            public double totalWeight { get; set; }
            public double totalVolume { get; set; }
            public string latestStatCode { get; set; }
            public string latestStatDate { get; set; }
        }

    }
}
