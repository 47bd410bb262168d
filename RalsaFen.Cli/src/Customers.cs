/*
 * Runs console commands over customer records kept in a document store reached through the
 * injected service. _run builds one search query from the request, sends it, and then branches on
 * the command name to list, bulk-update, edit, delete or revert the matched records. Edits and
 * deletes write a copy of the record into the history container, with the old id moved to
 * originalid, and "log" and "revert" search that history container instead of the live one. A
 * private helper saves a record under a new tag after prompting for text fields, updating the
 * stored record with that tag when a search finds one and inserting otherwise.
 */
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.IO;

namespace RalsaFen.Cli
{
    public class Customers : BaseCmd, ICmd
    {
        /// <summary>
        /// Live customer records; every update, delete and revert is applied here.
        /// </summary>
        private string container = "hoxcustomers";
        /// <summary>
        /// History snapshots written after successful edits and deletes, read back by the "log" and
        /// "revert" commands.
        /// </summary>
        private string histcontainer = "hoxcustomerslog";
        public Customers(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        /// <summary>
        /// Throws for every request, as does _search below, so customers are handled through _run.
        /// </summary>
        internal override BasicResponse _get(dynamic request)
        {
            throw new NotSupportedException();
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotSupportedException();
        }

        internal override void _run(dynamic request)
        {
            // Deserializing "{}" gives an empty dynamic JSON object whose members, such as
            // document and container, can then be set by name.
            dynamic query = JsonConvert.DeserializeObject("{}");
            query.document = JsonConvert.DeserializeObject("{}");
            // For example, command "log" or "revert" searches hoxcustomerslog, while "show"
            // searches hoxcustomers.
            query.container = request.command.ToString() == "log" || request.command.ToString() == "revert" ? histcontainer : container;
            // For "update" the filter selects documents in the target container, not customers, so
            // it is held back here and used in the per-customer query instead.
            if (request.filter != null && request.command.ToString() != "update")
                query.document = request.filter;
            // "all" leaves _id unset; any other id adds an exact _id match on top of any filter.
            if (request.id != "all")
                query.document._id = request.id;
            SearchResult sr = hxSvc.SearchCall("Ho", "Search", query);
            if (sr != null)
            {
                if (sr.Success)
                {
                    switch (request.command.ToString())
                    {
                        case "show":
                            Util.ChangeColor(Colours.Yellow);
                            // Left-aligned columns of 40, 10, 30 and 30 characters, matching the
                            // row format below.
                            Console.WriteLine("{0,-40} {1, -10} {2, -30} {3, -30}", "Email", "Enabled", "Alias", "StartPg");
                            Util.ChangeColor(Colours.White);
                            foreach (var item in sr.Results)
                            {
                                // The start column joins two fields with a slash, so startaction
                                // "home" and startpage "index" print as home/index.
                                Console.WriteLine("{0,-40} {1, -10} {2, -30} {3, -30}", item.email, item.enabled, item.alias, item.startaction + "/" + item.startpage);
                            }
                            break;
                        case "update":
                            foreach (var item in sr.Results)
                            {
                                Console.WriteLine("Customer {0} status: {1}", item.email, item.enabled);
                                // Disabled customers are reported but skipped; the dynamic value
                                // is cast to bool for the test.
                                if ((bool)item.enabled)
                                {
                                    try
                                    {
                                        dynamic customerQuery = JsonConvert.DeserializeObject("{}");
                                        customerQuery.document = JsonConvert.DeserializeObject("{}");
                                        customerQuery.container = request.container.ToString();
                                        // The customer's own secret key goes with the search, so
                                        // results come from that customer's data in
                                        // request.container.
                                        customerQuery.secretkey = item.secret;
                                        if (request.filter != null)
                                            customerQuery.document = request.filter;

                                        SearchResult r = hxSvc.SearchCall("Ho", "Search", customerQuery);
                                        foreach (var doc in r.Results)
                                        {
                                            // Each matched document gets the named field set to
                                            // the value as a string, for example field "status"
                                            // and value "active".
                                            doc[request.field.ToString()] = request.value.ToString();
                                            // The update is sent with the same secret key that was
                                            // used to find the document.
                                            UpdateRequest update = new UpdateRequest(container: request.container.ToString(), document: doc, secretkey: item.secret.ToString());
                                            var updated = hxSvc.Update(update);
                                            if (updated.Success)
                                            {
                                                Console.WriteLine("Customer {0} had the field {1} into the container {2} successfully updated to {3}.", item.email, request.field.ToString(), request.container.ToString(), request.value.ToString());
                                            }
                                            else
                                                Console.WriteLine(JsonHelper.FormatJson(updated));
                                        }


                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure in one customer's update is reported, and the
                                        // customer's record is left as it is.
                                        Console.WriteLine(ex.Message);
                                    }
                                }

                            }
                            break;
                        case "edit":
                        case "open":
                            foreach (var cust in sr.Results)
                            {
                                // The record is written to BasePath as <tag>.json; it is read back
                                // and pushed only when OpenReadAndWaitToPush returns true.
                                System.IO.File.WriteAllText(System.IO.Path.Combine(BasePath, $"{cust.tag}.json"), JsonConvert.SerializeObject(cust));
                                if (OpenReadAndWaitToPush(System.IO.Path.Combine(BasePath, $"{cust.tag}.json")))
                                {
                                    // Rereading the file means the content pushed is whatever the
                                    // file holds at that point, not the record first fetched.
                                    dynamic update = JsonConvert.DeserializeObject(System.IO.File.ReadAllText(System.IO.Path.Combine(BasePath, $"{cust.tag}.json")));
                                    UpdateRequest ur = new UpdateRequest(container, update);
                                    var updated = hxSvc.Update(ur);
                                    if (updated.Success)
                                    {
                                        Console.WriteLine($"Customer {cust.tag} successfully pushed.");
                                        // After a successful push the new content is logged: the
                                        // live id moves to originalid and _id is cleared before
                                        // the insert into history.
                                        update.originalid = cust._id;
                                        update._id = null;
                                        hxSvc.Add(new InsertRequest(histcontainer, update));
                                    }
                                    else
                                        Console.WriteLine(JsonHelper.FormatJson(updated));
                                }
                            }
                            break;
                        case "delete":
                            // More than one match is refused; a single match is deleted, and zero
                            // matches do nothing and print nothing.
                            if (sr.Results.Length > 1)
                                Console.WriteLine("It isn't possible to delete more than 1 customer at time.");
                            else
                            {
                                foreach (var cust in sr.Results)
                                {
                                    // Deletion targets the exact _id of the matched record.
                                    SearchRequest dr = new SearchRequest(container, new { _id = cust._id });
                                    var br = hxSvc.Delete(dr);
                                    if (br.Success)
                                    {
                                        Console.WriteLine("{0} has been deleted. ", cust._id);
                                        // The deleted record is kept in history with the same
                                        // originalid/_id swap used after an edit.
                                        cust.originalid = cust._id;
                                        cust._id = null;
                                        hxSvc.Add(new InsertRequest(histcontainer, cust));
                                    }
                                    else
                                        Console.WriteLine(br.Error);
                                }

                            }
                            break;
                        case "revert":
                            foreach (var hist in sr.Results)
                            {
                                // The live record with the same tag is looked up so that its _id
                                // can be reused.
                                SearchResult found = hxSvc.Search(new SearchRequest(container, new { tag = hist.tag }));
                                if (found.Success)
                                {
                                    // Giving the history document the live record's _id turns the
                                    // update into a replacement of the live record with the stored
                                    // snapshot.
                                    hist._id = found.Results[0]._id;
                                    var updated = hxSvc.Update(new UpdateRequest(container, hist));
                                    if (updated.Success)
                                    {
                                        Console.WriteLine("{0} reverted to version {1}", hist.tag, hist.version);
                                    }
                                    else
                                        Console.WriteLine(updated);
                                }
                            }
                            break;
                        default:
                            // Any other command, such as "log", prints the search result as
                            // formatted JSON.
                            Console.WriteLine(JsonHelper.FormatJson(sr));
                            break;

                    }
                }
                else
                    Console.WriteLine(JsonHelper.FormatJson(sr));
            }
            else
                Util.Oops();
        }

        /// <summary>
        /// Saves the record under a new tag, prompting for the tag when none is given and then for
        /// title, search tags and summary.
        /// </summary>
        private void CloneArticle(dynamic c, string newtag)
        {
            if (string.IsNullOrEmpty(newtag))
            {
                Console.WriteLine("New tag:");
                newtag = Console.ReadLine();
            }
            // Tags are stored lowercased, so "MyTag" becomes "mytag".
            newtag = newtag.ToLower();
            // The message is built before the tag is overwritten, so it names both the old and the
            // new tag.
            string message = $"{c.tag} saved as {newtag}";
            c.tag = newtag;
            // The id is cleared so that, if no record with the new tag exists, the record is
            // inserted as a new one.
            c._id = null;
            Console.WriteLine($"Title:[{c.title}]");
            var txt = Console.ReadLine();
            // An empty answer keeps the current value shown in brackets; the same applies to the
            // two prompts below.
            if (!string.IsNullOrEmpty(txt))
                c.title = txt;

            Console.WriteLine($"Search tags:[{c.searchtags}]");
            txt = Console.ReadLine();
            if (!string.IsNullOrEmpty(txt))
                c.searchtags = txt;


            Console.WriteLine($"Short Summary:[{c.resume}]");
            txt = Console.ReadLine();
            if (!string.IsNullOrEmpty(txt))
                c.resume = txt;


            var filter = new { tag = c.tag };
            SearchResult sr = hxSvc.Search(new SearchRequest(container, filter));
            BasicResponse br;

            // When a record with the new tag is found, its _id is taken from the first result and
            // that record is overwritten instead of a duplicate being added.
            if (sr.Success)
            {
                c._id = sr.Results[0]._id;
                br = hxSvc.Update(new UpdateRequest(container, c));
            }
            else
                br = hxSvc.Add(new InsertRequest(container, c));

            // Only success is reported; a failed save prints nothing.
            if (br.Success)
                Console.WriteLine(message);
        }
    }

}
