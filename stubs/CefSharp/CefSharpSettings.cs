// Stands in for CefSharp's settings (not served): the proxy that the browser made afterwards uses.
namespace CefSharp
{
    public static class CefSharpSettings
    {
        /// <summary>
        /// The proxy of the browser, null for the system's.
        /// </summary>
        public static ProxyOptions Proxy { get; set; }
    }
}
