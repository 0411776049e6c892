/*
 * Holds the result of a search, which can carry a business event, a vehicle event or both, and the
 * outcome of authenticating a caller.
 */
using EraModels;

namespace EraRestService.Models
{
    /// <summary>
    /// Not in EraModels or EraRestService, where System.DirectoryServices.SearchResult is in scope.
    /// </summary>
    public class SearchResult
    {
        /// <summary>
        /// CallStatus starts as csOk; BusinessEvent and VehicleEvent stay null until they are set.
        /// </summary>
        public SearchResult()
        {
            CallStatus = new CallStatus();
        }

        public short SearchType { get; set; }
        public BusinessEvent BusinessEvent { get; set; }
        public VehicleEvent VehicleEvent { get; set; }
        public CallStatus CallStatus { get; set; }
    }

    public class AuthenticationResult
    {
        public bool Authenticated { get; set; }
        public AccessType AccessType { get; set; }
        public string UserName { get; set; }
        public int LoggedInLocationId { get; set; }
        public string ClientApplication { get; set; }
        public string ISOCountry { get; set; }
        public string ISOCurrency { get; set; }
    }
}
