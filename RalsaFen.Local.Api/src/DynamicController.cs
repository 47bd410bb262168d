/*
 * Exposes a JSON-producing ASP.NET Core controller at the Dynamic route that declares no actions
 * of its own.
 */
using RalsaFen.Client;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace RalsaFen.Local.Api.Controllers
{
    [Produces("application/json")]
    [Route("Dynamic")]
    public class DynamicController : HoController
    {
        /// <summary>
        /// Passes the injected client and configuration unchanged to the HoController constructor.
        /// </summary>
        public DynamicController(RalsaFen.Client.Common.IHo client, IConfiguration config) : base(client, config)
        {
        }
    }
}
