using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RalsaFen.Client.Common;

namespace RalsaFen.Local.Api.Extensions
{
    /// <summary>
    /// Sets RouteData "startaction" and "startpage" from the record of the request's customer
    /// (the alias as SetAliasAsync finds it).
    /// </summary>
    public class SetCustomerAsync : ActionFilterAttribute
    {
        public override Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var alias = SetAliasAsync.Alias(context.HttpContext);
            if (!string.IsNullOrEmpty(alias))
            {
                var services = context.HttpContext.RequestServices;
                var config = services.GetRequiredService<IConfiguration>();
                using (var customer = services.GetRequiredService<IHo>().Search(
                    new SearchRequest("hoxcustomers", config["HoxDbApiSecret"], new { id = alias }, null)))
                {
                    if (customer.Success)
                    {
                        context.RouteData.Values["alias"] = alias;
                        context.RouteData.Values["startaction"] = customer.Results[0].startaction?.ToString();
                        context.RouteData.Values["startpage"] = customer.Results[0].startpage?.ToString();
                    }
                }
            }
            return next();
        }
    }
}
