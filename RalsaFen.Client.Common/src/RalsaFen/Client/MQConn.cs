/*
 * Wraps one RabbitMQ connection and a shared channel ch for request/reply calls and for consuming
 * queues. Get sends a UTF-8 body over RPC and records each failed attempt through Publish to an
 * Error exchange; ReadQueue and ReadMessage attach event consumers to ch, reopening it when
 * closed. The caller owns the connection, and Dispose closes only ch.
 */
#region

using System;
using System.Text;
using RalsaFen.Client.Common;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.MessagePatterns;

#endregion

namespace RalsaFen.Client
{
    public class MQConn : IDisposable, IMQConn
    {
        internal ConnectionFactory factory;
        internal IConnection connection;
        public object Response { get; set; }
        public bool HasResponse { get; set; }
        public IModel ch { get; set; }

        public MQConn(ConnectionFactory factory, IConnection connection)
        {
            this.factory = factory;
            this.connection = connection;
            ch = connection.CreateModel();
            // Prefetch of one unacknowledged message per consumer with no size limit, so with
            // manual ack a consumer gets its next delivery only after acking the current one.
            ch.BasicQos(0, 1, false);
        }

        public object Get(string queue, string content)
        {
            using (var client = new SimpleRpcClient(ch, queue))
            {
                client.TimeoutMilliseconds = 30000;
                // Up to three attempts of 30 seconds each; any exception in an attempt, including
                // the TimeoutExceptions raised for an empty reply, is logged and the loop retries,
                // and null is returned once all three fail.
                for (var retry = 0; retry < 3; retry++)
                    try
                    {
                        var retByte = client.Call(Encoding.UTF8.GetBytes(content));
                        if (retByte.Length > 0)
                        {
                            var str = Encoding.UTF8.GetString(retByte);
                            if (!string.IsNullOrEmpty(str))
                                return JsonConvert.DeserializeObject(str);
                            throw new TimeoutException("empty str");
                        }

                        throw new TimeoutException("empty bytes");
                    }
                    catch (Exception ex)
                    {
                        // Publish's result is ignored; the record goes to a durable,
                        // non-auto-delete Error exchange and queue, with Retry counting 0 to 2.
                        Publish("Error", "Error",
                            JsonConvert.SerializeObject(new
                            {
                                Error = "RPC Timeout - " + ex.Message,
                                Success = 1,
                                Retry = retry,
                                Time = DateTime.Now
                            }), true, false);
                    }

                return null;
            }
        }

        /// <summary>
        /// Declares a topic exchange and, when a queue is named, a queue bound with an empty key,
        /// then publishes with an empty routing key, which that binding matches; any failure, such
        /// as redeclaring with other flags, returns false.
        /// </summary>
        private bool Publish(string exchange, string queue, string content, bool durable = true, bool autoDel = true)
        {
            try
            {
                ch.ExchangeDeclare(exchange, "topic", durable, autoDel, null);
                if (!string.IsNullOrEmpty(queue))
                {
                    ch.QueueDeclare(queue, durable, false, autoDel, null);
                    ch.QueueBind(queue, exchange, "", null);
                }
                var body = Encoding.UTF8.GetBytes(content);
                ch.BasicPublish(exchange, "", null, body);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Consumes on this instance's channel, opening a new one only when it was closed, so
        /// Dispose closes it. The vhost argument is not used.
        /// </summary>
        public void ReadQueue(string queue, string vhost, EventHandler<BasicDeliverEventArgs> handler,
            bool autoAck = false)
        {
            try
            {
                // A reopened channel gets no BasicQos here, unlike in ReadMessage, so its prefetch
                // is unlimited.
                if (ch.IsClosed) ch = connection.CreateModel();
                // The queue is declared durable and non-exclusive; redeclaring it with other flags
                // fails, and that failure is written to the console.
                ch.QueueDeclare(queue, true, false, false, null);
                var consumer = new EventingBasicConsumer(ch);
                // With autoAck false the handler must ack each delivery on ch, or the message
                // stays unacknowledged.
                consumer.Received += handler;
                ch.BasicConsume(queue, autoAck, consumer);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error reading the queue. {0}", e.Message);
            }
        }

        /// <summary>
        /// Binds the queue to a durable exchange of the given type and consumes it one message at a
        /// time. It also uses ch, like ReadQueue.
        /// </summary>
        public void ReadMessage(string exchange, string queue, string vhost, EventHandler<BasicDeliverEventArgs> handler, string exchangeType = "fanout",
            bool autoAck = false)
        {
            try
            {
                if (ch.IsClosed) { ch = connection.CreateModel(); ch.BasicQos(0, 1, false); }
                ch.ExchangeDeclare(exchange, exchangeType, true, false, null);
                ch.QueueDeclare(queue, true, false, false, null);
                // The binding key is empty, which a fanout exchange ignores but direct or topic
                // exchanges match only against an empty routing key.
                ch.QueueBind(queue, exchange, "", null);
                var consumer = new EventingBasicConsumer(ch);
                consumer.Received += handler;
                ch.BasicConsume(queue, autoAck, consumer);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error reading message from queue. {0}", e.Message);
            }
        }

        public void Dispose()
        {
            // Only the channel is closed; the connection and factory passed in stay open for the
            // caller.
            ch.Dispose();
        }
    }
}
