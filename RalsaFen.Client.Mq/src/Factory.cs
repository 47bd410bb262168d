/*
 * Creates one server connector for HoxDbApi from the checked config, optionally overriding its API
 * secret, and hands it out through Get, which resets it for a requested storage type and URL.
 * Dispose releases that connector.
 */
using System;

namespace RalsaFen.Client
{
    public class Factory : IDisposable, Common.IFactory
    {
        public Common.IHoServerConnector Client { get; set; }
        public Common.HConfig config { get; set; }
        bool disposedValue = false;
        public Factory()
        {
            config = Common.HConfig.CheckConfig();
            Client = new HxMQClient(Common.StorageType.HoxDbApi, config);
        }
        public Factory(string secret)
        {
            config = Common.HConfig.CheckConfig();
            // A null or empty secret keeps the secret from the checked config.
            if (!string.IsNullOrEmpty(secret))
            {
                config.HoxDbApiSecret = secret;
            }
            Client = new HxMQClient(Common.StorageType.HoxDbApi, config);
        }

        public Common.IHoServerConnector Get(Common.StorageType storage, string url = "")
        {
            // Each call resets the single shared Client with the stored config.
            return Client.Reset(storage, config, url);
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeat Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    config = null;
                }
                // Client is disposed whether or not disposing is true.
                if (Client != null)
                {
                    Client.Dispose();
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
