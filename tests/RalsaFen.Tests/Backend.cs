using System;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// The HoxDb stand-in, started in this process at the address of ralsafen.settings.json, for
    /// the tests of the "backend" collection, which run one at a time.
    /// </summary>
    public class Backend : IDisposable
    {
        public readonly WebApplication App;

        public Backend()
        {
            App = HoxDb.Program.Build(new string[0]);
            App.StartAsync().GetAwaiter().GetResult();
        }

        public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("backend")]
    public class BackendCollection : ICollectionFixture<Backend>
    {
    }
}
