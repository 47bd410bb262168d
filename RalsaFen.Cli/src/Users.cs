/*
 * Handles the users command for the CLI. The "show" subcommand runs a search, optionally narrowed
 * to one profile, and prints the matching users as a table. The "new" subcommand creates a user
 * from a username and password through a basic call and reports the outcome. Any other subcommand
 * does nothing, and only _run does work.
 */
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
namespace RalsaFen.Cli
{
    public class Users : BaseCmd,ICmd
    {
        public Users(IHo hxsvc, IConfiguration config, IFactory fac) :
            base(hxsvc, config, fac)
        { }

        internal override BasicResponse _get(dynamic request)
        {
            throw new NotImplementedException();
        }

        internal override void _run(dynamic request)
        {
            switch (request.command.ToString())
            {
                case "show":
                    dynamic criteria = JsonConvert.DeserializeObject("{}");
                    criteria.document = JsonConvert.DeserializeObject("{}");
                    // If the filter is missing or its first entry is "all", no profile criterion
                    // is added, so the search document stays empty.
                    if (request.filter != null && request.filter[0].ToString() != "all")
                        criteria.document.profile = request.filter[0].ToString();

                    // A null result goes to Util.Oops, while an unsuccessful result is printed as
                    // formatted JSON.
                    SearchResult result = hxSvc.SearchCall("Wi", "ListUsers", criteria);
                    if (result != null)
                    {
                        if (result.Success)
                        {
                            Util.ChangeColor(Colours.Yellow);
                            // Columns are left-aligned and padded to 30, 20 and 30 characters;
                            // longer values are not cut off, so they push the later columns right.
                            Console.WriteLine("{0,-30} {1, -20} {2,-30}", "Name", "Login", "Profile");
                            Util.ChangeColor(Colours.White);
                            foreach (dynamic usr in result.Results)
                                Console.WriteLine("{0,-30} {1, -20} {2,-30}", usr.name, usr.user, usr.profile);
                        }
                        else
                            Console.WriteLine(JsonHelper.FormatJson(result));
                    }
                    else
                        Util.Oops();
                    break;
                case "new":
                    // The null-conditional ToString makes a missing field count as empty, so both
                    // fields must be present and non-empty.
                    if (string.IsNullOrEmpty(request.user?.ToString()) || string.IsNullOrEmpty(request.pwd?.ToString()))
                    {
                        Console.WriteLine("Invalid request. A user must have at least a username and password!");
                        break;
                    }
                    // The insert request carries the configured "HoxDbApiSecret" value alongside
                    // the new credentials.
                    var hxResult = hxSvc.BasicCall("Wi", "NewUser", new InsertRequest("", new
                    {
                        user = request.user.ToString(),
                        pwd = request.pwd.ToString()
                    }, _config["HoxDbApiSecret"], false), true, true);
                    if (hxResult.Success)
                        Console.WriteLine("New user created with success!");
                    else Console.WriteLine(JsonHelper.FormatJson(hxResult));
                    break;
            }
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotImplementedException();
        }
    }
}
