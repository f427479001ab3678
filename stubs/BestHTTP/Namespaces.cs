// Stands in for the BestHTTP library's Caching, Cookies and Futures namespaces, which the src/BestHTTP files only import.
namespace BestHTTP.Caching
{
}

namespace BestHTTP.Cookies
{
}

namespace BestHTTP.Futures
{
}
