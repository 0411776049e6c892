/*
 * Defines the JSON shapes of OTA requests and responses. An OTA_Request carries a RequestType and
 * one member for each request kind: availability and rate, reservation, modification, cancellation
 * and retrieval. The request types share building blocks such as OTA_POS, OTA_VehRentalCore,
 * OTA_VehResRQCore and OTA_UniqueID, so a change to one of them alters every request that uses it.
 * OTA_Response gathers what OTAHelper maps from the engine: errors, the booking's id, status and
 * rental core, the customer and the list of priced availabilities.
 */
using System;
using System.Collections.Generic;

namespace EraModels
{
    public class OTA_Request
    {
        /// <summary>The numbers are those of mivoRia.RequestType, which the engine reads.</summary>
        public enum enumRequestType
        {
            /// <summary>
            /// No member is numbered 5, 6 or 7; a number outside these five still fits in the
            /// property but names no request kind.
            /// </summary>
            rtOTA_VehAvailRateRQ = 1,
            rtOTA_VehResRQ = 2,
            rtOTA_VehModifyRQ = 3,
            rtOTA_VehCancelRQ = 4,
            rtOTA_VehRetResRQ = 8
        }

        /// <summary>
        /// Nothing in the type makes the payload member that matches RequestType be set, or makes
        /// the other members be null.
        /// </summary>
        public enumRequestType RequestType { get; set; }
        public OTA_VehAvailRateRQ OTA_VehAvailRateRQ { get; set; }
        public OTA_VehResRQ OTA_VehResRQ { get; set; }
        public OTA_VehModifyRQ OTA_VehModifyRQ { get; set; }
        public OTA_VehCancelRQ OTA_VehCancelRQ { get; set; }
        public OTA_VehRetResRQ OTA_VehRetResRQ { get; set; }
    }

    public class OTA_Response
    {
        /// <summary>
        /// Only CallStatus is created. OTAHelper creates Errors and VehAvails only when it finds
        /// rows for them, so clients see null rather than an empty list when there are none.
        /// </summary>
        public OTA_Response()
        {
            CallStatus = new CallStatus();
        }

        /// <summary>
        /// OTAHelper copies this from the request.
        /// </summary>
        public OTA_Request.enumRequestType RequestType { get; set; }
        public CallStatus CallStatus { get; set; }
        public List<OTA_Error> Errors { get; set; }
        public OTA_UniqueID UniqueID { get; set; }
        public string Status { get; set; }
        public OTA_VehRentalCore VehRentalCore { get; set; }
        public OTA_Customer Customer { get; set; }
        public List<OTA_VehAvail> VehAvails { get; set; }
    }

    public class OTA_Error
    {
        public string Type { get; set; }
        public string Code { get; set; }
        public string ShortText { get; set; }
    }

    public class OTA_VehAvail
    {
        /// <summary>
        /// OTAHelper uses ID to attach the charge, calculation, equipment, coverage and fee rows
        /// whose ParentID matches; two availabilities with the same ID would both receive the same
        /// child rows.
        /// </summary>
        public int ID { get; set; }
        public string Status { get; set; }
        public OTA_VehPref Vehicle { get; set; }
        public OTA_TotalCharge TotalCharge { get; set; }
        /// <summary>
        /// VehicleCharges and Fees both use OTA_Charge, and PricedEquips and PricedCoverages each
        /// pair a preference with its own OTA_Charge.
        /// </summary>
        public List<OTA_Charge> VehicleCharges { get; set; }
        public List<OTA_Calculation> Calculations { get; set; }
        public List<OTA_PricedEquip> PricedEquips { get; set; }
        public List<OTA_PricedCoverage> PricedCoverages { get; set; }
        public List<OTA_Charge> Fees { get; set; }
    }

    public class OTA_TotalCharge
    {
        public string CurrencyCode { get; set; }
        public decimal RateTotalAmount { get; set; }
        public decimal EstimatedTotalAmount { get; set; }
    }

