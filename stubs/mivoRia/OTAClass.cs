// Stand-in for the mivoRia COM library's OTA class, the rental system's reservation engine:
// prices from the rate rows of the shared back-office store in stubs/BackOffice, and keeps
// reservations in that store while the service runs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using ADODB;
using BackOffice;

namespace mivoRia
{
    public class OTAClass : OTA
    {
        private const string RentalCoreColumns = "UniqueID_ID:s UniqueID_Type:s Status:s PickUpDateTime:d ReturnDateTime:d PickUpLocation_Code:s ReturnLocation_Code:s Arrival_Number:s";

        public OTATransport GetOTATransport()
        {
            return new OTATransport()
            {
                CallStatus = BackOfficeStore.CallOk,
                rsSource = BackOfficeStore.Structure("ISOCountry:s ISOCurrency:s"),
                rsVehRentalCore = BackOfficeStore.Structure(RentalCoreColumns),
                rsVehPrefs = BackOfficeStore.Structure("Code:s CodeContext:s VehicleCategory:s"),
                rsDriverType = BackOfficeStore.Structure("Code:s Age:i Quantity:i"),
                rsRateQualifier = BackOfficeStore.Structure("CorpDiscountNmbr:s PromotionCode:s PromotionVendorCode:s RateQualifier:s"),
                rsErrors = BackOfficeStore.Structure("Type:s Code:s ShortText:s"),
                rsVehAvailCore = BackOfficeStore.Structure("ID:i Code:s CodeContext:s VehicleCategory:s Status:s CurrencyCode:s RateTotalAmount:m EstimatedTotalAmount:m"),
                rsVehicleCharges = BackOfficeStore.Structure("ParentID:i Purpose:s Description:s Amount:m CurrencyCode:s"),
                rsPricedEquips = BackOfficeStore.Structure("ParentID:i EquipType:s Quantity:i Amount:m CurrencyCode:s"),
                rsFees = BackOfficeStore.Structure("ParentID:i Purpose:s Description:s Amount:m CurrencyCode:s"),
                rsPricedCoverages = BackOfficeStore.Structure("ParentID:i CoverageType:s Amount:m CurrencyCode:s"),
                rsCustomers = BackOfficeStore.Structure("ID:i CustomerId:i GivenName:s Surname:s BirthDate:d"),
                rsTelephones = BackOfficeStore.Structure("CustomerID:i PhoneNumber:s PhoneTechType:s PhoneUseType:s ShareMarketInd:b"),
                rsEmails = BackOfficeStore.Structure("CustomerID:i Address:s ShareMarketInd:b"),
                rsCalculations = BackOfficeStore.Structure("ParentID:i UnitCharge:m UnitName:s Quantity:i"),
                rsOffLocServices = BackOfficeStore.Structure("ID:i Type:s"),
                rsAddressLines = BackOfficeStore.Structure("ParentID:i AddressLine:s"),
                rsDocuments = BackOfficeStore.Structure("CustomerID:i DocType:s DocID:s ExpireDate:d DocIssueLocation:s EffectiveDate:d")
            };
        }

