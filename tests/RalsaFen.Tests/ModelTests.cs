/*
 * Tests the sample builders of SamplesModel, the request and DynamicDoc classes, HConfig built
 * from an IConfiguration, ContentResponse and IwCript, with no backend running. Doc wraps an
 * anonymous object as a JObject typed dynamic, so members bind at run time, as they do in the
 * model code.
 */
using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaFen.Commom.Models;
using RalsaFen.DB.Models;
using RalsaFen.DB.Utils;
using Xunit;

namespace RalsaFen.Tests
{
    public class ModelTests
    {
        private static dynamic Doc(object o) => JObject.FromObject(o);

        [Fact]
        public void SamplesModelBuildsEndpointSamples()
        {
            var model = new SamplesModel();
            // GetSample reads container and storagetype from the endpoint. For "Delete" it gives
            // the DELETE verb, a lower-case name, a placeholder _id and the given secret.
            dynamic delete = model.GetSample(Doc(new { container = "orders", storagetype = "mysql" }), "Delete", "s1");
            Assert.Equal("DELETE", (string)delete.verb);
            Assert.Equal("delete", (string)delete.name);
            Assert.Equal("key-value", (string)delete.sample.document._id);
            Assert.Equal("s1", (string)delete.sample.secretkey);

            // GetSampleWz works without a storagetype and fills in "mongodb" itself.
            dynamic search = model.GetSampleWz(Doc(new { container = "orders" }), "Search", "s1");
            Assert.Equal("mongodb", (string)search.sample.storageType);
            Assert.Equal("POST", (string)search.verb);
            // An operation it doesn't know gives an object with no name.
            dynamic other = model.GetSampleWz(Doc(new { container = "orders" }), "Other", "s1");
            Assert.Null(((JObject)other)["name"]);
            // An Aggregate sample carries an empty string as its document.
            Assert.Equal("", (string)model.GetSample(Doc(new { container = "o", storagetype = "m" }), "Aggregate", "s").sample.document);

            // GetSample has no fallback: a missing storagetype throws.
            Assert.Throws<RuntimeBinderException>(() => model.GetSample(Doc(new { container = "orders" }), "Search", "s1"));
        }

        [Fact]
        public void CheckSampleAddsASampleOnlyWhenThereIsNone()
        {
            var model = new SamplesModel();
            // An endpoint with no sample gets a default one, while one that has a sample keeps it
            // unchanged.
            dynamic added = model.CheckSample(Doc(new { name = "ep" }));
            Assert.Equal("value2", (string)added.sample.field2);
            dynamic kept = model.CheckSample(Doc(new { name = "ep", sample = new { mine = 1 } }));
            Assert.Equal("{\"mine\":1}", ((JObject)kept)["sample"].ToString(Formatting.None));
        }

        [Fact]
        public void DbModelsBuildRequestsAndSettings()
        {
            // A null form value stays a JSON null in the document.
            var form = new List<KeyValuePair<string, string>> { new("agree", "on"), new("news", "off"), new("name", null) };
            Assert.Equal("{\"agree\":\"true\",\"news\":\"false\",\"name\":null}", (string)new DynamicDoc(form).document);
            var insert = new InsertRequest("people", form);
            Assert.Equal("people", insert.container);
            Assert.IsType<string>(insert.document);

            // The id constructor starts the document with _id, and each chained Add appends a
            // field in call order.
            var update = new UpdateRequest("people", "h1").Add("name", "Ann").Add("age", 3);
            Assert.Equal("{\"_id\":\"h1\",\"name\":\"Ann\",\"age\":3}", JsonConvert.SerializeObject(update.document));
            var withHid = new List<KeyValuePair<string, string>> { new("hid", "old") };
            // The id argument replaces the form's own hid value.
            Assert.Contains("\"hid\":\"new\"", (string)new UpdateRequest("people", "new", withHid).document);

            var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
                { ["HoxDbApiSecret"] = "s", ["MongoPort"] = "27017" }).Build();
            var config = new HConfig(settings);
            // Keys missing from the configuration come back as null.
            Assert.Equal(("s", "27017", (string)null), (config.HoxDbApiSecret, config.MongoPort, config.MongoServer));

            var content = new ContentResponse { JsonData = "{\"SuccessMessage\":\"Saved\",\"CssAlertClass\":\"ok\"}" };
            Assert.Equal("Saved", content.Body.SuccessMessage);
            // An empty ContentResponse still gives a Body, with null fields, instead of throwing.
            Assert.Null(new ContentResponse().Body.SuccessMessage);
        }

        [Fact]
        public void IwCriptRoundTripsAndIsStable()
        {
            // Decrypt reverses Encrypt when both are given the same flag.
            Assert.Equal("ana-pwd", IwCript.Decrypt(IwCript.Encrypt("ana-pwd", false), false));
            // Encrypt is deterministic, so equal inputs give equal outputs.
            Assert.Equal(IwCript.Encrypt("x"), IwCript.Encrypt("x"));
            // The flag changes the output for the same input.
            Assert.NotEqual(IwCript.Encrypt("x", true), IwCript.Encrypt("x", false));
            Assert.EndsWith("==", IwCript.Encrypt("short", false));
        }
    }
}
