using System;
using System.Windows.Forms;

namespace FunBrowser
{
    static class Program
    {
        /// <summary>
        /// Started by the launcher with six arguments: its window handle, the page, skey, authcode,
        /// the mute level (1 or 100) and its process id.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FunBrowser(args));
        }
    }
}
