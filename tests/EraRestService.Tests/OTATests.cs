/*
 * Sends OTA requests to the running service as POST OTA with a numeric RequestType. The types used
 * are 1 for availability, 2 for reservation, 3 for modification, 4 for cancellation and 8 for
 * retrieval. Reserve, Retrieve, ResCore, Info and Source build those bodies as anonymous objects,
 * and Send turns them into JSON. Reservations made by one test are read back, changed or cancelled
 * within that same test. The last test calls OTAHelper.ConstructOTAResponse directly by
 * reflection, to check how child recordsets are grouped under each availability by ParentID.
 */
using System;
using System.Linq;
using System.Reflection;
using ADODB;
using BackOffice;
using EraModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EraRestService.Tests
{
    public class OTATests
    {
        // 3 rental days: 2026-12-17 10:00 to 2026-12-20 10:00 (UTC).
        private const string PickUp = "/Date(1797415200000)/";
        /// <summary>
        /// PickUp and Return are 259,200,000 ms apart, which is 72 hours.
        /// </summary>
        private const string Return = "/Date(1797674400000)/";

        /// <summary>
        /// Asks for two SIPP codes, CDMR then EDMR, and one item of equipment type 7, returning at
        /// a different location code, DUBA.
        /// </summary>
        public static object Availability(string pickUpCode, string currency) => new
        {
            RequestType = 1,
            OTA_VehAvailRateRQ = new
            {
                POS = new { Source = new { ISOCountry = "IE", ISOCurrency = currency } },
                VehAvailRQCore = new
                {
                    VehRentalCore = new { PickUpDateTime = PickUp, ReturnDateTime = Return, PickUpLocation = new { LocationCode = pickUpCode }, ReturnLocation = new { LocationCode = "DUBA" } },
                    VehPrefs = new[] { new { Code = "CDMR", CodeContext = "SIPP", VehType = new { VehicleCategory = "1" } }, new { Code = "EDMR", CodeContext = "SIPP", VehType = new { VehicleCategory = "1" } } },
                    DriverType = new { Code = "ADT", Age = 35, Quantity = 1 },
                    RateQualifier = new { PromotionCode = "" },
                    SpecialEquipPrefs = new[] { new { EquipType = "7", Quantity = 1 } }
                },
                VehAvailRQInfo = new { CoveragePrefs = new object[0], OffLocServices = new object[0] }
            }
        };

        /// <summary>
        /// The return time is a parameter so the modification test can lengthen the rental. Pick-up
        /// and return are both at DUB.
        /// </summary>
        private static object ResCore(string returnDateTime) => new
        {
            VehRentalCore = new { PickUpDateTime = PickUp, ReturnDateTime = returnDateTime, PickUpLocation = new { LocationCode = "DUB" }, ReturnLocation = new { LocationCode = "DUB" } },
            Customer = new { Primary = new { PersonName = new { GivenName = "Mary", Surname = "Byrne" }, Telephones = new[] { new { PhoneNumber = "+353 1 555 0101", PhoneTechType = "1", PhoneUseType = "H" } }, Emails = new[] { new { Address = "mary@example.com" } }, Documents = new[] { new { DocType = "DL", DocID = "IE12345", DocIssueLocation = "IE" } } } },
            VehPref = new { Code = "CDMR", CodeContext = "SIPP" },
            DriverType = new { Code = "ADT", Age = 45, Quantity = 1 },
            RateQualifier = new { RateQualifier = "BAR" },
            SpecialEquipPrefs = new object[0]
        };

        private static readonly object Info = new { ArrivalDetails = new { Number = "EI123" }, CoveragePrefs = new[] { new { CoverageType = "CDW" } }, OffLocServices = new[] { new { Type = "Delivery", Address = new { AddressLines = new[] { "1 Harbour View", "Howth" } } } } };

        private static readonly object Source = new { Source = new { ISOCountry = "IE", ISOCurrency = "EUR" } };

        private static JToken Reserve() => Service.Call("POST", "OTA", new { RequestType = 2, OTA_VehResRQ = new { POS = Source, VehResRQCore = ResCore(Return), VehResRQInfo = Info } });

        /// <summary>
        /// Type "14" marks the UniqueID as a reservation number.
        /// </summary>
        private static JToken Retrieve(string uniqueId) => Service.Call("POST", "OTA", new { RequestType = 8, OTA_VehRetResRQ = new { VehRetResRQCore = new { UniqueID = new { UniqueID = uniqueId, Type = "14" } } } });

        [Fact]
        public void AvailabilityPricesEachPreferredVehicleForTheRentalDays()
        {
            JToken response = Service.Call("POST", "OTA", Availability("DUB", "EUR"));

            Assert.Equal(0, (int)response["CallStatus"]["Code"]);
            // EDMR is expected first even though it was requested second.
            Assert.Equal(new[] { "EDMR", "CDMR" }, response["VehAvails"].Select(a => (string)a["Vehicle"]["Code"]));
            // Over 3 days this is 35 a day for EDMR and 45 a day for CDMR.
            Assert.Equal(new[] { 105m, 135m }, response["VehAvails"].Select(a => (decimal)a["TotalCharge"]["RateTotalAmount"]));
            // Each estimated total is 26.5 above its rate total: 24 is the equipment charge
            // checked below, and 2.5 is the amount the reservation test also subtracts.
            Assert.Equal(new[] { 131.5m, 161.5m }, response["VehAvails"].Select(a => (decimal)a["TotalCharge"]["EstimatedTotalAmount"]));
            Assert.Equal(24m, (decimal)response["VehAvails"][0]["PricedEquips"].Single()["Charge"]["Amount"]);
            // The day quantity equals the 3 rental days.
            Assert.Equal(3, (int)response["VehAvails"][0]["Calculations"].Single()["Quantity"]);
            Assert.Equal("EUR", (string)response["VehAvails"][1]["TotalCharge"]["CurrencyCode"]);
        }

        [Fact]
        public void ReservationAnswersAUniqueIdConfirmedAndThePrice()
        {
            JToken response = Reserve();

            Assert.StartsWith("R", (string)response["UniqueID"]["UniqueID"]);
            Assert.Equal("Confirmed", (string)response["Status"]);
            // Subtracting 2.5 leaves 180 for the reservation's estimated total.
            Assert.Equal(180m, (decimal)response["VehAvails"].Single()["TotalCharge"]["EstimatedTotalAmount"] - 2.5m);
            Assert.Equal("Byrne", (string)response["Customer"]["Primary"]["PersonName"]["Surname"]);
            Assert.Equal("IE12345", (string)response["Customer"]["Primary"]["Documents"].Single()["DocID"]);
        }

        [Fact]
        public void RetrievalAnswersTheKeptReservationAndCustomer()
        {
            string uniqueId = (string)Reserve()["UniqueID"]["UniqueID"];
            JToken response = Retrieve(uniqueId);

            Assert.Equal(uniqueId, (string)response["UniqueID"]["UniqueID"]);
            Assert.Equal("Confirmed", (string)response["Status"]);
            Assert.Equal("mary@example.com", (string)response["Customer"]["Primary"]["Emails"].Single()["Address"]);
            Assert.Equal("IE12345", (string)response["Customer"]["Primary"]["Documents"].Single()["DocID"]);
        }

        [Fact]
        public void ModificationToOtherDatesAnswersTheNewPrice()
        {
            string uniqueId = (string)Reserve()["UniqueID"]["UniqueID"];
            // 5 days instead of 3.
            var modify = new { RequestType = 3, OTA_VehModifyRQ = new { POS = Source, UniqueID = new { UniqueID = uniqueId, Type = "14" }, VehModifyRQCore = ResCore("/Date(1797847200000)/"), VehModifyRQInfo = Info } };
            JToken response = Service.Call("POST", "OTA", modify);

            Assert.Equal(uniqueId, (string)response["UniqueID"]["UniqueID"]);
            // At CDMR's 45 a day, 5 days give 225, up from 135 for 3 days.
            Assert.Equal(225m, (decimal)response["VehAvails"].Single()["TotalCharge"]["RateTotalAmount"]);
            Assert.Equal("IE12345", (string)response["Customer"]["Primary"]["Documents"].Single()["DocID"]);
            // Retrieval shows the modified price was kept, not just answered.
            Assert.Equal(225m, (decimal)Retrieve(uniqueId)["VehAvails"].Single()["TotalCharge"]["RateTotalAmount"]);
        }

        [Fact]
        public void CancellationAnswersCancelledAndRetrievalShowsIt()
        {
            string uniqueId = (string)Reserve()["UniqueID"]["UniqueID"];
            JToken response = Service.Call("POST", "OTA", new { RequestType = 4, OTA_VehCancelRQ = new { POS = Source, VehCancelRQCore = new { UniqueID = new { UniqueID = uniqueId, Type = "14" } } } });

            Assert.Equal("Cancelled", (string)response["Status"]);
            Assert.Equal("Cancelled", (string)Retrieve(uniqueId)["Status"]);
        }

        [Fact]
        public void UnknownLocationOrUniqueIdAnswersTheErrorAndUnhandledTypeAnswersNull()
        {
            JToken unknownLocation = Service.Call("POST", "OTA", Availability("NOWHERE", "EUR"));
            Assert.Equal(1, (int)unknownLocation["CallStatus"]["Code"]);
            // An unknown pick-up code answers code 1, with the code named in the error text, and
            // no availabilities.
            Assert.Contains("NOWHERE", (string)unknownLocation["Errors"].Single()["ShortText"]);
            Assert.Equal(JTokenType.Null, unknownLocation["VehAvails"].Type);

            // An unknown reservation number comes back as an error whose Code is UniqueID.
            Assert.Equal("UniqueID", (string)Retrieve("R999999")["Errors"].Single()["Code"]);
            // A request type the service does not handle answers a JSON null body, not an error
            // object.
            Assert.Equal(JTokenType.Null, Service.Call("POST", "OTA", new { RequestType = 5 }).Type);
        }

        [Fact]
        public void OTAHelperPutsEachChildUnderItsAvailabilityAndMapsErrors()
        {
            // The transport type is found by name in OTAHelper's assembly and filled through
            // reflection, the same way Service.Invoke reaches the helpers.
            Type transportType = typeof(OTAHelper).Assembly.GetType("mivoRia.OTATransport");
            object transport = Activator.CreateInstance(transportType);
            // Builds a recordset from a "name:type" column list through BackOfficeStore.Structure.
            // Each row's values must be in the list's column order, and the recordset is stored in
            // the named transport field.
            void Set(string field, string columns, params object[][] rows)
            {
                RecordsetClass recordset = (RecordsetClass)Service.Invoke(typeof(BackOfficeStore), "Structure", columns);
                foreach (object[] row in rows)
                    recordset.Table.Rows.Add(row);
                transportType.GetField(field).SetValue(transport, recordset);
            }
            Set("rsErrors", "Type:s Code:s ShortText:s", new object[] { "3", "X1", "Rate closed" });
            // Two availabilities, ids 1 and 2. Every child recordset below links to them through
            // ParentID.
            Set("rsVehAvailCore", "ID:i Code:s CodeContext:s VehicleCategory:s Status:s CurrencyCode:s RateTotalAmount:m EstimatedTotalAmount:m",
                new object[] { 1, "CDMR", "SIPP", "1", "Available", "EUR", 100m, 130m }, new object[] { 2, "EDMR", "SIPP", "1", "OnRequest", "EUR", 80m, 90m });
            // The charge rows are given with parent 2 first, so the asserts check grouping by
            // ParentID, not by row position.
            Set("rsVehicleCharges", "ParentID:i Purpose:s Description:s Amount:m CurrencyCode:s",
                new object[] { 2, "1", "T&M", 80m, "EUR" }, new object[] { 1, "1", "T&M", 100m, "EUR" });
            // Only parent 1 gets a calculation, so the second availability is expected to have an
            // empty list.
            Set("rsCalculations", "ParentID:i UnitCharge:m UnitName:s Quantity:i", new object[] { 1, 50m, "Day", 2 });
            Set("rsPricedEquips", "ParentID:i EquipType:s Quantity:i Amount:m CurrencyCode:s", new object[] { 2, "7", 1, 10m, "EUR" });
            Set("rsPricedCoverages", "ParentID:i CoverageType:s Amount:m CurrencyCode:s", new object[] { 1, "CDW", 30m, "EUR" });
            // A fee of 0 is still expected to be kept under parent 2.
            Set("rsFees", "ParentID:i Purpose:s Description:s Amount:m CurrencyCode:s", new object[] { 2, "Fee", "Airport", 0m, "EUR" });

            // csError is passed in and is expected to come back unchanged, with the availabilities
            // still built from the rows.
            OTA_Response response = (OTA_Response)Service.Invoke(typeof(OTAHelper), "ConstructOTAResponse", new OTA_Request { RequestType = OTA_Request.enumRequestType.rtOTA_VehAvailRateRQ }, transport, CallStatus.enumCallStatus.csError);

            Assert.Equal(CallStatus.enumCallStatus.csError, response.CallStatus.Code);
            Assert.Equal("Rate closed", response.Errors.Single().ShortText);
            OTA_VehAvail first = response.VehAvails[0], second = response.VehAvails[1];
            Assert.Equal(100m, first.VehicleCharges.Single().Amount);
            Assert.Equal(80m, second.VehicleCharges.Single().Amount);
            Assert.Equal(2, first.Calculations.Single().Quantity);
            Assert.Empty(second.Calculations);
            Assert.Equal("CDW", first.PricedCoverages.Single().Coverage.CoverageType);
            Assert.Equal("7", second.PricedEquips.Single().Equipment.EquipType);
            Assert.Empty(first.Fees);
            Assert.Equal("Airport", second.Fees.Single().Description);
            Assert.Equal("OnRequest", second.Status);
        }
    }
}
