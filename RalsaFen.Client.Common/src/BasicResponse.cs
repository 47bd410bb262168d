/*
 * Generic reply with Success, Result, Error and Message; Dispose nulls the three strings on its
 * first call only and keeps Success, so a disposed response still reports whether the call
 * succeeded.
 */
#region

using System;

#endregion

namespace RalsaFen.Client.Common
{
    public class BasicResponse : IDisposable
    {
        #region IDisposable Support

        private bool disposedValue;
        public bool Success { get; set; }
        public string Result { get; set; }
        public string Error { get; set; }
        public string Message { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Result = null;
                Message = null;
                Error = null;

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
