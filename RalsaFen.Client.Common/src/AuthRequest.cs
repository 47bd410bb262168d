/*
 * Carries user, pwd, publickey and secretkey as plain settable properties for authentication.
 */
namespace RalsaFen.Client.Common
{
    public class AuthRequest
    {
        public string user { get; set; }
        public string pwd { get; set; }
        public string publickey { get; set; }
        public string secretkey { get; set; }
    }
}
