using System.IO;
using Microsoft.Extensions.Configuration;
using RalsaFen.Client;
using RalsaFen.Client.Common;

namespace RalsaFen.Cli
{
    /// <summary>
    /// Hands out the commands by name. The settings, the client factory and the IHo are shared by
    /// every MegaFactory, so what login or environment change holds for the commands after them.
    /// </summary>
    public class MegaFactory
    {
        private static IConfiguration config;
        private static IFactory fac;
        internal static IHo ho;

        public MegaFactory()
        {
            if (config != null) return;
            // ralsafen.settings.json of the working directory, as HConfig reads it, with in-memory
            // values on top for what login sets.
            config = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(Directory.GetCurrentDirectory(), "ralsafen.settings.json"), optional: true)
                .AddInMemoryCollection()
                .Build();
            fac = new Factory("http");
            BaseCmd._fac = fac;
            ho = new Ho(fac);
        }

        public ICmd Get(string name)
        {
            // The client sends its factory's secret: the one login stored in the settings.
            if (!string.IsNullOrEmpty(config["HoxDbApiSecret"])) fac.config.HoxDbApiSecret = config["HoxDbApiSecret"];
            switch (name?.ToLower())
            {
                case "welcome": return new Welcome(ho, config, fac);
                case "login": return new Login(ho, config, fac);
                case "loginweb": return new LoginWeb(ho, config, fac);
                case "quit": return new Quit(ho, config, fac);
                case "help": return new Help(ho, config, fac);
                case "clear": return new Clear(ho, config, fac);
                case "pk": return new Pk(ho, config, fac);
                case "environment": return new Environment(ho, config, fac);
                case "add": return new Add(ho, config, fac);
                case "count": return new Count(ho, config, fac);
                case "delete": return new Delete(ho, config, fac);
                case "getbyid": return new GetById(ho, config, fac);
                case "search": return new Search(ho, config, fac);
                case "list": return new List(ho, config, fac);
                case "select": return new Select(ho, config, fac);
                case "container": return new Container(ho, config, fac);
                case "profiles": return new Profiles(ho, config, fac);
                case "users": return new Users(ho, config, fac);
                case "features": return new Features(ho, config, fac);
                case "shis": return new Shis(ho, config, fac);
                case "articles": return new Articles(ho, config, fac);
                case "documents": return new Documents(ho, config, fac);
                case "customers": return new Customers(ho, config, fac);
                case "files": return new Files(ho, config, fac);
                default: return new Invalid(ho, config, fac);
            }
        }
    }
}
