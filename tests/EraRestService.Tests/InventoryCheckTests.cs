/*
 * Drives the InventoryCheck routes of the running service. The tests treat the three route
 * segments as location, auto-create and lists. One test opens a check at location 1 that did not
 * exist and lists its items. The other updates an item of location 3's open check and then
 * completes that check with PUT, reading back after each step.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EraRestService.Tests
{
    public class InventoryCheckTests
    {
        [Fact]
        public void GetInventoryCheckAnswersNoDataThenStartsACheckWithItemsAndLists()
        {
            // With no open check and no auto-create, the reply is code 4 with InventoryCheckId 0.
            JToken none = Service.Call("GET", "InventoryCheck/1/false/false");
            Assert.Equal(4, (int)none["CallStatus"]["Code"]);
            Assert.Equal(0, (int)none["InventoryCheckId"]);

            JToken check = Service.Call("GET", "InventoryCheck/1/true/true");
            Assert.Equal(0, (int)check["CallStatus"]["Code"]);
            Assert.Equal("alice", (string)check["InitiatorName"]);
            Assert.Equal(JTokenType.Null, check["CompletionDateTime"].Type);
            // Vehicles come first, then equipment, each in id order, which matches how the store
            // builds a new check's items.
            Assert.Equal(new[] { "191-D-12345", "201-D-55555", "CS-001", "GPS-01" }, check["Items"].Select(i => (string)i["TagCode"]));
            Assert.All(check["Items"], i => Assert.Equal(0, (int)i["ItemCheckStatus"]));
            Assert.Equal(new[] { "Available", "On rent", "In service" }, check["VehStatusList"]["EraListItems"].Select(i => (string)i["Description"]));
            Assert.Equal(3, check["EqStatusList"]["EraListItems"].Count());

            // A second read without auto-create finds the check just opened. Without lists,
            // VehStatusList is JSON null.
            JToken again = Service.Call("GET", "InventoryCheck/1/false/false");
            Assert.Equal((int)check["InventoryCheckId"], (int)again["InventoryCheckId"]);
            Assert.Equal(JTokenType.Null, again["VehStatusList"].Type);
        }

        [Fact]
        public void PutInventoryCheckSavesCheckedItemsThenCompletesTheCheck()
        {
            JToken open = Service.Call("GET", "InventoryCheck/3/false/false");
            JToken item = open["Items"][0];
            Assert.Equal("bob", (string)open["LastUpdatedBy"]);
            Assert.Equal("alice", (string)item["LastUpdatedBy"]);
            item["TranType"] = "U";
            item["ItemCheckUserName"] = "alice";
            item["ItemCheckDateTime"] = "/Date(1797244700000)/";
            item["Scanned"] = true;
            open["TranType"] = "U";

            // The edited JToken is sent as a string, and Send escapes its "/Date(...)/" values.
            JToken saved = Service.Call("PUT", "InventoryCheck/" + open["InventoryCheckId"], open.ToString());
            Assert.Equal(0, (int)saved["CallStatus"]["Code"]);
            Assert.Equal(1, (int)saved["Items"][0]["ItemCheckStatus"]);
            Assert.True((bool)saved["Items"][0]["Scanned"]);
            Assert.Equal(1, (int)Service.Call("GET", "InventoryCheck/3/false/false")["Items"][0]["ItemCheckStatus"]);

            // Status 2 completes the check. With Items emptied, only the check row is updated, and
            // afterwards location 3 has no open check, so a read answers code 4.
            open["StatusId"] = 2;
            open["CompleterName"] = "alice";
            open["CompletionDateTime"] = "/Date(1797244800000)/";
            open["Items"] = new JArray();
            JToken completed = Service.Call("PUT", "InventoryCheck/" + open["InventoryCheckId"], open.ToString());
            Assert.Equal(2, (int)completed["StatusId"]);
            Assert.Equal("alice", (string)completed["CompleterName"]);
            Assert.Equal(4, (int)Service.Call("GET", "InventoryCheck/3/false/false")["CallStatus"]["Code"]);
        }
    }
}
