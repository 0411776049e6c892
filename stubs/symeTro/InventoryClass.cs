// Stand-in for the symeTro COM library's Inventory class (inventory checks of a location's
// vehicles and equipment), over the shared back-office store in stubs/BackOffice.
using System;
using System.Data;
using System.Linq;
using BackOffice;

namespace symeTro
{
    /// <summary>
    /// Serves inventory checks from the InventoryChecks and InventoryCheckItems tables of
    /// BackOfficeStore, and GetOpenCheck and Save each work under a lock on BackOfficeStore.Sync.
    /// GetOpenCheck looks for a check at the location whose status is not completed and, when
    /// asked, builds one through CreateCheck and AddItem. Save writes the check row and then each
    /// item row under the saved check's id. Apart from Save's error, each reply comes from Answer,
    /// which reselects the check and its items by id.
    /// </summary>
    public class InventoryClass : Inventory
    {
        // CheckStatusId of a completed check; any other status is an open check.
        private const int CheckCompleted = 2;

        /// <summary>
        /// The location's open check with its items. With none open, AutoCreate starts one for the
        /// user with an item for each vehicle and piece of equipment at the location; without
        /// AutoCreate the answer has no check rows.
        /// </summary>
        public InventoryCheckTransport GetOpenCheck(int LocationId, bool AutoCreate, string UserId, bool GetLists = false, short LanguageId = 1, short Mode = 6, int CheckId = -1, string ClientApplication = "")
        {
            lock (BackOfficeStore.Sync)
            {
                DataRow check = BackOfficeStore.Table("InventoryChecks").Select("LocationId = " + LocationId + " AND CheckStatusId <> " + CheckCompleted).FirstOrDefault();
                if (check == null && AutoCreate)
                {
                    check = CreateCheck(LocationId, UserId);
                }
                InventoryCheckTransport transport = Answer(check == null ? -1 : Convert.ToInt32(check["InventoryCheckId"]));
                if (GetLists)
                {
                    transport.rsVehicleStatus = BackOfficeStore.Select("VehicleStatus", "", "DisplayOrder");
                    transport.rsEquipmentStatus = BackOfficeStore.Select("EquipmentStatus", "", "DisplayOrder");
                }
                return transport;
            }
        }

        public InventoryCheckTransport GetUpdateStructure()
        {
            return new InventoryCheckTransport()
            {
                CallStatus = BackOfficeStore.CallOk,
                rsInventoryCheck = BackOfficeStore.Structure("InventoryCheckId:i LocationId:i CheckStatusId:i CompletedBy:s CompletedDate:d EnhancedCheck:b LastUpdatedBy:s OverrideOnFailure:b TranType:s"),
                rsInventoryCheckItems = BackOfficeStore.Structure("TranType:s InventoryCheckId:i InventoryCheckItemId:i ItemTypeId:i EntityId:i TagCode:s ItemCode:s PrimaryDescription:s SubDescription:s ItemStatusId:i StatusId_Created:i StatusId_Checked:i CheckedBy:s CheckedDate:d Actioned:i Comment:s Scanned:b SystemGen:b LastUpdatedBy:s OverrideOnFailure:b")
            };
        }

        /// <summary>
        /// Applies the check row and each item row by its TranType, and answers with the saved
        /// check and its items; a check that is not in the store gives an error.
        /// </summary>
        public InventoryCheckTransport Save(ref InventoryCheckTransport InputInventoryCheckTransport)
        {
            string userId = InputInventoryCheckTransport.UserData.UserId;
            lock (BackOfficeStore.Sync)
            {
                DataRow source = BackOfficeStore.Rows(InputInventoryCheckTransport.rsInventoryCheck).FirstOrDefault();
                DataRow check = source == null ? null : BackOfficeStore.Apply("InventoryChecks", "InventoryCheckId", source, userId);
                if (check == null)
                {
                    return new InventoryCheckTransport() { CallStatus = BackOfficeStore.CallError };
                }
                if (check.RowState == DataRowState.Detached)
                {
                    return Answer(-1);
                }
                foreach (DataRow item in BackOfficeStore.Rows(InputInventoryCheckTransport.rsInventoryCheckItems))
                {
                    item["InventoryCheckId"] = check["InventoryCheckId"];
                    BackOfficeStore.Apply("InventoryCheckItems", "InventoryCheckItemId", item, userId);
                }
                return Answer(Convert.ToInt32(check["InventoryCheckId"]));
            }
        }

