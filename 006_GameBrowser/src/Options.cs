// The namespaces that WebView.cs and BrowserHost.cs import; nothing from them is used.
namespace Options
{
}
namespace GameBrowser.Properties
{
}
