/*
 * Sends commands to an HTTP service as JSON PUT requests and reads each reply back as a typed
 * result. BasicCall, SearchCall and AuthCall pass straight to Run, which blocks on RunAsync.
 * RunAsync fills in the storage type and secret defaults, wraps the request in a BasicRequest
 * document and posts it to the configured service URL. Any exception becomes a result whose
 * Success is false and whose Error holds the message, so callers get a value instead of an
 * exception. The constructor and Reset set the config, storage type and HttpClient that every call
 * shares, while the message-queue members throw NotImplementedException.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using RabbitMQ.Client.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalsaFen.Client.Common
{
    public class HxHttpClient : IHoServerConnector, IDisposable
    {
        /// <summary>
        /// Each instance has its own HttpClient, which Dispose releases.
        /// </summary>
        internal HttpClient Service;
        internal HConfig _config;
        /// <summary>
        /// Name of the StorageType value, as text, used when a request gives no storageType of its
        /// own.
        /// </summary>
        internal string _storageType;

        // don't try this
        public IMQConn svc 
        { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }


        public HxHttpClient(StorageType storage, HConfig config)
        {
            _config = config;
            _storageType = storage.ToString();
            Service = new HttpClient();
        }


        public IHoServerConnector Reset(StorageType storage, HConfig config, string url)
        {
            _config = config;
            _storageType = storage.ToString();
            // A null or empty url keeps the current HttpClient; otherwise the old one is released and
            // replaced. The url itself never reaches the requests, which always use the configured service URL.
            if (!string.IsNullOrEmpty(url))
            {
                Service?.Dispose();
                Service = new HttpClient();
            }
            return this;
        }


        public BasicResponse BasicCall(string controller, string endpoint, dynamic request, bool checkStorage = true, bool checkSecret = true) 
        {
            return Run<BasicResponse>(controller, endpoint, request, checkStorage, checkSecret);
        }
        
        
        public SearchResult SearchCall(string controller, string endpoint, dynamic request, bool checkStorage = true, bool checkSecret = true) 
        {
            return Run<SearchResult>(controller, endpoint, request, checkStorage, checkSecret);
        }
        

        /// <summary>
        /// The exchange and queue names become the controller and endpoint segments of the HTTP
        /// path, so no queue is involved.
        /// </summary>
        public AuthResponse AuthCall(string exchange, string queue, dynamic request, bool checkStorage = true, bool checkSecret = true) 
        {
            return Run<AuthResponse>(exchange, queue, request, checkStorage, checkSecret);
        }

        
        public async Task<T> RunAsync<T>(string controller, string endpoint, dynamic request, bool checkStorage = true, bool checkSecret = true)
        {
            try
            {
                // Anonymous requests have read-only members, so the defaults go into a JSON copy.
                if (checkStorage || checkSecret) request = JObject.FromObject(request);
                // Reading a missing member of a JObject gives null, so the default is added only
                // when the request carries no storageType value.
                if (checkStorage && request.storageType == null) request.storageType = _storageType;
                if (checkSecret && request.secretkey == null) request.secretkey = _config.HoxDbApiSecret;
                // The path is the service URL plus /Ho/Cmd/controller/endpoint; for example,
                // controller Doc and endpoint Save give the base URL followed by
                // "/Ho/Cmd/Doc/Save". The body holds the request under BasicRequest.document, and
                // the response is disposed once its content has been read.
                using (var response = Service.PutAsJsonAsync(new Uri(_config.DefaultHoxDbSvcUrl + "/Ho/Cmd/" + controller + "/" + endpoint), new BasicRequest { document = request }).GetAwaiter().GetResult())
                    return await response.Content.ReadAsAsync<T>().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The failure is built as a BasicResponse and round-tripped through JSON, so any T
                // gets Success false and Error set if it has members with those names, while its
                // other members keep their defaults.
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(new BasicResponse { Success = false, Error = ex.Message }));
            }
        }


        // typed run with a wait on an async load
        public T Run<T>(string controller, string endpoint, dynamic request, bool checkStorage = true, bool checkSecret = true)
        {
            try
            {
                var resp = RunAsync<T>(controller, endpoint, request, checkStorage, checkSecret);
                // Result blocks the caller until RunAsync finishes, and because RunAsync catches
                // its own errors this normally returns its value.
                return resp.Result;
            }
            catch (Exception ex)
            {
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(new BasicResponse { Success = false, Error = ex.Message }));
            }
        }


        // available in IHoServerConnector
        #region MQ NotImplementedException

        public void ReadToEvent(string exchange, string queue, string vhost, EventHandler<BasicDeliverEventArgs> handler, string exchangeType = "fanout", bool autoAck = false)  { throw new NotImplementedException(); }
        public void ReadQueueToEvent(string queue, string vhost, EventHandler<BasicDeliverEventArgs> handler, bool autoAck = true)          { throw new NotImplementedException(); }

        #endregion

        #region Cleanup

        private bool disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes any second Dispose call do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    Service.Dispose();
                    // Clearing the field lets a later Reset with a url skip disposing the released
                    // client through its null check, and then create a new one.
                    Service = null;
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
