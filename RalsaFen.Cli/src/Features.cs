/*
 * A command that passes its service, configuration and factory to BaseCmd and rejects both get and
 * search requests by throwing NotSupportedException.
 */
using System;
using RalsaFen.Client;
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Cli
{
    public partial class Features : BaseCmd, ICmd
    {
        /// <summary>
        /// Each instance starts with these three names fixed by their initializers.
        /// </summary>
        private String container = "hoxshi";
        private string featcontainer = "hoxfeatures";
        private String histcontainer = "hoxfeatureslog";

        public Features(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        internal override BasicResponse _get(dynamic request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Search fails the same way as get, so no SearchResult is ever returned.
        /// </summary>
        internal override SearchResult _search(dynamic request)
        {
            throw new NotSupportedException();
        }
    }
}
