/*
 * Starts a second service instance on a free loopback port with inline settings that turn on
 * Debug, set WinAuthCheck to 2 and define three accessors, then checks how accessor credentials
 * are matched to their endpoints, currency and base location. Through xUnit's class fixture, every
 * test in SettingsAndAccessorsTests shares one CustomSettingsHost, which is stopped on Dispose
 * after the last of them. The host encrypts one accessor's secret into the settings text, so the
 * tests can sign in with the plain secret while the settings hold only the encrypted form.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EraRestService.Tests
{
    /// <summary>A second host started with its own EraRestService.customconfig.xml (settings load once per start).</summary>
    public class CustomSettingsHost : IDisposable
    {
        public const string Secret = "s3cret-GB";

        public CustomSettingsHost()
        {
            // Port 0 makes the operating system pick a free port; the listener is stopped at once
            // so the service can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The first accessor's secret is marked Encrypted and holds Encrypt's output, the
            // second's is plain text, and the third has no ISOCurrency and no Endpoints, so the
            // tests can cover each case.
            Service.StartWithSettings(@"<Settings>
  <General><Debug>1</Debug><WinAuthCheck>2</WinAuthCheck></General>
  <Accessors>
    <Accessor>
      <ClientID>partner-gb</ClientID><ClientSecret Encrypted=""1"">" + Encrypt(Secret) + @"</ClientSecret>
      <ISOCountry>GB</ISOCountry><ISOCurrency>GBP</ISOCurrency><BaseLocation>99</BaseLocation><ClientApplication>GBPortal</ClientApplication>
      <Endpoints><Endpoint Name=""Location"" Verb=""Get"" /><Endpoint Name=""OTA"" Verb=""Post"" /></Endpoints>
    </Accessor>
    <Accessor>
      <ClientID>lists-only</ClientID><ClientSecret>pw2</ClientSecret><ISOCountry>IE</ISOCountry><ISOCurrency>EUR</ISOCurrency><BaseLocation>1</BaseLocation>
      <Endpoints><Endpoint Name=""List"" Verb=""Get"" /></Endpoints>
    </Accessor>
    <Accessor><ClientID>incomplete</ClientID><ClientSecret>pw</ClientSecret><ISOCountry>GB</ISOCountry><BaseLocation>1</BaseLocation></Accessor>
  </Accessors>
</Settings>", Port);
        }

        public int Port { get; }

        public void Dispose() => Service.Stop(Port);

        /// <summary>The settings file's encryption, as SettingsHelper.Decrypt undoes it: two prefix chars pick the key.</summary>
        private static string Encrypt(string plainText)
        {
            // The key source is the passphrase plus the char codes of the second and then the
            // first prefix character; for "Qz" it ends in "12281". The prefix stays in front of
            // the Base64 text so the key can be rebuilt from it.
            string prefix = "Qz";
            using (TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider())
            {
                // KeySize / 8 is 24 bytes for the default 192-bit key, while SHA1 gives 20, so
                // Hash pads the key with 4 zero bytes.
                tripleDes.Key = Hash("PASSPHRASE_PLACEHOLDER" + (int)prefix[1] + (int)prefix[0], tripleDes.KeySize / 8);
                // The IV comes from hashing an empty string, so it is the same on every call;
                // BlockSize / 8 cuts the 20-byte hash to 8 bytes.
                tripleDes.IV = Hash("", tripleDes.BlockSize / 8);
                // Encoding.Unicode gives UTF-16 bytes, the same encoding Hash uses for the key
                // source.
                byte[] plain = Encoding.Unicode.GetBytes(plainText);
                return prefix + Convert.ToBase64String(tripleDes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// SHA1 of the UTF-16 bytes of key; Array.Resize truncates the 20-byte hash when length is
        /// smaller and appends zero bytes when it is larger.
        /// </summary>
        private static byte[] Hash(string key, int length)
        {
            byte[] hash = SHA1.Create().ComputeHash(Encoding.Unicode.GetBytes(key));
            Array.Resize(ref hash, length);
            return hash;
        }
    }

    public class SettingsAndAccessorsTests : IClassFixture<CustomSettingsHost>
    {
        private readonly int _port;

        public SettingsAndAccessorsTests(CustomSettingsHost host)
        {
            _port = host.Port;
        }

        /// <summary>
        /// Sends a GET with no body and the given Authorization header to this fixture's port, not
        /// to the default host.
        /// </summary>
        private JToken Get(string route, string authorization) => Service.Send("GET", route, null, authorization, _port);

        [Fact]
        public void AccessorWithItsDecryptedSecretReachesOnlyItsEndpointsAtItsBaseLocation()
        {
            // BaseLocation 99 is not in the back office, so its location list is empty where a user's is not.
            Assert.Equal(JTokenType.Array, Get("Locations", Service.Basic("partner-gb", CustomSettingsHost.Secret)).Type);
            Assert.Empty(Get("Locations", Service.Basic("partner-gb", CustomSettingsHost.Secret)));

            // partner-gb lists only Location and OTA endpoints, so a Lists call with its
            // credentials is refused.
            Assert.Equal(JTokenType.Null, Get("Lists/1", Service.Basic("partner-gb", CustomSettingsHost.Secret)).Type);
            // The same route works for lists-only, whose one endpoint is List.
            Assert.Equal(JTokenType.Array, Get("Lists/1", Service.Basic("lists-only", "pw2")).Type);
            Assert.Equal(JTokenType.Null, Get("Locations", Service.Basic("lists-only", "pw2")).Type);
            Assert.Equal(JTokenType.Null, Get("Locations", Service.Basic("partner-gb", "wrong")).Type);
            Assert.Equal(JTokenType.Null, Get("Locations", Service.Basic("nobody", CustomSettingsHost.Secret)).Type);
            Assert.Equal(JTokenType.Null, Get("Locations", Service.Basic("incomplete", "pw")).Type);
            // A client ID that is absent from this host's settings is refused, whatever secret it
            // is sent with.
            Assert.Equal(JTokenType.Null, Get("Locations", Service.Basic("booking-partner", "change-me")).Type);
        }

        [Fact]
        public void AccessorOTARequestGoesToTheEngineWithItsCountryAndCurrency()
        {
            // The request asks for EUR, but the answer must be in the accessor's currency.
            JToken response = Service.Send("POST", "OTA", OTATests.Availability("DUB", "EUR"), Service.Basic("partner-gb", CustomSettingsHost.Secret), _port);

            Assert.All(response["VehAvails"], a => Assert.Equal("GBP", (string)a["TotalCharge"]["CurrencyCode"]));
            Assert.Equal(117m, (decimal)response["VehAvails"].Single(a => (string)a["Vehicle"]["Code"] == "CDMR")["TotalCharge"]["RateTotalAmount"]);
        }

        [Fact]
        public void DebugFromTheCustomFileWritesLogEntriesToTheEventLog()
        {
            Get("Locations", Service.Basic("partner-gb", CustomSettingsHost.Secret));
            // The per-port folder keeps this host's log entries apart from other hosts'.
            string folder = "/tmp/erarestservice-" + _port + "/eventlog";

            // NUL characters are stripped before searching, so text written with embedded zero
            // bytes still matches the plain strings below.
            string entries = string.Join("\n", Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Select(f => File.ReadAllText(f).Replace("\0", "")));
            Assert.Contains("Debug configured", entries);
            Assert.DoesNotContain("configured as", entries);
            Assert.Contains("GetLocationsFromBaseLocation - start", entries);
        }

        [Fact]
        public void WinAuthCheckAlwaysRefusesAUserWithoutADomain()
        {
            // With WinAuthCheck set to 2, a user name without a domain is refused even when its
            // password matches.
            Assert.Equal(JTokenType.Null, Service.SignIn("alice", "secret1", _port).Type);
            // A DOMAIN\user name goes to the directory server, which this machine does not have.
            Assert.Equal(JTokenType.Null, Service.SignIn("CORP\\alice", "secret1", _port).Type);
        }
    }
}
