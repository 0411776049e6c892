/*
 * Turns an ADODB recordset of lookup rows into an EraModels.EraList, mapping each row to an
 * EraListItem by the requested list type. The single static method walks the recordset from its
 * first row to EOF, picks columns and auxiliary properties per list type, and attaches a
 * CallStatus. A null or row-less recordset leaves the item list unset and replaces the caller's
 * status code with EraListEmpty. List types without a case add no items.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace EraRestService
{
    public static class EraListHelper
    {
        public static EraModels.EraList ConstructEraList(EraModels.EraList.enumListType listTypeId, ADODB.Recordset rsListData, EraModels.CallStatus.enumCallStatus callStatusCode)
        {
            var _EraList = new EraModels.EraList
            {
                ListTypeId = listTypeId
            };

            // Stays null unless the recordset has rows, so EraListItems is assigned only on the
            // non-empty path.
            System.Collections.Generic.List<EraModels.EraListItem> _EraListItems = null;
            EraModels.EraListItem _EraListItem = null;
            // Starts with the caller's status code, which is replaced only when there are no rows.
            var _CallStatus = new EraModels.CallStatus
            {
                Code = callStatusCode
            };

            LogHelper.LogInformation("start, listTypeId = " + listTypeId.ToString(), false, false);

            // ADO reports RecordCount as -1 when the cursor cannot determine a count, and such a
            // recordset falls into the empty branch.
            if (rsListData != null && rsListData.RecordCount > 0)
            {
                rsListData.MoveFirst();

                LogHelper.LogInformation("create EraList item list", false, false);

                _EraListItems = new System.Collections.Generic.List<EraModels.EraListItem>();

                // Rewinds to the first row immediately before the loop, so no row is skipped.
                rsListData.MoveFirst();

                // The body runs before the EOF test; the RecordCount check above ensures at least
                // one row exists on the first pass.
                do
                {
                    switch (listTypeId)
                    {
                        case EraModels.EraList.enumListType.FuelingEquipmentStatus:

                            _EraListItem = new EraModels.EraListItem
                            {
                                ListItemId = rsListData.Fields["EquipmentStatusId"].Value,
                                Description = rsListData.Fields["Description"].Value.ToString(),
                                Order = rsListData.Fields["DisplayOrder"].Value
                            };

                            _EraListItem.SetAuxiliaryProperty("ChargeReplacementCost", rsListData.Fields["ChargeReplacementCost"].Value);
                            break;

                        case EraModels.EraList.enumListType.FuelingDamageType:

                            // The damage type id goes into ListTypeId rather than ListItemId, and
                            // the inner switch below reads it back; for damage type 4 the Code
                            // comes from the StatusCode column, for any other type from the Code
                            // column.
                            _EraListItem = new EraModels.EraListItem
                            {
                                ListTypeId = rsListData.Fields["DamageTypeId"].Value,
                                Description = rsListData.Fields["Description"].Value.ToString(),
                                Code = rsListData.Fields["DamageTypeId"].Value == 4 ? rsListData.Fields["StatusCode"].Value.ToString() : rsListData.Fields["Code"].Value.ToString()
                            };

                            // DamageId may be database null; ListItemId is set only when a value
                            // is present and otherwise keeps its default.
                            if (!(rsListData.Fields["DamageId"].Value is DBNull))
                            {
                                _EraListItem.ListItemId = rsListData.Fields["DamageId"].Value;
                            }

                            // Damage type 4 adds ShowInRental, type 5 adds the four Requires
                            // flags, types 6 and 7 share DamageItemId, and any other type adds no
                            // auxiliary properties.
                            switch(_EraListItem.ListTypeId)
                            { 
    
                                case 4:

                                    _EraListItem.SetAuxiliaryProperty("ShowInRental", rsListData.Fields["ShowInRental"].Value);
                                    break;

                                case 5:

                                    _EraListItem.SetAuxiliaryProperty("RequiresDamageType", rsListData.Fields["RequiresDamageType"].Value);
                                    _EraListItem.SetAuxiliaryProperty("RequiresDamageArea", rsListData.Fields["RequiresDamageArea"].Value);
                                    _EraListItem.SetAuxiliaryProperty("RequiresVehicleItem", rsListData.Fields["RequiresVehicleItem"].Value);
                                    _EraListItem.SetAuxiliaryProperty("RequiresComment", rsListData.Fields["RequiresComment"].Value);
                                    break;
                                case 6:
                                case 7:

                                    _EraListItem.SetAuxiliaryProperty("DamageItemId", rsListData.Fields["DamageItemId"].Value);
                                    break;

                            }

                            break;

                        case EraModels.EraList.enumListType.Locations:

                            _EraListItem = new EraModels.EraListItem
                            {
                                ListItemId = rsListData.Fields["LocationId"].Value,
                                Code = rsListData.Fields["LocationCode"].Value.ToString(),
                                Description = rsListData.Fields["LocationName"].Value.ToString(),
                            };

                            break;

                        case EraModels.EraList.enumListType.DocMobileLayoutTypes:

                            _EraListItem = new EraModels.EraListItem
                            {
                                ListItemId = rsListData.Fields["MobileAppActionTypeId"].Value,
                                Description = rsListData.Fields["DocItemTypeDescription"].Value.ToString(),
                                Order = rsListData.Fields["DisplayOrder"].Value
                            };

                            // Only StorageLocation and SubItemTypeDescription are converted to
                            // strings; the id columns are passed through as raw field values.
                            _EraListItem.SetAuxiliaryProperty("DocumentItemTypeId", rsListData.Fields["DocumentItemTypeId"].Value);
                            _EraListItem.SetAuxiliaryProperty("StorageLocation", rsListData.Fields["StorageLocation"].Value.ToString());
                            _EraListItem.SetAuxiliaryProperty("SubItemTypeId", rsListData.Fields["SubItemTypeId"].Value);
                            _EraListItem.SetAuxiliaryProperty("SubItemTypeDescription",  rsListData.Fields["SubItemTypeDescription"].Value.ToString());

                            break;

                        default:

                            // Every row of an unmapped list type yields null, so the result is an
                            // empty but non-null item list carrying the caller's status code.
                            _EraListItem = null;
                            break;

                    }

                    if (_EraListItem != null)
                    {
                        _EraListItems.Add(_EraListItem);
                    }

                    // Advancing before the EOF test is what ends the loop after the last row.
                    rsListData.MoveNext();

                } while (rsListData.EOF == false);

                LogHelper.LogInformation("add item list to EraList", false, false);

                _EraList.EraListItems = _EraListItems;

            }
            else
            {
                // EraListItems stays unassigned here, so callers get the EraListEmpty code and no
                // item list.
                _CallStatus.Code = EraModels.CallStatus.enumCallStatus.EraListEmpty;
            }

            LogHelper.LogInformation("assigning CallStatus to EraList", false, false);
            
            // Reached on both paths, so every returned list carries a status.
            _EraList.CallStatus = _CallStatus;

            LogHelper.LogInformation("end", false, false);

            return _EraList;

        }

    }
}
