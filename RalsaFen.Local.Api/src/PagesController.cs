/*
 * Serves the oWiController base class's behaviour under the Pages route, declaring no actions of
 * its own.
 */
using RalsaFen.Client;
using RalsaFen.Client.Common;
using RalsaFen.DB.Utils;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace RalsaFen.Local.Api.Controllers
{
    /// <summary>
    /// Attribute routing gives this controller the Pages path prefix.
    /// </summary>
    [Route("Pages")]
    public class PagesController : oWiController
    {
        /// <summary>
        /// Passes the IHo client and configuration unchanged to the base constructor.
        /// </summary>
        public PagesController(IHo client, IConfiguration config) : base(client,config)
        {
        }
    }
}
