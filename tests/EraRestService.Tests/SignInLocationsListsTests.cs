/*
 * Checks sign-in, location listing, bearer-token checks and list lookup on the default service
 * through the Service helpers, asserting the shape and values of the JSON that comes back. A
 * refused request answers a JSON null rather than an HTTP error, so most negative cases compare
 * the token type with JTokenType.Null.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EraRestService.Tests
{
    public class SignInLocationsListsTests
    {
        [Fact]
        public void SignInAnswersTokenVersionAndLocationsWithoutCredentials()
        {
            JToken user = Service.SignIn("alice", "secret1");

            Assert.False(string.IsNullOrEmpty((string)user["AuthToken"]["Token"]));
            Assert.Equal("5.2.1", (string)user["Version"]);
            Assert.Equal(0, (int)user["CallStatus"]["Code"]);
            // The sign-in answer returns UserName and Password as empty strings, so no credentials
            // come back in the response.
            Assert.Equal("", (string)user["UserName"]);
            Assert.Equal("", (string)user["Password"]);
            Assert.Equal(new[] { "DUB", "DUBA" }, user["LocationList"].Select(l => (string)l["Code"]));
            Assert.True((bool)user["LocationList"][0]["Admin"]);
            Assert.Equal("Managers", (string)user["LocationList"][0]["UserGroup"]);
        }

        [Fact]
        public void SignInWithWrongPasswordAnswersNull()
        {
            // A wrong password and an unknown user give the same null answer.
            Assert.Equal(JTokenType.Null, Service.SignIn("alice", "wrong").Type);
            Assert.Equal(JTokenType.Null, Service.SignIn("nobody", "secret1").Type);
        }

        [Fact]
        public void LocationsListsActiveOnesWithAirportAndCoordinatesWhereKnown()
        {
            JToken locations = Service.Call("GET", "Locations");

            // The codes are compared in order, so this test also fixes the order in which the
            // service returns locations.
            Assert.Equal(new[] { "DUB", "DUBA", "CORK" }, locations.Select(l => (string)l["Code"]));
            Assert.Equal(new[] { false, true, false }, locations.Select(l => (bool)l["IsAirport"]));
            Assert.Equal(53.3498, (double)locations[0]["Latitude"]);
            // CORK has no coordinates, so both are JSON null rather than zero.
            Assert.Equal(JTokenType.Null, locations[2]["Latitude"].Type);
            Assert.Equal(JTokenType.Null, locations[2]["Longitude"].Type);
            // A location hidden from the web list is still returned here, with the flag set.
            Assert.True((bool)locations[2]["HideInWebList"]);
        }

        [Fact]
        public void LocationsFromBaseLocationAnswerTheSameList()
        {
            Assert.Equal(new[] { "DUB", "DUBA", "CORK" }, Service.Call("GET", "Locations/2").Select(l => (string)l["Code"]));
        }

        [Fact]
        public void TokenAlteredByOneCharacterAnswersNull()
        {
            string token = Service.Token;
            // Switching between two letters always changes the character; for a token starting
            // "Yx…" the first alteration starts "Zx…".
            string payloadAltered = (token[0] == 'Y' ? 'Z' : 'Y') + token.Substring(1);
            // The third-from-last character is switched between A and B while the last two
            // characters stay the same; "…QAc" becomes "…QBc".
            string signatureAltered = token.Substring(0, token.Length - 3) + (token[token.Length - 3] == 'A' ? 'B' : 'A') + token.Substring(token.Length - 2);

            Assert.Equal(JTokenType.Null, Service.Send("GET", "Locations", null, "Bearer " + payloadAltered).Type);
            Assert.Equal(JTokenType.Null, Service.Send("GET", "Locations", null, "Bearer " + signatureAltered).Type);
            // The unaltered token still answers a list, so the two nulls above come from the
            // alterations alone.
            Assert.Equal(JTokenType.Array, Service.Send("GET", "Locations", null, "Bearer " + token).Type);
        }

        [Fact]
        public void ListsAnswerOneListPerIdBuiltByItsType()
        {
            // Several list IDs are joined with '|' in one call, and one answer entry comes back
            // for each ID, in the order requested.
            JToken lists = Service.Call("GET", "Lists/1|2|3|4|99");

            Assert.Equal(new[] { 1, 2, 3, 4, 99 }, lists.Select(l => (int)l["ListTypeId"]));
            Assert.Equal("True", (string)lists[0]["EraListItems"][1]["AuxiliaryProperties"].First(p => (string)p["Key"] == "ChargeReplacementCost")["Value"]);

            JToken damageTypes = lists[1]["EraListItems"];
            Assert.Equal(new[] { "ST1", "DNT", "WSC", "TYR" }, damageTypes.Select(i => (string)i["Code"]));
            Assert.Equal(new[] { "ShowInRental" }, damageTypes[0]["AuxiliaryProperties"].Select(p => (string)p["Key"]));
            Assert.Equal(4, damageTypes[1]["AuxiliaryProperties"].Count());
            Assert.Equal("600", (string)damageTypes[2]["AuxiliaryProperties"][0]["Value"]);
            Assert.Equal(0, (int)damageTypes[3]["ListItemId"]);

            Assert.Equal(4, lists[2]["EraListItems"].Count());
            Assert.Equal("/var/documents/licences", (string)lists[3]["EraListItems"][0]["AuxiliaryProperties"].First(p => (string)p["Key"] == "StorageLocation")["Value"]);

            // An unknown list type ID still gets an entry, with CallStatus code 5 and null items,
            // and does not fail the whole call.
            Assert.Equal(5, (int)lists[4]["CallStatus"]["Code"]);
            Assert.Equal(JTokenType.Null, lists[4]["EraListItems"].Type);
        }
    }
}
