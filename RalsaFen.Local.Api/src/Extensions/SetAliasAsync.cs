using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;

namespace RalsaFen.Local.Api.Extensions
{
    /// <summary>
    /// Sets RouteData "alias" from the request host's subdomain ({alias}.portal...), else from
    /// the HoxAlias cookie that Wi/Auth sets; an alias the route already holds stays.
    /// </summary>
    public class SetAliasAsync : ActionFilterAttribute
    {
        public override Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var alias = Alias(context.HttpContext);
            if (context.RouteData.Values["alias"] == null && !string.IsNullOrEmpty(alias))
                context.RouteData.Values["alias"] = alias;
            return next();
        }

        internal static string Alias(HttpContext http)
        {
            var host = http.Request.Host.Host;
            var labels = host.Split('.');
            if (labels.Length > 2 && !IPAddress.TryParse(host, out _) && labels[0] != "www")
                return labels[0];
            return http.Request.Cookies["HoxAlias"];
        }
    }
}
