/*
 * Exposes a Booking to data binding by wrapping it in ModelWrapper<Booking>. Each property reads
 * straight from the wrapped Model, so the view always shows the model's current value. Each setter
 * hands the new value to the inherited Set method. Properties are grouped into booking, customer
 * and contact data. ContactSalutation has no setter, so it can only be displayed.
 */
using System;
using TALDEVAN.Logic.Enums;
using TALDEVAN.Logic.Models;
using Prism.Mvvm;

namespace TALDEVAN.Logic.BindableModels
{
    public class BindableBooking : ModelWrapper<Booking>
    {
        #region Constructors

        /// <summary>
        /// The model is passed to ModelWrapper unchanged; all properties below depend on that base
        /// keeping it as Model.
        /// </summary>
        public BindableBooking(Booking model) : base (model)
        {
        }

        #endregion

        #region Properties

        #region Booking Data

        public string Title
        {
            get => Model.Title;
            // What reads back after a set depends on the inherited Set updating Model, because the
            // getter never caches the value.
            set => Set(value);
        }

        public DateTime StartDate
        {
            get => Model.StartDate;
            set => Set(value);
        }
        
        public DateTime EndDate
        {
            get => Model.EndDate;
            set => Set(value);
        }

        public DateTime? ConfirmationDate
        {
            get => Model.ConfirmationDate;
            set => Set(value);
        }

        public Frequency? Frequency
        {
            get => Model.Frequency;
            set => Set(value);
        }

        public string Email
        {
            get => Model.Email;
            set => Set(value);
        }
        #endregion

        #region Customer Data

        public CustomerStatus CustomerStatus
        {
            get => Model.CustomerStatus;
            set => Set(value);
        }

        public string CustomerName
        {
            get => Model.CustomerName;
            set => Set(value);
        }

        public string CustomerPhone
        {
            get => Model.CustomerPhone;
            set => Set(value);
        }

        #endregion

        #region Contact Data

        public string ContactFirstName
        {
            get => Model.ContactFirstName;
            set => Set(value);
        }

        public string ContactLastName
        {
            get => Model.ContactLastName;
            set => Set(value);
        }

        /// <summary>
        /// This is a get-only property, so Set is never called for it.
        /// </summary>
        public string ContactSalutation => Model.ContactSalutation;
        
        #endregion
        #endregion
    }
}
