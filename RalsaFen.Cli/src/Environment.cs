/*
 * Environment switches the Ho storage service at run time from a name given on the request, by
 * building a new Ho over the shared factory. Sandbox and production both use RavenDb storage,
 * while sql uses Mysql. The result code comes back in a BasicResponse, and _run and _search throw
 * NotSupportedException.
 */
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using System;


namespace RalsaFen.Cli
{
    public class Environment : BaseCmd, ICmd
    {
        public Environment(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        /// <summary>
        /// Replaces hxSvc and returns a code: 2 for sql, 1 for sandbox, 0 for production, none for
        /// an unknown name.
        /// </summary>
        internal override BasicResponse _get(dynamic request)
        {
            // Matching is exact and case-sensitive against the lower-case names below, so each
            // environment accepts a long name and a short one.
            switch (request.env.ToString())
            {
                case "mysql":
                case "sql":
                    Console.WriteLine("Switched to sql mode.");
                    // The chained assignment puts the same new Ho into both the static
                    // MegaFactory.ho and this command's hxSvc.
                    hxSvc = MegaFactory.ho = new Ho(_fac, StorageType.Mysql);
                    return new BasicResponse() { Result = "2" };

                case "sandbox":
                case "tst":
                    Console.WriteLine("Environment switched to sandbox.");
                    hxSvc = MegaFactory.ho = new Ho(_fac, StorageType.RavenDb);
                    return new BasicResponse() { Result = "1" };

                case "production":
                case "prd":
                    Console.WriteLine("Environment switched to production.");
                    // This branch builds the same RavenDb Ho as sandbox does, so only the message
                    // and the returned code tell the two apart.
                    hxSvc = MegaFactory.ho = new Ho(_fac, StorageType.RavenDb);
                    return new BasicResponse() { Result = "0" };

                // Leaves hxSvc unchanged and returns no code.
                default:
                    Console.WriteLine("Invalid request. Please choose between Production | Sandbox | SQL");
                    return new BasicResponse() { Error = "Invalid environment." };
            }
        }
        internal override void _run(dynamic request)
        {
            throw new NotSupportedException();
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotSupportedException();
        }
    }
}
