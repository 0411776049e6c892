/*
 * Turns the recordsets held by a mivoRia.OTATransport into one OTA_Response. ConstructOTAResponse
 * reads the error, rental core, availability and customer recordsets in that order through Rows.
 * Rows moves each recordset's cursor and yields the recordset itself, so fields are read from the
 * current row inside each loop. Child rows are joined to their parent by setting an ADO filter on
 * the child recordset for each parent row, and Rows clears that filter again once all matching
 * rows have been read.
 */
using System;
using System.Collections.Generic;
using ADODB;
using EraModels;
using EraRestService.Helpers;

namespace EraRestService
{
    public static class OTAHelper
    {
        /// <summary>
        /// Maps every recordset the OTA engine answers with into the response. Charges,
        /// calculations, equipment, coverages and fees belong to the availability whose ID their
        /// ParentID names; telephones, emails and documents to the customer whose ID their
        /// CustomerID names.
        /// </summary>
        public static OTA_Response ConstructOTAResponse(OTA_Request otaRequest, mivoRia.OTATransport otaTransport, CallStatus.enumCallStatus callStatusCode)
        {
            // otaRequest is dereferenced here, so it must not be null; only its RequestType is
            // used.
            OTA_Response response = new OTA_Response() { RequestType = otaRequest.RequestType };
            // The code is passed through as given; the recordsets below are mapped whatever it
            // says.
            response.CallStatus.Code = callStatusCode;

            LogHelper.LogInformation("start");
            foreach (Recordset rs in Rows(otaTransport.rsErrors, ""))
            {
                // The list is created on the first error row, so Errors stays null rather than
                // empty when there are no errors.
                if (response.Errors == null)
                    response.Errors = new List<OTA_Error>();
                response.Errors.Add(new OTA_Error() { Type = Text(rs, "Type"), Code = Text(rs, "Code"), ShortText = Text(rs, "ShortText") });
            }

            // Each row overwrites UniqueID, Status and VehRentalCore, so when there are several
            // rows only the last row's values remain.
            foreach (Recordset rs in Rows(otaTransport.rsVehRentalCore, ""))
            {
                response.UniqueID = new OTA_UniqueID() { UniqueID = Text(rs, "UniqueID_ID"), Type = Text(rs, "UniqueID_Type") };
                response.Status = Text(rs, "Status");
                response.VehRentalCore = new OTA_VehRentalCore()
                {
                    PickUpLocation = new OTA_Location() { LocationCode = Text(rs, "PickUpLocation_Code") },
                    ReturnLocation = new OTA_Location() { LocationCode = Text(rs, "ReturnLocation_Code") }
                };
                // The untyped field value is converted to DateTime at run time, and DBNull cannot
                // be converted, so a date is assigned only when one is present; otherwise it stays
                // DateTime.MinValue.
                if (!(rs.Fields["PickUpDateTime"].Value is DBNull))
                    response.VehRentalCore.PickUpDateTime = rs.Fields["PickUpDateTime"].Value;
                if (!(rs.Fields["ReturnDateTime"].Value is DBNull))
                    response.VehRentalCore.ReturnDateTime = rs.Fields["ReturnDateTime"].Value;
            }

            foreach (Recordset rs in Rows(otaTransport.rsVehAvailCore, ""))
            {
                // ID and both totals are converted without DBNull checks, so those columns must
                // hold values. The five child lists start empty, so an availability without
                // children returns empty lists rather than null.
                OTA_VehAvail vehAvail = new OTA_VehAvail()
                {
                    ID = rs.Fields["ID"].Value,
                    Status = Text(rs, "Status"),
                    Vehicle = new OTA_VehPref() { Code = Text(rs, "Code"), CodeContext = Text(rs, "CodeContext"), VehType = new OTA_VehType() { VehicleCategory = Text(rs, "VehicleCategory") } },
                    TotalCharge = new OTA_TotalCharge() { CurrencyCode = Text(rs, "CurrencyCode"), RateTotalAmount = rs.Fields["RateTotalAmount"].Value, EstimatedTotalAmount = rs.Fields["EstimatedTotalAmount"].Value },
                    VehicleCharges = new List<OTA_Charge>(),
                    Calculations = new List<OTA_Calculation>(),
                    PricedEquips = new List<OTA_PricedEquip>(),
                    PricedCoverages = new List<OTA_PricedCoverage>(),
                    Fees = new List<OTA_Charge>()
                };
                // For an availability with ID 7 the filter is "ParentID = 7", which limits each
                // child recordset to that availability's rows.
                string childFilter = "ParentID = " + vehAvail.ID;

                // Each child recordset has its own filter and cursor, so reading it does not move
                // the rsVehAvailCore cursor of the outer loop.
                foreach (Recordset charge in Rows(otaTransport.rsVehicleCharges, childFilter))
                    vehAvail.VehicleCharges.Add(ConstructCharge(charge));
                foreach (Recordset calculation in Rows(otaTransport.rsCalculations, childFilter))
                    vehAvail.Calculations.Add(new OTA_Calculation() { UnitCharge = calculation.Fields["UnitCharge"].Value, UnitName = Text(calculation, "UnitName"), Quantity = calculation.Fields["Quantity"].Value });
                // Equipment and coverage rows are read twice: once for their own columns, and once
                // by ConstructCharge for the charge columns of the same row.
                foreach (Recordset equip in Rows(otaTransport.rsPricedEquips, childFilter))
                    vehAvail.PricedEquips.Add(new OTA_PricedEquip() { Equipment = new OTA_SpecialEquipPref() { EquipType = Text(equip, "EquipType"), Quantity = equip.Fields["Quantity"].Value }, Charge = ConstructCharge(equip) });
                foreach (Recordset coverage in Rows(otaTransport.rsPricedCoverages, childFilter))
                    vehAvail.PricedCoverages.Add(new OTA_PricedCoverage() { Coverage = new OTA_CoveragePref() { CoverageType = Text(coverage, "CoverageType") }, Charge = ConstructCharge(coverage) });
                foreach (Recordset fee in Rows(otaTransport.rsFees, childFilter))
                    vehAvail.Fees.Add(ConstructCharge(fee));

                // As with Errors, VehAvails stays null when there are no availability rows.
                if (response.VehAvails == null)
                    response.VehAvails = new List<OTA_VehAvail>();
                response.VehAvails.Add(vehAvail);
            }

            foreach (Recordset rs in Rows(otaTransport.rsCustomers, ""))
            {
                OTA_Primary primary = new OTA_Primary()
                {
                    CustomerId = rs.Fields["CustomerId"].Value is DBNull ? 0 : rs.Fields["CustomerId"].Value,
                    PersonName = new OTA_PersonName() { GivenName = Text(rs, "GivenName"), Surname = Text(rs, "Surname") },
                    Telephones = new List<OTA_Telephone>(),
                    Emails = new List<OTA_Email>(),
                    Documents = new List<OTA_Document>()
                };
                if (!(rs.Fields["BirthDate"].Value is DBNull))
                    primary.BirthDate = rs.Fields["BirthDate"].Value;
                // Child rows are matched on the customer row's ID column, not on CustomerId; a row
                // with ID 4 gives the filter "CustomerID = 4".
                string customerFilter = "CustomerID = " + rs.Fields["ID"].Value;

                foreach (Recordset telephone in Rows(otaTransport.rsTelephones, customerFilter))
                    primary.Telephones.Add(new OTA_Telephone() { PhoneNumber = Text(telephone, "PhoneNumber"), PhoneTechType = Text(telephone, "PhoneTechType"), PhoneUseType = Text(telephone, "PhoneUseType"), ShareMarketInd = telephone.Fields["ShareMarketInd"].Value });
                foreach (Recordset email in Rows(otaTransport.rsEmails, customerFilter))
                    primary.Emails.Add(new OTA_Email() { Address = Text(email, "Address"), ShareMarketInd = email.Fields["ShareMarketInd"].Value });
                foreach (Recordset document in Rows(otaTransport.rsDocuments, customerFilter))
                {
                    OTA_Document doc = new OTA_Document() { DocType = Text(document, "DocType"), DocID = Text(document, "DocID"), DocIssueLocation = Text(document, "DocIssueLocation") };
                    if (!(document.Fields["ExpireDate"].Value is DBNull))
                        doc.ExpireDate = document.Fields["ExpireDate"].Value;
                    if (!(document.Fields["EffectiveDate"].Value is DBNull))
                        doc.EffectiveDate = document.Fields["EffectiveDate"].Value;
                    primary.Documents.Add(doc);
                }
                // Replaced for each customer row, so with several customers only the last one is
                // returned, although child rows were read for each of them.
                response.Customer = new OTA_Customer() { Primary = primary };
            }
            LogHelper.LogInformation("end");
            return response;
        }

