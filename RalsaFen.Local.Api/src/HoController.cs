using Microsoft.Extensions.Configuration;
using RalsaFen.Client.Common;

namespace RalsaFen.Local.Api.Controllers
{
    /// <summary>
    /// Base of the dynamic API controllers: the Ho client and the settings, as _baseController
    /// holds them.
    /// </summary>
    public class HoController : _baseController
    {
        public HoController(IHo client, IConfiguration config) : base(client, config)
        {
        }
    }
}
