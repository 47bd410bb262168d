/*
 * Plain data holder for the user, pwd, publickey and secretkey strings of an authentication call.
 */
using System.Net.Http;


namespace RalsaFen.DB.Models
{
    public class AuthRequest
    {
        public string user { get; set; }
        public string pwd { get; set; }
        public string publickey { get; set; }
        public string secretkey { get; set; }
    }
}
