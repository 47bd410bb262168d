/*
 * Request for running a command: BasicRequest's fields plus cmd text.
 */
namespace RalsaFen.Client.Common
{
    public class ExecRequest : BasicRequest
    {
        public string secretkey { get; set; }
        public string cmd { get; set; }
    }
}
