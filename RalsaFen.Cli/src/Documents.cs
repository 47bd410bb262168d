/*
 * Runs one document command from the command line against a document service. It searches either
 * the main container or the history container, depending on the command. It then acts on each
 * result. It can list, clone, pull to disk, push from disk, edit, revert or delete. Push and edit
 * first update the main record. When that update succeeds, they insert a copy into the history
 * container, and log and revert later read that history. Local files are named after the document
 * tag. They are resolved by DocumentPath, so a tag cannot point outside the base folder.
 */
using System;
using System.IO;
using System.Globalization;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using RalsaFen.Client;
using RalsaFen.Client.Common;

namespace RalsaFen.Cli
{
    public class Documents : BaseCmd, ICmd
    {
        /// <summary>
        /// Container holding the current copy of each document. Clone, revert, push, edit and
        /// delete write here.
        /// </summary>
        private string container = "hoxdoc";
        /// <summary>
        /// History container. Push and edit add a record here after each successful update, and it
        /// is the one searched for log and revert.
        /// </summary>
        private string histcontainer = "hoxdoclog";
        public Documents(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        /// <summary>
        /// This command only runs through _run, so a direct get is refused.
        /// </summary>
        internal override BasicResponse _get(dynamic request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Searching is done inside _run, so a direct search is refused.
        /// </summary>
        internal override SearchResult _search(dynamic request)
        {
            throw new NotSupportedException();
        }

        internal override void _run(dynamic request)
        {
            // Deserializing "{}" gives an empty dynamic JSON object, so criteria can be added
            // below just by assigning properties.
            var spec = new SearchRequest { document = JsonConvert.DeserializeObject("{}") };
            // Log lists history entries and revert reads them back, so both search the history
            // container. Every other command searches current documents.
            spec.container = request.command.ToString() == "log" || request.command.ToString() == "revert" ? histcontainer : container;
            // The first filter token picks the search criterion. "all" or no filter adds none,
            // "-category" and "-tag" take the following token as the category or tag, and anything
            // else is taken as a tag with a leading "-tag " removed.
            switch (request.filter?[0].ToString())
            {
                case null:
                case "all": break;
                case "-category":
                    {
                        spec.document.category = request.filter[1].ToString();
                    }
                    break;
                case "-tag":
                    spec.document.tag = request.filter[1].ToString();
                    break;
                default:
                    {
                        spec.document.tag = request.filter[0].ToString().Replace("-tag ", "");
                    }
                    break;
            }
            // A version filter is only read from the second token. For example, filter ["intro",
            // "-v", "2.3"] sets tag "intro" through the default case and version 2.3 here. After
            // "-category" or "-tag", the second token is the value itself, so no version is read.
            if (request.filter?.Count > 1)
            {
                switch (request.filter?[1]?.ToString())
                {
                    case "-v":
                    case "-version":
                        // The version is always written with a dot, whatever the culture.
                        spec.document.version = Convert.ToDouble(request.filter[2].ToString(), CultureInfo.InvariantCulture);
                        break;
                }
            }
            // The using block disposes the response once every branch has finished with the
            // results.
            using (var resp = hxSvc.SearchCall("Ho", "Search", spec, true, true))
            {
                if (resp == null)
                    Util.Oops();
                else
                {
                    if (resp.Success)
                    {
                        // A successful search runs the command once for each matching document.
                        // The search can match several documents, so a broad filter acts on all of
                        // them.
                        switch (request.command.ToString())
                        {
                            case "log":
                                {
                                    Util.ChangeColor(Colours.Yellow);

                                    Console.WriteLine("{0,-30} {1, -10} {2, -40}", "Tag", "Date", "Title");
                                    Util.ChangeColor(Colours.White);
                                    foreach (dynamic doc in resp.Results)
                                    {
                                        Console.WriteLine("{0,-30} {1, -10} {2, -40}", doc.tag, doc.hCreationDate, doc.title);
                                    }
                                }
                                break;
                            case "show":
                                {
                                    Util.ChangeColor(Colours.Yellow);
                                    Console.WriteLine("{0,-30} {1, -10} {2, -40}", "Tag", "Approved", "Title");
                                    Util.ChangeColor(Colours.White);
                                    foreach (dynamic doc in resp.Results)
                                    {
                                        Console.WriteLine("{0,-30} {1, -10} {2, -40}", doc.tag, doc.approved, doc.title);
                                    }
                                }
                                break;
                            case "clone":
                                {
                                    // CloneArticle changes doc.tag to the new tag, so the HTML
                                    // file written next is named after the clone, not the source.
                                    foreach (dynamic doc in resp.Results)
                                    {
                                        CloneArticle(doc, request.newtag?.ToString());
                                        File.WriteAllText(DocumentPath(doc.tag, "html"),
                                            doc.content.ToString());
                                        Console.WriteLine(Path.Combine(BasePath, string.Format("{0}.html saved to disk.", doc.tag)));
                                    }
                                }
                                break;
                            case "revert":
                                {
                                    foreach (dynamic hist in resp.Results)
                                    {
                                        // Each history entry is matched to the current document
                                        // with the same tag. That document's _id is put on the
                                        // history record, so the update overwrites the current
                                        // document with the old content.
                                        SearchResult found = hxSvc.Search(new SearchRequest(container, new { tag = hist.tag }));
                                        if (found.Success)
                                        {
                                            // The _id of the first match is used.
                                            hist._id = found.Results[0]._id;
                                            UpdateRequest update = new UpdateRequest(container, hist);
                                            BasicResponse upd = hxSvc.Update(update);
                                            if (upd.Success)
                                                Console.WriteLine(string.Format("{0} reverted to version {1}", hist.tag, hist.version));
                                            else
                                                Console.WriteLine(upd);
                                        }
                                    }
                                }
                                break;
                            case "pull":
                                {
                                    foreach (dynamic c in resp.Results)
                                    {
                                        File.WriteAllText(DocumentPath(c.tag, "html"),
                                            c.content.ToString());
                                        Console.WriteLine(Path.Combine(BasePath, string.Format("{0}.html saved to disk.", c.tag)));
                                    }
                                }
                                break;
                            case "push":
                                {
                                    foreach (dynamic c in resp.Results)
                                    {
                                        // Documents with no local HTML file under their tag are
                                        // skipped quietly.
                                        string htmlPath = DocumentPath(c.tag, "html");
                                        if (File.Exists(htmlPath))
                                        {
                                            string content = File.ReadAllText(htmlPath);
                                            // Each push adds 0.1 to the version. For example, 2.3
                                            // becomes 2.4.
                                            c.version = NextVersion(c.version);
                                            c.content = content;
                                            UpdateRequest update = new UpdateRequest(container, c);
                                            BasicResponse ups = hxSvc.Update(update);
                                            if (ups.Success)
                                            {
                                                Console.WriteLine(string.Format("Document {0} successfully pushed.", c.tag));
                                                //create log
                                                c.originalid = c._id;
                                                c._id = null;
                                                hxSvc.Add(new InsertRequest(histcontainer, c));
                                            }
                                            else Console.WriteLine(JsonHelper.FormatJson(ups));
                                        }
                                    }
                                }
                                break;
                            case "edit":
                            case "open":
                                {
                                    foreach (dynamic c in resp.Results)
                                    {
                                        // The whole record, not just its content, is written as
                                        // JSON, so any field can be changed in the editor.
                                        string jsonPath = DocumentPath(c.tag, "json");
                                        File.WriteAllText(jsonPath,
                                            JsonConvert.SerializeObject(c));
                                        // The service is only updated when OpenReadAndWaitToPush
                                        // returns true. Otherwise the edited file stays on disk
                                        // and nothing is sent.
                                        if (OpenReadAndWaitToPush(jsonPath))
                                        {
                                            dynamic doc = JsonConvert.DeserializeObject(
                                                File.ReadAllText(jsonPath));
                                            // The new version is worked out from the version in
                                            // the search result. Any version typed into the file
                                            // is replaced.
                                            doc.version = NextVersion(c.version);
                                            UpdateRequest update = new UpdateRequest(container, doc);
                                            BasicResponse ups = hxSvc.Update(update);
                                            if (ups.Success)
                                            {
                                                Console.WriteLine(string.Format("Document {0} successfully pushed.", c.tag));
                                                //create log
                                                doc.originalid = c._id;
                                                doc._id = null;
                                                hxSvc.Add(new InsertRequest(histcontainer, doc));
                                            }
                                            else Console.WriteLine(JsonHelper.FormatJson(ups));
                                        }
                                    }
                                }
                                break;
                            case "delete":
                                {
                                    foreach (dynamic c in resp.Results)
                                    {
                                        // Deletion targets each result by its _id, not by the
                                        // filter.
                                        BasicResponse del = hxSvc.Delete(
                                            new SearchRequest(container, new { _id = c._id }));
                                        if (del.Success)
                                        {
                                            Console.WriteLine(string.Format("{0} has been deleted. ", c._id));
                                        }
                                        else
                                        {
                                            Console.WriteLine(del.Error);
                                        }
                                    }
                                }
                                break;
                            default:
                                // Commands with no branch of their own, such as an empty or
                                // unknown command, print the full search response.
                                Console.WriteLine(JsonHelper.FormatJson(resp));
                                break;
                        }
                    }
                    else
                    {
                        // A failed search prints the service response and stops before any command
                        // is run.
                        Console.WriteLine(JsonHelper.FormatJson(resp));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the full path of a document file as tag plus extension under BasePath, or under
        /// the working directory when BasePath is empty.
        /// </summary>
        private string DocumentPath(object tag, string extension)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(BasePath) ? "." : BasePath);
            // GetFullPath resolves ".." segments, so the check below sees where the file really
            // lands. For example, root /data/docs and tag "../etc/a" give /data/etc/a.html.
            string path = Path.GetFullPath(Path.Combine(root, string.Format("{0}.{1}", tag, extension)));
            // The trailing separator keeps a sibling folder from passing. For example,
            // /data/docs2/x.html does not start with "/data/docs/".
            string prefix = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // A tag whose path leaves the base folder throws. This stops the current command
            // partway through the results.
            if (!path.StartsWith(prefix, StringComparison.Ordinal))
                throw new InvalidOperationException(string.Format("Document tag {0} does not map to a file inside the base folder.", tag));
            return path;
        }

        /// <summary>
        /// Turns a fetched document into a new document in the main container. It takes a new tag
        /// and optional edits from the console, then inserts the result. The caller then writes the
        /// HTML under the new tag.
        /// </summary>
        private void CloneArticle(dynamic c, string newtag)
        {
            // When no new tag came with the request, it is read from the console.
            if (string.IsNullOrEmpty(newtag))
            {
                Console.WriteLine("New tag:");
                newtag = Console.ReadLine();
            }
            newtag = newtag.ToLower();
            // The message is built before c.tag is overwritten, so it names both the source tag
            // and the new tag.
            string message = string.Format("{0} saved as {1}", c.tag, newtag);
            c.tag = newtag;
            // Clearing _id makes Add create a new document instead of replacing the source.
            c._id = null;
            // Each prompt shows the current value in brackets. Pressing Enter on an empty line
            // keeps it, and any other input replaces it.
            Console.WriteLine(string.Format("Title:[{0}]", c.title));
            string newEntry = Console.ReadLine();
            if (!string.IsNullOrEmpty(newEntry))
                c.title = newEntry;
            Console.WriteLine(string.Format("Search tags:[{0}]", c.searchtags));
            newEntry = Console.ReadLine();
            if (!string.IsNullOrEmpty(newEntry))
                c.searchtags = newEntry;
            Console.WriteLine(string.Format("Short Summary:[{0}]", c.resume));
            newEntry = Console.ReadLine();
            if (!string.IsNullOrEmpty(newEntry))
                c.resume = newEntry;

            // The confirmation is only printed when the insert succeeds. A failed insert prints
            // nothing here, but the caller still writes the HTML file.
            if (hxSvc.Add(new InsertRequest(container, c)).Success)
                Console.WriteLine(message);
        }
    }
}
