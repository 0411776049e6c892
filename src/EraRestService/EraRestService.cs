/*
 * Exposes the service's REST operations by copying incoming model objects into ADODB recordsets on
 * transport structures obtained from component objects, calling those components, and turning
 * their replies back into models through helper classes. Every operation except the fixed test
 * replies first calls LoadSettings, which fills the shared static configuration once per process.
 * All of them except GetUser then, while AuthenticateToken is set, check the request token through
 * TokenHelper and return null when it fails. Write operations keep one order: get an empty update
 * structure, add rows with AddNew, field assignments and Update, call the component's Update, Save
 * or Request, then build a reply only when the returned status passes the check. Each component
 * object is handed to GeneralHelper.ReleaseObject in a finally block, and exceptions are logged,
 * not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.ServiceModel.Web;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using ADODB;
using EraModels;
using EraRestService.Helpers;
using EraRestService.Models;
using Newtonsoft.Json;

namespace EraRestService
{
    /// <summary>
    /// Configuration lives in static fields shared by every instance and request. A value set while
    /// one call loads settings is therefore seen by all later calls in the same process, whichever
    /// operation they reach.
    /// </summary>
    public class EraRestService : IEraRestService
    {
        /// <summary>
        /// When true, each guarded operation calls TokenHelper.Authenticate and returns null on
        /// failure. LoadSettings does not read this flag from settings, so it keeps this initial
        /// value unless other code assigns it. While it is false, the user-name locals keep their
        /// defaults, "UNAUTHENTICATED USER" or an empty string.
        /// </summary>
        public static bool AuthenticateToken = true;
        /// <summary>
        /// Set from the Debug general setting, where only the exact text "1" turns it on.
        /// PostOTARequest forwards it to the OTA transport as the short 1 or 0.
        /// </summary>
        public static bool Debugging = false;
        /// <summary>
        /// Drives the Windows credential checks in GetUser. Never skips domain validation.
        /// DomainOnly validates only names that contain a backslash. Always does the same, and also
        /// refuses names without a domain unless an ADFS token came with the request.
        /// </summary>
        public static enumWinAuthCheck WinAuthCheck = enumWinAuthCheck.waCheck_Never;
        /// <summary>
        /// Decimal places for cydaZa.Event.SetRounding. It is passed there by ref, so the component
        /// receives the static field itself rather than a local copy. The default is 3 when the
        /// RoundingDP setting is absent.
        /// </summary>
        public static short RoundingDP = 3;
        /// <summary>
        /// Passed by value next to RoundingDP. It defaults to 0 when the RoundingMethod setting is
        /// absent.
        /// </summary>
        public static short RoundingMethod = 0;
        /// <summary>
        /// Written into the ProfileName column of each notification row in the mail-dispatch branch
        /// of PutBusinessEvent. It stays an empty string when no profile is configured.
        /// </summary>
        public static string EmailProfile = string.Empty;
        /// <summary>
        /// Default root for uploaded documents, under the system temp directory. LoadSettings may
        /// replace it with the configured DocumentFolder, made absolute. PostSmartRentAction
        /// refuses to write any file whose full path falls outside this folder.
        /// </summary>
        public static string DocumentFolder = Path.Combine(Path.GetTempPath(), "erarestservice-documents");
        /// <summary>
        /// Filled from SettingsHelper.GetAPIAccessors during LoadSettings. Until the first
        /// successful load it stays null.
        /// </summary>
        public static List<APIAccessor> APIAccessors;
        /// <summary>
        /// Makes LoadSettings run its reads only once per process. Because the flag is set as the
        /// very last step, a load that throws part-way leaves it false, and the next request
        /// repeats the whole load.
        /// </summary>
        static bool _settingsLoaded = false;

        /// <summary>
        /// LoadSettings parses the WinAuthCheck setting with Enum.Parse, so the stored text may be
        /// a member name or a number such as "0", "1" or "2". A number with no member, such as "5",
        /// still parses. GetUser then treats it like DomainOnly, because it is neither Never nor
        /// Always.
        /// </summary>
        public enum enumWinAuthCheck
        {
            waCheck_Never = 0,
            waCheck_DomainOnly,
            waCheck_Always
        };

        /// <summary>
        /// Copies general settings into the static fields on first use. Each GetGeneralSetting call
        /// carries the default used when a setting is missing. Malformed text makes Enum.Parse or
        /// Convert.ToInt16 throw, and that exception reaches the calling operation's catch block,
        /// which logs it and returns that operation's failure value.
        /// </summary>
        private void LoadSettings()
        {
            if (_settingsLoaded)
                return;

            SettingsHelper lSettingsHelper = new SettingsHelper();
            // Only the exact string "1" enables debugging; text such as "true" or "yes" leaves it
            // off.
            Debugging = (lSettingsHelper.GetGeneralSetting("Debug","0")=="1");
            WinAuthCheck = (enumWinAuthCheck)Enum.Parse(typeof(enumWinAuthCheck), lSettingsHelper.GetGeneralSetting("WinAuthCheck","0"));
            // Convert.ToInt16 accepts -32768 to 32767. Non-numeric text or a value outside that
            // range throws, and settings are retried on the next request.
            RoundingDP = Convert.ToInt16(lSettingsHelper.GetGeneralSetting("RoundingDP", "3"));
            RoundingMethod = Convert.ToInt16(lSettingsHelper.GetGeneralSetting("RoundingMethod", "0"));
            EmailProfile = lSettingsHelper.GetGeneralSetting("EmailProfile", string.Empty);
            // GetFullPath makes the folder absolute, so it can be compared with the absolute file
            // paths that PostSmartRentAction builds. The current default is passed as the
            // fallback, so an absent setting keeps the temp-folder location.
            DocumentFolder = Path.GetFullPath(lSettingsHelper.GetGeneralSetting("DocumentFolder", DocumentFolder));
            APIAccessors = lSettingsHelper.GetAPIAccessors();
            // Set only after every field has been assigned, so a failed read never leaves some
            // settings loaded and others at their defaults with the flag claiming success.
            _settingsLoaded = true;
        }

        /// <summary>
        /// Saves a business event and its child rows through cydaZa.Event, then returns a model
        /// built from the component's reply. SaveAction picks the path: saAdd and saUpdate send the
        /// event, payment, vehicle-event, damage and equipment rows, while saDispatchMail sends
        /// only the event id and notification rows. Any other action, or a non-csOk update
        /// structure, leaves the result null. On an exception, the caller's own object is returned
        /// with its status set to csError.
        /// </summary>
        public BusinessEvent PutBusinessEvent(string busEventId, BusinessEvent businessEventToSave)
        {
            cydaZa.BusinessEventTransport lUpdBusinessEventTransport;
            cydaZa.BusinessEventTransport lReturnBusinessEventTransport;
            int lId = Convert.ToInt32(busEventId);
            cydaZa.Event oBusinessEventW = null;
            cydaZa.UserData lUserData;
            Recordset lrsBusinessEvents = null;
            Recordset lrsVehicleEvents = null;
            Recordset lrsEquipmentEvents = null;
            Recordset lrsDamage = null;
            Recordset lrsPayments = null;
            Recordset lrsNotifications = null;
            // Becomes the UserId and the UpdatedBy columns when token checks are off and no
            // authenticated name replaces it.
            string userName = "UNAUTHENTICATED USER";
            string clientApplication = string.Empty;
            BusinessEvent lReturnBusinessEvent = null;
            int lLoggedInLocationId = 0;

            // Setting a field on these locals before they are ever assigned compiles only because
            // the transports are value types. Both start at csFatalError, so a transport the
            // component never fills reads as a failure.
            lUpdBusinessEventTransport.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);
            lReturnBusinessEventTransport.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);
            
            try
            {
                LoadSettings();
                LogHelper.LogInformation("start");

                if (AuthenticateToken)
                {
                    // The resource and verb strings name the permission being checked. A failed
                    // check returns null before any component is created, and the finally block
                    // still runs with oBusinessEventW still null.
                    var authResult = TokenHelper.Authenticate(HttpContext.Current.Request, "BusinessEvent", "Put");

                    if (authResult.Authenticated)
                    {
                        userName = authResult.UserName;
                        // The token's location becomes UserData.LocationId, while OwningLocationId
                        // below comes from the request body.
                        lLoggedInLocationId = authResult.LoggedInLocationId;
                        clientApplication = authResult.ClientApplication;
                    }
                    else
                    {
                        return null;
                    }
                }

                LogHelper.LogInformation("instantiating cydaZa.Event");
                oBusinessEventW = new cydaZa.Event();
                // Rounding is applied to the new component before any transport is requested from
                // it or saved through it.
                oBusinessEventW.SetRounding(ref RoundingDP, RoundingMethod);

                LogHelper.LogInformation("calling cydaZa.GetBusinessEventTransport");
                lUpdBusinessEventTransport = oBusinessEventW.GetBusinessEventTransport();

                // Only an exact csOk continues. Any other status skips the whole switch, and the
                // method returns null after logging the end.
                if (lUpdBusinessEventTransport.CallStatus == Convert.ToInt16(CallStatus.enumCallStatus.csOk))
                {
                    // EventId and the save action are set on the transport itself, in addition to
                    // the recordset row built below.
                    lUpdBusinessEventTransport.EventId = businessEventToSave.EventId;
                    lUpdBusinessEventTransport.UpdateAction = Convert.ToInt16(businessEventToSave.SaveAction);

                    lUserData = new cydaZa.UserData();
                    lUserData.UserId = userName;
                    lUserData.LocationId = lLoggedInLocationId;
                    lUserData.OwningLocationId = businessEventToSave.OwningLocationId;
                    lUserData.LanguageId = 1;
                    // The stamp uses local time. The DateLastUpdated columns further down instead
                    // take DateTime.Now and only relabel it as UTC with SpecifyKind, which changes
                    // no digits.
                    lUserData.DateTimeStamp = DateTime.Now;
                    lUserData.ClientApplication = clientApplication;
                    lUpdBusinessEventTransport.UserData = lUserData;

                    // The switch has no default branch. An unlisted SaveAction reaches no
                    // component call and returns null.
                    switch (businessEventToSave.SaveAction)
                    {
                        case BusinessEvent.enumSaveAction.saAdd:
                        case BusinessEvent.enumSaveAction.saUpdate:
                            LogHelper.LogInformation("constructing the BusinessEvent Transport object");
                            // These are references to the transport's own recordsets, so rows
                            // added through the locals are the rows that cydaZa.Event.Update later
                            // receives.
                            lrsBusinessEvents = lUpdBusinessEventTransport.rsBusinessEvent;
                            lrsVehicleEvents = lUpdBusinessEventTransport.rsVehicleEvents;
                            lrsEquipmentEvents = lUpdBusinessEventTransport.rsEquipmentEvents;
                            lrsDamage = lUpdBusinessEventTransport.rsDamage;
                            lrsPayments = lUpdBusinessEventTransport.rsPayments;

                            LogHelper.LogInformation("adding the BusinessEvent data");
                            lrsBusinessEvents.AddNew();
                            lrsBusinessEvents.Fields["EventId"].Value = businessEventToSave.EventId;
                            lrsBusinessEvents.Fields["EventStatusId"].Value = businessEventToSave.EventStatusId;
                            lrsBusinessEvents.Fields["LocationIdOut"].Value = businessEventToSave.LocationOutId;
                            lrsBusinessEvents.Fields["LocationIdIn"].Value = businessEventToSave.LocationInId;
                            // Dates are stored as text in yyyy-MM-dd HH:mm, so seconds are
                            // dropped. A time of 14:05:37 is stored as 14:05.
                            lrsBusinessEvents.Fields["DateTimeOut"].Value = string.Format("{0:yyyy-MM-dd HH:mm}", businessEventToSave.DateTimeOut);
                            lrsBusinessEvents.Fields["DateTimeIn"].Value = string.Format("{0:yyyy-MM-dd HH:mm}", businessEventToSave.DateTimeIn);
                            lrsBusinessEvents.Fields["Comment"].Value = businessEventToSave.Comment;
                            lrsBusinessEvents.Fields["IsProvisional"].Value = businessEventToSave.IsProvisional;
                            // A null TranType is written as an empty string. The child loops below
                            // instead skip any row whose TranType is null or empty.
                            lrsBusinessEvents.Fields["TranType"].Value = businessEventToSave.TranType == null ? string.Empty : businessEventToSave.TranType;
                            lrsBusinessEvents.Fields["UpdatedBy"].Value = userName;
                            // BitConverter.GetBytes turns the timestamp number into bytes in the
                            // machine's byte order. The array length follows the numeric type of
                            // the TimeStamp property.
                            lrsBusinessEvents.Fields["TimeStamp"].Value = System.BitConverter.GetBytes(businessEventToSave.TimeStamp);
                            // Each AddNew and Update pair appends exactly one event row, and only
                            // one is added in this branch.
                            lrsBusinessEvents.Update();

                            // A null payment list is allowed and simply sends no payment rows.
                            if (businessEventToSave.PaymentList != null)
                            {
                                LogHelper.LogInformation("adding the Payment data");
                                foreach (Payment lPayment in businessEventToSave.PaymentList)
                                {
                                    // Only payments marked "I" are sent; any other TranType, null
                                    // included, is passed over. The vehicle, damage and equipment
                                    // loops below instead accept any non-empty TranType.
                                    if (lPayment.TranType == "I")
                                    {
                                        lrsPayments.AddNew();
                                        lrsPayments.Fields["IdentId"].Value = lPayment.IdentId;
                                        lrsPayments.Fields["Amount"].Value = lPayment.Amount;
                                        lrsPayments.Fields["TranType"].Value = lPayment.TranType;
                                        lrsPayments.Fields["DateLastUpdated"].Value = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                                        lrsPayments.Fields["UpdatedBy"].Value = userName;
                                        lrsPayments.Fields["TimeStamp"].Value = System.BitConverter.GetBytes(lPayment.TimeStamp);
                                        lrsPayments.Update();
                                    }
                                }
                            }

                            if (businessEventToSave.VEList != null)
                            {
                                LogHelper.LogInformation("adding the VehicleEvent data");
                                foreach (VehicleEvent lVehicleEvent in businessEventToSave.VEList)
                                {
                                    // Vehicle events with a null or empty TranType are skipped.
                                    // Their damage and equipment children are skipped too, since
                                    // those loops sit inside this check.
                                    if (lVehicleEvent.TranType != "" && lVehicleEvent.TranType != null)
                                    {
                                        lrsVehicleEvents.AddNew();
                                        lrsVehicleEvents.Fields["VehicleEventId"].Value = lVehicleEvent.VehicleEventId;
                                        // When no vehicle is attached, VehicleId is left unset and
                                        // the damage block below is not entered.
                                        if (lVehicleEvent.Vehicle != null)
                                        {
                                            lrsVehicleEvents.Fields["VehicleId"].Value = lVehicleEvent.Vehicle.VehicleId;
                                        }
                                        lrsVehicleEvents.Fields["DateTimeOut"].Value = lVehicleEvent.DateTimeOut;
                                        lrsVehicleEvents.Fields["DateTimeIn"].Value = lVehicleEvent.DateTimeIn;
                                        lrsVehicleEvents.Fields["DateTerminated"].Value = lVehicleEvent.DateTimeTerminated;
                                        lrsVehicleEvents.Fields["LocationOutId"].Value = lVehicleEvent.LocationOutId;
                                        lrsVehicleEvents.Fields["LocationInId"].Value = lVehicleEvent.LocationInId;
                                        lrsVehicleEvents.Fields["MileageIn"].Value = lVehicleEvent.MileageIn;
                                        lrsVehicleEvents.Fields["FuelIn"].Value = lVehicleEvent.FuelIn;
                                        lrsVehicleEvents.Fields["FuelUsed"].Value = lVehicleEvent.FuelUsed;
                                        // Lot is trimmed and then cut to the column's DefinedSize.
                                        // For a 10-character column, " A1234567890XY " trims to 13
                                        // characters and is stored as "A123456789". A null Lot
                                        // throws here and sends the whole save into the catch
                                        // block.
                                        lrsVehicleEvents.Fields["CurrentLot"].Value = (lVehicleEvent.Lot.Trim().Length > lrsVehicleEvents.Fields["CurrentLot"].DefinedSize) ? lVehicleEvent.Lot.Trim().Substring(0, lrsVehicleEvents.Fields["CurrentLot"].DefinedSize) : lVehicleEvent.Lot.Trim();
                                        lrsVehicleEvents.Fields["Comment"].Value = lVehicleEvent.Comment;
                                        lrsVehicleEvents.Fields["TranType"].Value = lVehicleEvent.TranType == null ? string.Empty : lVehicleEvent.TranType;
                                        lrsVehicleEvents.Fields["DateLastUpdated"].Value = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                                        lrsVehicleEvents.Fields["UpdatedBy"].Value = userName;
                                        lrsVehicleEvents.Fields["TimeStamp"].Value = System.BitConverter.GetBytes(lVehicleEvent.TimeStamp);
                                        lrsVehicleEvents.Update();

                                        if (lVehicleEvent.Vehicle != null)
                                        {
                                            if (lVehicleEvent.Vehicle.DamageList != null)
                                            {
                                                LogHelper.LogInformation("adding the Damage data");
                                                // Each damage row takes VehicleId from the parent
                                                // vehicle and EventId from the vehicle event just
                                                // added, linking it to that row.
                                                foreach (Damage lDamage in lVehicleEvent.Vehicle.DamageList)
                                                {
                                                    if (lDamage.TranType != "" && lDamage.TranType != null)
                                                    {
                                                        lrsDamage.AddNew();
                                                        lrsDamage.Fields["DamageId"].Value = lDamage.DamageId;
                                                        lrsDamage.Fields["VehicleId"].Value = lVehicleEvent.Vehicle.VehicleId;
                                                        lrsDamage.Fields["EventId"].Value = lVehicleEvent.VehicleEventId;
                                                        lrsDamage.Fields["Status"].Value = lDamage.Status;
                                                        // A missing StartDateTime defaults to the current
                                                        // local time labelled as UTC.
                                                        lrsDamage.Fields["StartDate"].Value = !lDamage.StartDateTime.HasValue ? DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc) : lDamage.StartDateTime;
                                                        lrsDamage.Fields["DamageAreaId"].Value = lDamage.Area;
                                                        lrsDamage.Fields["DamageTypeId"].Value = lDamage.Type;
                                                        lrsDamage.Fields["DamageItemId"].Value = lDamage.Item;
                                                        lrsDamage.Fields["AccidentTypeId"].Value = lDamage.AccidentType;
                                                        lrsDamage.Fields["Cost"].Value = lDamage.Cost;
                                                        lrsDamage.Fields["Comment"].Value = lDamage.Comment;
                                                        lrsDamage.Fields["TranType"].Value = lDamage.TranType == null ? string.Empty : lDamage.TranType;
                                                        // Fields are looked up by name at run time, so the
                                                        // spelling must match the recordset exactly. Here
                                                        // that is LastUpDatedBy, not the UpdatedBy used on
                                                        // the event rows.
                                                        lrsDamage.Fields["LastUpDatedBy"].Value = userName;
                                                        lrsDamage.Fields["TimeStamp"].Value = System.BitConverter.GetBytes(lDamage.TimeStamp);
                                                        lrsDamage.Update();
                                                    }
                                                }
                                            }

                                        }

                                        // Equipment events hang off each vehicle event and are
                                        // added whether or not a vehicle is attached. Their rows
                                        // carry no reference back to the vehicle event.
                                        if (lVehicleEvent.EquipmentEventList != null)
                                        {
                                            LogHelper.LogInformation("adding the Equipment data");
                                            foreach (EquipmentEvent lEquipmentEvent in lVehicleEvent.EquipmentEventList)
                                            {
                                                if (lEquipmentEvent.TranType != "" && lEquipmentEvent.TranType != null)
                                                {
                                                    lrsEquipmentEvents.AddNew();
                                                    lrsEquipmentEvents.Fields["EquipmentEventId"].Value = lEquipmentEvent.EquipmentEventId;
                                                    lrsEquipmentEvents.Fields["ReturnStatusId"].Value = lEquipmentEvent.ReturnStatusId;
                                                    lrsEquipmentEvents.Fields["ChargeReplacementCost"].Value = lEquipmentEvent.ChargeReplacementCost;
                                                    lrsEquipmentEvents.Fields["TranType"].Value = lEquipmentEvent.TranType == null ? string.Empty : lEquipmentEvent.TranType;
                                                    lrsEquipmentEvents.Fields["DateLastUpdated"].Value = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                                                    lrsEquipmentEvents.Fields["LastUpDatedBy"].Value = userName;
                                                    lrsEquipmentEvents.Fields["TimeStamp"].Value = System.BitConverter.GetBytes(lEquipmentEvent.TimeStamp);
                                                    lrsEquipmentEvents.Update();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            LogHelper.LogInformation("calling cydaZa.Save");
                            // The filled transport goes to Update by ref, and the reply comes back
                            // as a separate transport whose status decides whether a model is
                            // built.
                            lReturnBusinessEventTransport = oBusinessEventW.Update(ref lUpdBusinessEventTransport);

                            // Any status other than csFatalError, csError included, still builds a
                            // reply carrying that status back to the caller.
                            if (lReturnBusinessEventTransport.CallStatus != Convert.ToInt16(CallStatus.enumCallStatus.csFatalError))
                            {
                                lrsPayments = lReturnBusinessEventTransport.rsPayments;
                                // Only payments and the charge balance are read from the reply.
                                // The submitted event goes in as the first argument, and every
                                // other recordset argument is null.
                                Recordset lrsChargeBalance = lReturnBusinessEventTransport.rsChargeBalance;
                                LogHelper.LogInformation("calling ConstructBusinessEvent");
                                lReturnBusinessEvent = BusinessEventHelper.ConstructBusinessEvent(businessEventToSave, null, null, null, null, null, null, null, null, lrsPayments, lrsChargeBalance, null, (CallStatus.enumCallStatus)lReturnBusinessEventTransport.CallStatus);
                                if (lReturnBusinessEvent == null)
                                {
                                    LogHelper.LogInformation("business event not constructed");
                                }
                                else
                                {
                                    // CloseActions is copied from the reply only when construction
                                    // produced a model.
                                    lReturnBusinessEvent.CloseActions = lReturnBusinessEventTransport.CloseActions;
                                }
                            }
                            break;

                        // Mail dispatch sends an event row that holds only EventId, plus one
                        // notification row for each entry marked "I". Entries with any other
                        // TranType are ignored.
                        case BusinessEvent.enumSaveAction.saDispatchMail:
                            LogHelper.LogInformation("constructing the BusinessEvent Transport object");
                            lrsBusinessEvents = lUpdBusinessEventTransport.rsBusinessEvent;
                            lrsNotifications = lUpdBusinessEventTransport.rsNotifications;

                            LogHelper.LogInformation("adding the BusinessEvent data");
                            lrsBusinessEvents.AddNew();
                            lrsBusinessEvents.Fields["EventId"].Value = businessEventToSave.EventId;
                            lrsBusinessEvents.Update();

                            if (businessEventToSave.NotificationList != null)
                            {
                                LogHelper.LogInformation("adding the Notification data");
                                foreach (Notification lNotification in businessEventToSave.NotificationList)
                                {
                                    if (lNotification.TranType == "I")
                                    {
                                        lrsNotifications.AddNew();
                                        lrsNotifications.Fields["Recipient_RenterId"].Value = lNotification.RenterId;
                                        lrsNotifications.Fields["Recipient_EntityId"].Value = lNotification.NotificationEntityId;
                                        lrsNotifications.Fields["Recipient_NotificationTypeId"].Value = lNotification.NotificationType;
                                        lrsNotifications.Fields["Recipient_Data"].Value = lNotification.Description;
                                        lrsNotifications.Fields["ProfileName"].Value = EmailProfile;
                                        lrsNotifications.Fields["OutputType"].Value = 2;
                                        lrsNotifications.Fields["OutputItem_Type"].Value = lNotification.NotificationItemType;
                                        lrsNotifications.Fields["OutputItem_EventId"].Value = businessEventToSave.EventId;
                                        lrsNotifications.Fields["OutputItem_KeyId"].Value = businessEventToSave.EventId;
                                        lrsNotifications.Update();
                                    }
                                }
                            }

                            LogHelper.LogInformation("calling cydaZa.Save");
                            lReturnBusinessEventTransport = oBusinessEventW.Update(ref lUpdBusinessEventTransport);
                            if (lReturnBusinessEventTransport.CallStatus != Convert.ToInt16(CallStatus.enumCallStatus.csFatalError))
                            {
                                LogHelper.LogInformation("calling ConstructBusinessEvent");
                                lReturnBusinessEvent = BusinessEventHelper.ConstructBusinessEvent(businessEventToSave, null, null, null, null, null, null, null, null, null, null, null, (CallStatus.enumCallStatus)lReturnBusinessEventTransport.CallStatus);
                                if (lReturnBusinessEvent == null)
                                {
                                    LogHelper.LogInformation("business event not constructed");
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The caller's own object comes back, marked csError, so the client receives its
                // submitted data with an error status instead of null.
                lReturnBusinessEvent = businessEventToSave;
                lReturnBusinessEvent.CallStatus.Code = CallStatus.enumCallStatus.csError;
                LogHelper.LogError(ex.Message, true);
            }
            finally
            {
                // Runs on every exit, including the early return after failed authentication, when
                // the component was never created.
                GeneralHelper.ReleaseObject(oBusinessEventW);
            }
            LogHelper.LogInformation("end");
            return lReturnBusinessEvent;
        }

        /// <summary>
        /// Returns one EraList per requested type id, in request order, from a single
        /// dravaLia.Friday.GetLists call. The id text is pipe-separated: "3|7" asks for types 3 and
        /// 7. The whole string goes to the component unchanged, and the split parts decide how each
        /// returned recordset is interpreted. Lists that fail to construct are left out, and after
        /// an exception the lists already built are still returned.
        /// </summary>
        public List<EraList> GetLists(string eraListTypeIds)
        {
            dravaLia.ListsTransport lReturnTranslist;
            List<EraList> lEraLists = new List<EraList>();
            dravaLia.Friday oListW = null;
            object[] lListRecordsets;
            Recordset lrsList = null;
            string[] lEraListTypeIds = null;
            var lSize = 0;

            // The transport is a value type, so its status field can be preset to csFatalError
            // before the component fills it.
            lReturnTranslist.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);

            try
            {
                LoadSettings();
                LogHelper.LogInformation("start");

                if (AuthenticateToken)
                {
                    // A failed check returns null, not an empty list, so callers can tell refusal
                    // from a request that found nothing.
                    var authResult = TokenHelper.Authenticate(HttpContext.Current.Request, "List", "Get");

                    if (!authResult.Authenticated)
                    {
                        return null;
                    }
                }

                // Split never returns an empty array: an empty string gives one empty element,
                // which later makes Convert.ToInt32 throw. A null argument throws here, and both
                // cases end in the catch block with an empty list.
                lEraListTypeIds = eraListTypeIds.Split(new char[] { '|' });

                lSize = lEraListTypeIds.Length;
                if (lSize > 0)
                {
                    LogHelper.LogInformation("instantiating dravaLia");
                    oListW = new dravaLia.Friday();

                    LogHelper.LogInformation("calling dravaLia.GetLists");
                    // The original pipe-separated string is passed through rather than the split
                    // array.
                    lReturnTranslist = oListW.GetLists(eraListTypeIds, 1);

                    if (lReturnTranslist.CallStatus != Convert.ToInt16(CallStatus.enumCallStatus.csFatalError))
                    {
                        // rsLists holds an object array, and the loop pairs element i with
                        // requested id i. If the component returns fewer elements than there are
                        // ids, indexing throws, and only the lists added before that point are
                        // returned.
                        lListRecordsets = (object[])lReturnTranslist.rsLists;
                        for (int i = 0; i < lSize; i++)
                        {
                            lrsList = (Recordset)lListRecordsets[i];

                            LogHelper.LogInformation("calling ConstructEraList");
                            // The id text becomes an int and is then cast to the list-type enum. A
                            // number with no matching member still casts without error and is
                            // handed to the helper as is.
                            var lEraList = EraListHelper.ConstructEraList((EraList.enumListType)Convert.ToInt32(lEraListTypeIds[i]), lrsList, (CallStatus.enumCallStatus)lReturnTranslist.CallStatus);

                            // A null list is logged and skipped, so the returned list can be
                            // shorter than the number of ids requested.
                            if (lEraList == null)
                            {
                                LogHelper.LogInformation("eraList not constructed");
                            }
                            else
                            {
                                LogHelper.LogInformation("eraList " + lEraListTypeIds[i] + " constructed ok");
                                lEraLists.Add(lEraList);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message, true);
            }
            finally
            {
                GeneralHelper.ReleaseObject(oListW);
            }
            LogHelper.LogInformation("end");
            return lEraLists;
        }

        /// <summary>
        /// Fetches the open inventory check for the location id through
        /// symeTro.Inventory.GetOpenCheck and converts it with InventoryCheckHelper. The three
        /// strings are converted before the try block. A non-numeric id, or init or getLists text
        /// other than true or false in any letter case, throws straight to the caller. Null strings
        /// become 0 or false.
        /// </summary>
        public InventoryCheck GetInventoryCheck(string id, string init, string getLists)
        {
            symeTro.InventoryCheckTransport lReturnInventoryCheckTransport;
            InventoryCheck lInventoryCheck = null;
            int lLocationId = Convert.ToInt32(id);
            bool lInit = Convert.ToBoolean(init);
            bool lGetLists = Convert.ToBoolean(getLists);
            symeTro.Inventory oInventoryCheckW = null;
            string userName = string.Empty;
            string clientApplication = string.Empty;

            try
            {
                LoadSettings();
                LogHelper.LogInformation(" start");

                if (AuthenticateToken)
                {
                    var authResult = TokenHelper.Authenticate(HttpContext.Current.Request, "InventoryCheck", "Get");

                    if (authResult.Authenticated)
                    {
                        userName = authResult.UserName;
                        // The user name and client application come from the token. When token
                        // checks are off, both stay empty strings.
                        clientApplication = authResult.ClientApplication;
                    }
                    else
                    {
                        return null;
                    }
                }

                LogHelper.LogInformation("instantiating symeTro");
                oInventoryCheckW = new symeTro.Inventory();

                LogHelper.LogInformation("calling symeTro.GetOpenCheck");

                lReturnInventoryCheckTransport = oInventoryCheckW.GetOpenCheck(lLocationId, lInit, userName, lGetLists, 1, 6, -1,clientApplication);

                // Only csOk builds a model; any other status returns null.
                if (lReturnInventoryCheckTransport.CallStatus == Convert.ToInt16(CallStatus.enumCallStatus.csOk))
                {
                    LogHelper.LogInformation("calling ConstructInventoryCheck");
                    lInventoryCheck = InventoryCheckHelper.ConstructInventoryCheck(lReturnInventoryCheckTransport);
                    if (lInventoryCheck == null)
                    {
                        LogHelper.LogInformation("ic not constructed");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message, true);
            }
            finally
            {
                GeneralHelper.ReleaseObject(oInventoryCheckW);
            }
            LogHelper.LogInformation("end");
            return lInventoryCheck;
        }

        /// <summary>
        /// Saves an inventory check header and its items through symeTro.Inventory, then returns
        /// the check rebuilt from the save reply. Unlike the read operations, failures after
        /// authentication mostly return a new InventoryCheck marked csError instead of null: both
        /// when construction yields nothing and when an exception occurs. A csFatalError from
        /// GetUpdateStructure or from Save still returns null.
        /// </summary>
        public InventoryCheck PutInventoryCheck(string id, InventoryCheck inventoryCheckToSave)
        {
            symeTro.InventoryCheckTransport lReturnInventoryCheckTransport;
            symeTro.InventoryCheckTransport lUpdInventoryCheckTransport;
            // Converted before the try block, so a non-numeric id throws to the caller before
            // settings are even loaded.
            int lId = Convert.ToInt32(id);
            symeTro.Inventory oInventoryCheckW = null;
            Recordset lrsInventoryCheck = null;
            Recordset lrsInventoryCheckItems = null;
            // Used for UserData.UserId when token checks are off. The row-level LastUpdatedBy
            // columns come from the request body instead.
            string userName = "UNAUTHENTICATED USER";
            string clientApplication = string.Empty;
            InventoryCheck lReturnInventoryCheck = null;

            lReturnInventoryCheckTransport.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);
            lUpdInventoryCheckTransport.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);

            try
            {
                LoadSettings();
                LogHelper.LogInformation("start");

                if (AuthenticateToken)
                {
                    var authResult = TokenHelper.Authenticate(HttpContext.Current.Request, "InventoryCheck", "Put");

                    if (authResult.Authenticated)
                    {
                        userName = authResult.UserName;
                        clientApplication = authResult.ClientApplication;
                    }
                    else
                    {
                        return null;
                    }
                }

                LogHelper.LogInformation("instantiating symeTro");
                oInventoryCheckW = new symeTro.Inventory();

                LogHelper.LogInformation("calling symeTro.GetUpdateStructure");
                lUpdInventoryCheckTransport = oInventoryCheckW.GetUpdateStructure();

                // Any status except csFatalError continues here, whereas GetInventoryCheck
                // requires an exact csOk.
                if (lUpdInventoryCheckTransport.CallStatus != Convert.ToInt16(CallStatus.enumCallStatus.csFatalError))
                {
                    LogHelper.LogInformation("constructing the InventoryCheck Transport object");
                    lrsInventoryCheck = lUpdInventoryCheckTransport.rsInventoryCheck;
                    lrsInventoryCheckItems = lUpdInventoryCheckTransport.rsInventoryCheckItems;

                    LogHelper.LogInformation("adding the InventoryCheck data");
                    lrsInventoryCheck.AddNew();
                    lrsInventoryCheck.Fields["InventoryCheckId"].Value = inventoryCheckToSave.InventoryCheckId;
                    lrsInventoryCheck.Fields["LocationId"].Value = inventoryCheckToSave.LocationId;
                    lrsInventoryCheck.Fields["CheckStatusId"].Value = inventoryCheckToSave.StatusId;
                    // A blank or whitespace-only completer name leaves CompletedBy unset. A null
                    // name throws and the caller receives a csError check.
                    if (inventoryCheckToSave.CompleterName.Trim().Length > 0)
                    {
                        lrsInventoryCheck.Fields["CompletedBy"].Value = inventoryCheckToSave.CompleterName;
                    }
                    // A CompletionDateTime equal to DateTime.MinValue, the value of an unset
                    // DateTime, leaves CompletedDate unset.
                    if (inventoryCheckToSave.CompletionDateTime != null && inventoryCheckToSave.CompletionDateTime != DateTime.MinValue)
                    {
                        if (inventoryCheckToSave.CompletionDateTime != null)
                        {
                            lrsInventoryCheck.Fields["CompletedDate"].Value = inventoryCheckToSave.CompletionDateTime;
                        }
                    }
                    // EnhancedCheck and OverrideOnFailure are fixed here and are not taken from
                    // the request.
                    lrsInventoryCheck.Fields["EnhancedCheck"].Value = false;
                    lrsInventoryCheck.Fields["LastUpdatedBy"].Value = inventoryCheckToSave.LastUpdatedBy;
                    lrsInventoryCheck.Fields["OverrideOnFailure"].Value = true;
                    lrsInventoryCheck.Fields["TranType"].Value = inventoryCheckToSave.TranType == null ? string.Empty : inventoryCheckToSave.TranType;
                    lrsInventoryCheck.Update();

                    LogHelper.LogInformation("adding the Inventory Check Items data");
                    // Items must be present: a null list throws and the catch returns a csError
                    // check. Items with a null or empty TranType are not sent.
                    foreach (InventoryCheckItem icItem in inventoryCheckToSave.Items)
                    {
                        if (icItem.TranType != "" && icItem.TranType != null)
                        {
                            lrsInventoryCheckItems.AddNew();
                            lrsInventoryCheckItems.Fields["TranType"].Value = icItem.TranType;
                            // Each item row is tied to the header through the check id from the
                            // request body.
                            lrsInventoryCheckItems.Fields["InventoryCheckId"].Value = inventoryCheckToSave.InventoryCheckId;
                            lrsInventoryCheckItems.Fields["InventoryCheckItemId"].Value = icItem.InventoryCheckItemId;
                            lrsInventoryCheckItems.Fields["ItemTypeId"].Value = icItem.ItemType;
                            lrsInventoryCheckItems.Fields["EntityId"].Value = icItem.EntityId;
                            lrsInventoryCheckItems.Fields["TagCode"].Value = icItem.TagCode;
                            lrsInventoryCheckItems.Fields["ItemCode"].Value = icItem.ItemCode;
                            lrsInventoryCheckItems.Fields["PrimaryDescription"].Value = icItem.PrimaryDescription;
                            lrsInventoryCheckItems.Fields["SubDescription"].Value = icItem.SubDescription;
                            lrsInventoryCheckItems.Fields["ItemStatusId"].Value = 1;
                            lrsInventoryCheckItems.Fields["StatusId_Created"].Value = icItem.EntityStatus_Created;
                            lrsInventoryCheckItems.Fields["StatusId_Checked"].Value = icItem.EntityStatus_Checked;
                            lrsInventoryCheckItems.Fields["CheckedBy"].Value = icItem.ItemCheckUserName;
                            // Same rule as the header date: an item date equal to
                            // DateTime.MinValue leaves CheckedDate unset.
                            if (icItem.ItemCheckDateTime != null && icItem.ItemCheckDateTime != DateTime.MinValue)
                            {
                                if (icItem.ItemCheckDateTime != null)
                                {
                                    lrsInventoryCheckItems.Fields["CheckedDate"].Value = icItem.ItemCheckDateTime;
                                }
                            }
                            lrsInventoryCheckItems.Fields["Actioned"].Value = 0;
                            lrsInventoryCheckItems.Fields["Comment"].Value = icItem.Comment;
                            lrsInventoryCheckItems.Fields["Scanned"].Value = icItem.Scanned;
                            lrsInventoryCheckItems.Fields["SystemGen"].Value = icItem.SystemGenerated;
                            lrsInventoryCheckItems.Fields["LastUpdatedBy"].Value = icItem.LastUpdatedBy;
                            lrsInventoryCheckItems.Fields["OverrideOnFailure"].Value = true;
                            lrsInventoryCheckItems.Update();
                        }
                    }

                    LogHelper.LogInformation("calling symeTro.Save");
                    // The authenticated identity goes on the transport's UserData after all rows
                    // are built and before Save receives the transport by ref.
                    lUpdInventoryCheckTransport.UserData.UserId = userName;
                    lUpdInventoryCheckTransport.UserData.ClientApplication = clientApplication;
                    lReturnInventoryCheckTransport = oInventoryCheckW.Save(ref lUpdInventoryCheckTransport);
                    // Any status short of csFatalError leads to a rebuilt model, so a csError save
                    // still returns whatever the helper builds from the reply.
                    if (lReturnInventoryCheckTransport.CallStatus != Convert.ToInt16(CallStatus.enumCallStatus.csFatalError))
                    {
                        LogHelper.LogInformation("calling ConstructInventoryCheck");
                        lReturnInventoryCheck = InventoryCheckHelper.ConstructInventoryCheck(lReturnInventoryCheckTransport);
                        if (lReturnInventoryCheck == null)
                        {
                            // A placeholder check marked csError tells the caller that the save
                            // returned a non-fatal status but no model could be built from it.
                            lReturnInventoryCheck = new InventoryCheck();
                            lReturnInventoryCheck.CallStatus.Code = CallStatus.enumCallStatus.csError;
                            LogHelper.LogInformation("ic not constructed");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A fresh object replaces any partial result, so the caller receives csError and
                // no half-filled data.
                lReturnInventoryCheck = new InventoryCheck();
                lReturnInventoryCheck.CallStatus.Code = CallStatus.enumCallStatus.csError;
                LogHelper.LogError(ex.Message, true);
            }
            finally
            {
                GeneralHelper.ReleaseObject(oInventoryCheckW);
            }
            LogHelper.LogInformation("end");
            return lReturnInventoryCheck;
        }

        /// <summary>
        /// Passes an empty id, which TryParse turns into 0, so the lookup below falls back to
        /// location 1.
        /// </summary>
        public List<Location> GetLocations()
        {
            return GetLocationsFromBaseLocation("");
        }
        /// <summary>
        /// Returns the office locations under a base location through
        /// lorneDex.Location.GetOfficeLocations. TryParse turns empty or non-numeric text into 0.
        /// For accessor tokens, the URL id is ignored and the token's logged-in location is used.
        /// Fatal statuses and exceptions return an empty list, failed authentication returns null,
        /// and a null from LocationHelper is returned as null.
        /// </summary>
        public List<Location> GetLocationsFromBaseLocation(string id)
        {
            lorneDex.LocationTransport lRetLocationTrans;
            List<Location> lLocations = new List<Location>();
            lorneDex.Location oLoc = null;
            int tempLocationId = 0;
            // TryParse never throws: "abc", "" and null all leave tempLocationId at 0.
            Int32.TryParse(id, out tempLocationId);

            lRetLocationTrans.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);

            try
            {
                LoadSettings();
                LogHelper.LogInformation("start");

                if (AuthenticateToken)
                {
                    var authResult = TokenHelper.Authenticate(HttpContext.Current.Request, "Location", "Get");

                    if (authResult.Authenticated)
                    {             
                        if (authResult.AccessType == AccessType.at_Accessor)
                        {
                            // An accessor token overrides the URL id even when its location is 0,
                            // in which case the fallback below applies.
                            tempLocationId = authResult.LoggedInLocationId;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                        LogHelper.LogInformation("instantiating lorneDex");
                oLoc = new lorneDex.Location();

                LogHelper.LogInformation("calling oLoc.GetOfficeLocations");
                // "25" calls GetOfficeLocations(25, 1), while "", "abc" and "-4" all call
                // GetOfficeLocations(1, 1).
                if (tempLocationId > 0)
                    lRetLocationTrans = oLoc.GetOfficeLocations(tempLocationId, 1);
                else
                    lRetLocationTrans = oLoc.GetOfficeLocations(1, 1);

                if (lRetLocationTrans.CallStatus != Convert.ToInt16(CallStatus.enumCallStatus.csFatalError))
                {
                    LogHelper.LogInformation("calling ConstructLocations");
                    // On success the helper's result replaces the preset empty list, so a null
                    // from ConstructLocations reaches the caller as null.
                    lLocations = LocationHelper.ConstructLocations(lRetLocationTrans);
                    if (lLocations == null)
                    {
                        LogHelper.LogInformation("Locations not constructed");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message, true);
            }
            finally
            {
                GeneralHelper.ReleaseObject(oLoc);
            }
            LogHelper.LogInformation("end");
            return lLocations;
        }

        /// <summary>
        /// Turns an OTA-style request into recordsets on a mivoRia.OTA transport, sends it through
        /// Request, and builds the response with OTAHelper. RequestType chooses the sub-request
        /// read: availability and rate, reservation, modify, cancel, or retrieve. Any other type
        /// skips Request, logs an error and returns null. Sub-objects and lists are read without
        /// checks, apart from BirthDate, document dates and off-location addresses. A missing part
        /// therefore throws, is logged, and the method returns null.
        /// </summary>
        public OTA_Response PostOTARequest(OTA_Request otaReq)
        {
            mivoRia.OTATransport lUpdOTATransport;
            mivoRia.OTATransport lReturnOTATransport;
            mivoRia.OTA oOTA = null;
            Recordset lrsSource = null;
            Recordset lrsVehRentalCore = null;
            Recordset lrsVehPrefs = null;
            Recordset lrsDriverType = null;
            Recordset lrsRateQualifier = null;
            Recordset lrsPricedEquips = null;
            Recordset lrsPricedCoverages = null;
            Recordset lrsCustomers = null;
            Recordset lrsTelephones = null;
            Recordset lrsEmails = null;
            Recordset lrsOffLocServices = null;
            Recordset lrsAddressLines = null;
            Recordset lrsDocuments = null;
            bool lInitialized = true;
            OTA_Response lReturnOTAResponse = null;
            // Numbers the off-location service rows so that their address lines can point back
            // through ParentID. In the reservation and modify paths, its starting value 1 also
            // serves as the customer's ID, taken before any service row increments it.
            int lOffLocServiceId = 1;
            string lCountry = string.Empty;
            string lCurrency = string.Empty;

            lUpdOTATransport.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);
            lReturnOTATransport.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);

            try
            {
                LoadSettings();
                LogHelper.LogInformation("start");

                if (AuthenticateToken)
                {
                    var authResult = TokenHelper.Authenticate(HttpContext.Current.Request, "OTA", "Post");

                    if (authResult.Authenticated)
                    {
                        // Only accessor tokens supply a country and currency. When non-empty, they
                        // replace the POS source values in the request body.
                        if (authResult.AccessType == AccessType.at_Accessor)
                        {
                            lCountry = authResult.ISOCountry;
                            lCurrency = authResult.ISOCurrency;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                LogHelper.LogInformation("instantiating mivoRia.OTA");
                oOTA = new mivoRia.OTA();

                LogHelper.LogInformation("calling cydaZa.GetOTATransport");
                // Only an exact csOk continues. Otherwise no recordsets are filled and the method
                // returns null.
                lUpdOTATransport = oOTA.GetOTATransport();

                if (lUpdOTATransport.CallStatus == Convert.ToInt16(CallStatus.enumCallStatus.csOk))
                {
                    // The cast keeps the numeric value, so each model request type maps to the
                    // component member with the same number.
                    lUpdOTATransport.RequestType = (mivoRia.RequestType)otaReq.RequestType;
                    // Sent as a short: 1 when the Debug setting was "1", otherwise 0.
                    lUpdOTATransport.Debug = (short)((Debugging) ? 1 : 0);
                    LogHelper.LogInformation("constructing the OTA Request Transport object");

                    // All thirteen recordset references are taken up front, and each branch fills
                    // only the ones its request type uses.
                    lrsSource = lUpdOTATransport.rsSource;
                    lrsVehRentalCore = lUpdOTATransport.rsVehRentalCore;
                    lrsVehPrefs = lUpdOTATransport.rsVehPrefs;
                    lrsDriverType = lUpdOTATransport.rsDriverType;
                    lrsRateQualifier = lUpdOTATransport.rsRateQualifier;
                    lrsPricedEquips = lUpdOTATransport.rsPricedEquips;
                    lrsPricedCoverages = lUpdOTATransport.rsPricedCoverages;
                    lrsCustomers = lUpdOTATransport.rsCustomers;
                    lrsTelephones = lUpdOTATransport.rsTelephones;
                    lrsEmails = lUpdOTATransport.rsEmails;
                    lrsOffLocServices = lUpdOTATransport.rsOffLocServices;
                    lrsAddressLines = lUpdOTATransport.rsAddressLines;
                    lrsDocuments = lUpdOTATransport.rsDocuments;

                    switch (otaReq.RequestType)
                    {
                        // Availability and rate sends one source row, one rental-core row, one row
                        // per vehicle preference, one driver row and one rate-qualifier row. It
                        // then sends rows for equipment, coverages and off-location services, and
                        // no customer data.
                        case OTA_Request.enumRequestType.rtOTA_VehAvailRateRQ:
                            LogHelper.LogInformation("adding the Request Source data");
                            lrsSource.AddNew();
                            // The token's country and currency win when non-empty. An empty value
                            // falls back to the request's POS source, which must then be present.
                            lrsSource.Fields["ISOCountry"].Value = (lCountry == string.Empty) ? otaReq.OTA_VehAvailRateRQ.POS.Source.ISOCountry : lCountry;
                            lrsSource.Fields["ISOCurrency"].Value = (lCurrency == string.Empty) ? otaReq.OTA_VehAvailRateRQ.POS.Source.ISOCurrency : lCurrency;
                            lrsSource.Update();

                            LogHelper.LogInformation("adding the Request Core Rental data");
                            lrsVehRentalCore.AddNew();
                            lrsVehRentalCore.Fields["PickUpDateTime"].Value = otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.VehRentalCore.PickUpDateTime;
                            lrsVehRentalCore.Fields["ReturnDateTime"].Value = otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.VehRentalCore.ReturnDateTime;
                            lrsVehRentalCore.Fields["PickUpLocation_Code"].Value = otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.VehRentalCore.PickUpLocation.LocationCode;
                            lrsVehRentalCore.Fields["ReturnLocation_Code"].Value = otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.VehRentalCore.ReturnLocation.LocationCode;
                            lrsVehRentalCore.Update();

                            LogHelper.LogInformation("adding the Request Veh Prefs data");
                            foreach (OTA_VehPref vehpref in otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.VehPrefs)
                            {
                                lrsVehPrefs.AddNew();
                                lrsVehPrefs.Fields["Code"].Value = vehpref.Code;
                                lrsVehPrefs.Fields["CodeContext"].Value = vehpref.CodeContext;
                                lrsVehPrefs.Fields["VehicleCategory"].Value = vehpref.VehType.VehicleCategory;
                                lrsVehPrefs.Update();
                            }

                            LogHelper.LogInformation("adding the Request Driver data");
                            lrsDriverType.AddNew();
                            lrsDriverType.Fields["Code"].Value = otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.DriverType.Code;
                            lrsDriverType.Fields["Age"].Value = otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.DriverType.Age;
                            lrsDriverType.Fields["Quantity"].Value = otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.DriverType.Quantity;
                            lrsDriverType.Update();

                            LogHelper.LogInformation("adding the Request Rate Qualifier");
                            lrsRateQualifier.AddNew();
                            lrsRateQualifier.Fields["CorpDiscountNmbr"].Value = otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.RateQualifier.CorpDiscountNmbr;
                            lrsRateQualifier.Fields["PromotionCode"].Value = otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.RateQualifier.PromotionCode;
                            lrsRateQualifier.Update();

                            LogHelper.LogInformation("adding the Equipment data");
                            foreach (OTA_SpecialEquipPref specequippref in otaReq.OTA_VehAvailRateRQ.VehAvailRQCore.SpecialEquipPrefs)
                            {
                                lrsPricedEquips.AddNew();
                                lrsPricedEquips.Fields["EquipType"].Value = specequippref.EquipType;
                                lrsPricedEquips.Fields["Quantity"].Value = specequippref.Quantity;
                                lrsPricedEquips.Update();
                            }

                            LogHelper.LogInformation("adding the Coverage data");
                            foreach (OTA_CoveragePref coveragepref in otaReq.OTA_VehAvailRateRQ.VehAvailRQInfo.CoveragePrefs)
                            {
                                lrsPricedCoverages.AddNew();
                                lrsPricedCoverages.Fields["CoverageType"].Value = coveragepref.CoverageType;
                                lrsPricedCoverages.Update();
                            }

                            LogHelper.LogInformation("adding the OffLocService data");
                            foreach (OTA_OffLocService offlocservice in otaReq.OTA_VehAvailRateRQ.VehAvailRQInfo.OffLocServices)
                            {
                                // Services are numbered in request order. With two services, the
                                // first gets ID 1 and the second ID 2, and the counter ends at 3.
                                lrsOffLocServices.AddNew();
                                lrsOffLocServices.Fields["ID"].Value = lOffLocServiceId;
                                lrsOffLocServices.Fields["Type"].Value = offlocservice.Type;
                                lrsOffLocServices.Update();

                                if (offlocservice.Address != null)
                                {
                                    LogHelper.LogInformation("adding the OffLocService Address data");
                                    foreach (string al in offlocservice.Address.AddressLines)
                                    {
                                        lrsAddressLines.AddNew();
                                        // Each address line points to the service row just added.
                                        // Lines of the first service get ParentID 1, lines of the
                                        // second ParentID 2.
                                        lrsAddressLines.Fields["ParentID"].Value = lOffLocServiceId;
                                        lrsAddressLines.Fields["AddressLine"].Value = al;
                                        lrsAddressLines.Update();
                                    }
                                }
                                // Incremented only after the address lines, so they share their
                                // service's ID.
                                lOffLocServiceId++;
                            }

                            break;

                        // Reservation sends the same rows as availability, but with a single
                        // vehicle preference, the arrival number on the rental-core row, and
                        // customer, telephone, email and document rows.
                        case OTA_Request.enumRequestType.rtOTA_VehResRQ:
                            LogHelper.LogInformation("adding the Request Source data");
                            lrsSource.AddNew();
                            lrsSource.Fields["ISOCountry"].Value = (lCountry == string.Empty) ? otaReq.OTA_VehResRQ.POS.Source.ISOCountry : lCountry;
                            lrsSource.Fields["ISOCurrency"].Value = (lCurrency == string.Empty) ? otaReq.OTA_VehResRQ.POS.Source.ISOCurrency : lCurrency;
                            lrsSource.Update();

                            LogHelper.LogInformation("adding the Request Core Rental data");
                            lrsVehRentalCore.AddNew();
                            lrsVehRentalCore.Fields["PickUpDateTime"].Value = otaReq.OTA_VehResRQ.VehResRQCore.VehRentalCore.PickUpDateTime;
                            lrsVehRentalCore.Fields["ReturnDateTime"].Value = otaReq.OTA_VehResRQ.VehResRQCore.VehRentalCore.ReturnDateTime;
                            lrsVehRentalCore.Fields["PickUpLocation_Code"].Value = otaReq.OTA_VehResRQ.VehResRQCore.VehRentalCore.PickUpLocation.LocationCode;
                            lrsVehRentalCore.Fields["ReturnLocation_Code"].Value = otaReq.OTA_VehResRQ.VehResRQCore.VehRentalCore.ReturnLocation.LocationCode;
                            lrsVehRentalCore.Fields["Arrival_Number"].Value = otaReq.OTA_VehResRQ.VehResRQInfo.ArrivalDetails.Number;
                            lrsVehRentalCore.Update();

                            LogHelper.LogInformation("adding the Customer data");
                            lrsCustomers.AddNew();
                            // The customer takes ID 1, the counter's value before any off-location
                            // service is numbered. Telephones and emails below use it as
                            // CustomerID.
                            lrsCustomers.Fields["ID"].Value = lOffLocServiceId;
                            lrsCustomers.Fields["GivenName"].Value = otaReq.OTA_VehResRQ.VehResRQCore.Customer.Primary.PersonName.GivenName;
                            lrsCustomers.Fields["Surname"].Value = otaReq.OTA_VehResRQ.VehResRQCore.Customer.Primary.PersonName.Surname;
                            if (otaReq.OTA_VehResRQ.VehResRQCore.Customer.Primary.BirthDate != null)
                            {
                                // BirthDate is written only when it is later than
                                // DateTime.MinValue, so an unset value leaves the column empty.
                                if (otaReq.OTA_VehResRQ.VehResRQCore.Customer.Primary.BirthDate > DateTime.MinValue)
                                {
                                    lrsCustomers.Fields["BirthDate"].Value = otaReq.OTA_VehResRQ.VehResRQCore.Customer.Primary.BirthDate;
                                }
                            }
                            lrsCustomers.Update();

                            LogHelper.LogInformation("adding the Telephone data");
                            foreach (OTA_Telephone ota_telephone in otaReq.OTA_VehResRQ.VehResRQCore.Customer.Primary.Telephones)
                            {
                                lrsTelephones.AddNew();
                                lrsTelephones.Fields["CustomerID"].Value = lOffLocServiceId;
                                lrsTelephones.Fields["PhoneNumber"].Value = ota_telephone.PhoneNumber;
                                lrsTelephones.Fields["PhoneTechType"].Value = ota_telephone.PhoneTechType;
                                lrsTelephones.Fields["PhoneUseType"].Value = ota_telephone.PhoneUseType;
                                lrsTelephones.Fields["ShareMarketInd"].Value = ota_telephone.ShareMarketInd;
                                lrsTelephones.Update();
                            }
                            LogHelper.LogInformation("adding the Email data");
                            foreach (OTA_Email ota_email in otaReq.OTA_VehResRQ.VehResRQCore.Customer.Primary.Emails)
                            {
                                lrsEmails.AddNew();
                                lrsEmails.Fields["CustomerID"].Value = lOffLocServiceId;
                                lrsEmails.Fields["Address"].Value = ota_email.Address;
                                lrsEmails.Fields["ShareMarketInd"].Value = ota_email.ShareMarketInd;
                                lrsEmails.Update();
                            }

                            LogHelper.LogInformation("adding the Request Veh Prefs data");
                            lrsVehPrefs.AddNew();
                            lrsVehPrefs.Fields["Code"].Value = otaReq.OTA_VehResRQ.VehResRQCore.VehPref.Code;
                            lrsVehPrefs.Fields["CodeContext"].Value = otaReq.OTA_VehResRQ.VehResRQCore.VehPref.CodeContext;
                            lrsVehPrefs.Update();

                            LogHelper.LogInformation("adding the Request Driver data");
                            lrsDriverType.AddNew();
                            lrsDriverType.Fields["Code"].Value = otaReq.OTA_VehResRQ.VehResRQCore.DriverType.Code;
                            lrsDriverType.Fields["Age"].Value = otaReq.OTA_VehResRQ.VehResRQCore.DriverType.Age;
                            lrsDriverType.Fields["Quantity"].Value = otaReq.OTA_VehResRQ.VehResRQCore.DriverType.Quantity;
                            lrsDriverType.Update();

                            LogHelper.LogInformation("adding the Request Rate Qualifier");
                            lrsRateQualifier.AddNew();
                            lrsRateQualifier.Fields["CorpDiscountNmbr"].Value = otaReq.OTA_VehResRQ.VehResRQCore.RateQualifier.CorpDiscountNmbr;
                            lrsRateQualifier.Fields["PromotionCode"].Value = otaReq.OTA_VehResRQ.VehResRQCore.RateQualifier.PromotionCode;
                            lrsRateQualifier.Fields["PromotionVendorCode"].Value = otaReq.OTA_VehResRQ.VehResRQCore.RateQualifier.PromotionVendorCode;
                            lrsRateQualifier.Fields["RateQualifier"].Value = otaReq.OTA_VehResRQ.VehResRQCore.RateQualifier.RateQualifier;
                            lrsRateQualifier.Update();

                            LogHelper.LogInformation("adding the Equipment data");
                            foreach (OTA_SpecialEquipPref specequippref in otaReq.OTA_VehResRQ.VehResRQCore.SpecialEquipPrefs)
                            {
                                lrsPricedEquips.AddNew();
                                lrsPricedEquips.Fields["EquipType"].Value = specequippref.EquipType;
                                lrsPricedEquips.Fields["Quantity"].Value = specequippref.Quantity;
                                lrsPricedEquips.Update();
                            }

                            LogHelper.LogInformation("adding the Coverage data");
                            foreach (OTA_CoveragePref coveragepref in otaReq.OTA_VehResRQ.VehResRQInfo.CoveragePrefs)
                            {
                                lrsPricedCoverages.AddNew();
                                lrsPricedCoverages.Fields["CoverageType"].Value = coveragepref.CoverageType;
                                lrsPricedCoverages.Update();
                            }

                            LogHelper.LogInformation("adding the OffLocService data");
                            foreach (OTA_OffLocService offlocservice in otaReq.OTA_VehResRQ.VehResRQInfo.OffLocServices)
                            {
                                lrsOffLocServices.AddNew();
                                lrsOffLocServices.Fields["ID"].Value = lOffLocServiceId;
                                lrsOffLocServices.Fields["Type"].Value = offlocservice.Type;
                                lrsOffLocServices.Update();

                                if (offlocservice.Address != null)
                                {
                                    LogHelper.LogInformation("adding the OffLocService Address data");
                                    foreach (string al in offlocservice.Address.AddressLines)
                                    {
                                        lrsAddressLines.AddNew();
                                        lrsAddressLines.Fields["ParentID"].Value = lOffLocServiceId;
                                        lrsAddressLines.Fields["AddressLine"].Value = al;
                                        lrsAddressLines.Update();
                                    }
                                }
                                lOffLocServiceId++;
                            }
                            LogHelper.LogInformation("adding the Document data");
                            foreach (OTA_Document ota_document in otaReq.OTA_VehResRQ.VehResRQCore.Customer.Primary.Documents)
                            {
                                lrsDocuments.AddNew();
                                // The document's CustomerID is read back from the customer
                                // recordset's current row. That row is the one added above, so the
                                // value matches the telephone and email CustomerID although the
                                // counter has since moved on.
                                lrsDocuments.Fields["CustomerID"].Value = lrsCustomers.Fields["ID"].Value;
                                lrsDocuments.Fields["DocType"].Value = ota_document.DocType;
                                lrsDocuments.Fields["DocID"].Value = ota_document.DocID;
                                // Each date is written only when it is later than
                                // DateTime.MinValue; otherwise the column is left unset.
                                if (ota_document.ExpireDate != null && ota_document.ExpireDate > DateTime.MinValue)
                                    lrsDocuments.Fields["ExpireDate"].Value = ota_document.ExpireDate;
                                lrsDocuments.Fields["DocIssueLocation"].Value = ota_document.DocIssueLocation;
                                if (ota_document.EffectiveDate != null && ota_document.EffectiveDate > DateTime.MinValue)
                                    lrsDocuments.Fields["EffectiveDate"].Value = ota_document.EffectiveDate;
                                lrsDocuments.Update();
                            }
                            break;

                        // Modify sends the same rows as a reservation, plus the existing booking's
                        // UniqueID on the rental-core row and the customer's CustomerId on the
                        // customer row.
                        case OTA_Request.enumRequestType.rtOTA_VehModifyRQ:
                            LogHelper.LogInformation("adding the Request Source data");
                            lrsSource.AddNew();
                            lrsSource.Fields["ISOCountry"].Value = (lCountry == string.Empty) ? otaReq.OTA_VehModifyRQ.POS.Source.ISOCountry : lCountry;
                            lrsSource.Fields["ISOCurrency"].Value = (lCurrency == string.Empty) ? otaReq.OTA_VehModifyRQ.POS.Source.ISOCurrency : lCurrency;
                            lrsSource.Update();

                            LogHelper.LogInformation("adding the Request Core Rental data");
                            lrsVehRentalCore.AddNew();
                            lrsVehRentalCore.Fields["UniqueID_ID"].Value = otaReq.OTA_VehModifyRQ.UniqueID.UniqueID;
                            lrsVehRentalCore.Fields["PickUpDateTime"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.VehRentalCore.PickUpDateTime;
                            lrsVehRentalCore.Fields["ReturnDateTime"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.VehRentalCore.ReturnDateTime;
                            lrsVehRentalCore.Fields["PickUpLocation_Code"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.VehRentalCore.PickUpLocation.LocationCode;
                            lrsVehRentalCore.Fields["ReturnLocation_Code"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.VehRentalCore.ReturnLocation.LocationCode;
                            lrsVehRentalCore.Fields["Arrival_Number"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQInfo.ArrivalDetails.Number;
                            lrsVehRentalCore.Update();

                            LogHelper.LogInformation("adding the Customer data");
                            lrsCustomers.AddNew();
                            lrsCustomers.Fields["ID"].Value = lOffLocServiceId;
                            lrsCustomers.Fields["CustomerId"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.Customer.Primary.CustomerId;
                            lrsCustomers.Fields["GivenName"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.Customer.Primary.PersonName.GivenName;
                            lrsCustomers.Fields["Surname"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.Customer.Primary.PersonName.Surname;

                            if (otaReq.OTA_VehModifyRQ.VehModifyRQCore.Customer.Primary.BirthDate != null)
                            {
                                if (otaReq.OTA_VehModifyRQ.VehModifyRQCore.Customer.Primary.BirthDate > DateTime.MinValue)
                                {
                                    lrsCustomers.Fields["BirthDate"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.Customer.Primary.BirthDate;
                                }
                            }
                            lrsCustomers.Update();

                            LogHelper.LogInformation("adding the Telephone data");
                            foreach (OTA_Telephone ota_telephone in otaReq.OTA_VehModifyRQ.VehModifyRQCore.Customer.Primary.Telephones)
                            {
                                lrsTelephones.AddNew();
                                lrsTelephones.Fields["CustomerID"].Value = lOffLocServiceId;
                                lrsTelephones.Fields["PhoneNumber"].Value = ota_telephone.PhoneNumber;
                                lrsTelephones.Fields["PhoneTechType"].Value = ota_telephone.PhoneTechType;
                                lrsTelephones.Fields["PhoneUseType"].Value = ota_telephone.PhoneUseType;
                                lrsTelephones.Fields["ShareMarketInd"].Value = ota_telephone.ShareMarketInd;
                                lrsTelephones.Update();
                            }
                            LogHelper.LogInformation("adding the Email data");
                            foreach (OTA_Email ota_email in otaReq.OTA_VehModifyRQ.VehModifyRQCore.Customer.Primary.Emails)
                            {
                                lrsEmails.AddNew();
                                lrsEmails.Fields["CustomerID"].Value = lOffLocServiceId;
                                lrsEmails.Fields["Address"].Value = ota_email.Address;
                                lrsEmails.Fields["ShareMarketInd"].Value = ota_email.ShareMarketInd;
                                lrsEmails.Update();
                            }

                            LogHelper.LogInformation("adding the Request Veh Prefs data");
                            lrsVehPrefs.AddNew();
                            lrsVehPrefs.Fields["Code"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.VehPref.Code;
                            lrsVehPrefs.Fields["CodeContext"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.VehPref.CodeContext;
                            lrsVehPrefs.Update();

                            LogHelper.LogInformation("adding the Request Driver data");
                            lrsDriverType.AddNew();
                            lrsDriverType.Fields["Code"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.DriverType.Code;
                            lrsDriverType.Fields["Age"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.DriverType.Age;
                            lrsDriverType.Fields["Quantity"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.DriverType.Quantity;
                            lrsDriverType.Update();

                            LogHelper.LogInformation("adding the Request Rate Qualifier");
                            lrsRateQualifier.AddNew();
                            lrsRateQualifier.Fields["CorpDiscountNmbr"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.RateQualifier.CorpDiscountNmbr;
                            lrsRateQualifier.Fields["PromotionCode"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.RateQualifier.PromotionCode;
                            lrsRateQualifier.Fields["PromotionVendorCode"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.RateQualifier.PromotionVendorCode;
                            lrsRateQualifier.Fields["RateQualifier"].Value = otaReq.OTA_VehModifyRQ.VehModifyRQCore.RateQualifier.RateQualifier;
                            lrsRateQualifier.Update();

                            LogHelper.LogInformation("adding the Equipment data");
                            foreach (OTA_SpecialEquipPref specequippref in otaReq.OTA_VehModifyRQ.VehModifyRQCore.SpecialEquipPrefs)
                            {
                                lrsPricedEquips.AddNew();
                                lrsPricedEquips.Fields["EquipType"].Value = specequippref.EquipType;
                                lrsPricedEquips.Fields["Quantity"].Value = specequippref.Quantity;
                                lrsPricedEquips.Update();
                            }

                            LogHelper.LogInformation("adding the Coverage data");
                            foreach (OTA_CoveragePref coveragepref in otaReq.OTA_VehModifyRQ.VehModifyRQInfo.CoveragePrefs)
                            {
                                lrsPricedCoverages.AddNew();
                                lrsPricedCoverages.Fields["CoverageType"].Value = coveragepref.CoverageType;
                                lrsPricedCoverages.Update();
                            }

                            LogHelper.LogInformation("adding the OffLocService data");
                            foreach (OTA_OffLocService offlocservice in otaReq.OTA_VehModifyRQ.VehModifyRQInfo.OffLocServices)
                            {
                                lrsOffLocServices.AddNew();
                                lrsOffLocServices.Fields["ID"].Value = lOffLocServiceId;
                                lrsOffLocServices.Fields["Type"].Value = offlocservice.Type;
                                lrsOffLocServices.Update();

                                if (offlocservice.Address != null)
                                {
                                    LogHelper.LogInformation("adding the OffLocService Address data");
                                    foreach (string al in offlocservice.Address.AddressLines)
                                    {
                                        lrsAddressLines.AddNew();
                                        lrsAddressLines.Fields["ParentID"].Value = lOffLocServiceId;
                                        lrsAddressLines.Fields["AddressLine"].Value = al;
                                        lrsAddressLines.Update();
                                    }
                                }
                                lOffLocServiceId++;
                            }
                            LogHelper.LogInformation("adding the Document data");
                            foreach (OTA_Document ota_document in otaReq.OTA_VehModifyRQ.VehModifyRQCore.Customer.Primary.Documents)
                            {
                                lrsDocuments.AddNew();
                                lrsDocuments.Fields["CustomerID"].Value = lrsCustomers.Fields["ID"].Value;
                                lrsDocuments.Fields["DocType"].Value = ota_document.DocType;
                                lrsDocuments.Fields["DocID"].Value = ota_document.DocID;
                                if (ota_document.ExpireDate != null && ota_document.ExpireDate > DateTime.MinValue)
                                    lrsDocuments.Fields["ExpireDate"].Value = ota_document.ExpireDate;
                                lrsDocuments.Fields["DocIssueLocation"].Value = ota_document.DocIssueLocation;
                                if (ota_document.EffectiveDate != null && ota_document.EffectiveDate > DateTime.MinValue)
                                    lrsDocuments.Fields["EffectiveDate"].Value = ota_document.EffectiveDate;
                                lrsDocuments.Update();
                            }
                            break;

                        // Cancel sends only a source row and a rental-core row that carries the
                        // booking's UniqueID.
                        case OTA_Request.enumRequestType.rtOTA_VehCancelRQ:
                            LogHelper.LogInformation("adding the Request Source data");
                            lrsSource.AddNew();
                            lrsSource.Fields["ISOCountry"].Value = (lCountry == string.Empty) ? otaReq.OTA_VehCancelRQ.POS.Source.ISOCountry : lCountry;
                            lrsSource.Fields["ISOCurrency"].Value = (lCurrency == string.Empty) ? otaReq.OTA_VehCancelRQ.POS.Source.ISOCurrency : lCurrency;
                            lrsSource.Update();


                            LogHelper.LogInformation("adding the Request Core Rental data");
                            lrsVehRentalCore.AddNew();
                            lrsVehRentalCore.Fields["UniqueID_ID"].Value = otaReq.OTA_VehCancelRQ.VehCancelRQCore.UniqueID.UniqueID;
                            lrsVehRentalCore.Update();

                            break;

                        // Retrieve sends no source row, so the token's country and currency play
                        // no part. Only the UniqueID and its Type are sent.
                        case OTA_Request.enumRequestType.rtOTA_VehRetResRQ:
                            LogHelper.LogInformation("adding the Request Core Rental data");
                            lrsVehRentalCore.AddNew();
                            lrsVehRentalCore.Fields["UniqueID_ID"].Value = otaReq.OTA_VehRetResRQ.VehRetResRQCore.UniqueID.UniqueID;
                            lrsVehRentalCore.Fields["UniqueID_Type"].Value = otaReq.OTA_VehRetResRQ.VehRetResRQCore.UniqueID.Type;
                            lrsVehRentalCore.Update();

                            break;

                        default:
                            // A type with no branch sends nothing to the component, and the method
                            // returns null after logging an error.
                            lInitialized = false;
                            break;
                    }
                    if (lInitialized)
                    {
                        LogHelper.LogInformation("calling mivoRia.Request");

                        // The filled transport goes in by ref, and the reply comes back as a
                        // separate transport.
                        lReturnOTATransport = oOTA.Request(ref lUpdOTATransport);

                        // Any non-fatal status builds a response carrying that status.
                        // csFatalError returns null without building one.
                        if (lReturnOTATransport.CallStatus != Convert.ToInt16(CallStatus.enumCallStatus.csFatalError))
                        {
                            LogHelper.LogInformation("calling ConstructOTA");

                            lReturnOTAResponse = OTAHelper.ConstructOTAResponse(otaReq, lReturnOTATransport, (CallStatus.enumCallStatus)lReturnOTATransport.CallStatus);
                            if (lReturnOTAResponse == null)
                            {
                                LogHelper.LogInformation("OTA response not constructed");
                            }
                        }
                    }
                    else
                    {
                        if (lReturnOTAResponse != null)
                        {
                            lReturnOTAResponse.CallStatus.Code = CallStatus.enumCallStatus.csError;
                        }
                        LogHelper.LogError("Invalid request type", true);

                    }
                }
            }
            catch (Exception ex)
            {
                // No response exists until Request returns, so an exception while filling
                // recordsets returns null.
                if (lReturnOTAResponse != null)
                {
                    lReturnOTAResponse.CallStatus.Code = CallStatus.enumCallStatus.csError;
                }
                LogHelper.LogError(ex.Message, true);
            }
            finally
            {
                GeneralHelper.ReleaseObject(oOTA);
            }
            LogHelper.LogInformation("end");
            return lReturnOTAResponse;
        }

        /// <summary>
        /// Runs a search of type searchType with searchParameter through
        /// dravaLia.Friday.GetSearchResults, passing the authenticated user name, and converts the
        /// reply with SearchResultHelper. searchType is converted before the try block, so
        /// non-numeric or out-of-range text throws to the caller. A null string gives search type
        /// 0.
        /// </summary>
        public SearchResult GetSearchResult(string searchType, string searchParameter)
        {
            dravaLia.SearchResultTransport lRetSearchResultTrans;
            SearchResult lSearchResult = null;

            dravaLia.Friday oFriday = null;
            short lSearchType = Convert.ToInt16(searchType);
            // Sent to the component as the searching user when token checks are off.
            string userName = "UNAUTHENTICATED USER";

            lRetSearchResultTrans.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);

            try
            {
                LoadSettings();
                LogHelper.LogInformation("start");

                if (AuthenticateToken)
                {
                    var authResult = TokenHelper.Authenticate(HttpContext.Current.Request, "SearchResult", "Get");

                    if (authResult.Authenticated)
                    {
                        userName = authResult.UserName;
                    }
                    else
                    {
                        return null;
                    }
                }

                LogHelper.LogInformation("instantiating dravaLia");
                oFriday = new dravaLia.Friday();

                LogHelper.LogInformation("calling oFriday.GetSearchResults");
                lRetSearchResultTrans = oFriday.GetSearchResults(lSearchType, searchParameter, userName, 1);

                // Any non-fatal status is converted. A fatal status or an exception returns null.
                if (lRetSearchResultTrans.CallStatus != Convert.ToInt16(CallStatus.enumCallStatus.csFatalError))
                {
                    LogHelper.LogInformation("calling ConstructSearchResult");
                    lSearchResult = SearchResultHelper.ConstructSearchResult(lRetSearchResultTrans);
                    if (lSearchResult == null)
                    {
                        LogHelper.LogInformation("SearchResult not constructed");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message, true);
            }
            finally
            {
                GeneralHelper.ReleaseObject(oFriday);
            }
            LogHelper.LogInformation("end");
            return lSearchResult;
        }

        /// <summary>
        /// Accepts a multipart upload and writes each uploaded file whose name matches a document
        /// item under DocumentFolder. It then records every document item through
        /// pririRio.Image.Save. The result starts as csFatalError and changes only through the
        /// save's status or an exception (csError). A failed parse, or an upload with no files,
        /// therefore returns csFatalError. The method contains no await, so it runs synchronously
        /// and returns an already completed task.
        /// </summary>
        public async Task<SmartRentAction> PostSmartRentAction(Stream stream)
        {
            pririRio.Image oImage = null;
            pririRio.ImageTransport lUpdImageTransport;
            pririRio.ImageTransport lReturnImageTransport;
            Recordset lrsDocumentItems = null;
            string userName = "UNAUTHENTICATED USER";
            string clientApplication = string.Empty;
            // The status object is created here so every later path can set its code without a
            // null check.
            SmartRentAction result = new SmartRentAction { CallStatus = new CallStatus { Code = CallStatus.enumCallStatus.csFatalError } };

            try
            {
                LoadSettings();
                LogHelper.LogInformation("start");

                if (AuthenticateToken)
                {
                    var authResult = TokenHelper.Authenticate(HttpContext.Current.Request,
                        "SmartRentAction", "Put");

                    if (authResult.Authenticated)
                    {
                        userName = authResult.UserName;
                        clientApplication = authResult.ClientApplication;
                    }
                    else
                    {
                        return null;
                    }
                }

                // The parser reads the request stream. Success, SRAction and a non-empty
                // UploadedFiles are all required before anything is written to disk or sent to the
                // component.
                var parser = new MultipartParser(stream);

                if (parser != null && parser.SRAction != null && parser.UploadedFiles != null && parser.UploadedFiles.Count > 0 && parser.Success)
                {
                    //Loop through all the retrieved files and save it to their location
                    foreach (var item in parser.UploadedFiles)
                    {
                        // Files match document items by exact, case-sensitive file name. The first
                        // matching item wins, and files with no matching item are not written.
                        var docItem = parser.SRAction.DocumentItems.Where(arg => arg.DocumentFileName == item.FileName).FirstOrDefault();

                        if (docItem != null)
                        {
                            // A relative path is taken inside the document folder, and no file may lie outside it.
                            var dirPath = Path.Combine(DocumentFolder, docItem.DocumentFilePath);
                            string seperator = string.Empty;

                            // Backslash is preferred whenever dirPath contains one, so
                            // "root\\car12" becomes "root\\car12\\" before the file name is
                            // appended. A path with neither separator gets none added.
                            if (dirPath.IndexOf("\\") >= 0)
                            {
                                seperator = "\\";
                            }
                            else if (dirPath.IndexOf("/") >= 0)
                            {
                                seperator = "/";
                            }

                            if (seperator.Length > 0 && !dirPath.EndsWith(seperator))
                            {
                                dirPath = dirPath + seperator;
                            }


                            // The file name is appended to dirPath as text, and GetFullPath then
                            // resolves any ".." segments before the folder test.
                            string filePath = Path.GetFullPath(dirPath + docItem.DocumentFileName);
                            // The folder gets exactly one trailing separator before the ordinal
                            // prefix test. A sibling folder such as erarestservice-documents-old
                            // therefore fails the test for erarestservice-documents. A failure
                            // throws, which the catch turns into csError, and files written
                            // earlier in the loop stay on disk.
                            if (!filePath.StartsWith(DocumentFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                                throw new UnauthorizedAccessException("document outside the document folder: " + filePath);

                            // The directory is created only after the path test passes, and
                            // CreateDirectory also creates any missing parent folders.
                            if (!Directory.Exists(dirPath))
                                Directory.CreateDirectory(dirPath);

                            // WriteAllBytes replaces any existing file with the same path.
                            File.WriteAllBytes(filePath, item.Data);
                        }
                    }

                    LogHelper.LogInformation("instantiating pririRio.Event");
                    oImage = new pririRio.Image();

                    LogHelper.LogInformation("calling pririRio.GetUpdateStructure");
                    lUpdImageTransport = oImage.GetUpdateStructure();

                    // If the update structure is not csOk, files already written stay on disk and
                    // the result stays csFatalError.
                    if (lUpdImageTransport.CallStatus == Convert.ToInt16(CallStatus.enumCallStatus.csOk))
                    {
                        LogHelper.LogInformation("constructing the Image Transport object");

                        lrsDocumentItems = lUpdImageTransport.rsDocumentItems;

                        // Every document item gets a row, including items whose file was not part
                        // of the upload.
                        foreach(var docItem in parser.SRAction.DocumentItems)
                        {
                            lrsDocumentItems.AddNew();
                            lrsDocumentItems.Fields["DocumentId"].Value = parser.SRAction.DocumentId;
                            lrsDocumentItems.Fields["KeyId"].Value = parser.SRAction.EntityId;
                            lrsDocumentItems.Fields["KeyGUID"].Value = parser.SRAction.EntityGUID;
                            lrsDocumentItems.Fields["DocumentFileName"].Value = docItem.DocumentFileName;
                            lrsDocumentItems.Fields["DocumentFilePath"].Value = docItem.DocumentFilePath;
                            lrsDocumentItems.Update();
                        }

                        LogHelper.LogInformation("calling pririRio.Save");
                        // The authenticated identity is placed on the transport just before Save
                        // receives it by ref.
                        lUpdImageTransport.UserData.UserId = userName;
                        lUpdImageTransport.UserData.ClientApplication = clientApplication;
                        lReturnImageTransport = oImage.Save(ref lUpdImageTransport);

                        // The component's short status is cast straight into the model's enum and
                        // becomes the whole reply.
                        result.CallStatus.Code = (CallStatus.enumCallStatus)lReturnImageTransport.CallStatus;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the code changes, so the reply stays a SmartRentAction with no other data.
                result.CallStatus.Code = CallStatus.enumCallStatus.csError;
                LogHelper.LogError(ex.Message, true);
            }
            finally
            {
                GeneralHelper.ReleaseObject(oImage);
            }
            LogHelper.LogInformation("end");
            return result;
        }

        /// <summary>
        /// Returns a fixed reply with no settings load or authentication.
        /// </summary>
        public string GetTest()
        {
            return "Valid";
        }

        /// <summary>
        /// Ignores id and returns a fixed string, without loading settings or checking a token.
        /// </summary>
        public string GetTest2(string id)
        {
            return "test";
        }
        /// <summary>
        /// Echoes id inside fixed text, so "7" gives "overlaptest (7) " with a trailing space.
        /// </summary>
        public string GetOverlapTest(string id)
        {
            return "overlaptest (" + id + ") ";
        }

        /// <summary>
        /// Ignores the request body and returns a new Test with TestId 99.
        /// </summary>
        public Test PutTest(Test testToSave)
        {
            return new Test { TestId = 99 };
        }

        /// <summary>
        /// Logs a user in from a JSON User object carried in the request's "User" header rather
        /// than the body. It checks Windows credentials according to WinAuthCheck, then asks
        /// lanbeRia.User.GetUser for the account. Null is returned when the header is empty or
        /// missing, when a Windows check fails, when Always refuses a name without domain or ADFS
        /// token, on a fatal status, or on an exception. No token check is made here.
        /// </summary>
        public User GetUser()
        {
            lanbeRia.UserTransport lReturnUserTransport;
            lanbeRia.User oUser = null;
            User lUser = null;
            string clientVersion;
            bool lIsAdfsUser = false;
            lReturnUserTransport.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);

            try
            {
                LogHelper.LogInformation("start");

                LoadSettings();
                LogHelper.LogInformation("Setting loaded");

                // An empty header deserialises to null and returns early. A missing header makes
                // JsonConvert throw, which also ends with null after the catch.
                var user = JsonConvert.DeserializeObject<User>(HttpContext.Current.Request.Headers["User"]);

                if (user == null)
                    return null;

                var lUserName = user.UserName;
                var lUserPassword = user.Password;

                var clientHostAddress = HttpContext.Current.Request.UserHostAddress;
                clientVersion = user.Version;
                // ADFS counts only when a token object is present and its Token text is non-empty.
                lIsAdfsUser = user.ADFSAuthToken != null && user.ADFSAuthToken.Token.Length > 0;

                // With DomainOnly, "DOMAIN\\name" is validated as domain DOMAIN and user name,
                // while "name" skips validation. With Always, "name" is refused unless an ADFS
                // token was sent.
                if (lUserName.Contains("\\") && WinAuthCheck != enumWinAuthCheck.waCheck_Never)
                {
                    LogHelper.LogInformation("validating Windows user");

                    var lUserDomain = lUserName.Substring(0, lUserName.IndexOf("\\"));
                    // Only the first backslash splits the text. The domain is dropped, so the
                    // component and ConstructUser receive the bare user name.
                    lUserName = lUserName.Substring(lUserName.IndexOf("\\") + 1);

                    if (UserHelper.AuthenticateWindowsUser(lUserDomain, lUserName, lUserPassword))
                    {
                        LogHelper.LogInformation("valid Windows user");
                        // A passed Windows check reaches the component through the same flag as an
                        // ADFS token.
                        lIsAdfsUser = true;
                    }
                    else
                    {
                        LogHelper.LogInformation("invalid Windows user from " + clientHostAddress);
                        return null;
                    }
                }
                else if (WinAuthCheck == enumWinAuthCheck.waCheck_Always && !lIsAdfsUser)
                {
                    LogHelper.LogInformation("not a Windows user from " + clientHostAddress);
                    return null;
                }

                LogHelper.LogInformation("instantiating lanbeRia");
                oUser = new lanbeRia.User();

                LogHelper.LogInformation("calling lanbeRia.GetUser");
                lReturnUserTransport = oUser.GetUser(lUserName, lUserPassword, lIsAdfsUser,clientVersion, 1);

                // Any non-fatal status builds the user. csFatalError returns null.
                if (lReturnUserTransport.CallStatus != Convert.ToInt16(CallStatus.enumCallStatus.csFatalError))
                {
                    LogHelper.LogInformation("got results");
                    lUser = UserHelper.ConstructUser(lUserName, lUserPassword, lReturnUserTransport);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message, true);
            }
            finally
            {
                GeneralHelper.ReleaseObject(oUser);
            }
            LogHelper.LogInformation("end");
            return lUser;
        }

        /// <summary>
        /// Saves one vehicle event, a vehicle row and the vehicle's damage rows through
        /// norvoLia.Vehicle. Nothing is saved, and null is returned, unless the event carries a
        /// vehicle whose VehicleId is above 0. After Save, the reply is a new VehicleEvent holding
        /// only the returned status, whatever it is. An exception gives a new VehicleEvent marked
        /// csError.
        /// </summary>
        public VehicleEvent PutVehicleEvent(string vehEventId, VehicleEvent vehicleEventToSave)
        {
            norvoLia.VehicleTransport lUpdVehicleTransport;
            norvoLia.VehicleTransport lReturnVehicleTransport;
            // Converted before the try block, so a non-numeric id throws to the caller before
            // settings load.
            int lId = Convert.ToInt32(vehEventId);
            norvoLia.Vehicle oVehicleW = null;
            norvoLia.UserData lUserData;
            Recordset lrsVehicles = null;
            Recordset lrsVehicleEvents = null;
            Recordset lrsDamage = null;
            string userName = "UNAUTHENTICATED USER";
            string clientApplication = string.Empty;
            VehicleEvent lReturnVehicleEvent = null;
            int lLoggedInLocationId = 0;

            lUpdVehicleTransport.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);
            lReturnVehicleTransport.CallStatus = Convert.ToInt16(CallStatus.enumCallStatus.csFatalError);

            try
            {
                LoadSettings();
                LogHelper.LogInformation("start");

                if (AuthenticateToken)
                {
                    var authResult = TokenHelper.Authenticate(HttpContext.Current.Request, "VehicleEvent", "Put");

                    if (authResult.Authenticated)
                    {
                        userName = authResult.UserName;
                        lLoggedInLocationId = authResult.LoggedInLocationId;
                        clientApplication = authResult.ClientApplication;
                    }
                    else
                    {
                        return null;
                    }
                }

                LogHelper.LogInformation("instantiating norvoLia.Vehicle");
                oVehicleW = new norvoLia.Vehicle();

                LogHelper.LogInformation("calling norvoLia.GetUpdateStructure");
                lUpdVehicleTransport = oVehicleW.GetUpdateStructure();

                // Any status except csFatalError continues. A fatal status returns null.
                if (lUpdVehicleTransport.CallStatus != Convert.ToInt16(CallStatus.enumCallStatus.csFatalError))
                {
                    // A missing vehicle, or a VehicleId of 0 or less, skips every write and
                    // returns null without logging an error.
                    if (vehicleEventToSave.Vehicle != null && vehicleEventToSave.Vehicle.VehicleId>0)
                    {  
                        lUserData = new norvoLia.UserData();
                        lUserData.UserId = userName;
                        lUserData.LocationId = lLoggedInLocationId;
                        lUserData.LanguageId = 1;
                        lUserData.DateTimeStamp = DateTime.Now;
                        lUserData.ClientApplication = clientApplication;
                        // UserData carries the token's user, location and client application.
                        // LanguageId is fixed at 1.
                        lUpdVehicleTransport.UserData = lUserData;

                        LogHelper.LogInformation("constructing the Vehicle Transport object");
                        lrsVehicles = lUpdVehicleTransport.rsVehicle;
                        lrsVehicleEvents = lUpdVehicleTransport.rsVehicleEvents;
                        lrsDamage = lUpdVehicleTransport.rsDamage;

                        LogHelper.LogInformation("adding the Vehicle data");
                        lrsVehicles.AddNew();
                        lrsVehicles.Fields["VehicleId"].Value = vehicleEventToSave.Vehicle.VehicleId;
                        lrsVehicles.Fields["TranType"].Value = vehicleEventToSave.Vehicle.TranType == null ? string.Empty : vehicleEventToSave.Vehicle.TranType;
                        lrsVehicles.Fields["DateLastUpdated"].Value = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                        lrsVehicles.Fields["LastUpdatedBy"].Value = userName;
                        // The vehicle row carries the vehicle's own TimeStamp bytes, separate from
                        // the event's bytes below.
                        lrsVehicles.Fields["TimeStamp"].Value = BitConverter.GetBytes(vehicleEventToSave.Vehicle.TimeStamp);
                        lrsVehicles.Update();

                        LogHelper.LogInformation("adding the VehicleEvent data");
                        lrsVehicleEvents.AddNew();
                        // Only the check-in side of the event is written; DateTimeOut and
                        // LocationOutId are not set on this row.
                        lrsVehicleEvents.Fields["VehicleEventId"].Value = vehicleEventToSave.VehicleEventId;
                        lrsVehicleEvents.Fields["VehicleId"].Value = vehicleEventToSave.Vehicle.VehicleId;
                        lrsVehicleEvents.Fields["DateTimeIn"].Value = vehicleEventToSave.DateTimeIn;
                        lrsVehicleEvents.Fields["DateTerminated"].Value = vehicleEventToSave.DateTimeTerminated;
                        lrsVehicleEvents.Fields["LocationInId"].Value = vehicleEventToSave.LocationInId;
                        lrsVehicleEvents.Fields["MileageIn"].Value = vehicleEventToSave.MileageIn;
                        lrsVehicleEvents.Fields["FuelIn"].Value = vehicleEventToSave.FuelIn;
                        lrsVehicleEvents.Fields["FuelUsed"].Value = vehicleEventToSave.FuelUsed;
                        // Same trim-and-cut rule as PutBusinessEvent: Lot is cut to the column's
                        // DefinedSize, and a null Lot throws into the catch.
                        lrsVehicleEvents.Fields["CurrentLot"].Value = (vehicleEventToSave.Lot.Trim().Length > lrsVehicleEvents.Fields["CurrentLot"].DefinedSize) ? vehicleEventToSave.Lot.Trim().Substring(0, lrsVehicleEvents.Fields["CurrentLot"].DefinedSize) : vehicleEventToSave.Lot.Trim();
                        lrsVehicleEvents.Fields["Comment"].Value = vehicleEventToSave.Comment;
                        lrsVehicleEvents.Fields["TranType"].Value = vehicleEventToSave.TranType == null ? string.Empty : vehicleEventToSave.TranType;
                        lrsVehicleEvents.Fields["DateLastUpdated"].Value = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                        lrsVehicleEvents.Fields["UpdatedBy"].Value = userName;
                        lrsVehicleEvents.Fields["TimeStamp"].Value = BitConverter.GetBytes(vehicleEventToSave.TimeStamp);
                        lrsVehicleEvents.Update();

                        if (vehicleEventToSave.Vehicle.DamageList != null)
                        {
                            LogHelper.LogInformation("adding the Damage data");
                            foreach (Damage lDamage in vehicleEventToSave.Vehicle.DamageList)
                            {
                                // Damage entries with a null or empty TranType are not sent.
                                if (lDamage.TranType != "" && lDamage.TranType != null)
                                {
                                    lrsDamage.AddNew();
                                    lrsDamage.Fields["DamageId"].Value = lDamage.DamageId;
                                    lrsDamage.Fields["VehicleId"].Value = vehicleEventToSave.Vehicle.VehicleId;
                                    // Damage rows here link through a VehicleEventId column and
                                    // also stamp DateLastUpdated, whereas the business-event path
                                    // writes EventId and no date.
                                    lrsDamage.Fields["VehicleEventId"].Value = vehicleEventToSave.VehicleEventId;
                                    lrsDamage.Fields["Status"].Value = lDamage.Status;
                                    lrsDamage.Fields["StartDate"].Value = !lDamage.StartDateTime.HasValue ? DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc) : lDamage.StartDateTime;
                                    lrsDamage.Fields["DamageAreaId"].Value = lDamage.Area;
                                    lrsDamage.Fields["DamageTypeId"].Value = lDamage.Type;
                                    lrsDamage.Fields["DamageItemId"].Value = lDamage.Item;
                                    lrsDamage.Fields["AccidentTypeId"].Value = lDamage.AccidentType;
                                    lrsDamage.Fields["Cost"].Value = lDamage.Cost;
                                    lrsDamage.Fields["Comment"].Value = lDamage.Comment;
                                    lrsDamage.Fields["TranType"].Value = lDamage.TranType == null ? string.Empty : lDamage.TranType;
                                    lrsDamage.Fields["DateLastUpdated"].Value = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                                    lrsDamage.Fields["LastUpDatedBy"].Value = userName;
                                    lrsDamage.Fields["TimeStamp"].Value = System.BitConverter.GetBytes(lDamage.TimeStamp);
                                    lrsDamage.Update();
                                }
                            }
                        }
                        LogHelper.LogInformation("calling norvoLia.Save");
                        lReturnVehicleTransport = oVehicleW.Save(ref lUpdVehicleTransport);
                        // No model is rebuilt from the reply. The caller sees only the status
                        // code, even when that code is csFatalError.
                        lReturnVehicleEvent = new VehicleEvent();
                        lReturnVehicleEvent.CallStatus.Code = (CallStatus.enumCallStatus)lReturnVehicleTransport.CallStatus;
                    }
                }

            }
            catch (Exception ex)
            {
                // A fresh object marked csError replaces any earlier result, whatever step threw.
                lReturnVehicleEvent = new VehicleEvent();
                lReturnVehicleEvent.CallStatus.Code = CallStatus.enumCallStatus.csError;
                LogHelper.LogError(ex.Message, true);
            }
            finally
            {
                // Runs on every exit, including the early null returns when the component may
                // never have been created.
                GeneralHelper.ReleaseObject(oVehicleW);
            }
            LogHelper.LogInformation("end");
            return lReturnVehicleEvent;
        }
    }
}
