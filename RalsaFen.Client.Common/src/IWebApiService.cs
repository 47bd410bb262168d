namespace RalsaFen.Client.Common
{
    /// <summary>
    /// The list of the method expected to be implemented
    /// </summary>
    public interface IWebApiService
    {
        /// <summary>
        /// Starts listening on the given IP address and port.
        /// </summary>
        void Start(string ip, int port);
    }
}
