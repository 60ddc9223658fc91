// The namespace that WebView.cs and BrowserHost.cs.cs import; nothing from it is used.
namespace Options
{
}
