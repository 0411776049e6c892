// Stand-in for the norvoLia COM library's Vehicle class (vehicles, their events and damage),
// over the shared back-office store in stubs/BackOffice.
using System.Data;
using System.Linq;
using BackOffice;

namespace norvoLia
{
    public class VehicleClass : Vehicle
    {
        public VehicleTransport GetUpdateStructure()
        {
            return new VehicleTransport()
            {
                CallStatus = BackOfficeStore.CallOk,
                rsVehicle = BackOfficeStore.Structure("VehicleId:i TranType:s DateLastUpdated:d LastUpdatedBy:s TimeStamp:t"),
                rsVehicleEvents = BackOfficeStore.Structure("VehicleEventId:i VehicleId:i DateTimeIn:d DateTerminated:d LocationInId:i MileageIn:i FuelIn:i FuelUsed:i CurrentLot:s10 Comment:s TranType:s DateLastUpdated:d UpdatedBy:s TimeStamp:t"),
                rsDamage = BackOfficeStore.Structure("DamageId:i VehicleId:i VehicleEventId:i Status:s StartDate:d DamageAreaId:i DamageTypeId:i DamageItemId:i AccidentTypeId:i Cost:m Comment:s TranType:s DateLastUpdated:d LastUpDatedBy:s TimeStamp:t")
            };
        }

        /// <summary>
        /// Applies the vehicle, vehicle event and damage rows by their TranType; a vehicle that is
        /// not in the store gives an error and nothing is saved.
        /// </summary>
        public VehicleTransport Save(ref VehicleTransport InputVehicleTransport)
        {
            string userId = InputVehicleTransport.UserData.UserId;
            lock (BackOfficeStore.Sync)
            {
                DataRow vehicle = BackOfficeStore.Rows(InputVehicleTransport.rsVehicle).FirstOrDefault();
                if (vehicle == null || BackOfficeStore.Table("Vehicles").Select("VehicleId = " + vehicle["VehicleId"]).Length == 0)
                    return new VehicleTransport() { CallStatus = BackOfficeStore.CallError };

                BackOfficeStore.Apply("Vehicles", "VehicleId", vehicle, userId);
                foreach (DataRow vehicleEvent in BackOfficeStore.Rows(InputVehicleTransport.rsVehicleEvents))
                    BackOfficeStore.Apply("VehicleEvents", "VehicleEventId", vehicleEvent, userId);
                foreach (DataRow damage in BackOfficeStore.Rows(InputVehicleTransport.rsDamage))
                    BackOfficeStore.Apply("Damage", "DamageID", damage, userId);
            }
            return new VehicleTransport() { CallStatus = BackOfficeStore.CallOk };
        }
    }
}
