/*
 * Clears the terminal and shows the welcome command in its place. It supports only Run; Get and
 * Search throw NotSupportedException.
 */
using System;
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using Console = System.Console;

namespace RalsaFen.Cli
{
    public class Clear : BaseCmd, ICmd
    {
        public Clear(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
        }

        internal override BasicResponse _get(object request)
        {
            throw new NotSupportedException();
        }

        internal override void _run(object request)
        {
            Console.Clear();
            // Resolves "welcome" from a new MegaFactory rather than the shared _fac, and passes an
            // empty request string with the spinner on.
            new MegaFactory().Get("welcome").Run("",     true);
        }

        internal override SearchResult _search(object request)
        {
            throw new NotSupportedException();
        }
    }
}
