// Stand-in for the lorneDex COM library's Location class, over the shared back-office store in
// stubs/BackOffice.
using BackOffice;

namespace lorneDex
{
    public class LocationClass : Location
    {
        /// <summary>
        /// Every office location, seen from the given location; a location that is not in the
        /// store gives an error and no rows.
        /// </summary>
        public LocationTransport GetOfficeLocations(int LocationId = 1, short LanguageId = 1)
        {
            LocationTransport transport = new LocationTransport();
            lock (BackOfficeStore.Sync)
            {
                if (BackOfficeStore.Table("Locations").Select("LocationID = " + LocationId).Length == 0)
                {
                    transport.CallStatus = BackOfficeStore.CallError;
                    return transport;
                }
                transport.CallStatus = BackOfficeStore.CallOk;
                transport.rsLocation = BackOfficeStore.Select("Locations", "", "LocationID");
            }
            return transport;
        }
    }
}
