/*
 * Builds an EraModels.BusinessEvent from ADODB recordsets that the caller has already fetched, one
 * recordset per kind of child data. The event header comes from the first row of rsEvent, and it
 * is only read when no event object is passed in. Roles with their renters and identifications,
 * vehicle events, payments, charges and notes are then attached to whichever event object exists.
 * Roles, vehicle events and notes are picked out by setting each recordset's Filter to the event's
 * EventId, while payments and charges take every row they hold. A CallStatus is always attached,
 * and a blank event is returned in place of null when no event could be found or built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EraRestService.Helpers;

namespace EraRestService {
   #region class BusinessEventHelper
   
   /// <summary>
   /// Has no fields, but its method moves the cursor of each recordset it reads and changes their
   /// Filter property, so callers should not rely on a recordset's position or filter after the
   /// call.
   /// </summary>
   public static class BusinessEventHelper
   {
      #region methods

      //-------------------------------------------------------------------------------------------------------------------
      public static EraModels.BusinessEvent
      ConstructBusinessEvent(EraModels.BusinessEvent be,
                             ADODB.Recordset rsEvent,        ADODB.Recordset rsRoles, ADODB.Recordset rsCustomers,
                             ADODB.Recordset rsIdentifications,
                             ADODB.Recordset rsVehicleEvents, ADODB.Recordset rsVehicles,
                             ADODB.Recordset rsDamage,        ADODB.Recordset rsEquipment, ADODB.Recordset rsPayments,
                             ADODB.Recordset rsCharges,       ADODB.Recordset rsNotes,
                             EraModels.CallStatus.enumCallStatus callStatusCode)
      {
         // Working variables for each list and the item being built. Each list stays null unless
         // its recordset yields at least one row, and RRList is assigned even when it is still
         // null.
         List<EraModels.RentalRole>    RRList = null;      EraModels.RentalRole    RRItem = null;
         EraModels.RentingEntity       RItem  = null;      EraModels.Identification IItem = null;
         List<EraModels.VehicleEvent>  VEList = null;      EraModels.VehicleEvent   VEItem = null;
         List<EraModels.Payment>     PayList  = null;       EraModels.Payment          Pitem = null;
         List<EraModels.Charge>      ChargeList = null;    EraModels.Charge           Ci    = null;
         List<EraModels.Note>        NList    = null;       EraModels.Note             Item  = null;
         // The status passed in is kept unless no event exists, in which case it is replaced with
         // BusinessEventNotFound. The same code is passed down to VehicleEventHelper for each
         // vehicle event.
         EraModels.CallStatus       CS        = new EraModels.CallStatus() { Code = callStatusCode };
         // Shared duplicate flag, reused by both the identification loop and the vehicle event
         // loop; each loop resets it for every row.
         bool                       found     = false;

         LogHelper.LogInformation("start", false, false);

         //only process if valid before processing
         if ( be == null && rsEvent != null && rsEvent.RecordCount > 0 )
         {
            // The header is taken from the first row only, so extra rows in rsEvent are ignored.
            // Later Filter strings read EventId from whichever rsEvent row is current, which is
            // this first row when the header is built here.
            rsEvent.MoveFirst();
         
            LogHelper.LogInformation("create BusinessEvent", false, false);
            // Timestamp is a binary column: BitConverter.ToInt64 reads its first eight bytes as an
            // Int64 in the machine's byte order, and DBNull becomes a null TimeStamp.
            // VehicleGroupReserved is turned into a string, while the other columns are assigned
            // as the recordset returns them.
            be = new EraModels.BusinessEvent()
            {
               EventId            = rsEvent.Fields["EventId"].Value,
               EventStatusId      = (EraModels.BusinessEvent.enumEventStatus)rsEvent.Fields["EventStatusId"].Value,
               IsProvisional      = rsEvent.Fields["IsProvisional"].Value,
               VehicleGroupReserved = rsEvent.Fields["VehicleGroupReserved"].Value.ToString(),
               OwningLocationId   = rsEvent.Fields["OwningLocationId"].Value,
               LocationOutId      = rsEvent.Fields["LocationIdOut"].Value,
               LocationInId       = rsEvent.Fields["LocationIdIn"].Value,
               TimeStamp          = ((rsEvent.Fields["Timestamp"].Value is DBNull)
                                    ? null
                                    : BitConverter.ToInt64(rsEvent.Fields["Timestamp"].Value, 0)
                                    )
            };

            //don't overwrite the fields, just fill in the null bits
            LogHelper.LogInformation("assign values to BusinessEvent", false, false);
            // Date columns are only copied when they hold a value, so DBNull leaves the model's
            // default in place.
            if ( !(rsEvent.Fields["DateTimeIn"].Value is DBNull) )
            {
               be.DateTimeIn = rsEvent.Fields["DateTimeIn"].Value;
            }

            if ( !(rsEvent.Fields["DateTimeOut"].Value is DBNull) )
            {
               be.DateTimeOut = rsEvent.Fields["DateTimeOut"].Value;
            }

            // Reference takes the first usable value in this column order: RentalAgreementNo,
            // ConfirmationNo, QuoteNo, CancellationNo, ExternalNo, ManualRANo, NoShowNo,
            // BulkBookingNo. Each later check only runs while Reference is still empty, so a row
            // with both a ConfirmationNo and a QuoteNo gets the ConfirmationNo. A column holding
            // an empty string leaves Reference empty, so the next column is tried.
            if ( be.Reference.Length == 0 && !(rsEvent.Fields["RentalAgreementNo"].Value is DBNull) )
            {
               be.Reference = rsEvent.Fields["RentalAgreementNo"].Value.ToString();
            }

            if ( be.Reference.Length == 0 && !(rsEvent.Fields["ConfirmationNo"].Value is DBNull) )
            {
               be.Reference = rsEvent.Fields["ConfirmationNo"].Value.ToString();
            }

            if ( be.Reference.Length == 0 && !(rsEvent.Fields["QuoteNo"].Value is DBNull) )
            {
               be.Reference = rsEvent.Fields["QuoteNo"].Value.ToString();
            }

            if ( be.Reference.Length == 0 && !(rsEvent.Fields["CancellationNo"].Value is DBNull) )
            {
               be.Reference = rsEvent.Fields["CancellationNo"].Value.ToString();
            }

            if ( be.Reference.Length == 0 && !(rsEvent.Fields["ExternalNo"].Value is DBNull) )
            {
               be.Reference = rsEvent.Fields["ExternalNo"].Value.ToString();
            }

            if ( be.Reference.Length == 0 && !(rsEvent.Fields["ManualRANo"].Value is DBNull) )
            {
               be.Reference = rsEvent.Fields["ManualRANo"].Value.ToString();
            }

            if ( be.Reference.Length == 0 && !(rsEvent.Fields["NoShowNo"].Value is DBNull) )
            {
               be.Reference = rsEvent.Fields["NoShowNo"].Value.ToString();
            }

            if ( be.Reference.Length == 0 && !(rsEvent.Fields["BulkBookingNo"].Value is DBNull) )
            {
               be.Reference = rsEvent.Fields["BulkBookingNo"].Value.ToString();
            }

         }

         //only process if valid before processing
         if ( be != null )
         {
            LogHelper.LogInformation("add RentalRoles to the BusinessEvent", false, false);
            // Roles are only read when there are customer rows to match them against; rsRoles
            // itself may still be empty after filtering.
            if ( rsRoles != null  && rsCustomers != null && rsCustomers.RecordCount > 0)
            {
               //only process if there are any of these records
               rsRoles.Filter = "EventId = " + rsEvent.Fields["EventId"].Value.ToString();
               // RecordCount here counts only the rows that pass the filter, which is built from
               // the current rsEvent row, for example "EventId = 42".
               if ( rsRoles.RecordCount > 0 )
               {
                  LogHelper.LogInformation("create RentalRole list", false, false);
                  RRList = new List<EraModels.RentalRole>();
                  rsRoles.MoveFirst();
                  // The count check above guarantees at least one row, so the do-while reads a
                  // valid row first. It ends when MoveNext passes the last filtered row and EOF
                  // becomes true.
                  do
                  {
                     //we cannot load roles for primary customers or drivers as no renter id
                     if ( rsRoles.Fields["RenterID"].Value > 0)
                     {
                        LogHelper.LogInformation("create RentingEntity item", false, false);
                        // Setting Filter on an ADO recordset makes the first matching row current.
                        // The RentingEntity below is therefore built from the first customer row
                        // with this RenterID, and any further matches are ignored.
                        rsCustomers.Filter = "RenterID = " + rsRoles.Fields["RenterID"].Value.ToString();
                        //only process if there is a perfect match for this role
                        if ( rsCustomers.RecordCount > 0 )
                        {
                           LogHelper.LogInformation("create RentalRole RentingEntity", false, false);
                           // RenterId is read from the role row rather than from the customer row;
                           // because of the filter, both hold the same value.
                           RItem = new EraModels.RentingEntity()
                           {
                              PrincipalName = rsCustomers.Fields["PrincipalName"].Value,
                              FirstName     = rsCustomers.Fields["FirstName"].Value,
                              RenterId      = rsRoles.Fields["RenterID"].Value,
                              TimeStamp     = ((rsCustomers.Fields["Timestamp"].Value is DBNull)
                                              ? null
                                              : BitConverter.ToInt64
                                                            (rsCustomers.Fields["Timestamp"].Value, 0)
                                              )
                           };
                     
                           // Identifications are optional. When rsIdentifications is null, the
                           // renter's IdentList is left as it was constructed.
                           if ( rsIdentifications != null )
                           {
                              // Filtered by the same RenterID as the customer, then cleared below
                              // so that the next role can set its own filter.
                              rsIdentifications.Filter = "RenterID = " + rsRoles.Fields["RenterID"].Value.ToString();
                              if ( rsIdentifications.RecordCount > 0)
                              {
                                 rsIdentifications.MoveFirst();
                                 do
                                 {
                                    // found is reset for each row and means "already in the list",
                                    // so a repeated IdentID is added only once.
                                    found = false;
                                    // On a new renter IdentList may be null or empty. Either way
                                    // nothing can match, so found stays false.
                                    if ( RItem.IdentList != null && RItem.IdentList.Count > 0)
                                    {
                                       // Compares the current row's IdentID against the
                                       // identifications already added for this renter.
                                       found = RItem.IdentList.Where(id => id.IdentId == rsIdentifications.Fields["IdentID"].Value).FirstOrDefault() != null;
                                    }
               
                                    if ( !found )
                                    {
                                       LogHelper.LogInformation("create Identification item", false, false);
                                       // MembershipNumber is stored as GeneralHelper.MaskText
                                       // returns it for the row's DisplayMask, not as the raw
                                       // column value.
                                       IItem = new EraModels.Identification()
                                       {
                                          IdentId          = rsIdentifications.Fields["IdentID"].Value,
                                          IdentType        = (EraModels.Identification.enumIdentType)rsIdentifications.Fields["IdentType"].Value,
                                          IdentStatus      = (EraModels.Identification.enumIdentStatus)rsIdentifications.Fields["IdentStatus"].Value,
                                          MembershipNumber = GeneralHelper.MaskText(rsIdentifications.Fields["MembershipNumber"].Value.ToString(), rsIdentifications.Fields["DisplayMask"].Value.ToString()),
                                          AllowNotification = rsIdentifications.Fields["AllowNotification"].Value,
                                          AllowUse         = rsIdentifications.Fields["AllowUse"].Value,
                                          TimeStamp        = ((rsIdentifications.Fields["Timestamp"].Value is DBNull)
                                                             ? null
                                                             : BitConverter.ToInt64
                                                                            (rsIdentifications.Fields["Timestamp"].Value, 0)
                                                             )
                                       };
 
 
                                       LogHelper.LogInformation("add Identification to Identification list", false, false);
                                       // The list is created on the first identification that is
                                       // added, so a renter with no identification rows keeps
                                       // whatever IdentList it was constructed with.
                                       if (RItem.IdentList == null) 
									   {
										   RItem.IdentList = new List<EraModels.Identification>();
									   }
                                       RItem.IdentList.Add(IItem);
                                    }
                                    rsIdentifications.MoveNext();
                                 } while (!rsIdentifications.EOF);
                              }
                              //clear the filter on this recordset
                              rsIdentifications.Filter = "";
                           }

                           LogHelper.LogInformation("create RentalRole item", false, false);
                           // RentalRoleType and the role's Timestamp come from the role row, and
                           // the renter built above is attached as Renter.
                           RRItem = new EraModels.RentalRole()
                           {
                              RoleType = (EraModels.RentalRole.enumRoleType)rsRoles.Fields["RentalRoleType"].Value,
                              Renter   = RItem,
                              TimeStamp = ((rsRoles.Fields["Timestamp"].Value is DBNull)
                                          ? null
                                          : BitConverter.ToInt64
                                                        (rsRoles.Fields["Timestamp"].Value, 0)
                                          )
                           };

                           LogHelper.LogInformation("add RentalRole to RentalRole list", false, false);
                           // Only a role whose renter matched a customer row is added.
                           RRList.Add(RRItem);
                        }
                        //clear the filter as we need to reuse it to get the RentingEntity record
                        rsCustomers.Filter = "";
                     }
                     // Roles with a RenterID of zero or less skip straight to here without
                     // touching rsCustomers.
                     rsRoles.MoveNext();
                  } while (!rsRoles.EOF);
               }
                     
               LogHelper.LogInformation("add RentalRole list to BusinessEvent", false, false);
               // Assigned whenever rsRoles and rsCustomers were usable. RRList is null if no role
               // row matched the event, and it is an empty list if roles matched but none of them
               // found a customer.
               be.RRList = RRList;
            }

                  
            LogHelper.LogInformation("add VehicleEvents to the BusinessEvent", false, false);
            // Vehicle events use the same EventId filter. A null rsVehicleEvents leaves VEList on
            // the event untouched.
            if (rsVehicleEvents != null ) 
            {
               rsVehicleEvents.Filter = "EventId = " + rsEvent.Fields["EventId"].Value.ToString();
               if (rsVehicleEvents.RecordCount > 0)
               {
                  LogHelper.LogInformation("create VehicleEvent list", false, false);
                  VEList = new List<EraModels.VehicleEvent>();

                  rsVehicleEvents.MoveFirst();
                  do
                  {
                     found = false;
                     if ( VEList.Count > 0)
                     {
                        // A VehicleEventId that is already in the list is skipped, so repeated
                        // rows for the same vehicle event give a single item, built from the first
                        // of those rows.
                        found = VEList.Where(ve => ve.VehicleEventId == rsVehicleEvents.Fields["VehicleEventId"].Value).FirstOrDefault() != null;
                     }

                     if ( !found )
                     {
                        // VehicleEventHelper is given the current rsVehicleEvents row together
                        // with the vehicle, damage and equipment recordsets, and CS.Code as it
                        // stands at this point.
                        VEItem = VehicleEventHelper.ConstructVehicleEvent(rsVehicleEvents, rsVehicles, rsDamage, rsEquipment, CS.Code);

                        LogHelper.LogInformation("add VehicleEvent to VehicleEvent list", false, false);
                        VEList.Add(VEItem);
                     }
                     rsVehicleEvents.MoveNext();
                  } while (!rsVehicleEvents.EOF);
                  // Clearing the filter makes all rows of rsVehicleEvents visible again after the
                  // loop.
                  rsVehicleEvents.Filter = "";
                  
                  LogHelper.LogInformation("add VehicleEvent list to BusinessEvent", false, false);
                  be.VEList = VEList;
               }
            }
            
            LogHelper.LogInformation("add Payments to the BusinessEvent", false, false);
            // Unlike roles, vehicle events and notes, payments are not filtered by EventId, so
            // every row in rsPayments is attached to this event.
            if ( rsPayments != null && rsPayments.RecordCount > 0)
            {
                LogHelper.LogInformation("create Payment list", false, false);
                PayList  = new List<EraModels.Payment>();
                rsPayments.MoveFirst();
                do
                {
                    LogHelper.LogInformation("create Payment item", false, false);
                    // MOPNumber comes from the MaskedMembershipNumber column, MOPDescription from
                    // PaymentTypeCode and PayorDescription from CardName. Text columns go through
                    // ToString, so a DBNull there becomes an empty string.
                    Pitem  = new EraModels.Payment()
                    {
                        PaymentId  = rsPayments.Fields["PaymentID"].Value,
                        Amount     = rsPayments.Fields["Amount"].Value,
                        CurrencyCode = rsPayments.Fields["CurrencyCode"].Value.ToString(),
                        MOPNumber   = rsPayments.Fields["MaskedMembershipNumber"].Value.ToString(),
                        MOPDescription = rsPayments.Fields["PaymentTypeCode"].Value.ToString(),
                        PayorDescription = rsPayments.Fields["CardName"].Value.ToString(),
                        Confidential = rsPayments.Fields["Confidential"].Value,
                        IdentId     = rsPayments.Fields["IdentId"].Value,
                        TranType    = rsPayments.Fields["TranType"].Value.ToString()
                    };

                    LogHelper.LogInformation("add Payment to Payment list", false, false);
                    PayList.Add(Pitem);
                    rsPayments.MoveNext();
                 } while (!rsPayments.EOF);
                 
                LogHelper.LogInformation("add Payment list to BusinessEvent", false, false);
                // PaymentList is only replaced when at least one payment row exists; otherwise the
                // event keeps its existing value.
                be.PaymentList  = PayList;
            }

            LogHelper.LogInformation("add Charges to the BusinessEvent", false, false);
            // Like payments, charges take every row in the recordset, with no EventId filter.
            if ( rsCharges != null && rsCharges.RecordCount > 0)
            {
                LogHelper.LogInformation("create Charges list", false, false);
                ChargeList = new List<EraModels.Charge>();
                rsCharges.MoveFirst();
                do
                {
                    LogHelper.LogInformation("create Charge item", false, false);
                    // Amount is net plus tax, and AmountPaid is that total minus the outstanding
                    // net and tax balance. For AmountNet 100, AmountTax 20, BalanceNet 40 and
                    // BalanceTax 8, Amount is 120 and AmountPaid is 120 - 48 = 72. The Display
                    // fields are copied as strings next to the numeric values.
                    Ci  = new EraModels.Charge()
                    {
                        Description     = rsCharges.Fields["Description"].Value.ToString(),
                        Amount          = rsCharges.Fields["AmountNet"].Value + rsCharges.Fields["AmountTax"].Value,
                        AmountPaid      = (rsCharges.Fields["AmountNet"].Value + rsCharges.Fields["AmountTax"].Value)
                                        - (rsCharges.Fields["BalanceNet"].Value + rsCharges.Fields["BalanceTax"].Value),
                         DisplayOrder      = rsCharges.Fields["DisplayOrder"].Value.ToString(),
                         DisplayAmountNet  = rsCharges.Fields["DisplayAmountNet"].Value.ToString(),
                         DisplayAmountTax  = rsCharges.Fields["DisplayAmountTax"].Value.ToString(),
                         DisplayBalanceNet = rsCharges.Fields["DisplayBalanceNet"].Value.ToString(),
                         DisplayBalanceTax = rsCharges.Fields["DisplayBalanceTax"].Value.ToString()
                    };

                    LogHelper.LogInformation("add Charge to Charge list", false, false);
                    ChargeList.Add(Ci);
                    rsCharges.MoveNext();
                 } while (!rsCharges.EOF);
                 
                LogHelper.LogInformation("add Charge list to BusinessEvent", false, false);
                be.ChargeList  = ChargeList;
            }

            LogHelper.LogInformation("add Notes to the BusinessEvent", false, false);
            if ( rsNotes != null )
            {
               // Notes are filtered by EventId in the same way as roles and vehicle events.
               rsNotes.Filter = "EventId = " + rsEvent.Fields["EventId"].Value.ToString();
               if (rsNotes.RecordCount > 0)
               {
                  LogHelper.LogInformation("create Notes list", false, false);
                  NList = new List<EraModels.Note>();
                  rsNotes.MoveFirst();
                  do
                  {
                     LogHelper.LogInformation("create Note item", false, false);
                     // NoteEntityTypeId and NoteTypeId are cast to their enums from the raw column
                     // values, and NoteTypeDescription comes from the NoteType column.
                     Item = new EraModels.Note()
                     {
                        NoteId             = rsNotes.Fields["NoteId"].Value,
                        NoteEntityTypeId   = (EraModels.Note.enumNoteEntityType)rsNotes.Fields["NoteEntityTypeId"].Value,
                        NoteEntityId       = rsNotes.Fields["NoteEntityId"].Value,
                        NoteEntity         = rsNotes.Fields["NoteEntity"].Value.ToString(),
                        NoteTypeId         = (EraModels.Note.enumNoteType)rsNotes.Fields["NoteTypeId"].Value,
                        NoteTypeDescription= rsNotes.Fields["NoteType"].Value.ToString(),
                        NoteText           = rsNotes.Fields["NoteText"].Value.ToString(),
                        Priority           = rsNotes.Fields["Priority"].Value,
                        Confidential       = rsNotes.Fields["Confidential"].Value,
                        Active             = rsNotes.Fields["Active"].Value,
                        Visible            = rsNotes.Fields["Visible"].Value,
                        UserName           = rsNotes.Fields["UserName"].Value.ToString()
                     };
                     
                     LogHelper.LogInformation("assign values to Note", false, false);
                     // DateRaised is left at its default when the column is DBNull.
                     if ( !(rsNotes.Fields["DateRaised"].Value is DBNull) )
                     {
                        Item.DateRaised = rsNotes.Fields["DateRaised"].Value;
                     }

                     LogHelper.LogInformation("add Note to Note list", false, false);
                     NList.Add(Item);
                     rsNotes.MoveNext();
                  } while (!rsNotes.EOF);
                  
                  LogHelper.LogInformation("add Note list to BusinessEvent", false, false);
                  be.NoteList  = NList;
               }
            }
         }
         else
         {
            // No event was passed in and rsEvent had no rows, so the caller's status code is
            // replaced and no child recordsets are read.
            CS.Code = EraModels.CallStatus.enumCallStatus.BusinessEventNotFound;
         }

         if ( be == null )
         {
            LogHelper.LogInformation("creating new BusinessEvent as null", false, false);
            // Means the method does not return null: the caller gets an empty event carrying the
            // BusinessEventNotFound status instead.
            be = new EraModels.BusinessEvent();
         }
         
         LogHelper.LogInformation("assigning CallStatus to BusinessEvent", false, false);
         // The status object is attached last so that it reflects any change made to its code
         // above.
         be.CallStatus = CS;

         LogHelper.LogInformation("end", false, false);
         // When a non-null be was passed in, the same object is returned, with child lists
         // replaced wherever rows were found.
         return be;
      }

      #endregion methods
   }
   #endregion
}
