// Stand-in for System.Web.Http.Cors.EnableCorsAttribute (ASP.NET Web API), whose package is not
// served here: a filter that sets the CORS headers that its three arguments name.
using Microsoft.AspNetCore.Mvc.Filters;

namespace System.Web.Http.Cors
{
    public class EnableCorsAttribute : ActionFilterAttribute
    {
        private readonly string origins, headers, methods;

        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            this.origins = origins;
            this.headers = headers;
            this.methods = methods;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var h = context.HttpContext.Response.Headers;
            h["Access-Control-Allow-Origin"] = origins;
            h["Access-Control-Allow-Headers"] = headers;
            h["Access-Control-Allow-Methods"] = methods;
        }
    }
}
