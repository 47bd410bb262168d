/*
 * Runs one CLI command against a remote search service. It builds a query from the request's
 * filter and fetches the matching records, then acts on each result according to the command name:
 * printing it, writing local files, updating, deploying or deleting it. The commands "log" and
 * "revert" read the history container, and every other command reads the live container. Push and
 * edit update the live record and then insert a copy into the history container. Every local file
 * path comes from TagPath, which throws for tags that resolve outside BasePath.
 */
using System;
using System.IO;
using System.Globalization;
using Newtonsoft.Json;
using RalsaFen.Client.Common;

namespace RalsaFen.Cli
{
    public partial class Shis : BaseCmd, ICmd
    {
        internal override void _run (dynamic request)
        {
            SearchResult result;
            // The document starts as an empty dynamic JSON object so that later steps can add tag,
            // category or version fields to it by assignment.
            SearchRequest query = new SearchRequest
            {
                document = JsonConvert.DeserializeObject("{}"),
                container = request.command.ToString() == "log" || request.command.ToString() == "revert" ? histcontainer : container
            };

            // PRE PROCESS
            // EXTRACT TAG OR CATEGORY FROM FILTER
            switch (request.filter?[0].ToString()) {
                // "all", or no filter, adds none, so the search matches every document.
                case null:
                case "all":
                    break;

                // The category value must sit at filter[1], so the version check further down
                // never sees "-v" in that position for this form.
                case "-category":
                    query.document.category = request.filter[1].ToString();
                    break;

                case "-tag":
                    query.document.tag = request.filter[1].ToString();
                    break;

                default:
                    // A bare first token is taken as the tag. A single token such as "-tag foo"
                    // has its literal "-tag " prefix stripped, leaving "foo".
                    query.document.tag = request.filter[0].ToString().Replace("-tag ","");
                    break;
            }

            // The version option is only read at position 1. For example, the filter
            // ["mytag","-v","1.2"] searches for tag "mytag" at version 1.2, but
            // ["-tag","mytag","-v","1.2"] leaves the version unset.
            if (request.filter?.Count > 1)
            {
                switch (request.filter?[1]?.ToString()) {
                    case "-v":
                    case "-version":
                        // The invariant culture makes "1.2" parse as one point two whatever the
                        // machine's locale is. The value must be present at filter[2].
                        query.document.version = Convert.ToDouble(request.filter[2].ToString(), CultureInfo.InvariantCulture);
                        break;
                }
            }

            // DEFAULT SEARCH CALL
            result = hxSvc.SearchCall("Ho", "Search", query, true, true);

            // A null result and a failed result both end the command before any per-record work.
            // Only the failed case prints the service's response.
            if (result == null)
            {
                Util.Oops();
                return;
            }

            if (!result.Success)
            {
                Console.WriteLine(JsonHelper.FormatJson(result));
                return;
            }

            // Any command name not listed below falls through to the default case, which prints
            // the raw search result.
            switch(request.command.ToString()) {

                // SHOW LOG
                case "log":
                    Util.ChangeColor(Colours.Yellow);
                    Console.WriteLine("{0,-30} {1, -10} {2,-30} {3,-8} {4,-30}","Tag", "Version", "Date", "Resume", "Category");
                    Util.ChangeColor(Colours.White);
                    // Only log output shows hCreationDate, because these rows come from the
                    // history container.
                    foreach(var shi in result.Results)
                        Console.WriteLine("{0,-30} {1, -10} {2,-30} {3,-8} {4,-30}", shi.tag, shi.version, shi.hCreationDate, shi.resume, shi.category);
                    break;

                case "show":
                    Util.ChangeColor(Colours.Yellow);
                    Console.WriteLine("{0,-30} {1, -10} {2,-30} {3,-8} {4,-30}","Tag", "Version", "Resume", "Approved", "Category");
                    Util.ChangeColor(Colours.White);
                    foreach(var shi in result.Results)
                        Console.WriteLine("{0,-30} {1, -10} {2,-30} {3,-8} {4,-30}", shi.tag, shi.version, shi.resume, shi.approved, shi.category);
                    break;

                case "clone":
                    // CLONE APP TO CURRENT DIRECTORY
                    foreach(var shi in result.Results)
                    {
                        Clone(shi, request.newtag?.ToString());
                        File.WriteAllText(TagPath(shi.tag, ".html"), shi.html.ToString());
                        Console.WriteLine(Path.Combine(BasePath, $"{shi.tag}.html saved to disk."));
                    }
                    break;

                case "revert":
                    // REVERT APP TO SELECTED VERSION
                    foreach(var shi in result.Results)
                    {
                        // A revert looks up the live record with the same tag and copies its _id
                        // onto the historical record. Updating the live container with it then
                        // replaces the live contents with that older version. If the lookup fails,
                        // the record is skipped silently.
                        var found = hxSvc.Search(new SearchRequest(container, new {
                            tag = shi.tag
                        }, false, 10000, null));
                        if(found.Success)
                        {
                            // When several live records share the tag, only the first one found is
                            // overwritten.
                            shi._id = found.Results[0]._id;
                            var resultUpdate = hxSvc.Update(new UpdateRequest(container, shi));
                            if(resultUpdate.Success)
                            {
                                UpdateShiCache(shi.tag.ToString());
                                Console.WriteLine($"{shi.tag} reverted to version {shi.version}");
                            }
                            else
                            {
                                Console.WriteLine(resultUpdate);
                            }
                        }
                    }
                    break;

                case "pull":
                    // PULL APP FILES TO CURRENT DIRECTORY
                    foreach (var shi in result.Results)
                    {
                        File.WriteAllText(TagPath(shi.tag, ".html"), shi.html.ToString());
                        Console.WriteLine(Path.Combine(BasePath, $"{shi.tag}.html saved to disk."));
                        // If js or css is null, a file is still written, and it is empty.
                        File.WriteAllText(TagPath(shi.tag, ".js"), shi.js?.ToString());
                        Console.WriteLine(Path.Combine(BasePath, $"{shi.tag}.js saved to disk."));
                        File.WriteAllText(TagPath(shi.tag, ".css"), shi.css?.ToString());
                        Console.WriteLine(Path.Combine(BasePath, $"{shi.tag}.css saved to disk."));
                    }
                    break;

                case "push":
                    // FIND APP FILE IN CURRENT DIRECTORY
                    foreach (var shi in result.Results)
                    {
                        var path = TagPath(shi.tag, ".html");
                        // A tag with no local html file is skipped without a message.
                        if(File.Exists(path)) 
                        {
                            // PUSH NEW VERSION
                            var html = File.ReadAllText(path);
                            var jsPath = TagPath(shi.tag, ".js");
                            var cssPath = TagPath(shi.tag, ".css");
                            // A missing js or css file is read as an empty string, which replaces
                            // the stored value on update.
                            var js=  !File.Exists(jsPath)? "" : File.ReadAllText(jsPath);
                            var css= !File.Exists(cssPath)? "" : File.ReadAllText(cssPath);
                            
                            // Each push raises the version by 0.1, so 1.0 becomes 1.1.
                            shi.version = NextVersion(shi.version);
                            shi.html = html;
                            shi.js =js;
                            shi.css = css;

                            // The update runs first while _id still holds the live record's id,
                            // because that id is what the update matches on.
                            var resultUpdate = hxSvc.Update(new UpdateRequest(container, shi));
                            if(resultUpdate.Success)
                            {
                                Console.WriteLine($"App {shi.tag} successfully pushed.");
                                // After a successful update, the same object becomes the history
                                // entry. originalid links back to the live record, and _id is
                                // cleared so the history copy does not carry the live id. Without
                                // these steps the history insert would carry the live _id and no
                                // originalid link.
                                shi.originalid=shi._id; 
                                shi._id=null;
                                hxSvc.Add(new InsertRequest(histcontainer, shi));
                                UpdateShiCache(shi.tag.ToString());
                            }
                            else
                            {
                                Console.WriteLine(JsonHelper.FormatJson(resultUpdate));
                            }

                        }
                    }

                    break;

                case "edit":
                case "open":
                    // EDIT APP FEATURE IN CURRENT DIRECTORY
                    foreach(var shi in result.Results)
                    {
                        var jsonPath = TagPath(shi.tag, ".json");
                        // The whole record is written out as JSON for the user to edit. The file
                        // is only read back if OpenReadAndWaitToPush returns true.
                        File.WriteAllText(jsonPath, JsonConvert.SerializeObject(shi));

                        if(OpenReadAndWaitToPush(jsonPath)) 
                        {
                            dynamic feature = JsonConvert.DeserializeObject(File.ReadAllText(jsonPath));
                            // The version is derived from the record as fetched, so any version
                            // the user typed into the file is overwritten.
                            feature.version = NextVersion(shi.version);
                            var resultUpdate = hxSvc.Update(new UpdateRequest(container, feature));
                            if(resultUpdate.Success)
                            {
                                Console.WriteLine($"App {shi.tag} successfully pushed.");
                                
                                // originalid comes from the fetched record's _id, not from the
                                // possibly edited file.
                                feature.originalid=shi._id; 
                                feature._id=null; 
                                hxSvc.Add(new InsertRequest(histcontainer, feature));
                                UpdateShiCache(shi.tag.ToString());
                            }
                            else
                            {
                                Console.WriteLine(JsonHelper.FormatJson(resultUpdate));
                            }
                        }
                    }
                    break;
                    
                case "publish":
                case "deploy":
                    // APP FEATURE CHANGE MARKETPLACE STATE
                    foreach (var shi in result.Results)
                    {
                        Deploy(shi, request.newtag?.ToString());
                        // The dynamic version is converted to a double before the record is sent
                        // to the deploy call.
                        shi.version = (Double)shi.version;
                        var resultDeploy=hxSvc.BasicCall("Br", "DeployFeature", new UpdateRequest(container, shi), true, true);
                        if(resultDeploy.Success)
                        {
                            Console.WriteLine($"App {shi.tag} version {shi.version} successfully deployed. Please wait for our email confirming it's availability on RalsaFen marketplace.");
                        }
                        else
                        {
                            Console.WriteLine(JsonHelper.FormatJson(resultDeploy));
                        }
                    }

                    break;

                case "delete":
                    // REMOVE SELECTED VERSION
                    foreach(var shi in result.Results)
                    {
                        // Each record is deleted by its own _id from the live container.
                        var resultDelete= hxSvc.Delete(new SearchRequest(container, new 
                        {
                            _id         = shi._id
                        }, false, 10000, null));
                    if(resultDelete.Success)
                        Console.WriteLine($"{shi._id} has been deleted. ");
                    else
                        Console.WriteLine(resultDelete.Error);
                    }
                    break;

                default:
                    // DEFAULT PRINT CALL
                    Console.WriteLine(JsonHelper.FormatJson(result));
                    break;
            }
        }

        /// <summary>
        /// The returned path is BasePath joined with "{tag}{extension}", or just the file name when
        /// BasePath is empty. For example, BasePath "apps" and tag "x" with ".html" give
        /// "apps/x.html". A tag such as "../y" resolves outside the base directory and throws
        /// instead.
        /// </summary>
        private string TagPath(object tag, string extension)
        {
            var fileName = $"{tag}{extension}";
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(BasePath) ? "." : BasePath);
            // The trailing separator stops a sibling directory from passing the prefix check. For
            // example, "/data/apps2/x" must not count as inside "/data/apps".
            var root = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(baseFull, fileName));
            // The comparison is ordinal, so it is case-sensitive, and it is done on fully resolved
            // paths so that ".." segments are already collapsed.
            if (!full.StartsWith(root, StringComparison.Ordinal))
                throw new InvalidOperationException($"Tag '{tag}' does not resolve to a file inside {baseFull}.");
            return Path.Combine(BasePath, fileName);
        }
    }
}
