using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EraRestService.Tests
{
    /// <summary>
    /// Calls the service that the test command started (ERA_TEST_PORT), as a client would.
    /// </summary>
    public static class Service
    {
        /// <summary>
        /// Five levels up from the test binaries' base directory, so this assumes the build output
        /// sits that deep below the repository root.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string WebRoot = Path.Combine(Root, "src", "EraRestService");
        /// <summary>
        /// The environment variable is read again on each use. A value that is not a number makes
        /// int.Parse throw.
        /// </summary>
        public static int Port => int.Parse(Environment.GetEnvironmentVariable("ERA_TEST_PORT") ?? "8080");
        private static string _token;

        /// <summary>
        /// The first use signs in and keeps the token for the rest of the run. If that sign-in
        /// fails, Send's assertion fails whichever test asked first.
        /// </summary>
        public static string Token => _token ?? (_token = (string)SignIn("alice", "secret1")["AuthToken"]["Token"]);

        public static JToken SignIn(string userName, string password, int port = 0)
        {
            // Signing in is a GET to User with no Authorization header. The credentials travel as
            // JSON in a header named User.
            return Send("GET", "User", null, null, port, ("User", JsonConvert.SerializeObject(new { UserName = userName, Password = password, Version = "5.2.1" })));
        }

        public static JToken Call(string verb, string route, object body = null) => Send(verb, route, body, "Bearer " + Token);

        public static JToken Send(string verb, string route, object body, string authorization, int port = 0, params (string Name, string Value)[] headers)
        {
            // Port 0 means the default Port.
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(verb), Url(route, port));
            if (authorization != null)
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            foreach (var header in headers)
                request.Headers.TryAddWithoutValidation(header.Name, header.Value);
            // Ready-made HttpContent goes out untouched. A string is sent as JSON text, and any
            // other object is serialized first.
            if (body is HttpContent content)
                request.Content = content;
            else if (body != null)
                {
                // WCF reads a date only in its escaped form "\/Date(...)\/".
                string json = body is string text ? text : JsonConvert.SerializeObject(body, new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat });
                // The replace runs on strings as well as on serialized objects, so
                // "/Date(1797244700000)/" inside a JToken's ToString() becomes
                // "\/Date(1797244700000)\/".
                request.Content = new StringContent(json.Replace("\"/Date(", "\"\\/Date(").Replace(")/\"", ")\\/\""), Encoding.UTF8, "application/json");
            }
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = client.SendAsync(request).Result;
                string answer = response.Content.ReadAsStringAsync().Result;
                // Any status outside 200–299 fails the test, and the message carries the verb,
                // route, status and reply body.
                Assert.True(response.IsSuccessStatusCode, verb + " " + route + ": " + (int)response.StatusCode + " " + answer);
                // DateParseHandling.None keeps dates in the reply as their raw strings instead of
                // turning them into DateTime values.
                return JsonConvert.DeserializeObject<JToken>(answer, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            }
        }

        /// <summary>
        /// Calls a helper by reflection: the interop types carry TypeIdentifier, so a test that
        /// names ADODB.Recordset in a call would need the original interop assembly to compile.
        /// </summary>
        public static object Invoke(Type helper, string method, params object[] arguments) => helper.GetMethod(method).Invoke(null, arguments);

        public static string Url(string route, int port = 0) => "http://127.0.0.1:" + (port == 0 ? Port : port) + "/EraRestService.svc/" + route;

        /// <summary>
        /// Builds a Basic header from the Base64 of "clientId:secret".
        /// </summary>
        public static string Basic(string clientId, string secret) => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + secret));

        /// <summary>Starts a second host with EraRestService.customconfig.xml in the web root, for settings that load once per start.</summary>
        public static int StartWithSettings(string customConfigXml, int port)
        {
            // The file is written into the shared web root before the start script runs, so the
            // new host reads it as it starts. Stop deletes it again.
            File.WriteAllText(Path.Combine(WebRoot, "EraRestService.customconfig.xml"), customConfigXml);
            Run("start.sh", port);
            // Send asserts success, so this fails the test if the new host does not answer on its
            // port.
            Send("GET", "Test", null, null, port);
            return port;
        }

        public static void Stop(int port)
        {
            Run("stop.sh", port);
            File.Delete(Path.Combine(WebRoot, "EraRestService.customconfig.xml"));
        }

        private static void Run(string script, int port)
        {
            // Runs stubs/host/<script> under bash with the port as its one argument, waits for it
            // to finish and requires exit code 0.
            using (Process process = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "stubs", "host", script) + " " + port) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
