/*
 * Builds the embedded WebBrowser control used for pages and decides what happens when a page tries
 * to open a new window. CreateBrowser wires the navigation, new-window and document-completed
 * events to the handlers below. A new-window request is always cancelled and then routed by
 * IsOpenWindowsType: matching URLs go to a standalone Chromium form, and other types go to a form
 * or a tab. Once a document completes, script errors from its window are marked handled so they
 * are not shown.
 */
using CefSharp.WinForms;
using FunClass;
using Options;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GameBrowser
{
    class WebView
    {
        #region WebBrowser方式
        public FunWebBrowser CreateBrowser()
        {

            FunWebBrowser web = new FunWebBrowser();
            web.Location = new System.Drawing.Point(3, 48);
            web.MinimumSize = new System.Drawing.Size(20, 20);
            // Location and Size only apply before docking takes effect; Dock Fill then sizes the
            // control to its parent's client area.
            web.Size = new System.Drawing.Size(1207, 546);
            // Script error dialogs are suppressed here and are also swallowed in Window_Error.
            web.ScriptErrorsSuppressed = true;
            web.Margin = new System.Windows.Forms.Padding(0);
            web.Dock = System.Windows.Forms.DockStyle.Fill;
            web.IsWebBrowserContextMenuEnabled = false;
            web.AllowWebBrowserDrop = false;
            web.BeforeNewWindow += new EventHandler(webBrowser_BeforeNewWindow);
            web.BeforeNavigate += new EventHandler(webBrowser_BeforeNavigated);
            web.Navigated += new WebBrowserNavigatedEventHandler(_Navigated);
            web.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_DocumentCompleted);
            return web;
        }
        public void webBrowser_BeforeNavigated(object sender, EventArgs e)
        {
        }
        public void _Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
        }
        //打开新窗口
        public void webBrowser_BeforeNewWindow(object sender, EventArgs e)
        {
            WebBrowserExtendedNavigatingEventArgs args = e as WebBrowserExtendedNavigatingEventArgs;
            // Cancelled before routing, so the native popup never opens; codes other than 1, 2 and
            // 3 are simply dropped.
            args.Cancel = true;//阻止新开窗口
            int FormtypeNum = IsOpenWindowsType(args.Url);
            if (FormtypeNum == 1) //facebook
            {
                openInGoogle(args.Url);
            }
            else if (FormtypeNum == 2) //新窗口
            {
                OpenWindowsToSunForm(args.Url);
            }
            else if (FormtypeNum == 3)//标签栏
            {
                OpenWindowsToTab(args.Url);
            }
        }

        void openInGoogle(string targetUrl)
        {
            int formWidth = 800;
            int formHeight = 600;
            //先实例化一个Chromium对象，打开制定页面
            ChromiumWebBrowser chro = new ChromiumWebBrowser(targetUrl);
            // Fills the 800 by 600 form; the URL is passed to the constructor and loaded again
            // once the form is shown.
            chro.Dock = DockStyle.Fill;

            //应对进程
            chro.LifeSpanHandler = new BoxLifespanHandler();

            //实例化一个FORM窗体
            Form form = new Form();
            form.Width = formWidth;
            form.Height = formHeight;
            form.ShowIcon = false;//隐藏窗体头部ICON
            form.MaximizeBox = true;  //显示最大化按钮
            form.MinimizeBox = false;  //隐藏最小化按钮
            form.StartPosition = FormStartPosition.CenterScreen; //窗体位置
            form.Controls.Add(chro);

            //打开窗体
            form.Show();
            //加载窗体
            chro.Load(targetUrl);
        }

        /// <summary>
        /// 新窗口
        /// </summary>
        /// <param name="url"></param>
        public void OpenWindowsToSunForm(string url)
        {
        }
        public void OpenWindowsToTab(string url)
        {
        }
        #endregion
        #region 窗口
        public int IsOpenWindowsType(string url)
        {
            // IndexOf here is case-sensitive, so a URL with the domain in different case falls
            // through to the configured check; a match returns 1.
            if (url.IndexOf("facebook.com") >= 0 || url.IndexOf("apps.facebook.com") >= 0)//打开facebook新窗口
            {
                return 1;
            }
            else
            {
                // Any other URL takes whatever code the configured exclude list gives, which
                // selects a form, a tab or nothing in the new-window handler.
                return GetConfig.CheckExcludeUrl(url);
            }
        }
        public void _DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            FunWebBrowser web = (FunWebBrowser)sender;
            if (web.ReadyState == WebBrowserReadyState.Complete)
            {
                var doc = web.DocumentText;
            }
            // Attached on each completed document, so every loaded page's window has its script
            // errors caught.
            var windowObject = web.Document.Window;
            windowObject.Error += new HtmlElementErrorEventHandler(Window_Error);
        }

        public void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            // Marking the error handled keeps the control from reporting it to the user.
            e.Handled = true;
        }
        #endregion
    }
}
