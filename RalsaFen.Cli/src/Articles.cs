/*
 * Runs article commands against a document service by turning the request's filter tokens into one
 * search, then acting on each matching article according to the command. The command can list
 * results, write articles to files, push file content back, edit, clone, revert or delete them.
 * Current articles live in `container` and snapshots in `histcontainer`. "log" and "revert" search
 * the snapshots, and each successful push or edit appends a new snapshot. Every file path goes
 * through `ArticlePath`, which rejects names that resolve outside `BasePath`.
 */
using System;
using RalsaFen.Client.Common;
using Newtonsoft.Json;
using System.IO;
using System.Globalization;
using Microsoft.Extensions.Configuration;
namespace RalsaFen.Cli
{
    // clone <article>
    // edit <article>
    // delete <article>
    // pull <article>
    // revert <article>
    // push <article>

    public class Articles : BaseCmd, ICmd
    {
        /// <summary>
        /// Collection holding the current article records that the update, add, delete and clone
        /// calls write to.
        /// </summary>
        string container = "hoxblog";
        /// <summary>
        /// Collection of article snapshots; it is searched by "log" and "revert" and appended to
        /// after a successful push or edit.
        /// </summary>
        string histcontainer = "hoxbloglog";

        public Articles(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        /// <summary>
        /// This command works only through `_run`; the get and search entry points throw.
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
           // The search document starts empty, so a request with no filter and no version matches
           // every article in the chosen collection.
           dynamic doc = JsonConvert.DeserializeObject("{}");
            doc.document = JsonConvert.DeserializeObject("{}");
            // "log" and "revert" read snapshots rather than current articles; every other command
            // searches the live collection.
            doc.container = request.command.ToString() == "log" || request.command.ToString() == "revert" ? histcontainer : container;
            // A null `filter` makes the whole expression null, which lands in `case null`.
            switch (request.filter?[0].ToString())
            {
                // No filter, like "all", matches every article.
                case null:
                case "all":
                    break;
                // The flag forms read the value from the next token, so "-category" needs a second
                // filter token.
                case "-category":
                    doc.document.category = request.filter[1].ToString();
                    break;
                case "-tag":
                    doc.document.tag = request.filter[1].ToString();
                    break;
                default:
                    // Any other first token is taken as a tag, with a leading "-tag " stripped, so
                    // "-tag foo" in one token, and "foo", select tag "foo".
                    doc.document.tag = request.filter[0].ToString().Replace("-tag ", "");
                    break;
            }
            // A version condition is added only when the second token is "-v" or "-version" and
            // the third token holds the number. For example, "foo -v 2.1" selects tag "foo" at
            // version 2.1.
            if (request.filter?.Count > 1)
            {
                switch (request.filter?[1]?.ToString())
                {
                    case "-v":
                    case "-version":
                        // Parsing with the invariant culture makes "2.1" read as 2.1 whatever the
                        // machine's locale.
                        doc.document.version = Convert.ToDouble(request.filter[2].ToString(), CultureInfo.InvariantCulture);
                        break;
                }
            }
            SearchResult res = hxSvc.SearchCall("Ho", "Search", doc);
            // A null result is reported through `Util.Oops`, while a failed result is printed as
            // formatted JSON.
            if (res != null)
            {
                if (res.Success)
                {
                    switch (request.command.ToString())
                    {
                        case "log":
                            Util.ChangeColor(Colours.Yellow);
                            Console.WriteLine("{0,-30} {1, -10} {2, -40}", "Tag", "Date", "Title");
                            Util.ChangeColor(Colours.White);
                            foreach (dynamic item in res.Results)
                            {
                                Console.WriteLine("{0,-30} {1, -10} {2, -40}", item.tag, item.hCreationDate, item.title);
                            }
                            break;
                        case "show":
                            Util.ChangeColor(Colours.Yellow);
                            Console.WriteLine("{0,-30} {1, -10} {2, -40}", "Tag", "Approved", "Title");
                            Util.ChangeColor(Colours.White);
                            foreach (dynamic item in res.Results)
                            {
                                Console.WriteLine("{0,-30} {1, -10} {2, -40}", item.tag, item.approved, item.title);
                            }
                            break;
                        case "clone":
                            foreach (dynamic item in res.Results)
                            {
                                // `CloneArticle` rewrites the item's tag in place, so the file
                                // written next is named after the new tag, not the original.
                                CloneArticle(item, request.newtag?.ToString());
                                string path = ArticlePath($"{item.tag}.html");
                                if (path == null)
                                {
                                    Console.WriteLine($"{item.tag} skipped: not a file name inside {BasePath}");
                                    continue;
                                }
                                File.WriteAllText(path, item.content.ToString());
                                Console.WriteLine(Path.Combine(BasePath,$"{item.tag}.html saved to disk."));
                            }
                            break;
                        case "revert":
                            foreach (dynamic item in res.Results)
                            {
                                // The snapshot is matched to the live article by tag. Copying the
                                // live `_id` onto it makes the update overwrite that article with
                                // the snapshot's content and version.
                                var r = hxSvc.Search(new SearchRequest(container, new { tag = item.tag }));
                                if (r.Success)
                                {
                                    item._id = r.Results[0]._id;
                                    var pushObj = hxSvc.Update(new UpdateRequest(container, item));
                                    if (pushObj.Success)
                                    {
                                        Console.WriteLine($"{item.tag} reverted to version {item.version}");
                                    }
                                    else
                                    {
                                        Console.WriteLine(pushObj);
                                    }
                                }
                            }
                            break;
                        case "pull":
                            foreach (dynamic item in res.Results)
                            {
                                // A pull overwrites any existing local file with the stored
                                // content.
                                string path = ArticlePath($"{item.tag}.html");
                                if (path == null)
                                {
                                    Console.WriteLine($"{item.tag} skipped: not a file name inside {BasePath}");
                                    continue;
                                }
                                File.WriteAllText(path, item.content.ToString());
                                Console.WriteLine(Path.Combine(BasePath,$"{item.tag}.html saved to disk."));
                            }
                            break;
                        case "push":
                            foreach (dynamic item in res.Results)
                            {
                                string path = ArticlePath($"{item.tag}.html");
                                // Articles with no local file, or a rejected path, are skipped
                                // without a message.
                                if (path != null && File.Exists(path))
                                {
                                    string content = File.ReadAllText(path);
                                    // Only `content` is replaced from the file; other fields and
                                    // the version stay as stored.
                                    item.content = content;
                                    var pushObj = hxSvc.Update(new UpdateRequest(container, item));
                                    if (pushObj.Success)
                                    {
                                        Console.WriteLine($"Article {item.tag} successfully pushed.");
                                        // After the live update succeeds, the same item is stored
                                        // as a new snapshot. `originalid` keeps the live id, and
                                        // `_id` is cleared so the insert creates a separate
                                        // record.
                                        item.originalid = item._id;
                                        item._id = null;
                                        hxSvc.Add(new InsertRequest(histcontainer, item));
                                    }
                                    else
                                    {
                                        Console.WriteLine(JsonHelper.FormatJson(pushObj));
                                    }
                                }
                            }
                            break;
                        case "edit":
                        case "open":
                            foreach (dynamic item in res.Results)
                            {
                                // Editing works on the whole record as JSON, not just the HTML
                                // content, so any field can be changed in the file.
                                string path = ArticlePath($"{item.tag}.json");
                                if (path == null)
                                {
                                    Console.WriteLine($"{item.tag} skipped: not a file name inside {BasePath}");
                                    continue;
                                }
                                File.WriteAllText(path, JsonConvert.SerializeObject(item));
                                // Nothing is pushed unless `OpenReadAndWaitToPush` returns true;
                                // the edited file then replaces the record.
                                if(OpenReadAndWaitToPush(path))
                                {
                                    dynamic newContent = JsonConvert.DeserializeObject(File.ReadAllText(path));
                                    // The version is derived from the version fetched before
                                    // editing, so a version typed into the file is overwritten.
                                    newContent.version = NextVersion(item.version);
                                    var pushObj = hxSvc.Update(new UpdateRequest(container,newContent));
                                    if (pushObj.Success)
                                    {
                                        Console.WriteLine($"Article {item.tag} successfully pushed.");
                                        // The snapshot links to the id fetched before editing, not
                                        // to any id present in the edited file.
                                        newContent.originalid = item._id;
                                        newContent._id = null;
                                        hxSvc.Add(new InsertRequest(histcontainer, newContent));
                                    }
                                    else
                                    {
                                        Console.WriteLine(JsonHelper.FormatJson(pushObj));
                                    }
                                }
                            }
                            break;
                        case "delete":
                            foreach (dynamic item in res.Results)
                            {
                                // Each match is deleted by its `_id`, so a broad filter such as
                                // "all" deletes every matching article one by one.
                                var deleteObj = hxSvc.Delete(new SearchRequest(container, new { _id = item._id }));
                                if (deleteObj.Success)
                                {
                                    Console.WriteLine($"{item._id} has been deleted. ");
                                }
                                else
                                {
                                    Console.WriteLine(deleteObj.Error);
                                }
                            }
                            break;
                        default:
                            Console.WriteLine(JsonHelper.FormatJson(res));
                            break;
                    }
                }
                else
                {
                    Console.WriteLine(JsonHelper.FormatJson(res));
                }
            }
            else
            {
                Util.Oops();
            }
        }

