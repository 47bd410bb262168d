/*
 * Defines a command that passes its service, configuration and factory to BaseCmd, and rejects
 * both the get and search operations by throwing NotSupportedException.
 */
using System.Net.Http;

using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;

using RalsaFen.Client;
using RalsaFen.Client.Common;
using System.Net;

namespace RalsaFen.Cli {
  public partial class Shis : BaseCmd, ICmd {
    private string container  = "hoxshi";
    private string histcontainer = "hoxshilog";
    /// <summary>
    /// Does no setup of its own beyond calling the base constructor.
    /// </summary>
    public Shis(
      IHo hxsvc,
      IConfiguration config,
      IFactory fac
    ) : base(hxsvc, config, fac) {
    }

    internal override BasicResponse _get(dynamic request) {
      throw new System.NotSupportedException();
    }

    internal override SearchResult _search(dynamic request) {
      throw new System.NotSupportedException();
    }
  }
}
