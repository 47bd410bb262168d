/*
 * Serves the account endpoints under the Auth route: login, account creation, the activation page,
 * resending the activation link, and activation. Each action either renders a view or forwards
 * data to svc.BasicCall with target "Wi". Login and New return that reply as JSON. ActivationLink
 * and Activate look up the customer in "hoxcustomers" by the URL id, using the configured secret.
 * Both show the Login view when that record is already enabled.
 */
using Microsoft.AspNetCore.Authorization;
using System.Net.Http;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Cors;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using RalsaFen.Client.Common;
using System.Web.Http.Cors;
using RalsaFen.Local.Api.Extensions;
using Newtonsoft.Json.Linq;
namespace RalsaFen.Local.Api.Controllers
{
    [Produces("application/json")]
    [Route("Auth")]
    public class AuthController : _baseController
    {
        public AuthController(RalsaFen.Client.Common.IHo client, IConfiguration config) : base(client, config) { }

        [AllowAnonymous]
        [Route("Login")]
        [System.Web.Http.Cors.EnableCorsAttribute("*", "*", "*")]
        public JsonResult Auth([FromBody]dynamic request)
        {
            // Reading user or pwd on the dynamic body can throw for bodies that do not support
            // member access, so the catch reports those as an invalid request.
            try
            {
                if (request == null || request.user == null || request.pwd == null)
                {
                    return Json(new BasicResponse() { Success = false, Error = "Invalid login attempt." });
                }
            }
            catch
            {
                return Json(new BasicResponse() { Success = false, Error = "Invalid request." });
            }
            // Returns the login reply to the caller unchanged.
            return Json(svc.BasicCall("Wi", "Login", request, false, false));
        }

        [HttpPost]
        [AllowAnonymous]
        [Route("New")]
        [SetAliasAsync()]
        public IActionResult New([FromBody]dynamic request)
        {            
            // When the route data carries an alias value, it is copied onto the request as origin
            // before the account is created.
            if (RouteData.Values["alias"] != null)
            {
                request.origin = RouteData.Values["alias"].ToString();
            }
            return Json(svc.BasicCall("Wi", "NewAccountFromAlias", request));
        }
                
        [HttpGet]
        [Route("Activation/{id}")]
        public IActionResult Activation(string id)
        {           
            return View("Activation", id);
        }

        [HttpGet]
        [AllowAnonymous]
        [Route("ActivationLink/{id}")]
        public IActionResult ActivationLink (string id)
        {
            using (SearchResult customer = svc.Search(new SearchRequest("hoxcustomers", config["HoxDbApiSecret"], new { code = id })))
            {
                if (customer.Success)
                {
                    // The first result is read without a count check, so a successful search is
                    // expected to hold at least one record.
                    dynamic cust = customer.Results[0];
                    if ((bool)cust.enabled)
                    {
                        ViewData["message"] = "Account already activated. Please login.";
                        return View("Login");
                    }
                    // The link is resent only for a record that is not yet enabled. If the search
                    // fails, nothing is sent, but the Activation view is still shown.
                    svc.BasicCall("Wi", "SendActivationLink", cust);
                }
            }        
            return View("Activation", id);
        }
              
        
        [HttpGet]
        [Route("Activate/{id}")]
        [AllowAnonymous]
        [SetAliasAsync()]
        public IActionResult Activate(string id)
        {
            using (SearchResult customer = svc.Search(new SearchRequest("hoxcustomers", config["HoxDbApiSecret"], new { code = id })))
            {
                if (customer.Success)
                {
                    dynamic cust = customer.Results[0];
                    if ((bool)cust.enabled)
                    {
                        ViewData["message"] = "Account already activated. Please login.";
                        return View("Login");
                    }
                    // Activation runs only for a record that is not yet enabled.
                    dynamic activated = svc.BasicCall("Wi", "ActivateAccWithPack", cust);
                    if ((bool)activated.Success) {
                        return Redirect(string.Format("https://{0}.portal.example/{1}/{2}", cust.alias.ToString(), cust.startpage.ToString(), cust.startaction.ToString() ));
                    }
                }
            }
            // Reached when the search fails or the activation reply has Success false.
            ViewData["message"] = "Sorry wasn't possible to activate your account.";
            return View("Activation", id);
        }

    }
}
