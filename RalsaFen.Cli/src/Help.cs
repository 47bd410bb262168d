using System;
using System.IO;
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Cli
{
    public class Help : BaseCmd, ICmd
    {
        public Help(IHo hxsvc, IConfiguration config, IFactory fac): base(hxsvc, config, fac) { }
        internal override BasicResponse _get(dynamic request)
        {
            throw new NotImplementedException();
        }

        internal override void _run(dynamic request)
        {
            // Help.txt ships beside the executable, so it is found wherever the CLI is started;
            // ReadLines streams lazily and throws if the file is absent.
            foreach (var line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Help.txt")))
            {
                Console.WriteLine(line);
            }
        }

        internal override SearchResult _search(dynamic request)
        {
            throw new NotImplementedException();
        }
    }
}
