/*
 * Runs one feature-management command. It builds a search from an optional filter and sends it
 * through the "Br"/"Features" search call, then acts on the matched records according to the
 * command: printing them, saving their HTML locally, restoring them, editing them, or pushing
 * local HTML back. Records move from the search results into .html or .json files named by tag
 * under BasePath, and back into update calls on featcontainer. After each successful edit or push,
 * a history copy is inserted into histcontainer. Features that carry an include list trigger one
 * further search per included tag.
 */
using System;
using System.IO;
using RalsaFen.Client.Common;
using Newtonsoft.Json;

namespace RalsaFen.Cli
{
    public partial class Features : BaseCmd, ICmd
    {
        /// <summary>
        /// The request is dynamic, so filter, command and newtag are read as runtime members, and a
        /// missing or null filter falls into the null case below.
        /// </summary>
        internal override void _run(dynamic request)
        {
            var search = GetSearchRequest();

            // The first filter element picks the mode, and "-category" and "-tag" take their value
            // from the second element. Any other first element is treated as a tag, with a leading
            // "-tag " removed, so a single element "-tag header" searches for tag "header".
            switch (request.filter?[0].ToString())
            {
                case null:
                case "all":
                    break;
                case "-pre":
                    search.pre = true;
                    break;
                case "-category":
                    search.document.category = request.filter[1].ToString();
                    break;
                case "-tag":
                    search.document.tag = request.filter[1].ToString();
                    break;
                default:
                    search.document.tag = request.filter[0].ToString().Replace("-tag ", "");
                    break;
            }

            // The search result is disposed when the command finishes. A null result goes to
            // Util.Oops, while an unsuccessful one is printed as formatted JSON and nothing else
            // runs.
            using (var searchResult = hxSvc.SearchCall("Br", "Features", search, true, true))
            {
                if (searchResult == null)
                {
                    Util.Oops();
                    return;
                }

                if (!searchResult.Success)
                {
                    Console.WriteLine(JsonHelper.FormatJson(searchResult));
                    return;
                }

                // With no command, the search still runs, but nothing is printed or written.
                switch (request.command?.ToString())
                {
                    case null:
                        return;

                    case "log":
                        Util.ChangeColor(Colours.Yellow);
                        // The header uses the same widths as the row format below, so the columns
                        // line up; for example, a tag is padded to 25 characters.
                        Console.WriteLine("{0,-25} {1, -10} {2,-32} {3,-8} {4,-30}", "Tag", "Version", "Resume", "Price", "Date");
                        Util.ChangeColor(Colours.White);
                        foreach (var result in searchResult.Results)
                        {
                            Console.WriteLine("{0,-25} {1, -10} {2,-32} {3,-8} {4,-30}", result.tag, result.version, result.resume, result.price, result.hCreationDate);
                        }
                        break;

                    case "show":
                        Util.ChangeColor(Colours.Yellow);
                        Console.WriteLine("{0,-25} {1, -10} {2,-32} {3,-8} {4,-8} {5,-30}", "Tag", "Version", "Resume", "Price", "Area", "Category");
                        Util.ChangeColor(Colours.White);
                        foreach (var result in searchResult.Results)
                        {
                            Console.WriteLine("{0,-25} {1, -10} {2,-32} {3,-8} {4,-8} {5,-30}", result.tag, result.version, result.resume, result.price, result.area, result.category);
                        }

                        break;

                    // A feature with includes is not cloned itself; each included tag is looked up
                    // and cloned under its own tag. A feature without includes is cloned under
                    // request.newtag, which may be null, but its HTML file is still named after
                    // result.tag.
                    case "clone":
                        foreach (var result in searchResult.Results)
                        {
                            if (result.include != null)
                            {
                                // One search request is reused for every include, and only its
                                // document tag changes between lookups.
                                using (var includeSearch = GetSearchRequest())
                                {
                                    foreach (var include in result.include)
                                    {
                                        includeSearch.document.tag = include.ToString();
                                        using (var includeResult = hxSvc.SearchCall("Br", "Features", includeSearch, true, true))
                                        {
                                            // A failed or empty include lookup is reported, and the
                                            // loop moves on to the remaining includes.
                                            if (includeResult?.Success == true)
                                            {
                                                // Only the first match for an included tag is used;
                                                // any further matches are ignored.
                                                Clone(includeResult.Results[0], includeResult.Results[0].tag.ToString());
                                                File.WriteAllText(FeaturePath(includeResult.Results[0].tag, ".html"), includeResult.Results[0].html.ToString());
                                                Console.WriteLine(Path.Combine(BasePath, $"{includeResult.Results[0].tag}.html saved to disk."));
                                            }
                                            else
                                                Console.WriteLine("Failed to clone {0}. Please try again.", include);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Clone(result, request.newtag?.ToString());
                                File.WriteAllText(FeaturePath(result.tag, ".html"), result.html.ToString());
                                Console.WriteLine(Path.Combine(BasePath, $"{result.tag}.html saved to disk."));
                            }
                        }
                        break;

                    // Each matched feature's HTML overwrites any existing file of the same tag
                    // under BasePath.
                    case "pull":
                        foreach (var result in searchResult.Results)
                        {
                            File.WriteAllText(FeaturePath(result.tag, ".html"), result.html.ToString());
                            Console.WriteLine(Path.Combine(BasePath, $"{result.tag}.html saved to disk."));
                        }
                        break;

                    // Finds the live record in featcontainer by tag and copies the first hit's _id
                    // onto the fetched result, so the update replaces the live record's content
                    // and version with those of the searched version. If that lookup fails, the
                    // feature is skipped without a message.
                    case "revert":
                        foreach (var result in searchResult.Results)
                        {
                            using (var current = hxSvc.Search(new SearchRequest(featcontainer, new { tag = result.tag }, false, 10000, null)))
                            {
                                if (current.Success)
                                {
                                    result._id = current.Results[0]._id;
                                    using var response = hxSvc.Update(new UpdateRequest(featcontainer, result));
                                    if (response.Success)
                                        Console.WriteLine(string.Format("{0} reverted to version {1}", result.tag, result.version));
                                    else
                                        Console.WriteLine(response);
                                }
                            }
                        }
                        break;

                    // Both commands write the record as JSON, hand it to OpenReadAndWaitToPush,
                    // and only push if that returns true. The new version is computed from the
                    // version read at search time, not from anything changed in the edited file.
                    case "open":
                    case "edit":
                        foreach (var result in searchResult.Results)
                        {
                            var jsonPath = FeaturePath(result.tag, ".json");
                            File.WriteAllText(jsonPath, JsonConvert.SerializeObject(result));
                            if (OpenReadAndWaitToPush(jsonPath))
                            {
                                dynamic file = JsonConvert.DeserializeObject(File.ReadAllText(jsonPath));
                                file.version = NextVersion(result.version);
                                using (var response = hxSvc.Update(new UpdateRequest(featcontainer, file)))
                                {
                                    if (response.Success)
                                    {
                                        Console.WriteLine(string.Format("Feature {0} successfully pushed.", result.tag));
                                        // The history copy is inserted only after a successful
                                        // update. It keeps the live record's id in originalid, and
                                        // its _id is cleared so that the insert creates a separate
                                        // record rather than pointing at the live one.
                                        file.originalid = result._id;
                                        file._id = null;
                                        hxSvc.Add(new InsertRequest(histcontainer, file));
                                    }
                                    else
                                        Console.WriteLine(JsonHelper.FormatJson(response));
                                }
                            }
                        }
                        break;

                    // Same flow as clone, but records go through New instead of Clone; included
                    // tags still use their own tag, and other features use request.newtag.
                    case "new":
                        foreach (var result in searchResult.Results)
                        {
                            if (result.include != null)
                            {
                                using var includeSearch = GetSearchRequest();
                                foreach (var include in result.include)
                                {
                                    includeSearch.document.tag = include.ToString();
                                    using (var includeResult = hxSvc.SearchCall("Br", "Features", includeSearch, true, true))
                                    {
                                        if (includeResult?.Success == true)
                                        {
                                            New(includeResult.Results[0], includeResult.Results[0].tag.ToString());
                                            File.WriteAllText(FeaturePath(includeResult.Results[0].tag, ".html"), includeResult.Results[0].html.ToString());
                                            Console.WriteLine(Path.Combine(BasePath, $"{includeResult.Results[0].tag}.html saved to disk."));
                                        }
                                        else
                                            Console.WriteLine("Failed to clone {0}. Please try again.", include);
                                    }
                                }
                            }
                            else
                            {
                                New(result, request.newtag?.ToString());
                                File.WriteAllText(FeaturePath(result.tag, ".html"), result.html.ToString());
                                Console.WriteLine(Path.Combine(BasePath, $"{result.tag}.html saved to disk."));
                            }
                        }
                        break;

                    // Features with no local HTML file are skipped silently. For the others, the
                    // version is bumped and the local HTML replaces the fetched HTML before the
                    // update is sent.
                    case "push":
                        foreach (var result in searchResult.Results)
                        {
                            var htmlPath = FeaturePath(result.tag, ".html");
                            if (File.Exists(htmlPath))
                            {
                                string html = File.ReadAllText(htmlPath);
                                result.version = NextVersion(result.version);
                                result.html = html;
                                using (var response = hxSvc.Update(new UpdateRequest(featcontainer, result)))
                                {
                                    if (response.Success)
                                    {
                                        Console.WriteLine(string.Format("Feature {0} successfully pushed.", result.tag));
                                        // The same result object is turned into the history copy,
                                        // so it carries the bumped version and the pushed HTML.
                                        result.originalid = result._id;
                                        result._id = null;
                                        hxSvc.Add(new InsertRequest(histcontainer, result));
                                    }
                                    else
                                        Console.WriteLine(JsonHelper.FormatJson(response));
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a tag to a file path under BasePath and throws if the resolved path would land
        /// outside that folder, for example with a tag such as "../x" or a rooted tag.
        /// </summary>
        private string FeaturePath(object tag, string extension)
        {
            var path = Path.Combine(BasePath, $"{tag}{extension}");
            // An empty BasePath is checked against the current directory.
            var root = Path.GetFullPath(string.IsNullOrEmpty(BasePath) ? "." : BasePath);
            // The trailing separator stops a sibling folder that shares the same prefix from
            // passing: with a root of "/data/feat/", the path "/data/features/x.html" fails the
            // check.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            // The comparison is ordinal and so case-sensitive, and it uses the fully resolved
            // path, which means ".." segments are applied before the check.
            if (!Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal))
                throw new InvalidOperationException($"Feature tag '{tag}' does not map to a file inside the base folder.");
            // Returns the combined path as built, not the full path used for the check.
            return path;
        }
    }
}
