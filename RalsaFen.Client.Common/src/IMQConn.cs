/*
 * Declares a RabbitMQ wrapper exposing its channel, settable reply state, a Get returning an
 * object, and subscriptions passing deliveries to an event handler.
 */
using System;

using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace RalsaFen.Client.Common
{
    public interface IMQConn
    {
        bool HasResponse { get; set; }
        object Response { get; set; }
        IModel ch { get; set; }
        void Dispose();
        object Get(string queue, string content);
        void ReadMessage(string exchange, string queue, string vhost, EventHandler<BasicDeliverEventArgs> handler, string exchangeType="fanout", bool autoAck=false);
        /// <summary>
        /// autoAck defaults to false here, unlike ReadQueueToEvent.
        /// </summary>
        void ReadQueue(string queue, string vhost, EventHandler<BasicDeliverEventArgs> handler, bool autoAck=false);
    }
}
