/*
 * Base class for CLI commands. Each public entry point (Run, Get, Search) parses its JSON string
 * into a dynamic object and passes it to the matching abstract hook that a subclass implements. A
 * console spinner runs around the call unless spin is false. Helpers build request objects that
 * carry the API secret from configuration, and open a file in an external editor, blocking until
 * the editor closes. The factory is stored in a static property, so all instances share the value
 * set by the most recently constructed command.
 */
using System;
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Console = System.Console;

namespace RalsaFen.Cli
{

    public abstract class BaseCmd
    {
        internal IHo hxSvc;
        internal IConfiguration _config;
        internal static IFactory _fac { get; set; }

        /// <summary>
        /// Starts as an empty JSON object, which subclasses can fill through dynamic member access.
        /// </summary>
        internal dynamic nrequest = JsonConvert.DeserializeObject  ("{}");
        public BaseCmd(IHo hxsvc, IConfiguration config,IFactory fac)
        {
            hxSvc = hxsvc;
            _config = config;
            _fac = fac;
        }


        /// <summary>
        /// The working directory is resolved on every access, not cached once.
        /// </summary>
        internal static string BasePath =>
            Path.GetFullPath(Directory.GetCurrentDirectory());

        internal abstract void _run(object request);
        public void Run(string request,bool spin=true)
        {
            // The spinner is created even when spin is false so that the finally block can always
            // dispose it; Stop is called only when Start was.
            var spinner = new Spinner(200);
            if (spin)
            {
                spinner.Start();
            }
            try
            {
                _run(JsonConvert.DeserializeObject<dynamic>(request));
            }
            finally
            {
                if (spin)
                {
                    spinner.Stop();
                }
                spinner.Dispose();
            }
        }
        /// <summary>
        /// The version after a push: 0.1 more, added in decimal so that 1.1 becomes exactly 1.2.
        /// </summary>
        internal static double NextVersion(dynamic version)
        {
            return (double)((decimal)version + 0.1m);
        }

        internal abstract BasicResponse _get(object request);
        public BasicResponse Get(string request, bool spin = true)
        {
            // Same pattern as Run, but it returns the hook's result; the using block disposes the
            // spinner after the finally block has stopped it.
            using (var spinner = new Spinner(200))
            {
                try
                {
                    if (spin)
                    {
                        spinner.Start();
                    }
                    return _get(JsonConvert.DeserializeObject<dynamic>(request));
                }
                finally
                {
                    if (spin)
                    {
                        spinner.Stop();
                    }
                }
            }
        }

        internal abstract SearchResult _search(object request);
        public SearchResult Search(string request, bool spin = true)
        {
            using (var spinner = new Spinner(200))
            {
                try
                {
                    if (spin)
                    {
                        spinner.Start();
                    }
                    return _search(JsonConvert.DeserializeObject<dynamic>(request));
                }
                finally
                {
                    if (spin)
                    {
                        spinner.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Both request builders start from an empty JSON document and the "HoxDbApiSecret"
        /// setting; if that key is missing, secretkey is null.
        /// </summary>
        internal SearchRequest GetSearchRequest()
        {
            return new SearchRequest()
            {
                document = JsonConvert.DeserializeObject("{}"),
                secretkey = _config["HoxDbApiSecret"],
                pre = false
            };
        }
        internal BasicRequest GetBasicRequest()
        {
            return new BasicRequest()
            {
                document = JsonConvert.DeserializeObject("{}"),
                secretkey = _config["HoxDbApiSecret"]
            };
        }

        /// <summary>
        /// Returns true only after the editor process has exited, so a caller can act on the edited
        /// file. Any exception, such as an unset or unlaunchable TextEditor setting, returns false
        /// instead of propagating.
        /// </summary>
        internal bool OpenReadAndWaitToPush(string file)
        {
            try
            {
                var p = new ProcessStartInfo(_config["TextEditor"], file)
                {
                    UseShellExecute = true,
                    CreateNoWindow = true
                };
                using (var editor = Process.Start(p))
                {
                    Console.WriteLine("Please check the external editor [" + _config["TextEditor"] + "]");
                    editor.WaitForExit();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
