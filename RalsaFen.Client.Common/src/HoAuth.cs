using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Microsoft.Extensions.Configuration;

namespace RalsaFen.Client.Common
{
  public class HoAuth : _base, IHoAuth
  {

    public HoAuth(IFactory fac) : base(fac)
    {
      
    }

    public HoAuth(IFactory fac, StorageType storage) : base(fac, storage)
    {
      
    }

    /// <summary>
    /// Handles authentication by user/password.
    /// </summary>
    /// <returns>An instance of AuthResponse.</returns>
    /// <param name="request">A instance of AuthRequest with credentials.</param>
    /// <example>
    /// <code source="..\Wi.Test\Sec.cs" region="login_struct" lang="cs" />
    /// </example>
    public AuthResponse Login(dynamic request)
    {

      // request is dynamic, so a missing user or pwd member throws at runtime instead of failing
      // this check. Empty strings pass and are sent on.
      if(request.user != null && request.pwd != null) { // Hard call.

        // The dynamic argument makes this call bind at runtime, and the result is converted to
        // AuthResponse only then.
        return svc.AuthCall("Wi", "Login", request);

      } 
      else 
      {
        // Missing credentials return here without contacting the service.
        return new AuthResponse {Error="Invalid login attempt."};
      }
    }

    /// <summary>
    /// Manages basic encrypted authentication handling with WiSec module.
    /// </summary>
    /// <param name="pk">An RSA public key to allow the message from the Client to Wi.</param>
    /// <param name="request">A Wi object request.</param>
    /// <returns>An instance of AuthResponse.</returns>
    /// <example>
    /// <code source="..\Wi.Test\Sec.cs" region="login_pro_call" lang="cs" />
    /// </example>
    public AuthResponse LoginPro(string pk, dynamic request)
    {
      if(request.user != null && request.pwd != null) {

        var parm = new {
          alg = pk, // Basic encryption allowed.
          args = request
        };

        return svc.AuthCall("Wi", "LoginPro", parm, true, true);

      } else {
        return new AuthResponse {Error="Invalid login attempt."};
      }

    }

    public AuthResponse AliasLogin(string alias, dynamic request, string role = "wi") 
    {

      if(request.user != null && request.pwd != null) { // Hard call.

        var args = new {
            alias = alias,
            request = request,
            role = role
        };

        // Only the alias and role go along with the request; no key is passed here.
        return svc.AuthCall("Wi", "LoginFromAlias", args, false, false);
        
      } else {
        return new AuthResponse {Error="Invalid login attempt."};
      }
    }
  }
}