        /// <summary>
        /// Returns the combined path, or null when it resolves outside `BasePath`. For example,
        /// with `BasePath` "/data", "../x.html" resolves to "/x.html", which does not start with
        /// "/data/", so the result is null.
        /// </summary>
        private string ArticlePath(string fileName)
        {
            string path = Path.Combine(BasePath, fileName);
            // An empty `BasePath` is treated as the current directory.
            string baseFull = Path.GetFullPath(String.IsNullOrEmpty(BasePath) ? "." : BasePath);
            // The trailing separator stops a sibling such as "/database" from passing as a child
            // of "/data".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.Ordinal) ? path : null;
        }

        /// <summary>
        /// Copies a fetched article under a new lowercase tag. Title, search tags and summary are
        /// prompted for, and an empty answer keeps the current value.
        /// </summary>
        void CloneArticle(dynamic c, string newtag)
        {
            if (String.IsNullOrEmpty(newtag))
            {
                Console.WriteLine("New tag:");
                newtag = Console.ReadLine();
            }
            newtag = newtag.ToLower();
            // The message is built before the tag changes so it shows both the old and the new
            // tag.
            var msg = $"{c.tag} saved as {newtag}";
            c.tag = newtag;
            // Clearing `_id` makes the record count as new unless the search below finds an
            // article that already has the new tag.
            c._id = null;
            Console.WriteLine($"Title:[{c.title}]");
            string newInput = Console.ReadLine();
            if (!String.IsNullOrEmpty(newInput))
            {
                c.title = newInput;
            }
            Console.WriteLine($"Search tags:[{c.searchtags}]");
            newInput = Console.ReadLine();
            if (!String.IsNullOrEmpty(newInput))
            {
                c.searchtags = newInput;
            }
            Console.WriteLine($"Short Summary:[{c.resume}]");
            newInput = Console.ReadLine();
            if (!String.IsNullOrEmpty(newInput))
            {
                c.resume = newInput;
            }
            // If the new tag already exists, that article is overwritten with the copied fields;
            // otherwise a new article is inserted. Failure is not reported.
            var res = hxSvc.Search(new SearchRequest(container, new { tag = c.tag }));
            BasicResponse response;
            if (res.Success)
            {
                c._id = res.Results[0]._id;
                response = hxSvc.Update(new UpdateRequest(container, c));
            }
            else
            {
                response = hxSvc.Add(new InsertRequest(container, c));
            }
            if (response.Success)
            {
                Console.WriteLine(msg);
            }
        }
    }
}
