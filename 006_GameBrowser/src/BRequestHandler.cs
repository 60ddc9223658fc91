using CefSharp;

namespace GameBrowser
{
    /// <summary>
    /// The request handler that BoxBrowser sets on the browser: it blocks nothing, so every
    /// request goes through.
    /// </summary>
    internal class BRequestHandler : IRequestHandler
    {
    }
}