    public class OTA_Charge
    {
        /// <summary>
        /// OTAHelper leaves Purpose and Description null when the source rows have no such columns.
        /// </summary>
        public string Purpose { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class OTA_Calculation
    {
        public decimal UnitCharge { get; set; }
        public string UnitName { get; set; }
        /// <summary>
        /// The class only stores these three values; no total is computed from them here.
        /// </summary>
        public int Quantity { get; set; }
    }

    public class OTA_PricedEquip
    {
        public OTA_SpecialEquipPref Equipment { get; set; }
        public OTA_Charge Charge { get; set; }
    }

    public class OTA_PricedCoverage
    {
        public OTA_CoveragePref Coverage { get; set; }
        public OTA_Charge Charge { get; set; }
    }

    public class OTA_POS
    {
        public OTA_Source Source { get; set; }
    }

    public class OTA_Source
    {
        public string ISOCountry { get; set; }
        public string ISOCurrency { get; set; }
    }

    public class OTA_VehRentalCore
    {
        /// <summary>
        /// Not nullable: when the engine gives no date, OTAHelper leaves the value at
        /// DateTime.MinValue.
        /// </summary>
        public DateTime PickUpDateTime { get; set; }
        public DateTime ReturnDateTime { get; set; }
        public OTA_Location PickUpLocation { get; set; }
        public OTA_Location ReturnLocation { get; set; }
    }

    public class OTA_Location
    {
        public string LocationCode { get; set; }
    }

    public class OTA_VehPref
    {
        public string Code { get; set; }
        public string CodeContext { get; set; }
        public OTA_VehType VehType { get; set; }
    }

    public class OTA_VehType
    {
        public string VehicleCategory { get; set; }
    }

    public class OTA_DriverType
    {
        public string Code { get; set; }
        /// <summary>
        /// Age and Quantity are ints, so when a value is left out they read as 0, not null.
        /// </summary>
        public int Age { get; set; }
        public int Quantity { get; set; }
    }

    public class OTA_RateQualifier
    {
        public string CorpDiscountNmbr { get; set; }
        public string PromotionCode { get; set; }
        public string PromotionVendorCode { get; set; }
        public string RateQualifier { get; set; }
    }

    public class OTA_SpecialEquipPref
    {
        public string EquipType { get; set; }
        public int Quantity { get; set; }
    }

    public class OTA_CoveragePref
    {
        public string CoverageType { get; set; }
    }

    public class OTA_OffLocService
    {
        public string Type { get; set; }
        public OTA_Address Address { get; set; }
    }

    public class OTA_Address
    {
        /// <summary>
        /// Each address line is a separate string, and the list itself may be null.
        /// </summary>
        public List<string> AddressLines { get; set; }
    }

    public class OTA_VehAvailRateRQ
    {
        public OTA_POS POS { get; set; }
        public OTA_VehAvailRQCore VehAvailRQCore { get; set; }
        public OTA_VehRQInfo VehAvailRQInfo { get; set; }
    }

    public class OTA_VehAvailRQCore
    {
        public OTA_VehRentalCore VehRentalCore { get; set; }
        public List<OTA_VehPref> VehPrefs { get; set; }
        public OTA_DriverType DriverType { get; set; }
        public OTA_RateQualifier RateQualifier { get; set; }
        public List<OTA_SpecialEquipPref> SpecialEquipPrefs { get; set; }
    }

    /// <summary>The request information of availability, reservation and modification requests.</summary>
    public class OTA_VehRQInfo
    {
        public OTA_ArrivalDetails ArrivalDetails { get; set; }
        public List<OTA_CoveragePref> CoveragePrefs { get; set; }
        public List<OTA_OffLocService> OffLocServices { get; set; }
    }

    public class OTA_ArrivalDetails
    {
        public string Number { get; set; }
    }

    public class OTA_VehResRQ
    {
        public OTA_POS POS { get; set; }
        public OTA_VehResRQCore VehResRQCore { get; set; }
        public OTA_VehRQInfo VehResRQInfo { get; set; }
    }

    /// <summary>The core of reservation and modification requests.</summary>
    public class OTA_VehResRQCore
    {
        public OTA_VehRentalCore VehRentalCore { get; set; }
        public OTA_Customer Customer { get; set; }
        public OTA_VehPref VehPref { get; set; }
        public OTA_DriverType DriverType { get; set; }
        public OTA_RateQualifier RateQualifier { get; set; }
        public List<OTA_SpecialEquipPref> SpecialEquipPrefs { get; set; }
    }

    public class OTA_Customer
    {
        public OTA_Primary Primary { get; set; }
    }

    public class OTA_Primary
    {
        /// <summary>
        /// OTAHelper sets CustomerId to 0 when the engine gives no id, and it leaves BirthDate null
        /// when there is no date.
        /// </summary>
        public int CustomerId { get; set; }
        public OTA_PersonName PersonName { get; set; }
        public DateTime? BirthDate { get; set; }
        public List<OTA_Telephone> Telephones { get; set; }
        public List<OTA_Email> Emails { get; set; }
        public List<OTA_Document> Documents { get; set; }
    }

    public class OTA_PersonName
    {
        public string GivenName { get; set; }
        public string Surname { get; set; }
    }

    public class OTA_Telephone
    {
        public string PhoneNumber { get; set; }
        public string PhoneTechType { get; set; }
        public string PhoneUseType { get; set; }
        public bool ShareMarketInd { get; set; }
    }

    public class OTA_Email
    {
        public string Address { get; set; }
        public bool ShareMarketInd { get; set; }
    }

    public class OTA_Document
    {
        public string DocType { get; set; }
        public string DocID { get; set; }
        public DateTime? ExpireDate { get; set; }
        public string DocIssueLocation { get; set; }
        public DateTime? EffectiveDate { get; set; }
    }

    /// <summary>
    /// A modification names the booking through UniqueID and reuses the reservation core and info
    /// types under its own member names.
    /// </summary>
    public class OTA_VehModifyRQ
    {
        public OTA_POS POS { get; set; }
        public OTA_UniqueID UniqueID { get; set; }
        public OTA_VehResRQCore VehModifyRQCore { get; set; }
        public OTA_VehRQInfo VehModifyRQInfo { get; set; }
    }

    public class OTA_VehCancelRQ
    {
        public OTA_POS POS { get; set; }
        public OTA_VehCancelRQCore VehCancelRQCore { get; set; }
    }

    /// <summary>The core of cancellation and retrieval requests.</summary>
    public class OTA_VehCancelRQCore
    {
        public OTA_UniqueID UniqueID { get; set; }
    }

    /// <summary>
    /// Has no POS and carries only a core, which reuses the cancellation core type and its
    /// UniqueID.
    /// </summary>
    public class OTA_VehRetResRQ
    {
        public OTA_VehCancelRQCore VehRetResRQCore { get; set; }
    }

    public class OTA_UniqueID
    {
        public string UniqueID { get; set; }
        public string Type { get; set; }
    }
}
