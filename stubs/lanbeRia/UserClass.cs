// Stand-in for the lanbeRia COM library's User class (the back office's sign-in), over the
// shared back-office store in stubs/BackOffice.
using System;
using System.Data;
using System.Linq;
using BackOffice;

namespace lanbeRia
{
    public class UserClass : User
    {
        /// <summary>
        /// The user is found by name; the password must match unless the caller has already
        /// authenticated the user (ADFS or Windows). Found: the user's locations.
        /// </summary>
        public UserTransport GetUser(string UserName, string Password, bool IsADFSUser, string ClientVersion, short LanguageId = 1)
        {
            UserTransport transport = new UserTransport();
            lock (BackOfficeStore.Sync)
            {
                DataRow user = BackOfficeStore.Table("Users").Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(r["UserName"]) == UserName);
                transport.rsLocations = BackOfficeStore.Structure("LocationId:i LocationCode:s LocationName:s GroupId:i UserGroup:s UserLevel:i ReplicateBinary:i");
                if (user == null || (!IsADFSUser && Convert.ToString(user["Password"]) != Password))
                {
                    transport.CallStatus = BackOfficeStore.CallError;
                    return transport;
                }

                transport.CallStatus = BackOfficeStore.CallOk;
                transport.AppVersion = Convert.ToString(user["AppVersion"]);
                foreach (DataRow userLocation in BackOfficeStore.Table("UserLocations").Select("UserName = " + BackOfficeStore.Quoted(UserName)))
                {
                    DataRow location = BackOfficeStore.Table("Locations").Select("LocationID = " + userLocation["LocationId"]).First();
                    transport.rsLocations.AddNew();
                    transport.rsLocations.Fields["LocationId"].Value = userLocation["LocationId"];
                    transport.rsLocations.Fields["LocationCode"].Value = location["LocationCode"];
                    transport.rsLocations.Fields["LocationName"].Value = location["LocationName"];
                    transport.rsLocations.Fields["GroupId"].Value = userLocation["GroupId"];
                    transport.rsLocations.Fields["UserGroup"].Value = userLocation["UserGroup"];
                    transport.rsLocations.Fields["UserLevel"].Value = userLocation["UserLevel"];
                    transport.rsLocations.Fields["ReplicateBinary"].Value = userLocation["ReplicateBinary"];
                    transport.rsLocations.Update();
                }
            }
            return transport;
        }
    }
}
