/*
 * Defines the business event model that clients read and write as JSON, together with the
 * payments, charges, notes, notifications and rental roles it lists. BusinessEvent is the root:
 * its lists hold the child objects, a RentalRole links to a RentingEntity, which in turn lists
 * Identification records, and VEList reuses the VehicleEvent model. Several types carry TranType,
 * TimeStamp or both beside their data. Only BusinessEvent has a constructor, and every list member
 * stays null until it is filled.
 */
using System;
using System.Collections.Generic;

namespace EraModels
{
    public class BusinessEvent
    {
        public enum enumEventStatus { }

        /// <summary>
        /// SaveAction defaults to saAdd, because saAdd is the member numbered 0.
        /// </summary>
        public enum enumSaveAction
        {
            saAdd,
            saUpdate,
            saDispatchMail
        }

        /// <summary>
        /// For objects created with new, sets CallStatus to a fresh status whose Code is csOk and
        /// sets Reference to an empty string rather than null; all the lists stay null.
        /// </summary>
        public BusinessEvent()
        {
            CallStatus = new CallStatus();
            Reference = string.Empty;
        }

        public int EventId { get; set; }
        public enumEventStatus EventStatusId { get; set; }
        public bool IsProvisional { get; set; }
        public string VehicleGroupReserved { get; set; }
        public int OwningLocationId { get; set; }
        public int LocationOutId { get; set; }
        public int LocationInId { get; set; }
        public DateTime? DateTimeOut { get; set; }
        public DateTime? DateTimeIn { get; set; }
        public string Reference { get; set; }
        public string Comment { get; set; }
        public string TranType { get; set; }
        /// <summary>
        /// Declared as long and non-nullable here, while RentalRole, RentingEntity and
        /// Identification declare TimeStamp as long?, where null is possible.
        /// </summary>
        public long TimeStamp { get; set; }
        public enumSaveAction SaveAction { get; set; }
        public int CloseActions { get; set; }
        public List<RentalRole> RRList { get; set; }
        /// <summary>
        /// Holds full VehicleEvent objects, and each of them has its own CallStatus beside the one
        /// on this event.
        /// </summary>
        public List<VehicleEvent> VEList { get; set; }
        public List<Payment> PaymentList { get; set; }
        public List<Charge> ChargeList { get; set; }
        public List<Note> NoteList { get; set; }
        public List<Notification> NotificationList { get; set; }
        public CallStatus CallStatus { get; set; }
    }

    public class Payment
    {
        public int PaymentId { get; set; }
        public int IdentId { get; set; }
        public decimal Amount { get; set; }
        public string CurrencyCode { get; set; }
        public string MOPNumber { get; set; }
        public string MOPDescription { get; set; }
        public string PayorDescription { get; set; }
        public bool Confidential { get; set; }
        public string TranType { get; set; }
        public long TimeStamp { get; set; }
    }

    public class Charge
    {
        public string Description { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Amount and AmountPaid are decimals, but every Display member is a string, so anything
        /// shown from them is already formatted text. DisplayOrder is a string too, so sorting by
        /// it is textual: "10" sorts before "9".
        /// </summary>
        public decimal AmountPaid { get; set; }
        public string DisplayOrder { get; set; }
        public string DisplayAmountNet { get; set; }
        public string DisplayAmountTax { get; set; }
        public string DisplayBalanceNet { get; set; }
        public string DisplayBalanceTax { get; set; }
    }

    public class Note
    {
        public enum enumNoteEntityType { }

        public enum enumNoteType { }

        public int NoteId { get; set; }
        public enumNoteEntityType NoteEntityTypeId { get; set; }
        public int NoteEntityId { get; set; }
        public string NoteEntity { get; set; }
        public enumNoteType NoteTypeId { get; set; }
        public string NoteTypeDescription { get; set; }
        public string NoteText { get; set; }
        public int Priority { get; set; }
        public bool Confidential { get; set; }
        public bool Active { get; set; }
        public bool Visible { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Nullable, so a note can exist without a raised date.
        /// </summary>
        public DateTime? DateRaised { get; set; }
    }

    public class Notification
    {
        public int RenterId { get; set; }
        public int NotificationEntityId { get; set; }
        /// <summary>
        /// NotificationType and NotificationItemType are plain ints, not enums like the type
        /// members of the other classes here.
        /// </summary>
        public int NotificationType { get; set; }
        public int NotificationItemType { get; set; }
        public string Description { get; set; }
        public string TranType { get; set; }
    }

    public class RentalRole
    {
        public enum enumRoleType { }

        public enumRoleType RoleType { get; set; }
        /// <summary>
        /// The renter is a separate object, and it stays null until it is set.
        /// </summary>
        public RentingEntity Renter { get; set; }
        public long? TimeStamp { get; set; }
    }

    public class RentingEntity
    {
        public int RenterId { get; set; }
        public string PrincipalName { get; set; }
        public string FirstName { get; set; }
        public List<Identification> IdentList { get; set; }
        public long? TimeStamp { get; set; }
    }

    public class Identification
    {
        public enum enumIdentType { }

        public enum enumIdentStatus { }

        public int IdentId { get; set; }
        public enumIdentType IdentType { get; set; }
        public enumIdentStatus IdentStatus { get; set; }
        public string MembershipNumber { get; set; }
        public bool AllowNotification { get; set; }
        public bool AllowUse { get; set; }
        public long? TimeStamp { get; set; }
    }
}
