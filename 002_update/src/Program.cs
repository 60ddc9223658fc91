/*
 * Entry point of the updater: it routes unhandled exceptions from the UI thread and from other
 * threads to a log entry plus a message box, then runs UpdateForm with the command-line arguments
 * when ReadProcessIdFile returns false.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using FunClass;

namespace update
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] arg)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Both handlers are attached before any form is created, so exceptions thrown while
            // building or running UpdateForm are logged.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            {
                ProcessHeard p = new ProcessHeard();
                if (!p.ReadProcessIdFile())
                {
                    // When ReadProcessIdFile returns true, Main returns without showing a window.
                    Application.Run(new UpdateForm(arg));
                }
            }


        }
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PublicData.LogString(MethodBase.GetCurrentMethod() + " " + e.ExceptionObject.ToString());
            MessageBox.Show((e.ExceptionObject as Exception).Message);
        }
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            PublicData.LogString(MethodBase.GetCurrentMethod() + " " + e.Exception.ToString());
            MessageBox.Show(e.Exception.Message);
        }
        
    }
}
