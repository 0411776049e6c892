/*
 * Turns the active rows of the ADO recordset carried by a location transport into a list of
 * location models, copying columns to properties and marking airports by name. The filter it sets
 * stays on the transport's recordset after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using EraModels;

namespace EraRestService
{
    public static class LocationHelper
    {
        public static List<EraModels.Location> ConstructLocations(lorneDex.LocationTransport locTransport)
        {
            List<EraModels.Location> locList = new List<EraModels.Location>();
            ADODB.Recordset rsl = null;
            EraModels.Location location = null;
            LogHelper.LogInformation("start");
            rsl = locTransport.rsLocation;

            if (rsl != null)
            {
                // The filter is applied to the transport's own recordset, so later readers of it
                // see only active rows.
                rsl.Filter = "IsActive=1";
                if (rsl.RecordCount > 0)
                {
                    // The do-while reads a row before testing EOF, so it depends on the count
                    // check above to skip empty results.
                    rsl.MoveFirst();
                    do
                    {
                        location = new EraModels.Location()
                        {
                            LocationId = rsl.Fields["LocationID"].Value,
                            Code = rsl.Fields["LocationCode"].Value.ToString(),
                            LocationType = (EraModels.Location.enumLocationType)rsl.Fields["LocationType"].Value,
                            Description = rsl.Fields["LocationName"].Value.ToString(),
                            AddressLine1 = rsl.Fields["AddressLine1"].Value,
                            RentFrom = rsl.Fields["RentFrom"].Value != 0,
                            ReturnTo = rsl.Fields["ReturnTo"].Value != 0,
                            HideInWebList = rsl.Fields["HideInWebList"].Value != 0,
                            DailyDrivingDistance = rsl.Fields["DailyDrivingDistance"].Value,
                            IsAirport = rsl.Fields["LocationName"].Value.ToString().ToUpper().Contains("AIRPORT"),
                            CityAddress = rsl.Fields["CityAddress"].Value,
                        } ;

                        LogHelper.LogInformation("assign values to Location");
                        // Coordinates are set only when not DBNull, so a missing value leaves the
                        // model's default.
                        if (!(rsl.Fields["Longitude"].Value is System.DBNull))
                            location.Longitude = rsl.Fields["Longitude"].Value;
                        if (!(rsl.Fields["Latitude"].Value is System.DBNull))
                            location.Latitude = rsl.Fields["Latitude"].Value;

                        locList.Add(location);
                        // Without this advance the EOF test never becomes true and the loop never
                        // ends.
                        rsl.MoveNext();
                    } while (!rsl.EOF);
                }
            }
            LogHelper.LogInformation("end");
            // A null or empty recordset returns an empty list, never null.
            return locList;
        }
    }
}
