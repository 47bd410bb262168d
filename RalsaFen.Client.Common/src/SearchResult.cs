/*
 * Carries one search reply as plain public fields and releases them through the standard dispose
 * pattern, with a private flag guarding the cleanup.
 */
#region

using System;
using Newtonsoft.Json;

#endregion

namespace RalsaFen.Client.Common
{
    /// <summary>
    /// Search reply with public fields; Dispose drops Results and the text fields once.
    /// </summary>
    public class SearchResult : IDisposable
    {
        public string Header;
        /// <summary>
        /// Dispose leaves Success untouched, so it keeps its value afterwards.
        /// </summary>
        public bool Success;
        public string Error;
        public string Message;
        public dynamic[] Results;

        #region IDisposable Support

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Results = null;
                Message = null;
                Error = null;
                Header = null;

                // Once this flag is set, later Dispose calls skip the block, so fields assigned
                // after the first Dispose are not cleared.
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
