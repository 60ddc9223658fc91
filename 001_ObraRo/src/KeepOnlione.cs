/*
 * Keeps the session alive by reloading the keep-online URL every 18 seconds in two 1x1-pixel
 * browsers, one Chromium and one FunWebBrowser. GetBrowser and CreateBrowser must both run before
 * the timer from CheckLoginStart first fires, because Load uses the stored form and both browsers.
 * Each browser has a busy flag that is set when a load starts and cleared by its load-finished
 * event, so a tick skips any browser whose previous load has not ended. The Chromium page source
 * is logged after every finished frame load.
 */
using System;
using System.Windows.Forms;
using FunClass;
using CefSharp;
using CefSharp.WinForms;
using System.Timers;

namespace ObraRo {
    public class KeepOnlione{
        /// <summary>
        /// 18000 ms, so a reload is attempted every 18 seconds.
        /// </summary>
        private readonly int xInterval = 18000;
        private ChromiumWebBrowser keeponlineBrowswe;
        private FunWebBrowser webBrowser;
        private bool iswebBrowser = false;
        private bool iskeeponlineBrowswe = false;
        private Form RootForm;
        private String URL;
        private System.Timers.Timer xtimer;
      
        public bool isOnline = false;
        public String inCookie = null;
        

        
        public void CheckLoginStart() {
            xtimer = new System.Timers.Timer();
            xtimer.Enabled = true;
            xtimer.Interval = xInterval;
            // Elapsed fires on a thread-pool thread rather than the UI thread, which is why Load
            // posts its work through RootForm.
            xtimer.Elapsed += new System.Timers.ElapsedEventHandler(Load);
            xtimer.Start();
        }

        public ChromiumWebBrowser GetBrowser(Form rootForm) {
            RootForm = rootForm;
           
            // The URL is read when the browser is built, so GetAppConfig must have loaded its
            // settings first.
            keeponlineBrowswe = new ChromiumWebBrowser(GetAppConfig.KeepOnlineURL) {
                Size = new System.Drawing.Size(1, 1)
            };
            
            keeponlineBrowswe.FrameLoadEnd += WebBrowserFrameLoadEnded;
            keeponlineBrowswe.MenuHandler = new IContextMenu();
            keeponlineBrowswe.JsDialogHandler = new JsDialogHandler(keeponlineBrowswe);
            keeponlineBrowswe.Load(GetAppConfig.KeepOnlineURL);
            return this.keeponlineBrowswe;
            
        }

        public void Load(object sender, ElapsedEventArgs e) {
            if (RootForm.InvokeRequired) {
                // Both browsers are controls owned by the form's thread, so the navigation is
                // posted there instead of running on the timer thread.
                RootForm.BeginInvoke(new MethodInvoker(() => {
                    if (!iswebBrowser) {
                        iswebBrowser = true;
                        webBrowser.Navigate(GetAppConfig.KeepOnlineURL);
                    }
                    if (!iskeeponlineBrowswe) {
                        iskeeponlineBrowswe = true;
                        keeponlineBrowswe.Load(GetAppConfig.KeepOnlineURL);
                    }
                }));
            }
        }

        private void WebBrowserFrameLoadEnded(object sender, CefSharp.FrameLoadEndEventArgs e) {
            // FrameLoadEnd is raised per frame, so the flag is cleared when any frame of the page
            // finishes.
            this.iskeeponlineBrowswe = false;
            ChromiumWebBrowser chromiumWebBrowser = (ChromiumWebBrowser)sender;
            // GetSourceAsync completes off the UI thread, and the continuation logs the HTML from
            // there; if the task faulted, reading Result throws inside the continuation.
            chromiumWebBrowser.GetSourceAsync().ContinueWith(taskHtml => {
                string myHtml = taskHtml.Result;
                RsyncLog(myHtml);
            });
        }
        private void RsyncLog(String value) {
            PublicData.LogString("WebBrowserFrameLoadEnded Keeponline   = " + value);
        }
        public FunWebBrowser CreateBrowser() {
            webBrowser = new FunWebBrowser();
            webBrowser.Size = new System.Drawing.Size(1, 1);
            webBrowser.ScriptErrorsSuppressed = true;
            webBrowser.IsWebBrowserContextMenuEnabled = false;
            webBrowser.AllowWebBrowserDrop = false;
            webBrowser.DocumentCompleted += _DocumentCompleted;
            return webBrowser;
        }
        private void _DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            this.iswebBrowser = false;
        }

    }
}
