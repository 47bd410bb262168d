/*
 * Runs one pass over the client libraries as a caller would and prints each result to the console.
 * It first stores and then searches a document through Ho, using a Factory made with "http". It
 * then builds request templates with SamplesModel. Last, it builds DB-model requests, a settings
 * object and a content response from a small form. The first two arguments pick the container and
 * the text, and every step feeds them into its calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaFen.Client;
using RalsaFen.Client.Common;
using RalsaFen.Commom.Models;
using Db = RalsaFen.DB.Models;

namespace RalsaFen.Example
{
    /// <summary>
    /// A caller's use of the libraries: RalsaFen.Example [container] [text], against the back-end
    /// that ralsafen.settings.json of the working directory names.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Missing arguments fall back to defaults, so running with no arguments uses container
            // "examples" and text "hello", and running with "docs hi" uses "docs" and "hi".
            var container = args.Length > 0 ? args[0] : "examples";
            var text = args.Length > 1 ? args[1] : "hello";

            // 001's Factory with Ho: store a document, then find it again.
            using (var fac = new Factory("http"))
            {
                // Ho is the only user of the Factory, and the using block disposes the Factory
                // once the add and search are printed.
                var ho = new Ho(fac);
                var added = ho.Add(new InsertRequest(container, new { text }));
                // Prints Result when it is not null and Error otherwise.
                Console.WriteLine($"Ho.Add into {container}: {added.Success} {added.Result ?? added.Error}");
                var found = ho.Search(new SearchRequest(container, new { text }));
                // The doubled braces print literal braces, so the default text shows as
                // {text:hello}. A success prints the number of Results and a failure prints Error.
                Console.WriteLine($"Ho.Search {{text:{text}}}: {(found.Success ? found.Results.Length + " found" : found.Error)}");
            }

            // 004's SamplesModel: the request template of an endpoint.
            var samples = new SamplesModel();
            // Wrapping the JObject as dynamic lets GetSample take it as a dynamic argument. This
            // object carries storagetype while the one given to GetSampleWz does not, so the two
            // calls differ in that member.
            dynamic cc = JObject.FromObject(new { container, storagetype = "mysql" });
            Console.WriteLine("GetSample Delete: " + JsonConvert.SerializeObject(samples.GetSample(cc, "Delete", "my-secret")));
            dynamic noStorage = JObject.FromObject(new { container });
            Console.WriteLine("GetSampleWz Search: " + JsonConvert.SerializeObject(samples.GetSampleWz(noStorage, "Search", "my-secret")));
            Console.WriteLine("CheckSample: " + JsonConvert.SerializeObject(samples.CheckSample(JObject.FromObject(new { name = text }))));

            // 005's requests and settings.
            var form = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("text", text), new KeyValuePair<string, string>("agree", "on") };
            // The pair "agree" = "on" has the shape a checked HTML checkbox posts, beside the free
            // text field.
            Console.WriteLine("DynamicDoc: " + new Db.DynamicDoc(form).document);
            Console.WriteLine("InsertRequest from a form: " + JsonConvert.SerializeObject(new Db.InsertRequest(container, form)));
            // The value that Add returns is what gets serialized; with the default text the added
            // value is "HELLO".
            Console.WriteLine("UpdateRequest.Add: " + JsonConvert.SerializeObject(new Db.UpdateRequest(container, "id-1").Add("text", text.ToUpper())));
            // The in-memory configuration holds only this one key, so HConfig is built from a
            // source with no other settings.
            var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["HoxDbApiSecret"] = text + "-secret" }).Build();
            Console.WriteLine("HConfig.HoxDbApiSecret: " + new Db.HConfig(settings).HoxDbApiSecret);
            // JsonData is a JSON string whose two property names are the ones read back through
            // Body on the next line.
            var content = new Db.ContentResponse { JsonData = JsonConvert.SerializeObject(new { SuccessMessage = $"Saved {text}", CssAlertClass = "alert-success" }) };
            Console.WriteLine($"ContentResponse.Body: {content.Body.SuccessMessage} ({content.Body.CssAlertClass})");
        }
    }
}
