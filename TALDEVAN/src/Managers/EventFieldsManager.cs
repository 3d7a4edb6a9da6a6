/*
 * Decides whether a submitted event and its pieces have all their required fields filled. It uses
 * a mandatory-fields matrix fetched from EventListService, plus a few rules driven by the user's
 * claims. Start subscribes to the "EventListsLoaded" message and also loads once right away, so
 * the matrix is replaced on every reload. Start must run and the load must finish before any
 * method that reads the matrix. CheckAllMandatories walks the string fields of the FieldName
 * classes and calls the CheckMandatory overloads for each name. It ORs every result into flag
 * statuses on the event and on each piece.
 */
using TALDEVAN.Framework;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using static TALDEVAN.Models.EventMandatoryFieldsMatrix;

namespace TALDEVAN.Managers
{
    public class EventFieldsManager : SingletonBase<EventFieldsManager>, ISingletonManageable
    {
        /// <summary>
        /// Replaced as a whole on each load; null until the first load completes.
        /// </summary>
        private EventMandatoryFieldsMatrix _mandatoryFieldsMatrix;
        /// <summary>
        /// Looked up on every access rather than cached in this class.
        /// </summary>
        private ClaimListModel _claims => AuthenticationService.Instance.Claims;

        public void Start()
        {
            MessagingCenter.Subscribe<EventListService>(this, "EventListsLoaded", OnEventListsLoaded);
            // Loads immediately as well, so the matrix does not wait for the next
            // "EventListsLoaded" message.
            OnEventListsLoaded();
        }

        /// <summary>
        /// Being async void, this load cannot be awaited by Start or by the message handler that
        /// calls it.
        /// </summary>
        private async void OnEventListsLoaded(object obj = null)
        {
            _mandatoryFieldsMatrix = await EventListService.Instance.GetEventMandatoryFields();
        }

        public List<MandatoryField> GetAllMandatoryFields(EventSubmitModel evtModel, Level? level = null)
        {
            // Throws NotSupportedException when the event lacks a reference type, an event type or
            // a validation model.
            if (evtModel == null || string.IsNullOrEmpty(evtModel.RefType) || string.IsNullOrEmpty(evtModel.EventType) || evtModel.ValidationModel == null)
                throw new NotSupportedException();

            return _mandatoryFieldsMatrix.GetMandatoryFieldsFor(evtModel, level);
        }

        public MandatoryFieldsStatus CheckAllMandatories(EventSubmitModel evtModel)
        {
            // Reflection over the nested FieldName classes yields the names to check; only
            // string-typed fields are used, and each field's own Name, not its value, is passed
            // on.
            var fields = typeof(EventSubmitModel.FieldName).GetRuntimeFields();
            var piecesFields = typeof(EventPieceModel.FieldName).GetRuntimeFields().ToList();
            // Both statuses start at MandatoryOk and only gain flags through |=, so one missing
            // field is enough to mark the whole event.
            evtModel.MandatoriesStatus = MandatoryFieldsStatus.MandatoryOk;
            evtModel.PiecesMandatoryStatus = MandatoryFieldsStatus.MandatoryOk;

            // Mandatory views are not in the list of mandatory fields. They are added manually from here.
            if (!string.IsNullOrEmpty(evtModel.DamageKey) && evtModel.PhotosCount == 0)
                evtModel.MandatoriesStatus |= MandatoryFieldsStatus.MissingDamageImageSoftMandatory;

            foreach (FieldInfo field in fields)
            {
                if (field.FieldType == typeof(string))
                    evtModel.MandatoriesStatus |= CheckMandatory(evtModel, field.Name);
            }


            // Pieces
            foreach (var piece in evtModel.Pieces)
            {
                piece.MandatoriesStatus = MandatoryFieldsStatus.MandatoryOk;
                // Mandatory views are not in the list of mandatory fields. They are added manually from here.
                if (!string.IsNullOrEmpty(piece.DamageKey) && piece.AttachmentLst.Count == 0)
                    piece.MandatoriesStatus |= MandatoryFieldsStatus.MissingDamageImageSoftMandatory;

                foreach (FieldInfo field in piecesFields)
                {
                    if (field.FieldType == typeof(string))
                        piece.MandatoriesStatus |= CheckMandatory(evtModel, piece, field.Name);
                }

                // Piece statuses are merged; for example, one piece missing a soft field and
                // another missing a hard one leave both flags set here.
                evtModel.PiecesMandatoryStatus |= piece.MandatoriesStatus;
            }

            // Only the event-level status is returned; piece results stay in PiecesMandatoryStatus
            // and on each piece.
            return evtModel.MandatoriesStatus;
        }

