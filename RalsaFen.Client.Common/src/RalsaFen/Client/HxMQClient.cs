using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace RalsaFen.Client
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RalsaFen.Client.Common;

    /// <summary>
    /// Hox client over the message queue.
    /// The constructors take the server host from the configuration.
    /// HxMQClient obj = new HxMQClient(storage, config); Uses the default credentials
    /// HxMQClient obj = new HxMQClient(storage, config, "user", "password", "vhost");
    /// You can reset the parameters: obj.Reset(storage, config);
    /// HoxClient and HoxMQClient objects have same call for the web api endpoint so it can be easy to switch the protocol of communication.
    /// </summary>
    public class HxMQClient : IHoServerConnector, IDisposable
    {
        internal HConfig _config;
        internal string _storageType;
        /// <summary>
        /// Each instance has its own factory and connection, which Dispose releases.
        /// </summary>
        internal ConnectionFactory factory;
        internal IConnection connection;
        public IMQConn svc { get; set; }

        [Obsolete]
        public HxMQClient(StorageType storage, HConfig config)
        {
            _config = config;
            _storageType = storage.ToString();
            factory = new ConnectionFactory()
            {
                HostName = _config.DefaultHoxMqSvcUrl,
                UserName = "mqls",
                Password = "<mq-password>",
                VirtualHost = "/"
            };

            // A failed connection is only written to the console, leaving svc null; later calls
            // then answer Success false, and Dispose has nothing to release.
            try
            {
                connection = factory.CreateConnection();
                svc = new MQConn(factory, connection);
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message);
            }
        }

        public HxMQClient(StorageType storage, HConfig config, string user, string pwd, string vhost)
        {
            _config = config;
            _storageType = storage.ToString();
            factory = new ConnectionFactory()
            {
                HostName = _config.DefaultHoxMqSvcUrl,
                UserName = user,
                Password = pwd,
                VirtualHost = vhost
            };

            try
            {
                connection = factory.CreateConnection();
                svc = new MQConn(factory, connection);
            }
            catch(Exception x)
            {
                Console.WriteLine(x.Message);
            }
        }

        /// <summary>
        /// Changes only config and storage type; the factory, connection and svc stay as created,
        /// and url is not used.
        /// </summary>
        public IHoServerConnector Reset(StorageType storage, HConfig config, string url = null)
        {
            _config = config;
            _storageType = storage.ToString();

            return this;
        }

        public BasicResponse BasicCall(string exchange, string queue,
            dynamic request,
             bool checkStorage = true, bool checkSecret = true)
        {
            return Run<BasicResponse>(exchange, queue, request, checkStorage, checkSecret);
        }

        public SearchResult SearchCall(string exchange, string queue,
            dynamic request,
            bool checkStorage = true, bool checkSecret = true)
        {
            return Run<SearchResult>(exchange, queue, request, checkStorage, checkSecret);
        }

        public AuthResponse AuthCall(string exchange, string queue,
            dynamic request,
            bool checkStorage = true, bool checkSecret = true)
        {
            return Run<AuthResponse>(exchange, queue, request, checkStorage, checkSecret);
        }

        /// <summary>
        /// Async Call
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="controller"></param>
        /// <param name="endpoint"></param>
        /// <param name="request"></param>
        /// <param name="checkStorage"></param>
        /// <param name="checkSecret"></param>
        /// <returns></returns>
        public async Task<T> RunAsync<T>(string controller, string endpoint, dynamic request,
            bool checkStorage = true, bool checkSecret = true)
        {
            // Runs synchronously and completes before returning the task.
            return Run<T>(controller, endpoint, request, checkStorage, checkSecret);
        }

        /// <summary>
        ///  This Call sends a message to the MQ and returns the result in the response.
        ///  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exchange"></param>
        /// <param name="queue"></param>
        /// <param name="request"></param>
        /// <param name="checkStorage"></param>
        /// <param name="checkSecret"></param>
        /// <returns></returns>
        public T Run<T>(string exchange, string queue,
            dynamic request,
            bool checkStorage = true, bool checkSecret = true)
        {
            try
            {
                // Only fills storageType and secretkey when the request has none, so a caller-set
                // value is kept. Anonymous requests have read-only members, so a JSON copy takes them.
                if (checkStorage || checkSecret) request = JObject.FromObject(request);
                if (checkStorage && request.storageType == null)
                    request.storageType = _storageType;
                if (checkSecret && request.secretkey == null)
                    request.secretkey = _config.HoxDbApiSecret;

                // The routing key passed to svc is exchange and queue joined with no separator, so
                // "ex" + "q1" gives "exq1". The reply is serialized and read back to convert it
                // into T.
                var e = svc.Get(exchange + queue, JsonConvert.SerializeObject(request));
                if (e != null)
                    return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(e));
            }
            catch(Exception x) 
            {
                // Any exception becomes a T with Success false and the message as Error.
                // JsonConvert.ToString quotes and escapes the message so the built JSON stays
                // valid.
                return JsonConvert.DeserializeObject<T>("{ \"Success\" : false, \"Error\":" + JsonConvert.ToString(x.Message) + " }");
            }

            // Reached only when svc returns null; the caller gets a T with Success false and no
            // Error.
            return JsonConvert.DeserializeObject<T>("{ \"Success\" : false }");
        }

        public void ReadQueueToEvent(string queue, string vhost,
            EventHandler<BasicDeliverEventArgs> handler, bool autoAck = true)
        {
            svc.ReadQueue(queue, vhost, handler, autoAck);
        }

        public void ReadToEvent(string exchange, string queue,
            string vhost,
            EventHandler<BasicDeliverEventArgs> handler, string exchangeType = "fanout", bool autoAck = false)
        {
            // Defaults to a fanout exchange with manual acknowledgement, unlike ReadQueueToEvent
            // which acknowledges automatically.
            svc.ReadMessage(exchange,  queue,  vhost, handler, exchangeType, autoAck);
        }

        public void Dispose()
        {
            connection?.Dispose();
            factory = null;
            svc?.Dispose();
        }
    }
}
