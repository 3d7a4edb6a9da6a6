/*
 * Backs a screen for editing one piece of a captured event: its number, weight and unit, custom
 * references, damage, seal and photos, plus stepping to the previous or next piece. Init copies a
 * piece model into bindable properties while a populating flag and a dirty locker suppress
 * write-back. Save copies the properties back through PopulateModelWithVm and persists the pieces
 * and attachments through CaptureEventManager. Moving to another piece saves first, then queues
 * the target on a blocking collection that one background loop drains, so only the latest queued
 * piece is initialised. Attachments for the whole event are cached on the first load and filtered
 * per piece afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Capture
{
	public class EventPieceViewModel : CaptureBaseViewModel
	{
		#region NavigationViewModel

		/// <summary>
		/// Navigation payload that Init consumes. It adds a resume-scanning request and the piece
		/// to show to the base reference navigation.
		/// </summary>
		public new class NavigationViewModel : ReferenceViewModel.NavigationViewModel
		{
			public bool IsResumeScanningVisible { get; set; }

			public EventPieceModel SelectedPiece { get; set; }

			/// <summary>
			/// Builds a new list ordered by PieceNumber on every access, so each count, index
			/// lookup and element read below sorts again. It is null when SelectedEvent is null.
			/// </summary>
			public IList<EventPieceModel> SortedPieces => SelectedEvent?.Pieces.OrderBy(p => p.PieceNumber).ToList();
		}

		#endregion

		#region Private fields

		/// <summary>
		/// Set by Init and replaced on every piece change. Several methods dereference it without a
		/// null check, so Init must run before commands or Save are used.
		/// </summary>
		private NavigationViewModel _currentNavigation;

        private string _title;
        private string _pieceNumber;
        private bool _isResumeScanningVisible;
        private string _weight;
        private string _customReferenceToAdd;
        private ObservableCollection<string> _customReferences;
        private DamageModel _selectedDamage;
        private ListDamagesModel _damages;
        private bool _hasDamage;
        private bool _canAddPicture;
        private bool _canChangePieceNumber;
        private string _currentPiecePosition;
        private bool _isPreviousButtonEnabled;
        private bool _isNextButtonEnabled;

        private bool _isWeightRequiredVisible;
        private MandatoryFieldsStatus _weightMandatoryStatus;
        private bool _isCargoPictureRequiredVisible;
        private MandatoryFieldsStatus _cargoPictureMandatoryStatus;
        private string _cargoPictureRequiredMessage;
        private bool _isDamagePhotoRequiredVisible;

        /// <summary>
        /// True while Init fills the properties. It makes CheckMandatoryFields and
        /// PopulateModelWithVm return early, so a half-filled view model is never written into the
        /// piece.
        /// </summary>
        private bool _isPopulatingVm;

		#endregion

		#region Properties

		/// <summary>
		/// Read from the authentication service on each access. The uses apply the null-conditional
		/// operator, so a null claim list falls back to the default picture limit.
		/// </summary>
		private ClaimListModel _claims => AuthenticationService.Instance.Claims;

		public string Title
		{
			get => _title;
			set => SetPropertyChanged(ref _title, value, false);
		}

		public string PieceNumber
		{
			get => _pieceNumber;
			set => SetPropertyChanged(ref _pieceNumber, value);
		}

		/// <summary>
		/// Counts only piece-type attachments. If Attachments is null, the lifted comparison null
		/// &gt; 0 yields false. The value is not raised automatically; Init calls
		/// SetPropertyChanged for it explicitly.
		/// </summary>
		public bool HasPhoto =>
			Attachments?.Count(a => a.Type == AttachmentModel.AttachmentType.Piece) > 0;

		public bool IsResumeScanningVisible
		{
			get => _isResumeScanningVisible;
			set => SetPropertyChanged(ref _isResumeScanningVisible, value, false);
		}

		public string WeightUnit
		{
			get => _weightUnit;
			set => SetPropertyChanged(ref _weightUnit, value);
		}

        public string Weight
        {
            get => _weight;
            set
            {
                // After every assignment, mandatory flags are rechecked. Outside population this
                // also writes the whole view model into the piece model first.
                SetPropertyChanged(ref _weight, value);
                CheckMandatoryFields();
            }
		}

		public string CustomReferenceToAdd
		{
			get => _customReferenceToAdd;
			set => SetPropertyChanged(ref _customReferenceToAdd, value);
		}

		public ObservableCollection<string> CustomReferences
		{
			get => _customReferences;
			set => SetPropertyChanged(ref _customReferences, value);
		}

		public DamageModel SelectedDamage
		{
			get => _selectedDamage;
			set => SetPropertyChanged(ref _selectedDamage, value);
		}

		public ListDamagesModel Damages
		{
			get => _damages;
			set => SetPropertyChanged(ref _damages, value);
		}

		public bool HasDamage
		{
			get => _hasDamage;
			set => SetPropertyChanged(ref _hasDamage, value, false);
		}

		public bool CanAddPicture
		{
			get => _canAddPicture;
			set => SetPropertyChanged(ref _canAddPicture, value, false);
		}

		public bool CanChangePieceNumber
		{
			get => _canChangePieceNumber;
			set => SetPropertyChanged(ref _canChangePieceNumber, value, false);
		}

		public string CurrentPiecePosition
		{
			get => _currentPiecePosition;
			set => SetPropertyChanged(ref _currentPiecePosition, value, false);
		}

		public bool IsPreviousButtonEnabled
		{
			get => _isPreviousButtonEnabled;
			set => SetPropertyChanged(ref _isPreviousButtonEnabled, value, false);
		}

		public bool IsNextButtonEnabled
		{
			get => _isNextButtonEnabled;
			set => SetPropertyChanged(ref _isNextButtonEnabled, value, false);
		}

		#region Mandatory fields

		public bool IsWeightRequiredVisible
		{
			get => _isWeightRequiredVisible;
			set => SetPropertyChanged(ref _isWeightRequiredVisible, value, false);
		}

		public MandatoryFieldsStatus WeightMandatoryStatus
		{
			get => _weightMandatoryStatus;
			set => SetPropertyChanged(ref _weightMandatoryStatus, value, false);
		}

		public bool IsCargoPictureRequiredVisible
		{
			get => _isCargoPictureRequiredVisible;
			set => SetPropertyChanged(ref _isCargoPictureRequiredVisible, value, false);
		}

		public MandatoryFieldsStatus CargoPictureMandatoryStatus
		{
			get => _cargoPictureMandatoryStatus;
			set => SetPropertyChanged(ref _cargoPictureMandatoryStatus, value, false);
		}

		public string CargoPictureRequiredMessage
		{
			get => _cargoPictureRequiredMessage;
			set => SetPropertyChanged(ref _cargoPictureRequiredMessage, value, false);
		}

		public bool IsDamagePhotoRequiredVisible
		{
			get => _isDamagePhotoRequiredVisible;
			set => SetPropertyChanged(ref _isDamagePhotoRequiredVisible, value, false);
		}

		#endregion

		#region Event Override

		/// <summary>
		/// Gives the base class the event under edit. It stays null until Init has set the
		/// navigation.
		/// </summary>
		public override EventSubmitModel FirstEventOrDefault => _currentNavigation?.SelectedEvent;

		#endregion

		#region Commands

		public Command SaveCommand { get; set; }

		public Command AddNewPieceCommand { get; set; }

		public Command ResumeScanningCommand { get; set; }

		public Command ChangeWeightUnitCommand { get; set; }

		public Command NavigateToNextPieceCommand { get; set; }

		public Command NavigateToPreviousPieceCommand { get; set; }

		public Command ScanCustomReferenceCommand { get; set; }

		public Command AddCustomReferenceCommand { get; set; }

		public Command<string> DeleteCustomReferenceCommand { get; set; }

		#endregion

		#endregion

		/// <summary>
		/// Default unit until Init loads the piece's own unit. ChangeWeightUnit toggles it between
		/// KGS and LBS.
		/// </summary>
		private string _weightUnit = "KGS";

		#region Constructor(s)

		public EventPieceViewModel()
		{
			// Initialize commands
			SaveCommand = new Command(OnSaveCommandExecuted);
			AddNewPieceCommand = new Command(OnAddNewPieceCommandExecuted);
			ResumeScanningCommand = new Command(OnResumeScanningCommandExecuted);
			ChangeWeightUnitCommand = new Command(OnChangeWeightUnitCommandExecuted);
            ScanCustomReferenceCommand = new Command(OnScanCustomReferenceCommandExecuted);
            AddCustomReferenceCommand = new Command(OnAddCustomReferenceCommandExecuted);
            DeleteCustomReferenceCommand = new Command<string>(OnDeleteCustomReferenceCommandExecuted);

            // Both arrows share one handler; passing true makes it step backwards instead of
            // forwards.
            NavigateToNextPieceCommand = new Command(() => OnNavigateToNextPieceCommandExecuted(false));
            NavigateToPreviousPieceCommand = new Command(() => OnNavigateToNextPieceCommandExecuted(true));
        }

        #endregion

        #region Navigation

        // Queue of pieces to navigate
        private readonly BlockingCollection<EventPieceModel> _pieceNavigationQueue = new BlockingCollection<EventPieceModel>();

        /// <summary>
        /// Does nothing if the save fails. The target is the selected piece's sorted index plus or
        /// minus one. With three pieces and the selection at index 2, next gives 3, which is not
        /// below Count, so nothing happens, while previous gives 1. If the selection is not found,
        /// IndexOf returns -1, so next targets index 0.
        /// </summary>
        private async void OnNavigateToNextPieceCommandExecuted(bool inverseDirection)
        {
            if (!await Save())
                return;

            // Get index of next piece
            var indexOfTargetPiece = _currentNavigation.SortedPieces.IndexOf(_currentNavigation.SelectedPiece) + (inverseDirection ? -1 : 1);
            if (indexOfTargetPiece < 0 || indexOfTargetPiece >= _currentNavigation.SortedPieces.Count)
                return;

            var targetPiece = _currentNavigation.SortedPieces[indexOfTargetPiece];
            NavigateToPiece(targetPiece);
        }

        /// <summary>
        /// Cancels a pending 250 ms attachment wait and asks the base to stop rendering, so the old
        /// piece's photos stop loading. The target is then enqueued for the consumer loop.
        /// </summary>
        private void NavigateToPiece(EventPieceModel targetPiece)
        {
            // If we already navigate: Cancel rendering
            if (_cancellationAttachTokenSource != null)
				if (_cancellationAttachTokenSource.Token.CanBeCanceled)
				{
					_cancellationAttachTokenSource.Cancel();
                    CancelAttachmentsRendering = true;
				}

			// Add piece to queue
			_pieceNavigationQueue.Add(targetPiece);

            // Only the first navigation starts the loop, because the field is never cleared here.
            // Later calls only add to the queue. Nothing here calls CompleteAdding, so the loop
            // keeps waiting for items.
            if (_navigatingTask == null)
                _navigatingTask = Task.Factory.StartNew(async () => await ProcessNavigation());
        }

        private Task _navigatingTask;
        /// <summary>
        /// Collapses rapid swipes: if pieces A, B and C are queued before the loop wakes, A and B
        /// are skipped because Count is still above zero, and only C is initialised. An Init
        /// failure is reported and the loop moves to the next item. An error outside Init is
        /// reported and ends the loop.
        /// </summary>
        private async Task ProcessNavigation()
		{
			try
			{
                foreach (var piece in _pieceNavigationQueue.GetConsumingEnumerable())
                {
                    // If we have more piece to navigate, show the next piece
                    if (_pieceNavigationQueue.Count > 0) continue;
                    
                    // Page openning
                    var @event = _currentNavigation.SelectedEvent;
                    // A new payload whose source key is not the warning page, so Init hides the
                    // resume-scanning button after any move between pieces.
                    var eventPiecePageNavigation = new NavigationViewModel
                    {
                        SourceNavigationPageKey = "EventPiecePage",
                        SelectedEvent = @event,
                        SelectedPiece = piece
                    };
                    try
                    {
                        // Passing true tells LoadAttachments to reuse the event-wide attachment
                        // cache instead of reloading every attachment from the store.
                        await Init(eventPiecePageNavigation, true);
                    }
                    catch (Exception ex)
                    {
                        AsyncErrorHandler.HandleException(ex);
                    }
                }
            }
			catch (Exception ex)
			{
				AsyncErrorHandler.HandleException(ex);
			}
        }

		/// <summary>
		/// Runs inside the dirty locker and Busy scopes. The populating flag is set for the whole
		/// copy, and the finally block clears it even when the argument check throws. The damage
		/// list is fetched only once and kept across pieces. Mandatory statuses are reset to OK and
		/// recomputed by the final CheckMandatoryFields call, after the locks are released.
		/// </summary>
		public async Task Init(NavigationViewModel init, bool fromAnotherPiece = false)
        {
            _currentNavigation = init;
            var @event = _currentNavigation.SelectedEvent;

            using (GetDirtyLocker())
            using (new Busy(this))
            {
                // Populate model
                _isPopulatingVm = true;
                try
                {
                    // Get fields
                    var piece = init.SelectedPiece;

                    // The exception reaches the caller; ProcessNavigation reports it and continues
                    // with the queue.
                    if (piece == null || @event == null)
                        throw new Exception("Piece and selectedEvent must be filled");

                    // Set title and header
                    Title = $"{@event.RefType} - {@event.RefNumber} - {string.Format(TALDEVANResource.eventPiecePageTitle, piece.PieceNumber)}";

                    // Get damages
                    if (Damages == null)
                        Damages = await EventListService.Instance.GetDamages();

                    // Set properties
                    PieceNumber = piece.PieceNumber?.ToString();
                    Weight = piece.Weight?.ToString();
                    WeightUnit = piece.WeightUnit;
                    CustomReferenceToAdd = null;
                    CustomReferences = new ObservableCollection<string>(piece.CustomReferences);
                    // The number field is editable when the piece has no number yet, or when the
                    // model reports that its number was entered manually.
                    CanChangePieceNumber = PieceNumber == null || piece.IsManualPieceNumber();
                    // The resume button is shown only when the page was opened from the air
                    // shipment warning page and that page asked for it.
                    IsResumeScanningVisible = init.SourceNavigationPageKey == "AirShipmentWarningPage" && init.IsResumeScanningVisible;

                    // Mandatory fields
                    WeightMandatoryStatus = MandatoryFieldsStatus.MandatoryOk;
                    CargoPictureMandatoryStatus = MandatoryFieldsStatus.MandatoryOk;

                    RefreshNavigationPart();

                    // The damage is matched by key against the cached list. A null key or no match
                    // means no damage, and the damage-photo warning shows only for a damaged piece
                    // without a piece photo.
                    SelectedDamage = Damages.FirstOrDefault(d => d.Key == piece.DamageKey);
                    HasDamage = SelectedDamage != null;
                    IsDamagePhotoRequiredVisible = HasDamage && !HasPhoto;
                    SealReference = piece.SealReference;
                    HasSeal = SealReference != null;

                    // Load attachments
                    await LoadAttachments(fromAnotherPiece);

                    // The picture limit comes from the ImageMaxCountPiece claim, parsed as a
                    // double. With a claim of 5 and five attachments, 5 < 5 is false, so adding is
                    // disabled. A missing or unparsable claim falls back to Constants.MaxPictures.
                    var claimMax = _claims?.FirstOrDefault(x => x.ClaimType == "ImageMaxCountPiece")?.ClaimValue;
                    if (double.TryParse(claimMax, out var max))
                    {
                        CanAddPicture = Attachments.Count < max;
                    }
                    else
                    {
                        CanAddPicture = Attachments.Count < Constants.MaxPictures;
                    }

                    SetPropertyChanged(nameof(HasAttachments));
                    SetPropertyChanged(nameof(HasPhoto));
                    // Cleared last, so the assignments above never leave a freshly loaded piece
                    // marked as modified.
                    IsDirty = false;
                }
                finally
                {
                    _isPopulatingVm = false;
                }
            }

            // False only reads the statuses; the piece model is not overwritten with the values
            // that were just loaded from it.
            CheckMandatoryFields(false);
        }

        // Current token source if any.
        private CancellationTokenSource _cancellationAttachTokenSource;

        // Load attachments
        private async Task LoadAttachments(bool sameEvent)
        {
			// Cancellation after 250ms
			if (_cancellationAttachTokenSource != null)
				if (_cancellationAttachTokenSource.Token.CanBeCanceled)
				{
					// Cancelling the previous token makes an earlier LoadAttachments call, still
					// in its 250 ms wait, return without raising HasAttachments.
					_cancellationAttachTokenSource.Cancel();
					CancelAttachmentsRendering = true;
				}
			var selectedPiece = _currentNavigation.SelectedPiece;

			// Waiting Cancel
			if (IsRenderingAttachments)
			{
				CancelAttachmentsRendering = true;
				// Polls every 250 ms until the base stops rendering or clears the cancel flag. The
				// flag is then reset so the new piece can render.
				while (CancelAttachmentsRendering && IsRenderingAttachments)
					await Task.Delay(250);
			}


			CancelAttachmentsRendering = false;
			Attachments.Clear();

            // If we don't have attachments => Update properties
            if (!selectedPiece.AttachmentLst.Any() && sameEvent)
            {
                SetPropertyChanged(nameof(HasAttachments));
                return;
            }

            try
            {
                IsLoadingAttachments = true;

                // On a first load, every attachment of every piece in the event is read from the
                // local store into the cache and has its thumbnail loaded. Only the selected
                // piece's attachments go into Attachments.
                if (!sameEvent)
                {
                    Thumbnails.Clear();
                    _allEventAttachments.Clear();

                    // We need to charge every attachments from the first piece
                    foreach (var piece in _currentNavigation.SelectedEvent.Pieces)
                    {
                        foreach (var idAttachment in piece.AttachmentLst)
                        {
                            var att = await LocalStoreService.Instance.GetRecord<AttachmentModel>(AttachmentModel.GetKey(idAttachment));
                            _allEventAttachments.Add(att);

                            // Load integer pictures at the beginning
                            await LoadThumbnail(att);
                            if (piece == selectedPiece)
                            {
                                await LoadThumbnail(att);
                                Attachments.Add(att);
                            }
                        }
                    }
                }
                else
                {
                    // If another piece is already queued, this piece's list is left empty, because
                    // the loop will run Init again for the newer target.
                    if(_pieceNavigationQueue.Count <= 0) // When user quickly swipes, don't load attachment for every item in between
                    {
                        // Display all attachments of the event
                        foreach (var att in _allEventAttachments.Where(att => selectedPiece.AttachmentLst.Contains(att.Id)))
                            Attachments.Add(att);
                    }
                }

                // Waiting last selection
                _cancellationAttachTokenSource = new CancellationTokenSource();
                var token = _cancellationAttachTokenSource.Token;
				try
				{
					await Task.Delay(250, token);
					if (token.IsCancellationRequested)
						return;
				}
				catch (OperationCanceledException)
				{
					return;
				}

				SetPropertyChanged(nameof(HasAttachments));
            }
            finally
            {
                IsLoadingAttachments = false;
            }
        }

		#endregion

		#region Save

		/// <summary>
		/// Base handling runs first, then the save. Resume scanning still happens when that mode is
		/// on, whatever the save returned.
		/// </summary>
		protected override async void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Save piece
            await Save();

            if (IsResumeScanningVisible)
                ScanManager.Instance.ResumeScanning();
        }

        /// <summary>
        /// The save result is ignored. The modal page is popped before scanning resumes.
        /// </summary>
        private async void OnResumeScanningCommandExecuted(object obj)
        {
            await Save();

            // Go back to main menu => Pop model
            await NavigationService.Instance.PopModalAsync();

            // Scanning resuming
            ScanManager.Instance.ResumeScanning();
        }

        /// <summary>
        /// Requires a successful save and a yes in the dialog. The next number is the last sorted
        /// piece's number plus one: numbers 1, 2 and 4 give 5. If that last number is null, the
        /// piece count is used instead, and an empty event yields 1. The event is saved with the
        /// new piece before navigating to it.
        /// </summary>
        private async void OnAddNewPieceCommandExecuted(object obj)
        {
            #region Check

            if (!await Save())
                return;

            var @event = _currentNavigation.SelectedEvent;
            if (!await DialogHelper.DisplayAlert(TALDEVANResource.eventPieceAddNewTtl, string.Format(TALDEVANResource.eventPieceAddNewMsg, @event), TALDEVANResource.yes, TALDEVANResource.no))
                return;

            #endregion

            // Get next pieceNumber
            var pieceNumber = _currentNavigation.SortedPieces.LastOrDefault()?.PieceNumber ?? _currentNavigation.SortedPieces.Count;
            pieceNumber += 1;

			// Create new piece
            var piece = @event.TryAddPiece(pieceNumber);
            await CaptureEventManager.Instance.SavePieces(@event);

            // Initialize
            NavigateToPiece(piece);
        }

        /// <summary>
        /// Toggles the unit under Busy, then saves it under the WeightUnit record and as the static
        /// default. Pieces of this event with no weight take the new unit and are saved one by one;
        /// pieces with a weight keep their unit.
        /// </summary>
        private async void OnChangeWeightUnitCommandExecuted(object obj)
        {
            using (new Busy(this))
            {
                WeightUnit = WeightUnit == "KGS" ? "LBS" : "KGS";

                await LocalStoreService.Instance.PutRecord("WeightUnit", WeightUnit);
                EventPieceModel.WeightUnit_Static = WeightUnit;

                // Update every non entered weight from this EVENT
                foreach (var eventPiece in _currentNavigation.SortedPieces)
                    if (eventPiece.Weight == null)
                    {
                        eventPiece.WeightUnit = WeightUnit;
                        await LocalStoreService.Instance.PutRecord(eventPiece.GetKey(), eventPiece);
                    }
            }
        }

        private async void OnSaveCommandExecuted(object obj)
        {
            await Save();
        }

        /// <summary>
        /// Re-entrancy guard: IsBusy stays set for 1000 ms, so a double tap within a second starts
        /// only one scan. The result arrives in OnItemScanned.
        /// </summary>
        private void OnScanCustomReferenceCommandExecuted(object obj)
        {
            // Disable reentrancy
            if (IsBusy)
                return;

            IsBusy = true;

            ScanManager.Instance.BeginSingleScanning(OnItemScanned, null, BarCodeType.All);

            // Release IsBusy after a certain delay
            ReleaseIsBusyAfterDelay(1000);
        }

        /// <summary>
        /// The entry box is cleared before the checks, so it empties even when the text is
        /// rejected. Empty text and exact, case-sensitive duplicates are ignored. An accepted
        /// reference marks the view model dirty and notifies listeners.
        /// </summary>
        private void OnAddCustomReferenceCommandExecuted(object obj)
        {
            var referenceToAdd = CustomReferenceToAdd;
            CustomReferenceToAdd = null;

            // If we already have string
            if (string.IsNullOrEmpty(referenceToAdd) || CustomReferences.Contains(referenceToAdd))
                return;

            CustomReferences.Add(referenceToAdd);
            IsDirty = true;

            // Notified that piece has changed
            MessagingCenter.Send(this, "PieceCustomReferenceChanged");
        }

        /// <summary>
        /// An unknown value leaves the dirty flag and listeners untouched. Because adding refuses
        /// duplicates, Remove deletes the only copy.
        /// </summary>
        private void OnDeleteCustomReferenceCommandExecuted(string referenceToDelete)
        {
            if (!CustomReferences.Contains(referenceToDelete))
                return;

            CustomReferences.Remove(referenceToDelete);
            IsDirty = true;

            // Notified that piece has changed
            MessagingCenter.Send(this, "PieceCustomReferenceChanged");
        }

        /// <summary>
        /// Scanned data goes through the same add path, so the empty and duplicate rules apply to
        /// it too.
        /// </summary>
        private void OnItemScanned(BarcodeScannerResultModel result)
        {
            // Set scanned to result
            CustomReferenceToAdd = result.Data;

            // Execute Add
            OnAddCustomReferenceCommandExecuted(null);
        }

        /// <summary>
        /// Skipped during population and when there is no event. With updateModel, the view model
        /// is written into the piece and the whole event is checked first, so the per-field checks
        /// see current values. A field's required flag shows when any bit of
        /// MissingSoftAndHardMandatories is set in its status. A null required amount formats as
        /// empty text in the message.
        /// </summary>
        private void CheckMandatoryFields(bool updateModel = true)
        {
            if (_isPopulatingVm)
                return;

            var @event = _currentNavigation.SelectedEvent;
            if (@event == null)
                return;
            if (updateModel)
            {
                PopulateModelWithVm();
                EventFieldsManager.Instance.CheckAllMandatories(@event); // Sets the missing soft and hardmandatories and VISUAL info (flag)
            }

            WeightMandatoryStatus = EventFieldsManager.Instance.CheckMandatory(@event, _currentNavigation.SelectedPiece, nameof(EventPieceModel.Weight));
            IsWeightRequiredVisible = (WeightMandatoryStatus & MandatoryFieldsStatus.MissingSoftAndHardMandatories) != 0;

            CargoPictureMandatoryStatus = EventFieldsManager.Instance.CheckMandatory(@event, _currentNavigation.SelectedPiece, "Picture");
            IsCargoPictureRequiredVisible = (CargoPictureMandatoryStatus & MandatoryFieldsStatus.MissingSoftAndHardMandatories) != 0;
            if (IsCargoPictureRequiredVisible)
            {
                // Display fields label with the amount required
                var cargoPictureMandatory = EventFieldsManager.Instance.GetMandatoryFieldOrNull(@event, "Picture");
                CargoPictureRequiredMessage = string.Format(TALDEVANResource.eventPiecePageCargoPictureRequired,
                    cargoPictureMandatory?.Amount);
            }

            IsDamagePhotoRequiredVisible = HasDamage && !HasPhoto;
        }

        /// <summary>
        /// The reverse of Init. Its own populating check covers direct calls from Save. Empty or
        /// unparsable text becomes null: a weight of abc gives null, while 12.5 parses under the
        /// current culture.
        /// </summary>
        private void PopulateModelWithVm()
        {
            using (GetDirtyLocker())
            {
                if (_isPopulatingVm)
                    return;

                var piece = _currentNavigation.SelectedPiece;
                var @event = _currentNavigation.SelectedEvent;

                // Required fields
                piece.PieceNumber = int.TryParse(PieceNumber, out var pieceNumber) ? pieceNumber : (int?)null;
                piece.Weight = double.TryParse(Weight, out var weight) ? weight : (double?)null;
                piece.WeightUnit = WeightUnit;
                piece.CustomReferences = CustomReferences.ToList();
                piece.DamageKey = SelectedDamage?.Key;
                piece.SealReference = SealReference;

                // Three lines: the piece's timestamp offset, then "Piece" and its number, then the
                // event's reference type and number joined by a dash.
                piece.AttachmentsWatermarkText = $"{piece.TimeStampOffset}\n" +
                                                 $"Piece {piece.PieceNumber}\n" +
                                                 $"{@event.RefType} - {@event.RefNumber}";

                // Update every attachments flags
                @event.UpdateAttachmentFlags(Attachments, AttachmentModel.AttachmentType.Piece);
            }
        }

        /// <summary>
        /// Returns true without storage access when nothing changed, so navigation goes ahead. The
        /// IsDirty check comes before the typed reference is added. It returns false when the piece
        /// or event is missing or when any step throws, and the error is reported; navigation and
        /// piece creation stop on false. Attachments are saved before the pieces, and the event is
        /// then marked as not completed.
        /// </summary>
        public override async Task<bool> Save([CallerMemberName] string callerMemberName = null)
        {
            try
            {
                // Do nothing if no modification
                if (!IsDirty)
                    return true;

                #region Check

                // Add custom reference that is being typed
                if (!string.IsNullOrEmpty(CustomReferenceToAdd))
                    OnAddCustomReferenceCommandExecuted(null);

                var piece = _currentNavigation.SelectedPiece;
                var @event = _currentNavigation.SelectedEvent;
                if (piece == null || @event == null)
                    return false;

                #endregion

                PopulateModelWithVm();

                await CaptureEventManager.Instance.SavePieceAttachments(piece, Attachments);
                await CaptureEventManager.Instance.SavePieces(@event);
                @event.IsCompleted = false;

                IsDirty = false;
                return true;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Passes true, meaning the photo comes from the gallery.
        /// </summary>
        public async Task PickPhotoPiece()
        {
            await AddAttachmentPhoto(true);
        }

        /// <summary>
        /// Passes false to the same helper as PickPhotoPiece.
        /// </summary>
        public async Task TakePhotoPiece()
        {
            await AddAttachmentPhoto(false);
        }

        /// <summary>
        /// With no selected piece, nothing happens. Errors are reported here instead of reaching
        /// the page.
        /// </summary>
        private async Task AddAttachmentPhoto(bool fromGallery)
        {
            try
            {
                var piece = _currentNavigation?.SelectedPiece;
                if (piece == null)
                    return;

                // Call base method
                await AddAttachment(AttachmentModel.AttachmentType.Piece, fromGallery, piece);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
            }
        }

		/// <summary>
		/// The given container is ignored, so the deletion always applies to the piece currently
		/// shown.
		/// </summary>
		public override void DeleteAttachment(AttachmentModel attachmentToDelete, IAttachmentContainer attachmentContainer)
        {
            // Retrieve the selected piece
            var selectedPiece = _currentNavigation?.SelectedPiece;
            if (selectedPiece == null)
                return;

            // Call base method with the correct piece
            base.DeleteAttachment(attachmentToDelete, selectedPiece);
        }

        #endregion

        #region Override method(s)

        /// <summary>
        /// Recomputes CanAddPicture with the same claim rule as Init after the attachment count
        /// changes. It then rechecks mandatory fields with write-back, so the picture requirement
        /// reflects the new count.
        /// </summary>
        protected override void RefreshAttachmentsRights()
        {
            base.RefreshAttachmentsRights();

            // Attachment rights
            var claimMax = _claims?.FirstOrDefault(x => x.ClaimType == "ImageMaxCountPiece")?.ClaimValue;
            if (double.TryParse(claimMax, out var max))
            {
                CanAddPicture = Attachments.Count < max;
            }
            else
            {
                CanAddPicture = Attachments.Count < Constants.MaxPictures;
            }

            CheckMandatoryFields();
        }

        #endregion

		#region Public Methods

		/// <summary>
		/// Turning damage on selects the first entry of the cached damage list; turning it off
		/// clears the selection. Mandatory flags are then rechecked.
		/// </summary>
		public void ToggleDamage()
        {
            HasDamage = !HasDamage;
            SelectedDamage = HasDamage ? Damages.FirstOrDefault() : null;
            CheckMandatoryFields();
        }

        #endregion

        /// <summary>
        /// Finds the selected piece again by Id in a freshly sorted list instead of relying on list
        /// equality. The position label is 1-based: index 1 of 4 pieces passes 2 and 4 to the
        /// format. Previous is enabled above index 0, and next is enabled below Count - 1. An
        /// unmatched piece gives index -1, so the label shows 0.
        /// </summary>
        private void RefreshNavigationPart()
        {
            // Get last piece because swipe futher piece to change it
            var piece = _currentNavigation?.SelectedPiece;
            if (piece == null)
                return;
			piece = _currentNavigation.SortedPieces.FirstOrDefault(p => p.Id == piece.Id);

            // Set next and previous buttons
            var index = _currentNavigation.SortedPieces.IndexOf(piece);
            CurrentPiecePosition = string.Format(TALDEVANResource.eventPiecePagePiecePositionBtn, index + 1, _currentNavigation.SortedPieces.Count);
            IsPreviousButtonEnabled = index > 0;
            IsNextButtonEnabled = index < _currentNavigation.SortedPieces.Count - 1;
        }
    }
}
