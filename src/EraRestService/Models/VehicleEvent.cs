/*
 * Models a vehicle event with its vehicle, that vehicle's damage records and the equipment events
 * attached to it, as exchanged with clients in JSON. VehicleEvent is the root and also appears in
 * BusinessEvent.VEList. Vehicle holds a DamageList, and each EquipmentEvent wraps one Equipment.
 * Most of these types carry TranType and TimeStamp beside their data, and every list starts null.
 */
using System;
using System.Collections.Generic;

namespace EraModels
{
    public class VehicleEvent
    {
        public enum enumVehEventType { }

        /// <summary>
        /// Allow is the only member and is numbered 0, so AllowDamage reads Allow unless some other
        /// number is set.
        /// </summary>
        public enum enumVehEventAllowDamage
        {
            Allow
        }

        /// <summary>
        /// Sets Lot to an empty string rather than null and CallStatus to a new csOk status;
        /// Vehicle and EquipmentEventList stay null.
        /// </summary>
        public VehicleEvent()
        {
            CallStatus = new CallStatus();
            Lot = string.Empty;
        }

        public int VehicleEventId { get; set; }
        public enumVehEventType EventTypeId { get; set; }
        public int AccessLevel { get; set; }
        public DateTime? DateTimeOut { get; set; }
        public DateTime? DateTimeIn { get; set; }
        public DateTime? DateTimeTerminated { get; set; }
        /// <summary>
        /// IsTerminated and DateTimeTerminated are separate members, and nothing here keeps them
        /// consistent with each other.
        /// </summary>
        public bool IsTerminated { get; set; }
        /// <summary>
        /// Fuel readings are nullable while mileage is not, so a missing fuel value stays null but
        /// a missing mileage reads as 0. FuelUsed is stored as given, not computed from FuelOut and
        /// FuelIn.
        /// </summary>
        public int? FuelOut { get; set; }
        public int? FuelIn { get; set; }
        public int? FuelUsed { get; set; }
        public int MileageOut { get; set; }
        public int MileageIn { get; set; }
        public string Lot { get; set; }
        public string Comment { get; set; }
        public string StaffUserId { get; set; }
        public int LocationOutId { get; set; }
        public int LocationInId { get; set; }
        public string Reference { get; set; }
        public bool Activated { get; set; }
        public enumVehEventAllowDamage AllowDamage { get; set; }
        public Vehicle Vehicle { get; set; }
        public List<EquipmentEvent> EquipmentEventList { get; set; }
        public string TranType { get; set; }
        public long TimeStamp { get; set; }
        public CallStatus CallStatus { get; set; }
    }

    public class Vehicle
    {
        public int VehicleId { get; set; }
        public string PlateNo { get; set; }
        public string Colour { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Group { get; set; }
        public int TankSize { get; set; }
        public List<Damage> DamageList { get; set; }
        public string TranType { get; set; }
        public long TimeStamp { get; set; }
    }

    public class Damage
    {
        public int DamageId { get; set; }
        public string Status { get; set; }
        public int VehicleEventId { get; set; }
        /// <summary>
        /// Area, Item and Type are numeric codes, and each has a matching description string beside
        /// it.
        /// </summary>
        public int Area { get; set; }
        public string AreaDescription { get; set; }
        public int Item { get; set; }
        public string ItemDescription { get; set; }
        public int Type { get; set; }
        public string TypeDescription { get; set; }
        public int AccidentType { get; set; }
        public string Comment { get; set; }
        public decimal Cost { get; set; }
        public DateTime? StartDateTime { get; set; }
        public string TranType { get; set; }
        public long TimeStamp { get; set; }
    }

    public class EquipmentEvent
    {
        public enum enumEventStatus { }

        public int EquipmentEventId { get; set; }
        public DateTime? DateTimeOut { get; set; }
        public DateTime? DateTimeIn { get; set; }
        public enumEventStatus EventStatusId { get; set; }
        public Equipment Equipment { get; set; }
        public int LocationOutId { get; set; }
        public int LocationInId { get; set; }
        /// <summary>
        /// ReturnStatusId is a plain int, while EventStatusId uses the enum.
        /// </summary>
        public int ReturnStatusId { get; set; }
        public bool ChargeReplacementCost { get; set; }
        public string TranType { get; set; }
        public long TimeStamp { get; set; }
    }

    public class Equipment
    {
        public int EquipmentId { get; set; }
        public string Description { get; set; }
        public string Detail { get; set; }
        public int EquipmentTypeId { get; set; }
        public string Identifier { get; set; }
    }
}
