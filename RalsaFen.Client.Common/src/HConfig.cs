/*
 * Builds client settings from a JSON file in the working directory, from three IConfiguration
 * keys, or from built-in defaults; CheckConfig falls back to NewConfig when the file is absent,
 * and both fill InstanceId from the first active network adapter's hardware address.
 */
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace RalsaFen.Client.Common
{
    /// <summary>
    /// Client settings, read from ralsafen.settings.json in the working directory, from
    /// IConfiguration, or built from defaults.
    /// </summary>
    public class HConfig
    {
        private const string cfile = "ralsafen.settings.json";
        private const string mqDomain = "mq.example";
        private const string httpDomain = "https://db.example";


        public HConfig()
        {
        }

        /// <summary>
        /// Only these three keys are read; a missing key leaves its property null, and the sandbox
        /// URLs, InstanceId and HoxAlias stay null.
        /// </summary>
        public HConfig(IConfiguration config)
        {
            DefaultHoxDbSvcUrl = config["DefaultHoxDbSvcUrl"];
            DefaultHoxMqSvcUrl = config["DefaultHoxMqSvcUrl"];
            HoxDbApiSecret = config["HoxDbApiSecret"];
        }

        /// <summary>
        /// An existing file is used as-is apart from an empty InstanceId; without the file,
        /// NewConfig gets its default empty secret.
        /// </summary>
        public static HConfig CheckConfig()
        {
            if (!File.Exists(Path.Combine(Directory.GetCurrentDirectory(), cfile)))
                return NewConfig();
            var c = JsonConvert.DeserializeObject<HConfig>(File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(),
                cfile)));
            if (string.IsNullOrEmpty(c.InstanceId)) c.InstanceId = GetMac();
            return c;
        }


        public static HConfig NewConfig(string currentSecret = "")
        {
            return new HConfig
            {
                DefaultHoxDbSvcUrl = httpDomain,
                DefaultHoxMqSvcUrl = mqDomain,
                SandboxHoxDbSvcUrl = httpDomain.Replace("https://JFK", "http://DUB"),
                SandboxHoxMqSvcUrl = mqDomain.Replace("mq00", "mq01"),
                InstanceId = GetMac(),
                HoxDbApiSecret = currentSecret
            };
        }

        /// <summary>
        /// Returns the first interface reported Up, as PhysicalAddress.ToString gives it (hex
        /// digits without separators), or null when none is Up.
        /// </summary>
        private static string GetMac()
        {
            return
                (from nic in NetworkInterface.GetAllNetworkInterfaces()
                    where nic.OperationalStatus == OperationalStatus.Up
                    select nic.GetPhysicalAddress().ToString()
                ).FirstOrDefault();
        }

        public string DefaultHoxDbSvcUrl { get; set; }
        public string SandboxHoxDbSvcUrl { get; set; }
        public string DefaultHoxMqSvcUrl { get; set; }
        public string SandboxHoxMqSvcUrl { get; set; }
        public string InstanceId { get; set; }
        public string HoxDbApiSecret { get; set; }
        public string HoxAlias { get; set; }
    }
}