        private static DataRow CreateCheck(int locationId, string userId)
        {
            DataTable checks = BackOfficeStore.Table("InventoryChecks");
            DataTable items = BackOfficeStore.Table("InventoryCheckItems");
            DataRow check = checks.NewRow();
            check["InventoryCheckId"] = BackOfficeStore.NextId("InventoryChecks", "InventoryCheckId");
            check["LocationId"] = locationId;
            check["CheckStatusId"] = 1;
            check["InitiatedBy"] = userId;
            check["InitiatedDate"] = DateTime.Now;
            check["TimeoutDate"] = DateTime.Now.AddDays(1);
            check["LastUpdatedBy"] = userId;
            check["EnhancedCheck"] = false;
            check["OverrideOnFailure"] = false;
            check["Timestamp"] = BackOfficeStore.NewTimestamp();
            checks.Rows.Add(check);

            foreach (DataRow vehicle in BackOfficeStore.Table("Vehicles").Select("LocationId = " + locationId, "VehicleId"))
            {
                AddItem(items, check, 1, vehicle["VehicleId"], vehicle["PlateNumber"], vehicle["CurrentSippCode"], vehicle["ManufacturerName"] + " " + vehicle["ModelName"], vehicle["Colour"], vehicle["Colour"], vehicle["StatusId"]);
            }
            foreach (DataRow equipment in BackOfficeStore.Table("Equipment").Select("LocationId = " + locationId, "EquipmentId"))
            {
                AddItem(items, check, 2, equipment["EquipmentId"], equipment["TagCode"], equipment["EquipmentTypeName"], equipment["EquipmentTypeName"], equipment["EquipmentDescription"], DBNull.Value, equipment["StatusId"]);
            }
            return check;
        }

        private static void AddItem(DataTable items, DataRow check, int itemTypeId, object entityId, object tagCode, object itemCode, object primaryDescription, object subDescription, object colour, object status)
        {
            DataRow item = items.NewRow();
            item["InventoryCheckItemId"] = BackOfficeStore.NextId("InventoryCheckItems", "InventoryCheckItemId");
            item["InventoryCheckId"] = check["InventoryCheckId"];
            item["ItemTypeId"] = itemTypeId;
            item["EntityId"] = entityId;
            item["TagCode"] = tagCode;
            item["ItemCode"] = itemCode;
            item["PrimaryDescription"] = primaryDescription;
            item["SubDescription"] = subDescription;
            item["Colour"] = colour;
            item["ItemStatusId"] = 1;
            item["StatusId_Created"] = status;
            item["Actioned"] = 0;
            item["Scanned"] = false;
            item["SystemGen"] = true;
            item["LastUpdatedBy"] = check["InitiatedBy"];
            item["OverrideOnFailure"] = false;
            items.Rows.Add(item);
        }

        private static InventoryCheckTransport Answer(int inventoryCheckId)
        {
            return new InventoryCheckTransport()
            {
                CallStatus = BackOfficeStore.CallOk,
                rsInventoryCheck = BackOfficeStore.Select("InventoryChecks", "InventoryCheckId = " + inventoryCheckId),
                rsInventoryCheckItems = BackOfficeStore.Select("InventoryCheckItems", "InventoryCheckId = " + inventoryCheckId, "InventoryCheckItemId")
            };
        }
    }
}
