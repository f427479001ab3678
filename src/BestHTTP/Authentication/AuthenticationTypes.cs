/*
 * Names the HTTP authentication schemes a request can use, plus Unknown.
 */
namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes { Unknown, Basic, Digest }
}
