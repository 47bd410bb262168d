/*
 * Creates one server connector, picked by a client type string, after loading the configuration
 * and optionally replacing its API secret. Get then hands the caller that connector, reset with
 * the requested storage and URL. Disposal releases the connector and drops the config reference.
 */
using System;
using RalsaFen.Client.Common;

namespace RalsaFen.Client
{
    public class Factory : IDisposable, IFactory
    {

        public  IHoServerConnector Client { get; set; }
        public  HConfig config { get; set; }

        public Factory(string clientType) {
            this.config = HConfig.CheckConfig();
            // The match is exact and case-sensitive, so only "http" or "mqtt" set Client. Any
            // other value leaves Client null, and a null clientType throws here.
            if (clientType.Equals("http")) {
                this.Client = new HxHttpClient(StorageType.local, config) ;
            }
            else if (clientType.Equals("mqtt")) {
                this.Client = new HxMQClient(StorageType.local, config) ;
            }
           
        }

        public Factory(string clientType, string secret)
        {
            this.config = HConfig.CheckConfig();
            // A null or empty secret keeps the value loaded from the configuration.
            if (!string.IsNullOrEmpty(secret)) {
                this.config.HoxDbApiSecret = secret;
            }
 
            if (clientType.Equals("http"))
            {
                this.Client = new HxHttpClient(StorageType.local, config);
            }
            else if (clientType.Equals("mqtt"))
            {
                this.Client = new HxMQClient(StorageType.local, config);
            }

        }

        public IHoServerConnector Get(StorageType storage, string url= "")
        {
             
            // No new connector is built here. The call goes to Reset on the Client chosen in the
            // constructor, passing the stored config.
            return this.Client.Reset(storage, config, url);
            
        }



        private bool disposedValue; 

        protected virtual void Dispose(bool disposing)
        {
            // This flag makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    
                    config = null;
                }
                // The connector is disposed whether or not disposing is true.
                if (this.Client !=null)
                     {
                    this.Client.Dispose();
                }
              
                disposedValue = true;
            }
        }

        public void Dispose()
        { 
            Dispose(disposing: true);
        }
    }
}
