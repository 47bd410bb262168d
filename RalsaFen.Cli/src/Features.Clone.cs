/*
 * Copies a dynamic record under a new, lowercased tag, prompting on the console for the tag when
 * none is given and then for title, container, search tags and short summary. A blank answer to
 * any of the last four keeps the current value. The service is then searched for the new tag: a
 * match is updated in place, otherwise the copy is inserted.
 */
using System;
using RalsaFen.Client.Common;

namespace RalsaFen.Cli
{ 
    public partial class Features : BaseCmd, ICmd
    {
        
        void Clone(dynamic c, string newtag)
        {
            Console.WriteLine(string.Format("Cloning [{0}:{1}]:", c.tag, c.version));

            if (string.IsNullOrEmpty(newtag))
            {
                Console.WriteLine("New tag:");
                newtag = Console.ReadLine();
            }
            newtag = newtag.ToLower();
            // Built before c.tag is overwritten, so it names both the source tag and the new one.
            string message = string.Format("{0} saved as {1}", c.tag, newtag);

            c.tag = newtag;
            // Clears the source's id so the copy is never saved over the original; it is set again
            // only when a record with the new tag exists.
            c._id = null;

            Console.WriteLine(string.Format("Title:[{0}]", c.title));
            string input = Console.ReadLine();


            // An empty line keeps the current title; the same rule applies to each later prompt.
            if (!string.IsNullOrEmpty(input))
            {
                c.title = input;
            }

            

            Console.WriteLine(string.Format("Container:[{0}]", c.container));
            input = Console.ReadLine();
            if (!string.IsNullOrEmpty(input))
            {
                c.container = input;
            }
            
            Console.WriteLine(string.Format("Search tags:[{0}]", c.searchtags));
            input = Console.ReadLine();
            if (!string.IsNullOrEmpty(input))
            {
                c.searchtags = input;
            }


            Console.WriteLine(string.Format("Short Summary:[{0}]", c.resume));
            input = Console.ReadLine();
            if (!string.IsNullOrEmpty(input))
            {
                c.resume = input;
            }

            var res = hxSvc.Search(
                new SearchRequest(container, new { c.tag }, false, 10000, null));

            BasicResponse r = null;

            if (res.Success)
            {
                // Taking the first match's id makes Update overwrite the record that already holds
                // the new tag.
                c._id = res.Results[0]._id;
                r = this.hxSvc.Update(new UpdateRequest(container, c));
            }
            else
                r = this.hxSvc.Add(new InsertRequest(container, c));

            // The message is shown only on success; a failed save prints nothing.
            if (r.Success)
                Console.WriteLine(message);


        }
    }
}
