/*
 * Declares the WCF contract of the REST service: each operation is bound by WebGet or WebInvoke to
 * an HTTP method and a URI template, and it exchanges JSON. Values in braces in a template are
 * taken from the request path and passed to the method as strings. A PUT or POST body is
 * deserialized into the one remaining parameter. Bare body style means that body is the object
 * itself, not wrapped in a member named after the parameter, so each operation can take at most
 * one parameter that is not in the path. Many of the returned models carry a CallStatus that
 * reports the outcome.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using EraModels;
using EraRestService.Models;

namespace EraRestService
{
    [ServiceContract]
    public interface IEraRestService
    {
        /// <summary>
        /// The id in the path and the body are separate inputs; nothing in the contract ties
        /// busEventId to the EventId inside businessEventToSave.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "BusinessEvent/{busEventId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        BusinessEvent PutBusinessEvent(string busEventId, BusinessEvent businessEventToSave);

        /// <summary>
        /// The whole segment after Lists/ arrives as a single string, which the implementing method
        /// has to parse itself.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Lists/{eraListTypeIds}", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        List<EraList> GetLists(string eraListTypeIds);

        /// <summary>
        /// All three segments are required and arrive as text, not as numbers or booleans; a
        /// request that lacks one of them does not match this template.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "InventoryCheck/{id}/{init}/{getLists}", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        InventoryCheck GetInventoryCheck(string id, string init, string getLists);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "InventoryCheck/{id}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        InventoryCheck PutInventoryCheck(string id, InventoryCheck inventoryCheckToSave);

        [OperationContract]
        [WebGet(UriTemplate = "Locations", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        List<Location> GetLocations();

        /// <summary>
        /// Distinct from the plain Locations template: a request with an id segment reaches this
        /// method, and one without it reaches GetLocations.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Locations/{id}", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        List<Location> GetLocationsFromBaseLocation(string id);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "OTA", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        OTA_Response PostOTARequest(OTA_Request otaReq);

        [OperationContract]
        [WebGet(UriTemplate = "SearchResult/{searchType}/{searchParameter}", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        SearchResult GetSearchResult(string searchType, string searchParameter);

        /// <summary>
        /// The body arrives as a raw Stream and no RequestFormat is set, so WCF does not
        /// deserialize it and the method reads it itself; the Task return lets the operation
        /// complete asynchronously.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SmartRentAction", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Task<SmartRentAction> PostSmartRentAction(Stream stream);

        [OperationContract]
        [WebGet(UriTemplate = "Test", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        string GetTest();

        [OperationContract]
        [WebGet(UriTemplate = "Test2/{id}", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        string GetTest2(string id);

        [OperationContract]
        [WebGet(UriTemplate = "OverlapTest/{id}", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        string GetOverlapTest(string id);

        /// <summary>
        /// Uses the same Test template as GetTest; WCF tells the two apart by the HTTP method, GET
        /// or PUT.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "Test", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Test PutTest(Test testToSave);

        [OperationContract]
        [WebGet(UriTemplate = "User", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        User GetUser();

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "VehicleEvent/{vehEventId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        VehicleEvent PutVehicleEvent(string vehEventId, VehicleEvent vehicleEventToSave);
    }
}
