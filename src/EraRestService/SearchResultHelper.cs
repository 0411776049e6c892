/*
 * Builds a SearchResult from a dravaLia.SearchResultTransport, a set of recordsets, and picks
 * which shape to build by which recordsets hold rows. The transport's numeric CallStatus is cast
 * to the enum and passed to whichever helper builds the result. The search's own status code is
 * then copied back from the object that helper returns.
 */
using EraModels;
using EraRestService.Models;

namespace EraRestService
{
    public static class SearchResultHelper
    {
        /// <summary>
        /// A business event found gives the event with its roles, vehicle events and notes; a
        /// vehicle found without an event gives its current vehicle event; nothing found gives
        /// CallStatus NoData.
        /// </summary>
        public static SearchResult ConstructSearchResult(dravaLia.SearchResultTransport searchResultTransport)
        {
            SearchResult searchResult = new SearchResult() { SearchType = searchResultTransport.SearchType };
            // The cast does no range check, so a number outside CallStatus.enumCallStatus passes
            // through as an unnamed enum value.
            CallStatus.enumCallStatus callStatusCode = (CallStatus.enumCallStatus)searchResultTransport.CallStatus;

            LogHelper.LogInformation("start");
            // A null recordset and an empty one are treated alike. When both rsBusinessEvent and
            // rsVehicleEvents have rows, only this branch runs, and the vehicle events reach the
            // result through ConstructBusinessEvent.
            if (searchResultTransport.rsBusinessEvent != null && searchResultTransport.rsBusinessEvent.RecordCount > 0)
            {
                LogHelper.LogInformation("calling ConstructBusinessEvent");
                searchResult.BusinessEvent = BusinessEventHelper.ConstructBusinessEvent(null, searchResultTransport.rsBusinessEvent, searchResultTransport.rsRole,
                    searchResultTransport.rsCustomer, searchResultTransport.rsId, searchResultTransport.rsVehicleEvents, searchResultTransport.rsVehicle,
                    searchResultTransport.rsDamage, searchResultTransport.rsEquipment, null, null, searchResultTransport.rsNotes, callStatusCode);
                // The outcome is the built event's own status, so whatever status that helper sets
                // replaces the one passed in.
                searchResult.CallStatus.Code = searchResult.BusinessEvent.CallStatus.Code;
            }
            else if (searchResultTransport.rsVehicleEvents != null && searchResultTransport.rsVehicleEvents.RecordCount > 0)
            {
                LogHelper.LogInformation("calling ConstructVehicleEvent");
                // Rewinds the cursor so the build starts at the first vehicle-event record,
                // whatever position the transport left it at. The business-event branch does no
                // such rewind.
                searchResultTransport.rsVehicleEvents.MoveFirst();
                searchResult.VehicleEvent = VehicleEventHelper.ConstructVehicleEvent(searchResultTransport.rsVehicleEvents, searchResultTransport.rsVehicle,
                    searchResultTransport.rsDamage, searchResultTransport.rsEquipment, callStatusCode);
                searchResult.CallStatus.Code = searchResult.VehicleEvent.CallStatus.Code;
            }
            else
            {
                searchResult.CallStatus.Code = CallStatus.enumCallStatus.NoData;
            }
            LogHelper.LogInformation("end");
            return searchResult;
        }
    }
}
