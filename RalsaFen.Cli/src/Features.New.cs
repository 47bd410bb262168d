using System;
using RalsaFen.Client;
using RalsaFen.Client.Common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace RalsaFen.Cli
{
    public partial class Features : BaseCmd, ICmd
    {

        void New(dynamic c,string newtag)
        {
            Console.WriteLine("Please note that this option don't work from any account except from master. Please use Clone instead.");
            Console.WriteLine(string.Format("Creating new feature from [{0}:{1}]:", c.tag, c.version));
            if (string.IsNullOrEmpty(newtag))
            {
                Console.WriteLine("New tag:");
                newtag = Console.ReadLine();
            }
            // Built before c.tag is overwritten so it keeps the source tag, e.g. "alpha saved as
            // beta".
            var message = $"{c.tag} saved as {newtag}";
            c.tag = newtag;
            // Cleared so the record is stored apart from its source instead of reusing its id.
            c._id = null;
            Console.WriteLine($"Title:[{c.title}]");
            // An empty line keeps the value shown in brackets.
            String val = Console.ReadLine(); 
            if (!string.IsNullOrEmpty(val)) c.title = val;
            Console.WriteLine($"Container:[{c.container}]");
            val = Console.ReadLine();
            if (!string.IsNullOrEmpty(val)) c.container = val;
            Console.WriteLine($"Short Summary:[{c.resume}]");
            val = Console.ReadLine();
            if (!string.IsNullOrEmpty(val)) c.resume = val;
            Console.WriteLine($"Category:[{c.category}]");
            val = Console.ReadLine();
            if (!string.IsNullOrEmpty(val)) c.category = val;
            Console.WriteLine("Price:");
            // Price has no default; an empty line stores an empty string.
            c.price = Console.ReadLine();
            var r = new BasicResponse();
            
            var check = this.hxSvc.Search(new SearchRequest(this.featcontainer,new { tag=c.tag }));
            if (check.Success)
            {
                Console.WriteLine("This feature tag is in use, update (Y/N/E)?");
                // Any answer other than Y or N saves nothing in this call.
                var answer = Console.ReadLine().ToUpper();
                if (answer == "Y")
                {
                    // Takes the id of the first match so the update overwrites that stored record.
                    c._id = check.Results[0]._id;
                    r = this.hxSvc.Update(new UpdateRequest(featcontainer, c));
                }
                else if (answer == "N")
                {
                    // The prompts run again, starting with a new tag.
                    New(c,null);
                }
            }
            else
            {
                r = this.hxSvc.Add(new InsertRequest(featcontainer, c));
            }
            if(r.Success)
                Console.WriteLine(message);
        }

    }
}
