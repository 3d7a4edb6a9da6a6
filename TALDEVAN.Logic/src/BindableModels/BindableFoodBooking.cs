/*
 * Wraps a FoodBooking for display. It copies its rooms and food items into observable collections
 * and preformats the date and time text once, at construction.
 */
using System.Collections.ObjectModel;
using TALDEVAN.Logic.Models;
using Humanizer;

namespace TALDEVAN.Logic.BindableModels
{
    public class BindableFoodBooking : ModelWrapper<FoodBooking>
    {
        #region Constructors

        public BindableFoodBooking(FoodBooking model) : base (model)
        {
            // A null model list becomes an empty collection, so bindings never see null.
            FoodItems = model.FoodItems != null
                    ? new ObservableCollection<FoodItem>(model.FoodItems)
                    : new ObservableCollection<FoodItem>();

            // The model's own list is passed here as it stands, which may be null.
            RegisterCollection(FoodItems, model.FoodItems);

            // init rooms with model data
            Rooms = model.Rooms != null
                    ? new ObservableCollection<string>(model.Rooms)
                    : new ObservableCollection<string>();

            RegisterCollection(Rooms, model.Rooms);

            // These strings are built once, so later changes to the model do not show in them.
            DateString = model.Date.ToString("dddd, MMMM dd, yyyy");
            TimeString = $"{model.Start:hh\\:mm} - {model.End:hh\\:mm}";
        }
        #endregion
        #region Properties

        #region Food Booking Data in strings

        public string DateString { get; }
        public string TimeString { get; }

        #endregion

        #region Food Booking Data
        /// <summary>
        /// Humanize turns a PascalCase name into words, so BirthdayParty becomes "Birthday party".
        /// </summary>
        public string Function => Model.Function.Humanize();

        public ObservableCollection<string> Rooms { get; }

        public ObservableCollection<FoodItem> FoodItems { get; }

        #endregion
        #endregion
    }
}
