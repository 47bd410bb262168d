/*
 * Serves the App pages and their JSON endpoints: anonymous actions for login, registration and
 * token sign-in, and cookie-authenticated actions that load a form by tag and read or write its
 * records. Actions marked SetAliasAsync read the alias from route data even when their route has
 * no alias segment. Sign-in turns a backend token into a claims principal and stores it in the
 * "Cookies" scheme for 24 hours. Later calls pass the profile claim and GetSecretKey() to the
 * backend. Insert, Update and Delete first fetch the form by tag to learn which container holds
 * its records.
 */
using RalsaFen.Client.Common;
using RalsaFen.Local.Api.Extensions;
using RalsaFen.Local.Api.Models;
using RalsaFen.Local.Api.Resources;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace RalsaFen.Local.Api.Controllers
{
  [Route("App")]
  public class AppController : _baseController
  {
    public AppController(IHo client, Microsoft.Extensions.Configuration.IConfiguration config) : base(client, config)
    {
    }
    /// <summary>
    /// Signed-in users get the Index view for the tag. Anyone else gets the Login view pre-filled
    /// with the alias and tag, which Auth later uses to build the return path.
    /// </summary>
    [AllowAnonymous]
    [HttpGet]
    [Route("{tag}")]
    [SetAliasAsync]
    public IActionResult SubdomainTagPublicPage(string tag)
    {
      if (User.Identity.IsAuthenticated)
      {
        return View("Index", GetForm(RouteData.Values["alias"]?.ToString(), tag, "app", GetClaim("name")));
      }
      return View("Login", new PWiForm { Alias = RouteData.Values["alias"]?.ToString(), Tag = tag });
    }

    [AllowAnonymous]
    [HttpGet]
    [Route("update/{alias}/{tag}")]
    public IActionResult UpdatePublicPage(string alias, string tag)
    {
      // Calls the five-argument GetForm with a trailing true and discards its result. The action
      // only returns the text {} serialized as JSON.
      GetForm(alias, tag, "app", GetClaim("name"),true);
      return Json("{}");
    }

    /// <summary>
    /// A literal segment outranks a parameter in ASP.NET Core routing, so /App/x/Login reaches this
    /// action rather than AliasPublicPage.
    /// </summary>
    [AllowAnonymous]
    [HttpGet]
    [Route("{tag}/Login")]
    [SetAliasAsync]
    public IActionResult AliasLogin(string tag)
    {
      return View("Login", new PWiForm { Alias = RouteData.Values["alias"]?.ToString(), Tag = tag });
    }

    [AllowAnonymous]
    [HttpGet]
    [Route("Register")]
    [SetAliasAsync]
    public IActionResult Register()
    {
      return View("Register", new PWiForm { Alias = RouteData.Values["alias"]?.ToString() });
    }
    /// <summary>
    /// Forwards the raw body through NewDocFromAlias as a new document in the hoxusers container
    /// for the current alias, and returns the backend result unchanged.
    /// </summary>
    [AllowAnonymous]
    [HttpPost, HttpPut]
    [Route("Register")]
    [SetAliasAsync]
    public object RegisterNewUserAccount([FromBody]dynamic request)
    {
      // The null checks run inside a try because dynamic binding can throw. Any exception yields
      // the same failure, marked by a trailing period.
      try
      {
        if (RouteData.Values["alias"]?.ToString() == null || request == null)
        {
          return new { Success = false, Error = "Invalid request" };
        }
      }
      catch
      {
        return new { Success = false, Error = "Invalid request." };
      }
      return svc.BasicCall("Wi", "NewDocFromAlias",
        new { document = new { doc = request, container = "hoxusers" },
        alias = RouteData.Values["alias"]?.ToString() }, false, false);
    }

    /// <summary>
    /// Here the second segment picks the form and the first only drives the page mode. For example,
    /// /App/AdminLogin/Orders loads form "orders", sets IsLoginPage because "adminlogin" ends with
    /// "login", and emits SetTag('AdminLogin').
    /// </summary>
    [AllowAnonymous]
    [HttpGet]
    [Route("{tag}/{login}")]
    [SetAliasAsync]
    public IActionResult AliasPublicPage(string tag, string login)
    {
      var form = GetForm(RouteData.Values["alias"]?.ToString(), login.ToLower(), "app");
      if (tag.ToLower().EndsWith("login"))
      {
        form.IsLoginPage = true;
      }
      form.TagInit = "ng-init=SetTag('" + EncodeStringLiteral(tag) + "')";
      return View("Index", form);
    }

    private static string EncodeStringLiteral(string value)
    {
      return JavaScriptEncoder.Default.Encode(value ?? string.Empty).Replace(" ", "\\u0020");
    }
   
    [AllowAnonymous]
    [HttpPut, HttpPost]
    [Route("{tag}/Auth")]
    [SetAliasAsync]
    public async Task<AuthResponse> Auth([FromBody] AuthRequest request, string tag)
    {
      // Reading request.user throws when the body is missing, so the catch returns the variant
      // ending in a period.
      try
      {
        if (string.IsNullOrEmpty(RouteData.Values["alias"]?.ToString()) ||
          string.IsNullOrEmpty(request.user) || string.IsNullOrEmpty(request.pwd))
        {
          return new AuthResponse { Success = false, Error = "Invalid request" };
        }
      }
      catch
      {
        return new AuthResponse { Success = false, Error = "Invalid request." };
      }
      // The backend checks the credentials against the alias with role pwi and returns a token
      // when they match.
      var auth = svc.AuthCall("Wi", "LoginFromAlias", new
        { alias = RouteData.Values["alias"]?.ToString(), request, role = "pwi" }, false, false);
      if (auth.Success)
      {
        // A null principal means the token yielded no claims, so no cookie is issued.
        var principal = GetPrincipal(auth.Token);
        if (principal == null)
        {
          return new AuthResponse { Success = false, Error = "Invalid auth token, please try again." };
        }
        // A non-empty authentication type ("password") is what makes the new identity report
        // IsAuthenticated as true.
        var identity = new ClaimsIdentity(principal.Claims, "password");
        // 1440 minutes is 24 hours, counted from DateTime.Now.
        await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(identity),
          new AuthenticationProperties { ExpiresUtc = DateTime.Now.AddMinutes(1440) });
        // On success the response carries /App/{tag} as the page to show next.
        auth.Result = "/App/" + tag;
      }
      return auth;
    }

    [AllowAnonymous]
    [HttpGet]
    [Route("Token/{tag}/{token}")]
    [SetAliasAsync]
    public async Task<IActionResult> TokenAuth(string tag, string token)
    {
      // A missing alias or token renders Login without a model.
      try
      {
        if (string.IsNullOrEmpty(RouteData.Values["alias"]?.ToString()) ||
        string.IsNullOrEmpty(token))
        {
          return View("Login");
        }
      }
      catch
      {
        return View("Login");
      }
      var principal = GetPrincipal(token);
      // Only an identity that already reports authenticated is re-signed into the cookie. A null
      // or unauthenticated principal falls back to Login.
      if (principal != null && principal.Identity.IsAuthenticated)
      {
        var identity = new ClaimsIdentity(principal.Claims, "password");
        await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(identity),
            new AuthenticationProperties { ExpiresUtc = DateTime.Now.AddMinutes(1440) });

        return View("Index", GetForm(RouteData.Values["alias"]?.ToString(), tag, "app"));
      }
      else
      {
        return View("Login");
      }
    }
    /// <summary>
    /// Ends the cookie session and redirects to the tag's login page, for example
    /// /App/orders/Login.
    /// </summary>
    [Authorize]
    [ClaimRequirement("hoxrole", "pwi")]
    [Route("{tag}/Logout")]
    [SetAliasAsync]
    public async Task<IActionResult> Logout(string tag)
    {
      await HttpContext.SignOutAsync("Cookies");
      return Redirect("/App/" + tag + "/Login");
    }
    /// <summary>
    /// Redirects back to the custom public page, for example /App/AdminLogin/orders, which shows
    /// its login mode again.
    /// </summary>
    [Authorize]
    [ClaimRequirement("hoxrole", "pwi")]
    [Route("{tag}/{login}/Logout")]
    [SetAliasAsync]
    public async Task<IActionResult> CustomLogout(string tag, string login)
    {
      await HttpContext.SignOutAsync("Cookies");
      return Redirect("/App/" + tag + "/" + login);
    }
    /// <summary>
    /// Looks up the form by lower-cased tag for the caller's profile claim and returns the first
    /// result. Its css, html and js are merged into html, and js and css are cleared, so the client
    /// receives a single markup field.
    /// </summary>
    [Authorize]
    [ClaimRequirement("hoxrole", "pwi")]
    [Route("getform/{tag}")]
    public object GetForm(string tag)
    {
      try
      {
        var res = svc.SearchCall("Wi", "GetForm",
         new { tag = tag.ToLower(), secretKey = GetSecretKey(), userLogin = GetClaim("profile") }, false, false);


        if (res != null && res.Success)
        {
          dynamic r = res.Results;

          r[0].html = GetHtmlCssJsCombined(r[0].css?.ToString(), r[0].html?.ToString(), r[0].js?.ToString());
          r[0].js = null;
          r[0].css = null;
          return Json(new { success = true, form = r[0] });
        }

        return Json(new { success = false, message =
          "The app you are looking for aren't available or you may don't have permission to access it." });
      }
      catch
      {
        return Json(new { success = false, message =
          "The app you are looking for aren't available or you may don't have permission to access it." });
      }
    }
    /// <summary>
    /// Works like GetForm and adds the records of the form's container, filtered by the optional
    /// body.
    /// </summary>
    [Authorize]
    [ClaimRequirement("hoxrole", "pwi")]
    [Route("getform/{tag}/true")]
    public object GetFormWithData(string tag, [FromBody]dynamic filter = null)
    {
      try
      {
        var res = svc.SearchCall("Wi", "GetForm",
         new { tag = tag.ToLower(), secretKey = GetSecretKey(), userLogin = GetClaim("profile") }, false, false);


        if (res != null && res.Success)
        {
          dynamic r = res.Results;

          r[0].html = GetHtmlCssJsCombined(r[0].css?.ToString(), r[0].html?.ToString(), r[0].js?.ToString());
          r[0].js = null;
          r[0].css = null;
          // A null filter becomes an empty object, so the search runs with no criteria.
          if(filter == null)
          {
            filter = new { };
          }
          return Json(new
          {
            success = true,
            form = r[0],
            data = svc.Search(new RalsaFen.Client.Common.SearchRequest(r[0].container.ToString(), GetSecretKey(), filter)).Results
          });
        }

        return Json(new { success = false, message =
          "The app you are looking for aren't available or you may don't have permission to access it." });
      }
      catch
      {
        return Json(new { success = false, message =
          "The app you are looking for aren't available or you may don't have permission to access it." });
      }
    }


    /// <summary>
    /// Searches the named container directly with the caller's secret key, and a missing body means
    /// no criteria. A failed search returns null instead of JSON.
    /// </summary>
    [Authorize]
    [ClaimRequirement("hoxrole", "pwi")]
    [Route("list/{container}")]
    public object List(string container, [FromBody]object parameters)
    {
      if (parameters == null)
      {
        parameters = new { };
      }

      var found = svc.Search(new SearchRequest(container: container, secretkey: GetSecretKey(),
        document: parameters));
      if (found.Success)
      {
        return Json(found.Results);
      }
      return null;
    }

    [Authorize]
    [ClaimRequirement("hoxrole", "pwi")]
    [Route("insert/{tag}")]
    [HttpPut]
    public IActionResult Insert(string tag, [FromBody]dynamic request)
    {
      // The form lookup supplies the target container. When it fails, the lookup result itself is
      // returned as the response.
      var form = svc.SearchCall("Wi", "GetForm",
        new { tag = tag.ToLower(), secretKey = GetSecretKey(), userLogin = GetClaim("profile") }, false, false);
      if (form.Success)
      {
        EncriptPwd(request);
        var res = svc.Add(new InsertRequest(form.Results[0].container.ToString(), request, GetSecretKey()));
        if (res.Success)
        {
          res.Message = "Register inserted with success.";
        }
        // The backend result is returned with its message replaced only on success.
        return Json(res);
      }
      else
      {
        return Json(form);
      }
    }
    [Authorize]
    [ClaimRequirement("hoxrole", "pwi")]
    [Route("update/{tag}")]
    [HttpPut]
    public IActionResult Update(string tag, [FromBody]dynamic request)
    {
      // Same flow as Insert, but the body goes to Update with the container taken from the first
      // form result.
      var form = svc.SearchCall("Wi", "GetForm",
        new { tag = tag.ToLower(), secretKey = GetSecretKey(), userLogin = GetClaim("profile") }, false, false);
      if (form.Success)
      {
        EncriptPwd(request);
        var res = svc.Update(new UpdateRequest(form.Results[0].container.ToString(), request, GetSecretKey(), false));
        if (res.Success)
        {
          res.Message = "Register updated with success.";
        }
        return Json(res);
      }
      else
      {
        return Json(form);
      }
    }
    [Authorize]
    [ClaimRequirement("hoxrole", "pwi")]
    [Route("delete/{tag}/{id}")]
    [HttpDelete]
    public IActionResult Delete(string tag, string id)
    {
      // Deletes from the form's container whatever matches the id field, for example {"id":"42"}
      // for /App/delete/orders/42.
      var form = svc.SearchCall("Wi", "GetForm",
        new { tag = tag.ToLower(), secretKey = GetSecretKey(), userLogin=GetClaim("profile") }, false, false);
      if (form.Success)
      {
        return Json(svc.Delete(new SearchRequest(form.Results[0].container.ToString(),
          GetSecretKey(), new { id })));
      }
      return Json(form);
    }
  }
}
