using System.Net.Http;


namespace RalsaFen.DB.Models
{
    /// <summary>
    /// RalsaFen message to execute script in HoxDb
    /// </summary>
    public class ExecRequest:BasicRequest
    {

        /// <summary>
        /// RalsaFen Db SecretKey this is to ensure RalsaFen authorized to execute script in HoxDb
        /// </summary>
        public string secretkey { get; set; }

        /// <summary>
        /// Script text the data service is asked to run.
        /// </summary>
        public string cmd { get; set; }
    }
}
