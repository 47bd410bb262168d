/*
 * Serves anonymous card payment and subscription pages in two stages. ProcessCard looks up the
 * account for an alias, finds a product by id and saves a new order built from it. CustomCard,
 * CreateOrder, PayByCard and SubscribeByCard return that order as a view or as JSON. OrderByCard,
 * ConfirmPayment and ConfirmSubscription instead reload a saved order by its _id through
 * ProcessOrder. The two confirm actions then pass the amount and the posted stripeToken to
 * svc.BasicCall and set the order's Message and paid flag for the view. The alias comes either
 * from the RouteData "alias" value or from an explicit route segment.
 */
using RalsaFen.Client.Common;
using RalsaFen.Local.Api.Extensions;
using RalsaFen.Local.Api.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;

namespace RalsaFen.Local.Api.Controllers
{
    public class PayController : _baseController
    {
        public PayController(IHo client, IConfiguration config) : base(client, config)
        {
        }


        [AllowAnonymous]
        [HttpGet, Route("/Pay/Cust/{tag}/{id}")]
        [SetAliasAsync]
        public IActionResult CustomCard(string tag, string id)
        {
            HoxForm f = GetForm(RouteData.Values["alias"]?.ToString(), tag, "pages", "", false);
            // The view's ng-init calls CreateOrder with the id and tag, each passed through
            // EncodeInitArgument before being placed inside single quotes. For id "42" and tag
            // "shop" the attribute is CreateOrder('<encoded 42>','<encoded shop>').
            f.TagInit = "ng-init=\"CreateOrder('" + EncodeInitArgument(id) + "','" + EncodeInitArgument(tag) + "')\"";
            return View("Index", f);
        }

        [AllowAnonymous]
        [HttpGet, Route("/Pay/CreateOrder/{id}/{customerid?}")]
        [SetAliasAsync]
        public IActionResult CreateOrder(string id, string customerid = null)
        {
            // Each request inserts a new, non-subscription order record through ProcessCard and
            // returns it as JSON, including _id or Error.
            return Json(ProcessCard(id, RouteData.Values["alias"]?.ToString(), false, customerid));
        }

        [AllowAnonymous]
        [HttpGet, Route("/Pay/Card/{id}/{customerid?}")]
        [SetAliasAsync]
        public IActionResult PayByCard(string id, string customerid = null)
        {
            // Differs from the overload below only in where the alias comes from: route data here,
            // the URL segment there.
            return View("Card", ProcessCard(id, RouteData.Values["alias"]?.ToString(), false, customerid));
        }

        [AllowAnonymous]
        [HttpGet, Route("/Pay/Card/{alias}/{id}/{customerid?}")]
        [SetAliasAsync]
        public IActionResult PayByCard(string alias, string id, string customerid = null)
        {
            return View("Card", ProcessCard(id, alias, false, customerid));
        }

        [AllowAnonymous]
        [HttpGet, Route("/Subscribe/Card/{id}/{customerid?}")]
        [SetAliasAsync]
        public IActionResult SubscribeByCard(string id, string customerid = null)
        {
            // Passing true stores subscription on the saved order, which OrderByCard later uses to
            // choose the Subscribe view.
            return View("Subscribe", ProcessCard(id, RouteData.Values["alias"]?.ToString(), true, customerid));
        }

        [AllowAnonymous]
        [HttpGet, Route("/Subscribe/Card/{alias}/{id}/{customerid?}")]
        [SetAliasAsync]
        public IActionResult SubscribeByCard(string alias, string id, string customerid = null)
        {
            return View("Subscribe", ProcessCard(id, alias, true, customerid));
        }

        [AllowAnonymous]
        [HttpGet, Route("/Pay/Order/{id}")]
        [SetAliasAsync]
        public IActionResult OrderByCard(string id)
        {
            string secretkey;
            dynamic order = ProcessOrder(id, RouteData.Values["alias"]?.ToString(), out secretkey);
            // Only a subscription value whose string form is exactly "True" selects Subscribe; a
            // missing value (null) or any other text falls back to Card.
            return View(order.subscription?.ToString() == "True" ? "Subscribe" : "Card", order);
        }

