/*
 * The booking model, filled by Newtonsoft.Json from a payload whose short keys are mapped onto
 * readable property names through JsonProperty. It holds both foreign ids and navigation objects
 * for the customer, contact, sales person and payment method, plus a flattened copy of customer,
 * billing and contact fields from the same record. Nothing here keeps an id in step with its
 * object, so either side can be set without the other. BookingService.GetBooking reads it after
 * rewriting "0000-00-00" dates to DateTime.MinValue and applying a yyyy-MM-dd date format.
 */
using TALDEVAN.Logic.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TALDEVAN.Logic.Models
{
    public class Booking
    {
        [JsonProperty(PropertyName = "EvtID")]
        public int BookingId { get; set; }

        [JsonProperty(PropertyName = "CustID")]
        public int CustomerId { get; set; }

        /// <summary>
        /// There is no JsonProperty here, so this is filled only when the payload has a "Customer"
        /// key, which Newtonsoft matches by name without regard to case.
        /// </summary>
        public Customer Customer { get; set; }

        [JsonProperty(PropertyName = "ContactID")]
        public int ContactId { get; set; }

        /// <summary>
        /// This is filled separately from ContactId; the flattened contact name fields further down
        /// come from the same record.
        /// </summary>
        public Contact Contact { get; set; }

        [JsonProperty(PropertyName = "SPID")]
        public int SalesPersonId { get; set; }

        public SalesPerson SalesPerson { get; set; }

        [JsonProperty(PropertyName = "EvtName")]
        public string Title { get; set; }

        /// <summary>
        /// There is no JsonProperty, so this stays null unless the payload has a "Functions" array;
        /// each Function also points back here through Function.Booking.
        /// </summary>
        public IEnumerable<Function> Functions { get; set; }

        /// <summary>
        /// This is not nullable, so a zero date from the server can only be read after
        /// BookingService has turned it into DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "EvtStart")]
        public DateTime StartDate { get; set; }

        [JsonProperty(PropertyName = "EvtEnd")]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// This is nullable, but zero dates are rewritten before parsing, so they arrive as
        /// DateTime.MinValue rather than null; only a missing or null value gives null.
        /// </summary>
        [JsonProperty(PropertyName = "ConfDate")]
        public DateTime? ConfirmationDate { get; set; }

        [JsonProperty(PropertyName = "EvtPaymentMethod")]
        public int PaymentMethodId { get; set; }

        public PaymentMethod PaymentMethod { get; set; }

        [JsonProperty(PropertyName = "EvtStatus")]
        public BookingStatus Status { get; set; }

        /// <summary>
        /// There is no JsonProperty, so this is read from a "Frequency" key; it stays null when
        /// that key is absent.
        /// </summary>
        public Frequency? Frequency { get; set; }

        [JsonProperty(PropertyName = "NotesExist")]
        public NoteExistence? NoteExistence { get; set; }

        /// <summary>
        /// This is filled only from a "Note" key; the NotesExist flag above is a separate value,
        /// and nothing here ties the two together.
        /// </summary>
        public FunctionNote Note { get; set; }

        [JsonProperty(PropertyName = "CateringContact")]
        public int? CateringContactId { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// The "IsActive" key is read into a CustomerStatus enum, so its value has to be one
        /// Newtonsoft can convert to that enum.
        /// </summary>
        [JsonProperty(PropertyName = "IsActive")]
        public CustomerStatus CustomerStatus { get; set; }

        [JsonProperty(PropertyName = "CustName")]
        public string CustomerName { get; set; }

        [JsonProperty(PropertyName = "CustPhone")]
        public string CustomerPhone { get; set; }

        [JsonProperty(PropertyName = "CustAdd1")]
        public string CustomerAddressLine1 { get; set; }

        [JsonProperty(PropertyName = "CustAdd2")]
        public string CustomerAddressLine2 { get; set; }

        [JsonProperty(PropertyName = "CustCity")]
        public string CustomerCity { get; set; }

        [JsonProperty(PropertyName = "CustState")]
        public string CustomerState { get; set; }

        [JsonProperty(PropertyName = "CustPostCode")]
        public string CustomerPostCode { get; set; }

        [JsonProperty(PropertyName = "CustCntry")]
        public string CustomerCountry { get; set; }

        [JsonProperty(PropertyName = "CustMarket")]
        public int CustomerMarketId { get; set; }

        [JsonProperty(PropertyName = "CustFax")]
        public string CustomerFaxNo { get; set; }

        /// <summary>
        /// The billing address fields are kept separate from the customer address fields above, and
        /// nothing copies one into the other.
        /// </summary>
        [JsonProperty(PropertyName = "CustBAdd1")]
        public string BillingAddressLine1 { get; set; }

        [JsonProperty(PropertyName = "CustBAdd2")]
        public string BillingAddressLine2 { get; set; }

        [JsonProperty(PropertyName = "CustBCity")]
        public string BillingCity { get; set; }

        [JsonProperty(PropertyName = "CustBState")]
        public string BillingState { get; set; }

        [JsonProperty(PropertyName = "CustBPostCode")]
        public string BillingPostCode { get; set; }

        [JsonProperty(PropertyName = "CustBCntry")]
        public string BillingCountry { get; set; }

        /// <summary>
        /// The contact's name arrives flattened into the booking record under the keys "FirstName",
        /// "LastName" and "Salutation".
        /// </summary>
        [JsonProperty(PropertyName = "FirstName")]
        public string ContactFirstName { get; set; }

        [JsonProperty(PropertyName = "LastName")]
        public string ContactLastName { get; set; }

        [JsonProperty(PropertyName = "Salutation")]
        public string ContactSalutation { get; set; }
    }
}
