/*
 * Loads and keeps the trucking settings stored under the key "Trucking", and asks the user on
 * first use whether they do pickup and delivery. Start loads the record and turns off an active
 * trucking state that has no usable plate. CheckTruckingStatus acts only when no model is loaded:
 * it builds one from the user's answer, saves it, and opens the first-time plate page after a yes.
 * Save writes the current model back under the same key.
 */
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Models.Settings;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using System.Threading.Tasks;

namespace TALDEVAN.Managers
{

    public class TruckingManager : SingletonBase<TruckingManager>, ISingletonManageable
    {
        public TruckingModel TruckingModel { get; private set; }

        /// <summary>
        /// Stops a second CheckTruckingStatus call from starting while the first dialog is still
        /// open.
        /// </summary>
        bool _isChecking;

        public async Task Start()
        {
            TruckingModel = await LocalStoreService.Instance.GetRecordOrDefault<TruckingModel>("Trucking");

            var plateNumber = "";
            if (TruckingModel?.IsTrucking == true)
            {
                plateNumber = TruckingModel.SelectedPlateNumber;

                // A null, empty or blank selected plate turns trucking off, removes that value
                // from the plate list, clears the selection and saves the change.
                if (string.IsNullOrEmpty(plateNumber?.Trim()))
                {
                    TruckingModel.IsTrucking = false;
                    TruckingModel.LicensePlateNumbers.Remove(plateNumber);
                    TruckingModel.SelectedPlateNumber = "";
                    await Save();
                }
            }
        }

        public async Task CheckTruckingStatus()
        {
            if (_isChecking)
                return;

            _isChecking = true;

            if (TruckingModel == null)
            {
                var model = new TruckingModel();
                model.IsTrucking = await DialogHelper.DisplayAlert(ESPResource.firstStartPickDelQuestionTitle, ESPResource.firstStartPickDelQuestionMsg, ESPResource.yes, ESPResource.no);

                TruckingModel = model;

                await Save();

                // The choice is saved first, and only a yes answer opens the modal page for
                // entering plates.
                if (TruckingModel.IsTrucking)
                    await NavigationService.Instance.PushModalAsync("LicensePlatesFirstTimePage", true);
            }

            _isChecking = false;
        }

        public async Task Save()
        {
            await LocalStoreService.Instance.PutRecord("Trucking", TruckingModel);
        }
    }
}
