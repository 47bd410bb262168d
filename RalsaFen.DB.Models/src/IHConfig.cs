/*
 * Contract for the nine settable configuration strings that HConfig fills from IConfiguration, so
 * consumers can depend on the interface.
 */
namespace RalsaFen.DB.Models
{
    public interface IHConfig
    {
        string ApiSecret { get; set; }
        string DefaultMysqlServer { get; set; }
        string HoxDbApiSecret { get; set; }
        string InternationalAirport { get; set; }
        string LocalAirport { get; set; }
        string MasterMongoServer { get; set; }
        string MongoPort { get; set; }
        string MongoServer { get; set; }
        string SandboxMongoServer { get; set; }
    }
}
