/*
 * Drives the client classes Ho, HoAuth, HoUser, HoProfile, HoSearch, HoMySql and HoAction over
 * HTTP against the backend fixture. It then checks HConfig's settings lookup and how the request
 * classes shape their documents. Each client is built on a Factory that names the transport and
 * the key. Each call returns a result object whose Success, Error, Message, Result and Results
 * fields the assertions read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaFen.Client;
using RalsaFen.Client.Common;
using Xunit;

namespace RalsaFen.Tests
{
    [Collection("backend")]
    public class ClientTests
    {
        private const string Demo = "demo-secret-0002";

        /// <summary>
        /// With no argument the secret is null, and the tests below use that factory as an accepted
        /// caller.
        /// </summary>
        private static Factory Http(string secret = null) => new Factory("http", secret);

        [Fact]
        public void HoDoesTheStoreCallsOverHttp()
        {
            var ho = new Ho(Http());
            // Add returns the new document's id in Result, and GetById uses it next.
            var added = ho.Add(new InsertRequest("httpitems", new { name = "one", n = 1 }));
            Assert.True(added.Success, added.Error);
            var byId = ho.GetById(new SearchRequest("httpitems", new { _id = added.Result }));
            Assert.Equal("one", (string)byId.Results[0].name);

            // Update sends back the whole fetched document, _id included, with one field changed.
            JObject doc = byId.Results[0];
            doc["name"] = "uno";
            Assert.True(ho.Update(new UpdateRequest("httpitems", doc)).Success);
            Assert.Equal("1", ho.Count(new SearchRequest("httpitems", new { name = "uno" })).Message);
            Assert.True(ho.Search(new SearchRequest("httpitems", new { n = 1 })).Success);
            // Delete returns the number of documents removed in Result.
            Assert.Equal("1", ho.Delete(new SearchRequest("httpitems", new { name = "uno" })).Result);
            // Callers read Results[0] only after Success: nothing found is a failure.
            Assert.False(ho.Search(new SearchRequest("httpitems", new { name = "uno" })).Success);

            Assert.True(ho.Exec("CREATE TABLE IF NOT EXISTS hoitems (id INT PRIMARY KEY, name VARCHAR(20))").Success);
            // Clearing the table first keeps the INSERT of keys 1 and 2 from failing on rows left
            // by an earlier run. Exec then returns the affected row count, "2".
            ho.Exec("DELETE FROM hoitems");
            Assert.Equal("2", ho.Exec("INSERT INTO hoitems VALUES (1,'a'),(2,'b')").Result);
            var rows = ho.Select("SELECT name FROM hoitems ORDER BY id");
            Assert.Equal(new[] { "a", "b" }, new[] { (string)rows.Results[0].name, (string)rows.Results[1].name });

            // Disposing one factory leaves the others working.
            Http().Dispose();
            // A null filter is accepted by Count.
            Assert.True(ho.Count(new SearchRequest("httpitems", null)).Success);
        }

        [Fact]
        public void UnknownSecretIsRefusedAndUpdateNeedsAnExistingId()
        {
            var stranger = new Ho(Http("no-such-secret"));
            var r = stranger.Add(new InsertRequest("x", new { a = 1 }));
            Assert.False(r.Success);
            Assert.Contains("secret", r.Error);
            var ho = new Ho(Http());
            // An update whose _id matches nothing fails instead of inserting.
            Assert.False(ho.Update(new UpdateRequest("httpitems", new { _id = "missing", a = 1 })).Success);
        }

        [Fact]
        public void HoAuthLogsInThreeWaysAndRefusesWithoutPwd()
        {
            var auth = new HoAuth(Http());
            Assert.True(auth.Login(new AuthRequest { user = "ana", pwd = "ana-pwd" }).Success);
            Assert.True(auth.LoginPro("pk-demo", new AuthRequest { user = "ana", pwd = "ana-pwd" }).Success);
            // AliasLogin logs in through the "demo" alias and returns a token on success.
            var alias = auth.AliasLogin("demo", new AuthRequest { user = "demo@ralsafen.example", pwd = "demo-pwd" }, "pwi");
            Assert.True(alias.Success, alias.Error);
            Assert.False(string.IsNullOrEmpty(alias.Token));
            Assert.False(auth.AliasLogin("demo", new AuthRequest { user = "ana", pwd = "wrong" }, "pwi").Success);

            // No back-end is asked: a factory whose address leads nowhere answers the same.
            var offline = new Factory("http") { config = new HConfig { DefaultHoxDbSvcUrl = "http://127.0.0.1:1" } };
            // Two of the requests have no password and one has no user, and all three give the
            // same refusal.
            foreach (var refused in new[] {
                new HoAuth(offline).Login(new AuthRequest { user = "ana" }),
                new HoAuth(offline).LoginPro("pk-demo", new AuthRequest { pwd = "x" }),
                new HoAuth(offline).AliasLogin("demo", new AuthRequest { user = "ana" }) })
                Assert.Equal("Invalid login attempt.", refused.Error);
        }

        [Fact]
        public void UsersProfilesSearchSqlAndActionsWork()
        {
            var fac = Http(Demo);
            var users = new HoUser(fac);
            Assert.True(users.Add(JObject.FromObject(new { user = "bo", pwd = "bo-pwd", profile = "wi" })).Success);
            Assert.True(users.Update(JObject.FromObject(new { user = "bo", pwd = "bo-pwd2", profile = "sales" })).Success);
            Assert.Equal("sales", (string)users.List(JObject.FromObject(new { user = "bo" })).Results[0].profile);
            Assert.True(users.Delete(JObject.FromObject(new { user = "bo", pwd = "x", profile = "sales" })).Success);
            // A user without a profile makes Add throw a plain Exception; it does not return a
            // failed result.
            var noProfile = Assert.Throws<Exception>(() => users.Add(JObject.FromObject(new { user = "x", pwd = "y" })));
            Assert.Equal("Invalid user or pwd", noProfile.Message);

            var profiles = new HoProfile(fac);
            Assert.True(profiles.Add(JObject.FromObject(new { name = "sales", description = "Sales" })).Success);
            Assert.True(profiles.List(JObject.FromObject(new { name = "sales" })).Success);
            Assert.Equal("Invalid profile name", Assert.Throws<Exception>(() => profiles.Add(new JObject())).Message);

            var search = new HoSearch(fac);
            // The contact count is kept so that the action test below can check for exactly one
            // more.
            var contacts = search.Run("contacts").Results.Length;
            Assert.True(contacts >= 2);
            // Run accepts a container alone, a container with an anonymous filter, or a full
            // SearchRequest.
            Assert.Single(search.Run("contacts", new { name = "Eve" }).Results);
            Assert.Single(search.Run(new SearchRequest("contacts", new { email = "eve@example.org" })).Results);

            var sql = new HoMySql(fac);
            Assert.True(sql.Exec("CREATE TABLE IF NOT EXISTS sqlitems (v INT)").Success);
            Assert.Equal(3, Convert.ToInt32(sql.Select("SELECT 1+2 AS v").Results[0].v));

            var action = new HoAction(fac);
            // HoAction calls a named endpoint under the key "pk-demo", and Result holds the new
            // id.
            var added = action.Add("pk-demo", "newcontact", new { name = "Zed" });
            Assert.True(added.Success, added.Error);
            Assert.Single(action.Search("pk-demo", "contacts", new { name = "Zed" }).Results);
            Assert.Equal(contacts + 1, action.Search("pk-demo", "contacts").Results.Length);
            // An endpoint name that doesn't exist gives a failed result.
            Assert.False(action.GetById("pk-demo", "nosuchendpoint", added.Result).Success);
            Assert.True(action.Update("pk-demo", "contacts", new { name = "Zed" }).Success);
            Assert.True(action.Delete("pk-demo", "contacts", new { name = "Zed" }).Success);
            // Deletes the added contact straight through Ho, so later runs don't find it among the
            // contacts.
            new Ho(fac).Delete(new SearchRequest("contacts", new { name = "Zed" }));
        }

        [Fact]
        public void CheckConfigReadsTheSettingsFileElseDefaults()
        {
            // CheckConfig reads the settings file from the current directory, so the test changes
            // directory. The finally block restores it, because other tests resolve files relative
            // to it.
            var here = Directory.GetCurrentDirectory();
            var empty = Directory.CreateTempSubdirectory().FullName;
            try
            {
                Assert.Equal("http://127.0.0.1:5090", HConfig.CheckConfig().DefaultHoxDbSvcUrl);
                Directory.SetCurrentDirectory(empty);
                var defaults = HConfig.CheckConfig();
                // In a directory with no settings file, CheckConfig falls back to built-in
                // defaults, with an empty secret.
                Assert.Equal("https://db.example", defaults.DefaultHoxDbSvcUrl);
                Assert.Equal("", defaults.HoxDbApiSecret);
            }
            finally
            {
                Directory.SetCurrentDirectory(here);
            }
        }

        [Fact]
        public void RequestClassesShapeTheirDocuments()
        {
            // Only the exact strings "on" and "off" become "true" and "false"; "On" is kept as it
            // is.
            var form = new List<KeyValuePair<string, string>> { new("a", "on"), new("b", "off"), new("c", "On") };
            Assert.Equal("{\"a\":\"true\",\"b\":\"false\",\"c\":\"On\"}", (string)new DynamicDoc(form).document);
            Assert.IsType<string>(new InsertRequest("c", form).document);
            Assert.Equal("{}", JsonConvert.SerializeObject(new SearchRequest("c", JObject.Parse("{}")).document));
            // A SearchRequest without a limit gets 10000.
            Assert.Equal(10000, new SearchRequest("c", new { a = 1 }).limit);
            // With the secret overload, a null filter stays null when no limit is given, but
            // becomes an empty object when a limit is given.
            Assert.Null(new SearchRequest("c", "secret", (object)null).document);
            Assert.Equal("{}", JsonConvert.SerializeObject(new SearchRequest("c", "secret", (object)null, 5).document));
        }
    }
}
