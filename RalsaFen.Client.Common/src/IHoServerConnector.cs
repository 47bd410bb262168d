/*
 * Declares a client that sends a request object to a named root or controller and action or
 * endpoint and returns the reply as BasicResponse, SearchResult, AuthResponse or any T, either
 * directly or as a Task. It also exposes its IMQConn, can be rebuilt for a storage, config and
 * url, and subscribes handlers to RabbitMQ deliveries.
 */
using System;
using RabbitMQ.Client.Events;
using System.Threading.Tasks;

namespace RalsaFen.Client.Common
{
    public interface IHoServerConnector
    {
        IMQConn svc { get; set; }
        BasicResponse BasicCall(string root, string action, object request, bool checkStorage = true, bool checkSecret = true);
        SearchResult SearchCall(string root, string action, object request, bool checkStorage = true, bool checkSecret = true);
        AuthResponse AuthCall(string root, string action, object request, bool checkStorage = true, bool checkSecret = true);
        IHoServerConnector Reset(StorageType storage, HConfig config, string url);
        void Dispose();
        Task<T> RunAsync<T>(string controller, string endpoint, object request, bool checkStorage = true, bool checkSecret = true);
        T Run<T>(string controller, string endpoint, object request, bool checkStorage = true, bool checkSecret = true);
        /// <summary>
        /// exchangeType defaults to fanout and autoAck to false here, while ReadQueueToEvent below
        /// defaults autoAck to true.
        /// </summary>
        void ReadToEvent(string exchange, string queue, string vhost, EventHandler<BasicDeliverEventArgs> handler, string exchangeType = "fanout", bool autoAck = false);
        void ReadQueueToEvent(string queue, string vhost, EventHandler<BasicDeliverEventArgs> handler, bool autoAck = true);
    }
}
