/*
 * Refreshes a remote page cache for a tag, and clones a dynamic record under a new tag through
 * console prompts. UpdateShiCache calls a URL built from the WebAppUrl and HoxAlias settings plus
 * the tag, and prints a message instead of throwing on failure. Clone edits the record in place,
 * then saves it through hxSvc, updating when the new tag already exists and inserting otherwise.
 */
using RalsaFen.Client.Common;
using System;
using System.Net;

namespace RalsaFen.Cli
{
    public partial class Shis : BaseCmd, ICmd
    {
        internal void UpdateShiCache(string tag)
        {
            try
            {
                var webReq = WebRequest.Create($"{_config["WebAppUrl"]}/Pages/update/{_config["HoxAlias"]}/{tag}");
                // Only the request matters, so the response is disposed unread to release the
                // connection.
                webReq.GetResponse().Dispose();
            }
            catch
            {
                Console.WriteLine("Wans't possible to update cache files.");
            }
        }

        private void Clone(dynamic c, string newtag)
        {

            Console.WriteLine(string.Format("Cloning [{0}:{1}]:", c.tag, c.version));
            if (string.IsNullOrEmpty(newtag))
            {
                Console.WriteLine("New tag:");
                newtag = Console.ReadLine();
            }
            newtag = newtag.ToLower();
            // Built before c.tag is overwritten so it names the source tag, e.g. "home saved as
            // home2".
            var msg = string.Format("{0} saved as {1}", c.tag, newtag);
            c.tag = newtag;
            // Clearing _id keeps the source record's id out of the save; it is set again only if
            // the new tag already exists.
            c._id = null;
            Console.WriteLine(string.Format("Title:[{0}]", c.title));
            var input = Console.ReadLine();
            // Empty input keeps the current value, as with each prompt below.
            if (!string.IsNullOrEmpty(input))
                c.title = input;
            Console.WriteLine(string.Format("Container:[{0}]", c.container));
            input = Console.ReadLine();
            if (!string.IsNullOrEmpty(input))
                c.container = input;
            Console.WriteLine(string.Format("Search tags:[{0}]", c.searchtags));
            input = Console.ReadLine();
            if (!string.IsNullOrEmpty(input))
                c.searchtags = input;
            Console.WriteLine(string.Format("Short Summary:[{0}]", c.resume));
            input = Console.ReadLine();
            if (!string.IsNullOrEmpty(input))
                c.resume = input;
            var res = hxSvc.Search(new SearchRequest(container, new { tag = c.tag }, false, 10000));
            BasicResponse response;
            if (res.Success)
            {
                // Taking the found record's _id makes the update target the record already stored
                // under this tag.
                c._id = res.Results[0]._id;
                response = hxSvc.Update(new UpdateRequest(container, c));
            }
            else
                response = hxSvc.Add(new InsertRequest(container, c));

            // A failed save prints nothing.
            if (response.Success)
            {
                Console.WriteLine(msg);
            }
        }
    }
}
