/*
 * Lists the form encodings a request can use, including an Automatic choice.
 */
namespace BestHTTP.Forms
{
    public enum HTTPFormUsage { Automatic, UrlEncoded, Multipart, RawJSon, Unity }
}