        /// <summary>
        /// Purpose and Description are read only when GeneralHelper.ADODBFieldExists reports the
        /// column and are null otherwise. Amount and CurrencyCode are read unconditionally, so
        /// every recordset passed here must have those two columns.
        /// </summary>
        private static OTA_Charge ConstructCharge(Recordset rs)
        {
            return new OTA_Charge()
            {
                Purpose = GeneralHelper.ADODBFieldExists(rs, "Purpose") ? Text(rs, "Purpose") : null,
                Description = GeneralHelper.ADODBFieldExists(rs, "Description") ? Text(rs, "Description") : null,
                Amount = rs.Fields["Amount"].Value,
                CurrencyCode = Text(rs, "CurrencyCode")
            };
        }

        /// <summary>Positions the recordset on each row that fits the filter in turn, then clears the filter.</summary>
        private static IEnumerable<Recordset> Rows(Recordset rs, string filter)
        {
            // A missing recordset yields no rows, so that part of the response is left empty.
            if (rs == null)
                yield break;
            rs.Filter = filter;
            // MoveFirst is called only when the filtered set has rows; an empty set goes straight
            // to clearing the filter.
            if (rs.RecordCount > 0)
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // The same Recordset object is yielded each time, positioned on the current
                    // row; the caller must read what it needs before asking for the next row.
                    yield return rs;
                    rs.MoveNext();
                }
            }
            // Runs only after the caller has consumed every row, and each caller here loops to the
            // end. Setting the filter to an empty string removes it, so the recordset shows all
            // its rows again.
            rs.Filter = "";
        }

        /// <summary>
        /// A NULL column comes back as DBNull, whose ToString gives an empty string, so text read
        /// here is empty rather than null.
        /// </summary>
        private static string Text(Recordset rs, string fieldName)
        {
            return rs.Fields[fieldName].Value.ToString();
        }
    }
}
