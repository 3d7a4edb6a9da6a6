/*
 * Edits the shared trucking model's list of licence plate numbers and which one is current. Init
 * copies the model's plates into a bindable list once; the add, delete and scan commands edit that
 * copy. Save writes the list back sorted, switches trucking off when the list is empty, persists
 * it through TruckingManager and broadcasts the selected plate. A separate first-time path either
 * writes one entered plate straight into the model or cancels by switching trucking off, and both
 * clear the init flag so the next Init reloads.
 */
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using TALDEVAN.Models.Settings;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Settings
{
	public class LicensePlateViewModel : BaseViewModel
	{
		public string PlateNumberTxt
		{
			get => _plateNumberTxt;
			set => SetPropertyChanged(ref _plateNumberTxt, value);
		}

		public ObservableCollection<string> PlateNumbers
		{
			get => _plateNumbers;
			set => SetPropertyChanged(ref _plateNumbers, value);
		}

		public string SelectedPlateNumber
		{
			get => _selectedPlateNumber;
			set => SetPropertyChanged(ref _selectedPlateNumber, value);
		}

		public Command<string> DeletePlateNumberCommand { get; set; }
		public Command AddPlateNumberCommand { get; set; }
		public Command CloseCommand { get; set; }
		public Command FirstTimeCloseCommand { get; set; }
		public Command FirstTimeCancelCommand { get; set; }
		public Command ScanPlateCommand { get; set; }

		/// <summary>
		/// Expression-bodied, so every access reads the manager's current model rather than a
		/// stored reference.
		/// </summary>
		private TruckingModel _truckingModel => TruckingManager.Instance.TruckingModel;
		private string _plateNumberTxt;
		private ObservableCollection<string> _plateNumbers;
		private string _selectedPlateNumber;
		/// <summary>
		/// While true, Init keeps the current list instead of reloading it; only the first-time
		/// close and cancel handlers clear it.
		/// </summary>
		private bool _isInitDone;
		/// <summary>
		/// True when the scan was started with "fromFirstTime", so OnItemScanned leaves the result
		/// in the field instead of adding it.
		/// </summary>
		private bool _comingFromFirstPlate;

		public LicensePlateViewModel()
		{
			DeletePlateNumberCommand = new Command<string>(OnDeletePlateNumberExecuted);
			AddPlateNumberCommand = new Command(OnAddPlateNumberExecuted);
			CloseCommand = new Command(OnCloseCommandExecuted);
			FirstTimeCloseCommand = new Command(OnFirstTimeCloseCommandExecuted);
			FirstTimeCancelCommand = new Command(OnFirstTimeCancelCommandExecuted);
			ScanPlateCommand = new Command(OnScanPlateCommandExecuted);
		}

		public void Init()
		{
			if (_isInitDone)
				return;

			// A separate collection, so edits stay local until Save writes them back.
			PlateNumbers = new ObservableCollection<string>(_truckingModel.LicensePlateNumbers);
			// With plates ["AB1","CD2"] and no stored selection, "AB1" becomes current; with no
			// plates it stays null.
			SelectedPlateNumber = _truckingModel.SelectedPlateNumber ?? PlateNumbers.FirstOrDefault();
			PlateNumberTxt = null;

			_isInitDone = true;
		}

		private async void OnAddPlateNumberExecuted(object obj)
		{
			if (string.IsNullOrWhiteSpace(PlateNumberTxt))
			{
				// Blank input adds nothing and only resets the field.
				PlateNumberTxt = "";
				return;
			}

			// The collection change and the alert both touch the UI, so they run on the main
			// thread.
			await TaskHelper.RunOnMainThread(async () =>
			{
				// Stored upper-cased and trimmed, e.g. " ab-12 " becomes "AB-12"; existing entries
				// are not checked, so a plate can appear twice.
				PlateNumbers.Add(PlateNumberTxt.ToUpper().Trim());

				// set automatically to current if first one
				if (PlateNumbers.Count == 1 ||
				    await DialogHelper.DisplayAlert(TALDEVANResource.licensePlatePageNewNumber,
					    TALDEVANResource.licensePlatePageNewNumberSetAsCurrent, TALDEVANResource.yes, TALDEVANResource.no))
				{
					SelectedPlateNumber = PlateNumberTxt.ToUpper().Trim();
				}

				// Cleared only after the selection above has read the text again.
				PlateNumberTxt = null;
			});

			await Save();
		}

		private async void OnDeletePlateNumberExecuted(string numberPlate)
		{
			// Values not in the list are ignored and nothing is saved.
			if (!PlateNumbers.Contains(numberPlate))
				return;

			// Removing the selected plate falls back to the first remaining plate, or null if none.
			PlateNumbers.Remove(numberPlate);
			if (SelectedPlateNumber == numberPlate)
				SelectedPlateNumber = PlateNumbers.FirstOrDefault();
			await Save();
		}

		private async void OnScanPlateCommandExecuted(object obj)
		{
			// Blocks a second scan from starting while one is being set up.
			if (IsBusy)
				return;

			// Requests camera permission only when missing, then checks again, so a refusal ends
			// the command without scanning.
			if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
			{
				await Permissions.RequestAsync<Permissions.Camera>();
			}
			if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
			{
				return;
			}

			_comingFromFirstPlate = obj?.ToString() == "fromFirstTime";
			IsBusy = true;

			ScanManager.Instance.BeginSingleScanning(OnItemScanned, null, BarCodeType.All);
			ReleaseIsBusyAfterDelay(1000);
		}

		private void OnItemScanned(BarcodeScannerResultModel result)
		{
			PlateNumberTxt = result.Data;

			if (!_comingFromFirstPlate)
			{
				// Reuses the add path, including the set-as-current prompt.
				OnAddPlateNumberExecuted(null);
			}
		}

		private async void OnCloseCommandExecuted(object obj)
		{
			// Saving first means closing keeps all edits.
			await Save();

			await NavigationService.Instance.PopModalAsync();
		}

		public async Task Save()
		{
			// Sorted on save, e.g. ["ZX9","AB1"] is stored as ["AB1","ZX9"]; the on-screen order
			// stays as entered.
			_truckingModel.LicensePlateNumbers = PlateNumbers.OrderBy(p => p).ToList();
			_truckingModel.SelectedPlateNumber = SelectedPlateNumber;

			// Disable trucking if no plate anymore in settings
			if (_truckingModel.LicensePlateNumbers.Count == 0)
				_truckingModel.IsTrucking = false;

			await TruckingManager.Instance.Save();

			// An empty string is sent when no plate is selected.
			MessagingCenter.Send(SelectedPlateNumber ?? string.Empty, "SelectedLicensePlateUpdated");
		}

		private async void OnFirstTimeCloseCommandExecuted(object obj)
		{
			if (string.IsNullOrWhiteSpace(PlateNumberTxt))
			{
				PlateNumberTxt = "";
				return;
			}

			// Writes directly to the model, bypassing PlateNumbers.
			_truckingModel.LicensePlateNumbers.Add(PlateNumberTxt?.ToUpper().Trim());
			_truckingModel.SelectedPlateNumber = PlateNumberTxt?.ToUpper().Trim();

			await TruckingManager.Instance.Save();
			await NavigationService.Instance.PopModalAsync();

			// Reset so the next Init copies the model again, including the plate just added.
			_isInitDone = false;
		}

		private async void OnFirstTimeCancelCommandExecuted(object obj)
		{
			// Cancelling leaves no plate configured, so trucking is switched off.
			_truckingModel.IsTrucking = false;
			await TruckingManager.Instance.Save();
			await NavigationService.Instance.PopModalAsync();

			_isInitDone = false;
		}
	}
}
