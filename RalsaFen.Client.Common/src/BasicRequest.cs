/*
 * Base request shape inherited by the insert, search and exec requests: container, secretkey,
 * storageType and a dynamic document.
 */
using System;

namespace RalsaFen.Client.Common
{
    public class BasicRequest : IDisposable
    {
        #region IDisposable Support

        private bool disposedValue;

        #endregion

        public string container { get; set; }
        public string secretkey { get; set; }
        public string storageType { get; set; }

        public dynamic document { get; set; }

        #region IDisposable Support

        /// <summary>
        /// Releases nothing unmanaged; it nulls the four properties on the first call, and later
        /// calls do nothing because disposedValue stays true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                document = null;
                storageType = null;
                secretkey = null;
                container = null;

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
