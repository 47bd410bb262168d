/*
 * Greets the user with a yellow title line and a white hint; _get and _search throw
 * NotSupportedException, so of the three overrides only _run does anything.
 */
using System;
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Cli
{
    public class Welcome : BaseCmd, ICmd
    {
        public Welcome(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac) { }

        internal override BasicResponse _get(dynamic request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shows the banner and how to get the list of commands.
        /// </summary>
        internal override void _run(dynamic request)
        {
            // The colour set here lasts until ChangeColor is called again, so white is restored
            // before the hint and any later output.
            Util.ChangeColor(Colours.Yellow);
            Console.WriteLine("RalsaFen command line");
            Util.ChangeColor(Colours.White);
            Console.WriteLine("Type help for the list of commands, quit to exit.");
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotSupportedException();
        }
    }
}
