using System;

namespace Brivatec.Sdk
{
    /// <summary>
    /// A pending content or discovery request, keyed by its transaction id. Type is the content
    /// definition type; a null Callback means the request was cancelled.
    /// </summary>
    public sealed class ContentRequest
    {
        public string Path;
        public string Type;
        public Action<object> Callback;
    }
}
