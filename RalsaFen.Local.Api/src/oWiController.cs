/*
 * Serves public form pages, and reads and writes their records, for a customer alias. The alias
 * comes from the path or, on routes marked SetAliasAsync, from the subdomain or the HoxAlias
 * cookie. Insert, update and delete first resolve the tag to a form with Wi/GetFormFromAlias to
 * learn its container, then send the document to the matching Wi FromAlias call through svc. Each
 * route that takes the alias from the path has a counterpart that gets it from SetAliasAsync, and
 * the two share the same logic.
 */
using RalsaFen.Client.Common;
using RalsaFen.Local.Api.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace RalsaFen.Local.Api.Controllers
{
    /// <summary>
    /// Every route below is relative to this prefix, for example oWi/insert/{tag}.
    /// </summary>
    [Route("oWi")]
    public class oWiController : _baseController
    {
        public oWiController(IHo client, IConfiguration config) : base(client, config)
        {

        }

        [AllowAnonymous]
        [HttpGet]
        [Route("{alias}/{tag}")]
        public IActionResult AliasPublicPage(string alias, string tag)
        {
            // Passes "pages", an empty string and false to GetForm; UpdatePublicPage differs only
            // in passing the name claim and true.
            return View("Index", GetForm(alias, tag, "pages", "", false));
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("update/{alias}/{tag}")]
        public IActionResult UpdatePublicPage(string alias, string tag)
        {
            // The form GetForm returns is discarded, and the reply is the string "{}" serialized
            // as JSON, not an empty object.
            GetForm(alias, tag, "pages", GetClaim("name"), true);
            return Json("{}");
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("{tag}")]
        [SetAliasAsync]
        public IActionResult SubdomainTagPublicPage(string tag)
        {
            // If neither the host nor the cookie gives an alias, null is passed on to GetForm.
            return View("Index", GetForm(RouteData.Values["alias"]?.ToString(), tag, "pages", "", false));
        }

        #region search

        [AllowAnonymous]
        [HttpGet]
        [Route("getform/{tag}")]
        [SetAliasAsync]
        public object GetOpenForm(string tag)
        {
            // The tag is lowercased, so "Contact" and "contact" look up the same form; the user is
            // empty on this anonymous route.
            var r = svc.SearchCall("Wi", "GetFormFromAlias", new { alias = RouteData.Values["alias"]?.ToString(), tag = tag.ToLower(), user = "" });
            if (r != null && r.Success)
            {
                // html is cleared, so the form is sent without its markup.
                r.Results[0].html = null;
                // Lists the form's container with empty parameters; if this search returns null,
                // list is null through res?.Results.
                var res = svc.SearchCall("Wi", "SearchFromAlias", new { alias = RouteData.Values["alias"]?.ToString(), container = r.Results[0].container.ToString(), parameters = new { } });
                return Json(new { success = true, form = r.Results[0], list = res?.Results });
            }
            return Json(new { success = false });
        }

        [AllowAnonymous]
        [HttpGet]
        [HttpPut]
        [HttpPost]
        [Route("list/{container}")]
        [SetAliasAsync]
        public object OpenList(string container, [FromBody]dynamic parameters)
        {
           // On success the whole SearchResult is returned, whereas OpenListOld returns only its
           // Results.
           var r = svc.SearchCall("Wi", "SearchFromAlias", new { alias = RouteData.Values["alias"]?.ToString(), container = container, parameters = parameters });
            if (r != null && r.Success)
            {
                return Json(r);
            }

            // On a failed or null reply, a SearchResult holding only Success false is returned.
            return new SearchResult()
            {
                Success = false
            };
        }

        #endregion

        #region doc treatment

        #region basic crud

        [AllowAnonymous]
        [Route("insert/{tag}")]
        [HttpPut]
        [SetAliasAsync]
        public IActionResult Insert(string tag, [FromBody]dynamic request)
        {
            // Reading the dynamic request can throw; the catch answers with the same message plus
            // a trailing period, which tells the two paths apart.
            try
            {
                // Invalid when no alias reached RouteData or the body is missing; an empty tag is
                // refused as well.
                var invalid = RouteData.Values["alias"]?.ToString() == null || request == null;
                if (invalid || string.IsNullOrEmpty(tag))
                {
                    return Json(new { success = false, message = "Invalid request" });
                }
            }
            catch
            {
                return Json(new { success = false, message = "Invalid request." });
            }
            var r = svc.SearchCall("Wi", "GetFormFromAlias", new { alias = RouteData.Values["alias"]?.ToString(), tag = tag.ToLower(), user = "" });
            if (r.Success)
            {
                // EncriptPwd runs on the request before InsertFromAlias, so whatever it changes in
                // the document is what gets stored.
                EncriptPwd(request);
                // The container comes from the form record, not from the client, so a tag reaches
                // only the container its form names.
                var res = svc.BasicCall("Wi", "InsertFromAlias", new { container = r.Results[0].container.ToString(), doc = request, alias = RouteData.Values["alias"]?.ToString() });
                if (res.Success)
                {
                    // Only the message is replaced on success; a failed result keeps the service's
                    // own message.
                    res.Message = "Register inserted with success.";
                }

                return Json(res);
            }
            // When the form lookup fails, its SearchResult is returned unchanged.
            return Json(r);
        }

        [AllowAnonymous]
        [Route("update/{tag}")]
        [HttpPut]
        [SetAliasAsync]
        public IActionResult Update(string tag, [FromBody]dynamic request)
        {
            // Uses the same checks and flow as Insert; only the Wi call and the success message
            // differ.
            try
            {
                var invalid = RouteData.Values["alias"]?.ToString() == null || request == null;
                if (invalid || string.IsNullOrEmpty(tag))
                {
                    return Json(new { success = false, message = "Invalid request" });
                }
            }
            catch
            {
                return Json(new { success = false, message = "Invalid request." });
            }

            var r = svc.SearchCall("Wi", "GetFormFromAlias", new { alias = RouteData.Values["alias"]?.ToString(), tag = tag.ToLower(), user = "" });
            if (r.Success)
            {
                EncriptPwd(request);
                var res = svc.BasicCall("Wi", "UpdateFromAlias", new { container = r.Results[0].container.ToString(), doc = request, alias = RouteData.Values["alias"]?.ToString() });
                if (res.Success)
                {
                    res.Message = "Register updated with success.";
                }

                return Json(res);
            }
            return Json(r);
        }

        [AllowAnonymous]
        [Route("delete/{tag}/{id}")]
        [HttpDelete]
        [SetAliasAsync]
        public IActionResult Delete(string tag, string id)
        {
            try
            {
                // Delete reads no body, so it checks the id in its place.
                if (RouteData.Values["alias"]?.ToString() == null || string.IsNullOrEmpty(id) || string.IsNullOrEmpty(tag))
                {
                    return Json(new { success = false, message = "Invalid request" });
                }
            }
            catch
            {
                return Json(new { success = false, message = "Invalid request." });
            }

            var r = svc.SearchCall("Wi", "GetFormFromAlias", new { alias = RouteData.Values["alias"]?.ToString(), tag = tag.ToLower(), user = "" });
            if (r.Success)
            {
                // Only the id, under Id, is sent as the document, and the service's result is
                // returned unchanged whether it succeeds or fails.
                return Json(svc.BasicCall("Wi", "DeleteFromAlias", new { container = r.Results[0].container.ToString(), doc = new { Id = id }, alias = RouteData.Values["alias"]?.ToString() }));
            }
            return Json(r);
        }

        #endregion

        #region save

        [AllowAnonymous]
        [HttpPut]
        [HttpPost]
        [Route("Save")]
        [SetAliasAsync]
        public async Task<object> SavePublicDoc([FromBody] dynamic request)
        {
            try
            {
                var invalid = RouteData.Values["alias"]?.ToString() == null || request == null;
                // No tag lookup happens here: request.container only has to be present, and the
                // whole body goes to NewDocFromAlias, so the client chooses the container.
                if (invalid || request.container == null)
                {
                    return new { success = false, message = "Invalid request" };
                }
            }
            catch
            {
                return new { success = false, message = "Invalid request." };
            }

            // The call runs synchronously inside the async method, and its result is returned as
            // the task's value.
            return svc.BasicCall("Wi", "NewDocFromAlias", new { doc = request, alias = RouteData.Values["alias"]?.ToString() });
        }

        [AllowAnonymous]
        [Route("{alias}/Save")]
        [HttpPut]
        [HttpPost]
        public async Task<object> SavePublicDocOld([FromBody] dynamic request, string alias)
        {
            try
            {
                // The alias comes from the path, so this route does not use SetAliasAsync.
                var invalid = alias == null || request == null;
                if (invalid || request.container == null)
                {
                    return new { success = false, message = "Invalid request" };
                }
            }
            catch
            {
                return new { success = false, message = "Invalid request." };
            }

            return svc.BasicCall("Wi", "NewDocFromAlias", new { doc = request, alias = alias });
        }
        #endregion 

        #endregion

        #region old

        [AllowAnonymous]
        [HttpGet]
        [Route("getform/{alias}/{tag}")]
        public object GetOpenFormOld(string alias, string tag)
        {
            // The same lookup as GetOpenForm, with the alias taken from the path.
            var r = svc.SearchCall("Wi", "GetFormFromAlias", new { alias = alias, tag = tag.ToLower(), user = "" });
            if (r != null && r.Success)
            {
                r.Results[0].html = null;
                var res = svc.SearchCall("Wi", "SearchFromAlias", new { alias = alias, container = r.Results[0].container.ToString(), parameters = new { } });
                return Json(new { success = true, form = r.Results[0], list = res?.Results });
            }
            return Json(new { success = false });
        }
        [AllowAnonymous]
        [HttpGet]
        [HttpPut]
        [HttpPost]
        [Route("list/{alias}/{container}")]
        public object OpenListOld(string alias, string container, [FromBody]dynamic parameters)
        {
            var r = svc.SearchCall("Wi", "SearchFromAlias", new { alias = alias, container = container, parameters = parameters });
            if (r != null && r.Success)
            {
                // Returns only the Results list, whereas OpenList returns the whole SearchResult.
                return Json(r.Results);
            }

            return new SearchResult()
            {
                Success = false
            };
        }

        #endregion
    }
}
