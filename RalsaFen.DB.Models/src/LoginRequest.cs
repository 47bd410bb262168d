/*
 * Email and password pair for a login, both plain strings.
 */
using System.Net.Http;


namespace RalsaFen.DB.Models
{
    public class LoginRequest
    {
        public string email{get;set;}
        public string password { get; set; }
    }
}
