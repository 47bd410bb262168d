/*
 * Holds connection and setting strings for the data layer behind IHConfig. The IConfiguration
 * constructor copies nine top-level keys whose names match the properties, and a key that is
 * absent leaves its property null. The parameterless constructor leaves every property null for
 * manual assignment.
 */
using Microsoft.Extensions.Configuration;

namespace RalsaFen.DB.Models
{
    public class HConfig:IHConfig
    {
        public HConfig(IConfiguration config)
        {
            MasterMongoServer = config["MasterMongoServer"];
            MongoServer = config["MongoServer"];
            ApiSecret = config["ApiSecret"];
            HoxDbApiSecret = config["HoxDbApiSecret"];
            DefaultMysqlServer = config["DefaultMysqlServer"];
            InternationalAirport = config["InternationalAirport"];
            LocalAirport = config["LocalAirport"];
            SandboxMongoServer = config["SandboxMongoServer"];
            // The port is kept as the raw configuration string, so any numeric use has to parse
            // it.
            MongoPort = config["MongoPort"];
        }
        public HConfig()
        {
        }

        public string MasterMongoServer { get; set; }
        public string MongoServer { get; set; }
        public string ApiSecret { get; set; }
        public string HoxDbApiSecret { get; set; }
        public string DefaultMysqlServer { get; set; }
        public string InternationalAirport { get; set; }
        public string LocalAirport { get; set; }
        public string SandboxMongoServer { get; set; }
        public string MongoPort { get; set; }
    }
}
