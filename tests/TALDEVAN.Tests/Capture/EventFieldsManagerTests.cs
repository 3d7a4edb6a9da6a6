/*
 * Stores a mandatory-fields matrix, lets EventFieldsManager load it, and checks how an event's
 * missing fields turn into status flags as they are filled in. The one matrix row applies only to
 * events with Secure handling, reference type HBN and event type DLV.
 */
using System;
using System.Threading.Tasks;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using TALDEVAN.Services;
using Xunit;
using static TALDEVAN.Models.EventMandatoryFieldsMatrix;
using static TALDEVAN.Models.EventModel;

namespace TALDEVAN.Tests.Capture
{
    public class EventFieldsManagerTests
    {
        [Fact]
        public async Task MandatoryFieldsFollowTheMatrixRowOfTheEvent()
        {
            var row = new MatrixRow(HandlingCode.Secure, "HBN", "DLV");
            row.MandatoryFields.Add(new MandatoryField("SignedBy") { MandatoryLevel = MandatoryLevel.HardMandatory });
            row.MandatoryFields.Add(new MandatoryField("GPS") { MandatoryLevel = MandatoryLevel.SoftMandatory });
            // This rule is checked on each piece rather than on the event, and further down it is
            // met by two attachments.
            row.MandatoryFields.Add(new MandatoryField("Picture", 2) { FieldLevel = Level.Piece, MandatoryLevel = MandatoryLevel.SoftMandatory });
            await LocalStoreService.Instance.PutRecord("EventMandatoryFields", new EventMandatoryFieldsMatrix { row });
            var manager = EventFieldsManager.Instance;
            manager.Start();

            var evt = new EventSubmitModel { RefType = "HBN", EventType = "DLV", ValidationModel = new ShipmentValidationModel { Handling = HandlingCode.Secure } };
            var piece = new EventPieceModel(evt, 1);
            evt.Pieces.Add(piece);
            // Start loads the matrix in the background.
            for (var i = 0; !Loaded(manager, evt) && i < 100; i++)
                await Task.Delay(20);

            // The signature is missing as a hard field and GPS as a soft one, so both flags are
            // set. The piece's missing pictures are reported separately in PiecesMandatoryStatus.
            Assert.Equal(MandatoryFieldsStatus.MissingHardMandatory | MandatoryFieldsStatus.MissingSoftMandatory, manager.CheckAllMandatories(evt));
            Assert.Equal(MandatoryFieldsStatus.MissingSoftMandatory, evt.PiecesMandatoryStatus);

            evt.EventSignedBy = "Ann";
            piece.AttachmentLst.AddRange(new[] { Guid.NewGuid(), Guid.NewGuid() });
            // Only the soft GPS field is still missing.
            Assert.Equal(MandatoryFieldsStatus.MissingSoftMandatory, manager.CheckAllMandatories(evt));
            Assert.Equal(MandatoryFieldsStatus.MandatoryOk, evt.PiecesMandatoryStatus);

            evt.EventType = "PUP";   // no row for this event: nothing is mandatory
            Assert.Equal(MandatoryFieldsStatus.MandatoryOk, manager.CheckAllMandatories(evt));
        }

        static bool Loaded(EventFieldsManager manager, EventSubmitModel evt)
        {
            // Until the background load finishes, the lookup throws NullReferenceException, which
            // counts as not yet loaded.
            try { return manager.GetMandatoryFieldOrNull(evt, "GPS") != null; }
            catch (NullReferenceException) { return false; }
        }
    }
}
