/*
 * Drives the web app's routes over HTTP as ordered scripts, where later steps depend on sessions,
 * rows and files that earlier steps made. xUnit builds a new class instance, and so a new
 * HttpClient, for each test, so every test starts signed out. The client keeps cookies and does
 * not follow redirects, so sign-ins carry across requests and status codes and Location headers
 * can be asserted. An alias becomes the Host header; the asserts show the app answering per
 * account from it. Backend.Find reads stored rows to get activation codes, keys and inserted
 * records that later requests need.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaFen.Client.Common;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// The web app through HTTP, as the fixture runs it on Kestrel against the stand-in.
    /// </summary>
    [Collection("backend")]
    public class WebTests
    {
        /// <summary>
        /// The cookie container holds what the sign-in routes return, which is why later requests
        /// in a test reach pages that redirect when no one is signed in.
        /// </summary>
        private readonly HttpClient web = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            { BaseAddress = new Uri(Backend.Web) };

        /// <summary>
        /// A body is sent as UTF-8 JSON. An alias sets the Host header to that alias followed by
        /// the portal domain; without one, the host comes from BaseAddress.
        /// </summary>
        private async Task<HttpResponseMessage> Send(HttpMethod method, string url, object body = null, string alias = null)
        {
            var req = new HttpRequestMessage(method, url);
            if (body != null) req.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (alias != null) req.Headers.Host = alias + ".portal.example";
            return await web.SendAsync(req);
        }

        /// <summary>
        /// Parses the body whatever the status, so a reply that is empty or HTML, such as a
        /// redirect, makes JToken.Parse throw.
        /// </summary>
        private async Task<JToken> Json(HttpMethod method, string url, object body = null, string alias = null) =>
            JToken.Parse(await (await Send(method, url, body, alias)).Content.ReadAsStringAsync());

        private async Task<string> Page(string url, string alias = null) =>
            await (await Send(HttpMethod.Get, url, null, alias)).Content.ReadAsStringAsync();

        [Fact]
        public async Task AuthRoutes()
        {
            // Without pwd the login is refused with this exact text.
            Assert.Equal("Invalid login attempt.", (string)(await Json(HttpMethod.Post, "/Auth/Login", new { user = "ana" }))["Error"]);
            Assert.True((bool)(await Json(HttpMethod.Post, "/Auth/Login", new { user = "ana", pwd = "ana-pwd" }))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Post, "/Auth/New", new { email = "web@ralsafen.example", pwd = "w", alias = "webco" }, "demo"))["Success"]);
            // The activation code is read from the hoxcustomers row found by the new alias,
            // because the reply to New is checked only for Success.
            var code = (string)Backend.Find("master-secret-0001", "hoxcustomers", new { alias = "webco" })["code"];
            Assert.Contains(code, await Page("/Auth/Activation/" + code));
            // The activation link is requested only for its side effect, a mail row in hoxoutbox
            // addressed to the new email.
            await Page("/Auth/ActivationLink/" + code);
            Assert.NotNull(Backend.Find("master-secret-0001", "hoxoutbox", new { to = "web@ralsafen.example" }));
            // A first activation redirects to the new alias's home page. The same code again gets
            // the already-activated text, and an unknown code gets the failure text.
            var activated = await Send(HttpMethod.Get, "/Auth/Activate/" + code);
            Assert.Equal("https://webco.portal.example/Index/Home", activated.Headers.Location.ToString());
            Assert.Contains("Account already activated", await Page("/Auth/Activate/" + code));
            Assert.Contains("possible to activate your account", await Page("/Auth/Activate/nosuchcode"));
        }

        [Fact]
        public async Task AppRoutes()
        {
            // With no session, the form's page shows the login page instead.
            Assert.Contains("<h1>Login</h1>", await Page("/App/orders", "demo"));
            Assert.Contains("/App/orders/Auth", await Page("/App/orders/Login", "demo"));
            Assert.Contains("Register", await Page("/App/Register", "demo"));
            Assert.True((bool)(await Json(HttpMethod.Post, "/App/Register", new { user = "reg", pwd = "r" }, "demo"))["Success"]);
            Assert.Equal("Invalid request", (string)(await Json(HttpMethod.Post, "/App/orders/Auth", new { user = "ana" }, "demo"))["Error"]);
            // Without an alias or a session, getform redirects instead of answering JSON.
            Assert.Equal(HttpStatusCode.Redirect, (await Send(HttpMethod.Get, "/App/getform/orders")).StatusCode);

            // This sign-in sets the session cookie used by the steps below. Its Token is kept for
            // the token route after logout.
            var auth = await Json(HttpMethod.Post, "/App/orders/Auth", new { user = "ana", pwd = "ana-pwd" }, "demo");
            Assert.Equal("/App/orders", (string)auth["Result"]);
            Assert.Contains("<table></table>", (string)(await Json(HttpMethod.Get, "/App/getform/orders"))["form"]["html"]);
            Assert.NotEmpty((JArray)(await Json(HttpMethod.Post, "/App/getform/orders/true", new { }))["data"]);
            Assert.NotEmpty((JArray)await Json(HttpMethod.Post, "/App/list/contacts", new { }));
            // The orders form writes to the contacts container, so the inserted row is looked up
            // there. Its pwd is expected to be stored encoded, as shown by the == padding that
            // Base64 adds.
            var added = await Json(HttpMethod.Put, "/App/insert/orders", new { name = "Appy", pwd = "secret" });
            Assert.Equal("Register inserted with success.", (string)added["Message"]);
            var row = Backend.Find("demo-secret-0002", "contacts", new { name = "Appy" });
            Assert.EndsWith("==", (string)row["pwd"]);
            // The stored row, with its _id, is sent back with a changed name as the update.
            row["name"] = "Appy2";
            Assert.True((bool)(await Json(HttpMethod.Put, "/App/update/orders", row))["Success"]);
            // Sent only for its side effect; the reply is not checked.
            await Send(HttpMethod.Delete, "/App/delete/orders/x");
            var page = await Page("/App/orders", "demo");
            Assert.Contains("<table></table>", page);
            Assert.DoesNotContain("mqtt-pwd", page);
            // Logout redirects to the form's login page and ends the session, so getform redirects
            // again.
            Assert.Equal("/App/orders/Login", (await Send(HttpMethod.Get, "/App/orders/Logout", null, "demo")).Headers.Location.ToString());
            Assert.Equal(HttpStatusCode.Redirect, (await Send(HttpMethod.Get, "/App/getform/orders")).StatusCode);

            // The token saved from the earlier sign-in still opens the page after logout.
            Assert.Contains("<table></table>", await Page("/App/Token/orders/" + auth["Token"], "demo"));
            Assert.Equal("/App/orders/x", (await Send(HttpMethod.Get, "/App/orders/x/Logout", null, "demo")).Headers.Location.ToString());
            Assert.Contains("ng-init=SetTag", await Page("/App/mylogin/orders", "demo"));
            Assert.Equal("{}", (string)await Json(HttpMethod.Get, "/App/update/demo/orders"));

            // A user's name goes into the page's init as a JS string.
            new Ho(new Client.Factory("http", "demo-secret-0002")).Add(new InsertRequest("hoxusers", new { user = "dan", pwd = "dan-pwd", name = "Dan O'Neil", profile = "wi" }));
            await Json(HttpMethod.Post, "/App/orders/Auth", new { user = "dan", pwd = "dan-pwd" }, "demo");
            Assert.Contains("Setup('orders','Dan O\\u0027Neil','Y')", await Page("/App/orders", "demo"));
        }

        [Fact]
        public async Task OWiAndPagesRoutes()
        {
            // With no alias host, the account is taken from the first path segment; the alias host
            // form is used further down.
            Assert.Contains("<table></table>", await Page("/oWi/demo/orders"));
            Assert.Contains("ng-init=\"Setup('demo', 'orders')\"", await Page("/oWi/demo/orders"));
            // A page that is not there yet is shown once it is made.
            File.Delete("demo-later.hx");
            // Any demo-later.hx left from an earlier run was just deleted, so the first request
            // gets Sorry. After the hoxshi row is added, the next request renders its html.
            Assert.Contains("Sorry", await Page("/oWi/demo/later"));
            new Ho(new Client.Factory("http", "demo-secret-0002")).Add(new InsertRequest("hoxshi", new { tag = "later", html = "<p>Later</p>" }));
            Assert.Contains("<p>Later</p>", await Page("/oWi/demo/later"));
            Assert.Contains("<table></table>", await Page("/oWi/orders", "demo"));
            // The Pages update route is expected to write demo-orders.hx in the working directory.
            Assert.Equal("{}", (string)await Json(HttpMethod.Get, "/Pages/update/demo/orders"));
            Assert.True(File.Exists("demo-orders.hx"));
            // The orders form's container is contacts, which the insert, update and delete below
            // rely on.
            var open = await Json(HttpMethod.Get, "/oWi/getform/orders", null, "demo");
            Assert.Equal("contacts", (string)open["form"]["container"]);
            Assert.True((bool)(await Json(HttpMethod.Post, "/oWi/list/contacts", new { name = "Eve" }, "demo"))["Success"]);
            Assert.Equal("Register inserted with success.", (string)(await Json(HttpMethod.Put, "/oWi/insert/orders", new { name = "Owi" }, "demo"))["Message"]);
            var row = Backend.Find("demo-secret-0002", "contacts", new { name = "Owi" });
            row["name"] = "Owi2";
            Assert.Equal("Register updated with success.", (string)(await Json(HttpMethod.Put, "/oWi/update/orders", row, "demo"))["Message"]);
            // Delete takes the stored row's _id as the last path segment.
            Assert.True((bool)(await Json(HttpMethod.Delete, "/oWi/delete/orders/" + row["_id"], null, "demo"))["Success"]);
            // Save without a container is refused; here the text comes under a lowercase message
            // key.
            Assert.Equal("Invalid request", (string)(await Json(HttpMethod.Post, "/oWi/Save", new { text = "x" }, "demo"))["message"]);
            Assert.True((bool)(await Json(HttpMethod.Post, "/oWi/Save", new { container = "notes", text = "new" }, "demo"))["Success"]);
            // Save also works with the account in the path and no alias host.
            Assert.True((bool)(await Json(HttpMethod.Post, "/oWi/demo/Save", new { container = "notes", text = "old" }))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Get, "/oWi/getform/demo/orders"))["success"]);
            Assert.NotEmpty((JArray)await Json(HttpMethod.Post, "/oWi/list/demo/notes", new { }));
            Assert.Contains("<table></table>", await Page("/Pages/demo/orders"));
        }

        [Fact]
        public async Task PayAndSubscribeRoutes()
        {
            Assert.Contains("CreateOrder('plan1'", await Page("/Pay/Cust/orders/plan1", "demo"));
            var order = await Json(HttpMethod.Get, "/Pay/CreateOrder/plan1", null, "demo");
            // The order reply carries a formatted amount and the _id that the Order page and both
            // Confirm calls use.
            Assert.Equal("15.00 EUR", (string)order["amountlbl"]);
            Assert.Contains("Monthly plan", await Page("/Pay/Card/plan1", "demo"));
            Assert.Contains("Monthly plan", await Page("/Pay/Card/demo/plan1/cust1"));
            // This matches exact markup, newlines included, so any change to the layout between
            // the heading and the plan text fails this assert.
            Assert.Contains("Subscription</h1>\n<div class=\"message\"></div>\n<p class=\"error\"></p>\n<p>Demo Ltd Monthly", await Page("/Subscribe/Card/demo/plan1/cust1"));
            // Under the admin alias the plan and order don't resolve, so the error text is shown.
            Assert.Contains("Invalid order/account.", await Page("/Pay/Card/plan1", "admin"));
            var id = (string)order["_id"];
            Assert.Contains("Monthly plan", await Page("/Pay/Order/" + id, "demo"));

            // One form body, with the card token and email fields, is shared by every Confirm
            // call.
            var form = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("stripeToken", "tok_1"), new("stripeEmail", "a@b.example") });
            async Task<string> Confirm(string url)
            {
                var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = form };
                req.Headers.Host = "demo.portal.example";
                return await (await web.SendAsync(req)).Content.ReadAsStringAsync();
            }
            Assert.Contains("We were unable to process your credit card payment", await Confirm("/Pay/Confirm/" + id));
            // Payments fail until this static flag is set. The finally clears it even when an
            // assert throws, so other tests in the collection don't see payments succeed.
            HoxDb.Calls.Pays = true;
            try
            {
                Assert.Contains("Your payment was confirmed", await Confirm("/Pay/Confirm/" + id));
                Assert.Contains("Your subscription was confirmed", await Confirm("/Subscribe/Confirm/" + id));
            }
            finally { HoxDb.Calls.Pays = false; }
        }

        [Fact]
        public async Task WiRoutes()
        {
            // This login's Token is used again for CheckToken and TokenAuth below.
            var login = await Json(HttpMethod.Post, "/Wi/Login", new { user = "ana", pwd = "ana-pwd" });
            Assert.True((bool)login["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Post, "/Wi/pk-demo/Login", new { user = "ana", pwd = "ana-pwd" }))["Success"]);
            Assert.Equal("1.0.1", (string)(await Json(HttpMethod.Post, "/Wi/CheckForCliUpdates", new { }))["Result"]);
            // The demo account's secret key goes in each body next to the document it acts on.
            const string demo = "demo-secret-0002";
            // The wu user is created, changed to profile x, read back, then deleted, so no wu user
            // is left behind.
            Assert.True((bool)(await Json(HttpMethod.Post, "/Wi/NewUser", new { secretkey = demo, document = new { user = "wu", pwd = "p", profile = "wi" } }))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Post, "/Wi/UpdateUser", new { secretkey = demo, document = new { user = "wu", profile = "x" } }))["Success"]);
            Assert.Equal("x", (string)(await Json(HttpMethod.Post, "/Wi/ListUsers", new { secretkey = demo, document = new { user = "wu" } }))["Results"][0]["profile"]);
            Assert.True((bool)(await Json(HttpMethod.Delete, "/Wi/DeleteUser", new { secretkey = demo, document = new { user = "wu" } }))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Post, "/Wi/NewProfile", new { secretkey = demo, document = new { name = "ops" } }))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Post, "/Wi/ListProfiles", new { secretkey = demo, document = new { name = "ops" } }))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Post, "/Wi/NewAccount", new { email = "acc@ralsafen.example", pwd = "a", alias = "accco" }))["Success"]);
            var code = (string)Backend.Find("master-secret-0001", "hoxcustomers", new { alias = "accco" })["code"];
            Assert.True((bool)(await Json(HttpMethod.Post, "/Wi/ActivateAccount", new { code }))["Success"]);
            // The key returned is expected to match the pk stored on the newco customer row.
            var pk = (string)(await Json(HttpMethod.Post, "/Wi/NewPublicKey", new { secretkey = "newco-secret-0003" }))["Result"];
            Assert.Equal(pk, (string)Backend.Find("master-secret-0001", "hoxcustomers", new { alias = "newco" })["pk"]);
            Assert.True((bool)(await Json(HttpMethod.Post, "/Wi/UpdatePublicKey", new { secretkey = "newco-secret-0003" }))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Put, "/Wi/pk-demo/newcontact", new { name = "Dyn" }))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Get, "/Wi/pk-demo/contacts"))["Success"]);
            // Ep is forbidden with no session; the same route succeeds at the end after an App
            // sign-in.
            Assert.Equal(HttpStatusCode.Forbidden, (await Send(HttpMethod.Get, "/Wi/Ep/contacts")).StatusCode);
            Assert.Contains("<h1>Login</h1>", await Page("/Wi/Login") + await Page("/Wi/demo/Login"));
            Assert.Equal("image/png", (await Send(HttpMethod.Get, "/Wi/demo/Image/logo")).Content.Headers.ContentType.MediaType);
            // A malformed token fails the check while the login token passes; TokenAuth with that
            // token redirects to the index.
            Assert.False((bool)(await Json(HttpMethod.Get, "/Wi/CheckToken/bad.token.value"))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Get, "/Wi/CheckToken/" + login["Token"]))["Success"]);
            Assert.Equal("/Wi/Index", (await Send(HttpMethod.Get, $"/Wi/demo/{login["Token"]}/TokenAuth")).Headers.Location.ToString());

            // Signing in through the demo Auth route sets the session that the lowercase wi routes
            // below run under.
            Assert.True((bool)(await Json(HttpMethod.Post, "/Wi/demo/Auth", new { user = "ana", pwd = "ana-pwd" }))["Success"]);
            Assert.Contains("Welcome Ana", await Page("/Wi/Index"));
            Assert.Contains("<table></table>", await Page("/wi/form/orders"));
            Assert.Equal("text/javascript", (await Send(HttpMethod.Get, "/app/ShiController.js")).Content.Headers.ContentType.MediaType);
            Assert.Equal("contacts", (string)(await Json(HttpMethod.Get, "/wi/getform/orders"))["Result"]["container"]);
            Assert.Equal("welcome", (string)(await Json(HttpMethod.Get, "/wi/featured"))["Results"][0]["tag"]);
            // An unmatched word fails while WELCOME in capitals finds the welcome tag, so the
            // search ignores case.
            Assert.False((bool)(await Json(HttpMethod.Get, "/wi/search/nothing"))["Success"]);
            Assert.Equal("welcome", (string)(await Json(HttpMethod.Get, "/wi/search/WELCOME"))["Results"][0]["tag"]);
            Assert.True((bool)(await Json(HttpMethod.Get, "/wi/bytag/orders"))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Get, "/wi/cat/pages"))["Success"]);
            Assert.NotEmpty((JArray)await Json(HttpMethod.Post, "/wi/list/contacts", new { }));
            // Listing hoxusers is denied for this user while contacts above is allowed.
            Assert.Equal("Access denied.", (string)(await Json(HttpMethod.Post, "/wi/list/hoxusers", new { }))["Error"]);
            Assert.True((bool)(await Json(HttpMethod.Put, "/wi/insert/orders", new { name = "Wio", pwd = "p" }))["Success"]);
            var row = Backend.Find(demo, "contacts", new { name = "Wio" });
            Assert.True((bool)(await Json(HttpMethod.Put, "/wi/update/orders", row))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Delete, "/wi/delete/orders/" + row["_id"]))["Success"]);
            // Adding an interface as ana is forbidden; the same call succeeds after signing in as
            // the demo account's user.
            Assert.Equal(HttpStatusCode.Forbidden, (await Send(HttpMethod.Post, "/wi/add", new { title = "X" })).StatusCode);
            Assert.Equal("/Wi/Login", (await Send(HttpMethod.Get, "/Wi/Logout")).Headers.Location.ToString());

            await Json(HttpMethod.Post, "/Wi/demo/Auth", new { user = "demo@ralsafen.example", pwd = "demo-pwd" });
            Assert.Equal("The new interface has been created.", (string)(await Json(HttpMethod.Post, "/wi/add", new { title = "My Shop" }))["Message"]);
            // The tag is expected to be the title lowercased with the space removed, so "My Shop"
            // gives myshop, and the new row starts unapproved.
            Assert.NotNull(Backend.Find(demo, "hoxshi", new { tag = "myshop", approved = false }));

            // An App sign-in is enough for the Ep routes that were forbidden earlier.
            await Json(HttpMethod.Post, "/App/orders/Auth", new { user = "ana", pwd = "ana-pwd" }, "demo");
            Assert.True((bool)(await Json(HttpMethod.Get, "/Wi/Ep/contacts"))["Success"]);
            Assert.True((bool)(await Json(HttpMethod.Put, "/Wi/Ep/newcontact", new { name = "Auth" }))["Success"]);
        }

        [Fact]
        public async Task HomeRoutes()
        {
            // The root serves the account's start page only under an alias host; without one it
            // answers Not found.
            Assert.Contains("Welcome to your start page", await Page("/", "demo"));
            Assert.Contains("Not found", await Page("/"));
            foreach (var page in new[] { "Compare", "Terms", "Countdown", "Benefits", "Pricing", "Tools", "Platform", "Error" })
                Assert.Contains($"<h1>{page}</h1>", await Page("/Home/" + page));
            Assert.Equal(JTokenType.Object, (await Json(HttpMethod.Get, "/home/feed/1")).Type);

            // Posts one multipart file named pic.png, with the account secret in a header, and
            // parses the JSON reply.
            async Task<JToken> Upload(string secret, byte[] bytes)
            {
                var content = new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", "pic.png" } };
                var req = new HttpRequestMessage(HttpMethod.Post, "/Home/CdnSecretUpload") { Content = content };
                req.Headers.Add("secret", secret);
                return JToken.Parse(await (await web.SendAsync(req)).Content.ReadAsStringAsync());
            }
            Assert.True((bool)(await Upload("demo-secret-0002", Encoding.UTF8.GetBytes("png")))["Success"]);
            // The bytes land as pic.png in the demo folder under the upload directory, unchanged.
            Assert.Equal("png", File.ReadAllText("/tmp/ralsafen-ftp/demo/pic.png"));
            // 5,000,000 bytes are refused while the 4,000,000-byte uploads below pass, so the
            // limit lies between the two.
            Assert.Contains("exceeds the size limit", (string)(await Upload("demo-secret-0002", new byte[5000000]))["Error"]);
            // Uploads at the same time each go through.
            foreach (var r in await Task.WhenAll(Enumerable.Range(0, 4).Select(i => Upload("demo-secret-0002", new byte[4000000]))))
                Assert.True((bool)r["Success"], (string)r["Error"]);
            // An unknown secret is refused before any file is stored.
            Assert.Equal("Invalid request", (string)(await Upload("nobody", new byte[3]))["Error"]);
        }
    }
}
