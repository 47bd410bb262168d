/*
 * Builds and runs the local web host. Settings come from appsettings.json beside the executable,
 * then from command-line arguments. Requests go through MVC with Newtonsoft JSON and cookie
 * authentication, and each Ho client is built on one shared HTTP factory.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Serialization;
using RalsaFen.Client;
using RalsaFen.Client.Common;

namespace RalsaFen.Local.Api
{
    /// <summary>
    /// The local web API: MVC with 007's views on Kestrel, at the loopback URL of appsettings.json.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, WebRootPath = Path.Combine(AppContext.BaseDirectory, "wwwroot") });
            builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true);
            // Added after the JSON file, so a command-line value overrides the same key from
            // appsettings.json.
            builder.Configuration.AddCommandLine(args);
            // The controllers read the token's claims by their short names (role, name, ...).
            JwtSecurityTokenHandler.DefaultMapInboundClaims = false;
            // DefaultContractResolver keeps property names as declared instead of camel-casing
            // them.
            builder.Services.AddControllersWithViews().AddNewtonsoftJson(o => o.SerializerSettings.ContractResolver = new DefaultContractResolver());
            // Unauthenticated requests to protected actions are redirected to /Wi/Login.
            builder.Services.AddAuthentication("Cookies").AddCookie("Cookies", o => o.LoginPath = "/Wi/Login");
            // One Factory, and so one HTTP client, serves the whole process. Each IHo resolved
            // from the container wraps that same factory.
            builder.Services.AddSingleton<IFactory>(_ => new Factory("http"));
            builder.Services.AddTransient<IHo>(sp => new Ho(sp.GetRequiredService<IFactory>()));

            var app = builder.Build();
            app.UseStaticFiles();
            app.UseRouting();
            // Sits between routing and authorization, so the user is known before the
            // authorization rules run.
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
            app.Run();
        }
    }
}