        /// <summary>
        /// Availability prices every rate that fits the vehicle preferences; a reservation prices
        /// the requested vehicle and keeps it under a new unique id; a modification replaces the
        /// kept reservation, a cancellation marks it Cancelled, a retrieval answers it as kept.
        /// </summary>
        public OTATransport Request(ref OTATransport InputOTATransport)
        {
            OTATransport input = InputOTATransport;
            OTATransport answer = GetOTATransport();
            answer.RequestType = input.RequestType;
            DataRow core = BackOfficeStore.Rows(input.rsVehRentalCore).FirstOrDefault();
            string uniqueId = core == null ? "" : Convert.ToString(core["UniqueID_ID"]);

            lock (BackOfficeStore.Sync)
            {
                switch (input.RequestType)
                {
                    case RequestType.reqVehAvailRate:
                        if (LocationsKnown(core, ref answer))
                            Price(input, core, answer);
                        return answer;

                    case RequestType.reqVehRes:
                    case RequestType.reqVehModify:
                        if (input.RequestType == RequestType.reqVehRes)
                            uniqueId = "R" + (100001 + BackOfficeStore.Reservations.Count);
                        else if (!BackOfficeStore.Reservations.ContainsKey(uniqueId))
                            return Error(answer, "UniqueID", "Unknown reservation " + uniqueId);
                        if (!LocationsKnown(core, ref answer))
                            return answer;
                        if (Price(input, core, answer) == 0)
                            return Error(answer, "Vehicle", "The requested vehicle is not available");

                        answer.rsVehRentalCore.AddNew();
                        foreach (DataColumn column in core.Table.Columns)
                            answer.rsVehRentalCore.Fields[column.ColumnName].Value = core[column];
                        answer.rsVehRentalCore.Fields["UniqueID_ID"].Value = uniqueId;
                        answer.rsVehRentalCore.Fields["UniqueID_Type"].Value = "14";
                        answer.rsVehRentalCore.Fields["Status"].Value = "Confirmed";
                        answer.rsVehRentalCore.Update();
                        answer.rsCustomers = Copy(input.rsCustomers);
                        foreach (DataRow customer in BackOfficeStore.Rows(answer.rsCustomers).Where(c => c.IsNull("CustomerId")))
                            customer["CustomerId"] = 7000 + BackOfficeStore.Reservations.Count + 1;
                        answer.rsTelephones = Copy(input.rsTelephones);
                        answer.rsEmails = Copy(input.rsEmails);
                        answer.rsDocuments = Copy(input.rsDocuments);
                        BackOfficeStore.Reservations[uniqueId] = answer;
                        return CopyAll(answer);

                    case RequestType.reqVehCancel:
                    case RequestType.reqVehRetRes:
                        if (!BackOfficeStore.Reservations.TryGetValue(uniqueId, out OTATransport kept))
                            return Error(answer, "UniqueID", "Unknown reservation " + uniqueId);
                        if (input.RequestType == RequestType.reqVehCancel)
                            BackOfficeStore.Rows(kept.rsVehRentalCore).First()["Status"] = "Cancelled";
                        kept.RequestType = input.RequestType;
                        return CopyAll(kept);

                    default:
                        return Error(answer, "RequestType", "Request type not supported");
                }
            }
        }

