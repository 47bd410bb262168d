/*
 * A base MVC controller that other API controllers derive from, sharing claim checks, customer
 * lookups, form loading and FTP directory creation. Claim helpers read the signed-in user's
 * claims, and GetSecretKey passes the "secretkey" claim through IwCript.Decrypt before Load and
 * GetCustomerAccountDetails use it in a SearchRequest. GetForm loads a form's markup from a disk
 * cache file if one exists, and otherwise builds it with GetHtmlCssJsCombined from a search call
 * and writes it to that file. It then adds an ng-init attribute built by FormInit. The svc client
 * and config are set once in the constructor and used by every lookup.
 */
using System.Linq;
using System.Security.Claims;
using RalsaFen.Client.Common;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using RalsaFen.Local.Api.Models;
using System.IO;
using System.Net;
using System;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using RalsaFen.DB.Utils;
using Newtonsoft.Json;
using System.Text.Encodings.Web;

namespace RalsaFen.Local.Api.Controllers
{
    public class _baseController : Controller
    {
        internal IHo svc;

        internal IConfiguration config;
        public _baseController(IHo client, IConfiguration config)
        {
            this.svc = client;
            this.config = config;
        }

        /// <summary>
        /// Wraps the CSS and JS in style and script tags unless they already start with them, in
        /// any letter case. For example, css "p{}", js null and html "&lt;b/&gt;" give
        /// "&lt;style&gt;p{}&lt;/style&gt;  &lt;b/&gt;", because a null part is left unwrapped and
        /// renders as empty text.
        /// </summary>
        public string GetHtmlCssJsCombined(string css, string html, string js)
        {
            if (!string.IsNullOrEmpty(css) && !css.ToLower().StartsWith("<style>"))
            {
                css = $"<style>{css}</style>";
            }

            if (!string.IsNullOrEmpty(js) && !js.ToLower().StartsWith("<script>"))
            {
                js = $"<script>{js}</script>";
            }

            return $"{css} {js} {html}";

        }

        internal bool IsAdmin()
        {
            // Only a claim whose type is "role" and whose value is exactly "admin" counts; the
            // match is case-sensitive.
            return this.User.Claims.Any(r => r.Type == "role" & r.Value == "admin");
        }

        internal bool IsOnlyWi()
        {
            // An admin is never reported as a user who only has the "wi" profile, even if that
            // claim is also present.
            if (this.User.Claims.Any(r => r.Type == "role" & r.Value == "admin"))
            {
                return false;
            }

            return this.User.Claims.Any(r => r.Type == "profile" & r.Value == "wi");
        }

        internal bool IsOnlypWi()
        {
            // As with IsOnlyWi, the admin role takes precedence, so admins get false whatever
            // their "hoxrole" claims say.
            if (this.User.Claims.Any(r => r.Type == "role" & r.Value == "admin"))
            {
                return false;
            }

            return this.User.Claims.Any(r => r.Type == "hoxrole" & r.Value == "pwi");
        }

        internal string GetClaim(string claimname)
        {
            // If the claim type occurs more than once, only the first value is returned; if it is
            // missing, the result is null.
            var claim = this.User.Claims.FirstOrDefault(r => r.Type == claimname);

            return claim?.Value;
        }

        internal string GetSecretKey()
        {
            var decodesecretkey = this.User.Claims.FirstOrDefault(r => r.Type == "secretkey")?.Value;

            return IwCript.Decrypt(decodesecretkey, false);
        }

        internal string GetAlias()
        {
            var decodealias = this.User.Claims.FirstOrDefault(r => r.Type == "alias")?.Value;

            return IwCript.Decrypt(decodealias, false);
        }

        internal object Load(string container)
        {
            // Searches the given container with the user's decrypted secret key and returns only
            // the Results part of the response.
            return svc.Search(new SearchRequest(container, GetSecretKey())).Results;
        }

