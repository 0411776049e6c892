/*
 * Models a typed lookup list: an EraList names its type and status, holds its items and carries a
 * CallStatus, and each EraListItem has an id, a code, a description, an order and an optional
 * dictionary of extra string properties.
 */
using System;
using System.Collections.Generic;

namespace EraModels
{
    public class EraList
    {
        /// <summary>The numbers are the list type ids that clients send.</summary>
        public enum enumListType
        {
            FuelingEquipmentStatus = 1,
            FuelingDamageType = 2,
            Locations = 3,
            DocMobileLayoutTypes = 4
        }

        public enum enumListStatus
        {
            NotApplicable
        }

        public EraList()
        {
            CallStatus = new CallStatus();
        }

        public enumListType ListTypeId { get; set; }
        public enumListStatus Status { get; set; }
        public List<EraListItem> EraListItems { get; set; }
        public CallStatus CallStatus { get; set; }
    }

    public class EraListItem
    {
        public int ListItemId { get; set; }
        public int ListTypeId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public Dictionary<string, string> AuxiliaryProperties { get; set; }

        /// <summary>
        /// Creates the dictionary on first use and overwrites any value already stored under name.
        /// DBNull is stored as null and every other value goes through Convert.ToString: 12 becomes
        /// "12", a null object becomes an empty string, and numbers are formatted with the current
        /// culture. A null name makes the dictionary throw.
        /// </summary>
        public void SetAuxiliaryProperty(string name, object value)
        {
            if (AuxiliaryProperties == null)
            {
                AuxiliaryProperties = new Dictionary<string, string>();
            }
            AuxiliaryProperties[name] = value is DBNull ? null : Convert.ToString(value);
        }
    }
}
