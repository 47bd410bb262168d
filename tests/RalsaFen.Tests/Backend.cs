using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using RalsaFen.Client.Common;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// The HoxDb stand-in and the web app, started in this process at the addresses of the
    /// settings, for the tests of the "backend" collection, which run one at a time.
    /// </summary>
    public class Backend : IDisposable
    {
        public const string Web = "http://127.0.0.1:5080";
        public readonly WebApplication App;

        public Backend()
        {
            App = HoxDb.Program.Build(new string[0]);
            App.StartAsync().GetAwaiter().GetResult();
            // With the broker's password among its settings, as a deployment may have it (it must not reach a page).
            new Thread(() => RalsaFen.Local.Api.Program.Main(new[] { "--applicationName", "RalsaFen.Local.Api", "--mqttpwd", "mqtt-pwd" })) { IsBackground = true }.Start();
            using (var http = new HttpClient())
                for (var i = 0; i < 100; i++)
                {
                    try { http.GetAsync(Web + "/Home/Terms").GetAwaiter().GetResult(); break; }
                    catch (HttpRequestException) { Thread.Sleep(100); }
                }
            File.SetUnixFileMode("edit.sh", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        public void Dispose() => App.StopAsync().GetAwaiter().GetResult();

        /// <summary>The first record of the stand-in that matches, or null.</summary>
        internal static JObject Find(string secret, string container, object filter)
        {
            var r = new Ho(new Client.Factory("http", secret)).Search(new SearchRequest(container, filter));
            return r.Success ? (JObject)r.Results[0] : null;
        }
    }

    [CollectionDefinition("backend")]
    public class BackendCollection : ICollectionFixture<Backend>
    {
    }
}