        internal SearchResult GetCustomerAccountDetails()
        {
            // Each of the four customer lookups queries "hoxcustomers" with the "HoxDbApiSecret"
            // config value and one filter field. This one filters on the caller's own decrypted
            // secret key, while the overloads below take the public key, alias or secret as an
            // argument.
            var request = new SearchRequest("hoxcustomers", this.config["HoxDbApiSecret"], new
            {
                secret = GetSecretKey()
            }, null);

            return this.svc.Search(request);
        }

        internal SearchResult GetCustomerAccountDetailsFromPk(string publickey)
        {
            var request = new SearchRequest("hoxcustomers", this.config["HoxDbApiSecret"], new
            {
                pk = publickey
            }, null);

            return this.svc.Search(request);
        }

        internal SearchResult GetCustomerAccountDetailsFromAlias(string alias)
        {
            var request = new SearchRequest("hoxcustomers", this.config["HoxDbApiSecret"], new
            {
                id = alias
            }, null);

            return this.svc.Search(request);
        }

        internal SearchResult GetCustomerAccountDetailsFromSecret(string secret)
        {
            var request = new SearchRequest("hoxcustomers", this.config["HoxDbApiSecret"], new
            {
                secret = secret
            }, null);

            return this.svc.Search(request);
        }


        public ClaimsPrincipal GetPrincipal(string token)
        {
            try
            {
                JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();

                // ReadToken only parses the text; a string that is not a JWT yields null here, and
                // the method returns null before any validation is done.
                JwtSecurityToken jwtToken = tokenHandler.ReadToken(token) as JwtSecurityToken;

                if (jwtToken == null)
                    return null;

                // The signing key is the base64-decoded "symkey" config value, so a missing or
                // malformed setting throws and ends in the catch below.
                byte[] symmetricKey = Convert.FromBase64String(this.config["symkey"]);

                var validationParameters = new TokenValidationParameters()
                {
                    RequireExpirationTime = true,
                    ValidateIssuer = true,
                    ValidIssuer= "www.tokenissuer.example",
                    ValidateAudience = false,
                    IssuerSigningKey = new SymmetricSecurityKey(symmetricKey)
                };

                SecurityToken securityToken;
                // An expired token, a wrong issuer or a bad signature makes ValidateToken throw,
                // so every failure reaches the caller as a null principal.
                var principal = tokenHandler.ValidateToken(token, validationParameters, out securityToken);

                return principal;
            }
            catch (Exception)
            {
                return null;
            }
        }


        internal void EncriptPwd(dynamic request)
        {
            try
            {
                // A password that already ends in "==" is left as it is and not encrypted a second
                // time. Any exception, such as a request without a pwd member, leaves the request
                // unchanged.
                if (request.pwd != null && !request.pwd.ToString().EndsWith("=="))
                {
                    request.pwd = IwCript.Encrypt(request.pwd.ToString(), false);
                }
            }
            catch
            {
            }
        }

