/*
 * Checks the search, business-event and vehicle-event routes of the running service through
 * Service.Call, which sends JSON and returns the parsed reply. The expected values are fixed
 * records the service already holds, such as event 5001 and vehicle event 6001. Some tests change
 * those records with PUT, so later reads see the change, and tests in the assembly run one at a
 * time. The last three tests skip HTTP and call VehicleEventHelper and BusinessEventHelper by
 * reflection through Service.Invoke, passing hand-built recordsets, to check how those helpers
 * fill the call status.
 */
using System.Data;
using System.Linq;
using ADODB;
using EraModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EraRestService.Tests
{
    public class EventsAndSearchTests
    {
        [Fact]
        public void SearchByReferenceAnswersTheEventWithRentersVehicleEventsAndNotes()
        {
            // Search type 1 is by reference. The test expects EXT-9 to answer event 5001, whose
            // Reference is C5001, so the key searched need not be the Reference that comes back.
            JToken result = Service.Call("GET", "SearchResult/1/EXT-9");
            JToken businessEvent = result["BusinessEvent"];

            Assert.Equal(0, (int)result["CallStatus"]["Code"]);
            Assert.Equal(5001, (int)businessEvent["EventId"]);
            Assert.Equal("C5001", (string)businessEvent["Reference"]);
            Assert.Equal(new[] { 301, 302 }, businessEvent["RRList"].Select(r => (int)r["Renter"]["RenterId"]));
            // The first renter's membership number is expected masked to its last four characters,
            // while the second renter's DL998877 comes back whole, so the test expects masking on
            // one identification and not the other.
            Assert.Equal(new[] { "************1111" }, businessEvent["RRList"][0]["Renter"]["IdentList"].Select(i => (string)i["MembershipNumber"]));
            Assert.Equal("DL998877", (string)businessEvent["RRList"][1]["Renter"]["IdentList"][0]["MembershipNumber"]);

            JToken vehicleEvent = businessEvent["VEList"].Single();
            Assert.Equal("191-D-12345", (string)vehicleEvent["Vehicle"]["PlateNo"]);
            Assert.Equal(new[] { 701 }, vehicleEvent["Vehicle"]["DamageList"].Select(d => (int)d["DamageId"]));
            Assert.Equal("CS-001", (string)vehicleEvent["EquipmentEventList"].Single()["Equipment"]["Identifier"]);
            Assert.Equal("Customer asked for a child seat", (string)businessEvent["NoteList"].Single()["NoteText"]);

            // A second lookup, by C5002, is expected to answer the event whose Reference is
            // RA5002, the same kind of mismatch as EXT-9 and C5001.
            Assert.Equal("RA5002", (string)Service.Call("GET", "SearchResult/1/C5002")["BusinessEvent"]["Reference"]);
        }

        [Fact]
        public void SearchByPlateAnswersTheCurrentVehicleEventAndUnknownAnswersNoData()
        {
            // Search type 2 is by plate. It answers only a VehicleEvent, and BusinessEvent comes
            // back as JSON null.
            JToken result = Service.Call("GET", "SearchResult/2/191-D-12345");
            Assert.Equal(JTokenType.Null, result["BusinessEvent"].Type);
            Assert.Equal(6001, (int)result["VehicleEvent"]["VehicleEventId"]);
            Assert.Equal(12000, (int)result["VehicleEvent"]["MileageOut"]);

            // Code 4 is what the test expects for a reference that matches nothing.
            Assert.Equal(4, (int)Service.Call("GET", "SearchResult/1/UNKNOWN")["CallStatus"]["Code"]);
        }

        [Fact]
        public void PutBusinessEventSavesAPaymentAndAnswersPaymentsAndChargeBalances()
        {
            // Dates are written as "/Date(ms)/" strings, and Send escapes them into the form WCF
            // reads. IdentId 402 is expected to give the masked MOPNumber checked below.
            var update = new { EventId = 5002, SaveAction = 1, TranType = "U", OwningLocationId = 3, LocationOutId = 3, LocationInId = 1, DateTimeOut = "/Date(1795168800000)/", DateTimeIn = "/Date(1795341600000)/", PaymentList = new[] { new { IdentId = 402, Amount = 50.0m, TranType = "I" } } };
            JToken saved = Service.Call("PUT", "BusinessEvent/5002", update);

            Assert.Equal(0, (int)saved["CallStatus"]["Code"]);
            JToken payment = saved["PaymentList"].Single();
            Assert.Equal(50.0m, (decimal)payment["Amount"]);
            Assert.Equal("****8877", (string)payment["MOPNumber"]);
            JToken charge = saved["ChargeList"].Single();
            Assert.Equal(110.7m, (decimal)charge["Amount"]);
            Assert.Equal(50.0m, (decimal)charge["AmountPaid"]);
            // DisplayBalanceNet is compared as text with three decimals, not as a number.
            Assert.Equal("49.350", (string)charge["DisplayBalanceNet"]);
            // Reading event 5002 back by its RA5002 reference shows that LocationInId, changed
            // from 3 to 1 in the update, was kept.
            Assert.Equal(1, (int)Service.Call("GET", "SearchResult/1/RA5002")["BusinessEvent"]["LocationInId"]);
        }

        [Fact]
        public void PutBusinessEventOfUnknownEventAnswersErrorAndDispatchMailAnswersOk()
        {
            // An event id the service does not hold answers code 1, not an HTTP error, since Send
            // would fail the test on a non-success status.
            Assert.Equal(1, (int)Service.Call("PUT", "BusinessEvent/9999", new { EventId = 9999, SaveAction = 1, TranType = "U" })["CallStatus"]["Code"]);

            // SaveAction 2 carries only a NotificationList, with none of the event fields sent in
            // the update above, and still expects code 0.
            var mail = new { EventId = 5001, SaveAction = 2, NotificationList = new[] { new { RenterId = 301, NotificationEntityId = 5001, NotificationType = 1, NotificationItemType = 3, Description = "sean@example.com", TranType = "I" } } };
            Assert.Equal(0, (int)Service.Call("PUT", "BusinessEvent/5001", mail)["CallStatus"]["Code"]);
        }

        [Fact]
        public void PutVehicleEventSavesMileageAndDamageAndRefusesAnUnknownVehicle()
        {
            // The Lot sent has 17 characters. The read below expects only its first 10,
            // "LOT-C2-EXT".
            var update = new { VehicleEventId = 6002, TranType = "U", MileageIn = 30720, FuelIn = 5, Lot = "LOT-C2-EXTRA-LONG", LocationInId = 2, Vehicle = new { VehicleId = 102, TranType = "U", DamageList = new[] { new { TranType = "I", Status = "Open", Area = 2, Type = 4, Item = 31, Cost = 80m, Comment = "New scratch" } } } };
            Assert.Equal(0, (int)Service.Call("PUT", "VehicleEvent/6002", update)["CallStatus"]["Code"]);

            // Plate 201-D-55555 is expected to lead to vehicle event 6002, so its MileageIn and
            // damage reflect the PUT above.
            JToken vehicleEvent = Service.Call("GET", "SearchResult/2/201-D-55555")["VehicleEvent"];
            Assert.Equal(30720, (int)vehicleEvent["MileageIn"]);
            Assert.Equal("LOT-C2-EXT", (string)vehicleEvent["Lot"]);
            Assert.Contains("New scratch", vehicleEvent["Vehicle"]["DamageList"].Select(d => (string)d["Comment"]));

            // Vehicle 999 is not held, so the whole update answers code 1.
            var unknown = new { VehicleEventId = 1, TranType = "U", Vehicle = new { VehicleId = 999, TranType = "U" } };
            Assert.Equal(1, (int)Service.Call("PUT", "VehicleEvent/1", unknown)["CallStatus"]["Code"]);
        }

        [Fact]
        public void VehicleEventHelperDefaultsAllowDamageAndWarnsWhenNoEvent()
        {
            // The columns are added in this order because Rows.Add below fills them by position: 8
            // ints, 3 dates, 3 ints, 4 strings, a bool and a byte array, 20 in all.
            DataTable events = new DataTable();
            foreach (string column in "VehicleEventId EventTypeId AccessLevel MileageOut MileageIn LocationOutId LocationInId VehicleId".Split(' '))
                events.Columns.Add(column, typeof(int));
            foreach (string column in "DateTimeOut DateTimeIn DateTerminated".Split(' '))
                events.Columns.Add(column, typeof(System.DateTime));
            foreach (string column in "FuelOut FuelIn FuelUsed".Split(' '))
                events.Columns.Add(column, typeof(int));
            foreach (string column in "CurrentLot Comment StaffUserId RANo".Split(' '))
                events.Columns.Add(column, typeof(string));
            events.Columns.Add("Activated", typeof(bool));
            events.Columns.Add("Timestamp", typeof(byte[]));
            // VehicleId is null in this row, which is why the constructed event is expected to
            // have no Vehicle.
            events.Rows.Add(7, 1, 1, 100, 0, 1, 1, null, null, null, null, null, null, null, "L1", "", "bob", "R7", true, System.BitConverter.GetBytes(5L));

            // The three nulls and csOk fill the helper's remaining parameters by position.
            // AllowDamage is expected to default to Allow.
            VehicleEvent vehicleEvent = (VehicleEvent)Service.Invoke(typeof(VehicleEventHelper), "ConstructVehicleEvent", new RecordsetClass(events), null, null, null, CallStatus.enumCallStatus.csOk);
            Assert.Equal(VehicleEvent.enumVehEventAllowDamage.Allow, vehicleEvent.AllowDamage);
            Assert.Equal(CallStatus.enumCallStatus.csOk, vehicleEvent.CallStatus.Code);
            Assert.Null(vehicleEvent.Vehicle);

            // DataTable.Clone copies the columns without rows, so the helper sees an empty
            // recordset and is expected to answer Warning.
            VehicleEvent none = (VehicleEvent)Service.Invoke(typeof(VehicleEventHelper), "ConstructVehicleEvent", new RecordsetClass(events.Clone()), null, null, null, CallStatus.enumCallStatus.csOk);
            Assert.Equal(CallStatus.enumCallStatus.Warning, none.CallStatus.Code);
        }

        [Fact]
        public void BusinessEventHelperAnswersNotFoundWithoutAnEvent()
        {
            // Only the second argument is a recordset, and it has no columns or rows. An empty
            // event recordset is expected to give BusinessEventNotFound.
            BusinessEvent businessEvent = (BusinessEvent)Service.Invoke(typeof(BusinessEventHelper), "ConstructBusinessEvent", null, new RecordsetClass(new DataTable()), null, null, null, null, null, null, null, null, null, null, CallStatus.enumCallStatus.csOk);
            Assert.Equal(CallStatus.enumCallStatus.BusinessEventNotFound, businessEvent.CallStatus.Code);
        }
    }
}
