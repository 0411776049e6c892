/*
 * Builds an InventoryCheck model from a transport object that carries four ADO recordsets: the
 * check header, its items, vehicle statuses and equipment statuses. The header recordset decides
 * everything. The other three recordsets are read only when it has rows, and each is walked from
 * its first row to EOF into a list attached to the check. The transport's call status is copied
 * onto the result, but it is replaced by NoData when the header recordset is null or empty. In
 * that case a blank InventoryCheck is returned, so every normal return yields a non-null object
 * carrying the status.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using EraModels;
using ADODB;
using System.Web;

namespace EraRestService
{
    public static class InventoryCheckHelper
    {
        /// <summary>
        /// Moves the cursors of the passed recordsets with MoveFirst and MoveNext, so the item and
        /// status recordsets are left at EOF afterwards. A RecordCount of zero, or any non-positive
        /// count such as the -1 some ADO cursors report, is treated the same as a null recordset.
        /// </summary>
        public static InventoryCheck ConstructInventoryCheck(symeTro.InventoryCheckTransport inventoryCheckTransport)
        {

            InventoryCheck inventoryCheck = null;
            Recordset rsInventoryCheck = null, rsInventoryCheckItems = null, rsVehicleStatus = null, rsEquipmentStatus = null;
            List<InventoryCheckItem> itemList = null;
            InventoryCheckItem itemInventoryCheck = null;
            EraList vehStatusList = null, eqStatusList = null;
            EraListItem itemStatus = null;
            // The transport's numeric status is cast straight to the enum. It stays the returned
            // status unless the header recordset turns out to be empty.
            CallStatus callStatus = new CallStatus() { Code = (CallStatus.enumCallStatus)inventoryCheckTransport.CallStatus };

            LogHelper.LogInformation("start");

            //assign recordset object for better readbility
            rsInventoryCheck = inventoryCheckTransport.rsInventoryCheck;
            rsInventoryCheckItems = inventoryCheckTransport.rsInventoryCheckItems;
            rsVehicleStatus = inventoryCheckTransport.rsVehicleStatus;
            rsEquipmentStatus = inventoryCheckTransport.rsEquipmentStatus;

            // Without a header row, no item or status recordset is read at all, even if they hold
            // rows.
            if (rsInventoryCheck != null && rsInventoryCheck.RecordCount > 0)
            {

                // Only the first header row is read; any further rows are ignored.
                rsInventoryCheck.MoveFirst();

                //create new inventory check object
                LogHelper.LogInformation("create InventoryCheck");
                inventoryCheck = new InventoryCheck();
                // Unguarded fields are assumed non-null, because assigning a DBNull value to a
                // typed property fails at runtime.
                inventoryCheck.InventoryCheckId = rsInventoryCheck.Fields["InventoryCheckId"].Value;
                inventoryCheck.LocationId = rsInventoryCheck.Fields["LocationId"].Value;
                inventoryCheck.StatusId = (InventoryCheck.enumICStatus)rsInventoryCheck.Fields["CheckStatusId"].Value;
                // For these text fields, DBNull.ToString gives an empty string, so a missing name
                // becomes "" rather than null.
                inventoryCheck.InitiatorName = rsInventoryCheck.Fields["InitiatedBy"].Value.ToString();
                inventoryCheck.CompleterName = rsInventoryCheck.Fields["CompletedBy"].Value.ToString();
                inventoryCheck.LastUpdatedBy = rsInventoryCheck.Fields["LastUpdatedBy"].Value.ToString();
                // The timestamp field is expected to hold a byte array. Its first eight bytes are
                // read in the platform's byte order, and a DBNull becomes a null long.
                inventoryCheck.TimeStamp = !(rsInventoryCheck.Fields["Timestamp"].Value is DBNull) ?
                    BitConverter.ToInt64(rsInventoryCheck.Fields["Timestamp"].Value, 0) : (long?)null;

                //assign values to inventory check object
                LogHelper.LogInformation("assign values to InventoryCheck");
                // These three dates are left at their default on the model when the column is
                // DBNull.
                if (!(rsInventoryCheck.Fields["CompletedDate"].Value is DBNull))
                    inventoryCheck.CompletionDateTime = rsInventoryCheck.Fields["CompletedDate"].Value;
                if (!(rsInventoryCheck.Fields["InitiatedDate"].Value is DBNull))
                    inventoryCheck.InitiationDateTime = rsInventoryCheck.Fields["InitiatedDate"].Value;
                if (!(rsInventoryCheck.Fields["TimeoutDate"].Value is DBNull))
                    inventoryCheck.TimeoutDateTime = rsInventoryCheck.Fields["TimeoutDate"].Value;

                //create inventory check item list
                if (rsInventoryCheckItems != null && rsInventoryCheckItems.RecordCount > 0)
                {
                    // create list holder
                    LogHelper.LogInformation("create InventoryCheck item list");
                    // Items is assigned only when item rows exist, so with no rows it keeps
                    // whatever the constructor gave it.
                    itemList = new List<InventoryCheckItem>();

                    //move to first
                    rsInventoryCheckItems.MoveFirst();

                    //loop the records
                    do
                    {
                        // A do-while fits here because the RecordCount check guarantees a current
                        // row after MoveFirst. Each pass creates a fresh item, so list entries
                        // never share an instance.
                        LogHelper.LogInformation("create InventoryCheck item");
                        itemInventoryCheck = new InventoryCheckItem();
                        itemInventoryCheck.InventoryCheckItemId = rsInventoryCheckItems.Fields["InventoryCheckItemId"].Value;
                        itemInventoryCheck.ItemType = (InventoryCheckItem.enumICItemType)rsInventoryCheckItems.Fields["ItemTypeId"].Value;
                        itemInventoryCheck.TagCode = rsInventoryCheckItems.Fields["TagCode"].Value.ToString();
                        itemInventoryCheck.ItemCode = rsInventoryCheckItems.Fields["ItemCode"].Value.ToString();
                        itemInventoryCheck.PrimaryDescription = rsInventoryCheckItems.Fields["PrimaryDescription"].Value.ToString();
                        itemInventoryCheck.SubDescription = rsInventoryCheckItems.Fields["SubDescription"].Value.ToString();
                        itemInventoryCheck.Colour = rsInventoryCheckItems.Fields["Colour"].Value.ToString();
                        itemInventoryCheck.ItemCheckUserName = rsInventoryCheckItems.Fields["CheckedBy"].Value.ToString();
                        itemInventoryCheck.Comment = rsInventoryCheckItems.Fields["Comment"].Value.ToString();
                        itemInventoryCheck.LastUpdatedBy = rsInventoryCheckItems.Fields["LastUpdatedBy"].Value.ToString();

                        //assign values to inventory check items
                        LogHelper.LogInformation("assign InventoryCheck item values");
                        // The check status comes only from CheckedDate. A row with a date becomes
                        // Checked and keeps that date, while a DBNull date becomes Unchecked with
                        // no date set.
                        if (!(rsInventoryCheckItems.Fields["CheckedDate"].Value is DBNull))
                        {
                            itemInventoryCheck.ItemCheckDateTime = rsInventoryCheckItems.Fields["CheckedDate"].Value;
                            itemInventoryCheck.ItemCheckStatus = InventoryCheckItem.enumICItemCheckStatus.Checked;
                        }
                        else
                        {
                            itemInventoryCheck.ItemCheckStatus = InventoryCheckItem.enumICItemCheckStatus.Unchecked;
                        }

                        // These optional columns are copied only when present; otherwise the
                        // item's properties keep their defaults.
                        if (!(rsInventoryCheckItems.Fields["EntityId"].Value is DBNull))
                            itemInventoryCheck.EntityId = rsInventoryCheckItems.Fields["EntityId"].Value;
                        if (!(rsInventoryCheckItems.Fields["StatusId_Created"].Value is DBNull))
                            itemInventoryCheck.EntityStatus_Created = rsInventoryCheckItems.Fields["StatusId_Created"].Value;
                        if (!(rsInventoryCheckItems.Fields["StatusId_Checked"].Value is DBNull))
                            itemInventoryCheck.EntityStatus_Checked = rsInventoryCheckItems.Fields["StatusId_Checked"].Value;
                        if (!(rsInventoryCheckItems.Fields["Scanned"].Value is DBNull))
                            itemInventoryCheck.Scanned = rsInventoryCheckItems.Fields["Scanned"].Value;
                        if (!(rsInventoryCheckItems.Fields["SystemGen"].Value is DBNull))
                            itemInventoryCheck.SystemGenerated = rsInventoryCheckItems.Fields["SystemGen"].Value;

                        //add item to list
                        LogHelper.LogInformation("add item to InventoryCheck item list");
                        // List order follows the recordset's row order; no sorting is applied.
                        itemList.Add(itemInventoryCheck);

                        //move to next
                        rsInventoryCheckItems.MoveNext();
                    } while (!rsInventoryCheckItems.EOF);

                    //assign list to object
                    LogHelper.LogInformation("add item list to InventoryCheck");
                    inventoryCheck.Items = itemList;
                }

                // create vehicle status list
                if (rsVehicleStatus != null && rsVehicleStatus.RecordCount > 0)
                {

                    LogHelper.LogInformation("create VehicleStatus list");
                    // The vehicle status list uses NotApplicable as its list status and starts
                    // with an empty item collection that the loop fills.
                    vehStatusList = new EraList()
                    {
                        Status = EraList.enumListStatus.NotApplicable,
                        EraListItems = new List<EraListItem>()
                    };

                    //move to first
                    rsVehicleStatus.MoveFirst();

                    //loop the records
                    do
                    {

                        LogHelper.LogInformation("create VehicleStatus item");
                        itemStatus = new EraListItem();
                        itemStatus.ListItemId = rsVehicleStatus.Fields["StatusId"].Value;
                        itemStatus.Description = rsVehicleStatus.Fields["Status"].Value.ToString();
                        // DisplayOrder is stored as Order, but entries are added in recordset
                        // order, not sorted by it.
                        itemStatus.Order = rsVehicleStatus.Fields["DisplayOrder"].Value;

                        //add item to list
                        LogHelper.LogInformation("add VehicleStatus item to list");
                        // The same itemStatus variable is reused across both status loops, but a
                        // new EraListItem is created each pass, so no entry is shared.
                        vehStatusList.EraListItems.Add(itemStatus);

                        //move to next
                        rsVehicleStatus.MoveNext();
                    } while (!rsVehicleStatus.EOF);

                    // assign list to object
                    LogHelper.LogInformation("assign VehicleStatus list to InventoryCheck");
                    // VehStatusList is set only when vehicle status rows exist.
                    inventoryCheck.VehStatusList = vehStatusList;

                }

                //create equipment status list
                if (rsEquipmentStatus != null && rsEquipmentStatus.RecordCount > 0)
                {

                    LogHelper.LogInformation("create EquipmentStatus list");
                    // The equipment list has the same shape and filling rules as the vehicle list,
                    // built from the equipment recordset.
                    eqStatusList = new EraList()
                    {
                        Status = EraList.enumListStatus.NotApplicable,
                        EraListItems = new List<EraListItem>()
                    };

                    //move to first
                    rsEquipmentStatus.MoveFirst();

                    //loop the records
                    do
                    {

                        LogHelper.LogInformation("create EquipmentStatus item");
                        itemStatus = new EraListItem();
                        // StatusId, Status and DisplayOrder are read without DBNull checks, so
                        // each row must have them filled.
                        itemStatus.ListItemId = rsEquipmentStatus.Fields["StatusId"].Value;
                        itemStatus.Description = rsEquipmentStatus.Fields["Status"].Value.ToString();
                        itemStatus.Order = rsEquipmentStatus.Fields["DisplayOrder"].Value;

                        //add item to list
                        LogHelper.LogInformation("add EquipmentStatus item to list");
                        eqStatusList.EraListItems.Add(itemStatus);

                        //move to next
                        rsEquipmentStatus.MoveNext();
                    } while (!rsEquipmentStatus.EOF);

                    // assign list to object
                    LogHelper.LogInformation("assign EquipmentStatus list to InventoryCheck");
                    // EqStatusList is set only when equipment status rows exist.
                    inventoryCheck.EqStatusList = eqStatusList;

                }


            }
            else
            {
                // NoData overrides whatever status the transport carried, since no header row
                // means there is nothing to build.
                callStatus.Code = CallStatus.enumCallStatus.NoData;
            }

            //create new inventory check instance, if null
            if (inventoryCheck == null)
            {
                LogHelper.LogInformation("creating new InventoryCheck as null");
                // A blank check is created only on the NoData path, so callers still receive an
                // object to read the status from.
                inventoryCheck = new InventoryCheck();
            }

            //assign call status
            LogHelper.LogInformation("assigning CallStatus to InventoryCheck");
            // The status is attached last so that it applies on both the populated and the blank
            // path.
            inventoryCheck.CallStatus = callStatus;
            LogHelper.LogInformation("end");

            return inventoryCheck;
        }
    }
}