        private static bool LocationsKnown(DataRow core, ref OTATransport answer)
        {
            foreach (string column in new[] { "PickUpLocation_Code", "ReturnLocation_Code" })
            {
                if (BackOfficeStore.Table("Locations").Select("LocationCode = " + BackOfficeStore.Quoted(core[column])).Length == 0)
                {
                    answer = Error(answer, "LocationCode", "Unknown location code " + core[column]);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// One availability for each rate at the pick-up location, in the source's currency, that
        /// fits a vehicle preference (every rate when none is given), priced for the rental days
        /// with the requested equipment, coverages and the location's fees. Returns how many.
        /// </summary>
        private static int Price(OTATransport input, DataRow core, OTATransport answer)
        {
            string currency = Convert.ToString(BackOfficeStore.Rows(input.rsSource).Select(r => r["ISOCurrency"]).FirstOrDefault());
            string pickUp = Convert.ToString(core["PickUpLocation_Code"]);
            DateTime from = Convert.ToDateTime(core["PickUpDateTime"]);
            DateTime to = Convert.ToDateTime(core["ReturnDateTime"]);
            int days = Math.Max(1, (int)Math.Ceiling((to - from).TotalHours / 24));
            List<DataRow> preferences = BackOfficeStore.Rows(input.rsVehPrefs).ToList();
            int id = 0;

            foreach (DataRow rate in BackOfficeStore.Table("Rates").Select("LocationCode = " + BackOfficeStore.Quoted(pickUp) + " AND CurrencyCode = " + BackOfficeStore.Quoted(currency), "DailyRate"))
            {
                if (preferences.Count > 0 && !preferences.Any(p => Fits(p, "Code", rate) && Fits(p, "VehicleCategory", rate)))
                    continue;
                id++;
                decimal dailyRate = Convert.ToDecimal(rate["DailyRate"]);
                decimal total = dailyRate * days;
                AddRow(answer.rsVehicleCharges, id, "Purpose", "1", "Description", "Time and mileage", "Amount", total, "CurrencyCode", currency);
                AddRow(answer.rsCalculations, id, "UnitCharge", dailyRate, "UnitName", "Day", "Quantity", days);

                foreach (DataRow equip in BackOfficeStore.Rows(input.rsPricedEquips))
                {
                    DataRow equipRate = BackOfficeStore.Table("EquipRates").Select("EquipType = " + BackOfficeStore.Quoted(equip["EquipType"]) + " AND CurrencyCode = " + BackOfficeStore.Quoted(currency)).FirstOrDefault();
                    if (equipRate == null)
                        continue;
                    int quantity = equip.IsNull("Quantity") ? 1 : Convert.ToInt32(equip["Quantity"]);
                    decimal amount = Convert.ToDecimal(equipRate["DailyRate"]) * days * quantity;
                    total += amount;
                    AddRow(answer.rsPricedEquips, id, "EquipType", equip["EquipType"], "Quantity", quantity, "Amount", amount, "CurrencyCode", currency);
                }
                foreach (DataRow coverage in BackOfficeStore.Rows(input.rsPricedCoverages))
                {
                    DataRow coverageRate = BackOfficeStore.Table("CoverageRates").Select("CoverageType = " + BackOfficeStore.Quoted(coverage["CoverageType"]) + " AND CurrencyCode = " + BackOfficeStore.Quoted(currency)).FirstOrDefault();
                    if (coverageRate == null)
                        continue;
                    decimal amount = Convert.ToDecimal(coverageRate["DailyRate"]) * days;
                    total += amount;
                    AddRow(answer.rsPricedCoverages, id, "CoverageType", coverage["CoverageType"], "Amount", amount, "CurrencyCode", currency);
                }
                foreach (DataRow fee in BackOfficeStore.Table("LocationFees").Select("LocationCode = " + BackOfficeStore.Quoted(pickUp)))
                {
                    total += Convert.ToDecimal(fee["Amount"]);
                    AddRow(answer.rsFees, id, "Purpose", fee["Purpose"], "Description", fee["Description"], "Amount", fee["Amount"], "CurrencyCode", currency);
                }

                answer.rsVehAvailCore.AddNew();
                answer.rsVehAvailCore.Fields["ID"].Value = id;
                answer.rsVehAvailCore.Fields["Code"].Value = rate["Code"];
                answer.rsVehAvailCore.Fields["CodeContext"].Value = rate["CodeContext"];
                answer.rsVehAvailCore.Fields["VehicleCategory"].Value = rate["VehicleCategory"];
                answer.rsVehAvailCore.Fields["Status"].Value = "Available";
                answer.rsVehAvailCore.Fields["CurrencyCode"].Value = currency;
                answer.rsVehAvailCore.Fields["RateTotalAmount"].Value = dailyRate * days;
                answer.rsVehAvailCore.Fields["EstimatedTotalAmount"].Value = total;
                answer.rsVehAvailCore.Update();
            }
            return id;
        }

        private static bool Fits(DataRow preference, string column, DataRow rate)
        {
            string wanted = Convert.ToString(preference[column]);
            return wanted.Length == 0 || wanted == Convert.ToString(rate[column]);
        }

        private static void AddRow(Recordset recordset, int parentId, params object[] namesAndValues)
        {
            recordset.AddNew();
            recordset.Fields["ParentID"].Value = parentId;
            for (int i = 0; i < namesAndValues.Length; i += 2)
                recordset.Fields[(string)namesAndValues[i]].Value = namesAndValues[i + 1];
            recordset.Update();
        }

        private static OTATransport Error(OTATransport answer, string code, string text)
        {
            answer.CallStatus = BackOfficeStore.CallError;
            answer.rsErrors.AddNew();
            answer.rsErrors.Fields["Type"].Value = "3";
            answer.rsErrors.Fields["Code"].Value = code;
            answer.rsErrors.Fields["ShortText"].Value = text;
            answer.rsErrors.Update();
            return answer;
        }

        private static Recordset Copy(Recordset recordset)
        {
            return new RecordsetClass(((RecordsetClass)recordset).Table.Copy());
        }

        /// <summary>The transport with a copy of each recordset, so that the kept reservation stays as it is.</summary>
        private static OTATransport CopyAll(OTATransport transport)
        {
            object copy = transport;
            foreach (FieldInfo field in typeof(OTATransport).GetFields())
                if (field.GetValue(copy) is RecordsetClass recordset)
                    field.SetValue(copy, Copy(recordset));
            return (OTATransport)copy;
        }
    }
}
