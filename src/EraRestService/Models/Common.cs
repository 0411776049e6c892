/*
 * Holds small models used across the service: the CallStatus wrapper that many response models
 * carry, an authentication token, the Location record, the API client description with its
 * endpoint list, and the models of the Test and SmartRentAction operations.
 */
using System;
using System.Collections.Generic;

namespace EraModels
{
    public class CallStatus
    {
        /// <summary>The numbers are the CallStatus values the business libraries return.</summary>
        public enum enumCallStatus
        {
            csOk = 0,
            csError = 1,
            csFatalError = 2,
            Warning = 3,
            NoData = 4,
            EraListEmpty = 5,
            BusinessEventNotFound = 6
        }

        /// <summary>
        /// A fresh CallStatus reports csOk, since 0 is the enum's default value; any other outcome
        /// has to be set on Code explicitly.
        /// </summary>
        public enumCallStatus Code { get; set; }
    }

    public class AuthToken
    {
        /// <summary>
        /// Token starts as an empty string, so a new token is not null until something sets it to
        /// null.
        /// </summary>
        public AuthToken()
        {
            Token = string.Empty;
        }

        public string Token { get; set; }
    }

    public class Location
    {
        public enum enumLocationType { }

        public int LocationId { get; set; }
        public string Code { get; set; }
        public enumLocationType LocationType { get; set; }
        public string Description { get; set; }
        public string AddressLine1 { get; set; }
        public string CityAddress { get; set; }
        public bool RentFrom { get; set; }
        public bool ReturnTo { get; set; }
        public bool HideInWebList { get; set; }
        public int DailyDrivingDistance { get; set; }
        public bool IsAirport { get; set; }
        /// <summary>
        /// Longitude and Latitude are nullable, so a location without coordinates keeps null rather
        /// than 0 and 0.
        /// </summary>
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public int GroupId { get; set; }
        public string UserGroup { get; set; }
        public int UserLevel { get; set; }
        public bool Admin { get; set; }
    }

    public class APIAccessor
    {
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public int BaseLocation { get; set; }
        public string ISOCountry { get; set; }
        public string ISOCurrency { get; set; }
        public string ClientApplication { get; set; }
        /// <summary>
        /// Each entry pairs a Name with a Verb string; the list is null until it is filled.
        /// </summary>
        public List<APIEndPoint> EndPoints { get; set; }
    }

    public class APIEndPoint
    {
        public string Name { get; set; }
        public string Verb { get; set; }
    }

    public class Test
    {
        public int TestId { get; set; }
    }

    public class SmartRentAction
    {
        /// <summary>
        /// Only CallStatus is created, with csOk; DocumentItems stays null until it is filled.
        /// </summary>
        public SmartRentAction()
        {
            CallStatus = new CallStatus();
        }

        public int DocumentId { get; set; }
        public int EntityId { get; set; }
        public string EntityGUID { get; set; }
        public List<SmartRentActionDocumentItem> DocumentItems { get; set; }
        public CallStatus CallStatus { get; set; }
    }

    public class SmartRentActionDocumentItem
    {
        public string DocumentFileName { get; set; }
        public string DocumentFilePath { get; set; }
    }
}
