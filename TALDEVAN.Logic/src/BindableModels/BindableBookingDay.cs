/*
 * Holds one calendar day together with its booking count for display, and notifies bindings only
 * when the count changes.
 */
using System;
using Prism.Mvvm;

namespace TALDEVAN.Logic.BindableModels
{
    public class BindableBookingDay : BindableBase
    {
        #region Fields

        private int _bookingsAmount;

        #endregion

        #region Constructors

        public BindableBookingDay()
        {
        }

        #endregion
        #region Properties

        public int BookingsAmount
        {
            get => _bookingsAmount;
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the old one.
            set => SetProperty(ref _bookingsAmount, value);
        }
        /// <summary>
        /// This is a plain auto-property, so assigning it raises no PropertyChanged. Day is
        /// recomputed from it on every read.
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// "ddd" gives the abbreviated day name in the current culture.
        /// </summary>
        public string Day => Date.ToString("ddd");
        #endregion
    }
}
