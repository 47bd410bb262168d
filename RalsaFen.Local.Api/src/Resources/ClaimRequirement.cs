using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace RalsaFen.Local.Api.Resources
{
    /// <summary>
    /// Refuses (403) a user who does not hold the claim of this type and value.
    /// </summary>
    public class ClaimRequirement : ActionFilterAttribute, IAuthorizationFilter
    {
        private readonly string type, value;

        public ClaimRequirement(string type, string value)
        {
            this.type = type;
            this.value = value;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (!context.HttpContext.User.Claims.Any(c => c.Type == type && c.Value == value))
                context.Result = new StatusCodeResult(403);
        }
    }
}
