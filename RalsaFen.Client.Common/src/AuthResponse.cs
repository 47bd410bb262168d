/*
 * Holds an authentication outcome as a Success flag plus Result, Token and Error strings; Dispose
 * only nulls the three strings once, guarded by disposedValue, and leaves Success as it was.
 */
#region

using System;

#endregion

namespace RalsaFen.Client.Common
{
    public class AuthResponse : IDisposable
    {
        #region IDisposable Support

        private bool disposedValue;
        public bool Success { get; set; }
        public string Result { get; set; }
        public string Token { get; set; }
        public string Error { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Result = null;
                Token = null;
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