        public MandatoryField GetMandatoryFieldOrNull(EventSubmitModel evtModel, string mandatoryFieldName)
        {
            // An event without a validation model gets no mandatory fields from the matrix.
            if (evtModel?.ValidationModel == null)
                return null;

            // SingleOrDefault throws if the matrix lists the same field name twice for this event.
            return _mandatoryFieldsMatrix.GetMandatoryFieldsFor(evtModel)
                                               .SingleOrDefault(f => f.FieldName == mandatoryFieldName);
        }

        /// <summary>
        /// Wraps the single event in a list so both overloads apply the same rules.
        /// </summary>
        public MandatoryFieldsStatus CheckMandatory(EventSubmitModel evtModel, string fieldName)
            => CheckMandatory(new List<EventSubmitModel>() { evtModel }, fieldName);

        /// <summary>
        /// Returns at the first event missing a required field. A field is required when the matrix
        /// lists it or a claim forces it. For example, an empty GPS field that the matrix does not
        /// list but App_GUI_GPS_Force forces yields MissingHardMandatory.
        /// </summary>
        public MandatoryFieldsStatus CheckMandatory(List<EventSubmitModel> evtModels, string fieldName)
        {
            foreach (var evtModel in evtModels)
            {
                var mandatoryField = GetMandatoryFieldOrNull(evtModel, fieldName);

                if (mandatoryField == null && !IsClaimMandatory(evtModel, fieldName))
                    continue;

                if (!evtModel.IsFilled(fieldName))
                {
                    // Claim-forced fields have no matrix level and are always treated as hard.
                    if (mandatoryField == null)
                        return MandatoryFieldsStatus.MissingHardMandatory;

                    return mandatoryField.MandatoryLevel == MandatoryLevel.HardMandatory
                            ? MandatoryFieldsStatus.MissingHardMandatory
                            : MandatoryFieldsStatus.MissingSoftMandatory;
                }

            }

            return MandatoryFieldsStatus.MandatoryOk;
        }


        public MandatoryFieldsStatus CheckMandatory(EventSubmitModel evtModel, EventPieceModel pieceModel, string fieldName)
        {
            // In order to CheckMandatory the model must have been filled to standardize the format (ex: phone number must be converted in E164 format)
            var mandatoryField = GetMandatoryFieldOrNull(evtModel, fieldName);
            // Pieces follow the matrix only: claim rules are not applied, and unlisted fields
            // count as OK.
            if (mandatoryField == null || pieceModel.IsFilled(mandatoryField, evtModel))
                return MandatoryFieldsStatus.MandatoryOk;


            return mandatoryField.MandatoryLevel == MandatoryLevel.HardMandatory
                        ? MandatoryFieldsStatus.MissingHardMandatory
                        : MandatoryFieldsStatus.MissingSoftMandatory;
        }

        /// <summary>
        /// Returns false on missing input or claims; only the Signature, SignedBy and GPS names can
        /// be claim-mandatory.
        /// </summary>
        private bool IsClaimMandatory(EventSubmitModel evtModel, string fieldName)
        {
            if (evtModel == null || string.IsNullOrEmpty(fieldName) || _claims == null)
                return false;

            switch (fieldName)
            {
                case "Signature":
                    // Signature is forced only when signing on glass is not disabled, forcing is
                    // on, and a signatureEvent claim names this event's type; otherwise it falls
                    // through to false.
                    if (!_claims.HasClaim("App_GUI_SignatureOnGlass_Disable") && _claims.HasClaim("App_GUI_Signature_Force"))
                        return _claims.Any(x => x.ClaimValue == evtModel.EventType && x.ClaimType == "signatureEvent");
                    break;
                case "SignedBy":
                    // SignedBy needs only a signatureEvent claim for this event type, regardless
                    // of the two GUI claims.
                    return _claims.Any(x => x.ClaimValue == evtModel.EventType && x.ClaimType == "signatureEvent");
                case "GPS":
                    return _claims.HasClaim("App_GUI_GPS_Force");
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// True when any event that has a validation model lists the field in the matrix; claim
        /// rules are ignored, and events without a validation model are skipped.
        /// </summary>
        public bool IsMandatoryField(List<EventSubmitModel> events, string fieldName)
        {
            foreach (var evtModel in events)
            {
                if (evtModel.ValidationModel != null)
                {
                    var mandatoryField = _mandatoryFieldsMatrix.GetMandatoryFieldsFor(evtModel)
                                                                     .Any(m => m.FieldName == fieldName);
                    if (mandatoryField)
                        return true;
                }
            }

            return false;
        }
    }
}