        [AllowAnonymous]
        [HttpGet, Route("/Pay/Order/{alias}/{id}")]
        [SetAliasAsync]
        public IActionResult OrderByCard(string alias, string id)
        {
            string secretkey;
            dynamic order = ProcessOrder(id, alias, out secretkey);
            return View(order.subscription?.ToString() == "True" ? "Subscribe" : "Card", order);
        }

        [HttpPost, HttpPut, HttpGet]
        [AllowAnonymous]
        [Route("/Pay/Confirm/{id}")]
        [SetAliasAsync]
        public IActionResult ConfirmPayment(IFormCollection form, string id)
        {
            string secretkey;
            dynamic order = ProcessOrder(id, RouteData.Values["alias"]?.ToString(), out secretkey);
            // Message and paid are preset to failure so that every path short of a successful
            // charge renders the failure alert. This includes a lookup error, a skipped charge, an
            // unsuccessful result and a caught exception.
            order.Message = "<div class=\"alert alert-danger\">We were unable to process your credit card payment. Please verify your card details and try again.</div>";
            order.paid = false;

            // A non-empty Error means ProcessOrder found no account or order, so no charge is
            // tried.
            if (string.IsNullOrEmpty(order.Error?.ToString()))
            {
                try
                {
                    // The stored amount is treated as whole cents, for example 1999 for 19.99. A
                    // non-numeric or out-of-range value throws, and the catch below keeps the
                    // failure message.
                    var amountInCents = Convert.ToInt32(order.amount);
                    // Embedded CRLF pairs are stripped from the posted token before the empty
                    // check and the call.
                    var stripeToken = (form["stripeToken"].ToString()).Replace("\r\n", String.Empty);

                    // A zero or negative amount or a missing token skips the charging call
                    // entirely.
                    var chargeAttempted = amountInCents > 0 && !String.IsNullOrEmpty(stripeToken);

                    if (chargeAttempted)
                    {
                        // charge the customer
                        var r = svc.BasicCall("Wi", "ChargeStripe", new {
                            id=id
                            ,custumerid= secretkey
                            , amount = amountInCents
                            , token = stripeToken
                            , email = form["stripeEmail"].ToString()
                            , subscription = false
                        });

                        // A null result or a result with Success false leaves the preset failure
                        // message and paid false.
                        if (r != null && r.Success)
                        {
                            order.Message = "<div class=\"alert alert-success\">Thank you. Your payment was confirmed. The receipt was sent to your email.</div>";
                            order.paid = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // The Card view is returned on every outcome; only Message and paid differ.
            return View("Card", order);
        }

        [HttpPost, HttpPut, HttpGet]
        [AllowAnonymous]
        [Route("/Subscribe/Confirm/{id}")]
        [SetAliasAsync]
        public IActionResult ConfirmSubscription(IFormCollection form, string id)
        {
            string secretkey;
            dynamic order = ProcessOrder(id, RouteData.Values["alias"]?.ToString(), out secretkey);
            order.Message = "<div class=\"alert alert-danger\">We were unable to process your credit card subscription. Please verify your card details and try again.</div>";
            order.paid = false;

            if (string.IsNullOrEmpty(order.Error?.ToString()))
            {

                try
                {
                    // Same cents conversion as in ConfirmPayment; a conversion error lands in the
                    // catch and keeps the failure alert.
                    var amountInCents = Convert.ToInt32(order.amount);
                    var stripeToken = (form["stripeToken"].ToString()).Replace("\r\n", String.Empty);

                    var subscriptionAttempted = amountInCents > 0 && !String.IsNullOrEmpty(stripeToken);

                    if (subscriptionAttempted)
                    {
                        // charge the customer
                        var r = svc.BasicCall("Wi", "ChargeStripe", new
                        {
                            id = id
                            , custumerid = secretkey
                            , amount = amountInCents
                            , token = stripeToken
                            , email = form["stripeEmail"].ToString()
                            , subscription = true
                        });

                        if (r != null && r.Success)
                        {
                            order.Message = "<div class=\"alert alert-success\">Thank you. Your subscription was confirmed.</div>";
                            order.paid = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // The Subscribe view is returned whatever the result.
            return View("Subscribe", order);
        }


        /// <summary>
        /// Builds a new order from the product and account records, saves it to "hxorders" and
        /// returns it. On failure it returns an object carrying only Error. Starting from the
        /// deserialized "{}" gives a dynamic object that accepts new members.
        /// </summary>
        internal dynamic ProcessCard(string id, string alias, bool subscription=false, string customerid=null)
        {
            dynamic ret=JsonConvert.DeserializeObject("{}");
            var r = GetCustomerAccountDetailsFromAlias(alias);
            // The account must load successfully and its first result must have a non-empty
            // StripePublicKey; otherwise only Error is set and nothing is saved.
            if (r != null && r.Success && !string.IsNullOrEmpty(r.Results[0]?.StripePublicKey?.ToString()))
            {
                // The product is searched by id under the account's secret, and only the first
                // result is used.
                var lines= svc.Search(new SearchRequest("hxproducts", r.Results[0].secret.ToString(), new { id = id }));
                if (lines != null && lines.Success)
                {
                    ret.alias = alias;
                    ret.amount = lines.Results[0].amount;
                    ret.amountlbl = lines.Results[0].amountlbl;
                    ret.productid = lines.Results[0].id;
                    ret.description = lines.Results[0].description;
                    ret.StripePublicKey = r.Results[0].StripePublicKey;
                    ret.company = r.Results[0].StripeName;



                    // The currency is always "eur", whatever the product holds.
                    ret.currency = "eur";
                    ret.premessage = lines.Results[0].premessage;
                    ret.autmessage = lines.Results[0].autmessage;
                    ret.decmessage = lines.Results[0].decmessage;
                    ret.trialperiod = lines.Results[0].trialperiod;
                    ret.chargevat = lines.Results[0].chargevat;

                    ret.paid = false;
                    ret.customerid = customerid;
                    ret.subscription = subscription;

                    // The order is inserted before logo and _id are set; both are assigned only
                    // after Add returns.
                    var saved = svc.Add(new InsertRequest
                        ("hxorders", ret, r.Results[0].secret.ToString()));

                    // Falls back to the default icon path when the account has no StripeLogo.
                    ret.logo = r.Results[0].StripeLogo ?? "/images/icon.png";
                    // This _id is the value the /Pay/Order and Confirm routes later pass to
                    // ProcessOrder.
                    ret._id = saved.Result;
                }
                else
                {
                    ret.Error="Invalid product configuration.";
                }
            }
            else
            {
                ret.Error = "Invalid order/account.";
            }
            return ret;
        }


        /// <summary>
        /// Loads a saved order by _id under the account's secret. It returns Error when the account
        /// or order lookup fails and always assigns secretkey: the account secret on success, empty
        /// when the account is missing. Unlike ProcessCard, it does not check StripePublicKey.
        /// </summary>
        internal dynamic ProcessOrder(string id, string alias, out string secretkey)
        {
            dynamic ret = JsonConvert.DeserializeObject("{}");
            var r = GetCustomerAccountDetailsFromAlias(alias);
            if (r != null && r.Success)
            {
                // secretkey is set as soon as the account loads, even if the order search then
                // fails.
                secretkey =r.Results[0].secret.ToString();

                var lines = svc.Search(new SearchRequest("hxorders",  r.Results[0].secret.ToString(), new { _id = id } ));
                if (lines != null && lines.Success)
                {
                    // Replaces the empty object with the stored order, so the saved amount,
                    // subscription and messages come through; logo is added for display only.
                    ret = lines.Results[0];
                    ret.logo= r.Results[0].StripeLogo ?? "/images/icon.png";
                }
                else
                {
                    ret.Error = "Invalid product configuration.";
                }
            }
            else
            {
                ret.Error = "Invalid order/account.";
                secretkey = "";
            }
            return ret;
        }
    }
}
