/*
 * Builds one VehicleEvent object graph from up to four ADODB recordsets: the current row of the
 * vehicle-event recordset, the matching vehicle row, that vehicle's damage rows and the event's
 * equipment rows. Control narrows each child recordset with its Filter property, walks the visible
 * rows from the first, skips rows whose id is already in the list, and then clears the damage and
 * equipment filters. The recordsets are shared, mutable inputs, so the method changes their
 * filters and cursor positions as it runs. The result is never null and always carries a
 * CallStatus.
 */
using ADODB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using EraModels;
using EraRestService.Helpers;

namespace EraRestService
{
    /// <summary>
    /// Stateless helper with one entry point that maps ADODB rows into EraModels objects.
    /// </summary>
    public static class VehicleEventHelper
    {
        /// <summary>
        /// Reads only the row the vehicle-event cursor is on now, so the caller must position it
        /// first. The returned status keeps callStatusCode unless no event row is available, in
        /// which case it becomes Warning. Child recordsets may be null; each null one just leaves
        /// its part of the graph empty.
        /// </summary>
        public static VehicleEvent ConstructVehicleEvent(Recordset rsVehicleEvents, Recordset rsVehicles, Recordset rsDamage, Recordset rsEquipment, CallStatus.enumCallStatus callStatusCode) {
            VehicleEvent ve = null;
            Vehicle v = null;
            List<Damage> damageList = null;
            Damage d = null;
            List<EquipmentEvent> equipEventList = null;
            EquipmentEvent equipEvent = null;

            // Created before any reading so every exit path can attach it; only the else branch
            // below changes its code.
            CallStatus cs = new CallStatus() { Code = callStatusCode};

            LogHelper.LogInformation("start");
            // ADO reports a RecordCount of -1 when it cannot count rows, and that case also falls
            // to the Warning branch.
            if (rsVehicleEvents != null && rsVehicleEvents.RecordCount > 0)
            {
                //get vehicle event info & assign to object
                LogHelper.LogInformation("create VehicleEvent");
                // Field.Value comes through COM interop and is converted implicitly on assignment.
                // Nullable columns are checked for DBNull and mapped to null, while the others are
                // assigned as they stand. IsTerminated is derived, being true exactly when
                // DateTerminated holds a value. TimeStamp reads the first eight bytes of the
                // column's byte array as an Int64 in the platform's byte order.
                ve = new VehicleEvent()
                {
                    VehicleEventId = rsVehicleEvents.Fields["VehicleEventId"].Value,
                    EventTypeId = (VehicleEvent.enumVehEventType)rsVehicleEvents.Fields["EventTypeId"].Value,
                    AccessLevel = rsVehicleEvents.Fields["AccessLevel"].Value,
                    DateTimeOut = rsVehicleEvents.Fields["DateTimeOut"].Value is DBNull ? null : rsVehicleEvents.Fields["DateTimeOut"].Value,
                    DateTimeIn = rsVehicleEvents.Fields["DateTimeIn"].Value is DBNull ? null : rsVehicleEvents.Fields["DateTimeIn"].Value,
                    DateTimeTerminated = rsVehicleEvents.Fields["DateTerminated"].Value is DBNull ? null : rsVehicleEvents.Fields["DateTerminated"].Value,
                    IsTerminated = rsVehicleEvents.Fields["DateTerminated"].Value is DBNull ? false : true,
                    FuelOut = rsVehicleEvents.Fields["FuelOut"].Value is DBNull ? null : rsVehicleEvents.Fields["FuelOut"].Value,
                    FuelIn = rsVehicleEvents.Fields["FuelIn"].Value is DBNull ? null : rsVehicleEvents.Fields["FuelIn"].Value,
                    FuelUsed = rsVehicleEvents.Fields["FuelUsed"].Value is DBNull ? null : rsVehicleEvents.Fields["FuelUsed"].Value,
                    MileageOut = rsVehicleEvents.Fields["MileageOut"].Value,
                    MileageIn = rsVehicleEvents.Fields["MileageIn"].Value,
                    Lot = rsVehicleEvents.Fields["CurrentLot"].Value.ToString().Trim(),
                    Comment = rsVehicleEvents.Fields["Comment"].Value.ToString(),
                    StaffUserId = rsVehicleEvents.Fields["StaffUserId"].Value.ToString(),
                    LocationOutId = rsVehicleEvents.Fields["LocationOutId"].Value,
                    LocationInId = rsVehicleEvents.Fields["LocationInId"].Value,
                    Reference = rsVehicleEvents.Fields["RANo"].Value.ToString(),
                    Activated = rsVehicleEvents.Fields["Activated"].Value,
                    TimeStamp = rsVehicleEvents.Fields["Timestamp"].Value is DBNull ? null : BitConverter.ToInt64(rsVehicleEvents.Fields["Timestamp"].Value, 0),
                };
                // The AllowDamage column is optional in the source query. When it is absent, the
                // event defaults to Allow instead of failing on a missing field.
                if (GeneralHelper.ADODBFieldExists(rsVehicleEvents, "AllowDamage"))
                {
                    ve.AllowDamage = (VehicleEvent.enumVehEventAllowDamage)rsVehicleEvents.Fields["AllowDamage"].Value;
                }
                else
                {
                    ve.AllowDamage = VehicleEvent.enumVehEventAllowDamage.Allow;
                }

                //get vehicle info & assign to vehicle object
                if ((rsVehicleEvents.Fields["VehicleId"].Value is DBNull ? 0 : rsVehicleEvents.Fields["VehicleId"].Value) > 0 && rsVehicles != null)
                {
                    // A vehicle is loaded only when the event's VehicleId is non-null, greater
                    // than zero and rsVehicles was supplied. For example, a VehicleId of 42
                    // produces the filter "VehicleId = 42".
                    rsVehicles.Filter = "VehicleId = " + rsVehicleEvents.Fields["VehicleId"].Value.ToString();
                    // When no vehicle row matches, ve.Vehicle stays null. Damage and equipment are
                    // then skipped too, even though equipment hangs off the event and not the
                    // vehicle.
                    if (rsVehicles.RecordCount > 0)
                    {
                        LogHelper.LogInformation("create Vehicle");
                        // Reads the first row the filter leaves visible, which is expected to be
                        // the single match for this id.
                        v = new Vehicle()
                        {
                            VehicleId = rsVehicles.Fields["VehicleId"].Value,
                            PlateNo = rsVehicles.Fields["PlateNumber"].Value.ToString(),
                            Colour = rsVehicles.Fields["Colour"].Value.ToString(),
                            Make = rsVehicles.Fields["ManufacturerName"].Value.ToString(),
                            Model = rsVehicles.Fields["ModelName"].Value.ToString(),
                            Group = rsVehicles.Fields["CurrentSippCode"].Value.ToString(),
                            TankSize = rsVehicles.Fields["TankSize"].Value,
                            TimeStamp = rsVehicles.Fields["Timestamp"].Value is DBNull ? null : BitConverter.ToInt64(rsVehicles.Fields["Timestamp"].Value, 0),
                        };

                        // get damages & assign to damage list in vehicle object
                        if (rsDamage != null)
                        {
                            // Damage is selected by vehicle, not by event. The list therefore
                            // holds every damage row for the vehicle, and each entry records its
                            // own VehicleEventId, which becomes 0 when the column is null.
                            rsDamage.Filter = "VehicleId = " + rsVehicleEvents.Fields["VehicleId"].Value.ToString();
                            if (rsDamage.RecordCount > 0)
                            {
                                LogHelper.LogInformation("create Damage list");
                                damageList = new List<Damage>();
                                // Moving to the first row is needed because setting a filter does
                                // not promise where the cursor sits. The do-while form is safe
                                // only because RecordCount was checked as positive above.
                                rsDamage.MoveFirst();
                                do
                                {
                                    bool damageFound = false;
                                    if (damageList.Count > 0)
                                    {
                                        // Guards against the same damage appearing on several rows
                                        // by scanning the list for an equal DamageID. For example,
                                        // rows with ids 7, 7 and 9 produce two entries, and the
                                        // later row for 7 is ignored.
                                        damageFound = (damageList.Where(dmg => dmg.DamageId == rsDamage.Fields["DamageID"].Value).FirstOrDefault() != null);
                                    }

                                    if (!damageFound)
                                    {
                                        // Nullable id columns map to 0 instead of null, while
                                        // StartDate maps to null.
                                        d = new Damage()
                                        {
                                            DamageId = rsDamage.Fields["DamageID"].Value,
                                            Status = rsDamage.Fields["Status"].Value.ToString(),
                                            VehicleEventId = rsDamage.Fields["VehicleEventID"].Value is DBNull ? 0 : rsDamage.Fields["VehicleEventID"].Value,
                                            Area = rsDamage.Fields["DamageAreaID"].Value is DBNull ? 0 : rsDamage.Fields["DamageAreaID"].Value,
                                            AreaDescription = rsDamage.Fields["LongDamageArea"].Value.ToString(),
                                            Item = rsDamage.Fields["DamageItemID"].Value is DBNull ? 0 : rsDamage.Fields["DamageItemID"].Value,
                                            ItemDescription = rsDamage.Fields["DamageItem"].Value.ToString(),
                                            Type = rsDamage.Fields["DamageTypeID"].Value is DBNull ? 0 : rsDamage.Fields["DamageTypeID"].Value,
                                            TypeDescription = rsDamage.Fields["DamageType"].Value.ToString(),
                                            AccidentType = rsDamage.Fields["AccidentTypeId"].Value is DBNull ? 0 : rsDamage.Fields["AccidentTypeId"].Value,
                                            Comment = rsDamage.Fields["Comment"].Value.ToString(),
                                            Cost = rsDamage.Fields["Cost"].Value,
                                            StartDateTime = rsDamage.Fields["StartDate"].Value is DBNull ? null : rsDamage.Fields["StartDate"].Value,
                                            TimeStamp = rsDamage.Fields["Timestamp"].Value is DBNull ? null : BitConverter.ToInt64(rsDamage.Fields["Timestamp"].Value, 0),
                                        };
                                        LogHelper.LogInformation("add Damage to Damage list");
                                        damageList.Add(d);
                                    }
                                    // Advancing before the EOF test makes sure every filtered row,
                                    // including the last, is visited exactly once.
                                    rsDamage.MoveNext();
                                } while (!rsDamage.EOF);

                                LogHelper.LogInformation("add Damage list to Vehicle");
                                // assign damage object to vehicle object
                                v.DamageList = damageList;
                            }
                            // Clearing the filter makes all rows visible again for whatever uses
                            // rsDamage next. It runs even when no rows matched the filter.
                            rsDamage.Filter = "";
                        }

                        // get equipment & assign to equipment event list in vehicle event
                        if (rsEquipment != null)
                        {
                            // Equipment is keyed by the event's own id, not by the vehicle, so it
                            // only lists items tied to this event.
                            rsEquipment.Filter = "VehicleEventId = " + rsVehicleEvents.Fields["VehicleEventId"].Value.ToString();
                            if (rsEquipment.RecordCount > 0)
                            {
                                LogHelper.LogInformation("create EquipmentEvent");
                                equipEventList = new List<EquipmentEvent>();
                                // Same rewind-then-do-while pattern as the damage loop, and it
                                // relies on the RecordCount check above in the same way.
                                rsEquipment.MoveFirst();
                                do
                                {
                                    bool eqFound = false;
                                    if (equipEventList.Count > 0)
                                    {
                                        // Deduplicates on EquipmentEventId, so repeated rows for
                                        // one equipment event yield a single entry.
                                        eqFound = (equipEventList.Where(eq => eq.EquipmentEventId == rsEquipment.Fields["EquipmentEventId"].Value).FirstOrDefault() != null);
                                    }

                                    if (!eqFound)
                                    {
                                        // Each row also yields a nested Equipment object.
                                        // EventStatusId is cast to the enum directly, with no
                                        // DBNull check, unlike the neighbouring id columns that
                                        // fall back to 0.
                                        equipEvent = new EquipmentEvent()
                                        {
                                            EquipmentEventId = rsEquipment.Fields["EquipmentEventId"].Value,
                                            DateTimeOut = rsEquipment.Fields["EquipmentStartDate"].Value is DBNull ? null : rsEquipment.Fields["EquipmentStartDate"].Value,
                                            DateTimeIn = rsEquipment.Fields["EquipmentEndDate"].Value is DBNull ? null : rsEquipment.Fields["EquipmentEndDate"].Value,
                                            EventStatusId = (EquipmentEvent.enumEventStatus)rsEquipment.Fields["EventStatusId"].Value,
                                            Equipment = new Equipment()
                                            {
                                                EquipmentId = rsEquipment.Fields["EquipmentId"].Value is DBNull ? 0 : rsEquipment.Fields["EquipmentId"].Value,
                                                Description = rsEquipment.Fields["EquipmentTypeName"].Value.ToString(),
                                                Detail = rsEquipment.Fields["EquipmentDescription"].Value.ToString(),
                                                EquipmentTypeId = rsEquipment.Fields["EquipmentTypeId"].Value is DBNull ? 0 : rsEquipment.Fields["EquipmentTypeId"].Value,
                                                Identifier = rsEquipment.Fields["TagCode"].Value.ToString()
                                            },
                                            LocationOutId = rsEquipment.Fields["LocationIdOut"].Value,
                                            LocationInId = rsEquipment.Fields["LocationIdIn"].Value,
                                            ReturnStatusId = rsEquipment.Fields["ReturnStatusId"].Value is DBNull ? 0 : rsEquipment.Fields["ReturnStatusId"].Value,
                                            TimeStamp = rsEquipment.Fields["Timestamp"].Value is DBNull ? null : BitConverter.ToInt64(rsEquipment.Fields["Timestamp"].Value, 0),
                                        };
                                        LogHelper.LogInformation("add EquipmentEvent to EquipmentEvent list");
                                        equipEventList.Add(equipEvent);
                                    }
                                    // Advances the equipment cursor so the loop stops once the
                                    // last filtered row is read.
                                    rsEquipment.MoveNext();
                                } while (!rsEquipment.EOF);

                                LogHelper.LogInformation("add EquipmentEvent list to VehicleEvent");
                                // assign equipment event list to vehicle event object
                                ve.EquipmentEventList = equipEventList;
                            }
                            // Restores the unfiltered view of rsEquipment whether or not any rows
                            // matched.
                            rsEquipment.Filter = "";
                        }

                        // The vehicle, with its damage list if any, is attached only here, inside
                        // the branch where a vehicle row was found.
                        ve.Vehicle = v;
                    }
                }
            }
            else
            {
                // A null or empty event recordset is reported as a Warning, and the caller's
                // status code is overridden.
                cs.Code = CallStatus.enumCallStatus.Warning;
            }

            // ve is still null only when the event recordset was null or empty. Replacing it with
            // an empty VehicleEvent lets callers always read CallStatus from the result.
            if (ve == null) {
                LogHelper.LogInformation("creating new VehicleEvent as null");
                ve = new VehicleEvent();
            }

            LogHelper.LogInformation("assigning CallStatus to VehicleEvent");
            // The status is attached last so that both the populated path and the empty path
            // return it.
            ve.CallStatus = cs;
            LogHelper.LogInformation("end");
            return ve;
        }
    }
}
