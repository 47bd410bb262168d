/*
 * Result of an authentication attempt: a success flag, result text, token and error message.
 */
using System.Net.Http;


namespace RalsaFen.DB.Models
{
    public class AuthResponse
    {
        public bool Success { get; set; }
        public string Result { get; set; }
        public string Token { get; set; }
        public string Error { get; set; }
    }
}