        internal Models.HoxForm GetForm(string alias, string tag, string area, string user = "", bool update = false)
        {
            Models.HoxForm form = new Models.HoxForm()
            {
                Html = @"<div class=""mx-auto""><div class=""Woo-SubTitle"">Sorry the interface you are looking for are not available.</div></div>"
            };

            if (!string.IsNullOrEmpty(alias))
            {
                string cachePath = GetFormCachePath(alias, tag);
                // An alias or tag that resolves to a path outside the working directory yields no
                // cache path, and the placeholder "not available" form is returned.
                if (cachePath == null)
                {
                    return form;
                }

                // The cache file is read only when update is false; passing update as true always
                // fetches from the service and rewrites the file.
                if (!update && System.IO.File.Exists(cachePath))
                {
                    using (StreamReader r = new StreamReader(cachePath))
                    {
                        // read file as a string
                        string strFile = r.ReadToEnd();

                        // deserialize JSON from the file contents
                        Models.HoxForm formhx = Newtonsoft.Json.JsonConvert.DeserializeObject
                                                    <Models.HoxForm>(strFile);

                        // TagInit and Alias are set again on every request, because they depend on
                        // the area and user of this call, not on what was cached.
                        formhx.TagInit = FormInit(alias, tag, area, user);
                        formhx.Alias = alias;

                        return formhx;
                    }
                }
                else
                {
                    using (SearchResult result = this.svc.SearchCall("Wi", "GetFormFromAlias", new { id = alias, tag = tag.ToLower(), user = "" }, false, false))
                    {
                        // Only a form that was found is cached, so a failed lookup is tried
                        // again on the next request.
                        if (result != null && result.Success)
                        {
                            // Only the first result row is used; its css, html and js fields may
                            // be absent and are then passed as null.
                            dynamic row = result.Results[0];
                            form.Html = GetHtmlCssJsCombined(row.css?.ToString(), row.html?.ToString(), row.js?.ToString());
                            // The file is written before TagInit and Alias are assigned to this
                            // form object.
                            System.IO.File.WriteAllText(cachePath, Newtonsoft.Json.JsonConvert.SerializeObject(form));
                        }

                        form.TagInit = FormInit(alias, tag, area, user);
                        form.Alias = alias;
                    }
                }
            }

            return form;
        }

        internal static string EncodeInitArgument(string value)
        {
            // Applies JavaScript string escaping first, then HTML escaping, because the value ends
            // up inside a quoted JS string literal that itself sits inside an HTML attribute. A
            // null value becomes an empty string, so the call renders as CreateOrder('', ...).
            return HtmlEncoder.Default.Encode(JavaScriptEncoder.Default.Encode(value ?? string.Empty));
        }

        /// <summary>
        /// The form's ng-init: the values are encoded for a JS string in a quoted attribute, and
        /// the broker's user and password stay on the server.
        /// </summary>
        private static string FormInit(string alias, string tag, string area, string user)
        {
            // The "pages" area gets a two-argument Setup call. Any other area gets a
            // three-argument Setup call followed by StartMqtt, with the alias as the last
            // StartMqtt argument.
            return area == "pages" ? $"ng-init=\"Setup('{EncodeInitArgument(alias)}', '{EncodeInitArgument(tag)}')\""
                : $"ng-init=\"Setup('{EncodeInitArgument(tag)}','{EncodeInitArgument(user)}','Y');StartMqtt('topic','test', '', '','{EncodeInitArgument(alias)}');\"";
        }

        private static string GetFormCachePath(string alias, string tag)
        {
            string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory());
            // The trailing separator makes the prefix check reject sibling folders whose names
            // only begin with the base directory's name.
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            // For alias "a" and tag "b" the path is "<cwd>/a-b.hx". An alias such as "../x"
            // resolves to a path above the working directory, fails the prefix check and gives
            // null.
            string path = Path.GetFullPath(Path.Combine(baseDir, $"{alias}-{tag}.hx"));

            return path.StartsWith(prefix, StringComparison.Ordinal) ? path : null;
        }


        internal async Task CreateDir(string alias)
        {
            try
            {
                // Get the object used to communicate with the server.
                WebRequest request = WebRequest.Create("ftp://" + this.config["ftpip"] + "/" + alias);
                request.Method = WebRequestMethods.Ftp.MakeDirectory;

                request.Credentials = new NetworkCredential(this.config["ftpuser"], this.config["ftppwd"]);

                (await request.GetResponseAsync()).Dispose();
            }
            catch (Exception)
            {
                //ignore
            }
        }

        internal async Task CreatePrivateFtpDir(string alias)
        {
            try
            {
                // Get the object used to communicate with the server.
                WebRequest request = WebRequest.Create("ftp://" + this.config["privateftpip"] + "/" + alias);
                request.Method = WebRequestMethods.Ftp.MakeDirectory;

                request.Credentials = new NetworkCredential(this.config["privateftpuser"], this.config["privateftppwd"]);

                (await request.GetResponseAsync()).Dispose();
            }
            catch (WebException)
            {
            }
        }
    }
}
