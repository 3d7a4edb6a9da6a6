/*
 * Computes the display colors for one piece of an event: two attachment slots, weight, damage, and
 * a combined piece color. It reads the picture and weight mandatory-field rules for the event from
 * EventFieldsManager. Everything is computed once in the constructor and written to backing
 * fields, so no change notifications fire during construction.
 */
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using static TALDEVAN.Models.EventMandatoryFieldsMatrix;
using FieldType = TALDEVAN.Models.EventModel.EventPieceModel.FieldName;

namespace TALDEVAN.ViewModels.Capture
{
    public class EventPieceItemViewModel : BaseNotify
    {
        private EventSubmitModel _eventModel;
        private EventPieceModel _piece;

        public EventPieceModel Piece
        {
            get => _piece;
            // Plain setter with no change notification, unlike the color properties.
            set => _piece = value;
        }

        private int? _pieceNumber;

        public int? PieceNumber
        {
            get => _pieceNumber;
            set => SetPropertyChanged(ref _pieceNumber, value);
        }

        private HandlingCode _handling;

        public HandlingCode Handling
        {
            get => _handling;
            set => _handling = value;
        }

        private StateColorEnum _pieceStateColor;

        public StateColorEnum PieceStateColor
        {
            get => _pieceStateColor;
            set => SetPropertyChanged(ref _pieceStateColor, value);
        }
        
        private StateColorEnum _damageStateColor;

        public StateColorEnum DamageStateColor
        {
            get => _damageStateColor;
            set => SetPropertyChanged(ref _damageStateColor, value);
        }

        private StateColorEnum _firstAttachmentStateColor;

        public StateColorEnum FirstAttachmentStateColor
        {
            get => _firstAttachmentStateColor;
            set => SetPropertyChanged(ref _firstAttachmentStateColor, value);
        }

        private StateColorEnum _secondAttachmentStateColor;

        public StateColorEnum SecondAttachmentStateColor
        {
            get => _secondAttachmentStateColor;
            set => SetPropertyChanged(ref _secondAttachmentStateColor, value);
        }

        private StateColorEnum _weightStateColor;

        public StateColorEnum WeightStateColor
        {
            get => _weightStateColor;
            set => SetPropertyChanged(ref _weightStateColor, value);
        }

        private string _damageKey;

        public string DamageKey
        {
            get => _damageKey;
            set => SetPropertyChanged(ref _damageKey, value);
        }


        public EventPieceItemViewModel(EventSubmitModel eventItem, EventPieceModel piece, HandlingCode handling)
        {
            _eventModel = eventItem;
            Piece = piece;
            Handling = handling;

            _pieceNumber = Piece.PieceNumber;

            var pictureElt = EventFieldsManager.Instance.GetMandatoryFieldOrNull(_eventModel, FieldType.Picture);
            // Amount is the number of pictures requested; with no picture rule it is 0, so both
            // attachment slots are hidden unless attachments already exist.
            var amount = pictureElt?.Amount ?? 0;
            var hasMandatory = pictureElt?.MandatoryLevel == MandatoryLevel.HardMandatory;
            var defaultColor = hasMandatory ? StateColorEnum.Red : StateColorEnum.Yellow;
            // Example: amount 2, HardMandatory and one attachment gives a Green first slot and a
            // Red second slot; with a softer level the second slot would be Yellow.
            _firstAttachmentStateColor = Piece.AttachmentLst.Count > 0
                ? StateColorEnum.Green
                : amount > 0
                    ? defaultColor
                    : StateColorEnum.Hidden;
            _secondAttachmentStateColor = Piece.AttachmentLst.Count > 1
                ? StateColorEnum.Green
                : amount > 1
                    ? defaultColor
                    : StateColorEnum.Hidden;

            var weightElt = EventFieldsManager.Instance.GetMandatoryFieldOrNull(_eventModel, FieldType.Weight);
            var weightHasMandatory = weightElt?.MandatoryLevel == MandatoryLevel.HardMandatory;
            var weightDefaultColor = weightHasMandatory ? StateColorEnum.Red : StateColorEnum.Yellow;
            // Weight is shown whenever a weight rule exists at any level, and it turns Green once
            // a weight value is present.
            _weightStateColor = Piece.Weight.HasValue
                ? StateColorEnum.Green
                : weightElt != null
                    ? weightDefaultColor
                    : StateColorEnum.Hidden;
            // Damage turns Yellow when a damage key is set but no attachment backs it; otherwise
            // it is Green.
            _damageStateColor = !string.IsNullOrEmpty(Piece.DamageKey) && Piece.AttachmentLst.Count == 0
                ? StateColorEnum.Yellow
                : StateColorEnum.Green;
            // The three colors are combined with a bitwise OR, so the result depends on the enum's
            // numeric values; the damage color is not part of it.
            _pieceStateColor = FirstAttachmentStateColor | SecondAttachmentStateColor | WeightStateColor;

            _damageKey = Piece.DamageKey;
        }
    }
}
