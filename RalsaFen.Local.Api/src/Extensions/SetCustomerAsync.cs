/*
 * Before an action runs, looks up the customer for the alias taken from the host or the HoxAlias
 * cookie, and on success copies its start action and start page into the route values. The action
 * runs next in every case.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Filters;
using RalsaFen.Local.Api.Controllers;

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
            // The lookup happens only when there is an alias and the controller derives from
            // _baseController; otherwise the route values are left as they are.
            if (!string.IsNullOrEmpty(alias) && context.Controller is _baseController controller)
            {
                using (var customer = controller.GetCustomerAccountDetailsFromAlias(alias))
                {
                    if (customer.Success)
                    {
                        // Unlike SetAliasAsync, this overwrites an alias the route already holds.
                        context.RouteData.Values["alias"] = alias;
                        // Only the first result is read, and a null field gives a null route value
                        // through ?.
                        context.RouteData.Values["startaction"] = customer.Results[0].startaction?.ToString();
                        context.RouteData.Values["startpage"] = customer.Results[0].startpage?.ToString();
                    }
                }
            }
            return next();
        }
    }
}
