/*
 * Drives the screen for one captured event: its photos, an optional damage, a seal reference, a
 * processed-pieces counter and, in piece mode, a list of pieces. Init takes the event from the
 * navigation payload and calls PopulateVmFromModel, which copies model values, photo attachments
 * from the local store and the damage list into bindable properties. User actions change the model
 * or these properties and set IsDirty or IsPiecesDirty; Save copies the properties back and
 * persists only what those flags mark. A MessagingCenter subscription repopulates the screen when
 * the same event is updated elsewhere while the reference page is still on the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using TALDEVAN.Managers.EventSync;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Attachment = TALDEVAN.Models.EventModel.AttachmentModel;

namespace TALDEVAN.ViewModels.Capture
{
    public class ReferenceViewModel : CaptureBaseViewModel
    {
        #region private fields

        /// <summary>
        /// Read from the authentication service on every access, so claim checks always use the
        /// current claim list.
        /// </summary>
        private ClaimListModel _claims => AuthenticationService.Instance.Claims;

        private DamageModel _selectedDamage;
        private ListDamagesModel _damages;

        private bool _hasDamage;
        private string _title;

        private bool _isSubmitPiecesVisible;
        private bool _isSubmitPiecesEnabled;
        private bool _canAddPhoto = true;

        private bool _isPieceEnabled;
        private int _piecesProcessed;
        private int _totalPieces;
        private bool _isIncreasePieceProcessedEnabled;
        private bool _isDecreasePieceProcessedEnabled;
        private bool _isIsSwitchToPieceModeVisible;
        private bool _isDamagePhotoRequiredVisible;
        /// <summary>
        /// Guards PopulateVmFromModel against running again while a previous run is still awaiting
        /// the local store, for example when an update message arrives during Init.
        /// </summary>
        private bool _isPopulating;

        private ObservableCollection<EventPieceItemViewModel> _piecesItemsVm = new ObservableCollection<EventPieceItemViewModel>();

        #endregion

        #region public properties

        public EventSubmitModel SelectedEvent { get; private set; }

        public DamageModel SelectedDamage
        {
            get { return _selectedDamage; }
            set { SetPropertyChanged(ref _selectedDamage, value); }
        }

        public ListDamagesModel Damages
        {
            get { return _damages; }
            set { SetPropertyChanged(ref _damages, value); }
        }

        public bool HasDamage
        {
            get { return _hasDamage; }
            set { SetPropertyChanged(ref _hasDamage, value, false); }
        }

        /// <summary>
        /// Kept apart from IsDirty so Save can persist pieces without also rewriting attachments
        /// and event fields, and the reverse.
        /// </summary>
        private bool IsPiecesDirty { get; set; }

        public bool CanAddPhoto
        {
            get { return _canAddPhoto; }
            set { SetPropertyChanged(ref _canAddPhoto, value, false); }
        }

        public ObservableCollection<EventPieceItemViewModel> PiecesItemsVm => _piecesItemsVm;

        public string Title
        {
            get { return _title; }
            set { SetPropertyChanged(ref _title, value, false); }
        }

        public bool IsSubmitPiecesVisible
        {
            get { return _isSubmitPiecesVisible; }
            set { SetPropertyChanged(ref _isSubmitPiecesVisible, value, false); }
        }

        public bool IsSubmitPiecesEnabled
        {
            get { return _isSubmitPiecesEnabled; }
            set { SetPropertyChanged(ref _isSubmitPiecesEnabled, value, false); }
        }

        public override EventSubmitModel FirstEventOrDefault => SelectedEvent;

        public bool IsPieceEnabled
        {
            get { return _isPieceEnabled; }
            set { SetPropertyChanged(ref _isPieceEnabled, value, false); }
        }

        public int PiecesProcessed
        {
            get { return _piecesProcessed; }
            set
            {
                // The stored value is clamped to at least 1 (0 or -1 becomes 1), and the model is
                // only updated when SetPropertyChanged reports a change, which avoids marking the
                // screen dirty for a repeated value.
                if (SetPropertyChanged(ref _piecesProcessed, Math.Max(value, 1)))
                {
                    SetPiecesProcessed(_piecesProcessed);
                }
            }
        }

        public int TotalPieces
        {
            get { return _totalPieces; }
            set { SetPropertyChanged(ref _totalPieces, value, false); }
        }

        public bool IsIncreasePieceProcessedEnabled
        {
            get { return _isIncreasePieceProcessedEnabled; }
            set { SetPropertyChanged(ref _isIncreasePieceProcessedEnabled, value, false); }
        }

        public bool IsDecreasePieceProcessedEnabled
        {
            get { return _isDecreasePieceProcessedEnabled; }
            set { SetPropertyChanged(ref _isDecreasePieceProcessedEnabled, value, false); }
        }

        public bool IsIsSwitchToPieceModeVisible
        {
            get { return _isIsSwitchToPieceModeVisible; }
            set { SetPropertyChanged(ref _isIsSwitchToPieceModeVisible, value, false); }
        }

        public bool IsDamagePhotoRequiredVisible
        {
            get { return _isDamagePhotoRequiredVisible; }
            set { SetPropertyChanged(ref _isDamagePhotoRequiredVisible, value, false); }
        }

        public Command SwitchToPieceModeCommand { get; set; }
        public Command IncreasePieceProcessedCommand { get; set; }
        public Command DecreasePieceProcessedCommand { get; set; }
        public Command<EventPieceModel> DeletePieceCommand { get; set; }
        public Command AddNewPieceCommand { get; set; }

        #endregion

        public ReferenceViewModel()
        {
            DeletePieceCommand = new Command<EventPieceModel>(OnDeletePieceCommandExecuted);
            AddNewPieceCommand = new Command(OnAddNewPieceCommandExecuted);
            SwitchToPieceModeCommand = new Command(OnSwitchToPieceModeCommandExecuted);
            // Both counter commands share one handler; the flag selects the direction, with true
            // meaning decrement.
            IncreasePieceProcessedCommand = new Command(() => OnIncreasePieceProcessedCommandExecuted(false));
            DecreasePieceProcessedCommand = new Command(() => OnIncreasePieceProcessedCommandExecuted(true));

            // Updates for other events, or arriving after the reference page has left the
            // navigation stack, are ignored; a matching Id triggers a full repopulate.
            MessagingCenter.Subscribe<EventSubmitModel>(this, "EventSubmitModelUpdated", async (e) =>
            {
                if (!await NavigationService.Instance.IsInNavigationStack("ReferencePage"))
                    return;

                if (e != null && SelectedEvent != null && e.Id == SelectedEvent.Id)
                    await PopulateVmFromModel();
            });
        }

        #region Init

        public async Task Init(NavigationViewModel navigationVm)
        {
            try
            {
                // Population runs inside the dirty locker, and both dirty flags are reset once it
                // finishes, so loading an event leaves nothing pending for Save.
                using (var dl = GetDirtyLocker())
                {
                    SelectedEvent = navigationVm.SelectedEvent;
                    if (SelectedEvent == null)
                        throw new Exception("SelectedEvent must be filled");

                    // Clearing Damages makes PopulateVmFromModel fetch the damage list again for
                    // this event.
                    Damages = null;
                    SelectedDamage = null;
                    Attachments.Clear();

                    await PopulateVmFromModel();

                    IsDirty = false;
                    IsPiecesDirty = false;
                    // This first value uses the fixed Constants.MaxPictures limit;
                    // RefreshAttachmentsRights can replace it with a limit taken from a claim.
                    CanAddPhoto = Attachments.Count(a => a.Type == Attachment.AttachmentType.Photo) < Constants.MaxPictures;
                }
            }
            catch (Exception ex)
            {
                TALDEVAN.Tools.AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        private async Task PopulateVmFromModel()
        {
            try
            {
                // Does nothing while another population is running or when the event has no
                // ValidationModel, which the piece totals and piece rows below need.
                if (!_isPopulating && SelectedEvent?.ValidationModel != null)
                {
                    using (var dl = GetDirtyLocker())
                    {
                        try
                        {
                            _isPopulating = true;

                            // The total is never below the processed count: a validation total of
                            // 5 with 3 processed gives 5, while a missing total with 3 processed
                            // gives 3.
                            TotalPieces = Math.Max(SelectedEvent.ValidationModel.TotalPieces ?? 0, SelectedEvent.PiecesProcessed);
                            // Goes through the clamping setter, so a model value of 0 is shown as
                            // 1 and written back to the model through SetPiecesProcessed, which
                            // also sets IsDirty.
                            PiecesProcessed = SelectedEvent.PiecesProcessed;

                            Title = $"{SelectedEvent.RefType}-{SelectedEvent.RefNumber}";

                            var attachmentsLst = new List<Attachment>();
                            // The attachment id list is copied before the awaits so it is not
                            // enumerated while it may change; only Photo attachments are kept.
                            foreach (var attGuid in SelectedEvent.AttachmentLst.ToList())
                            {
                                var attModel = await LocalStoreService.Instance.GetRecord<Attachment>(Attachment.GetKey(attGuid));
                                if (attModel.Type == Attachment.AttachmentType.Photo)
                                    attachmentsLst.Add(attModel);
                            }

                            // The photo list and thumbnails are rebuilt only when the count or the
                            // set of ids differs, so repopulating with unchanged photos keeps the
                            // already loaded thumbnails.
                            if (attachmentsLst.Count != Attachments.Count || !Attachments.All(a => attachmentsLst.Any(evtA => evtA.Id == a.Id)))
                            {
                                Attachments.Clear();
                                Thumbnails.Clear();

                                foreach (var attModel in attachmentsLst)
                                {
                                    await LoadThumbnail(attModel);
                                    Attachments.Add(attModel);
                                }
                            }

                            if (Damages == null)
                            {
                                // The damage list is fetched once per Init and reused by later
                                // repopulations.
                                Damages = await EventListService.Instance.GetDamages();
                            }

                            // Matched by key; when no damage has the event's key, SelectedDamage
                            // is null and HasDamage becomes false.
                            SelectedDamage = Damages.FirstOrDefault(d => d.Key == SelectedEvent.DamageKey);

                            HasDamage = SelectedDamage != null;

                            IsDamagePhotoRequiredVisible = HasDamage && !HasPhoto;

                            SealReference = SelectedEvent.SealReference;
                            HasSeal = !string.IsNullOrEmpty(SealReference);

                            // Piece rows are always rebuilt from the model, sorted by PieceNumber,
                            // so deleted or added pieces appear in order.
                            PiecesItemsVm.Clear();

                            foreach (var piece in SelectedEvent.Pieces.OrderBy(p => p.PieceNumber))
                            {
                                PiecesItemsVm.Add(new EventPieceItemViewModel(SelectedEvent, piece, SelectedEvent.ValidationModel.Handling));
                            }

                            IncreasePieceProcessedCommandCanExecuteRefresh();
                            RefreshSubmitPiecesCommand();
                        }
                        catch (Exception ex)
                        {
                            // Failures inside population are reported as warnings and swallowed,
                            // so a partly filled screen stays open; the finally block still clears
                            // the flag so later populations can run.
                            TALDEVAN.Managers.AppCenterManager.Report(ex, TALDEVAN.Managers.AppCenterManager.Severity.Warning);
                        }
                        finally
                        {
                            _isPopulating = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TALDEVAN.Tools.AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        private void RefreshSubmitPiecesCommand()
        {
            // The switch-to-piece-mode button shows only while piece mode is off and the user
            // lacks the claim that disables piece mode; submitting pieces is shown only in piece
            // mode for an already submitted event, and enabled only while the event is not
            // completed.
            IsPieceEnabled = SelectedEvent.PiecesEnabled;
            IsIsSwitchToPieceModeVisible = !IsPieceEnabled && !_claims.HasClaim("App_GUI_PieceMode_Disable");
            IsSubmitPiecesEnabled = !SelectedEvent.IsCompleted;
            IsSubmitPiecesVisible = IsPieceEnabled && SelectedEvent != null && SelectedEvent.IsSubmitted;
        }

        /// <summary>
        /// Opens the piece page for one piece, passing this page's key as the source and the same
        /// event instance the screen edits.
        /// </summary>
        public async Task PieceSelected(EventPieceModel eventPieceModel)
        {
            try
            {
                var vm = new EventPieceViewModel.NavigationViewModel
                {
                    SourceNavigationPageKey = "ReferencePage",
                    SelectedEvent = SelectedEvent,
                    SelectedPiece = eventPieceModel
                };
                await NavigationService.Instance.PushAsync("EventPiecePage", vm, false);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// After the user confirms, optionally creates missing pieces, then turns on piece mode,
        /// marks the event not completed, refreshes the screen and saves.
        /// </summary>
        public async void OnSwitchToPieceModeCommandExecuted()
        {
            if (SelectedEvent == null)
                return;

            if (await DialogHelper.DisplayAlert(TALDEVANResource.captureEventPageEnterPiecesTitle,
                TALDEVANResource.captureEventPageEnterPiecesMessage, TALDEVANResource.yes, TALDEVANResource.no))
            {
                var insertPieces = false;
                var missingPieces = 0;
                // True when there are fewer pieces than processed, and also when Pieces is null,
                // because the lifted comparison then yields false; in the null case missingPieces
                // ends at 0 through the ?? 0, so no pieces are created.
                if (!(SelectedEvent.Pieces?.Count >= SelectedEvent.PiecesProcessed))
                {
                    // Example: 2 existing pieces, 5 processed and a validation total of 4 give
                    // max(4, 5) - 2 = 3 missing pieces to offer.
                    missingPieces = (Math.Max(SelectedEvent.ValidationModel.TotalPieces ?? 0, SelectedEvent.PiecesProcessed) - SelectedEvent.Pieces?.Count) ?? 0;
                    insertPieces = missingPieces > 0 && await DialogHelper.DisplayAlert(TALDEVANResource.captureEventPageEnterPiecesTitle,
                                                                                        string.Format(TALDEVANResource.captureEventPageAutoCreateMissingPiecesMessage, SelectedEvent.Pieces.Count, missingPieces), TALDEVANResource.yes, TALDEVANResource.no);
                }

                using (new Busy(this))
                {
                    if (insertPieces)
                    {
                        // Numbers start from 1 and skip any number already used: with existing
                        // pieces 1 and 3 and three missing, the numbers tried are 2, 4 and 5.
                        int currentPieceNumber = 0;
                        for (int i = 0; i < missingPieces; i++)
                        {
                            currentPieceNumber++;
                            while (SelectedEvent.Pieces.Any(p => p.PieceNumber == currentPieceNumber))
                            {
                                currentPieceNumber++;
                            }

                            SelectedEvent.TryAddPiece(currentPieceNumber);
                        }
                    }

                    SelectedEvent.PiecesEnabled = true;
                    SelectedEvent.IsCompleted = false;

                    RefreshSubmitPiecesCommand();
                    await PopulateVmFromModel();
                    // Set after repopulating, which runs under the dirty locker, so that Save,
                    // which returns early when neither flag is set, persists the piece-mode
                    // change.
                    IsDirty = true;
                    await Save();
                }
            }
        }

        private void IncreasePieceProcessedCommandCanExecuteRefresh()
        {
            // Increase is allowed only below the total and decrease only above 1, matching the
            // setter's lower bound; with a validation total of 4 and 4 processed, increase is
            // disabled.
            IsIncreasePieceProcessedEnabled = PiecesProcessed < TotalPieces;
            IsDecreasePieceProcessedEnabled = PiecesProcessed > 1;
        }

        public void SetPiecesProcessed(int piecesProcessed)
        {
            // Repeating the current value is a no-op, so it neither recomputes totals nor sets
            // IsDirty.
            if (SelectedEvent == null || SelectedEvent.PiecesProcessed == piecesProcessed)
                return;

            SelectedEvent.PiecesProcessed = piecesProcessed;
            // The total grows with the processed count whenever that count goes past the
            // validation total.
            TotalPieces = Math.Max(SelectedEvent.ValidationModel.TotalPieces ?? 0, SelectedEvent.PiecesProcessed);
            IncreasePieceProcessedCommandCanExecuteRefresh();
            RefreshSubmitPiecesCommand();
            IsDirty = true;
        }

        private void OnIncreasePieceProcessedCommandExecuted(bool inverse)
        {
            if (SelectedEvent == null)
                return;

            // Only the decrease direction is checked against its flag here; an increase goes
            // straight to the setter, which enforces only the lower bound of 1.
            if (inverse && !IsDecreasePieceProcessedEnabled)
                return;

            // Steps from the model's value rather than the bound field, and the PiecesProcessed
            // setter pushes the result back to the model.
            PiecesProcessed = SelectedEvent.PiecesProcessed + (inverse ? -1 : 1);
        }

        /// <summary>
        /// After confirmation, removes the piece row and the piece from the event, deletes the
        /// piece's attachment records and then the piece record from the local store, and saves the
        /// event as not completed.
        /// </summary>
        private async void OnDeletePieceCommandExecuted(EventPieceModel pieceToDelete)
        {
            if (!await DialogHelper.DisplayAlert(TALDEVANResource.historyPageAlertDeleteTitle, TALDEVANResource.historyPageAlertDeleteQuestion, TALDEVANResource.yes, TALDEVANResource.no))
                return;

            var oldModel = PiecesItemsVm.FirstOrDefault(p => p.Piece.Id == pieceToDelete.Id);
            if (oldModel != null)
                PiecesItemsVm.Remove(oldModel);

            SelectedEvent.Pieces.Remove(pieceToDelete);

            foreach (var attGuid in pieceToDelete.AttachmentLst)
                await LocalStoreService.Instance.DeleteRecord(Attachment.GetKey(attGuid));

            await LocalStoreService.Instance.DeleteRecord(pieceToDelete.GetKey());

            SelectedEvent.IsCompleted = false;
            RefreshSubmitPiecesCommand();
            IsPiecesDirty = true;
            await Save();
        }

        /// <summary>
        /// After confirmation, adds a piece numbered one above the highest existing number, saves,
        /// and then opens that piece.
        /// </summary>
        private async void OnAddNewPieceCommandExecuted(object obj)
        {
            var selectedEvent = SelectedEvent;
            if (SelectedEvent == null)
                return;

            if (!await DialogHelper.DisplayAlert(TALDEVANResource.eventPieceAddNewTtl, string.Format(TALDEVANResource.eventPieceAddNewMsg, selectedEvent), TALDEVANResource.yes, TALDEVANResource.no))
                return;

            var lastPieceNumber = selectedEvent.Pieces.OrderBy(p => p.PieceNumber).LastOrDefault()?.PieceNumber;
            // Pieces numbered 1, 2 and 5 give 6; with no pieces the count of 0 gives 1.
            var nextPieceNumber = (lastPieceNumber ?? selectedEvent.Pieces.Count) + 1;
            var piece = selectedEvent.TryAddPiece(nextPieceNumber);

            SelectedEvent.IsCompleted = false;
            RefreshSubmitPiecesCommand();
            IsPiecesDirty = true;
            await Save();
            await PieceSelected(piece);
        }

        #endregion

        #region local methods

        /// <summary>
        /// Stores the event locally and stamps the submit time before the completion check; an
        /// offline result or a successful sync start returns true, and any other check result
        /// returns false.
        /// </summary>
        public async Task<bool> SubmitPiece(Action<EventSyncResult> onCompletedCallback = null)
        {
            try
            {
                if (SelectedEvent == null)
                    return false;

                // The event is written to the local store first, so it is already stored whatever
                // the check below returns.
                await LocalStoreService.Instance.PutRecord(SelectedEvent.GetKey(), SelectedEvent);
                var lstEvents = new List<EventSubmitModel>() { SelectedEvent };
                lstEvents.ForEach((e) =>
                {
                    e.SubmitTimeStampOffset = System.DateTimeOffset.Now;
                });

                var submitCheckResult = await CaptureEventManager.Instance.CheckCompletionAndPrepareForSubmit(lstEvents, CaptureEventManager.SubmitType.SubmitPieces);
                switch (submitCheckResult)
                {
                    case CaptureEventManager.SubmissionCheckResult.Offline:
                        return true;
                    case CaptureEventManager.SubmissionCheckResult.ReadyForSubmit:
                        await CaptureEventManager.Instance.StartEventSync(lstEvents, true, onCompletedCallback);
                        return true;
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
            return false;
        }

        public async Task PickPhoto(Attachment.AttachmentType attachmentType)
        {
            try
            {
                await AddAttachment(attachmentType, true);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task TakePhoto(Attachment.AttachmentType attachmentType)
        {
            try
            {
                await AddAttachment(attachmentType, false);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        #endregion

        #region overrides

        protected override void RefreshAttachmentsRights()
        {
            base.RefreshAttachmentsRights();

            // The claim value is parsed as a number; when the claim is missing or not numeric, the
            // fixed MaxPictures limit applies. A claim value of "3" allows adding photos while
            // fewer than 3 exist.
            if(double.TryParse(_claims?.FirstOrDefault(x => x.ClaimType == "ImageMaxCountReference")?.ClaimValue, out double imgMaxCount))
            {
                CanAddPhoto = Attachments.Count(a => a.Type == Attachment.AttachmentType.Photo) < imgMaxCount;
            }
            else
            {
                CanAddPhoto = Attachments.Count(a => a.Type == Attachment.AttachmentType.Photo) < Constants.MaxPictures;
            }

            // Recomputed here so the damage-photo hint follows every change to the photo list.
            IsDamagePhotoRequiredVisible = HasDamage && !HasPhoto;
        }

        /// <summary>
        /// Turning damage on selects the first damage in the list by default; turning it off clears
        /// the selection, which Save then writes to the model as a null key.
        /// </summary>
        public void ToggleDamage()
        {
            HasDamage = !HasDamage;
            SelectedDamage = HasDamage ? Damages.FirstOrDefault() : null;
            IsDamagePhotoRequiredVisible = HasDamage && !HasPhoto;
        }

        /// <summary>
        /// Copies the bound damage and seal values back into the model so they are saved with it.
        /// </summary>
        private void PopulateModelWithVm()
        {
            if (SelectedEvent == null)
                return;

            SelectedEvent.DamageKey = SelectedDamage?.Key;
            SelectedEvent.SealReference = SealReference;
        }

        public override async Task<bool> Save([CallerMemberName] string callerMemberName = null)
        {
            try
            {
                // Returns true without writing anything when neither dirty flag is set.
                if (!IsDirty && !IsPiecesDirty)
                    return true;

                // Runs before both branches so pieces and event fields are saved with the current
                // damage and seal values.
                PopulateModelWithVm();

                if (IsPiecesDirty)
                {
                    await CaptureEventManager.Instance.SavePieces(SelectedEvent);
                }

                if (IsDirty)
                {
                    // Attachments are saved before the mandatory-field check and the event save,
                    // in that order, so the check runs on the event as it is about to be stored.
                    await CaptureEventManager.Instance.SaveEventsAttachments(new List<EventSubmitModel>() { SelectedEvent }, Attachments, Attachment.AttachmentType.Photo);
                    EventFieldsManager.Instance.CheckAllMandatories(SelectedEvent);
                    await CaptureEventManager.Instance.SaveEvents(new List<EventSubmitModel>() { SelectedEvent });
                }

                // Both flags are cleared only after every save call succeeds; an exception leaves
                // them set, so a later Save writes the same changes again.
                IsDirty = false;
                IsPiecesDirty = false;
                return true;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Payload passed to Init; only SelectedEvent is read there, and it must not be null.
        /// </summary>
        public class NavigationViewModel
        {
            public EventSubmitModel SelectedEvent { get; set; }
            public string SourceNavigationPageKey { get; set; }
        }
    }
}
