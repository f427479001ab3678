/*
 * Callback signatures an authentication provider raises on failure, with a reason string, and on
 * success.
 */
using BestHTTP.Authentication;

namespace BestHTTP.SignalR.Authentication
{
    public delegate void OnAuthenticationFailedDelegate(IAuthenticationProvider provider, string reason);
    public delegate void OnAuthenticationSuccededDelegate(IAuthenticationProvider provider);
}
