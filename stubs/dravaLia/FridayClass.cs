// Stand-in for the dravaLia COM library's Friday class (lookup lists and search), over the
// shared back-office store in stubs/BackOffice.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ADODB;
using BackOffice;

namespace dravaLia
{
    public class FridayClass : Friday
    {
        // The store table that holds each list type's rows, by list type id.
        private static readonly Dictionary<int, string> _listTables = new Dictionary<int, string>
        {
            { 1, "ListEquipmentStatus" },
            { 2, "ListDamageTypes" },
            { 3, "Locations" },
            { 4, "ListDocMobileLayoutTypes" }
        };

        private static readonly string[] _referenceColumns = { "RentalAgreementNo", "ConfirmationNo", "QuoteNo", "CancellationNo", "ExternalNo", "ManualRANo", "NoShowNo", "BulkBookingNo" };

        /// <summary>One recordset per id of the "|"-joined list, in that order; an unknown id gets an empty one.</summary>
        public ListsTransport GetLists(string ListTypeIds, short LanguageId = 1)
        {
            ListsTransport transport = new ListsTransport();
            lock (BackOfficeStore.Sync)
            {
                transport.rsLists = ListTypeIds.Split('|').Select(id =>
                    int.TryParse(id, out int listTypeId) && _listTables.ContainsKey(listTypeId)
                        ? BackOfficeStore.Select(_listTables[listTypeId], "")
                        : BackOfficeStore.Structure("")).Cast<object>().ToArray();
            }
            transport.CallStatus = BackOfficeStore.CallOk;
            return transport;
        }

        /// <summary>
        /// Search type 1: a rental event by any of its reference numbers, with everything that
        /// belongs to it. Search type 2: a vehicle by plate number, with its current vehicle event.
        /// Nothing found: no rows.
        /// </summary>
        public SearchResultTransport GetSearchResults(short SearchType, string SearchParameter, string UserName, short LanguageId = 1)
        {
            SearchResultTransport transport = new SearchResultTransport() { SearchType = SearchType, CallStatus = BackOfficeStore.CallOk };
            string parameter = BackOfficeStore.Quoted(SearchParameter);

            lock (BackOfficeStore.Sync)
            {
                if (SearchType == 1)
                {
                    DataRow businessEvent = BackOfficeStore.Table("BusinessEvents").Select(string.Join(" OR ", _referenceColumns.Select(c => c + " = " + parameter))).FirstOrDefault();
                    if (businessEvent != null)
                    {
                        string eventFilter = "EventId = " + businessEvent["EventId"];
                        transport.rsBusinessEvent = BackOfficeStore.Select("BusinessEvents", eventFilter);
                        transport.rsRole = BackOfficeStore.Select("RentalRoles", eventFilter);
                        string renters = In(BackOfficeStore.Rows(transport.rsRole).Select(r => r["RenterID"]));
                        transport.rsCustomer = BackOfficeStore.Select("Customers", "RenterID IN " + renters);
                        transport.rsId = BackOfficeStore.Select("Identifications", "RenterID IN " + renters);
                        transport.rsVehicleEvents = BackOfficeStore.Select("VehicleEvents", eventFilter);
                        transport.rsNotes = BackOfficeStore.Select("Notes", eventFilter);
                    }
                }
                else if (SearchType == 2)
                {
                    DataRow vehicle = BackOfficeStore.Table("Vehicles").Select("PlateNumber = " + parameter).FirstOrDefault();
                    DataRow current = vehicle == null ? null : BackOfficeStore.Table("VehicleEvents").Select("VehicleId = " + vehicle["VehicleId"], "DateTimeOut DESC").FirstOrDefault();
                    if (current != null)
                        transport.rsVehicleEvents = BackOfficeStore.Select("VehicleEvents", "VehicleEventId = " + current["VehicleEventId"]);
                }

                if (transport.rsVehicleEvents != null)
                {
                    string vehicles = In(BackOfficeStore.Rows(transport.rsVehicleEvents).Select(r => r["VehicleId"]));
                    transport.rsVehicle = BackOfficeStore.Select("Vehicles", "VehicleId IN " + vehicles);
                    transport.rsDamage = BackOfficeStore.Select("Damage", "VehicleId IN " + vehicles);
                    transport.rsEquipment = BackOfficeStore.Select("EquipmentEvents", "VehicleEventId IN " + In(BackOfficeStore.Rows(transport.rsVehicleEvents).Select(r => r["VehicleEventId"])));
                }
            }
            return transport;
        }

        private static string In(IEnumerable<object> ids)
        {
            return "(" + string.Join(",", ids.Select(Convert.ToString).DefaultIfEmpty("-1")) + ")";
        }
    }
}
