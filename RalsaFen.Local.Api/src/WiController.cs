/*
 * Serves the Wi routes of the local API. It offers two kinds of endpoint. The first kind forwards
 * a JSON body, unchanged, to the svc client through BasicCall, SearchCall or Run, naming "Wi" and
 * an operation; the login forwards go through authSvc instead. The second kind serves browser
 * pages and data: Auth and TokenAuth turn a token's claims into a sign-in under the "Cookies"
 * scheme and write a HoxAlias cookie. After that, actions guarded by ClaimRequirement read the
 * secret key and claims from that session. Insert, Update, Delete and GetForm first look up a form
 * by its lowercased tag, and they act on that form's container only when the lookup succeeds.
 * Featured and List narrow their results to the apps granted to the user's profile in
 * hoxprivileges, except for admins.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using RalsaFen.Client;
using RalsaFen.Client.Common;
using RalsaFen.Local.Api.Models;
using RalsaFen.Local.Api.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http.Cors;
using System.Security.Claims;

namespace RalsaFen.Local.Api.Controllers
{
    public class WiController : _baseController
    {
        /// <summary>
        /// Set only in the constructor. Login, LoginPro and Auth call it.
        /// </summary>
        internal IHoAuth authSvc;

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/Login")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<AuthResponse> Login([FromBody]AuthRequest request)
        {
            // The method has no await, so the call runs synchronously and its result is wrapped in
            // a completed task. The same holds for the other async forwards in this class.
            return authSvc.Login(request);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/CheckForCliUpdates")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<BasicResponse> CheckForCliUpdates([FromBody]Object request)
        {
            // This forward passes two explicit false arguments, while the other BasicCall forwards
            // use the three-argument form.
            return svc.BasicCall("Wi", "CheckForCliUpdates", request, false, false);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/{pk}/Login")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<AuthResponse> LoginPro(string pk, [FromBody]AuthRequest request)
        {
            // The route segment pk is passed to LoginPro next to the body. A POST to Wi/x/Login
            // matches this route rather than Dyn, because attribute routing ranks a literal
            // segment above a parameter.
            return authSvc.LoginPro(pk, request);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/ListUsers")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<SearchResult> ListUsers([FromBody] Object request)
        {
            return svc.SearchCall("Wi", "ListUsers", request);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/NewProfile")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<BasicResponse> NewProfile([FromBody] Object request)
        {
            return svc.BasicCall("Wi", "NewProfile", request);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/ListProfiles")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<SearchResult> ListProfiles([FromBody] Object request)
        {
            return svc.SearchCall("Wi", "ListProfiles", request);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/NewUser")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<BasicResponse> NewUser([FromBody] dynamic request)
        {
            // The body binds as dynamic here rather than Object, but it is forwarded the same way.
            return svc.BasicCall("Wi", "NewUser", request);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/UpdateUser")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<BasicResponse> UpdateUser([FromBody] Object request)
        {
            return svc.BasicCall("Wi", "UpdateUser", request);
        }

        [AllowAnonymous]
        [HttpDelete]
        [Route("Wi/DeleteUser")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<BasicResponse> DeleteUser([FromBody] Object request)
        {
            // The route carries no id, so the record to delete must come from the DELETE request's
            // JSON body.
            return svc.BasicCall("Wi", "DeleteUser", request);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/NewAccount")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<Object> NewAccount([FromBody] Object request)
        {
            // The BasicCall result is returned as a plain Object, and it serializes as whatever
            // that call produced.
            return svc.BasicCall("Wi", "NewAccount", request);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/ActivateAccount")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<Object> ActivateAccount([FromBody] Object request)
        {
            return svc.BasicCall("Wi", "ActivateAccount", request);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/NewPublicKey")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<Object> NewPublicKey([FromBody] Object request)
        {
            return svc.BasicCall("Wi", "NewPublicKey", request);
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/UpdatePublicKey")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public async Task<Object> UpdatePublicKey([FromBody] Object request)
        {
            return svc.BasicCall("Wi", "UpdatePublicKey", request);
        }

        /// <summary>
        /// This template also fits paths such as Wi/Ep/x and Wi/x/Login. Literal segments outrank
        /// parameters in attribute routing, so those paths go to DynAuth and LoginPro instead.
        /// </summary>
        [AllowAnonymous]
        [HttpPut, HttpPost, HttpDelete]
        [Route("Wi/{publickey}/{endpoint}")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public Object Dyn(string publickey, string endpoint, [FromBody] Object request)
        {
            // The route values and the body are packed into one anonymous object with the
            // properties publickey, endpoint and request, and the "Dyn" operation receives that
            // object.
            return svc.Run<Object>("Wi", "Dyn", new { publickey = publickey, endpoint = endpoint, request = request });
        }

        [HttpPut, HttpPost, HttpDelete]
        [ClaimRequirement("hoxrole", "pwi")]
        [Route("Wi/Ep/{endpoint}")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public Object DynAuth(string endpoint, [FromBody] Object request)
        {
            // This mirrors Dyn, but the key sent is the session's GetSecretKey() rather than a key
            // from the URL. That key is sent as hkey, so the caller must hold the hoxrole claim
            // pwi.
            return svc.Run<Object>("Wi", "DynAuth", new { hkey = GetSecretKey(), endpoint = endpoint, request = request });
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("Wi/{publickey}/{endpoint}")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public Object DynGet(string publickey, string endpoint)
        {
            // GET counterpart of Dyn with no body. Wi/Ep/x, Wi/x/Login and Wi/CheckToken/x go to
            // their literal-segment routes instead of here.
            return svc.Run<Object>("Wi", "DynGet", new { publickey = publickey, endpoint = endpoint });
        }

        [ClaimRequirement("hoxrole", "pwi")]
        [HttpGet]
        [Route("Wi/Ep/{endpoint}")]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public Object DynGetAuth(string endpoint)
        {
            return svc.Run<Object>("Wi", "DynGetAuth", new { hkey = GetSecretKey(), endpoint = endpoint });
        }

        /// <summary>
        /// client and config go to the base class, while authSvc is built here from the factory.
        /// </summary>
        public WiController(IHo client, IFactory fac, IConfiguration config) : base(client, config)
        {
            authSvc = new HoAuth(fac);
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("Wi/Login")]
        public IActionResult Login()
        {
            // Renders the login page with an empty alias and tag, so no alias is preselected.
            return View("Login", new PWiForm() { Alias="", Tag="" });
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("Wi/{alias}/Image/{name}")]
        public FileContentResult GetDBImage(string alias, string name)
        {
            // Searches the hoximages container within the given alias for a document whose name
            // equals the route value.
            SearchResult res = svc.SearchCall("Wi", "SearchFromAlias", new
            {
                container="hoximages",
                alias= alias,
                document = new { name = name }
            });
            // Only the first result is used. Its image field is base64 text decoded into the
            // response body, and its ctype field becomes the content type.
            if (res.Success)
                return new FileContentResult(Convert.FromBase64String(res.Results[0].image.ToString()), res.Results[0].ctype.ToString());
            return null;
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("Wi/{alias}/Login")]
        public IActionResult AliasLogin(string alias)
        {
            return View("Login", new PWiForm() { Alias = alias, Tag = "" });
        }

        [AllowAnonymous]
        [HttpPut, HttpPost]
        [Route("Wi/{alias}/Auth")]
        public async Task<AuthResponse> Auth([FromBody]AuthRequest request,  string alias)
        {
            // The try block catches a null request body: reading request.user then throws, and the
            // catch answers with "Invalid request." (with a period) in place of the message for
            // empty fields.
            try
            {
                if (String.IsNullOrEmpty(alias) || String.IsNullOrEmpty(request.user) || String.IsNullOrEmpty(request.pwd))
                {
                    return new AuthResponse() { Success = false, Error = "Invalid request" };
                }
            }
            catch
            {
                return new AuthResponse() { Success = false, Error = "Invalid request." };
            }
            // The alias is passed with the fixed area "wi" to AliasLogin.
            AuthResponse resp = authSvc.AliasLogin(alias, request, "wi");
            if (resp.Success)
            {
                //Get token claims
                var principal = GetPrincipal(resp.Token);
                // A ClaimsIdentity built with a non-null authentication type ("password") reports
                // IsAuthenticated as true. The claims come from the token that AliasLogin
                // returned.
                var identity = new ClaimsIdentity(principal.Claims, "password");

                //Sign-in
                await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(identity),
                new AuthenticationProperties { ExpiresUtc = DateTime.Now.AddMinutes(1440) });

                //Get start page
                resp.Result = "/Wi/Index";

                //Set alias in cookie
                Response.Cookies.Append("HoxAlias", alias, new CookieOptions() { Path = "/" });
            }
            // A failure that AliasLogin reported without an error text gets a generic message, so
            // the caller never receives an empty error.
            if (!resp.Success && string.IsNullOrEmpty(resp.Error))
            {
                resp.Error = "Sorry, wasn't possible to contact the authentication server. Please try again.";
            }
            return resp;
        }

        public async Task<IActionResult> Logout()
        {
            // Ends the cookie session of the "Cookies" scheme used at sign-in, then sends the
            // browser to the login page.
            await HttpContext.SignOutAsync("Cookies");
            return Redirect($"/Wi/Login");
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("Wi/{alias}/{token}/TokenAuth")]
        public async Task<IActionResult> TokenAuth(string alias, string token)
        {
            try
            {
                if (String.IsNullOrEmpty(alias) || String.IsNullOrEmpty(token))
                {
                    return View("Login");
                }
            }
            catch
            {
                return View("Login");
            }

            //Check token
            ClaimsPrincipal principal = GetPrincipal(token);
            if (principal != null && principal.Identity.IsAuthenticated)
            {
                //Signin with new identity
                var identity = new ClaimsIdentity(principal.Claims, "password");

                await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(identity),
                new AuthenticationProperties { ExpiresUtc = DateTime.Now.AddMinutes(1440) });

                Response.Cookies.Append("HoxAlias", alias, new CookieOptions() { Path = "/" });

                //Check for startpage
                if (principal.Claims.Any(r => r.Type == "startpage"))
                {
                    return Redirect(principal.Claims.FirstOrDefault(r => r.Type == "startpage")?.Value);
                }

                //Redirecting to the start page
                return View("Index");
            }
            return View("Login");
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("Wi/CheckToken/{token}")]
        public JsonResult CheckToken(string token)
        {
            if (String.IsNullOrEmpty(token))
            {
                // An empty token gets a new AuthResponse with no fields set.
                return Json(new AuthResponse());
            }

            //Check token
            ClaimsPrincipal principal = GetPrincipal(token);
            // Only whether the token yields an authenticated principal is reported; no claims are
            // returned.
            return Json(new AuthResponse() { Success = (principal != null && principal.Identity.IsAuthenticated) });
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        public IActionResult Index()
        {
            return View();
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        [Route("/wi/form/{tag}")]
        public IActionResult Form(string tag)
        {
            // The form is looked up with the lowercased tag and the session key but, unlike
            // GetForm, without the profile claim.
            SearchResult res = svc.SearchCall("Wi", "GetForm", new { tag = tag.ToLower(), hkey = GetSecretKey() });
            // This fallback HTML is shown when the lookup fails or returns null.
            HoxForm hform = new HoxForm() { Html = "<div class=\"main col-md - 9 col - md - push - 3 col - lg - push - 3\"><div class=\"Woo-SubTitle\">Sorry the interface you are looking for are no longer available.</div></div>" };
            if (res!=null && res.Success)
            {
                // Each of css, html and js may be missing. The null-conditional calls then pass
                // null for that part, so the combiner still runs.
                hform.Html = GetHtmlCssJsCombined(res.Results[0].css?.ToString(), res.Results[0].html?.ToString(), res.Results[0].js?.ToString());
                // For example, tag "Orders" becomes ng-init="Getform('…')" with the lowercased
                // "orders" passed through EncodeInitArgument first. The page script then loads the
                // form data from GetForm.
                hform.TagInit = "ng-init=\"Getform('" + EncodeInitArgument(tag.ToLower()) + "')\"";
            }
            return View(hform);
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        [Route("/wi/getform/{tag}")]
        public Object GetForm(string tag)
        {
            try
            {
                // Same lookup as Form, but the profile claim is included.
                SearchResult res = svc.SearchCall("Wi", "GetForm", new { tag = tag.ToLower(), hkey = GetSecretKey(), profile = GetClaim("profile") });
                if (res != null && res.Success)
                {
                    //Having the records
                    res.Results[0].html = GetHtmlCssJsCombined(res.Results[0].css?.ToString(), res.Results[0].html?.ToString(), res.Results[0].js?.ToString());
                    // css and js are now merged into html, so they are cleared to avoid sending
                    // them twice.
                    res.Results[0].css = null;
                    res.Results[0].js = null;
                    //Getting container items
                    SearchResult contitems = svc.Search(new SearchRequest(
                        res.Results[0].container.ToString(),
                        GetSecretKey(),
                        new { }));
                    return Json(new { 
                        Success = true, 
                        Result = res.Results[0], 
                        Container = contitems.Results 
                    });
                }
                // If res is null, reading res.Error throws, and the catch below reports the
                // exception message instead.
                return Json(new { Success = false, Error = res.Error });
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = ex.Message });
            }
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        [Route("/wi/featured")]
        public Object Featured()
        {
            // Users whose role claim is "admin" get every featured wi entry without the privilege
            // filter.
            if (GetClaim("role") == "admin")
                return Json(svc.Search(new SearchRequest(
                    container: "hoxshi",
                    secretkey: GetSecretKey(),
                    document: new { featured = true, app = "wi" })));
            //Get user privileges
            SearchResult res = GetPrivileges();
            // Each granted app value is turned into a string. tags is null when the privilege
            // search or its Results is null, and that case ends in "Access denied."
            var tags = res?.Results?.Select(r => Convert.ToString(r.app));
            if (tags != null)
            {
                SearchResult ret = svc.Search(new SearchRequest(
                    container: "hoxshi",
                    secretkey: GetSecretKey(),
                    document: new { featured = true, app = "wi" }));
                // The join keeps only featured entries whose tag equals a granted app. For
                // example, featured tags a, b, c and granted apps b, c yield b and c. An app
                // granted twice yields its entry twice.
                ret.Results = ret.Results.Join(tags, shi => shi.tag.ToString(), app => app.ToString(), (shi, app) => shi)?.ToArray();
                return Json(ret);
            }
            return Json(new { Success = false, Error = "Access denied." });
        }

        /// <summary>
        /// The apps granted to the signed-in user's profile (hoxprivileges).
        /// </summary>
        private SearchResult GetPrivileges()
        {
            // Filters hoxprivileges by the profile claim. Featured and List use it.
            return svc.Search(new SearchRequest(
                container: "hoxprivileges",
                secretkey: GetSecretKey(),
                document: new { profile = GetClaim("profile") }));
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        [Route("/wi/search/{term}")]
        public Object Search(string term)
        {
            // The term is trimmed and sent as the field value, limited to wi entries.
            return Json(svc.Search(new SearchRequest(
                container: "hoxshi",
                secretkey: GetSecretKey(),
                document: new { field = term.Trim(), app = "wi" })));
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        [Route("/wi/bytag/{tag}")]
        public Object SearchByTag(string tag)
        {
            // The same as Search, but it matches on tag instead.
            SearchResult ret = svc.Search(new SearchRequest(
                container: "hoxshi",
                secretkey: GetSecretKey(),
                document: new { tag = tag.Trim(), app = "wi" }));
            return Json(ret);
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        [Route("/wi/cat/{categ}")]
        public Object ListByCategory(string categ)
        {
            // The same as Search, but it matches on category instead.
            return Json(svc.Search(new SearchRequest(
                container: "hoxshi",
                secretkey: GetSecretKey(),
                document: new { category = categ.Trim(), app = "wi" })));
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        [Route("/wi/list/{container}")]
        public Object List(string container, [FromBody]dynamic parameters)
        {
            // Only an admin, or a profile granted an app of this container, may list it.
            if (!IsAdmin())
            {
                // Finds the apps granted to the profile and every hoxshi entry registered for the
                // requested container.
                SearchResult granted = GetPrivileges();
                SearchResult apps = svc.Search(new SearchRequest(
                    container: "hoxshi",
                    secretkey: GetSecretKey(),
                    document: new { container = container }));
                // Access needs both searches to succeed and at least one entry's tag to equal a
                // granted app. For example, an entry tagged "ord2" with a granted app "ord2"
                // allows the listing.
                if (granted?.Success != true || apps?.Success != true
                    || !apps.Results.Any(a => granted.Results.Any(g => Convert.ToString(g.app) == Convert.ToString(a.tag))))
                    return Json(new { Success = false, Error = "Access denied." });
            }
            // A missing body becomes an empty filter, which lists the whole container.
            if (parameters == null)
                parameters = new { };
            SearchResult ret = svc.Search(new SearchRequest(
                container: container,
                secretkey: GetSecretKey(),
                document: parameters));
            // Only the results are returned, so Success and Error are not sent to the caller.
            return Json(ret.Results);
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        [Route("/wi/insert/{tag}")]
        [HttpPut]
        public IActionResult Insert(string tag, [FromBody] dynamic request)
        {
            // The form must resolve for this tag and profile before anything is written. On
            // failure, the lookup result itself is returned.
            SearchResult res = svc.SearchCall("Wi", "GetForm", new { tag = tag.ToLower(), hkey = GetSecretKey(), profile = GetClaim("profile") });
            if (res.Success)
            {
                // A pwd field in the body is encrypted before it is stored, and other fields are
                // stored as sent.
                if (request.pwd != null)
                {
                    request.pwd = DB.Utils.IwCript.Encrypt(request.pwd.ToString(), false);
                }
                // The target container comes from the form record, not from the client.
                InsertRequest ins = new InsertRequest(
                    res.Results[0].container.ToString(),
                    request,
                    GetSecretKey());
                var ret = svc.Add(ins);
                if (ret.Success)
                {
                    ret.Message = "Register inserted with success.";
                }
                return Json(ret);
            }
            return Json(res);
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        [Route("/wi/update/{tag}")]
        [HttpPut]
        public IActionResult Update(string tag, [FromBody] dynamic request)
        {
            SearchResult res = svc.SearchCall("Wi", "GetForm", new { tag = tag.ToLower(), hkey = GetSecretKey(), profile = GetClaim("profile") });
            if (res.Success)
            {
                // A pwd ending in "==" is stored as sent, while any other non-null pwd is
                // encrypted as in Insert. For example, "abc==" is kept and "abc" is encrypted.
                if (request.pwd != null && !request.pwd.ToString().EndsWith("=="))
                {
                    request.pwd = DB.Utils.IwCript.Encrypt(request.pwd.ToString(), false);
                }
                // Like Insert, the update goes to the container named by the form that the tag
                // resolves to.
                UpdateRequest upd = new UpdateRequest(
                    res.Results[0].container.ToString(),
                    request,
                    GetSecretKey(),
                    false);
                var ret = svc.Update(upd);
                if (ret.Success)
                {
                    ret.Message = "Register updated with success.";
                }
                return Json(ret);
            }
            return Json(res);
        }

        [Authorize]
        [ClaimRequirement("hoxrole", "wi")]
        [Route("/wi/delete/{tag}/{id}")]
        [HttpDelete]
        public IActionResult Delete(string tag, string id)
        {
            // The record is removed only after the form resolves for this profile, and it is
            // matched by its _id inside the form's container.
            SearchResult res = svc.SearchCall("Wi", "GetForm", new { tag = tag.ToLower(), hkey = GetSecretKey(), profile = GetClaim("profile") });
            if (res.Success)
            {
                return Json(svc.Delete(new SearchRequest(
                    res.Results[0].container.ToString(),
                    GetSecretKey(),
                    new { _id = id })));
            }
            return Json(res);
        }

        //*** ADM ONLY

        [Authorize]
        [ClaimRequirement("role", "admin")]
        [Route("/wi/add")]
        public IActionResult AddShi([FromBody] dynamic request)
        {
            // These fields are set on the server and overwrite any values the client sent.
            request.author = GetClaim("name");
            // The tag is derived from the title by dropping spaces and lowercasing, so "Sales
            // Report" becomes "salesreport". Featured and SearchByTag later match on this tag.
            request.tag = request.title.ToString().Replace(" ", "").ToLower();
            request.country = "IE";
            // New entries start unapproved, under area "wi".
            request.approved = false;
            request.area = "wi";
            var ret = svc.Add(new InsertRequest("hoxshi", request, GetSecretKey()));
            if (ret.Success)
            {
                ret.Message = "The new interface has been created.";
            }
            return Json(ret);
        }


    }
}
