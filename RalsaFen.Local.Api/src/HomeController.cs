/*
 * Serves the site's page views and handles a form file upload authorised by a secret header. Index
 * reads the route values "startaction" and "startpage" to choose between rendering a view,
 * redirecting to SubdomainTagPublicPage, or showing NotFound. CdnSecretUpload first resolves a
 * customer account from the secret. It then ensures an FTP directory for that customer's alias,
 * records the file in "hoxprivateimages" through svc, and stores the bytes over FTP STOR at
 * alias/fileName.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using RalsaFen.Client.Common;
using RalsaFen.Local.Api.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Local.Api.Controllers
{
    public class HomeController : _baseController
    {
        public HomeController(IHo client, IConfiguration config) : base(client, config) { }

        [Extensions.SetCustomerAsync]
        public IActionResult Index()
        {
            // A null or empty "startaction" falls through to the NotFound view.
            if (!string.IsNullOrEmpty(RouteData.Values["startaction"]?.ToString()))
            {
                // The comparison is case-sensitive, so "home" takes the redirect branch instead.
                if (RouteData.Values["startaction"].ToString().Equals("Home")) {
                    return View(RouteData.Values["startpage"]?.ToString());
                }
                // For example, startaction "news" and startpage "x" redirect with tag=news and
                // alias=x.
                return RedirectToAction("SubdomainTagPublicPage", new RouteValueDictionary(new { tag = RouteData.Values["startaction"]?.ToString(), action = "SubdomainTagPublicPage", alias = RouteData.Values["startpage"]?.ToString() }));
            }
            return View("NotFound");
        }

        /// <summary>
        /// Each request has its own WebClient, which takes the FTP credentials for its upload.
        /// </summary>
        private WebClient client = new WebClient();

        [HttpPost]
        public async Task<IActionResult> CdnSecretUpload([FromForm] IFormFile file, [FromHeader] string secret)
        {
            // Each rejection below returns 200 OK with the same generic error, so callers must
            // check BasicResponse.Error rather than the status code.
            if (file.Length == 0)
            {
                return Ok(new BasicResponse { Error = "Invalid request" });
            }

            client.Credentials = new NetworkCredential(config["privateftpuser"], config["privateftppwd"]);

            if (string.IsNullOrEmpty(secret))
            {
                return Ok(new BasicResponse { Error = "Invalid request" });
            }

            var customerResult = GetCustomerAccountDetailsFromSecret(secret);
            if (!customerResult.Success)
            {
                return Ok(new BasicResponse { Error = "Invalid request" });
            }

            // Runs before the file name is checked, so the alias directory is created even when
            // the name is later rejected.
            await CreatePrivateFtpDir(customerResult.Results[0].alias.ToString());

            string fileName = UploadFileName(file.FileName);
            if (string.IsNullOrEmpty(fileName))
            {
                return Ok(new BasicResponse { Error = "Invalid request" });
            }

            string alias = customerResult.Results[0].alias.ToString();
            string fileUri = alias + "/" + fileName;
            
            // The limit is in bytes: 4,999,999 is accepted, while 5,000,000 or more gives the size
            // error.
            if(file.Length > 0 && file.Length < 5000000)
            {
                using (var ms = new MemoryStream())
                {
                    await file.CopyToAsync(ms);
                    // The record stores the client's raw file name, while the uri uses the cleaned
                    // name.
                    svc.Add(new InsertRequest("hoxprivateimages", new { file = file.FileName, content_type = file.ContentType, uri = fileUri }, secret, false));
                    try
                    {
                        // Only the file name is percent-encoded, so "my pic.jpg" is sent as
                        // "my%20pic.jpg".
                        client.UploadData("ftp://" + config["privateftpip"] + "/" + alias + "/" + Uri.EscapeDataString(fileName), "STOR", ms.ToArray());
                    }
                    catch (Exception)
                    {
                        return Ok(new BasicResponse { Error = "Invalid request" });
                    }

                }
            }
            else
            {
                return Ok(new BasicResponse { Error = $"File {file.FileName} exceeds the size limit of 5mb ({file.Length})" });
            }

            return Ok(new BasicResponse { Success = true, Message = $"File uploaded, total size: {file.Length}" });
        }

        private static string UploadFileName(string fileName)
        {
            // Keeps the text after the last slash or backslash, so "photos\\cat.jpg" gives
            // "cat.jpg". A null name becomes "", which the caller rejects.
            var name = (fileName ?? string.Empty).Split('/', '\\').Last().Trim();
            // Names such as ".." (from "a/..") or those containing control characters return "",
            // so the upload is refused.
            if (name == "." || name == ".." || name.Any(char.IsControl))
            {
                return string.Empty;
            }
            return name;
        }

        [HttpGet]
        [Route("/home/feed/{page}")]
        public async Task<object> Feed(string page)
        {
            // Returns a new SearchResult whatever the page value.
            return new SearchResult();
        }

        public IActionResult Compare()
        {
            return View();
        }

        public IActionResult Terms()
        {
            return View();
        }

        public IActionResult Countdown()
        {
            return View();
        }

        public IActionResult Benefits()
        {
            return View();
        }

        public IActionResult Pricing()
        {
            return View();
        }

        public IActionResult Tools()
        {
            return View();
        }

        public IActionResult Platform()
        {
            return View();
        }

        public IActionResult Error()
        {
            return View();
        }
    }
}
