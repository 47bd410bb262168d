/*
 * Runs one bulk command against the documents that a search finds in a container. The search can
 * select all of them, one by id, or those matching a JSON filter, and it is sent through
 * hxSvc.SearchCall with the configured API secret. The command then decides what happens to each
 * result. "update" sets one field and sends each document back. "get" writes each document to a
 * JSON file under BasePath named by its _id. "set" reads those files back and sends them as
 * updates. Get and search calls on this command are not supported, and any exception ends the run
 * in Util.Oops.
 */
using System;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using System.IO;
using RalsaFen.Client.Common;

namespace RalsaFen.Cli
{
    #region CONTAINER

    public class Container : BaseCmd, ICmd
    {
            public Container(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac) 
            {}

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
                try
                {
                    SearchRequest sr = new SearchRequest
                    {
                       document = JsonConvert.DeserializeObject<dynamic>("{}"),
                       secretkey = _config["HoxDbApiSecret"],
                       container = request.container.ToString(),
                    };

                    // An id of "all" leaves the document as an empty object, so the search has no
                    // criteria. "filtered" replaces the whole document with the parsed filter. Any
                    // other id becomes an _id match, so an id of 42 searches with {"_id":"42"}.
                    if (!request.id.ToString().Equals("all"))
                    {
                        if (!request.id.ToString().Equals("filtered"))
                        {
                            sr.document._id = request.id.ToString();
                        }
                        else
                        {
                            sr.document = JsonConvert.DeserializeObject(request.filter.ToString());
                        }
                    }

                    SearchResult result = hxSvc.SearchCall("Ho", "Search", sr, true, true);

                    // A null result or a failed search ends the run with no output, and so does an
                    // unknown command.
                    if (result != null)
                    {
                        if (result.Success)
                        {
                            string command = request.command.ToString();
                            if (command != null)
                            {
                                switch (command)
                                {
                                    case "update":
                                        foreach (dynamic res in result.Results) 
                                        {
                                            try
                                            {
                                                // The value is stored as a bool when the cast
                                                // succeeds. Otherwise the catch stores its string
                                                // form, so an input like 5 is written as the text
                                                // "5", not a number.
                                                res[request.field.ToString()] = (bool)request.value;
                                            }
                                            catch
                                            {
                                                res[request.field.ToString()] = request.value.ToString();
                                            }

                                            Console.WriteLine(JsonHelper.FormatJson(hxSvc.Update(new UpdateRequest(request.container.ToString(), res))));
                                        }
                                        break;
                                    case "get":
                                        foreach (dynamic res in result.Results)
                                        {
                                            // Naming files by _id lets a later "set" with the same
                                            // search find them again. A file left by an earlier
                                            // "get" is overwritten.
                                            File.WriteAllText(Path.Combine(BasePath, String.Format("{0}.json", res._id)), res.ToString());
                                            Console.WriteLine(Path.Combine(BasePath, String.Format("{0}.json saved to disk.", res._id)));
                                        }
                                        break;
                                    case "set":
                                        foreach (dynamic res in result.Results)
                                        {
                                            // Each found document needs the local file that get
                                            // wrote for its _id. A missing or unparsable file ends the run at
                                            // the outer catch, and updates already sent for
                                            // earlier documents stay sent.
                                            object newdoc = JsonConvert.DeserializeObject(File.ReadAllText(Path.Combine(BasePath, String.Format("{0}.json", res._id))));
                                            Console.WriteLine(JsonHelper.FormatJson(hxSvc.Update(new UpdateRequest(request.container.ToString(), newdoc))));
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Exceptions from the search, a parse, a file or an update all land here, even
                    // halfway through a loop. Updates already sent for earlier documents are not
                    // undone.
                    Util.Oops();
                }
            }
    }
    #endregion
}
