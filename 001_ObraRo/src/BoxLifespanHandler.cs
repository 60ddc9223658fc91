using CefSharp;
using CefSharp.WinForms;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.IO.Compression;

namespace ObraRo
{
    /// <summary>
    /// Decides, per popup URL, where it opens: an owned window, a game sub-form, a new tab or an
    /// app-host tab.
    /// </summary>
    internal class BoxLifespanHandler : ILifeSpanHandler
    {
        /// <summary>
        /// Called before a new popup window is created. The return value determines
        /// whether the popup will be created (false) or cancelled (true). The |browser|
        /// and |frame| parameters represent the source of the popup request. The
        /// |target_url| and |target_frame_name| values may be empty if none were
        /// specified with the request. The |popupFeatures| structure contains
        /// additional information about the requested popup window. To allow creation
        /// of the popup window optionally modify |windowInfo|, |client|,
        /// |settings| and |no_javascript_access| and return false. To cancel
        /// creation of the popup window return true. The |client| and |settings|
        /// values will default to the source browser's values. If the
        /// |no_javascript_access| value is set to false the new browser will not be
        /// scriptable and may not be hosted in the same renderer process as the
        /// source browser. The |browser| and |frame| values represent the source of
        /// the popup request, though the source window may already be closed by the time
        /// the method is called.
        /// </summary>
        /// <param name="browserControl">The browser Control.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="frame">The frame.</param>
        /// <param name="targetUrl">The target URL.</param>
        /// <param name="targetFrameName">Name of the target frame.</param>
        /// <param name="popupFeatures">The popup features.</param>
        /// <param name="windowInfo">The window information.</param>
        /// <param name="browserSettings">The browser settings.</param>
        /// <param name="noJavascriptAccess">if set to <c>true</c> [no javascript access].</param>
        /// <param name="newBrowser">The new browser.</param>
        /// <returns>
        ///   <c>false</c> if a newBrowser is created, <c>true</c> to abort the popup window and destroy/cancel any native window.
        /// </returns>
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, 
            WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings,
            ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            // The type comes from GetAppConfig.CheckExcludeUrl: 1 owned popup window, 2 sub-form,
            // 3 tab, 5 app-host tab. Any other value cancels the popup.
            int type = IsOpenWindowsType(targetUrl);//focus,exclude,tab
            //框架层打开,在框架层中打开
            if (type == 1)
            {
                var chromiumWebBrowser = (ChromiumWebBrowser)browserControl;
                ChromiumWebBrowser chromiumBrowser = null;
                //注意 ：/onBeforePopup 事件可能会在 非UI线程触发
                //所以需要再调用InvokeEx
                int windowX = windowInfo.X;
                int windowY = windowInfo.Y;
                // CEF reports int.MinValue for a size the page did not give, so 600x800 is used
                // instead.
                int windowWidth = windowInfo.Width == int.MinValue ? 600 : windowInfo.Width;
                int windowHeight = windowInfo.Height == int.MinValue ? 800 : windowInfo.Height;
                // This callback may run off the UI thread. A synchronous Invoke is used so that
                // chromiumBrowser is set before newBrowser is assigned.
                chromiumWebBrowser.Invoke(new Action(() =>
                {
                    Form pForm = chromiumWebBrowser.FindForm();
                    chromiumBrowser = new ChromiumWebBrowser(targetUrl)
                    {
                        LifeSpanHandler = this
                    };
                    // SetAsPopup lets CEF attach the popup to this control rather than opening its
                    // own window.
                    chromiumBrowser.SetAsPopup();

                    Form form = new Form
                    {
                        Left = windowX,
                        Top = windowY,
                        Width = windowWidth,
                        Height = windowHeight,
                        Text = targetFrameName,
                        ShowIcon = false,
                        MaximizeBox = true,
                        MinimizeBox = false,
                        StartPosition = FormStartPosition.CenterScreen
                    };

                    // Owning the form keeps it above the parent and minimizes it along with the
                    // parent.
                    pForm.AddOwnedForm(form);
                    form.Controls.Add(chromiumBrowser);
                    form.Show();
                }));
                newBrowser = chromiumBrowser;
                return false;
            }
            //盒子层打开
            if (type == 2)
            {
                newBrowser = null;
                                OpenWindowsToSunForm(targetUrl);
                                // Returning true cancels CEF's own popup after the URL has been
                                // passed to the main form.
                                return true;
            }

            //Tab里打开
            if (type == 3)
            {
                newBrowser = null;
                OpenWindowsToTab(targetUrl);
                return true;
            }
            if (type == 5)
            {
                newBrowser = null;
                OpenWindowsToIE(targetUrl);
                return true;
            }
            return true;
        }

        public void OpenWindowsToSunForm(string url)
        {
            // The work is only queued when called off the UI thread; a call made on the UI thread
            // does nothing.
            if (BoxForm.MainForm.InvokeRequired)
            {
                BoxForm.MainForm.BeginInvoke((MethodInvoker)delegate
                {
                    FunctionAchieve achieve = new FunctionAchieve();                  
                    achieve.OpenSubFormInGame(url);
                });
            }
        }

        public void OpenWindowsToTab(string url)
        {
            if (BoxForm.MainForm.InvokeRequired)
            {
                BoxForm.MainForm.BeginInvoke((MethodInvoker)delegate
                {
                    BoxBrowser NewBrowser = new BoxBrowser();
                    ChromiumWebBrowser xNewBrowser = NewBrowser.GetBrowser(url, BoxForm.MainForm);
                    FunPanelControls.xCreateNewTabPanel(url, xNewBrowser, null);
                });
            }
        }

        public void OpenWindowsToIE(string url)
        {
            if (BoxForm.MainForm.InvokeRequired)
            {
                BoxForm.MainForm.BeginInvoke((MethodInvoker)delegate
                {
                    ApplicationHost host = FunBrowserHost.GetAppBrowser(url);
                    FunPanelControls.xCreateNewTabPanel(url, null, host);
                });
            }
        }

        public void OnBeforeClose(IWebBrowser browser)
        {
        }

        /// <summary>
        /// Called after a new window is created.
        /// </summary>
        /// <param name="browserControl">The browser Control.</param>
        /// <param name="browser">The browser.</param>
        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        /// <summary>
        /// Called when a browser has recieved a request to close. This may result
        /// directly from a call to browser.host.close_browser() or indirectly if the
        /// browser is a top-level OS window created by CEF and the user attempts to
        /// close the window. This method will be called after the JavaScript
        /// 'onunload' event has been fired. It will not be called for browsers after
        /// the associated OS window is destroyed (no OnBeforeClose in that
        /// case). If the browser is in the process of being destroyed return false to
        /// allow the destruction to proceed normally. For a browser that is not in
        /// the process of being destroyed return true and optionally perform
        /// application-specific cleanup such as disabling navigation and other
        /// controls associated with the browser. The browser will be destroyed when
        /// ReleaseDOMStuff is later called.
        /// </summary>
        /// <param name="browserControl">The browser Control.</param>
        /// <param name="browser">The browser.</param>
        /// <returns></returns>
        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            // false lets browser destruction go ahead normally.
            return false;
        }
        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {

        }

        public static int IsOpenWindowsType(string url)
        {
            return GetAppConfig.CheckExcludeUrl(url);

        }
    }
}
