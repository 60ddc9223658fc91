// The namespaces that WebView.cs, BrowserHost.cs.cs and others import; nothing from them is used.
namespace Options
{
}
namespace GameBrowser.Properties
{
}
