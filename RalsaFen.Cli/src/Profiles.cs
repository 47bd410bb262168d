/*
 * Handles the profile subcommands of the command-line client through the dynamic request passed to
 * _run. "show" builds a search document, optionally narrowed by name, sends it through the
 * service's search call, and prints a yellow header followed by one aligned row per profile. "new"
 * sends an insert carrying the request's name and description and an API secret read from
 * configuration, then prints a success line or the formatted response.
 */
using System;
using System.Dynamic;

using Microsoft.Extensions.Configuration;

using Newtonsoft.Json;

using RalsaFen.Client.Common;

namespace RalsaFen.Cli
{
    public class Profiles : BaseCmd, ICmd
    {
        public Profiles(IHo hxsvc, IConfiguration config, IFactory fac)
            : base(hxsvc, config, fac)
        {
            
        }

        internal override BasicResponse _get(dynamic request)
        {
            throw new NotImplementedException();
        }

        internal override void _run(dynamic request)
        {
            // Dispatches on the command text; any command other than "show" or "new" reaches the
            // default branch and prints nothing.
            switch (request.command.ToString())
            {
                case "show":
                    {
                        // Starts from an empty dynamic JSON object so that a name property can be
                        // added to it below.
                        dynamic doc = JsonConvert.DeserializeObject("{}");

                        var search = new SearchRequest { document = doc };

                        if(request.filter != null)
                        {
                            // Only the first filter entry is read; a filter of "all", or no filter
                            // at all, leaves the document without a name.
                            if(request.filter[0].ToString() != "all")
                            {
                                doc.name = request.filter[0].ToString();
                            }
                        }

                        var result = hxSvc.SearchCall("Wi", "ListProfiles", search, true, true);

                        if (result != null)
                        {
                            if (result.Success)
                            {
                                Util.ChangeColor(Colours.Yellow);
                                // The header and each row share the same format, padding the name
                                // to 30 characters and the description to 40, so the columns line
                                // up.
                                Console.WriteLine("{0,-30} {1, -40}", "Name", "Description");
                                Util.ChangeColor(Colours.White);

                                foreach (var i in result.Results)
                                {
                                    Console.WriteLine("{0,-30} {1, -40}", i.name, i.description);
                                }
                            }
                            else
                            {
                                // A failed search prints the whole result as indented JSON.
                                Console.WriteLine(JsonHelper.FormatJson(result));
                            }
                        }
                        else
                        {
                            Util.Oops();
                        }
                    }
                    break;

                case "new":
                    {
                        var response = hxSvc.BasicCall("Wi", "NewProfile",
                            new InsertRequest("", new { name = request.name.ToString(), description = request.description.ToString() }, _config["HoxDbApiSecret"], false), true, true);

                        if (response.Success)
                        {
                            Console.WriteLine("New profile created with success!");
                        }
                        else
                        {
                            Console.WriteLine(JsonHelper.FormatJson(response));
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotImplementedException();
        }
    }
}
