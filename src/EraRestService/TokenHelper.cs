/*
 * Issues HMAC-signed bearer tokens and checks the Authorization header against them or against the
 * configured API accessors' Basic credentials. Build and Authenticate share only the per-process
 * random key. Sign hashes the base64 payload text, and Authenticate recomputes that hash over a
 * token's first part and compares it with FixedTimeEquals. A Basic caller passes only when an
 * accessor matches the id, the secret, the endpoint and the verb. A bearer caller passes on a
 * valid signature alone, with its location and client application read from request headers.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using EraModels;
using EraRestService.Models;

namespace EraRestService
{
    /// <summary>
    /// Issues the bearer tokens handed out at sign-in and checks the Authorization header of each
    /// call: a token this service signed, or an API accessor's Basic client id and secret.
    /// </summary>
    public static class TokenHelper
    {
        // Made once per application start, so a restart invalidates every token issued before.
        private static readonly byte[] _signingKey = CreateKey();

        /// <summary>
        /// Nothing persists or shares this key, so a token verifies only in the process that issued
        /// it.
        /// </summary>
        private static byte[] CreateKey()
        {
            byte[] key = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return key;
        }

        /// <summary>
        /// The token is base64(user name | issue time) "." base64(HMAC-SHA256 of that payload).
        /// </summary>
        public static AuthToken Build(User user)
        {
            // For user clerk1 at tick 638000000000000000, the payload is the base64 of
            // "clerk1|638000000000000000". Ticks count 100-nanosecond UTC intervals, so two tokens
            // for the same user differ.
            string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(user.UserName + "|" + DateTime.UtcNow.Ticks));
            return new AuthToken { Token = payload + "." + Sign(payload) };
        }

        public static AuthenticationResult Authenticate(HttpRequest request, string endpointName, string verb)
        {
            AuthenticationResult result = new AuthenticationResult();
            // A missing header becomes empty, matches neither scheme, and falls through
            // unauthenticated.
            string authorization = request.Headers["Authorization"] ?? string.Empty;

            try
            {
                if (authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    // Substring(6) drops "Basic ", and bad base64 throws a FormatException that is
                    // caught below. Only the first colon splits the text, so a secret may contain
                    // colons. Text with no colon is taken whole as the id, with an empty secret.
                    string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                    int separator = credentials.IndexOf(':');
                    string clientId = separator < 0 ? credentials : credentials.Substring(0, separator);
                    string clientSecret = separator < 0 ? string.Empty : credentials.Substring(separator + 1);

                    // Endpoint name and verb are upper-cased only on the request side, so stored
                    // EndPoints entries match only if already upper case. Id and secret compare
                    // ordinally and case-sensitively. A null accessor list gives null and so no
                    // access.
                    APIAccessor accessor = EraRestService.APIAccessors?.FirstOrDefault(a =>
                        a.ClientID == clientId && a.ClientSecret == clientSecret &&
                        a.EndPoints != null && a.EndPoints.Any(e => e.Name == endpointName.ToUpper() && e.Verb == verb.ToUpper()));

                    if (accessor != null)
                    {
                        result.Authenticated = true;
                        result.AccessType = AccessType.at_Accessor;
                        result.UserName = accessor.ClientID;
                        result.LoggedInLocationId = accessor.BaseLocation;
                        result.ClientApplication = accessor.ClientApplication;
                        result.ISOCountry = accessor.ISOCountry;
                        result.ISOCurrency = accessor.ISOCurrency;
                    }
                }
                else if (authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    // Substring(7) drops "Bearer ". Base64 never contains '.', so a token from
                    // Build splits into exactly two parts, payload and signature.
                    string[] parts = authorization.Substring(7).Trim().Split('.');
                    // The signature is recomputed from the received payload text rather than
                    // decoded, so a change to either part fails this test.
                    if (parts.Length == 2 && FixedTimeEquals(Sign(parts[0]), parts[1]))
                    {
                        string payload = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));
                        int lLocationId = 0;
                        // A missing or non-numeric LocationId header leaves 0. The location comes
                        // from the request, not from the token.
                        int.TryParse(request.Headers["LocationId"], out lLocationId);

                        result.Authenticated = true;
                        result.AccessType = AccessType.at_User;
                        // LastIndexOf finds the separator Build appended, so a user name that
                        // itself contains '|' comes back whole.
                        result.UserName = payload.Substring(0, payload.LastIndexOf('|'));
                        result.LoggedInLocationId = lLocationId;
                        result.ClientApplication = request.Headers["ClientApplication"] ?? string.Empty;
                    }
                }
            }
            catch (FormatException)
            {
                // Discards anything already set, so malformed base64 in either scheme ends
                // unauthenticated.
                result = new AuthenticationResult();
            }

            if (!result.Authenticated)
            {
                LogHelper.LogInformation("not authenticated for " + endpointName + " " + verb);
            }
            return result;
        }

        private static string Sign(string payload)
        {
            using (HMACSHA256 hmac = new HMACSHA256(_signingKey))
            {
                // The hash covers the base64 text itself, which lets Authenticate check a token
                // before decoding it.
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload)));
            }
        }

        private static bool FixedTimeEquals(string expected, string actual)
        {
            // Each signature from Sign is 44 characters, the base64 of a 32-byte hash, so only
            // malformed input leaves here.
            if (expected.Length != actual.Length)
                return false;
            int difference = 0;
            for (int i = 0; i < expected.Length; i++)
                difference |= expected[i] ^ actual[i];
            return difference == 0;
        }
    }
}
