using System;
#if NETFX_CORE
using Windows.Storage;
#else
#endif

using BestHTTP.Extensions;

namespace BestHTTP.Logger
{
    public enum Loglevels : byte { All, Information, Warning, Error, Exception, None }
}
