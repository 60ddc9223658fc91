/*
 * Every ten minutes, a BackgroundWorker asks the keep-online URL, with the login cookies from
 * SetHttpCookie, whether the session is still valid. If the reply starts with "false", the timer
 * stops, an error message is shown on the main form's thread, and pressing OK closes through
 * BoxForm.DirectCloseForm(1). isOnline is written by the worker and read by its completion
 * handler. Network and parsing errors count as online, so only an explicit "false" reply ends the
 * session.
 */
using System;
using System.Net;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using FunClass;
using System.Timers;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace ObraRo {
    class TimersDoIt {
        /// <summary>
        /// 600000 ms is ten minutes between online checks.
        /// </summary>
        private int xInterval = 600000;
        private System.Timers.Timer xtimer;
        public bool isOnline = false;
        public String inCookie = null;
        private int _Interval = 1000;
        private static Thread th;
        private System.Timers.Timer _timer;
        public void TimeerCheckHandle() {
            CheckLoginStart();
        }

        private void CheckLoginStart() {
            xtimer = new System.Timers.Timer();
            xtimer.Enabled = true;
            xtimer.Interval = xInterval;
            xtimer.Elapsed += new System.Timers.ElapsedEventHandler(CheckOnlineDoIt);
            xtimer.Start();
        }

        private void CheckOnlineDoIt(object sender, ElapsedEventArgs e) {
            // Started from the timer's pool thread, the worker has no UI context, so
            // RunWorkerCompleted also runs off the UI thread; that is why the handler posts to
            // BoxForm.MainForm.
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.RunWorkerCompleted += KeepOnlineDoComplete;
            backgroundWorker.DoWork += KeepOnlineDo;
            backgroundWorker.RunWorkerAsync();

        }
        private void KeepOnlineDoComplete(object sender, RunWorkerCompletedEventArgs e) {
            if (!isOnline) {
                // Stopping the timer first keeps further checks from queueing up behind the open
                // message box.
                xtimer.Stop();
                xtimer.Enabled = false;
                if (BoxForm.MainForm.InvokeRequired) {
                    BoxForm.MainForm.BeginInvoke(new MethodInvoker(() => {
                        DialogResult dr = MessageBox.Show("您的帳號在其他電腦或或瀏覽器中登陸 \n，星河遊戲需要重新啟動！", "",
                          MessageBoxButtons.OK, MessageBoxIcon.Error);
                        if (dr == DialogResult.OK) {
                            BoxForm.DirectCloseForm(1);
                        }
                    }));
                }
              
            }
         }

        private void KeepOnlineDo(object sender, DoWorkEventArgs e) {
            string html = null;
            // Reset at the start so nothing from the previous tick carries over; the branches
            // below always set isOnline again.
            isOnline = false;
            inCookie = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try {
                request = (HttpWebRequest)WebRequest.Create(GetAppConfig.KeepOnlineURL);
                request.ContentType = "application/x-www-form-urlencoded ";
                request.Method = "GET";
                request.UserAgent = PublicData.GetUserAgent();
                request.CookieContainer = SetHttpCookie.myCookieContainer;
                response = (HttpWebResponse)request.GetResponse();
                request.KeepAlive = true;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8"))) {
                    html = sr.ReadToEnd();
                }
                request.Abort();
                response.Close();
                //Check Online 
                string CheckHtml = null;
                // Only the text before the first ";" is checked, and only when ";" is not the
                // first character: "false;x" yields "false", while ";false" is checked whole and
                // so counts as online.
                if (html.IndexOf(";") > 0) {
                    int n = html.IndexOf(";");
                    CheckHtml = html.Substring(0, n);
                } else {
                    CheckHtml  = html;
                }
               
                // The reply must start with "false": "false" or "falsey" mean signed out, while "
                // false" or "true" mean online.
                if (CheckHtml.IndexOf("false") == 0) {
                    isOnline = false;
                } else {
                    isOnline = true;
                }
            } catch {
                if (response != null) response.Close();
                // Any failure, such as a missing URL, a network error or a bad response, counts as
                // still online, so a broken connection does not bring up the sign-out message.
                isOnline = true;
            }
         }
        /**********清理記憶體 Start ********************/
        private void CleanThStart() {
            // Each tick creates a thread only to post work to the UI thread; th keeps the most
            // recent one.
            th = new Thread(MonitorMainProcess);
            th.Start();
        }
        private void MonitorMainProcess() {
            if (BoxForm.MainForm.InvokeRequired) {
                BoxForm.MainForm.BeginInvoke(new MethodInvoker(() => {
                    // Collecting and finalizing first frees managed memory before the working set
                    // is trimmed.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    CleanMenoy();
                }));
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e) {
            CleanThStart();
        }

        private void CheckStart() {

            // _Interval is 1000 ms, so once CheckStart runs the main form receives a collection
            // and trim every second.
            _timer = new System.Timers.Timer();
            _timer.Enabled = true;
            _timer.Interval = _Interval;
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
            _timer.Start();
        }

        [DllImport("KERNEL32.DLL", EntryPoint = "SetProcessWorkingSetSize",
        SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess,
        int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);

        //取得目前處理序的 handle
        [DllImport("KERNEL32.DLL", EntryPoint = "GetCurrentProcess",
        SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetCurrentProcess();
        private void CleanMenoy() {
            IntPtr pHandle = GetCurrentProcess();
            // Passing -1 for both sizes asks Windows to remove as many pages as it can from the
            // process working set; pages are brought back as they are used.
            SetProcessWorkingSetSize(pHandle, -1, -1);
        }
    }
}
