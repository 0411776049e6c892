/*
 * Models an inventory check for a location: the check header with its initiator, completer, dates
 * and status, its list of item rows, and two EraList lookups returned with it. Each
 * InventoryCheckItem records one entity with its codes, descriptions and status values, and
 * whether, when and by whom it was checked.
 */
using System;
using System.Collections.Generic;

namespace EraModels
{
    public class InventoryCheck
    {
        public enum enumICStatus { }

        /// <summary>
        /// CompleterName starts as an empty string and CallStatus as csOk; Items and both lists
        /// stay null until they are set.
        /// </summary>
        public InventoryCheck()
        {
            CallStatus = new CallStatus();
            CompleterName = string.Empty;
        }

        public int InventoryCheckId { get; set; }
        public int LocationId { get; set; }
        public enumICStatus StatusId { get; set; }
        public string InitiatorName { get; set; }
        public string CompleterName { get; set; }
        public string LastUpdatedBy { get; set; }
        /// <summary>
        /// All three dates are nullable, so a check that is not yet completed can keep
        /// CompletionDateTime null.
        /// </summary>
        public DateTime? InitiationDateTime { get; set; }
        public DateTime? CompletionDateTime { get; set; }
        public DateTime? TimeoutDateTime { get; set; }
        public List<InventoryCheckItem> Items { get; set; }
        public EraList VehStatusList { get; set; }
        public EraList EqStatusList { get; set; }
        public string TranType { get; set; }
        public long? TimeStamp { get; set; }
        public CallStatus CallStatus { get; set; }
    }

    public class InventoryCheckItem
    {
        public enum enumICItemType { }

        public enum enumICItemCheckStatus
        {
            /// <summary>
            /// Unchecked is 0, so a new item is unchecked until ItemCheckStatus is set.
            /// </summary>
            Unchecked,
            Checked
        }

        public int InventoryCheckItemId { get; set; }
        public enumICItemType ItemType { get; set; }
        public int EntityId { get; set; }
        public string TagCode { get; set; }
        public string ItemCode { get; set; }
        public string PrimaryDescription { get; set; }
        public string SubDescription { get; set; }
        public string Colour { get; set; }
        public int EntityStatus_Created { get; set; }
        public int EntityStatus_Checked { get; set; }
        public enumICItemCheckStatus ItemCheckStatus { get; set; }
        public string ItemCheckUserName { get; set; }
        public DateTime? ItemCheckDateTime { get; set; }
        public string Comment { get; set; }
        public bool Scanned { get; set; }
        public bool SystemGenerated { get; set; }
        public string LastUpdatedBy { get; set; }
        public string TranType { get; set; }
    }
}
