/*
 * Defines the data shape of a transport booking. A Booking header holds the issuer, instructions,
 * carrier, job type, rate, references, notes, transport mode and customs status, and a list of
 * transport legs follows it. Each leg holds instructions that name an address, a drop mode and
 * goods details. Each goods detail lists required activities with date windows. The types are
 * plain property bags with no logic, so they check no values.
 */
using System;
using System.Collections.Generic;

namespace TALDEVAN.Models.TransportBooking
{
    public class TransportBooking
    {
        public Booking Booking { get; set; }
        public List<TransportLeg> TransportLegs { get; set; }
    }

    public class Booking
    {
        public IssuingCompany IssuingParty { get; set; }
        public IssuingInstruction IssuingInstruction { get; set; }
        /// <summary>
        /// This is a TimeSpan, a duration, so it holds no calendar date.
        /// </summary>
        public TimeSpan IssueDateTime { get; set; }
        public TransportCompany TransportCompany { get; set; }
        public TransportJobType TransportJobType { get; set; }
        public TransportRate TransportRate { get; set; }
        public List<BookingReference> References { get; set; }
        public List<BookingNote> Notes { get; set; }
        public TransportMode ModeOfTransport { get; set; }

        public CustomStatus CustomsStatus { get; set; }


    }

    /// <summary>
    /// Declares no members. TransportCompany refers to a company only through EspCompanyId.
    /// </summary>
    public class EspCompany
    {
    }

    public class IssuingCompany
    {
        public string CompanyCode { get; set; }
        public string CompanyName { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        public string ContactID { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
    }


    public class TransportCompany
    {
        public string AccountNumber { get; set; }
        public string Name { get; set; }
        public Address Address { get; set; }
        public Contact Contact { get; set; }
        /// <summary>
        /// A non-nullable Guid, so it always holds some value even when none was supplied.
        /// </summary>
        public Guid EspCompanyId { get; set; }
    }

    public class IssuingInstruction
    {
        public InstructionAlerts Alerts { get; set; }
        public List<AttachmentMode> Attachments { get; set; }
        public DispatchTo DispatchTo { get; set; }
    }

    public class InstructionAlerts
    {
        public string Undispatched { get; set; }
        public string Damages { get; set; }
    }

    public class DispatchTo
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class BookingReference
    {
        public string Issuer { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }

    public class BookingNote
    {
        public string Description { get; set; }
        public string Text { get; set; }

        public BookingNoteContext Context { get; set; }
    }

    public class BookingNoteContext
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class TransportJobType
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class TransportRate
    {
        public string CurrencyCode { get; set; }
        /// <summary>
        /// The rate is kept as text, so any arithmetic or currency comparison must parse it first.
        /// </summary>
        public string Value { get; set; }
    }

    public class Address
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string StateProvince { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
    }

    public class Contact
    {
        public string Name { get; set; }
        /// <summary>
        /// Phone and Fax are stored as long integers. Only digits fit, leading zeros are lost, and
        /// an unset number reads as 0.
        /// </summary>
        public long Phone { get; set; }
        public long Fax { get; set; }
        public string Email { get; set; }
    }

    public class RegistrationNumber
    {
        public string type { get; set; }
        public string countrycode { get; set; }
        public string Value { get; set; }
    }

    public class TransportLeg
    {
        /// <summary>
        /// Sequence numbers are strings, so sorting them is textual: "10" comes before "9".
        /// </summary>
        public string SequenceNumber { get; set; }
        public string Text { get; set; }
        public List<TransportInstruction> TransportInstructions { get; set; }


    }

   
    public class TransportInstruction
    {
        /// <summary>
        /// This is also a string, with the same textual ordering as the leg sequence.
        /// </summary>
        public string SequenceNumber { get; set; }
        public InstructionType InstructionType { get; set; }
        public string InstructionAddressType { get; set; }
        public InstructionAddress InstructionAddress { get; set; }
        public DropMode DropMode { get; set; }
        public string ServiceInstructions { get; set; }
        /// <summary>
        /// Defaults to false when absent.
        /// </summary>
        public bool AuthorizedToLeave { get; set; }
        public List<GoodsDetail> GoodsDetails { get; set; }
    }

    public class InstructionAddress
    {
        public string AccountNumber { get; set; }
        public string Name { get; set; }
        public string ShortCode { get; set; }
        public Address Address { get; set; }
        public List<RegistrationNumber> RegistrationNumbers { get; set; }
    }

    public class InstructionType
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class DropMode
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class GrossWeight
    {
        public string uom { get; set; }
        /// <summary>
        /// A ushort holds whole numbers from 0 to 65535 in the unit named by uom, so fractional
        /// weights cannot be stored.
        /// </summary>
        public ushort Value { get; set; }
    }

    public class Volume
    {
        public string uom { get; set; }
        /// <summary>
        /// A byte holds whole numbers from 0 to 255 only.
        /// </summary>
        public byte Value { get; set; }
    }

    public class GoodsDetail
    {
        /// <summary>
        /// A byte, so a detail can count at most 255 packages.
        /// </summary>
        public byte PackageCount { get; set; }
        public string PackageType { get; set; }
        public GrossWeight GrossWeight { get; set; }
        public Volume Volume { get; set; }
        public List<Activity> Activities { get; set; }
    }

    

    public class Activity
    {
        public string ActivityType { get; set; }
        /// <summary>
        /// The required dates are plain strings, so no format is enforced and no date parsing
        /// happens here.
        /// </summary>
        public string RequiredFromDate { get; set; }
        public string RequiredToDate { get; set; }
        public string ReferenceNumber { get; set; }

    }
}
